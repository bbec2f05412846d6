/*
 * MediatR handler that passes a BlockedNotification's user name and authentication state to the
 * notification handler service, logging before and after. Handle returns an already completed task
 * once the service call returns, so an exception from that call reaches the publisher directly.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Controls.Notifications;

public class BlockedNotificationHandler : INotificationHandler<BlockedNotification>
{
    private readonly ILogger<BlockedNotificationHandler> _logger;
    private readonly INotificationHandlerService _notificationHandlerService;

    public BlockedNotificationHandler(
        ILogger<BlockedNotificationHandler> logger,
        INotificationHandlerService notificationHandlerService)
    {
        _logger = logger;
        _notificationHandlerService = notificationHandlerService;
    }

    /// <summary>
    /// cancellationToken is not used; once dispatched, the forward runs to completion.
    /// </summary>
    public Task Handle(BlockedNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"BlockedNotificationHandler: Starting handle logout notification.");
        _notificationHandlerService.RecieveBlockedNotification(notification.UserName, notification.AuthenticationState);
        _logger.LogInformation($"BlockedNotificationHandler: Finished handle logout success notification.");

        return Task.CompletedTask;
    }
}
