/*
 * Observable list of filters that passes on the FilterChanged event of every filter it holds.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class FilterCollection : ObservableCollection<Filter>
    {
        public FilterCollection()
        {
        }

        public event EventHandler FilterChanged;

        protected override void InsertItem(int index, Filter item)
        {
            // Hooked before the base insert, so the filter forwards changes as soon as it is in
            // the list.
            item.FilterChanged += new EventHandler(Filter_FilterChanged);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Filter item)
        {
            // The outgoing filter is unhooked so that its later changes are no longer reported.
            this[index].FilterChanged -= new EventHandler(Filter_FilterChanged);
            item.FilterChanged += new EventHandler(Filter_FilterChanged);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].FilterChanged -= new EventHandler(Filter_FilterChanged);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Clearing does not call RemoveItem, so every filter is unhooked here before the list
        /// empties.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (Filter filter in this)
            {
                filter.FilterChanged -= new EventHandler(Filter_FilterChanged);
            }
            base.ClearItems();
        }

        /// <summary>
        /// Forwards the original sender, so a handler can tell which filter changed.
        /// </summary>
        void Filter_FilterChanged(object sender, EventArgs e)
        {
            var eh = FilterChanged;
            if (eh != null) eh(sender, e);
        }
    }
}
