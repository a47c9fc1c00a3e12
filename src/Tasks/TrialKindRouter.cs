/*
 * Maps each TrialKind to a factory that builds the subject's TrialView. Route looks up spec.Kind
 * and, for an unregistered kind, constructs a TrialView directly. AllDeclared checks that every
 * trial kind listed in the spec parses to a registered key.
 */
using VeltaRex.Contracts;
using VeltaRex.Subjects;

namespace VeltaRex.Tasks;

/// <summary>
/// Routes a subject to its interaction view.
/// </summary>
public static class TrialKindRouter
{
    /// <summary>
    /// Every one of the fifteen factories currently builds a plain TrialView, so routing selects no
    /// different view type.
    /// </summary>
    private static readonly Dictionary<TrialKind, Func<SubjectSpec, TrialView>> Registry = new()
    {
        [TrialKind.Grid]         = s => new TrialView(s),
        [TrialKind.Reaction]     = s => new TrialView(s),
        [TrialKind.Tracking]     = s => new TrialView(s),
        [TrialKind.DotSelect]    = s => new TrialView(s),
        [TrialKind.AudioPan]     = s => new TrialView(s),
        [TrialKind.Sequence]     = s => new TrialView(s),
        [TrialKind.Board]        = s => new TrialView(s),
        [TrialKind.Pattern]      = s => new TrialView(s),
        [TrialKind.Rotation]     = s => new TrialView(s),
        [TrialKind.Rhythm]       = s => new TrialView(s),
        [TrialKind.Bimanual]     = s => new TrialView(s),
        [TrialKind.DualTask]     = s => new TrialView(s),
        [TrialKind.Interference] = s => new TrialView(s),
        [TrialKind.Sat]          = s => new TrialView(s),
        [TrialKind.Derived]      = s => new TrialView(s),
    };

    public static int Count => Registry.Count;

    /// <summary>
    /// Returns true when the spec lists no trial kinds.
    /// </summary>
    public static bool AllDeclared() =>
        SpecLoader.Shared.System.TrialKinds.All(k => Registry.ContainsKey(TrialKindX.Parse(k.Kind)));

    public static TrialView Route(SubjectSpec spec) =>
        Registry.TryGetValue(spec.Kind, out var make) ? make(spec) : new TrialView(spec);
}
