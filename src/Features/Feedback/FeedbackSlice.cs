/*
 * Builds a one-line audit string from the shared cue catalog: cue and trigger counts, whether
 * every cue has a trigger and a sound file, and the spec's asset count.
 */
using VeltaRex.Contracts;
using VeltaRex.Feedback;

namespace VeltaRex.Features.Feedback
{
    /// <summary>Audit summary of the feedback slice: cues, triggers and
    /// asset presence.</summary>
    public static class FeedbackSlice
    {
        public static string Audit()
        {
            var catalog = CueCatalog.Shared;
            return $"cues={catalog.Cues.Count}; triggers={catalog.Triggers.Count}; "
                 + $"allTriggered={catalog.AllCueTriggered()}; assetsPresent={catalog.AllAssetsPresent()}; "
                 + $"specAssets={SpecLoader.Shared.FeedbackAssets.GetArrayLength()}";
        }
    }
}
