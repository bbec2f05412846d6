/*
 * Displays a long byte count as readable text through UnitConverter.ConvertToAppropriateSize; for
 * example, 1536 becomes "1.5 KB". Only a boxed long is converted, so an int or null gives empty
 * text.
 */
using System;

using Microsoft.UI.Xaml.Data;

using IxreVex.Client.WinUI.Helpers;

namespace IxreVex.Client.WinUI.Converters
{
    public class ByteSizeConverter : IValueConverter
    {
        public object? Convert(object? value, Type? targetType, object? parameter, string? language)
        {
            if (value is long bytesValue)
            {
                return UnitConverter.ConvertToAppropriateSize(bytesValue);
            }
            return string.Empty;
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, string? language)
        {
            // Returns null: the size text cannot be turned back into bytes.
            return null;
        }
    }
}
