/*
 * Declares an awaitable handler that returns a list of Placeholder DTOs for a given relative path
 * and id.
 */
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFetchPlaceholdersDelegate
{
    Task<List<Placeholder>> HandleFetchingPlaceholders(string relativePath, string id);
}
