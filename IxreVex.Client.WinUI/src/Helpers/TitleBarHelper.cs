/*
 * Recolors the main window's caption buttons for a light or dark theme, then makes Windows redraw
 * the frame. ApplySystemThemeToCaptionButtons reads the actual theme of the app's title bar
 * element and hands it to UpdateTitleBar. Nothing changes unless the window extends its content
 * into the title bar. The redraw comes from a pair of Win32 WM_ACTIVATE messages sent through
 * user32 to the window handle.
 */
using System;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

using Windows.UI;
using Windows.UI.ViewManagement;

using WinRT.Interop;

namespace IxreVex.Client.WinUI.Helpers
{
    internal class TitleBarHelper
    {
        /// <summary>
        /// WA_INACTIVE and WA_ACTIVE are the wParam values of the Win32 WM_ACTIVATE message,
        /// 0x0006.
        /// </summary>
        private const int WAINACTIVE = 0x00;
        private const int WAACTIVE = 0x01;
        private const int WMACTIVATE = 0x0006;
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        public static void UpdateTitleBar(ElementTheme theme)
        {
            if (App.RootWindow.ExtendsContentIntoTitleBar == true)
            {
                // Default is resolved from the system background color: pure white selects Light,
                // and any other color selects Dark.
                if (theme == ElementTheme.Default)
                {
                    theme = new UISettings().GetColorValue(UIColorType.Background) == Colors.White ? ElementTheme.Light : ElementTheme.Dark;
                }

                // After Default is resolved, only Light or Dark arrive here; the transparent arm
                // covers any other enum value.
                App.RootWindow.AppWindow.TitleBar.ButtonForegroundColor = theme switch
                {
                    ElementTheme.Light => Colors.Black,
                    ElementTheme.Dark => Colors.White,
                    _ => Colors.Transparent
                };

                App.RootWindow.AppWindow.TitleBar.ButtonHoverForegroundColor = theme switch
                {
                    ElementTheme.Light => Colors.Black,
                    ElementTheme.Dark => Colors.White,
                    _ => Colors.Transparent
                };

                // Hover and pressed backgrounds are translucent overlays: black on light and white
                // on dark. Alpha 51 is about 20% opacity, and 102 is about 40%.
                App.RootWindow.AppWindow.TitleBar.ButtonHoverBackgroundColor = theme switch
                {
                    ElementTheme.Light => Color.FromArgb(51, 0, 0, 0),
                    ElementTheme.Dark => Color.FromArgb(51, 255, 255, 255),
                    _ => Colors.Transparent
                };

                App.RootWindow.AppWindow.TitleBar.ButtonPressedBackgroundColor = theme switch
                {
                    ElementTheme.Light => Color.FromArgb(102, 0, 0, 0),
                    ElementTheme.Dark => Color.FromArgb(102, 255, 255, 255),
                    _ => Colors.Transparent
                };

                // A transparent bar background lets the app content drawn under the title bar show
                // through.
                App.RootWindow.AppWindow.TitleBar.BackgroundColor = Colors.Transparent;

                var handle = WindowNative.GetWindowHandle(App.RootWindow);
                // The two messages are sent in an order that ends on the window's real state. An
                // active window gets inactive then active, and an inactive one gets active then
                // inactive, so the frame repaints with the new colors without changing its
                // apparent focus.
                if (handle == GetActiveWindow())
                {
                    SendMessage(handle, WMACTIVATE, WAINACTIVE, System.IntPtr.Zero);
                    SendMessage(handle, WMACTIVATE, WAACTIVE, System.IntPtr.Zero);
                }
                else
                {
                    SendMessage(handle, WMACTIVATE, WAACTIVE, System.IntPtr.Zero);
                    SendMessage(handle, WMACTIVATE, WAINACTIVE, System.IntPtr.Zero);
                }
            }
        }

        public static void ApplySystemThemeToCaptionButtons()
        {
            // When App.AppTitlebar is null or not a FrameworkElement, nothing is updated.
            if ((App.AppTitlebar as FrameworkElement) is FrameworkElement { } frameworkElement)
            {
                UpdateTitleBar(frameworkElement.ActualTheme);
            }
        }
    }
}
