/*
 * Contract for showing an internal notification on the desktop, with a signature shaped like an
 * event handler.
 */
using IxreVex.Client.Common.Models.Toasts;

namespace IxreVex.Client.WinUI.Interfaces
{
    public interface INotificationHandleService
    {
        void ShowNotificationOnDesktop(object sender, NotificationBase notification);
    }
}
