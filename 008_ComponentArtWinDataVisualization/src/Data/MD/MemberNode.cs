/*
 * One node of an axis member tree: the member, its child nodes, the tuple ordinal it ends (Ordinal),
 * the position of its hierarchy in the tuple (DimensionOrdinal) and its drill state. Changing
 * IsExpanded raises HierarchyChanged, which the node's collection passes up to the axis; the axis
 * marks the node as the trigger of the next query (IsTrigger).
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class MemberNode
    {
        public MemberNode()
        {
            this.Children = new MemberNodeCollection(this);
        }

        public MemberNode(Member member) : this()
        {
            this.Member = member;
        }

        public Member Member
        {
            get;
            set;
        }

        public MemberNode Parent
        {
            get;
            set;
        }

        public MemberNodeCollection Children
        {
            get
            {
                return this.children;
            }
            protected set
            {
                if (this.children != null)
                {
                    this.children.HierarchyChanged -= new EventHandler<HierarchyChangedEventArgs>(Children_HierarchyChanged);
                }
                this.children = value;
                if (this.children != null)
                {
                    this.children.HierarchyChanged += new EventHandler<HierarchyChangedEventArgs>(Children_HierarchyChanged);
                }
            }
        }
        private MemberNodeCollection children;

        /// <summary>
        /// Index of the axis tuple whose last member this node stands for.
        /// </summary>
        public int Ordinal
        {
            get;
            set;
        }

        /// <summary>
        /// Position of the node's hierarchy within the axis tuples.
        /// </summary>
        public int DimensionOrdinal
        {
            get;
            set;
        }

        public bool IsExpandable
        {
            get;
            set;
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    OnHierarchyChanged(new HierarchyChangedEventArgs(this));
                }
            }
        }
        private bool isExpanded;

        /// <summary>
        /// Set by the axis on the node whose expansion changed last; the query builder drills or
        /// collapses at this node.
        /// </summary>
        public bool IsTrigger
        {
            get;
            internal set;
        }

        internal event EventHandler<HierarchyChangedEventArgs> HierarchyChanged;

        void OnHierarchyChanged(HierarchyChangedEventArgs e)
        {
            var eh = HierarchyChanged;
            if (eh != null) eh(this, e);
        }

        void Children_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            OnHierarchyChanged(e);
        }
    }
}
