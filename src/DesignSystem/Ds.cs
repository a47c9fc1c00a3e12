/*
 * Static WinUI element factories that read every size, weight, colour and radius from
 * DesignTokens.Shared and stamp each element through Id. Text is the base builder, and Kicker,
 * SectionTitle, Callout and Caption are preset token and colour pairs over it. Panel is the base
 * bordered box that MetaCard, NoteBox, HonestBanner and GradeRail fill with content. Child
 * elements get ids derived from the parent id plus a suffix such as ".label", ".value" or ".text",
 * so automation can reach both the container and its text.
 */
using System;
using System.Collections.Generic;
using VeltaRex.Resources;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

/// Style helpers.
public static class Ds
{
    /// <summary>
    /// Read from DesignTokens.Shared on every access, not cached in this class.
    /// </summary>
    private static DesignTokens T => DesignTokens.Shared;

    public static double Space(string key) => T.Space(key);
    public static double Font(string name) => T.FontSize(name);

    /// Stable id as name + Tag (twin of .accessibilityIdentifier; UI Automation).
    public static TControl Id<TControl>(this TControl el, string id) where TControl : FrameworkElement
    {
        // Setting both the automation id and Tag to the same string replaces any earlier Tag.
        // Returning the element lets callers wrap a constructor call in one expression.
        AutomationProperties.SetAutomationId(el, id);
        el.Tag = id;
        return el;
    }

    /// <summary>
    /// Maps weight names to numeric weights: "bold" 700, "semibold" 600, "medium" 500, and any
    /// other name, including unknown ones, 400.
    /// </summary>
    private static Windows.UI.Text.FontWeight Wt(string w) => new() { Weight = (ushort)(w switch
    {
        "bold" => 700, "semibold" => 600, "medium" => 500, _ => 400 }) };

    public static TextBlock Text(string id, string content, string token = "body", string? colorKey = null)
    {
        // CharacterSpacing is in thousandths of an em, so tokens of size 17 or more get 0.2 em
        // tracking. For example, size 17 gets 200 and size 16 gets 0. A null colorKey falls back
        // to "Ink".
        var tb = new TextBlock
        {
            Text = content,
            FontSize = T.FontSize(token),
            FontWeight = Wt(T.FontWeight(token)),
            LineHeight = T.LineHeight(token),
            TextWrapping = TextWrapping.Wrap,
            Foreground = T.Brush(colorKey ?? "Ink"),
            CharacterSpacing = T.FontSize(token) >= 17 ? 200 : 0,
        };
        return Id(tb, id);
    }

    public static TextBlock Kicker(string id, string content) => Text(id, content, "footnote", "Brand");
    public static TextBlock SectionTitle(string id, string content) => Text(id, content, "title3", "Ink");
    public static TextBlock Callout(string id, string content, string? colorKey = null) => Text(id, content, "callout", colorKey ?? "Ink2");
    public static TextBlock Caption(string id, string content, string? colorKey = null) => Text(id, content, "caption", colorKey ?? "Ink3");

    public static Border Panel(double radius = 8, string fillKey = "Panel",
                               string lineKey = "LineSoft")
    {
        // The numeric radius only picks a token: 16 maps to "large", 4 to "small", and any other
        // value, including the default 8 or something like 12, maps to "medium".
        return new Border
        {
            Background = T.Brush(fillKey),
            BorderBrush = T.Brush(lineKey),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(T.Radius(radius == 16 ? "large" : radius == 4 ? "small" : "medium")),
            Padding = new Thickness(T.Space("s3")),
        };
    }

    /// The instrument plate: label over value.
    public static Border MetaCard(string id, string label, string value)
    {
        // Produces the ids id.label and id.value inside the card, and the card itself gets id.
        var stack = new StackPanel { Spacing = T.Space("s1") };
        stack.Children.Add(Caption(id + ".label", label));
        stack.Children.Add(Text(id + ".value", value, "body", "Ink"));
        var b = Panel(4, "Panel", "LineSoft");
        b.Child = stack;
        return Id(b, id);
    }

    public static Border NoteBox(string id, string content)
    {
        // Uses the stronger "Line" stroke, where MetaCard uses "LineSoft".
        var b = Panel(4, "Panel", "Line");
        b.Child = Text(id + ".text", content, "body", "Ink2");
        return Id(b, id);
    }

    public static Border HonestBanner(string id, string content, bool accent = false)
    {
        // accent switches fill, stroke and text together to the warning colour keys.
        var b = Panel(4, accent ? "WarnSoft" : "BrandSoft",
            accent ? "Warn" : "BrandLine");
        b.Child = Text(id + ".text", content, "footnote", accent ? "Warn" : "Ink2");
        return Id(b, id);
    }

    public static StackPanel VStack(double spacing = 12) => new() { Orientation = Orientation.Vertical, Spacing = spacing };
    public static StackPanel HStack(double spacing = 8) => new() { Orientation = Orientation.Horizontal, Spacing = spacing };

    public static Microsoft.UI.Xaml.Controls.Image AssetImage(string id, string file, double size = 112, string? alt = null)
    {
        // Without alt, the automation name falls back to the id string.
        var img = new Microsoft.UI.Xaml.Controls.Image { Width = size, Height = size, Stretch = Stretch.Uniform };
        img.Source = ResourceLocator.Image(file);
        AutomationProperties.SetName(img, alt ?? id);
        return Id(img, id);
    }

    /// Picture plate: uniform fit (never clipped), bounded width, floor height.
    public static Microsoft.UI.Xaml.Controls.Image HeroPlate(string id, string file, double width, double minHeight)
    {
        // Uniform stretch keeps the aspect ratio inside the fixed width, and MinHeight only sets a
        // floor. This builder sets no automation name.
        var img = new Microsoft.UI.Xaml.Controls.Image { Width = width, MinHeight = minHeight, Stretch = Stretch.Uniform };
        img.Source = ResourceLocator.Image(file);
        return Id(img, id);
    }

    /// Rating language: one rank chip per band.
    public static Border GradeRail(string id, IReadOnlyList<GradeBandDef> bands)
    {
        // Each band becomes a fixed-colour chip whose text id is id plus "." plus the rank, so
        // repeated ranks would produce repeated ids.
        var row = HStack(T.Space("s2"));
        foreach (var b in bands)
        {
            var box = new Border
            {
                Background = T.Brush(T.GradeColorKey(Enum.TryParse<GradeBand>(b.Rank, out var gb) ? gb : GradeBand.D)),
                CornerRadius = new CornerRadius(T.Radius("small")),
                Padding = new Thickness(T.Space("s2")),
                MinWidth = T.MinHit,
            };
            var t = Text(id + "." + b.Rank, b.Rank, "footnote", "Bg");
            box.Child = t;
            row.Children.Add(box);
        }
        var b2 = Panel(4, "Panel", "LineSoft");
        b2.Child = row;
        return Id(b2, id);
    }

    /// Small chip with a hairline border; shows a dash unless the band is shown.
    public static Border GradeRankChip(string subjectId, GradeBand? band = null, bool showBand = false)
    {
        var box = new Border
        {
            Background = T.Brush("Panel"),
            BorderBrush = T.Brush("LineSoft"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(T.Radius("small")),
            Padding = new Thickness(T.Space("s2"), T.Space("s1"), T.Space("s2"), T.Space("s1")),
        };
        // Shows the band name only when showBand is true and a band is given. Otherwise it shows
        // an em dash. The chip id is "chip." plus subjectId, and its caption id adds ".label".
        var label = showBand && band != null ? band.ToString() : "—";
        box.Child = Caption("chip." + subjectId + ".label", label, "Ink3");
        return Id(box, "chip." + subjectId);
    }

    public static Border HitArea(UIElement child)
    {
        // Enforces the token minimum hit size around the child. Unlike the other builders, it
        // assigns no id.
        var b = new Border { MinWidth = T.MinHit, MinHeight = T.MinHit };
        b.Child = child;
        return b;
    }
}
