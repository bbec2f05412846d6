using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Common.Models.DTOs.Shares;

/// <summary>
/// Share as returned by the service. The ACL fields are public fields, not properties, so
/// serializers that only pick up properties skip them.
/// </summary>
public class ShareDto
{
    public string? Id { get; set; }
    // this token is only set when you get a share of another using a new login (JWT token) that has a AclToken
    public string AclToken = null!;

    // this token is only set when you get a share of another using a new login (JWT token) that has an AclToken
    // if you click gethAllShares and all shares is none null, then the owner has it.
    public ACLType? AclType;

    // CompanyId to company
    public string? CompanyId { get; set; }
    public string? CompanyName { get; set; }

    // VirtualFileId is the root parrent object in a shareDto
    // so you can also use it for the method getContentForDirectory in virtual files to populate tree
    public string? VirtualFileId { get; set; }

    // name of the share
    public string? Name { get; set; }

    public ShareDefaultDto? ShareDefault { get; set; }
    /// <summary>
    /// Counter for the share. RfVirtualFileDto carries it too, so the two can be compared.
    /// </summary>
    public int ShareTick { get; set; }
    public SpaceUsageDto? SpaceUsage { get; set; }
    public ShareLimitsDto? Limits { get; set; }
    public ShareType ShareType { get; set; }
    /// <summary>
    /// Ids of the share's child shares. ParentShareId points the other way.
    /// </summary>
    public List<string>? ShareIds { get; set; }
    public string? ParentShareId { get; set; }
    public TimeStampsDto? TimeStamps { get; set; }
    public SharePublicLinkSettingsDto? PublicLinkSettings { get; set; }
    /// <summary>
    /// An absent value deserializes to the enum's zero value.
    /// </summary>
    public ShareAssociationType ShareAssociationType { get; set; }
    public string? Domain { get; set; }

    // This is used in AddCustomSharedFolder->GetAllShareViewModels
    public string? LocalName { get; set; }
}
