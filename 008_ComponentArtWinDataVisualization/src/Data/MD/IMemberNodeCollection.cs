/*
 * List of MemberNode items that also exposes a ParentNode.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public interface IMemberNodeCollection : IList<MemberNode>
    {
        MemberNode ParentNode { get; }
    }
}
