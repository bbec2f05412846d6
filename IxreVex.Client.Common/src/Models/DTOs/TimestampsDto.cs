/*
 * Tracks create, update and delete times as longs, each paired with who made that change.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class TimeStampsDto
{
    public long CreateTime { get; set; }
    public string? CreatedBy { get; set; }
    public long UpdateTime { get; set; }
    public string? UpdatedBy { get; set; }

    public long DeleteTime { get; set; }
    public string? DeletedBy { get; set; }
}
