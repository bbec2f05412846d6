/*
 * Declares an awaitable handler that yields a string. It takes paths, a long offset, an int
 * length, a file id, an int progress callback and a cancellation token.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFetchDataDelegate
{
    Task<string> HandleFetchingData(string filePath, long offset, int length, string virtulaFileId, string fullPath, Action<int> progressCallback, CancellationToken cancellationToken);
}
