/*
 * Request naming the Node to delete, plus the base Tag.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewDeleteRequest : SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public SoaTreeViewNode Node;
    }
}
