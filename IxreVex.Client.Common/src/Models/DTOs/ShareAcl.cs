using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

/// <summary>
/// Access rule for a share. Which rights field applies depends on whether the share is custom or
/// generic.
/// </summary>
public class ShareAcl
{
    // use for custom shares
    public string ShareId = null!;
    /// <summary>
    /// Enum fields default to their zero value when absent from the payload.
    /// </summary>
    public ACLType AclType;
    public ShareShareRights ShareShareRights;

    // use for generic shares
    public FileShareRights FileShareRights;

    // for global access tokens
    public string AclToken = null!;

    // from which user is this acl coming from
    public string? ByUserId;

}
