/*
 * Holds one flag telling whether public-link approval is enabled.
 */
namespace IxreVex.Client.Common.Models.DTOs.Shares;

public class SharePublicLinkSettingsDto
{
    public bool ApprovalEnabled { get; set; }
}
