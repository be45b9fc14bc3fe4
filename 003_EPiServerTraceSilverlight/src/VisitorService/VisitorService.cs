namespace EPiServer.Trace.Silverlight.VisitorService {
    using System.Diagnostics;
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="VisitorService.DuplexService", CallbackContract=typeof(DuplexServiceCallback))]
    public interface DuplexService {
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EPiServer.Trace.Models.VisitorMessageData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EPiServer.Trace.Models.ConnectMessage))]
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/DuplexService/SendToService")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EPiServer.Trace.Models.DisconnectMessage))]
        System.IAsyncResult BeginSendToService(EPiServer.Trace.Models.DuplexMessage message, System.AsyncCallback callback, object asyncState);
        
        void EndSendToService(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface DuplexServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/DuplexService/SendToClient")]
        void SendToClient(System.Collections.ObjectModel.ObservableCollection<EPiServer.Trace.Models.DuplexMessage> messages);
    }
}
