/*
 * Declares an awaitable handler that takes a virtual file id, a file path, a long offset, an int
 * length and a full path.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFetchDataCancelationDelegate
{
    Task HandleFetchDataCancelation(string virtualFileId, string filePath, long offset, int length, string fullPath);
}
