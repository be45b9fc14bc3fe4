using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ComponentArt.SOA.UI {
    /// <summary>
    /// Represents a proxy for the SoaTreeViewService defined remotely.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class SoaTreeViewServiceClient : System.ServiceModel.ClientBase<ISoaTreeViewService>, ISoaTreeViewService {

        private BeginOperationDelegate onBeginDeleteNodeDelegate;

        private EndOperationDelegate onEndDeleteNodeDelegate;

        private System.Threading.SendOrPostCallback onDeleteNodeCompletedDelegate;

        private BeginOperationDelegate onBeginAddNodeDelegate;

        private EndOperationDelegate onEndAddNodeDelegate;

        private System.Threading.SendOrPostCallback onAddNodeCompletedDelegate;

        private BeginOperationDelegate onBeginGetNodesDelegate;

        private EndOperationDelegate onEndGetNodesDelegate;

        private System.Threading.SendOrPostCallback onGetNodesCompletedDelegate;

        private BeginOperationDelegate onBeginMoveNodeDelegate;

        private EndOperationDelegate onEndMoveNodeDelegate;

        private System.Threading.SendOrPostCallback onMoveNodeCompletedDelegate;

        private BeginOperationDelegate onBeginEditNodeDelegate;

        private EndOperationDelegate onEndEditNodeDelegate;

        private System.Threading.SendOrPostCallback onEditNodeCompletedDelegate;

        private BeginOperationDelegate onBeginOpenDelegate;

        private EndOperationDelegate onEndOpenDelegate;

        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;

        private BeginOperationDelegate onBeginCloseDelegate;

        private EndOperationDelegate onEndCloseDelegate;

        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;

        /// <summary>
        /// Initializes a new instance of the SoaTreeViewServiceClient class.
        /// </summary>
        public SoaTreeViewServiceClient() {
        }

        /// <summary>
        /// Initializes a new instance of the SoaTreeViewServiceClient class.
        /// </summary>
        public SoaTreeViewServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        /// <summary>
        /// Initializes a new instance of the SoaTreeViewServiceClient class.
        /// </summary>
        public SoaTreeViewServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <summary>
        /// Initializes a new instance of the SoaTreeViewServiceClient class.
        /// </summary>
        public SoaTreeViewServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <summary>
        /// Initializes a new instance of the SoaTreeViewServiceClient class.
        /// </summary>
        public SoaTreeViewServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<DeleteNodeCompletedEventArgs> DeleteNodeCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<AddNodeCompletedEventArgs> AddNodeCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<GetNodesCompletedEventArgs> GetNodesCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<MoveNodeCompletedEventArgs> MoveNodeCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<EditNodeCompletedEventArgs> EditNodeCompleted;
        
        /// <summary>
        /// Occurs when the client has been opened.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <summary>
        /// Occurs when the client has been closed.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISoaTreeViewService.BeginDeleteNode(SoaTreeViewDeleteRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteNode(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SoaTreeViewDeleteResponse ISoaTreeViewService.EndDeleteNode(System.IAsyncResult result) {
            return base.Channel.EndDeleteNode(result);
        }
        
        private System.IAsyncResult OnBeginDeleteNode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTreeViewDeleteRequest request = ((SoaTreeViewDeleteRequest)(inValues[0]));
            return ((ISoaTreeViewService)(this)).BeginDeleteNode(request, callback, asyncState);
        }
        
        private object[] OnEndDeleteNode(System.IAsyncResult result) {
            SoaTreeViewDeleteResponse retVal = ((ISoaTreeViewService)(this)).EndDeleteNode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnDeleteNodeCompleted(object state) {
            if ((this.DeleteNodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DeleteNodeCompleted(this, new DeleteNodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void DeleteNodeAsync(SoaTreeViewDeleteRequest request) {
            this.DeleteNodeAsync(request, null);
        }
        
        public void DeleteNodeAsync(SoaTreeViewDeleteRequest request, object userState) {
            if ((this.onBeginDeleteNodeDelegate == null)) {
                this.onBeginDeleteNodeDelegate = new BeginOperationDelegate(this.OnBeginDeleteNode);
            }
            if ((this.onEndDeleteNodeDelegate == null)) {
                this.onEndDeleteNodeDelegate = new EndOperationDelegate(this.OnEndDeleteNode);
            }
            if ((this.onDeleteNodeCompletedDelegate == null)) {
                this.onDeleteNodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteNodeCompleted);
            }
            base.InvokeAsync(this.onBeginDeleteNodeDelegate, new object[] {
                        request}, this.onEndDeleteNodeDelegate, this.onDeleteNodeCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISoaTreeViewService.BeginAddNode(SoaTreeViewAddRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddNode(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SoaTreeViewAddResponse ISoaTreeViewService.EndAddNode(System.IAsyncResult result) {
            return base.Channel.EndAddNode(result);
        }
        
        private System.IAsyncResult OnBeginAddNode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTreeViewAddRequest request = ((SoaTreeViewAddRequest)(inValues[0]));
            return ((ISoaTreeViewService)(this)).BeginAddNode(request, callback, asyncState);
        }
        
        private object[] OnEndAddNode(System.IAsyncResult result) {
            SoaTreeViewAddResponse retVal = ((ISoaTreeViewService)(this)).EndAddNode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddNodeCompleted(object state) {
            if ((this.AddNodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddNodeCompleted(this, new AddNodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void AddNodeAsync(SoaTreeViewAddRequest request) {
            this.AddNodeAsync(request, null);
        }
        
        public void AddNodeAsync(SoaTreeViewAddRequest request, object userState) {
            if ((this.onBeginAddNodeDelegate == null)) {
                this.onBeginAddNodeDelegate = new BeginOperationDelegate(this.OnBeginAddNode);
            }
            if ((this.onEndAddNodeDelegate == null)) {
                this.onEndAddNodeDelegate = new EndOperationDelegate(this.OnEndAddNode);
            }
            if ((this.onAddNodeCompletedDelegate == null)) {
                this.onAddNodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddNodeCompleted);
            }
            base.InvokeAsync(this.onBeginAddNodeDelegate, new object[] {
                        request}, this.onEndAddNodeDelegate, this.onAddNodeCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISoaTreeViewService.BeginGetNodes(SoaTreeViewGetNodesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNodes(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SoaTreeViewGetNodesResponse ISoaTreeViewService.EndGetNodes(System.IAsyncResult result) {
            return base.Channel.EndGetNodes(result);
        }
        
        private System.IAsyncResult OnBeginGetNodes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTreeViewGetNodesRequest request = ((SoaTreeViewGetNodesRequest)(inValues[0]));
            return ((ISoaTreeViewService)(this)).BeginGetNodes(request, callback, asyncState);
        }
        
        private object[] OnEndGetNodes(System.IAsyncResult result) {
            SoaTreeViewGetNodesResponse retVal = ((ISoaTreeViewService)(this)).EndGetNodes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetNodesCompleted(object state) {
            if ((this.GetNodesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetNodesCompleted(this, new GetNodesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetNodesAsync(SoaTreeViewGetNodesRequest request) {
            this.GetNodesAsync(request, null);
        }
        
        public void GetNodesAsync(SoaTreeViewGetNodesRequest request, object userState) {
            if ((this.onBeginGetNodesDelegate == null)) {
                this.onBeginGetNodesDelegate = new BeginOperationDelegate(this.OnBeginGetNodes);
            }
            if ((this.onEndGetNodesDelegate == null)) {
                this.onEndGetNodesDelegate = new EndOperationDelegate(this.OnEndGetNodes);
            }
            if ((this.onGetNodesCompletedDelegate == null)) {
                this.onGetNodesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNodesCompleted);
            }
            base.InvokeAsync(this.onBeginGetNodesDelegate, new object[] {
                        request}, this.onEndGetNodesDelegate, this.onGetNodesCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISoaTreeViewService.BeginMoveNode(SoaTreeViewMoveRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginMoveNode(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SoaTreeViewMoveResponse ISoaTreeViewService.EndMoveNode(System.IAsyncResult result) {
            return base.Channel.EndMoveNode(result);
        }
        
        private System.IAsyncResult OnBeginMoveNode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTreeViewMoveRequest request = ((SoaTreeViewMoveRequest)(inValues[0]));
            return ((ISoaTreeViewService)(this)).BeginMoveNode(request, callback, asyncState);
        }
        
        private object[] OnEndMoveNode(System.IAsyncResult result) {
            SoaTreeViewMoveResponse retVal = ((ISoaTreeViewService)(this)).EndMoveNode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnMoveNodeCompleted(object state) {
            if ((this.MoveNodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.MoveNodeCompleted(this, new MoveNodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void MoveNodeAsync(SoaTreeViewMoveRequest request) {
            this.MoveNodeAsync(request, null);
        }
        
        public void MoveNodeAsync(SoaTreeViewMoveRequest request, object userState) {
            if ((this.onBeginMoveNodeDelegate == null)) {
                this.onBeginMoveNodeDelegate = new BeginOperationDelegate(this.OnBeginMoveNode);
            }
            if ((this.onEndMoveNodeDelegate == null)) {
                this.onEndMoveNodeDelegate = new EndOperationDelegate(this.OnEndMoveNode);
            }
            if ((this.onMoveNodeCompletedDelegate == null)) {
                this.onMoveNodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnMoveNodeCompleted);
            }
            base.InvokeAsync(this.onBeginMoveNodeDelegate, new object[] {
                        request}, this.onEndMoveNodeDelegate, this.onMoveNodeCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISoaTreeViewService.BeginEditNode(SoaTreeViewEditRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginEditNode(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SoaTreeViewEditResponse ISoaTreeViewService.EndEditNode(System.IAsyncResult result) {
            return base.Channel.EndEditNode(result);
        }
        
        private System.IAsyncResult OnBeginEditNode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTreeViewEditRequest request = ((SoaTreeViewEditRequest)(inValues[0]));
            return ((ISoaTreeViewService)(this)).BeginEditNode(request, callback, asyncState);
        }
        
        private object[] OnEndEditNode(System.IAsyncResult result) {
            SoaTreeViewEditResponse retVal = ((ISoaTreeViewService)(this)).EndEditNode(result);
            return new object[] {
                    retVal};
        }
        
        private void OnEditNodeCompleted(object state) {
            if ((this.EditNodeCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.EditNodeCompleted(this, new EditNodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void EditNodeAsync(SoaTreeViewEditRequest request) {
            this.EditNodeAsync(request, null);
        }
        
        public void EditNodeAsync(SoaTreeViewEditRequest request, object userState) {
            if ((this.onBeginEditNodeDelegate == null)) {
                this.onBeginEditNodeDelegate = new BeginOperationDelegate(this.OnBeginEditNode);
            }
            if ((this.onEndEditNodeDelegate == null)) {
                this.onEndEditNodeDelegate = new EndOperationDelegate(this.OnEndEditNode);
            }
            if ((this.onEditNodeCompletedDelegate == null)) {
                this.onEditNodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEditNodeCompleted);
            }
            base.InvokeAsync(this.onBeginEditNodeDelegate, new object[] {
                        request}, this.onEndEditNodeDelegate, this.onEditNodeCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void OpenAsync() {
            this.OpenAsync(null);
        }

        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void CloseAsync() {
            this.CloseAsync(null);
        }

        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ISoaTreeViewService CreateChannel() {
            return new SoaTreeViewServiceClientChannel(this);
        }
        
        private class SoaTreeViewServiceClientChannel : ChannelBase<ISoaTreeViewService>, ISoaTreeViewService {
            
            public SoaTreeViewServiceClientChannel(System.ServiceModel.ClientBase<ISoaTreeViewService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginDeleteNode(SoaTreeViewDeleteRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeleteNode", _args, callback, asyncState);
                return _result;
            }
            
            public SoaTreeViewDeleteResponse EndDeleteNode(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaTreeViewDeleteResponse _result = ((SoaTreeViewDeleteResponse)(base.EndInvoke("DeleteNode", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginAddNode(SoaTreeViewAddRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("AddNode", _args, callback, asyncState);
                return _result;
            }
            
            public SoaTreeViewAddResponse EndAddNode(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaTreeViewAddResponse _result = ((SoaTreeViewAddResponse)(base.EndInvoke("AddNode", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetNodes(SoaTreeViewGetNodesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetNodes", _args, callback, asyncState);
                return _result;
            }
            
            public SoaTreeViewGetNodesResponse EndGetNodes(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaTreeViewGetNodesResponse _result = ((SoaTreeViewGetNodesResponse)(base.EndInvoke("GetNodes", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginMoveNode(SoaTreeViewMoveRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("MoveNode", _args, callback, asyncState);
                return _result;
            }
            
            public SoaTreeViewMoveResponse EndMoveNode(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaTreeViewMoveResponse _result = ((SoaTreeViewMoveResponse)(base.EndInvoke("MoveNode", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginEditNode(SoaTreeViewEditRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("EditNode", _args, callback, asyncState);
                return _result;
            }
            
            public SoaTreeViewEditResponse EndEditNode(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaTreeViewEditResponse _result = ((SoaTreeViewEditResponse)(base.EndInvoke("EditNode", _args, result)));
                return _result;
            }
        }
    }
}
