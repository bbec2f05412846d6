/*
 * Pairs a share association type with a company association type.
 */
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;

namespace IxreVex.Client.Common.Models.DTOs;

public class ShareAndCompanyAssociation
{
    public ShareAssociationType ShareAssociationType { get; set; }
    public AssociationType CompanyAssociationType { get; set; }
}
