using System;
using System.Collections.Concurrent;
using Windows.ApplicationModel.Resources;
using Microsoft.UI.Xaml.Markup;

namespace IxreVex.Client.WinUI.Extensions
{
    [MarkupExtensionReturnType(ReturnType = typeof(string))]
    public class StringResourceExtension : MarkupExtension
    {
        /// <summary>
        /// The static loader reads the "Resources" resource map, so lookups are shared by all
        /// instances.
        /// </summary>
        private static ResourceLoader _resourceLoader = new("Resources");
        /// <summary>
        /// Only successful lookups are cached, so a missing key is looked up again on every
        /// request.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _labelCache = new ConcurrentDictionary<string, string>();

        public string Key { get; set; }

        public StringResourceExtension()
        {
            if (_resourceLoader == null)
                _resourceLoader = new ResourceLoader("Resources");
        }

        protected override object ProvideValue()
        {
            return ProvideValue(Key);
        }

        public static void ClearCache()
        {
            _labelCache.Clear();
        }

        /// <summary>
        /// Returns the key itself when the resource is missing, empty or the lookup throws, so
        /// missing labels show their key on screen.
        /// </summary>
        public static string ProvideValue(string key)
        {
            // Try to find the key in the cache first
            if (_labelCache.TryGetValue(key, out string cachedValue))
            {
                return cachedValue;
            }

            try
            {
                // Keys containing "l_ClientJournalEventType." are dotted names that live in a
                // nested resource map. Dots become "/" to reach that subtree, while the cache
                // keeps the dotted key.
                string resourceKey = key.Contains("l_ClientJournalEventType.")
                    ? key.Replace(".", "/")
                    : key;

                // Retrieve the value from the ResourceLoader
                string resValue = _resourceLoader.GetString(resourceKey);

                // If we got back an empty or default resource, just return the original key
                if (string.IsNullOrEmpty(resValue))
                {
                    return key;
                }

                // Found a valid string => store it in the cache
                _labelCache.TryAdd(key, resValue);

                return resValue;
            }
            catch (Exception)
            {
                // If there's any exception, simply return the original key
                return key;
            }
        }

    }
}
