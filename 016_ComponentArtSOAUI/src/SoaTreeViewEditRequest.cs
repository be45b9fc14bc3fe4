/*
 * Request carrying the edited node plus OldValue, which defaults to an empty string.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewEditRequest : SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public SoaTreeViewNode EditedNode;

        [DataMemberAttribute]
        public string OldValue = "";
    }
}
