using MediatR;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Core.Controls.Queries.Shares;
using Microsoft.Extensions.Logging;
using IxreVex.Client.WinUI.Interfaces;
using System.IO;
using IxreVex.Client.Common.Helpers;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Service to track storage usage
/// </summary>
public class StorageUsageService : IStorageUsageService
{
    /// <summary>
    /// Medaitr instance for sending and receiving notifications
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Service to handle configuration
    /// </summary>
    private readonly IConfigService _configService;

    /// <summary>
    /// Logger instance for logging
    /// </summary>
    private readonly ILogger<StorageUsageService> _logger;

    /// <summary>
    /// Total size of all files in the drive
    /// </summary>
    private long TotalSize { get; set; }

    /// <summary>
    /// Total size of all files on disk
    /// </summary>
    private long TotalSizeOnDisk { get; set; }

    /// <summary>
    /// List of shares with disk usage
    /// </summary>
    private List<ShareViewModelDto> _sharesWithDiskUsages = [];

    /// <summary>
    /// Detects if shared are initaziallied 
    /// </summary>
    private bool _isInitialaze;

    /// <summary>
    /// Gets the shares with their disk usage
    /// </summary>
    public List<ShareViewModelDto> SharesWithDiskUsages => _sharesWithDiskUsages;

    /// <summary>
    /// Gets a value indicating whether the service is initialized
    /// </summary>
    public bool IsInitialized => _isInitialaze;

    /// <summary>
    /// Constructor
    /// </summary>
    public StorageUsageService(IMediator mediator, IConfigService configService, ILogger<StorageUsageService> logger)
    {
        _mediator = mediator;
        _configService = configService;
        _logger = logger;
    }

    /// <summary>
    /// Applies changes to the storage usage of a share
    /// </summary>
    /// <param name="shareId">The id of the share</param>
    /// <param name="deltaSize">The change in size of the share in bytes</param>
    /// <param name="deltaSizeOnDisk">The change in size of the share on disk in bytes</param>
    /// <param name="isNeedRecalulation">Whether the need recalculation of the files</param>
    /// <returns>The updated share with new storage usage values</returns>
    public ShareViewModelDto? ApplyChanges(string shareId, long deltaSize, long deltaSizeOnDisk, bool isNeedRecalulation)
    {
        ShareViewModelDto? share = _sharesWithDiskUsages.FirstOrDefault(s => s.Id == shareId);

        if (share is not null)
        {
            // An unknown shareId leaves all totals untouched and returns null.
            _logger.LogInformation($"Apply changes for shareId {share.Id}");
            if (isNeedRecalulation)
            {
                _logger.LogInformation($"Apply changes for shareId {share.Id} with need recalculation");
                // Share folders on disk to get real folder size, needs open share folder

                string sharePath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, share.Name);

                // Recalculation reads the real folder under the local root named after the share.
                long totalSizeOnDisk = FolderHelpers.GetFolderSizeOnDisk(sharePath);
                long totalSize = FolderHelpers.GetFolderSize(sharePath);

                share.TotalSpaceInBytes = totalSize;
                share.UsedSpaceInBytes = totalSizeOnDisk;

                // Only shares flagged UsedForTotalSpace count toward TotalSize, so nested shares
                // are not counted twice; disk usage counts every share.
                TotalSize = SharesWithDiskUsages.Where(x => x.UsedForTotalSpace).Sum(x => x.TotalSpaceInBytes);
                TotalSizeOnDisk = SharesWithDiskUsages.Sum(x => x.UsedSpaceInBytes);
                _logger.LogInformation($"Apply changes for shareId {share.Id} with need recalculation");
            }
            else
            {
                share.TotalSpaceInBytes += deltaSize;
                share.UsedSpaceInBytes += deltaSizeOnDisk;
                _logger.LogInformation($"Apply changes for shareId {share.Id} where NOT need recalculation and changes files {deltaSize} and {deltaSizeOnDisk}");
                if (share.UsedForTotalSpace)
                {
                    // Delta updates are clamped at zero for the totals, but not for the share's
                    // own values.
                    TotalSize = Math.Max(0, TotalSize + deltaSize);
                }
                TotalSizeOnDisk = Math.Max(0, TotalSizeOnDisk + deltaSizeOnDisk);
            }
            
            // Example: 250 used of 1000 total gives 250*100/1000 = 25; zero total gives 0.
            share.UsedSpacePercentage = (int)(share.TotalSpaceInBytes != 0 ? share.UsedSpaceInBytes * 100 / share.TotalSpaceInBytes : 0);
        }

        return share;
    }

    /// <summary>
    /// Gets the current storage usage
    /// </summary>
    /// <returns>A tuple containing the total size and total size on disk</returns>
    public async Task<(long TotalSize, long SizeOnDisk)> GetSnapshot()
    {
       if(!_isInitialaze)
        {
            // The first snapshot loads shares lazily; later calls return the cached totals.
            await InitialStorageUsage();
        }

        return ( TotalSize, TotalSizeOnDisk );
    }

    /// <summary>
    /// Initializes the storage usage
    /// </summary>
    public async Task InitialStorageUsage()
    {
        IEnumerable<ShareViewModelDto> localShares = await _mediator.Send(new GetLocalSharesWithDiskUsagesQuery());
        // Replaces the whole list, dropping shares added before.
        _sharesWithDiskUsages = [.. localShares];
        _isInitialaze = true;
        // Same rule as elsewhere: nested shares are excluded from TotalSize.
        TotalSize = SharesWithDiskUsages.Where(x => x.UsedForTotalSpace).Sum(x => x.TotalSpaceInBytes);
        TotalSizeOnDisk = SharesWithDiskUsages.Sum(x => x.UsedSpaceInBytes);
    }

    /// <summary>
    /// Gets the storage usage snapshot of a share
    /// </summary>
    /// <param name="shareId">The id of the share</param>
    /// <returns>The share with storage usage values</returns>
    public ShareViewModelDto? GetShareSnapshot(string shareId)
    {
        return _sharesWithDiskUsages.FirstOrDefault(s => s.Id == shareId);
    }

    /// <summary>
    /// Adds a share
    /// </summary>
    /// <param name="newShare">The share to be added</param>
    public void AddShare(ShareViewModelDto newShare)
    {
        // A share whose Id is already listed is ignored.
        if (!_sharesWithDiskUsages.Any(x => x.Id == newShare.Id))
        {
            _sharesWithDiskUsages.Add(newShare);

            // Recalculate Total Size without nested shares
            foreach (ShareViewModelDto? nested in _sharesWithDiskUsages.Where(x => x.ParentShareId == newShare.Id || x.ParentShareWithNoAccessId == newShare.Id))
            {
                // Children of the new share, by either parent field, stop counting toward
                // TotalSize because the parent now covers them.
                nested.UsedForTotalSpace = false;
            }

            TotalSize = SharesWithDiskUsages.Where(x => x.UsedForTotalSpace).Sum(x => x.TotalSpaceInBytes);
            TotalSizeOnDisk = SharesWithDiskUsages.Sum(x => x.UsedSpaceInBytes);
        }
    }

    /// <summary>
    /// Removes a share from storage usage
    /// </summary>
    /// <param name="share">The share to be removed</param>
    public void RemoveShare(ShareViewModelDto share)
    {
        _sharesWithDiskUsages.Remove(share);

        // Only ParentShareId children are restored to the total; ParentShareWithNoAccessId
        // children stay excluded.
        foreach (ShareViewModelDto? nested in _sharesWithDiskUsages.Where(x => x.ParentShareId == share.Id))
        {
            nested.UsedForTotalSpace = true;
        }

        TotalSize = SharesWithDiskUsages.Where(x => x.UsedForTotalSpace).Sum(x => x.TotalSpaceInBytes);
        TotalSizeOnDisk = SharesWithDiskUsages.Sum(x => x.UsedSpaceInBytes);
    }
}
