using VeltaRex.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace VeltaRex.Shell;

/// <summary>
/// Verifies that the rendered element ids of a screen match screens.json for that
/// phase, set for set, so a field renamed in the contract or dropped from the markup
/// shows up as missing or extra.
/// </summary>
public static class ScreenElementAudit
{
    /// <summary>Every element id screens.json declares for a phase.</summary>
    public static IReadOnlyList<string> Expected(Phase phase) =>
        SpecLoader.Shared.ElementIds(phase).ToArray();

    /// <summary>Compares one phase's rendered ids against its contract.</summary>
    public static string Verify(Phase phase, IEnumerable<string>? actual)
    {
        var expected = Expected(phase);
        // Null counts as no ids, so every expected id is reported missing.
        var built = (actual ?? Array.Empty<string>()).ToArray();
        // Ordinal sets make the match case-sensitive and collapse duplicates. expected and actual
        // report list lengths, which can exceed the set sizes.
        var want = new HashSet<string>(expected, StringComparer.Ordinal);
        var have = new HashSet<string>(built, StringComparer.Ordinal);
        // For example, expected {a,b} and actual {b,c} give missing=[a] and extra=[c].
        var missing = want.Except(have).ToArray();
        var extra = have.Except(want).ToArray();
        return $"phase={phase.Spec()}; expected={expected.Count}; actual={built.Length}; " +
               $"missing=[{string.Join(",", missing)}]; extra=[{string.Join(",", extra)}]";
    }

    /// <summary>
    /// Verifies every spec phase at once, marking any that produced no element list
    /// as not registered.
    /// </summary>
    public static string VerifyAll(IReadOnlyDictionary<Phase, IEnumerable<string>> byPhase)
    {
        var parts = new List<string>();
        foreach (var def in SpecLoader.Shared.System.Phases)
        {
            var phase = PhaseX.Parse(def.Phase);
            // An absent phase is NOT_REGISTERED, but an empty id list is still verified and
            // reports everything missing.
            if (byPhase.TryGetValue(phase, out var ids))
            {
                parts.Add(Verify(phase, ids));
            }
            else
            {
                parts.Add($"phase={phase.Spec()}; NOT_REGISTERED");
            }
        }
        return string.Join(" | ", parts);
    }
}
