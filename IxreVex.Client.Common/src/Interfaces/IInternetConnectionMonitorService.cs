/*
 * Declares connection monitoring with start, stop, the current state and a change event.
 */
namespace IxreVex.Client.Common.Interfaces;

public interface IInternetConnectionMonitorService
{
    event Action<bool>? ConnectionStatusChanged;

    bool IsConnected { get; }

    void Start();

    void Stop();
}
