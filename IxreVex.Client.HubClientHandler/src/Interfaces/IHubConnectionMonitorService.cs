/*
 * Declares Start and Stop methods that take no arguments, run synchronously and return nothing.
 */
namespace IxreVex.Client.HubClientHandler.Interfaces
{
    public interface IHubConnectionMonitorService
    {
        void Start();
        void Stop();
    }
}
