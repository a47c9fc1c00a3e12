/*
 * Enumerations shared across the program: assessment domains, grade tones and bands, control
 * states, domain event names and capture states.
 */
namespace VeltaRex.Contracts
{
    public enum Domain { VIS, RT, MOTOR, MULTI, DEC, GAME, PRED, STAB, LEARN, RHY, END, SPAT, AUD, BI }
    public enum GradeTone { Neutral, Cool, Good, Elite, Legend }
    public enum GradeBand { D, C, B, A, S }
    public enum ControlState { Normal, Pressed, Disabled, Loading, Selected, Error }
    public enum DomainEventName { AssessmentStarted, SubjectCompleted, AssessmentCompleted, DataErasureRequested }
    public enum CaptureState { Verified, Unverified }
}
