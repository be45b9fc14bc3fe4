/*
 * Reply to an add; Cancel and Message come from the base.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewAddResponse : SoaTreeViewCancelResponse
    {
    }
}
