/*
 * Builds the share-usage tooltip by filling the localized template with the used and total sizes.
 */
using Microsoft.UI.Xaml.Data;
using System;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.WinUI.Helpers;

namespace IxreVex.Client.WinUI.Converters
{
    public class ShareSizeUsageTooltipTextConverter : IValueConverter
    {
        /// <summary>
        /// Reuses the key lookup so the template text comes from the same resources as the other
        /// localized labels.
        /// </summary>
        private readonly KeyToLocalizationConverter _localizationConverter = new();
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is ShareSizeUsage shareSizeUsage)
            {
                // The sizes are computed before the emptiness check, but they are used only when a
                // template was found.
                var result = _localizationConverter.Convert("ShareSizeToolTip", targetType, parameter, language).ToString();
                var used = UnitConverter.ConvertToAppropriateSize(shareSizeUsage.UsedSpaceInBytes);
                var total = UnitConverter.ConvertToAppropriateSize(shareSizeUsage.TotalSpaceInBytes);
                if (string.IsNullOrEmpty(result))
                {
                    return string.Empty;
                }

                // "%0%" receives the used size and "%1" the total. The GB unit, in Latin and in
                // Cyrillic letters, is then removed from the whole string, including from the
                // inserted sizes.
                return result
                    .Replace("%0%", used)
                    .Replace("%1", total)
                    .Replace("GB", "")
                    .Replace("ГБ", "");
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return string.Empty;
        }
    }
}
