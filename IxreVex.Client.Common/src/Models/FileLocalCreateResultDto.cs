/*
 * Result of a local file create: the resulting record, plus flags for an already existing file and
 * a forbidden create.
 */
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Common.Models;

public class FileLocalCreateResultDto
{
    public VirtualFileDto VirtualFile { get; set; }
    public bool IsAlreadyExist { get; set; }
    public bool IsForbidden { get; set; }
}
