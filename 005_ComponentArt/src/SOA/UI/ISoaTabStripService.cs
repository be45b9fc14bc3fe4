namespace ComponentArt.SOA.UI {
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// ISoaTabStripService
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI", ConfigurationName="ServiceReference1.ISoaTabStripService")]
    public interface ISoaTabStripService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTabStripService/GetTabs", ReplyAction="ComponentArt.SOA.UI/ISoaTabStripService/GetTabsResponse")]
        System.IAsyncResult BeginGetTabs(ComponentArt.SOA.UI.SoaTabStripGetTabsRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTabStripGetTabsResponse EndGetTabs(System.IAsyncResult result);
    }
}
