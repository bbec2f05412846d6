/*
 * Shows the monitor page in a fixed-size window placed at the bottom-right of the work area of the
 * monitor it sits on. The constructor first sets the title (product name plus a localized label),
 * the icon, an overlapped presenter with minimize, maximize and resize turned off, and the
 * position, then navigates the frame to MonitorView. Closing is cancelled and the window is only
 * hidden, so the same instance can later be shown again and driven through ReloadContent,
 * SetWindowOverlappedState and SetTitleBarTheme.
 */
namespace IxreVex.Client.WinUI.Views.Windows;

using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Extensions;


using System;
using System.Runtime.InteropServices;
using global::Windows.UI.ViewManagement;
using Microsoft.UI.Xaml;
using IxreVex.Client.Common.Models.DTOs.Skinning;

public sealed partial class MonitorWindow : Window
{
    /// <summary>
    /// Only assigned here, so both title builders use the config loaded when the window was
    /// constructed.
    /// </summary>
    SkinningConfigDto _skinning = SkinningService.LoadConfig();

    public MonitorWindow()
    {
        InitializeComponent();
        ConfigureWindow();

        MonitorFrame.Navigate(typeof(MonitorView));
    }

    public void ReloadContent()
    {
        // Navigating to the type of the page now shown rebuilds that page, and the title is then
        // rebuilt the same way ConfigureWindow builds it.
        Type? pageType = this.MonitorFrame.Content.GetType();
        if (pageType != null)
        {
            MonitorFrame.Navigate(pageType);
        }
        Title = _skinning.ProductName + " " + StringResourceExtension.ProvideValue("l_Monitor");
    }

    private void ConfigureWindow()
    {
        Title = _skinning.ProductName + " " + StringResourceExtension.ProvideValue("l_Monitor");
        this.AppWindow.Closing += WindowClosing;
        this.AppWindow.SetIcon(SkinningService.GetSysTrayIconPath("Icon.ico", AppDomain.CurrentDomain.BaseDirectory));
        this.AppWindow.SetPresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped);
        // The cast holds because the presenter was set to Overlapped on the line above.
        var p = (Microsoft.UI.Windowing.OverlappedPresenter)this.AppWindow.Presenter;
        p.IsMinimizable = false;
        p.IsMaximizable = false;
        p.IsResizable = false;

        MoveToBottomRightLogical(400, 420);
    }

    private void WindowClosing(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
    {
        // Cancelling keeps the window object alive so callers can show it again.
        args.Cancel = true;

        // Instead of closing, hide the win
        this.AppWindow.Hide();
    }

    public void SetWindowOverlappedState(bool newState)
    {
        // Relies on the presenter still being the overlapped one set in ConfigureWindow.
        var p = (Microsoft.UI.Windowing.OverlappedPresenter)this.AppWindow.Presenter;
        p.IsAlwaysOnTop = newState;
    }
    public void SetTitleBarTheme(ElementTheme theme)
    {
        var uiSettings = new global::Windows.UI.ViewManagement.UISettings();
        var color = uiSettings.GetColorValue(global::Windows.UI.ViewManagement.UIColorType.Background);
        // Default uses the system background colour, Dark uses black, and any other theme uses
        // white; the foreground helpers always give the opposite.
        this.AppWindow.TitleBar.BackgroundColor = GetColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.ForegroundColor = GetInversedColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.ButtonBackgroundColor = GetColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.ButtonForegroundColor = GetInversedColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.InactiveBackgroundColor = GetColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.InactiveForegroundColor = GetInversedColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.ButtonInactiveBackgroundColor = GetColorBasedOnTheme(theme, color);
        this.AppWindow.TitleBar.ButtonInactiveForegroundColor = GetInversedColorBasedOnTheme(theme, color);
    }
    private global::Windows.UI.Color GetColorBasedOnTheme(ElementTheme theme, global::Windows.UI.Color background)
    {
        return theme switch
        {
            ElementTheme.Default => background,
            ElementTheme.Dark => Microsoft.UI.Colors.Black,
            _ => Microsoft.UI.Colors.White,
        };
    }

    private global::Windows.UI.Color GetInversedColorBasedOnTheme(ElementTheme theme, global::Windows.UI.Color background)
    {
        return theme switch
        {
            ElementTheme.Default => background == Microsoft.UI.Colors.White ? Microsoft.UI.Colors.Black : Microsoft.UI.Colors.White,
            ElementTheme.Dark => Microsoft.UI.Colors.White,
            _ => Microsoft.UI.Colors.Black,
        };
    }
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hWnd);
    private double GetScaleFactorForWindow()
    {
        uint dpi = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
        // 96 DPI is 100% scaling, so for example 144 DPI gives 1.5.
        return dpi / 96.0; // 1.0, 1.25, 1.5, 2.0, 2.5, 3.0, ...
    }
    private void MoveToBottomRightLogical(int widthDip, int heightDip, int marginDip = 20)
    {
        // Convert logical (DIPs) → physical pixels using current DPI, so layout is DPI-agnostic.
        double scale = GetScaleFactorForWindow();
        int w = (int)Math.Round(widthDip * scale);
        int h = (int)Math.Round(heightDip * scale);
        int margin = (int)Math.Round(marginDip * scale);

        // Find the window's current monitor
        var displayArea = Microsoft.UI.Windowing.DisplayArea.GetFromWindowId(this.AppWindow.Id, Microsoft.UI.Windowing.DisplayAreaFallback.Nearest);
        var work = displayArea.WorkArea; // excludes taskbar

        // Example at scale 1.5: w = 600, h = 630, margin = 30; for a work area at (0,0) sized
        // 1920x1040, x = 1920 - 600 - 30 = 1290 and y = 1040 - 630 - 30 = 380.
        int x = work.X + work.Width - w - margin;
        int y = work.Y + work.Height - h - margin;

        this.AppWindow.MoveAndResize(new global::Windows.Graphics.RectInt32(x, y, w, h));
    }
}
