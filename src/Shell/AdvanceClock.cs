using Microsoft.UI.Xaml;
using VeltaRex.Contracts;
using VeltaRex.Screens;

namespace VeltaRex.Shell;

/// <summary>
/// The inter-round rest clock: on a revealed round that will advance, it moves on to the
/// next round after the configured rest seconds (at least one).
/// </summary>
public sealed class AdvanceClock
{
    private readonly AssessmentSession _session;
    private readonly DispatcherTimer _timer;

    public AdvanceClock(AssessmentSession session)
    {
        _session = session;
        // Clamped so a zero or negative setting still gives a one-second rest.
        int seconds = Math.Max(1, SpecLoader.Shared.System.RoundRestSeconds);
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
        _timer.Tick += OnTick;
    }

    public bool IsRunning => _timer.IsEnabled;

    /// <summary>Arm the clock on a revealed round, quiet it anywhere else. Re-call it after every phase change.</summary>
    public void Sync(Phase phase)
    {
        if (phase == Phase.Result && _session.WillAdvance)
        {
            // Not restarting a running timer keeps repeated Sync calls from pushing the advance
            // later.
            if (!_timer.IsEnabled) _timer.Start();
        }
        else
        {
            Stop();
        }
    }

    /// <summary>Drop any scheduled advance, e.g. before replaying a round.</summary>
    public void Stop()
    {
        if (_timer.IsEnabled) _timer.Stop();
    }

    private void OnTick(object? sender, object e)
    {
        // Stopping first makes each arming fire once. The phase is rechecked because the session
        // may have moved on since Sync armed the clock.
        Stop();
        if (_session.Phase == Phase.Result && _session.WillAdvance) _session.Next();
    }
}
