/*
 * Service that callers start and stop, with no other members.
 */
namespace IxreVex.Client.WinUI.Interfaces;

public interface IExecuteCommandRequestSchedulerService
{
    void Start();

    void Stop();
}
