/*
 * Contract for starting and stopping a sync scheduler.
 */
namespace IxreVex.Client.WinUI.Interfaces
{
    public interface ISyncSchedulerService
    {
        void Start();

        void Stop();
    }
}
