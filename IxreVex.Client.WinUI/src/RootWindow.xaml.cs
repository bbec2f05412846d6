/*
 * Sets up the main window once it is built: the constructor loads the XAML, then resizes the
 * native app window to 1200 by 800, centers it in the nearest display's work area and sets a
 * minimum size. Closing is intercepted so the window hides instead of closing.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using WinRT.Interop;
using WinUIEx;

namespace IxreVex.Client.WinUI
{
    public sealed partial class RootWindow : Window
    {
        /// <summary>
        /// Set by GetAppWindow and read by CenterOnScreen, so GetAppWindow must run first.
        /// </summary>
        private Microsoft.UI.WindowId _windowId;
        private const int MinWidth = 850; // Minimum width for the window
        private const int MinHeight = 600; // Minimum height for the window
        public RootWindow()
        {
            this.InitializeComponent();
            SetupWindow();
        }
        private void SetupWindow()
        {
            var appWindow = GetAppWindow();
            // Without an AppWindow, none of the sizing, centering or close handling is applied.
            if (appWindow == null) return;
            // Resize window to ensure it fits
            appWindow.Resize(new Windows.Graphics.SizeInt32(1200, 800));
            // Runs after the resize so Size is 1200 by 800; on a 1920 by 1040 work area at the
            // origin, the window lands at 360, 120.
            CenterOnScreen(appWindow);

            // Simple window setup
            var windowManager = WindowManager.Get(this);
            windowManager.MinWidth = MinWidth;
            windowManager.MinHeight = MinHeight;
            appWindow.Closing += MainWindow_Closing;

        }
        private void MainWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            // Cancelling keeps the window object alive; it is only hidden.
            args.Cancel = true;
            this.Hide();
        }

        private void CenterOnScreen(AppWindow appWindow)
        {
            var displayArea = DisplayArea.GetFromWindowId(_windowId, DisplayAreaFallback.Nearest);
            if (displayArea == null) return;

            var position = appWindow.Position;
            position.X = displayArea.WorkArea.X + (displayArea.WorkArea.Width - appWindow.Size.Width) / 2;
            position.Y = displayArea.WorkArea.Y + (displayArea.WorkArea.Height - appWindow.Size.Height) / 2;
            appWindow.Move(position);
        }

        private AppWindow GetAppWindow()
        {
            var hWnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
            _windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
            return AppWindow.GetFromWindowId(_windowId);
        }
    }
}
