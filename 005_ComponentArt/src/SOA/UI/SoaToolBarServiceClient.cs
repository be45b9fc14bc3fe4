// Part 005: client for the ToolBar service (ISoaToolBarService), on the pattern of SoaTreeViewServiceClient, with the members
// the controls call.
using System;
using System.ServiceModel;

namespace ComponentArt.SOA.UI {
    /// <summary>
    /// Represents a proxy for the SoaToolBarService defined remotely.
    /// </summary>
    public class SoaToolBarServiceClient : System.ServiceModel.ClientBase<ISoaToolBarService>, ISoaToolBarService {

        /// <summary>
        /// Made on the first GetItemsAsync call and kept for later calls. InvokeAsync runs it as
        /// the begin step, which unpacks the request and starts the call.
        /// </summary>
        private BeginOperationDelegate onBeginGetItemsDelegate;

        /// <summary>
        /// This is the end step. It turns the finished call into a one-element array holding the
        /// reply, which is later exposed as Results.
        /// </summary>
        private EndOperationDelegate onEndGetItemsDelegate;

        /// <summary>
        /// InvokeAsync posts this callback through the synchronization context that was current
        /// when GetItemsAsync was called, so GetItemsCompleted fires on that context, such as the
        /// UI thread.
        /// </summary>
        private System.Threading.SendOrPostCallback onGetItemsCompletedDelegate;

        public SoaToolBarServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<GetToolBarItemsCompletedEventArgs> GetItemsCompleted;

        /// <summary>
        /// This is an explicit implementation. base.Channel is the channel that CreateChannel
        /// builds below, and that channel sends the "GetItems" operation.
        /// </summary>
        System.IAsyncResult ISoaToolBarService.BeginGetItems(SoaToolBarGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetItems(request, callback, asyncState);
        }

        SoaToolBarGetItemsResponse ISoaToolBarService.EndGetItems(System.IAsyncResult result) {
            return base.Channel.EndGetItems(result);
        }

        /// <summary>
        /// inValues is always the one-element array from GetItemsAsync. The cast to the interface
        /// is needed to reach the explicit implementation.
        /// </summary>
        private System.IAsyncResult OnBeginGetItems(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaToolBarGetItemsRequest request = ((SoaToolBarGetItemsRequest)(inValues[0]));
            return ((ISoaToolBarService)(this)).BeginGetItems(request, callback, asyncState);
        }

        /// <summary>
        /// The reply goes at index 0 because GetToolBarItemsCompletedEventArgs.Result reads it from
        /// there.
        /// </summary>
        private object[] OnEndGetItems(System.IAsyncResult result) {
            SoaToolBarGetItemsResponse retVal = ((ISoaToolBarService)(this)).EndGetItems(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Replies are dropped when nobody listens. state carries the InvokeAsync outcome. When the
        /// end step threw, Error holds that exception and Result rethrows it.
        /// </summary>
        private void OnGetItemsCompleted(object state) {
            if ((this.GetItemsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetItemsCompleted(this, new GetToolBarItemsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetItemsAsync(SoaToolBarGetItemsRequest request) {
            this.GetItemsAsync(request, null);
        }

        /// <summary>
        /// userState is handed back as UserState in GetItemsCompleted, so callers can match replies
        /// to calls; the one-argument overload passes null. The delegates are created once and
        /// reused.
        /// </summary>
        public void GetItemsAsync(SoaToolBarGetItemsRequest request, object userState) {
            if ((this.onBeginGetItemsDelegate == null)) {
                this.onBeginGetItemsDelegate = new BeginOperationDelegate(this.OnBeginGetItems);
            }
            if ((this.onEndGetItemsDelegate == null)) {
                this.onEndGetItemsDelegate = new EndOperationDelegate(this.OnEndGetItems);
            }
            if ((this.onGetItemsCompletedDelegate == null)) {
                this.onGetItemsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetItemsCompleted);
            }
            // The begin, end and completion steps run in that order, and the request is the only
            // in-value.
            base.InvokeAsync(this.onBeginGetItemsDelegate, new object[] {
                        request}, this.onEndGetItemsDelegate, this.onGetItemsCompletedDelegate, userState);
        }

        /// <summary>
        /// Each interface call on base.Channel lands in the nested class, which issues a named
        /// BeginInvoke or EndInvoke through ChannelBase.
        /// </summary>
        protected override ISoaToolBarService CreateChannel() {
            return new SoaToolBarServiceClientChannel(this);
        }

        private class SoaToolBarServiceClientChannel : ChannelBase<ISoaToolBarService>, ISoaToolBarService {

            public SoaToolBarServiceClientChannel(System.ServiceModel.ClientBase<ISoaToolBarService> client) :
                    base(client) {
            }

            public System.IAsyncResult BeginGetItems(SoaToolBarGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                // The string names the contract operation to invoke, so it has to agree with how
                // GetItems is declared.
                System.IAsyncResult _result = base.BeginInvoke("GetItems", _args, callback, asyncState);
                return _result;
            }

            public SoaToolBarGetItemsResponse EndGetItems(System.IAsyncResult result) {
                // There are no out or ref parameters, hence the empty array. The reply comes back
                // as object and is cast here.
                object[] _args = new object[0];
                SoaToolBarGetItemsResponse _result = ((SoaToolBarGetItemsResponse)(base.EndInvoke("GetItems", _args, result)));
                return _result;
            }
        }
    }

    public class GetToolBarItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public GetToolBarItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaToolBarGetItemsResponse Result {
            get {
                // Throws instead of returning when the call failed (wrapping Error) or was
                // cancelled, so results[0] is read only after success.
                this.RaiseExceptionIfNecessary();
                return ((SoaToolBarGetItemsResponse)(this.results[0]));
            }
        }
    }
}
