/*
 * Declares an awaitable handler that takes six string arguments and returns a VirtualFile. The
 * arguments are a new name, an id, and old and new full and relative paths.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnRenameLocalDelegate
{
    Task<VirtualFile> HandleLocalRename(string newFileName, string virtualFileId, string relativeFilePath, string oldFullPath, string newFullPath, string oldRelativeFilePath);
}
