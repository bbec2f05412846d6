using Microsoft.UI.Xaml.Controls;

using IxreVex.Client.WinUI.Views;

namespace IxreVex.Client.WinUI.Extensions
{
    public static class FrameExtensions
    {
        /// <summary>
        /// Uses reflection to read a public ViewModel property from the frame's current page; a
        /// null frame, null content or missing property yields null.
        /// </summary>
        public static object? GetPageViewModel(this Frame frame)
        {
            return frame?.Content?.GetType().GetProperty("ViewModel")?.GetValue(frame.Content, null);
        }
    }
}
