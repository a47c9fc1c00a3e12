/*
 * Builds the privacy screen, with the stored file count and a two-step erase. The S.ConfirmErase
 * flag, read at compose time, decides which group shows. Erase and back show while it is false.
 * The warning banner, confirm and cancel show while it is true. Only confirm calls S.EraseAll, and
 * erase and cancel just toggle the flag.
 */
using System.Globalization;
using Microsoft.UI.Xaml;
using VeltaRex.Compliance;
using VeltaRex.DesignSystem;

namespace VeltaRex.Screens;

public sealed class PrivacyView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Privacy;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        var confirming = S.ConfirmErase;
        // The file count is read once per Compose, so it reflects storage at the moment the screen
        // was built.
        var fileCount = PrivacyStore.Shared.StoredFileCount().ToString(CultureInfo.InvariantCulture);
        var erase = Btn("priv.erase", C.T("privacy.erase"), () => S.SetConfirmErase(true), primary: false);
        var back = Btn("priv.back", C.T("privacy.back"), S.BackToReport, primary: false);
        var banner = Banner("priv.confirmBanner", C.T("privacy.confirmBanner"), accent: true);
        var confirm = Btn("priv.confirm", C.T("privacy.confirm"), S.EraseAll);
        var cancel = Btn("priv.cancel", C.T("privacy.cancel"), () => S.SetConfirmErase(false), primary: false);

        // The visibility settings split the buttons into two mutually exclusive sets, keeping
        // confirm unreachable until erase has been pressed.
        erase.Control.Visibility = confirming ? Visibility.Collapsed : Visibility.Visible;
        back.Control.Visibility = confirming ? Visibility.Collapsed : Visibility.Visible;
        banner.Visibility = confirming ? Visibility.Visible : Visibility.Collapsed;
        confirm.Control.Visibility = confirming ? Visibility.Visible : Visibility.Collapsed;
        cancel.Control.Visibility = confirming ? Visibility.Visible : Visibility.Collapsed;

        return V(
            Kicker("priv.kicker", C.T("privacy.kicker")),
            Title("priv.title", C.T("privacy.title"), "title2"),
            Meta("priv.count", C.T("privacy.count"), fileCount),
            Note("priv.note", C.T("privacy.note")),
            H(erase.Control, back.Control),
            banner,
            H(confirm.Control, cancel.Control));
    }
}
