/*
 * Tree view multi-select modes; None is zero, so unset fields default to it.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaTreeViewMultiSelectModes
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        ControlClick = 1,
        [EnumMember]
        Click = 2
    }
}
