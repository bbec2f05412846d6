/*
 * Holds three long usage totals: disk, history and deleted.
 */
namespace IxreVex.Client.Common.Models.DTOs;

public class SpaceUsageDto
{
    public long DiskUsage { get; set; }

    public long HistoryUsage { get; set; }

    public long DeletedUsage { get; set; }
}
