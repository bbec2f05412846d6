namespace IxreVex.Client.Common.Models;

/// <summary>
/// Runs only the last action requested within the delay, on the thread that created it (through
/// its synchronization context: a WinUI 3 thread has a Microsoft.UI dispatcher queue, not a
/// Windows.System one).
/// </summary>
public class Debouncer
{
    private readonly Timer _timer;
    private readonly SynchronizationContext _context;
    private readonly TimeSpan _delay;
    private Action _actionToDebounce;
    private object _lastParameter;

    public Debouncer(TimeSpan delay)
    {
        _delay = delay;
        // Must be built on the UI thread, whose context the action is posted to.
        _context = SynchronizationContext.Current;
        _timer = new Timer(_ => OnTimerTick());
    }

    public void Debounce(Action<object> action, object parameter = null)
    {
        _actionToDebounce = () => action.Invoke(parameter);
        _lastParameter = parameter;

        // Restarting the timer pushes the run back by a full delay on every call.
        _timer.Change(_delay, Timeout.InfiniteTimeSpan);
    }

    private void OnTimerTick()
    {
        // The timer fires once per restart, so the action runs once and is not repeated each interval.
        var action = _actionToDebounce;
        _context.Post(_ => action?.Invoke(), null);
    }
}
