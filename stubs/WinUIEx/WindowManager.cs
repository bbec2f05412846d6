// Stand-in for the WinUIEx package (no registry here serves it): only the members the WinUI app calls
// (WindowManager.Get, MinWidth, MinHeight, Window.Hide), done over the Windows App SDK's AppWindow.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace WinUIEx;

public class WindowManager
{
    private static readonly ConditionalWeakTable<Window, WindowManager> Managers = new();
    private readonly Window _window;
    private double _minWidth;
    private double _minHeight;

    private WindowManager(Window window) => _window = window;

    public static WindowManager Get(Window window) => Managers.GetValue(window, w => new WindowManager(w));

    /// <summary>Minimum width in device-independent pixels.</summary>
    public double MinWidth
    {
        get => _minWidth;
        set { _minWidth = value; Presenter.PreferredMinimumWidth = (int)(value * Scale); }
    }

    /// <summary>Minimum height in device-independent pixels.</summary>
    public double MinHeight
    {
        get => _minHeight;
        set { _minHeight = value; Presenter.PreferredMinimumHeight = (int)(value * Scale); }
    }

    private OverlappedPresenter Presenter => (OverlappedPresenter)_window.AppWindow.Presenter;

    private double Scale => GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(_window)) / 96d;

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);
}

public static class WindowExtensions
{
    public static void Hide(this Window window) => window.AppWindow.Hide();
}
