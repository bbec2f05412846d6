/*
 * Describes a local move: the resulting virtual file, a replace flag, and a second file marked for
 * deletion.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class FileLocalMoveResultDto
{
    public VirtualFileDto? VirtualFile { get; set; }
    public bool IsReplace { get; set; }
    public VirtualFileDto? VirtualFileForDelete { get; set; }
}
