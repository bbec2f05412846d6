/*
 * Declares an awaitable lookup from a relative path to a VirtualFile that may be null. The old
 * relative path defaults to empty.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnGetVirtualFileDelegate
{
    Task<VirtualFile?> HandleGetVirtualFileDelegate(string relativeFilePath, string oldRelativeFilePath = "");
}
