/*
 * Storage limit settings; Unlimited and HardLimit default to true, MaxStorage to 0.
 */
namespace IxreVex.Client.Common.Models.DTOs.Shares;

public class ShareLimitsDto
{
    public bool Unlimited { get; set; } = true;
    public int MaxStorage { get; set; }
    public bool HardLimit { get; set; } = true;
}
