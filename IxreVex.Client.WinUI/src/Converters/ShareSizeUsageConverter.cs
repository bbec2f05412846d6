/*
 * Formats share usage as its used percentage followed by the total size in brackets.
 */
using Microsoft.UI.Xaml.Data;
using System;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.WinUI.Helpers;

namespace IxreVex.Client.WinUI.Converters
{
    public class ShareSizeUsageConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is ShareSizeUsage shareSizeUsage)
            {
                // A percentage of 42 gives "42% (" plus the UnitConverter text for the total, then
                // ")".
                return $"{shareSizeUsage.UsedSpacePercentage}% ({UnitConverter.ConvertToAppropriateSize(shareSizeUsage.TotalSpaceInBytes)})";
            }
            // Any other value, including null, gives an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return string.Empty;
        }


    }
}
