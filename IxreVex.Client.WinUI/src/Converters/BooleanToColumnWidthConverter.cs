/*
 * Maps a boolean to a Grid column width so a column can be hidden. True gives one star share of
 * the remaining space, and false gives zero pixels. Input that is not a boolean, including null,
 * keeps the star width, so the column stays visible.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    public class BooleanToColumnWidthConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, string? languag)
        {
            if (value is bool)
            {
                var boolValue = (bool)value;
                return boolValue ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
            return new GridLength(1, GridUnitType.Star); // Default width
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, string? languag)
        {
            // Converting back is unsupported and throws, so bindings must be one-way.
            throw new NotSupportedException();
        }
    }
}
