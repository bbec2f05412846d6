/*
 * Looks up a string value as a resource key and returns the localized text.
 */
using System;
using Microsoft.UI.Xaml.Data;
using IxreVex.Client.WinUI.Extensions;

namespace IxreVex.Client.WinUI.Converters
{
    public class KeyToLocalizationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is string s)
            {
                return StringResourceExtension.ProvideValue(s);
            }

            // Null and non-string values give an empty string instead of a lookup.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // One-way in effect: always returns an empty string.
            return string.Empty;
        }
    }
}
