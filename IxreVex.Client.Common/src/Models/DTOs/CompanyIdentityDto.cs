/*
 * Identifies a company by Id and Name; both start null until set.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class CompanyIdentityDto
{
    public string Id { get; set; } = null!;
    public string Name { get; set; } = null!;
}
