namespace ComponentArt.SOA.UI {
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// ISoaTreeViewService
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="ComponentArt.SOA.UI", ConfigurationName="SoaTreeViewService.ISoaTreeViewService")]
    public interface ISoaTreeViewService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTreeViewService/DeleteNode", ReplyAction="ComponentArt.SOA.UI/ISoaTreeViewService/DeleteNodeResponse")]
        System.IAsyncResult BeginDeleteNode(ComponentArt.SOA.UI.SoaTreeViewDeleteRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTreeViewDeleteResponse EndDeleteNode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTreeViewService/AddNode", ReplyAction="ComponentArt.SOA.UI/ISoaTreeViewService/AddNodeResponse")]
        System.IAsyncResult BeginAddNode(ComponentArt.SOA.UI.SoaTreeViewAddRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTreeViewAddResponse EndAddNode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTreeViewService/GetNodes", ReplyAction="ComponentArt.SOA.UI/ISoaTreeViewService/GetNodesResponse")]
        System.IAsyncResult BeginGetNodes(ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTreeViewGetNodesResponse EndGetNodes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTreeViewService/MoveNode", ReplyAction="ComponentArt.SOA.UI/ISoaTreeViewService/MoveNodeResponse")]
        System.IAsyncResult BeginMoveNode(ComponentArt.SOA.UI.SoaTreeViewMoveRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTreeViewMoveResponse EndMoveNode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="ComponentArt.SOA.UI/ISoaTreeViewService/EditNode", ReplyAction="ComponentArt.SOA.UI/ISoaTreeViewService/EditNodeResponse")]
        System.IAsyncResult BeginEditNode(ComponentArt.SOA.UI.SoaTreeViewEditRequest request, System.AsyncCallback callback, object asyncState);
        
        ComponentArt.SOA.UI.SoaTreeViewEditResponse EndEditNode(System.IAsyncResult result);
    }
}
