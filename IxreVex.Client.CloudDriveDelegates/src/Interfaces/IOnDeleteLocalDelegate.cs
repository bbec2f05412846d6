/*
 * Declares an awaitable handler that takes a virtual file id, a relative path and a full path, and
 * returns a FileLocalDeleteResultDto.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnDeleteLocalDelegate
{
    Task<FileLocalDeleteResultDto> HandleLocalDelete(string virtualFileId, string relativeFilePath, string fullPath);
}
