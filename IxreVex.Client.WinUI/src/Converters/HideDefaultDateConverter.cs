/*
 * Shows a DateTime in the current culture's general format, and shows nothing for the default
 * value or for any other input.
 */
using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    public class HideDefaultDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is DateTime dateTime)
            {
                // The unset DateTime value becomes an empty string rather than a visible year-one
                // date.
                if (dateTime == default(DateTime) || dateTime == DateTime.MinValue)
                {
                    return string.Empty;
                }
                return dateTime.ToString("G", CultureInfo.CurrentCulture);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }
    }
}
