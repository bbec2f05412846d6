/*
 * Holds branding and sign-in settings: company and product names, primary domain, update and
 * installer names, an ASCII-only name, color, OAuth and OIDC options, support and browser URLs
 * with their visibility flags, and a forced global auth flag. Every string is nullable, so readers
 * must handle missing values.
 */
namespace IxreVex.Client.Common.Models.DTOs.Skinning;

public class SkinningConfigDto
{
    public string? CompanyName { get; set; }
    public string? ProductName { get; set; }
    public string? PrimaryDomain { get; set; }
    public string? UpdateName { get; set; }
    public bool OAuthIsEnabled { get; set; }
    public string? OAuthTenant { get; set; }
    public string? SupportUrl { get; set; }
    public bool PoweredByIsVisible { get; set; }
    public bool SupportLinkIsVisible { get; set; }
    public string? OpenBrowserUrl { get; set; }
    public bool OpenBrowserIsVisible { get; set; }
    public bool ForceGlobalAuth { get; set; }
    public string? OidcAuthority { get; set; }
    public string? Color { get; set; }
    public string? WebInstallerName { get; set; }
    public string? AsciiOnlyName { get; set; }
}
