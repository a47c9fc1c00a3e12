/*
 * Builds a panel for a page state, showing the state name as a caption, the shared honesty
 * statement and one primary action button wired to the caller's callback. Permission and End get
 * their own action labels, and every other state uses the zero-state label.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

public static class StateViews
{
    private static CopyBook C => CopyBook.Shared;

    public static Border Build(PageState state, Action onAction)
    {
        var action = state switch
        {
            PageState.Permission => C.T("stateViews.permissionAction"),
            PageState.End => C.T("stateViews.endAction"),
            _ => C.T("stateViews.zeroAction"),
        };
        var stack = Ds.VStack(Ds.Space("s2"));
        stack.Children.Add(Ds.Caption("state.badge", state.ToString()));
        stack.Children.Add(Ds.Text("state.title", C.HonestyStatement, "body", "Ink2"));
        stack.Children.Add(new DsButton("state.action", action, onAction, true, 0).Control);
        var b = Ds.Panel(8, "Panel", "LineSoft");
        b.Child = stack;
        // The panel id is "state." plus the enum name.
        return Ds.Id(b, "state." + state.ToString());
    }

    /// <summary>
    /// Returns the token list of state names, not the PageState values.
    /// </summary>
    public static IReadOnlyList<string> All() => DesignTokens.Shared.PageStates;
}
