/*
 * Declares an awaitable check that maps a relative file path to a boolean result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnGetIsVirtualFileLockedDelegate
{
    Task<bool> HandleIOnGetIsVirtualFileLockedDelegate(string relativeFilePath);
}
