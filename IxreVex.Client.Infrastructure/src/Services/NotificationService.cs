/*
 * Relays notifications to subscribers by raising an event synchronously on the caller's thread.
 */
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Infrastructure.Interfaces;
using System;

namespace IxreVex.Client.Infrastructure.Services;
public class NotificationService : INotificationService
{
    public event EventHandler<NotificationBase> NotificationFiredEvent = default!;
    public void HandleNotification(NotificationBase notification)
    {
        // With no subscribers, the null-conditional call makes this a no-op.
        NotificationFiredEvent?.Invoke(this, notification);
    }
}
