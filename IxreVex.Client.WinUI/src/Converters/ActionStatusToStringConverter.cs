/*
 * Binding converter that shows an ActionStatus as a localized label. A switch picks a resource
 * key, and the KeyToLocalizationConverter instance turns that key into display text, receiving the
 * same target type, parameter and language. Non-ActionStatus input, including null, yields an
 * empty string, as does any status whose key is empty.
 */
using Microsoft.UI.Xaml.Data;

using IxreVex.Client.Common.Enums;

using System;
using System.Text;

namespace IxreVex.Client.WinUI.Converters
{
    public class ActionStatusToStringConverter : IValueConverter
    {
        private readonly KeyToLocalizationConverter _localizationConverter = new KeyToLocalizationConverter();
        public object? Convert(object? value, Type targetType, object? parameter, string language)
        {
            if (value is ActionStatus status)
            {
                // None and any value not listed map to the empty key. Each key is passed on
                // exactly as written, so it must match its resource entry, including the
                // unprefixed "Cancelled" for Canceled.
                string resKey = status switch
                {
                    ActionStatus.None => "",
                    ActionStatus.Pending => "l_pending",
                    ActionStatus.InProgress => "l_in_progress",
                    ActionStatus.Complete => "l_complete",
                    ActionStatus.Failed => "l_Failed",
                    ActionStatus.Deleted => "l_UserStatus_Deleted",
                    ActionStatus.Canceled => "Cancelled",
                    ActionStatus.Recovered => "l_Recovered",
                    ActionStatus.Forbidden => "l_NotAllowed",
               
                    _ => "",
                };
              

                // Checking for an empty key keeps None and unknown values from being sent for
                // lookup; they show as blank text.
                if (!string.IsNullOrEmpty(resKey))
                {
                    // Utilizziamo la conversione tramite ResourceLoader
                    return _localizationConverter.Convert(resKey, targetType, parameter, language);
                }

                return string.Empty;
            }

            return string.Empty;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, string language)
        {
            // Returns None whatever the input, so a two-way binding would write None back to the
            // source.
            return ActionStatus.None;
        }
    }
}
