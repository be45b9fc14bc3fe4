namespace ComponentArt.SOA.UI {
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// ISoaNavBarService
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI", ConfigurationName="SoaNavBarWebService.ISoaNavBarService")]
    public interface ISoaNavBarService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaNavBarService/GetItems", ReplyAction="ComponentArt.SOA.UI/ISoaNavBarService/GetItemsResponse")]
        System.IAsyncResult BeginGetItems(ComponentArt.SOA.UI.SoaNavBarGetItemsRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaNavBarGetItemsResponse EndGetItems(System.IAsyncResult result);
    }
}
