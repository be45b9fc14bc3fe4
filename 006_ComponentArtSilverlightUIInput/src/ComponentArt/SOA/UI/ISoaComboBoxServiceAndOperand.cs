using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.Windows.Browser;


namespace ComponentArt.SOA.UI {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContractAttribute(Namespace = "ComponentArt.SOA.UI", ConfigurationName = "ServiceReference2.ISoaComboBoxService")]
    public interface ISoaComboBoxService {

        [OperationContractAttribute(AsyncPattern = true, Action = "ComponentArt.SOA.UI/ISoaComboBoxService/Insert", ReplyAction = "ComponentArt.SOA.UI/ISoaComboBoxService/InsertResponse")]
        IAsyncResult BeginInsert(SoaComboBoxInsertRequest request, AsyncCallback callback, object asyncState);

        SoaComboBoxInsertResponse EndInsert(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "ComponentArt.SOA.UI/ISoaComboBoxService/Select", ReplyAction = "ComponentArt.SOA.UI/ISoaComboBoxService/SelectResponse")]
        IAsyncResult BeginSelect(SoaComboBoxSelectRequest request, AsyncCallback callback, object asyncState);

        SoaComboBoxSelectResponse EndSelect(IAsyncResult result);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoaComboBoxDataConditionOperand", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public enum SoaComboBoxDataConditionOperand : int {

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
    }
}
