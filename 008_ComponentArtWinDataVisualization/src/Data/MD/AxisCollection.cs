/*
 * Observable list of axes that passes on the HierarchyChanged event of every axis it holds, so a
 * data source needs one handler for all of them.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class AxisCollection : ObservableCollection<Axis>
    {
        public AxisCollection()
        {
        }

        public event EventHandler<HierarchyChangedEventArgs> HierarchyChanged;

        protected override void InsertItem(int index, Axis item)
        {
            // Hooked before the base insert raises CollectionChanged, so listeners of that event
            // already receive this axis's changes.
            item.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Axis_HierarchyChanged);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Axis item)
        {
            // The replaced axis is unhooked, so it stops forwarding changes through this
            // collection.
            this[index].HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Axis_HierarchyChanged);
            item.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Axis_HierarchyChanged);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Axis_HierarchyChanged);
            base.RemoveItem(index);
        }

        /// <summary>
        /// The base ClearItems does not go through RemoveItem, so each axis is unhooked here first.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (Axis axis in this)
            {
                axis.HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Axis_HierarchyChanged);
            }
            base.ClearItems();
        }

        /// <summary>
        /// The original sender is passed on, so handlers see which axis changed, not the
        /// collection.
        /// </summary>
        void Axis_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            var eh = HierarchyChanged;
            if (eh != null) eh(sender, e);
        }
    }
}
