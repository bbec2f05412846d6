/*
 * Bundles a cookie field with nullable lists of managed shares and groups.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class ClientLoginDto
{
    public string? Cookie;
    public List<ManagedShare>? ManagedShares { get; set; }
    public List<Group>? Groups { get; set; }
}
