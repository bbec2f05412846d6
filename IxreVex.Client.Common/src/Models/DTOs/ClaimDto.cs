/*
 * Pairs an optional domain string with a flag marking it primary; UserDto keeps a list of these.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Models.DTOs;

public class ClaimDto
{
    public string? Domain { get; set; }
    public bool IsPrimary { get; set; }
}
