/*
 * Declares an awaitable call that takes a full path and an integer total, and returns no result.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnDownloadCountDelegate
{
    Task SendInformationForDownloadCount(string fullPath, int totalNumber);
}
