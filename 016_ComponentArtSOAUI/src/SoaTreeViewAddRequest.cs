/*
 * Request to add Node to the tree, carrying the base Tag too.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewAddRequest : SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public SoaTreeViewNode Node;
    }
}
