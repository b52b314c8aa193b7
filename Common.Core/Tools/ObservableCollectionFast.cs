using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Common.Core.Tools
{
    /// <summary>
    /// An observable collection that takes many items at once with a single Reset notification
    /// instead of one notification per item.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast()
        {
        }

        public ObservableCollectionFast(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Replaces all items with the given ones.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            notifyReset();
        }

        /// <summary>
        /// Puts the items, in their order, before the current ones.
        /// </summary>
        public void AddRangeTop(IEnumerable<T> items)
        {
            var index = 0;
            foreach (var item in items)
                Items.Insert(index++, item);
            notifyReset();
        }

        private void notifyReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
