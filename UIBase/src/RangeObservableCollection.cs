using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace UIBase {

    /// <summary>
    /// An ObservableCollection that takes many items at once and raises a single Reset for them,
    /// instead of one change per item.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T> {

        public void AddRange(IEnumerable<T> items) {
            CheckReentrancy();
            foreach (var item in items) {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
