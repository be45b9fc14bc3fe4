/*
 * Request describing a move: the node moved, its former parent, and its former position among that
 * parent's Items.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewMoveRequest : SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public SoaTreeViewNode OldParentNode;

        [DataMemberAttribute]
        public int OldItemsIndex;

        [DataMemberAttribute]
        public SoaTreeViewNode MovedNode;
    }
}
