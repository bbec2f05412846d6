using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace IxreVex.Client.WinUI.CustomElements
{
    /// <summary>
    /// ListView that shows a hand cursor anywhere over the control, including empty space between
    /// items.
    /// </summary>
    public class ListViewWithPointer : ListView
    {
        public ListViewWithPointer()
        {
            // Exit always sets the arrow cursor, replacing any custom cursor that was in use
            // before entry.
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
