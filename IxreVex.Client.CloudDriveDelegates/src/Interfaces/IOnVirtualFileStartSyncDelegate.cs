/*
 * Declares an awaitable handler that maps a relative path to a boolean, with the same shape as the
 * share start contract.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnVirtualFileStartSyncDelegate
{
    Task<bool> HandleVirtualFileStartSync(string relativePath);
}
