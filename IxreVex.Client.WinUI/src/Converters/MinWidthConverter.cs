using System;
using Microsoft.UI.Xaml.Data;

namespace IxreVex.Client.WinUI.Converters
{
    /// <summary>
    /// Keeps a bound width at 1 or above.
    /// </summary>
    public sealed class MinWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double width)
            {
                // Both branches produce a double here, so 0 or -5 becomes 1.0 and 250.5 stays
                // 250.5.
                return width < 1 ? 1 : width;
            }

            // Any value that is not a boxed double, including an int or null, gives 1.
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
