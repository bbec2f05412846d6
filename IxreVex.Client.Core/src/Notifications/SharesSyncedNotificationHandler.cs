/*
 * MediatR handler for SharesSyncedNotification. It logs once and calls the service's no-argument
 * receive method, since the notification has no fields to pass. It then returns an already
 * completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Controls.Notifications;

public class SharesSyncedNotificationHandler : INotificationHandler<SharesSyncedNotification>
{
    private readonly ILogger<SharesSyncedNotificationHandler> _logger;
    private readonly INotificationHandlerService _notificationHandlerService;

    public SharesSyncedNotificationHandler(
        ILogger<SharesSyncedNotificationHandler> logger,
        INotificationHandlerService notificationHandlerService)
    {
        _logger = logger;
        _notificationHandlerService = notificationHandlerService;
    }

    public Task Handle(SharesSyncedNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation("SharesSyncedNotificationHandler: forwarding shares-synced signal to UI.");

        // Any exception from this call propagates to the publisher; there is no catch here.
        _notificationHandlerService.ReceiveSharesSyncedNotification();

        return Task.CompletedTask;
    }
}
