/*
 * Base for tree view responses, carrying an opaque Tag.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewResponse
    {
        [DataMemberAttribute]
        public object Tag;
    }
}
