/*
 * Request for the children of ParentNode, plus the base Tag.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewGetNodesRequest : SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public SoaTreeViewNode ParentNode;
    }
}
