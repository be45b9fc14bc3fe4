/*
 * Reply to GetNodes, echoing ParentNode and listing the returned child nodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewGetNodesResponse : SoaTreeViewResponse
    {
        [DataMemberAttribute]
        public SoaTreeViewNode ParentNode;

        /// <summary>
        /// Initialized empty so a service can add nodes without first creating the list.
        /// </summary>
        [DataMemberAttribute]
        public List<SoaTreeViewNode> Nodes = new List<SoaTreeViewNode>();
    }
}
