/*
 * Comparison operators for data grid conditions: the combo box set plus NotIn.
 */
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    [DataContractAttribute]
    public enum SoaDataGridDataConditionOperand
    {
        /// <summary>
        /// Values are explicit, so integers stay stable if members are reordered.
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
        In = 8,
        [EnumMember]
        NotIn = 9
    }
}
