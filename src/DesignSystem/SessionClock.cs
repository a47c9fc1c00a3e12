/*
 * Holds a footnote-style TextBlock with id shell.status, and Update replaces its text.
 */
using Microsoft.UI.Xaml.Controls;

namespace VeltaRex.DesignSystem;

/// The shell's live status word.
public sealed class SessionClock
{
    public TextBlock Control { get; }

    public SessionClock(string statusWord)
    {
        Control = Ds.Text("shell.status", statusWord, "footnote", "Ink2");
    }

    public void Update(string statusWord) => Control.Text = statusWord;
}
