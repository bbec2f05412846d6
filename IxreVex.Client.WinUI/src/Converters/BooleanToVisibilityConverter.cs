/*
 * Maps true to Visible and false to Collapsed. Input that is not a boolean, including null, hides
 * the element rather than showing it.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool)
            {
                var boolValue = (bool)value;
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed; // Default value
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility)
            {
                var visibility = (Visibility)value;
                // Only Visible maps back to true; Collapsed, and any value that is not a
                // Visibility, give false.
                return visibility == Visibility.Visible;
            }
            return false; // Default value
        }
    }
}
