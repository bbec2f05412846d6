using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;   

namespace IxreVex.Client.WinUI.Extensions
{
    /// <summary>
    /// Provides extension methods for ObservableCollection.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds elements from an IEnumerable to an ObservableCollection.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="collection">The ObservableCollection to add elements to.</param>
        /// <param name="items">The IEnumerable collection of elements to add.</param>
        /// <exception cref="ArgumentNullException">Thrown when the collection or items parameter is null.</exception>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            // Sospendi le notifiche prima dell'inserimento
            if (collection is INotifyCollectionChanged notifier)
            {
                // The handler added here only subscribes an empty lambda alongside the existing
                // ones. Every Add still raises CollectionChanged for each item.
                using (var disposableAction = new SuppressNotifications(notifier))
                {
                    foreach (var item in items)
                    {
                        collection.Add(item); 
                    }
                }
            }
            else
            {
                foreach (var item in items)
                {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Keeps the no-op handler subscribed for the lifetime of the using block and removes it on
        /// dispose.
        /// </summary>
        private sealed class SuppressNotifications : IDisposable
        {
            private readonly INotifyCollectionChanged _collection;
            private readonly NotifyCollectionChangedEventHandler _handler;

            public SuppressNotifications(INotifyCollectionChanged collection)
            {
                _collection = collection;
                _handler = (sender, args) => { };
                _collection.CollectionChanged += _handler;
            }

            public void Dispose()
            {
                _collection.CollectionChanged -= _handler;
            }
        }
    }
}
