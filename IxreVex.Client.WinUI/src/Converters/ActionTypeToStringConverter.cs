/*
 * Binding converter that shows an ActionType as a localized label. A switch picks a resource key,
 * and KeyToLocalizationConverter resolves it with the binding's target type, parameter and
 * language. Values that are not an ActionType, including null, yield an empty string.
 */
using System;
using System.Text;

using Microsoft.UI.Xaml.Data;

using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.WinUI.Converters
{
    public class ActionTypeToStringConverter : IValueConverter
    {
        private readonly KeyToLocalizationConverter _localizationConverter = new KeyToLocalizationConverter();
        public object? Convert(object? value, Type targetType, object? parameter, string language)
        {
            if (value is ActionType status)
            {
                // None and any unlisted value give the empty key. For example, Move gives
                // "l_Move", and Create gives "l_ClientJournalEventType.Create". Both are handed to
                // the localization converter unchanged, so a new enum member needs its own arm
                // here or it displays blank.
                string resKey = status switch
                {
                    ActionType.None => "",
                    ActionType.Create => "l_ClientJournalEventType.Create",
                    ActionType.Delete => "l_ClientJournalEventType.Delete",
                    ActionType.Rename => "l_ClientJournalEventType.Rename",
                    ActionType.Move => "l_Move",
                    ActionType.Update => "l_ClientJournalEventType.Update",
                    ActionType.DownloadTotalCount => "l_DownQueueDebth",
                    ActionType.Lock => "l_LockFile",
                    ActionType.Unlock => "l_UnlockFile",
                    ActionType.LinkCreate => "l_LinkCreate",
                    ActionType.ClearLocalCache => "clear_local_cache",
                    _ => "",
                };
                
                // Only a non-empty key is looked up; otherwise the cell shows empty text instead
                // of a raw key.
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
            // Always yields None, so this converter is meant for one-way display.
            return ActionType.None;
        }
    }
}
