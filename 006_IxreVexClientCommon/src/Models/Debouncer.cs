using Windows.System;

namespace IxreVex.Client.Common.Models;

/// <summary>
/// Runs only the last action requested within the delay, on the dispatcher thread that created it.
/// </summary>
public class Debouncer
{
    private readonly DispatcherQueueTimer _timer;
    private readonly TimeSpan _delay;
    private Action _actionToDebounce;
    private object _lastParameter;

    public Debouncer(TimeSpan delay)
    {
        _delay = delay;
        // Must be built on a thread that has a DispatcherQueue; otherwise GetForCurrentThread
        // returns null and this throws.
        _timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _timer.Interval = _delay;
        _timer.Tick += OnTimerTick;
    }

    public void Debounce(Action<object> action, object parameter)
    {
        _actionToDebounce = () => action.Invoke(parameter);
        _lastParameter = parameter;

        // Restarting the timer pushes the run back by a full delay on every call.
        _timer.Stop();
        _timer.Start();
    }

    private void OnTimerTick(DispatcherQueueTimer sender, object args)
    {
        // The timer is stopped first so the action runs once and is not repeated each interval.
        _timer.Stop();

        _actionToDebounce?.Invoke();
    }
}
