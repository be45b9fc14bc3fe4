/*
 * Wraps members as tree nodes for hierarchy browsing; every constructor starts the node with an
 * empty MemberNodeCollection of children, which is filled later.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD
{
	public class MemberNode : ComponentArt.Win.DataVisualization.Data.MD.MemberNode
	{
		public MemberNode() : base()
		{
			Children = new MemberNodeCollection();
		}

		public MemberNode(ComponentArt.Win.DataVisualization.Data.MD.Member member) : base(member)
		{
			Children = new MemberNodeCollection();
		}

		public MemberNode(Member member) : this()
		{
			Member = new ComponentArt.Win.DataVisualization.Data.MD.Member()
					{
						Caption = member.MemberCaption.Value, 
						UniqueName = member.MemberUniqueName.Value,
						HierarchyName=member.Hierarchy
					};

			var property = member.GetProperty("CHILDREN_CARDINALITY");

			// The node is expandable only when the property exists and its value is above zero.
			// For example, "3" gives true and "0" gives false. Convert.ToInt32 turns a null value
			// into 0 and throws on non-numeric text.
			IsExpandable = property != null && Convert.ToInt32(property.Value) > 0;
		}

	}
}
