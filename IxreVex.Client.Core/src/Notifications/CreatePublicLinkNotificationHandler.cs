/*
 * MediatR handler that passes all five fields of a CreatePublicLinkNotification to the
 * notification handler service. It logs the domain and open flag first, then returns an already
 * completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Interfaces;

namespace IxreVex.Client.Core.Controls.Notifications;

public class CreatePublicLinkNotificationHandler : INotificationHandler<CreatePublicLinkNotification>
{
    private readonly ILogger<CreatePublicLinkNotificationHandler> _logger;
    private readonly INotificationHandlerService _notificationHandlerService;

    public CreatePublicLinkNotificationHandler(
        ILogger<CreatePublicLinkNotificationHandler> logger,
        INotificationHandlerService notificationHandlerService)
    {
        _logger = logger;
        _notificationHandlerService = notificationHandlerService;
    }

    public Task Handle(CreatePublicLinkNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"CreatePublicLinkNotificationHandler: Received notification for file {notification.Domain}. ShouldOpen: {notification.ShouldOpen}");

        // The arguments are positional and follow the notification's property order. ShouldOpen
        // and CreatePublicLinkInClipboard are both bools, so the compiler would not catch them
        // being swapped.
        _notificationHandlerService.ReceiveCreatePublicLinkNotification(
            notification.Domain,
            notification.ShouldOpen,
            notification.VirtualFile,
            notification.CompanySettings,
            notification.CreatePublicLinkInClipboard
        );
        // Nothing here is awaited, so the publish completes as soon as the service call returns.
        return Task.CompletedTask;
    }
}
