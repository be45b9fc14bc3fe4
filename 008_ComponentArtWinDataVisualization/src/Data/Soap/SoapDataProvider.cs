/*
 * Lets WPF bindings use a SOAP service as a data source: each change of ServiceUri or Message, or
 * a refresh, sends Message to the service, and the reply envelope becomes the provider's data.
 * Requests are numbered so that, when DiscardUnfinishedRequests is set, replies to superseded
 * requests are dropped.
 */
using System;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Data.Soap {
    public class SoapDataProvider : DataSourceProvider {
        public SoapDataProvider() {
        }

        /// <summary>
        /// Incremented before each request and sent as its user state.
        /// </summary>
        int requestId;
        Uri serviceUri;
        public Uri ServiceUri {
            get {
                return serviceUri;
            }
            set {
                // Refreshes on every assignment, even when the address is unchanged.
                serviceUri = value;
                Refresh();
            }
        }


        ISoapMessage message;
        public ISoapMessage Message {
            get {
                return message;
            }
            set {
                // The same message causes neither resubscription nor a refresh; a replaced message
                // is unsubscribed so its replies stop reaching this provider.
                if (object.Equals(message, value)) return;

                if (message != null) {
                    message.RequestCompleted -= new EventHandler<SoapRequestCompletedEventArgs>(message_RequestCompleted);
                }

                message = value;

                if (message != null) {
                    message.RequestCompleted += new EventHandler<SoapRequestCompletedEventArgs>(message_RequestCompleted);
                }

                Refresh();
            }
        }

        public bool DiscardUnfinishedRequests { get; set; }
        protected override void BeginQuery() {
            if (IsRefreshDeferred) {
                return;
            }

            try {
                SoapClient soapClient = new SoapClient(this.ResolveRemoteAddress(ServiceUri));
                message.BeginRequest(soapClient, ++this.requestId);
            } catch (Exception ex) {
                OnQueryFinished(null, ex, null, null);
            }
        }

        private void message_RequestCompleted(object sender, SoapRequestCompletedEventArgs e) {
            if (e.Cancelled) {
                // A cancelled request finishes no query.
                return;
            }

            // For example, after requests 1 and 2 are sent, a late reply to 1 carries 1 while
            // requestId is 2, so it is ignored.
            if (DiscardUnfinishedRequests && ((int)e.UserState) != this.requestId) {
                return;
            }

            if (e.Error != null) {
                OnQueryFinished(null, e.Error, null, null);
            } else {
                OnQueryFinished(e.Result);
            }
        }

        private Uri ResolveRemoteAddress(Uri remoteAddress) {
            return remoteAddress;
        }
    }
}
