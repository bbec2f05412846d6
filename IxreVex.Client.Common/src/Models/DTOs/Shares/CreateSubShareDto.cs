/*
 * Holds a virtual file id and a name for creating a sub-share.
 */
namespace IxreVex.Client.Common.Models.DTOs.Shares;

public class CreateSubShareDto
{
    public string? VirtualFileId { get; set; }
    public string? Name { get; set; }
}
