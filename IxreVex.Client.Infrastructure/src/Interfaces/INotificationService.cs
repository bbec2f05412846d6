namespace IxreVex.Client.Infrastructure.Interfaces;

using IxreVex.Client.Common.Models.Toasts;

/// <summary>Service for handling notifications that later are passed on to notification toast</summary>
public interface INotificationService
{
	/// <summary>Event that will fire when a new notification has been added
	/// Subscribed by NotificationToastViewModel
	/// </summary>
	event EventHandler<NotificationBase> NotificationFiredEvent;

	/// <summary>Handle the notification
	/// Fires the NotificationFiredEvent
	/// </summary>
	/// <param name="notificationContent">The notification to fire</param>
	void HandleNotification(NotificationBase notificationContent);
}
