/*
 * Names a group by id and name, with an owner string.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class Group
{
    public string? GroupId { get; set; }
    public string? GroupName { get; set; }
    public string? Owner { get; set; }
}
