/*
 * Comparison operators a combo box data condition may use, serialized by name through EnumMember.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaComboBoxDataConditionOperand
    {
        /// <summary>
        /// Each value is written out explicitly, so reordering the members does not change their
        /// integers.
        /// </summary>
        [EnumMember]
        Equals = 0,
        [EnumMember]
        LessThan = 1,
        [EnumMember]
        LessThanOrEqual = 2,
        [EnumMember]
        GreaterThan = 3,
        [EnumMember]
        GreaterThanOrEqual = 4,
        [EnumMember]
        Contains = 5,
        [EnumMember]
        StartsWith = 6,
        [EnumMember]
        NotEqualTo = 7,
        [EnumMember]
        In = 8
    }
}
