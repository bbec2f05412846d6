/*
 * Declares an awaitable handler that takes a full path followed by a relative path, and returns no
 * result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFileUpdateDelegate
{
    Task HandleFileUpdating(string fullpath, string relativePath);
}
