/*
 * Holds a user's identity, contact and profile data, last login time as a long, a company with its
 * settings, a primary company identity and a list of domain claims. The non-nullable references
 * start as null (null!) and hold null until deserialization or a caller sets them.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

// This is the user that is logged into the system
public class UserDto
{
    public string Id { get; set; } = null!;

    public string Email { get; set; } = null!;

    public string? AltEmail { get; set; }

    public string FirstName { get; set; } = null!;

    public string LastName { get; set; } = null!;

    public long LastLoginTime { get; set; }

    public string ProfilePicture { get; set; } = null!;

    public bool HaveProfilePicture { get; set; }

    public CompanyDto Company { get; set; } = null!;

    public string? Title { get; set; }

    public string? Telephone { get; set; }

    public string? AdUser { get; set; }

    public CompanyIdentityDto PrimaryCompany { get; set; } = null!;

    public List<ClaimDto> Domains { get; set; } = null!;
}
