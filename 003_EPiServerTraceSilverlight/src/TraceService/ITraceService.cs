namespace EPiServer.Trace.Silverlight.TraceService {
    using System.Diagnostics;
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="episerver.com", ConfigurationName="TraceService.ITraceService")]
    public interface ITraceService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetNode", ReplyAction="episerver.com/ITraceService/GetNodeResponse")]
        System.IAsyncResult BeginGetNode(string nodeId, System.AsyncCallback callback, object asyncState);
        
        EPiServer.Trace.Models.Node EndGetNode(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetChildNodes", ReplyAction="episerver.com/ITraceService/GetChildNodesResponse")]
        System.IAsyncResult BeginGetChildNodes(string parentId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<EPiServer.Trace.Models.Node> EndGetChildNodes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetCurrentVisitors", ReplyAction="episerver.com/ITraceService/GetCurrentVisitorsResponse")]
        System.IAsyncResult BeginGetCurrentVisitors(System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<EPiServer.Trace.Models.VisitorMessageData> EndGetCurrentVisitors(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetCurrentStatistics", ReplyAction="episerver.com/ITraceService/GetCurrentStatisticsResponse")]
        System.IAsyncResult BeginGetCurrentStatistics(System.AsyncCallback callback, object asyncState);
        
        EPiServer.Trace.Models.SiteStatistics EndGetCurrentStatistics(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetVisitorInfo", ReplyAction="episerver.com/ITraceService/GetVisitorInfoResponse")]
        System.IAsyncResult BeginGetVisitorInfo(string visitorId, string visitorHostAddress, System.AsyncCallback callback, object asyncState);
        
        EPiServer.Trace.Models.VisitorInfo EndGetVisitorInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetSiteTransfers", ReplyAction="episerver.com/ITraceService/GetSiteTransfersResponse")]
        System.IAsyncResult BeginGetSiteTransfers(System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<EPiServer.Trace.Models.Transfer> EndGetSiteTransfers(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="episerver.com/ITraceService/GetSiteHighways", ReplyAction="episerver.com/ITraceService/GetSiteHighwaysResponse")]
        System.IAsyncResult BeginGetSiteHighways(System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<EPiServer.Trace.Models.Transfer> EndGetSiteHighways(System.IAsyncResult result);
    }
}
