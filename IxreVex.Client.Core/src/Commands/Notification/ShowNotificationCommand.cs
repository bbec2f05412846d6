/*
 * Hands a notification object to the notification service through the mediator. The result is
 * always true because the handler has no failure path of its own; any exception from the service
 * reaches the sender.
 */
using MediatR;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Notification;

public class ShowNotificationCommand : IRequest<bool>
{
    public NotificationBase Notification { get; set; } = null!;
}

public class ShowNotificationCommandHandler : IRequestHandler<ShowNotificationCommand, bool>
{
    private INotificationService _notificationService;

    public ShowNotificationCommandHandler(INotificationService _notificationService)
    {
        this._notificationService = _notificationService;
    }

    public async Task<bool> Handle(ShowNotificationCommand request, CancellationToken cancellationToken)
    {
        _notificationService.HandleNotification(request.Notification);

        return await Task.FromResult(true);
    }
}
