/*
 * Reports whether a local delete succeeded, with the affected virtual file if any.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class FileLocalDeleteResultDto
{
    public VirtualFileDto? VirtualFile { get; set; }
    public bool IsSuccess { get; set; }
}
