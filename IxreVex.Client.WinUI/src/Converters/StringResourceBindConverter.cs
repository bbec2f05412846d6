using Microsoft.UI.Xaml.Data;
using IxreVex.Client.WinUI.Extensions;
using System;

namespace IxreVex.Client.WinUI.Converters
{
    /// <summary>
    /// Localizes a resource key, or a space-separated list of keys, and keeps other values as they
    /// are.
    /// </summary>
    public class StringResourceBindConverter : IValueConverter
    {
        private const char DELIMITER = ' ';
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is string key)
            {
                // Empty or whitespace-only strings are returned as given, with no lookup.
                if (string.IsNullOrWhiteSpace(key))
                    return key;

                if (key.IndexOf(DELIMITER) == -1) // delimiter is not found
                {
                    return StringResourceExtension.ProvideValue(key);
                }
                else
                {
                    // Empty entries are dropped, so "a  b" yields two keys, and the output joins
                    // the localized words with single spaces.
                    var words = key.Split(DELIMITER, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < words.Length; i++)
                    {
                        words[i] = StringResourceExtension.ProvideValue(words[i]);
                    }

                    return string.Join(DELIMITER, words);
                }
            }
            // Non-string values, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
