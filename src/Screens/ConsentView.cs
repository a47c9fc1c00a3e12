/*
 * Builds the consent screen. Clause texts are paired by position with the spec's element ids that
 * start with "consent.clause". Below them are accept and decline buttons or, once PageState is
 * Permission, a denial note and a re-read button. Accept and re-read both call
 * S.GrantConsent(true).
 */
using System.Linq;
using Microsoft.UI.Xaml;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;

namespace VeltaRex.Screens;

public sealed class ConsentView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Consent;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        var clauses = C.L("consent.clauses");
        // The id count, not the clause count, sets how many clause lines appear. The third id is
        // paired with clause index 2.
        var ids = Spec.ElementIds(Phase).Where(id => id.StartsWith("consent.clause", System.StringComparison.Ordinal)).ToArray();

        var clauseStack = Ds.VStack(Ds.Space("s2"));
        for (var i = 0; i < ids.Length; i++)
        {
            clauseStack.Children.Add(Reg(Ds.Text(ids[i], At(clauses, i), "body", "Ink2"), ids[i]));
        }

        // The two groups are mutually exclusive. Refusal hides accept and decline and shows the
        // note and re-read button, and consent shows the reverse.
        var refused = S.PageState == PageState.Permission;
        var accept = Btn("consent.accept", C.T("consent.accept"), () => S.GrantConsent(true));
        var decline = Btn("consent.decline", C.T("consent.decline"), () => S.GrantConsent(false), primary: false);
        var denied = Note("consent.denied", C.T("consent.deniedNote"));
        var reread = Btn("consent.reread", C.T("consent.reread"), () => S.GrantConsent(true));
        accept.Control.Visibility = refused ? Visibility.Collapsed : Visibility.Visible;
        decline.Control.Visibility = refused ? Visibility.Collapsed : Visibility.Visible;
        denied.Visibility = refused ? Visibility.Visible : Visibility.Collapsed;
        reread.Control.Visibility = refused ? Visibility.Visible : Visibility.Collapsed;

        return V(
            Kicker("consent.kicker", C.T("consent.kicker")),
            Title("consent.title", C.T("consent.title"), "title2"),
            Card(clauseStack),
            H(accept.Control, decline.Control),
            denied,
            reread.Control);
    }
}
