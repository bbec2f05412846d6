using MediatR;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Folder;
using IxreVex.Client.Core.Controls.Commands.Url;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.WinUI.Interfaces;
using System.Drawing;
using System.Windows.Forms;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// The class handles the tray service and controls the creation of the tray icon, the context menu's handling
/// </summary>
public class SystemTrayService : ISystemTrayService
{
    /// <summary>
    /// Used to hold the reference on <see cref="ILocalizationService"/> object
    /// </summary>
    private readonly ILocalizationService _localizationService;
    
    /// <summary>
    /// Used to hold the reference on <see cref="IMediator"/> object
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Used to hold the loaded <see cref="SkinningConfigDto"/> object
    /// </summary>
    private readonly SkinningConfigDto _skinningConfig;

    /// <summary>
    /// Constructor, registers the services and prepares <see cref="SkinningConfigDto"/> object
    /// </summary>
    /// <param name="localizationService"></param>
    /// <param name="mediator"></param>
    public SystemTrayService(ILocalizationService localizationService, IMediator mediator)
    {
        _localizationService = localizationService;
        _mediator = mediator;

        _skinningConfig = SkinningService.LoadConfig();
    }

    /// <summary>
    /// Used to create the <see cref="NotifyIcon"/> icon that is used in system tray
    /// </summary>
    /// <param name="icon"></param>
    /// <returns></returns>
    public NotifyIcon CreateNotifyIcon(NotifyIcon? icon = null)
    {
        if (icon != null)
        {
            // A supplied icon is returned as is, without applying the skin settings.
            return icon;
        }

        // The icon file is looked up next to the application binaries.
        string? iconPath = SkinningService.GetSysTrayIconPath("Icon.ico", AppDomain.CurrentDomain.BaseDirectory);

        return new NotifyIcon
        {
            Icon = new Icon(iconPath!),
            Text = _skinningConfig.ProductName,
            Visible = true,
            ContextMenuStrip = new ContextMenuStrip()
        };
    }

    /// <summary>
    /// Configures the context menu for the given <see cref="NotifyIcon"/> and sets required actions to handle the clicks
    /// </summary>
    /// <param name="icon"></param>
    public void ConfigureContextMenu(ref NotifyIcon icon)
    {
        if (icon == null)
        {
            return;
        }

        // An icon built elsewhere may have no menu, so one is created here.
        icon.ContextMenuStrip ??= new ContextMenuStrip();

        // Clearing first lets this method be called again without adding the items twice.
        icon.ContextMenuStrip.Items.Clear();

        // Add menu items
        AddContextMenuItem(ref icon, "l_openfolder", () =>
        {
            // Try to get the name of the webdrive from repository
            string? cloudDrivePath = _mediator.Send(new GetDrivePathQuery()).GetAwaiter().GetResult();

            // Trigger opening the folder action
            _mediator.Send(new OpenFolderCommand { FolderPath = cloudDrivePath });
        });

        // Items appear in the order they are added: open folder, browser, open app, exit.
        AddContextMenuItem(ref icon, "l_OpenInBrowser", () =>
        {
            // Trigger opening the urk action
            _mediator.Send(new OpenUrlCommand { Url = _skinningConfig.OpenBrowserUrl });
        });

        AddContextMenuItem(ref icon, "l_open", () =>
        {
            // Brings the main window back to the front from the tray.
            App.RootWindow.Activate();
        });

        AddContextMenuItem(ref icon, "l_Exit", () =>
        {
            // Ends the process at once with exit code 0.
            Environment.Exit(0);
        });
    }

    /// <summary>
    /// Creates the Context menu item and registers given action for specific item
    /// </summary>
    /// <param name="icon"></param>
    /// <param name="localizedText"></param>
    /// <param name="action"></param>
    private void AddContextMenuItem(ref NotifyIcon icon, string localizedText, Action action)
    {
        // The label is looked up through the localization service when the item is created, so
        // later language changes need a new call.
        ToolStripMenuItem menuItem = new ToolStripMenuItem(_localizationService[localizedText], null, (s, e) => action());
        
        icon.ContextMenuStrip!.Items.Add(menuItem);
    }
}
