/*
 * Reports that a file's locally cached content has been cleared. It finds the file's record by
 * relative path to learn its share and reads the file's current length from the full path. It then
 * publishes a disk-usage notification for that share that lowers the size on disk by that length
 * and leaves the file size unchanged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Data.Entities;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnClearFileCacheDelegate : IOnClearFileCacheDelegate
{
    private readonly IMediator _mediator;
    private readonly ILogger<OnClearFileCacheDelegate> _logger;

    public OnClearFileCacheDelegate(IMediator mediator, ILogger<OnClearFileCacheDelegate> logger)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task ClearFileCacheDelegate(string fullPath, string relativePath)
    {
        VirtualFile virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery() { Path = relativePath });

        // Length is read at call time, and the same value is both logged and subtracted below.
        FileInfo fileInfo = new FileInfo(fullPath);

        _logger.LogInformation($"Clear cache for {fullPath} with file size {fileInfo.Length}");

        // For a 4096-byte file this publishes FileSize = 0 and SizeOnDisk = -4096.
        await _mediator.Publish(new ShareDiskUsageUpdatedNotification() { ShareId = virtualFile.ShareId, FileSize = 0, SizeOnDisk = -fileInfo.Length });
    }
}
