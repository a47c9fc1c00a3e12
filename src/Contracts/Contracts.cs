namespace VeltaRex.Contracts
{
    public enum Phase { CheckIn, Consent, Calibration, Brief, Running, Result, Report, Guardian, Retest, Privacy }
    public enum PageState { Normal, Empty, Loading, Offline, Error, Permission, End, Zero, Feedback }
    /// <summary>
    /// Rows store the domain as a plain string.
    /// </summary>
    public enum Domain { VIS, RT, MOTOR, MULTI, DEC, GAME, PRED, STAB, LEARN, RHY, END, SPAT, AUD, BI }
    public enum ScoreDirection { LowerIsBetter, HigherIsBetter }
    public enum GradeTone { Neutral, Cool, Good, Elite, Legend }
    public enum GradeBand { D, C, B, A, S }
    public enum LineSource { L1, L2, L3, L4 }
    public enum ControlState { Normal, Pressed, Disabled, Loading, Selected, Error }
    /// <summary>
    /// RawCapture acts only on AssessmentStarted, AssessmentCompleted and DataErasureRequested.
    /// </summary>
    public enum DomainEventName { AssessmentStarted, SubjectCompleted, AssessmentCompleted, DataErasureRequested }
    /// <summary>
    /// Capture rows write these as the lowercase strings "verified" and "unverified".
    /// </summary>
    public enum CaptureState { Verified, Unverified }

    public enum TrialKind
    {
        Grid, Reaction, Tracking, DotSelect, AudioPan, Sequence, Board, Pattern,
        Rotation, Rhythm, Bimanual, DualTask, Interference, Sat, Derived,
    }
}
