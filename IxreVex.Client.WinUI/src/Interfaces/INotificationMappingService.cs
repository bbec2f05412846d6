/*
 * Contract for converting an internal notification model into a Windows ToastNotification; the in
 * modifier passes the reference read-only.
 */
using IxreVex.Client.Common.Models.Toasts;
using Windows.UI.Notifications;

namespace IxreVex.Client.WinUI.Interfaces
{
    public interface INotificationMappingService
    {
        ToastNotification MapInternalNotificationToDesktopNotification(in NotificationBase notification);
    }
}
