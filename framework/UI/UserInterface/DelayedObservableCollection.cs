using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RFC
{
    /// <summary>An observable collection whose AddRange/RemoveRange change many items with one Reset notification.</summary>
    public class DelayedObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppress;

        public DelayedObservableCollection() { }

        public DelayedObservableCollection(IEnumerable<T> items) : base(items) { }

        public void AddRange(IEnumerable<T> items)
        {
            Batch(() => { foreach (T item in items) Add(item); });
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            // The items are copied first so that passing this collection, or a lazy query over it,
            // is not enumerated while Remove changes it, which would throw.
            var list = new List<T>(items);
            Batch(() => { foreach (T item in list) Remove(item); });
        }

        /// <summary>Removes the items at these indices (one change notification).</summary>
        public void DeleteIndexedItems(ICollection<int> indices)
        {
            var sorted = new List<int>(indices);
            sorted.Sort();
            // Removing from the highest index down keeps each lower index pointing at its item.
            // Indices out of range are skipped. A repeated index removes two items: the second is
            // the one that moved into that slot.
            Batch(() => { for (int k = sorted.Count - 1; k >= 0; k--) if (sorted[k] >= 0 && sorted[k] < Count) RemoveAt(sorted[k]); });
        }

        private void Batch(System.Action change)
        {
            _suppress = true;
            // The flag is cleared in finally so that an exception from the change cannot leave the
            // collection silent for good.
            try { change(); }
            finally { _suppress = false; }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the indexer name that WPF bindings listen for, the same name
            // ObservableCollection raises.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // A single Reset makes listeners reload the whole list once, instead of once per added
            // or removed item.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The per-item events raised by Add and Remove inside Batch are dropped here.
            if (!_suppress)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suppress)
                base.OnPropertyChanged(e);
        }
    }
}
