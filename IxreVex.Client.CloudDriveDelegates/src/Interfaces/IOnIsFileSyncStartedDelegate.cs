/*
 * Declares an awaitable check that maps a full path to a boolean result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnIsFileSyncStartedDelegate
{
    Task<bool> IsFileSyncStarted(string fullPath);
}
