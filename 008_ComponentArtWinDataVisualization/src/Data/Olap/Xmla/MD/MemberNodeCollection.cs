/*
 * Subclass of the MD MemberNodeCollection in the Xmla namespace, used as the Children list of Xmla
 * member nodes. Each constructor only forwards its argument (a parent node, a sequence or a list)
 * to the matching base constructor.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD
{
	public class MemberNodeCollection : ComponentArt.Win.DataVisualization.Data.MD.MemberNodeCollection
	{
		public MemberNodeCollection()
			: base()
		{
		}

		public MemberNodeCollection(ComponentArt.Win.DataVisualization.Data.MD.MemberNode parentNode)
			: base(parentNode)
		{
		}

		public MemberNodeCollection(IEnumerable<ComponentArt.Win.DataVisualization.Data.MD.MemberNode> collection)
			: base(collection)
		{
		}

		public MemberNodeCollection(List<ComponentArt.Win.DataVisualization.Data.MD.MemberNode> list)
			: base(list)
		{
		}
	}
}
