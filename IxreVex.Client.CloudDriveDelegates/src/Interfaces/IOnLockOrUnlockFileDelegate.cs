/*
 * Declares an awaitable handler that takes a relative path and a full path, and returns a boolean.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnLockOrUnlockFileDelegate
{
    Task<bool> HandleLockOrUnlock(string relativeFilePath, string fullPath);
}
