/*
 * Declares an awaitable handler that maps a relative path to a boolean result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnShareStartSyncDelegate
{
    Task<bool> HandleShareStartSync(string relativePath);
}
