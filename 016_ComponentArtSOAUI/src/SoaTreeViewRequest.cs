/*
 * Base for tree view requests, carrying an opaque caller-supplied Tag.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewRequest
    {
        [DataMemberAttribute]
        public object Tag;
    }
}
