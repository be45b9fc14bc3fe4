/*
 * ObservableCollection that sorts its backing list in place and then raises a single Reset
 * notification instead of one event per moved item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace ComponentArt.Silverlight.UI.Data
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort()
        {
            Sort(0, Count, null);
        }

        public void Sort(IComparer<T> comparer)
        {
            Sort(0, Count, comparer);
        }

        /// <summary>
        /// Casting Items to List&lt;T&gt; relies on the backing store being a List&lt;T&gt;; a null
        /// comparer uses Comparer&lt;T&gt;.Default, and List.Sort is not stable.
        /// </summary>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            ((List<T>)Items).Sort(index, count, comparer);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
