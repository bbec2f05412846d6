/*
 * Builds tooltip text for a session time range, with start and end as full date and time in the
 * current culture plus the elapsed duration.
 */
using Microsoft.UI.Xaml.Data;
using IxreVex.Client.Common.Models.DTOs;
using System;
using System.Globalization;

namespace IxreVex.Client.WinUI.Converters
{
    public class SessionEventTimeRangeToTooltipStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
                return string.Empty;

            if (value is SessionLogTimeRange timeRange)
            {
                var startTime = timeRange.StartTime.ToString("G", CultureInfo.CurrentCulture);
                var endTime = timeRange.EndTime.ToString("G", CultureInfo.CurrentCulture);

                // A DateTime.MinValue end means the session has not ended, so only the start and
                // an ellipsis are returned.
                if (timeRange.EndTime > DateTime.MinValue)
                {
                    var difference = timeRange.EndTime - timeRange.StartTime;
                    var duration = FormatTimeDifference(difference);
                    return $"{startTime} - {endTime} ({duration})";
                }

                return startTime + " - ...";
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return string.Empty;
        }

        /// <summary>
        /// Hours come from TotalHours and are not limited to 24; spans under a minute show seconds
        /// only, with fractions of a second dropped.
        /// </summary>
        private string FormatTimeDifference(TimeSpan difference)
        {
            if (difference.TotalHours >= 1)
                return $"{(int)difference.TotalHours}h {difference.Minutes}m {difference.Seconds}s";
            if (difference.TotalMinutes >= 1)
                return $"{difference.Minutes}m {difference.Seconds}s";

            return $"{difference.Seconds}s";
        }
    }
}
