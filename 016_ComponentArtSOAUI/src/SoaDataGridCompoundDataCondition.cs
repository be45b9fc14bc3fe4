using System;
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    // The server's form of the compound condition and its operator that part 004's DataGrid client sends.
    [DataContract]
    public enum SoaDataGridDataConditionLogicalOperator
    {
        [EnumMember]
        And = 0,
        [EnumMember]
        Or = 1
    }

    [DataContract]
    public class SoaDataGridCompoundDataCondition : SoaDataGridDataCondition
    {
        [DataMember]
        public SoaDataGridDataCondition CompoundCondition;
        [DataMember]
        public SoaDataGridDataConditionLogicalOperator CompoundOperator;
    }
}
