/*
 * Declares an awaitable handler that takes the full path first and the relative path second, and
 * returns a FileLocalCreateResultDto.
 */
using IxreVex.Client.Common.Models;

namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IOnFileCreateLocalDelegate
{
    Task<FileLocalCreateResultDto> HandleFileLocalCreating(string fullpath, string relativePath);
}
