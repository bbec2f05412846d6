/*
 * Contract for creating a Windows Forms tray NotifyIcon and configuring its context menu.
 */
using System.Windows.Forms;

namespace IxreVex.Client.WinUI.Interfaces
{
    public interface ISystemTrayService
    {
        NotifyIcon CreateNotifyIcon(NotifyIcon icon = null);

        void ConfigureContextMenu(ref NotifyIcon icon);
    }
}
