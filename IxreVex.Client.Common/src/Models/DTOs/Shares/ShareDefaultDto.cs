/*
 * Holds a share's owner string and its category.
 */
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Common.Models.DTOs.Shares;

public class ShareDefaultDto
{
    public string? Owner { get; set; }
    public ShareCategory ShareCategory { get; set; }
}
