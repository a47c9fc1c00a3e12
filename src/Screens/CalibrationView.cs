/*
 * Builds the calibration screen, which shows the device's refresh rate, pixel ratio and input kind
 * beside positional labels, with one button that calls S.CalibrationDone.
 */
using Microsoft.UI.Xaml;
using VeltaRex.DesignSystem;

namespace VeltaRex.Screens;

public sealed class CalibrationView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Calibration;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        var labels = C.L("calibration.labels");
        var device = S.Device;
        return V(
            Kicker("calib.kicker", C.T("calibration.kicker")),
            Title("calib.title", C.T("calibration.title"), "title2"),
            H(
                Meta("calib.hz", At(labels, 0), device.ScreenHz.ToString(System.Globalization.CultureInfo.InvariantCulture) + " Hz"),
                Meta("calib.ratio", At(labels, 1), device.PixelRatio.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)),
                Meta("calib.input", At(labels, 2), device.InputKind)),
            Note("calib.note", C.T("calibration.note")),
            Btn("calib.primary", C.T("calibration.primary"), S.CalibrationDone).Control);
    }
}
