/*
 * Builds the guardian screen, which shows how many outcomes are recorded against the displayed
 * subject count, the candidate id, a note, and a button back to the report.
 */
using System.Globalization;
using Microsoft.UI.Xaml;
using VeltaRex.DesignSystem;

namespace VeltaRex.Screens;

public sealed class GuardianView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Guardian;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        // With 3 outcomes and 12 subjects this reads "3 / 12".
        var count = S.Outcomes.Count.ToString(CultureInfo.InvariantCulture) + " / " + DisplaySubjectCount.ToString(CultureInfo.InvariantCulture);
        return V(
            Kicker("guard.kicker", C.T("guardian.kicker")),
            Title("guard.title", C.T("guardian.title"), "title2"),
            H(
                Meta("guard.count", C.T("guardian.count"), count),
                Meta("guard.cand", C.T("guardian.candidate"), S.Candidate.Id)),
            Note("guard.note", C.T("guardian.note")),
            Btn("guard.back", C.T("guardian.back"), S.BackToReport).Control);
    }
}
