namespace IxreVex.Client.Data.Entities;

/// <summary>
/// The signed-in user (one row). The profile picture itself is kept in a file, not here.
/// </summary>
public class User
{
    public string Id { get; set; }
    public string? Email { get; set; }
    public string? AltEmail { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public long LastLoginTime { get; set; }
    public bool HaveProfilePicture { get; set; }
    public string? Title { get; set; }
    public string? Telephone { get; set; }
    public string? AdUser { get; set; }
    public string? PrimaryCompanyId { get; set; }
    public string? PrimaryCompanyName { get; set; }
}
