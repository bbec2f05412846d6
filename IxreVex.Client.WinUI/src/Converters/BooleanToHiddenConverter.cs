/*
 * Inverted visibility converter: true collapses the element and false shows it. Input that is not
 * a boolean, including null, leaves the element visible.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    public class BooleanToHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool)
            {
                var boolValue = (bool)value;
                return boolValue ? Visibility.Collapsed : Visibility.Visible;
            }
            return Visibility.Visible; // Default opposite
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility)
            {
                var visibility = (Visibility)value;
                // Mirrors Convert: only Collapsed maps back to true, and Visible maps to false. A
                // value that is not a Visibility also gives false.
                return visibility == Visibility.Collapsed;
            }
            return false; // Default value
        }
    }
}
