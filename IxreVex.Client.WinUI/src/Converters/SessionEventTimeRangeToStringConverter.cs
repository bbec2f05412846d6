/*
 * Formats a session time range as start and end times in the current culture's long time pattern,
 * followed by the elapsed duration.
 */
using Microsoft.UI.Xaml.Data;
using IxreVex.Client.Common.Models.DTOs;
using System;
using System.Globalization;

namespace IxreVex.Client.WinUI.Converters
{
    public class SessionEventTimeRangeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
                return string.Empty;

            if (value is SessionLogTimeRange timeRange)
            {
                var longTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                var startTime = timeRange.StartTime.ToString(longTimePattern);
                var endTime = timeRange.EndTime.ToString(longTimePattern);

                // An EndTime of DateTime.MinValue means the session has no end yet, so only the
                // start and an ellipsis are shown.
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
        /// Above an hour the whole hours come from TotalHours, so 26 hours shows as "26h 0m 0s"
        /// rather than wrapping at 24. 90 seconds gives "1m 30s", and 45 seconds gives "45s".
        /// Fractions of a second are dropped. A negative span falls to the last branch and shows
        /// only its seconds component.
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
