using VeltaRex.Capture;
using VeltaRex.Contracts;

namespace VeltaRex.Features.Capture
{
    /// <summary>
    /// Audit summary of the capture format: root, meta fields, trial row
    /// fields, honest rule and the current run.
    /// </summary>
    public static class CaptureSlice
    {
        public static string Audit()
        {
            var fmt = SpecLoader.Shared.System.CaptureFormat;
            // Reports only whether HonestRule is present, not its text. The runId is "none" when
            // no run is current.
            return $"root={fmt.Root}; metaFields={fmt.RequiredMetaFields.Count}; "
                 + $"trialRowFields={fmt.TrialRowFields.Count}; "
                 + $"honestRule={(string.IsNullOrEmpty(fmt.HonestRule) ? "absent" : "present")}; "
                 + $"runId={RawCapture.Shared.CurrentRunId ?? "none"}";
        }
    }
}
