/*
 * Wraps a platform Button with a control state that selects its token colors and decides whether
 * clicks run. The constructor applies sizes, padding and corner radius from the design tokens,
 * sets the automation id and name, and starts in Normal. The click handler, SetState and the
 * callback share the State field, which is how the callback can leave a state in place.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

/// <summary>Bouton du cockpit avec état de contrôle (§9.5) et atteignable clavier (§9.8).</summary>
public sealed class DsButton
{
    public Button Control { get; }
    public ControlState State { get; private set; } = ControlState.Normal;

    public DsButton(string id, string content, Action onClick, bool primary = false, double minWidth = 0)
    {
        _primary = primary;
        _onClick = onClick;
        // A minWidth of zero or less falls back to the minimum hit size.
        var b = new Button { Content = content, MinWidth = minWidth > 0 ? minWidth : T.MinHit, MinHeight = T.MinHit };
        b.FontSize = T.FontSize("body");
        b.Padding = new Thickness(T.Space("s4"), T.Space("s2"), T.Space("s4"), T.Space("s2"));
        b.CornerRadius = new CornerRadius(T.Radius("small"));
        Control = b;
        Ds.Id(Control, id);
        // The screen-reader name is the visible text.
        AutomationProperties.SetName(Control, content);
        b.Click += (_, _) =>
        {
            // This repeats the IsEnabled rule set in SetState, so a click that still arrives is
            // ignored.
            if (State == ControlState.Disabled || State == ControlState.Loading)
            {
                return;
            }
            // Pressed lasts only for the synchronous callback. Afterwards the state returns to
            // Normal, unless the callback set another state (a toggle's Selected, say).
            SetState(ControlState.Pressed);
            _onClick();
            if (State == ControlState.Pressed) SetState(ControlState.Normal);
        };
        // Applies the Normal colors right away, so the button never shows unstyled.
        SetState(ControlState.Normal);
    }

    private static DesignTokens T => DesignTokens.Shared;
    private readonly bool _primary;
    private readonly Action _onClick;

    public void SetState(ControlState s)
    {
        State = s;
        // Both Disabled and Loading disable the platform control, which also takes it out of
        // keyboard focus.
        Control.IsEnabled = s != ControlState.Disabled && s != ControlState.Loading;
        (string background, string foreground, string border) = s switch
        {
            ControlState.Pressed => ("Brand", "Bg", "BrandLine"),
            ControlState.Disabled => ("Panel", "Ink3", "LineSoft"),
            ControlState.Loading => ("BrandSoft", "Ink3", "BrandLine"),
            ControlState.Selected => ("BrandSoft", "Brand", "BrandLine"),
            ControlState.Error => ("ErrSoft", "Err", "Err"),
            _ => _primary ? ("Brand", "Bg", "BrandLine") : ("Panel", "Ink", "Line"),
        };
        // Brushes come from the palette current when this runs. A change of appearance shows only
        // after another SetState.
        Control.Background = T.Brush(background);
        Control.Foreground = T.Brush(foreground);
        Control.BorderBrush = T.Brush(border);
        Control.BorderThickness = new Thickness(1);
    }

    /// <summary>
    /// Enabling always returns to Normal, which clears Selected or Error.
    /// </summary>
    public void SetEnabled(bool enabled) => SetState(enabled ? ControlState.Normal : ControlState.Disabled);

    /// <summary>
    /// The primary flag only matters in the default branch, where Normal uses the brand colors.
    /// </summary>
    public static DsButton Primary(string id, string content, Action onClick, double minWidth = 0) =>
        new(id, content, onClick, true, minWidth);
}
