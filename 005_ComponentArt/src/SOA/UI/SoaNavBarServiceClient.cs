// Part 005: client for the NavBar service (ISoaNavBarService), on the pattern of SoaTreeViewServiceClient, with the members
// the controls call.
using System;
using System.ServiceModel;

namespace ComponentArt.SOA.UI {
    /// <summary>
    /// Represents a proxy for the SoaNavBarService defined remotely.
    /// </summary>
    public class SoaNavBarServiceClient : System.ServiceModel.ClientBase<ISoaNavBarService>, ISoaNavBarService {

        /// <summary>
        /// Created lazily by GetItemsAsync and kept, so later requests reuse the same begin step.
        /// </summary>
        private BeginOperationDelegate onBeginGetItemsDelegate;

        private EndOperationDelegate onEndGetItemsDelegate;

        /// <summary>
        /// Posted by InvokeAsync through the synchronization context captured at call time, so
        /// GetItemsCompleted is raised on the caller's context, such as a UI dispatcher.
        /// </summary>
        private System.Threading.SendOrPostCallback onGetItemsCompletedDelegate;

        public SoaNavBarServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<GetItemsCompletedEventArgs> GetItemsCompleted;

        /// <summary>
        /// Explicit interface members route through base.Channel, which ClientBase fills from
        /// CreateChannel.
        /// </summary>
        System.IAsyncResult ISoaNavBarService.BeginGetItems(SoaNavBarGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetItems(request, callback, asyncState);
        }

        SoaNavBarGetItemsResponse ISoaNavBarService.EndGetItems(System.IAsyncResult result) {
            return base.Channel.EndGetItems(result);
        }

        /// <summary>
        /// InvokeAsync hands back the array built in GetItemsAsync, whose single element is the
        /// request.
        /// </summary>
        private System.IAsyncResult OnBeginGetItems(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaNavBarGetItemsRequest request = ((SoaNavBarGetItemsRequest)(inValues[0]));
            return ((ISoaNavBarService)(this)).BeginGetItems(request, callback, asyncState);
        }

        /// <summary>
        /// The response goes into slot 0, which is exactly where GetItemsCompletedEventArgs.Result
        /// reads it; an exception thrown here is reported as Error instead.
        /// </summary>
        private object[] OnEndGetItems(System.IAsyncResult result) {
            SoaNavBarGetItemsResponse retVal = ((ISoaNavBarService)(this)).EndGetItems(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// With no handler attached the outcome, including any error, is dropped.
        /// </summary>
        private void OnGetItemsCompleted(object state) {
            if ((this.GetItemsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetItemsCompleted(this, new GetItemsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Same as the two-argument overload with a null user state, so handlers cannot tell
        /// concurrent calls apart by UserState.
        /// </summary>
        public void GetItemsAsync(SoaNavBarGetItemsRequest request) {
            this.GetItemsAsync(request, null);
        }

        /// <summary>
        /// Starts the call and returns without waiting; userState comes back unchanged as UserState
        /// on the event, letting callers match replies to requests.
        /// </summary>
        public void GetItemsAsync(SoaNavBarGetItemsRequest request, object userState) {
            if ((this.onBeginGetItemsDelegate == null)) {
                this.onBeginGetItemsDelegate = new BeginOperationDelegate(this.OnBeginGetItems);
            }
            if ((this.onEndGetItemsDelegate == null)) {
                this.onEndGetItemsDelegate = new EndOperationDelegate(this.OnEndGetItems);
            }
            if ((this.onGetItemsCompletedDelegate == null)) {
                this.onGetItemsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetItemsCompleted);
            }
            base.InvokeAsync(this.onBeginGetItemsDelegate, new object[] {
                        request}, this.onEndGetItemsDelegate, this.onGetItemsCompletedDelegate, userState);
        }

        /// <summary>
        /// ClientBase calls this to build Channel; the nested channel dispatches by operation name.
        /// </summary>
        protected override ISoaNavBarService CreateChannel() {
            return new SoaNavBarServiceClientChannel(this);
        }

        private class SoaNavBarServiceClientChannel : ChannelBase<ISoaNavBarService>, ISoaNavBarService {

            public SoaNavBarServiceClientChannel(System.ServiceModel.ClientBase<ISoaNavBarService> client) :
                    base(client) {
            }

            /// <summary>
            /// The string "GetItems" has to equal the contract's operation name, and the request is
            /// passed as the single argument.
            /// </summary>
            public System.IAsyncResult BeginGetItems(SoaNavBarGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetItems", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// The operation has no out or ref parameters, so EndInvoke gets an empty array.
            /// </summary>
            public SoaNavBarGetItemsResponse EndGetItems(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaNavBarGetItemsResponse _result = ((SoaNavBarGetItemsResponse)(base.EndInvoke("GetItems", _args, result)));
                return _result;
            }
        }
    }

    /// <summary>
    /// Event data for the NavBar client's GetItemsCompleted, wrapping the results array and the
    /// error, cancel and user state from InvokeAsync.
    /// </summary>
    public class GetItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// The array produced by OnEndGetItems, holding the response in slot 0.
        /// </summary>
        private object[] results;

        public GetItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaNavBarGetItemsResponse Result {
            get {
                // Throws before the cast when the call failed or was cancelled, a
                // TargetInvocationException wrapping Error or an InvalidOperationException, so
                // results[0] is read only after success.
                this.RaiseExceptionIfNecessary();
                return ((SoaNavBarGetItemsResponse)(this.results[0]));
            }
        }
    }
}
