using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    /// <summary>
    /// Defined in SoaTreeViewDisplayMode.cs despite the type name.
    /// </summary>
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
