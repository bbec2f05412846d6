using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

/// <summary>
/// Request to create a public link for a share or a single file. ShareId and InternalName together
/// select the target.
/// </summary>
public class CreatePublicLinkDto
{

    public string? ShareId { get; set; }
    public string? InternalName { get; set; }

    // How many days to expire the link
    public int DaysToExpire { get; set; }

    // How many downloads before the link is disabled
    public int DownloadLimit { get; set; }

    // will be sent to the email used for sharing in the message
    public string? Message { get; set; }

    // Encrypt the downloaded file?
    public bool EnablePassword { get; set; }
    /// <summary>
    /// Read together with EnablePassword, which decides whether the password is used.
    /// </summary>
    public string? Password { get; set; }

    // Magic or Private
    public LinkTypes PublicLinkType { get; set; }

    // If Private then specify an email address to invite
    public List<Collaborator>? Collaborators { get; set; }

    // for public shared folders anonymous users can view, edit or create new files by default
    // but if you want they cant see each other, you can enable this flag
    public LinkSharingOptions SharingOptions { get; set; }
}

/// <summary>
/// Invitee for a private link, identified only by email. The email is set through the primary
/// constructor.
/// </summary>
public class Collaborator(string email)
{
    public string Email { get; set; } = email;
}
