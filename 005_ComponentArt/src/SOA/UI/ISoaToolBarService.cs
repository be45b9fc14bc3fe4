namespace ComponentArt.SOA.UI {
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// ISoaToolBarService
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI", ConfigurationName="ServiceReference1.ISoaToolBarService")]
    public interface ISoaToolBarService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaToolBarService/GetItems", ReplyAction="ComponentArt.SOA.UI/ISoaToolBarService/GetItemsResponse")]
        System.IAsyncResult BeginGetItems(ComponentArt.SOA.UI.SoaToolBarGetItemsRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaToolBarGetItemsResponse EndGetItems(System.IAsyncResult result);
    }
}
