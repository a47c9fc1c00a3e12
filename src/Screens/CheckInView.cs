/*
 * Builds the check-in screen as a row of two parts. The first is a card with intro text, candidate
 * id, mode and norm metadata, a grade sheet link and the begin button. The second is a hero image
 * under a translucent caption. The displayed subject count fills the "examineeSubjectCount"
 * placeholder in both the description and the hero overlay. The grade sheet view name is read from
 * the screens spec during Compose and captured by the link's handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.DesignSystem;

namespace VeltaRex.Screens;

public sealed class CheckInView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.CheckIn;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        var count = DisplaySubjectCount.ToString();
        var metaLabels = C.L("shell.meta");
        var width = SpecNumber("checkIn.primary", "minWidth", DesignTokens.Shared.MinHit);
        // JsonElement.GetProperty throws if "gradeSheet" or "view" is absent. A JSON null view
        // becomes "".
        var sheetView = Spec.Screens.RootElement
            .GetProperty("gradeSheet").GetProperty("view").GetString() ?? "";

        var meta = V(
            Kicker("checkIn.kicker", C.T("checkIn.kicker")),
            Title("checkIn.title", C.T("checkIn.title"), "title1"),
            Body("checkIn.desc", C.F("checkIn.desc", ("examineeSubjectCount", count)), "body"),
            Meta("checkIn.candidate", At(metaLabels, 0), S.Candidate.Id),
            H(
                Meta("checkIn.metaMode", C.T("checkIn.metaModeLabel"), C.T("checkIn.metaMode")),
                Meta("checkIn.metaNorm", C.T("checkIn.metaNormLabel"), C.T("checkIn.metaNorm"))),
            Btn("checkIn.gradeLink", C.T("checkIn.gradeLink"), () =>
            {
                Ctx.OpenGradeSheet(sheetView);
            }, primary: false).Control,
            H(Banner("checkIn.honest", C.T("checkIn.honest"), accent: false),
              Btn("checkIn.primary", C.T("checkIn.primary"), S.Begin, minWidth: width).Control));
        // Pins the metadata stack to the left inside its card.
        meta.HorizontalAlignment = HorizontalAlignment.Left;

        var row = Ds.HStack(Ds.Space("s6"));
        row.Children.Add(Card(meta));
        row.Children.Add(BuildHero());
        return row;
    }

    /// <summary>
    /// Grid children overlap in insertion order, so the hero plate goes in first and the caption
    /// border after it, drawing on top. Width and minimum height come from the spec, falling back
    /// to MinHit.
    /// </summary>
    private Microsoft.UI.Xaml.FrameworkElement BuildHero()
    {
        var width = SpecNumber("checkIn.hero", "width", DesignTokens.Shared.MinHit);
        var height = SpecNumber("checkIn.hero", "minHeight", DesignTokens.Shared.MinHit);
        var image = AssetForElement("checkIn.hero");
        var stack = new Grid { Width = width, MinHeight = height };
        stack.Children.Add(Ds.HeroPlate("checkIn.hero.art", image, width, height));
        var overlay = Ds.VStack(Ds.Space("s1"));
        overlay.Children.Add(Ds.Caption("checkIn.hero.overlay", C.T("checkIn.heroOverlay"), "HudInk"));
        overlay.Children.Add(Ds.Text("checkIn.hero.count",
            C.F("checkIn.heroCount", ("examineeSubjectCount", DisplaySubjectCount.ToString())),
            "title3", "HudInk"));
        // Opacity on the Border also fades its child text, not only the background.
        var caption = new Border
        {
            Child = overlay,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = DesignTokens.Shared.Brush("Bg"),
            Opacity = GlassOpacity("checkIn-light"),
            Padding = new Thickness(Ds.Space("s4"))
        };
        stack.Children.Add(caption);
        return Reg(stack, "checkIn.hero");
    }
}
