/*
 * Kinds of toolbar item, from plain buttons to radio, check, split and separator entries.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaToolBarItemType
    {
        [EnumMember]
        Button = 0,
        [EnumMember]
        Radio = 1,
        [EnumMember]
        Check = 2,
        [EnumMember]
        Split = 3,
        [EnumMember]
        Separator = 4
    }
}
