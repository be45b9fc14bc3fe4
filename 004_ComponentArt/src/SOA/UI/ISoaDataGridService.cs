namespace ComponentArt.SOA.UI {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridDataConditionLogicalOperator", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaDataGridDataConditionLogicalOperator : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        And = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Or = 1,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaDataGridDataConditionOperand", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaDataGridDataConditionOperand : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Equals = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LessThan = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LessThanOrEqual = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GreaterThan = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GreaterThanOrEqual = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Contains = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartsWith = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotEqualTo = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        In = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotIn = 9,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaSortDirection", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaSortDirection : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ascending = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Descending = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI")]
    public interface ISoaDataGridService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaDataGridService/Delete", ReplyAction="ComponentArt.SOA.UI/ISoaDataGridService/DeleteResponse")]
        System.IAsyncResult BeginDelete(SoaDataGridDeleteRequest request, System.AsyncCallback callback, object asyncState);
        
        SoaDataGridDeleteResponse EndDelete(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaDataGridService/Group", ReplyAction="ComponentArt.SOA.UI/ISoaDataGridService/GroupResponse")]
        System.IAsyncResult BeginGroup(SoaDataGridGroupRequest request, System.AsyncCallback callback, object asyncState);
        
        SoaDataGridGroupResponse EndGroup(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaDataGridService/Insert", ReplyAction="ComponentArt.SOA.UI/ISoaDataGridService/InsertResponse")]
        System.IAsyncResult BeginInsert(SoaDataGridInsertRequest request, System.AsyncCallback callback, object asyncState);
        
        SoaDataGridInsertResponse EndInsert(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaDataGridService/Select", ReplyAction="ComponentArt.SOA.UI/ISoaDataGridService/SelectResponse")]
        System.IAsyncResult BeginSelect(SoaDataGridSelectRequest request, System.AsyncCallback callback, object asyncState);
        
        SoaDataGridSelectResponse EndSelect(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaDataGridService/Update", ReplyAction="ComponentArt.SOA.UI/ISoaDataGridService/UpdateResponse")]
        System.IAsyncResult BeginUpdate(SoaDataGridUpdateRequest request, System.AsyncCallback callback, object asyncState);
        
        SoaDataGridUpdateResponse EndUpdate(System.IAsyncResult result);
    }
}
