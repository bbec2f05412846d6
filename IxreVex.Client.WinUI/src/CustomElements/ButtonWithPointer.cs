using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace IxreVex.Client.WinUI.CustomElements
{
    /// <summary>
    /// Button that shows a hand cursor while the pointer is over it.
    /// </summary>
    public class ButtonWithPointer : Button
    {
        public ButtonWithPointer()
        {
            // Only entry and exit are handled, so the cursor reverts to an arrow on exit rather
            // than to any cursor set elsewhere.
            PointerEntered += OnPointerEntered;
            PointerExited += OnPointerExited;
        }

        private void OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Change the cursor to a hand when the pointer enters the element
            ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
        }

        private void OnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Return to the default cursor when the pointer exits the element
            ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Arrow);
        }
    }
}
