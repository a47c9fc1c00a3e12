using System.Runtime.CompilerServices;
using VeltaRex.Capture;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.Feedback;
using VeltaRex.Screens;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaRex.Tests;

/// <summary>Sets up the shared services as App.OnLaunched does, with the archive in a temporary folder.</summary>
static class Launch
{
    [ModuleInitializer]
    internal static void Services()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("veltarex-tests-").FullName);
        RawCapture.Shared.Activate();
        FeedbackController.Shared.Activate();
        ReportArchive.ReportArchive.Shared.Activate();
        _ = PrivacyStore.Shared;
    }

    /// <summary>A session past consent and calibration, at the first subject's brief.</summary>
    internal static AssessmentSession AtFirstBrief()
    {
        var s = new AssessmentSession();
        s.Begin();
        s.GrantConsent(true);
        s.CalibrationDone();
        return s;
    }

    /// <summary>Runs the current subject as RunningView does: one answer per trial, then FinishSubject.</summary>
    internal static void RunSubject(AssessmentSession s, double? rtMs = 300)
    {
        s.StartSubject();
        var te = s.ActiveTrial!;
        var total = Math.Max(1, te.TrialsPerRound * te.Rounds);
        while (te.Results.Count < total)
        {
            te.StimulusOnset();
            te.Record(true, rtMs);
        }
        s.FinishSubject(te.BuildOutcome(), te.Results, te.Components);
    }
}
