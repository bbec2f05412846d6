/*
 * ObservableCollection that can raise a Reset notification on demand, making bound views re-read
 * every item without the contents changing.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace IxreVex.Client.WinUI.Models
{

    public class RefreshableObservableCollection<T> : ObservableCollection<T>
    {
        public void Refresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
