/*
 * Tests the session state machine: the phase and page state after each action, a walk through
 * every examinee subject, skip and redo, validity, opening at a named stage, and the feedback cues
 * fired. Each test builds its own session, but the trigger log is shared. The cue test therefore
 * reads only entries added after its starting count.
 */
using VeltaRex.Contracts;
using VeltaRex.Feedback;
using VeltaRex.Screens;
using VeltaRex.Subjects;

namespace VeltaRex.Tests;

public class SessionFlowTests
{
    [Fact]
    public void WalksFromCheckInThroughEverySubjectToTheReport()
    {
        var s = new AssessmentSession();
        Assert.Equal(Phase.CheckIn, s.Phase);
        s.Begin();
        Assert.Equal(Phase.Consent, s.Phase);
        // Refusing consent keeps the session on consent in its permission state instead of
        // advancing.
        s.GrantConsent(false);
        Assert.Equal((Phase.Consent, PageState.Permission), (s.Phase, s.PageState));
        s.GrantConsent(true);
        Assert.Equal(Phase.Calibration, s.Phase);
        s.CalibrationDone();

        var examinee = SubjectCatalog.Shared.Examinee;
        for (var i = 0; i < examinee.Count; i++)
        {
            Assert.Equal((Phase.Brief, examinee[i].Id), (s.Phase, s.Current!.Id));
            Launch.RunSubject(s);
            Assert.Equal(Phase.Result, s.Phase);
            Assert.Null(s.ActiveTrial);
            s.Next();
        }
        Assert.Equal(Phase.Report, s.Phase);
        Assert.NotNull(s.Scorecard);
        // Once the loop reaches the report, progress shows every examinee subject as done, n / n.
        Assert.Equal($"{examinee.Count} / {examinee.Count}", s.ProgressText);
    }

    [Fact]
    public void SkipGivesTheSkippedOutcomeAndRedoDropsIt()
    {
        var s = Launch.AtFirstBrief();
        s.SkipSubject();
        var skipped = s.Outcomes["A1"];
        // A skip still reaches Result but is marked partial, so WillAdvance stays false until the
        // subject is run properly.
        Assert.Equal((Phase.Result, PageState.PartialData, false), (s.Phase, s.PageState, s.WillAdvance));
        Assert.Null(skipped.Raw);
        Assert.Equal(new[] { "skipped" }, skipped.Validity.Reasons);

        s.Redo();
        Assert.Equal((Phase.Brief, "A1"), (s.Phase, s.Current!.Id));
        // Redo removes the outcome entirely, so the outcomes map is empty again.
        Assert.Empty(s.Outcomes);

        Launch.RunSubject(s);
        Assert.True(s.WillAdvance);
        Assert.Equal(PageState.Normal, s.PageState);
    }

    [Fact]
    public void ValidityCountsAnswersAgainstRoundsTimesTrials()
    {
        var s = Launch.AtFirstBrief();
        Launch.RunSubject(s);
        var full = s.Outcomes["A1"];
        Assert.True(full.Validity.Usable);
        Assert.Equal((3, 3, "有效 3 / 3"), (full.Validity.ValidRounds, full.Validity.TotalRounds, full.Note));

        s.Redo();
        s.StartSubject();
        var te = s.ActiveTrial!;
        te.StimulusOnset();
        te.Record(true, 300);
        // One answer against three expected trials keeps TotalRounds at 3, marks the page partial
        // and switches the note to the bad-validity copy.
        s.FinishSubject(te.BuildOutcome(), te.Results, te.Components);
        var cut = s.Outcomes["A1"];
        Assert.Equal((PageState.PartialData, false, 3), (s.PageState, s.WillAdvance, cut.Validity.TotalRounds));
        Assert.Equal(CopyBook.Shared.T("result.validityBad"), cut.Note);
    }

    [Theory]
    [InlineData("report", Phase.Report)]
    [InlineData("privacy", Phase.Privacy)]
    [InlineData("nowhere", Phase.CheckIn)]
    public void AnInitialStageOpensThatPhase(string stage, Phase expected) =>
        Assert.Equal(expected, new AssessmentSession(stage).Phase);

    [Fact]
    public void TheSessionsEventsTriggerTheirCues()
    {
        var before = FeedbackController.Shared.TriggerLog.Count;
        var s = Launch.AtFirstBrief();
        s.StartSubject();
        s.ActiveTrial!.Record(false, 300);
        s.ActiveTrial!.Record(true, 300);
        s.FinishSubject(s.ActiveTrial.BuildOutcome(), s.ActiveTrial.Results, s.ActiveTrial.Components);
        s.GenerateReport();
        s.EraseAll();

        var fired = FeedbackController.Shared.TriggerLog.Skip(before)
            .Select(l => l[(l.IndexOf(" event=", StringComparison.Ordinal) + 1)..]).Distinct().ToList();
        Assert.Equal(new[]
        {
            "event=assessmentStarted cue=bgm action=startLoop",
            "event=phase.brief→running cue=measureIn action=playOnce",
            "event=trial.wrong cue=trialWrong action=playOnce",
            "event=trial.correct cue=trialCorrect action=playOnce",
            "event=phase.running→result cue=measureOut action=playOnce",
            "event=assessmentCompleted cue=complete action=playOnce",
            "event=dataErasureRequested cue=bgm action=stop",
        }, fired);
    }
}
