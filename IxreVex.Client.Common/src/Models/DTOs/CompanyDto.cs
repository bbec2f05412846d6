/*
 * Adds default settings, public-link settings and an association type (initially Internal) to
 * CompanyIdentityDto; both settings objects start as null despite their non-nullable types.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class CompanyDto : CompanyIdentityDto
{
    public CompanyDefaultDto CompanyDefault { get; set; } = null!;
    public PublicLinkSettingsDto PublicLinkSettings { get; set; } = null!;
    public AssociationType AssociationType { get; set; } = AssociationType.Internal;
}
