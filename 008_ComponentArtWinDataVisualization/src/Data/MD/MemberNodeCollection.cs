/*
 * Observable list of member nodes, optionally owned by a parent node. It passes on the
 * HierarchyChanged event of every node it holds, so a change deep in a tree reaches the axis that
 * holds the root collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MemberNodeCollection : ObservableCollection<MemberNode>, IMemberNodeCollection
    {
        public MemberNodeCollection()
        {
        }

        public MemberNodeCollection(MemberNode parentNode)
        {
            this.ParentNode = parentNode;
        }

        public MemberNodeCollection(IEnumerable<MemberNode> collection)
            : base(collection)
        {
            // The base constructor copies the items without InsertItem, so they are hooked here.
            foreach (MemberNode node in this)
            {
                node.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            }
        }

        public MemberNodeCollection(List<MemberNode> list)
            : this((IEnumerable<MemberNode>)list)
        {
        }

        public MemberNode ParentNode
        {
            get;
            private set;
        }

        internal event EventHandler<HierarchyChangedEventArgs> HierarchyChanged;

        protected override void InsertItem(int index, MemberNode item)
        {
            item.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, MemberNode item)
        {
            this[index].HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            item.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (MemberNode node in this)
            {
                node.HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Node_HierarchyChanged);
            }
            base.ClearItems();
        }

        void Node_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            var eh = HierarchyChanged;
            if (eh != null) eh(this, e);
        }
    }
}
