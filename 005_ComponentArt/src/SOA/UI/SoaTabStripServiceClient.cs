// Part 005: client for the TabStrip service (ISoaTabStripService), on the pattern of SoaTreeViewServiceClient, with the members
// the controls call.
using System;
using System.ServiceModel;

namespace ComponentArt.SOA.UI {
    /// <summary>
    /// Represents a proxy for the SoaTabStripService defined remotely.
    /// </summary>
    public class SoaTabStripServiceClient : System.ServiceModel.ClientBase<ISoaTabStripService>, ISoaTabStripService {

        /// <summary>
        /// Created on the first GetTabsAsync call and reused by later ones. InvokeAsync runs it as
        /// the begin step, which unpacks the request and starts the call.
        /// </summary>
        private BeginOperationDelegate onBeginGetTabsDelegate;

        /// <summary>
        /// This is the end step for InvokeAsync. OnEndGetTabs packs the reply into the object array
        /// that later reaches the event args as Results.
        /// </summary>
        private EndOperationDelegate onEndGetTabsDelegate;

        /// <summary>
        /// InvokeAsync posts this callback through the synchronization context that was current
        /// when GetTabsAsync was called, so GetTabsCompleted is raised on that context rather than
        /// on the thread that received the reply.
        /// </summary>
        private System.Threading.SendOrPostCallback onGetTabsCompletedDelegate;

        public SoaTabStripServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<GetTabsCompletedEventArgs> GetTabsCompleted;

        /// <summary>
        /// base.Channel is the channel built by the CreateChannel override below, so the begin call
        /// goes to the nested channel class, which sends the "GetTabs" operation.
        /// </summary>
        System.IAsyncResult ISoaTabStripService.BeginGetTabs(SoaTabStripGetTabsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetTabs(request, callback, asyncState);
        }

        SoaTabStripGetTabsResponse ISoaTabStripService.EndGetTabs(System.IAsyncResult result) {
            return base.Channel.EndGetTabs(result);
        }

        /// <summary>
        /// inValues is always the one-element array built in GetTabsAsync, so index 0 is the
        /// request. The cast to the interface is needed to reach the explicit implementation above.
        /// </summary>
        private System.IAsyncResult OnBeginGetTabs(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaTabStripGetTabsRequest request = ((SoaTabStripGetTabsRequest)(inValues[0]));
            return ((ISoaTabStripService)(this)).BeginGetTabs(request, callback, asyncState);
        }

        /// <summary>
        /// Returns a one-element array so that GetTabsCompletedEventArgs.Result can read the reply
        /// at index 0.
        /// </summary>
        private object[] OnEndGetTabs(System.IAsyncResult result) {
            SoaTabStripGetTabsResponse retVal = ((ISoaTabStripService)(this)).EndGetTabs(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// When no handler is attached, the reply is dropped. state is the outcome built by
        /// InvokeAsync. If the end step threw, Error carries that exception and Result rethrows it.
        /// </summary>
        private void OnGetTabsCompleted(object state) {
            if ((this.GetTabsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetTabsCompleted(this, new GetTabsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetTabsAsync(SoaTabStripGetTabsRequest request) {
            this.GetTabsAsync(request, null);
        }

        /// <summary>
        /// userState comes back unchanged as UserState in GetTabsCompleted, which lets a caller
        /// with several calls in flight tell their replies apart. The three delegates are made once
        /// per client and then reused.
        /// </summary>
        public void GetTabsAsync(SoaTabStripGetTabsRequest request, object userState) {
            if ((this.onBeginGetTabsDelegate == null)) {
                this.onBeginGetTabsDelegate = new BeginOperationDelegate(this.OnBeginGetTabs);
            }
            if ((this.onEndGetTabsDelegate == null)) {
                this.onEndGetTabsDelegate = new EndOperationDelegate(this.OnEndGetTabs);
            }
            if ((this.onGetTabsCompletedDelegate == null)) {
                this.onGetTabsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetTabsCompleted);
            }
            // InvokeAsync runs the begin step, then the end step when the reply arrives, then
            // posts the completion. The request travels as the only element of the in-values
            // array.
            base.InvokeAsync(this.onBeginGetTabsDelegate, new object[] {
                        request}, this.onEndGetTabsDelegate, this.onGetTabsCompletedDelegate, userState);
        }

        /// <summary>
        /// Supplies the channel behind base.Channel. The nested class turns each interface call
        /// into a named BeginInvoke or EndInvoke on ChannelBase.
        /// </summary>
        protected override ISoaTabStripService CreateChannel() {
            return new SoaTabStripServiceClientChannel(this);
        }

        private class SoaTabStripServiceClientChannel : ChannelBase<ISoaTabStripService>, ISoaTabStripService {

            public SoaTabStripServiceClientChannel(System.ServiceModel.ClientBase<ISoaTabStripService> client) :
                    base(client) {
            }

            public System.IAsyncResult BeginGetTabs(SoaTabStripGetTabsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                // The operation name string selects the contract operation, so it has to match the
                // name under which GetTabs is declared.
                System.IAsyncResult _result = base.BeginInvoke("GetTabs", _args, callback, asyncState);
                return _result;
            }

            public SoaTabStripGetTabsResponse EndGetTabs(System.IAsyncResult result) {
                // EndGetTabs has no out or ref parameters, so the out-argument array is empty.
                // EndInvoke returns the reply as object, which is cast to the response type here.
                object[] _args = new object[0];
                SoaTabStripGetTabsResponse _result = ((SoaTabStripGetTabsResponse)(base.EndInvoke("GetTabs", _args, result)));
                return _result;
            }
        }
    }

    public class GetTabsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public GetTabsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaTabStripGetTabsResponse Result {
            get {
                // Throws when the call failed (wrapping Error) or was cancelled, so results[0] is
                // read only after a successful call.
                this.RaiseExceptionIfNecessary();
                return ((SoaTabStripGetTabsResponse)(this.results[0]));
            }
        }
    }
}
