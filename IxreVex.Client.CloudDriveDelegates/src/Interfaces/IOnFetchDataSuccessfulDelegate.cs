/*
 * Declares an awaitable handler with the same parameters, in the same order, as the
 * fetch-cancelation contract, and returns no result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFetchDataSuccessfulDelegate
{
    Task HandleFetchSucessfulData(string virtualFileId, string filePath, long offset, int length, string fullPath);
}
