/*
 * Declares an awaitable handler that takes a virtual file id, old and new paths and a relative
 * path, and returns a FileLocalMoveResultDto.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnMoveLocalDelegate
{
    Task<FileLocalMoveResultDto> HandleLocalMove(string virtualFileId, string oldPath, string newPath, string newRelativePathFromNew);
}
