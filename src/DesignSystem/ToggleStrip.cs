/*
 * Builds a row of buttons, one per label in CopyBook.Shared.Toggles, and tracks three flags. Index
 * 0 flips LargeText and calls applyLargeText, index 1 flips MotionEnabled only, and index 2 flips
 * LightAppearance and calls applyAppearance. Each click repaints all buttons through Refresh and
 * then raises Changed. SetLocked disables every button without changing the flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

/// The shell's preview-toggle strip: large text, motion, light appearance.
public sealed class ToggleStrip
{
    private bool _locked;

    public StackPanel Control { get; }
    public bool LargeText { get; private set; }
    public bool LightAppearance { get; private set; }
    public bool MotionEnabled { get; private set; } = true;

    private readonly List<DsButton> _buttons = new();
    public event Action? Changed;

    public ToggleStrip(Action<bool> applyLargeText, Action<bool> applyAppearance)
    {
        Control = Ds.HStack(Ds.Space("s2"));
        var labels = CopyBook.Shared.Toggles;
        for (int i = 0; i < labels.Count; i++)
        {
            // Copying the index gives each callback its own value. Capturing the shared loop
            // variable would make every button see labels.Count.
            int idx = i;
            var b = new DsButton("footer.toggle." + i, labels[i], () =>
            {
                switch (idx)
                {
                    case 0: LargeText = !LargeText; applyLargeText(LargeText); break;
                    case 1: MotionEnabled = !MotionEnabled; break;
                    case 2: LightAppearance = !LightAppearance; applyAppearance(LightAppearance); break;
                }
                Refresh();
                Changed?.Invoke();
            }, false, 0);
            _buttons.Add(b);
            Control.Children.Add(b.Control);
        }
        Refresh();
    }

    private void Refresh()
    {
        var states = DesignTokens.Shared.ControlStates;
        for (int i = 0; i < _buttons.Count; i++)
        {
            // Buttons beyond the third always show as off, and clicking them only refreshes and
            // raises Changed.
            bool on = i switch { 0 => LargeText, 1 => MotionEnabled, 2 => LightAppearance, _ => false };
            // A lock overrides the selected state, so a locked strip shows every button disabled.
            _buttons[i].SetState(_locked ? ControlState.Disabled : on ? ControlState.Selected : ControlState.Normal);
            // Help text is ControlStates entry 4 when on and entry 0 when off. At returns an empty
            // string when the list is shorter.
            AutomationProperties.SetHelpText(_buttons[i].Control, on ? At(states, 4) : At(states, 0));
        }
    }

    private static string At(IReadOnlyList<string> list, int index) => index >= 0 && index < list.Count ? list[index] : "";

    public void SetLocked(bool locked) { _locked = locked; Refresh(); }
}
