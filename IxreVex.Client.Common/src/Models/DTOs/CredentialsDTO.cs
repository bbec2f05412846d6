/*
 * Holds a username and password pair; both start null until assigned.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class CredentialsDTO
{
    public string Username { get; set; } = null!;
    public string Password { get; set; } = null!;
}
