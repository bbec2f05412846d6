/*
 * Service that callers start and stop, with no other members.
 */
namespace IxreVex.Client.WinUI.Interfaces
{
    public interface ICheckAuthorizationSchedulerService
    {
        void Start();
        void Stop();
    }
}
