/*
 * Holds the state of one assessment run and moves it through consent, calibration, a loop of
 * brief, running and result over the examinee subject list, then the report, with guardian, retest
 * and privacy screens reachable afterwards. Each state change ends by raising Changed, so
 * listeners re-read the whole state rather than receiving deltas. Subject results enter through
 * FinishSubject, which stores the outcome by subject id, hands components and trials to RawCapture
 * and emits a domain event. GenerateReport builds and saves a scorecard from the stored outcomes,
 * while EraseAll and Restart clear the collected data.
 */
using VeltaRex.Capture;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.Feedback;
using VeltaRex.Subjects;
using VeltaRex.Tasks;
using System;
using System.Collections.Generic;

namespace VeltaRex.Screens;

/// <summary>
/// The single source of truth for one assessment session.
/// </summary>
public sealed class AssessmentSession
{
    /// <summary>
    /// Carries no payload, so subscribers must read the properties themselves after it fires.
    /// </summary>
    public event Action? Changed;

    public Phase Phase { get; private set; }

    public PageState PageState { get; private set; }

    /// <summary>
    /// Position in the examinee subject list; it can point past the end, in which case Current is
    /// null.
    /// </summary>
    public int Index { get; private set; }

    public bool ConsentGranted { get; private set; }

    public bool GradeSheetOpen { get; private set; }

    public bool ConfirmErase { get; private set; }

    /// <summary>
    /// Set only by FinishSubject, to whether the outcome is usable, and cleared by Next, Redo,
    /// GenerateReport, EraseAll and Restart.
    /// </summary>
    public bool WillAdvance { get; private set; }

    public CandidateRef Candidate { get; }

    public DeviceProfile Device { get; }

    /// <summary>
    /// Keyed by subject id, so finishing the same subject again replaces its earlier outcome and
    /// Count counts distinct subjects.
    /// </summary>
    public Dictionary<string, SubjectOutcome> Outcomes { get; } = new();

    public SubjectOutcome? LastOutcome { get; private set; }

    public Scorecard? Scorecard { get; private set; }

    public TrialEngine? ActiveTrial { get; private set; }

    private IReadOnlyList<SubjectSpec> Examinee => SubjectCatalog.Shared.Examinee;

    /// <summary>
    /// Any out-of-range Index gives null instead of throwing; for example, Index 5 with 5 subjects
    /// gives null.
    /// </summary>
    public SubjectSpec? Current => Index < 0 || Index >= Examinee.Count ? null : Examinee[Index];

    public AssessmentSession(string? initialStage = null)
    {
        Candidate = CandidateRef.Generate();
        Device = new DeviceProfile();
        if (!string.IsNullOrEmpty(initialStage))
        {
            // Only a non-empty stage overrides the default Phase.
            Phase = PhaseX.Parse(initialStage);
        }
    }

    /// <summary>
    /// The denominator comes from the spec's configured count, not from Examinee.Count, so the two
    /// can differ.
    /// </summary>
    public string ProgressText => $"{Outcomes.Count} / {SpecLoader.Shared.System.ExamineeSubjectCount}";

    private void Notify() => Changed?.Invoke();

    // ---------------- Navigation ----------------

    public void Begin()
    {
        Phase = Phase.Consent;
        PageState = PageState.Normal;
        Notify();
    }

    public void GrantConsent(bool granted)
    {
        ConsentGranted = granted;
        // A refusal leaves Phase unchanged and only switches the page to the permission state.
        if (!granted)
        {
            PageState = PageState.Permission;
            Notify();
            return;
        }

        PrivacyStore.Shared.SaveConsent(new ConsentRecord
        {
            CandidateId = Candidate.Id,
            GuardianVerified = true,
            Scope = "local-behavior-data",
            GrantedAt = DateTime.UtcNow,
            RevokedAt = null,
        });
        PageState = PageState.Normal;
        Phase = Phase.Calibration;
        Notify();
    }

    public void CalibrationDone()
    {
        DomainEventBus.Shared.Emit(new AssessmentStarted(Candidate));
        // Resets Index only when it is out of range, so a valid position survives recalibration.
        if (Current is null)
        {
            Index = 0;
        }
        Phase = Phase.Brief;
        PageState = PageState.Normal;
        Notify();
    }

    public void OpenGradeSheet()
    {
        GradeSheetOpen = true;
        Notify();
    }

    public void CloseGradeSheet()
    {
        GradeSheetOpen = false;
        Notify();
    }

    public void StartSubject()
    {
        // Past the end of the list, starting a subject produces the report instead.
        if (Current is null)
        {
            GenerateReport();
            return;
        }
        // Each start creates a fresh engine that replaces any earlier one, passing the current
        // tick count.
        ActiveTrial = new TrialEngine(Current, Candidate.Id, Environment.TickCount);
        FeedbackController.Shared.OnEnterRunning();
        PageState = PageState.Normal;
        Phase = Phase.Running;
        Notify();
    }

    public void SkipSubject()
    {
        var skipped = Current;
        // With no current subject nothing changes and Changed is not raised.
        if (skipped is null) return;
        var outcome = SubjectOutcome.Skipped(skipped.Id, skipped.Unit);
        // A skip takes the same path as a completed subject, with no trials and empty components.
        FinishSubject(outcome, Array.Empty<TaskResult>(), new CaptureComponents());
    }

    public void FinishSubject(SubjectOutcome outcome, IReadOnlyList<TaskResult> trials, CaptureComponents components)
    {
        Outcomes[outcome.SubjectId] = outcome;
        LastOutcome = outcome;

        // A derived subject is projected from another one: record which subject it came from.
        var spec = SubjectCatalog.Shared.Require(outcome.SubjectId);
        if (spec.Derived)
        {
            // Set before SetComponents so that the stored components carry the source subject id.
            components.SourceSubjectId = SubjectCatalog.Shared.SourceOf(spec);
        }
        RawCapture.Shared.SetComponents(outcome.SubjectId, components);
        if (trials.Count > 0)
        {
            RawCapture.Shared.Append(trials, outcome);
        }

        // A subject that ran with trials also records summaries for the subjects derived from it.
        if (!spec.Derived && trials.Count > 0)
        {
            RawCapture.Shared.AppendDerivedSummaries(outcome.SubjectId, trials, outcome);
        }

        // Leaving feedback is paired with OnEnterRunning in StartSubject, so a skip from Brief
        // does not call it.
        if (Phase == Phase.Running)
        {
            FeedbackController.Shared.OnLeaveRunning();
        }

        DomainEventBus.Shared.Emit(new SubjectCompleted(outcome.SubjectId, outcome));
        // An unusable outcome shows the partial-data state and does not mark the session to
        // advance.
        PageState = outcome.Validity.Usable ? PageState.Normal : PageState.PartialData;
        Phase = Phase.Result;
        WillAdvance = outcome.Validity.Usable;
        ActiveTrial = null;
        Notify();
    }

    public void Next()
    {
        WillAdvance = false;
        // With 3 subjects and Index 2, 3 < 3 fails, so the report is generated instead of moving
        // on.
        if (Index + 1 < Examinee.Count)
        {
            Index += 1;
            Phase = Phase.Brief;
            PageState = PageState.Normal;
        }
        else
        {
            GenerateReport();
        }
        Notify();
    }

    public void Redo()
    {
        var current = Current;
        if (current is null) return;
        WillAdvance = false;
        // Dropping the outcome lowers the progress count until the subject is finished again;
        // Index stays on it.
        Outcomes.Remove(current.Id);
        Phase = Phase.Brief;
        PageState = PageState.Normal;
        Notify();
    }

    public void GenerateReport()
    {
        WillAdvance = false;
        // Built from whatever outcomes are stored, which may cover fewer subjects than the list.
        var card = ScorecardBuilder.Build(Candidate, Outcomes);
        Scorecard = card;
        PrivacyStore.Shared.SaveScorecard(card);
        DomainEventBus.Shared.Emit(new AssessmentCompleted(card));
        Phase = Phase.Report;
        PageState = PageState.Normal;
        Notify();
    }

    public void OpenGuardian()
    {
        Phase = Phase.Guardian;
        Notify();
    }

    public void OpenRetest()
    {
        Phase = Phase.Retest;
        Notify();
    }

    public void OpenPrivacy()
    {
        ConfirmErase = false;
        Phase = Phase.Privacy;
        Notify();
    }

    /// <summary>Back from Privacy to the report — never to the intake form.</summary>
    public void BackToReport()
    {
        Phase = Phase.Report;
        Notify();
    }

    public void SetConfirmErase(bool value)
    {
        ConfirmErase = value;
        Notify();
    }

    public void EraseAll()
    {
        WillAdvance = false;
        // The event is emitted before local state is cleared, and the session ends at CheckIn with
        // consent reset.
        DomainEventBus.Shared.Emit(new DataErasureRequested(Candidate.Id));
        Outcomes.Clear();
        LastOutcome = null;
        Scorecard = null;
        ActiveTrial = null;
        ConsentGranted = false;
        ConfirmErase = false;
        Index = 0;
        Phase = Phase.CheckIn;
        PageState = PageState.Feedback;
        Notify();
    }

    public void Restart()
    {
        WillAdvance = false;
        Outcomes.Clear();
        LastOutcome = null;
        Scorecard = null;
        ActiveTrial = null;
        // Keeps the candidate and the consent flag, emits a new start and returns to the first
        // brief without calibration.
        DomainEventBus.Shared.Emit(new AssessmentStarted(Candidate));
        Index = 0;
        Phase = Phase.Brief;
        PageState = PageState.Normal;
        Notify();
    }
}
