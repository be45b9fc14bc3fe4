/*
 * Reply to a move; inherits Cancel and Message.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewMoveResponse : SoaTreeViewCancelResponse
    {
    }
}
