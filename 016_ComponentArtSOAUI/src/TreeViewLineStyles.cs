/*
 * Line styles for a tree view: none, solid or dotted, with None as zero.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum TreeViewLineStyles
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Solid = 1,
        [EnumMember]
        Dotted = 2
    }
}
