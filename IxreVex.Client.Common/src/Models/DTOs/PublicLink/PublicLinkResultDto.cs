/*
 * Holds a public link's full link string, empty by default.
 */
namespace IxreVex.Client.Common.Models.DTOs.PublicLink;

public class PublicLinkResultDto
{
    public string FullLink { get; set; } = string.Empty;
}
