/*
 * Handles a canceled data fetch for a file. It loads the file's record by id to find its share and
 * publishes a disk-usage notification for that share. It then marks the Download session event for
 * the full path as Canceled.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnFetchDataCancelationDelegate : IOnFetchDataCancelationDelegate
{
    private readonly IMediator _mediator;
    private readonly ILogger<OnFetchDataCancelationDelegate> _logger;

    public OnFetchDataCancelationDelegate(IMediator mediator, ILogger<OnFetchDataCancelationDelegate> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task HandleFetchDataCancelation(string virtualFileId, string filePath, long offset, int length, string fullPath)
    {
        _logger.LogInformation("Starting cancel data fetch for FileId: " + virtualFileId);

        // The record is loaded only to get its ShareId for the notification.
        var file = await _mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });

        // Both deltas are 0, so this notification adds or subtracts no size for the share.
        await _mediator.Publish(new ShareDiskUsageUpdatedNotification()
        {
            ShareId = file.ShareId,
            FileSize = 0,
            SizeOnDisk = 0
        });

        // Marks the file's session event as Canceled for this path.
        await _mediator.Send(new UpdateLocalSessionEventCommand 
        {
            ActionType = ActionType.Download,
            ActionStatus = ActionStatus.Canceled,
            FullPath = fullPath
        });
    }
}
