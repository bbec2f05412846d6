/*
 * Describes a link by numeric id, file name, directory flag and URL.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class PublicLinkDto
{
    public int Id { get; set; }
    public string FileName { get; set; } = null!;
    public bool IsDirectory { get; set; }
    public string Url { get; set; } = null!;
}
