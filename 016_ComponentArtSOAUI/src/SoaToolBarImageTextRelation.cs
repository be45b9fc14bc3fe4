/*
 * How a toolbar item places its image relative to its text, or shows only one of them.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaToolBarImageTextRelation
    {
        /// <summary>
        /// ImageAboveText is zero, so an unset field defaults to it.
        /// </summary>
        [EnumMember]
        ImageAboveText = 0,
        [EnumMember]
        ImageBeforeText = 1,
        [EnumMember]
        ImageOnly = 2,
        [EnumMember]
        TextAboveImage = 3,
        [EnumMember]
        TextBeforeImage = 4,
        [EnumMember]
        TextOnly = 5
    }
}
