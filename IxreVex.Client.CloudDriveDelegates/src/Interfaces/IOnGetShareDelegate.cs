/*
 * Declares an awaitable lookup from a relative file path to a Share, and the result may be null.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnGetShareDelegate
{
    Task<Share?> HandleGetShareDelegate(string relativeFilePath);
}
