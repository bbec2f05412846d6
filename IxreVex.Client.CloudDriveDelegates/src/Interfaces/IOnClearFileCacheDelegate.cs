/*
 * Declares an async operation taking a file's full and relative paths.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces
{
    public interface IOnClearFileCacheDelegate
    {
        Task ClearFileCacheDelegate(string fullPath, string relativePath);
    }
}
