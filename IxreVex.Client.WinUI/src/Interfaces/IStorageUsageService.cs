/*
 * Contract for tracking storage sizes per share: an initial load, signed size deltas applied per
 * share, per-share and total snapshots, and adding or removing shares.
 */
using IxreVex.Client.Common.Models.DTOs.Shares;

namespace IxreVex.Client.WinUI.Interfaces;

public interface IStorageUsageService
{
    bool IsInitialized { get; }

    List<ShareViewModelDto> SharesWithDiskUsages { get; }

    Task InitialStorageUsage();

    ShareViewModelDto ApplyChanges(string shareId, long deltaSize, long deltaSizeOnDisk, bool isNeedRecalulation);

    /// <summary>
    /// The tuple carries both the logical total size and the size on disk.
    /// </summary>
    Task<(long TotalSize, long SizeOnDisk)> GetSnapshot();

    ShareViewModelDto GetShareSnapshot(string shareId);

    void AddShare(ShareViewModelDto addShare);

    void RemoveShare(ShareViewModelDto share);
}
