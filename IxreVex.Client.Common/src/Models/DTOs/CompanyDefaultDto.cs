/*
 * Holds two company policy flags plus integer defaults for public-link expiry and download limit.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class CompanyDefaultDto
{
    public bool EnforceDefault { get; set; }
    public bool HardLimitPrivateShare { get; set; }
    public int PublicLinkExpireDefault { get; set; }
    public int PublicLinkDownloadLimit { get; set; }
}
