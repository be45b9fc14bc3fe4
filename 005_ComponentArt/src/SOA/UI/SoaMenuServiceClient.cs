// Part 005: client for the menu service (ISoaMenuService), on the pattern of SoaTreeViewServiceClient, with the members
// the controls call.
using System;
using System.ServiceModel;

namespace ComponentArt.SOA.UI {
    /// <summary>
    /// Represents a proxy for the SoaMenuService defined remotely.
    /// </summary>
    public class SoaMenuServiceClient : System.ServiceModel.ClientBase<ISoaMenuService>, ISoaMenuService {

        /// <summary>
        /// Built on the first GetItemsAsync call and reused for every later one; it turns
        /// InvokeAsync's argument array back into a request and starts the call.
        /// </summary>
        private BeginOperationDelegate onBeginGetItemsDelegate;

        /// <summary>
        /// Reused end step; it packs the finished call's response into the one-element results
        /// array that the completed handler receives.
        /// </summary>
        private EndOperationDelegate onEndGetItemsDelegate;

        /// <summary>
        /// InvokeAsync posts this through the synchronization context captured when the call
        /// started, so a caller on a UI thread gets GetItemsCompleted on that thread.
        /// </summary>
        private System.Threading.SendOrPostCallback onGetItemsCompletedDelegate;

        public SoaMenuServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<MenuGetItemsCompletedEventArgs> GetItemsCompleted;

        /// <summary>
        /// Explicit implementation, reachable only through the interface; it forwards to the
        /// channel that ClientBase builds by calling CreateChannel.
        /// </summary>
        System.IAsyncResult ISoaMenuService.BeginGetItems(SoaMenuGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetItems(request, callback, asyncState);
        }

        SoaMenuGetItemsResponse ISoaMenuService.EndGetItems(System.IAsyncResult result) {
            return base.Channel.EndGetItems(result);
        }

        /// <summary>
        /// inValues is the array built in GetItemsAsync, whose only element is the request, so
        /// index 0 always holds it.
        /// </summary>
        private System.IAsyncResult OnBeginGetItems(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaMenuGetItemsRequest request = ((SoaMenuGetItemsRequest)(inValues[0]));
            return ((ISoaMenuService)(this)).BeginGetItems(request, callback, asyncState);
        }

        /// <summary>
        /// An exception thrown by EndGetItems here is caught by InvokeAsync and reported as Error
        /// on the completed event instead of propagating.
        /// </summary>
        private object[] OnEndGetItems(System.IAsyncResult result) {
            SoaMenuGetItemsResponse retVal = ((ISoaMenuService)(this)).EndGetItems(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// state is the InvokeAsyncCompletedEventArgs from InvokeAsync; with no handler attached
        /// the response, or the error, is dropped.
        /// </summary>
        private void OnGetItemsCompleted(object state) {
            if ((this.GetItemsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetItemsCompleted(this, new MenuGetItemsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetItemsAsync(SoaMenuGetItemsRequest request) {
            this.GetItemsAsync(request, null);
        }

        /// <summary>
        /// Returns at once, and the response arrives only through GetItemsCompleted; the three
        /// delegates must exist before InvokeAsync runs, hence the null checks.
        /// </summary>
        public void GetItemsAsync(SoaMenuGetItemsRequest request, object userState) {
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
        /// The nested channel sends each call by operation name through ChannelBase.
        /// </summary>
        protected override ISoaMenuService CreateChannel() {
            return new SoaMenuServiceClientChannel(this);
        }

        private class SoaMenuServiceClientChannel : ChannelBase<ISoaMenuService>, ISoaMenuService {

            public SoaMenuServiceClientChannel(System.ServiceModel.ClientBase<ISoaMenuService> client) :
                    base(client) {
            }

            /// <summary>
            /// "GetItems" must equal the contract's operation name for BeginInvoke to resolve it;
            /// the request is the only input argument.
            /// </summary>
            public System.IAsyncResult BeginGetItems(SoaMenuGetItemsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetItems", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// The empty array means there are no out or ref values to copy back; the return value
            /// is cast to the response type.
            /// </summary>
            public SoaMenuGetItemsResponse EndGetItems(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaMenuGetItemsResponse _result = ((SoaMenuGetItemsResponse)(base.EndInvoke("GetItems", _args, result)));
                return _result;
            }
        }
    }
}
