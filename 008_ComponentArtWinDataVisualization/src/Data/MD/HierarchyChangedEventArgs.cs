/*
 * Tells that the hierarchies of an axis, or the expansion of one of its member nodes, changed.
 * MemberNode is the node that was expanded or collapsed, or null for a change of the axis
 * hierarchies.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public class HierarchyChangedEventArgs : EventArgs
    {
        public HierarchyChangedEventArgs(MemberNode memberNode)
        {
            this.MemberNode = memberNode;
        }

        public MemberNode MemberNode
        {
            get;
            private set;
        }
    }
}
