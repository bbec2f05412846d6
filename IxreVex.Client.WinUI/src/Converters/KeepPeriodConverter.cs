/*
 * Turns a keep-period value into text: the word "always" becomes a localized label, and any other
 * value is followed by the localized day unit.
 */
using System;
using Microsoft.UI.Xaml.Data;
using IxreVex.Client.WinUI.Extensions;

namespace IxreVex.Client.WinUI.Converters
{
    public class KeepPeriodConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Calls ToString on the value directly, so the value must not be null; the comparison
            // is exact and case-sensitive.
            if (value.ToString() == "always")
            {
                return StringResourceExtension.ProvideValue("l_always");
            }
            else
            {
                // A value of 30 yields "30 " followed by the text of the l_days resource.
                return $"{value} {StringResourceExtension.ProvideValue("l_days")}";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Hands the displayed text back unchanged.
            return value;
        }
    }
}
