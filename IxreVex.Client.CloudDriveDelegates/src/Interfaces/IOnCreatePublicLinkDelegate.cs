/*
 * Declares an async operation on a relative file path, returning a success flag.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnCreatePublicLinkDelegate
{
    Task<bool> HandleCreatePublicLink(string relativeFilePath, bool createPublicLinkInClipboard);
}
