/*
 * Base reply for add, delete, edit and move, adding a Cancel flag and a Message string.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public class SoaTreeViewCancelResponse : SoaTreeViewResponse
    {
        [DataMemberAttribute]
        public bool Cancel;

        [DataMemberAttribute]
        public string Message = "";
    }
}
