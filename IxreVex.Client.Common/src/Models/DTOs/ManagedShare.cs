/*
 * Describes a share by id, name, optional ACL, company name, share type and parent share id;
 * ClientLoginDto lists these.
 */
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Common.Models.DTOs;

public class ManagedShare
{
    public string? ShareId { get; set; }
    public string? ShareName { get; set; }
    public ShareAcl? ShareAcl { get; set; }
    public string? CompanyName { get; set; }
    public ShareType ShareType { get; set; }
    public string? ParentShareId { get; set; }
}
