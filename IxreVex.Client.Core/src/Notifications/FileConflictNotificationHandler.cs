/*
 * MediatR handler that logs the conflicting file's name and open flag, then passes all five
 * notification fields to the notification handler service. It returns an already completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Controls.Notifications;

public class FileConflictNotificationHandler : INotificationHandler<FileConflictNotification>
{
    private readonly ILogger<FileConflictNotificationHandler> _logger;
    private readonly INotificationHandlerService _notificationHandlerService;

    public FileConflictNotificationHandler(
        ILogger<FileConflictNotificationHandler> logger,
        INotificationHandlerService notificationHandlerService)
    {
        _logger = logger;
        _notificationHandlerService = notificationHandlerService;
    }

    public Task Handle(FileConflictNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"FileConflictNotificationHanlder: Received notification for file {notification.VirtualFileName}. ShouldOpen: {notification.ShouldOpen}");

        // Four of these arguments are strings passed by position, so their order must match the
        // service parameters exactly; a swap would still compile.
        _notificationHandlerService.RecieveFileConflictNotification(
            notification.FullPath, 
            notification.RelativePath,
            notification.ShouldOpen,
            notification.VirtualFileName,
            notification.UserName);

        return Task.CompletedTask;
    }
}
