/*
 * Formats a DateTime as time of day only, using the current culture's long time pattern, so the
 * date part never appears. Null, values that are not DateTime, and any formatting exception all
 * yield an empty string.
 */
using System;

using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    public class DateTimeToStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, string? language)
        {
            if (value == null)
            {
                return string.Empty;
            }

            try
            {
                if (value is DateTime)
                {
                    var dateValue = (DateTime)value;
                    // The pattern is read at each call, so it follows the culture active at that
                    // moment. For example, with "HH:mm:ss", 14:05:09 renders as "14:05:09".
                    var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    return dateValue.ToString(format);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, string? language)
        {
            // Returns an empty string instead of a DateTime, so the binding must be one-way.
            return string.Empty;
        }
    }
}
