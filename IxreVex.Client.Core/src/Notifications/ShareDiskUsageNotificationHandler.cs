/*
 * MediatR handler that receives ShareDiskUsageUpdatedNotification and forwards every field to the
 * notification handler service, logging before and after. It returns an already completed task
 * after the call.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Controls.Notifications;

public class ShareDiskUsageNotificationHandler : INotificationHandler<ShareDiskUsageUpdatedNotification>
{
    private readonly ILogger<ShareDiskUsageNotificationHandler> _logger;
    private readonly INotificationHandlerService _notificationHandlerService;

    public ShareDiskUsageNotificationHandler(
        ILogger<ShareDiskUsageNotificationHandler> logger,
        INotificationHandlerService notificationHandlerService)
    {
        _logger = logger;
        _notificationHandlerService = notificationHandlerService;
    }

    /// <summary>
    /// cancellationToken is not used, so cancelling does not stop the forward.
    /// </summary>
    public Task Handle(ShareDiskUsageUpdatedNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"ShareDiskUsageNotificationHandler: Starting handle share disk usage notification.");

        // All seven values are positional. FileSize and SizeOnDisk are both long, and
        // IgnoreDebounce and IsNeedRecalculation are both bool, so reordering either pair would
        // compile silently.
        _notificationHandlerService.ReciveShareDiskUsageUpdatedNotification(notification.ShareId, notification.FileSize, notification.Action, notification.NewName, notification.IgnoreDebounce, notification.SizeOnDisk, notification.IsNeedRecalculation);
        
        _logger.LogInformation($"ShareDiskUsageNotificationHandler: Finished handle share disk usage success notification.");

        return Task.CompletedTask;
    }
}
