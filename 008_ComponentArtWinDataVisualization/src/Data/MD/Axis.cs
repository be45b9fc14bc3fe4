/*
 * One axis of a cube query: the hierarchies placed on it and the tree of member nodes the last
 * query returned for it. Adding, removing or replacing an axis hierarchy, and expanding or
 * collapsing a member node in the tree, raise HierarchyChanged; a node that changes is marked as
 * the query's trigger first. Replacing the whole Members tree raises nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class Axis
    {
        public Axis()
        {
            this.AxisHierarchies = new ObservableCollection<IUniqueMember>();
            this.AxisHierarchies.CollectionChanged += new NotifyCollectionChangedEventHandler(AxisHierarchies_CollectionChanged);
            this.Members = new MemberNodeCollection();
        }

        public ObservableCollection<IUniqueMember> AxisHierarchies
        {
            get;
            private set;
        }

        public MemberNodeCollection Members
        {
            get
            {
                return this.members;
            }
            set
            {
                if (this.members != null)
                {
                    this.members.HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Members_HierarchyChanged);
                }
                this.members = value;
                if (this.members != null)
                {
                    this.members.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Members_HierarchyChanged);
                }
            }
        }
        private MemberNodeCollection members;

        /// <summary>
        /// Number of positions (tuples) on the axis: one more than the highest tuple ordinal held
        /// by a node of the member tree, or 0 for an empty tree.
        /// </summary>
        public int Length
        {
            get
            {
                return this.members == null ? 0 : MaxOrdinal(this.members) + 1;
            }
        }

        public event EventHandler<HierarchyChangedEventArgs> HierarchyChanged;

        protected virtual void OnHierarchyChanged(HierarchyChangedEventArgs e)
        {
            var eh = HierarchyChanged;
            if (eh != null) eh(this, e);
        }

        static int MaxOrdinal(MemberNodeCollection nodes)
        {
            int max = -1;
            foreach (MemberNode node in nodes)
            {
                max = Math.Max(max, Math.Max(node.Ordinal, MaxOrdinal(node.Children)));
            }
            return max;
        }

        void AxisHierarchies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnHierarchyChanged(new HierarchyChangedEventArgs(null));
        }

        void Members_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            e.MemberNode.IsTrigger = true;
            OnHierarchyChanged(e);
        }
    }
}
