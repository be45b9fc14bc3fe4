/*
 * Sort order, with Ascending as the zero default for unset fields.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaSortDirection
    {
        [EnumMember]
        Ascending = 0,
        [EnumMember]
        Descending = 1
    }
}
