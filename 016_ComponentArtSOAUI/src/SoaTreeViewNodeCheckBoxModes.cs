/*
 * Check box behaviour per node: none, two-state, or three-state set automatically or by the user.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaTreeViewNodeCheckBoxModes
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        TwoState = 1,
        [EnumMember]
        AutoThreeState = 2,
        [EnumMember]
        UserSelectableThreeState = 3
    }
}
