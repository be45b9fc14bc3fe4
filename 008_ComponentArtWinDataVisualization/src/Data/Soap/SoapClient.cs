/*
 * Posts a SOAP message to a service over HTTP with a fresh WebClient per request and hands the
 * reply, parsed as XML, to a callback. The callback and the caller's state travel together as the
 * WebClient user state and are unpacked when the upload completes. Cancellation, transport errors
 * and unparseable replies all reach the callback as completion arguments rather than as
 * exceptions.
 */
using System;
using System.Net;
using System.Xml.Linq;
using System.Text;

namespace ComponentArt.Win.DataVisualization.Data.Soap {
    public class SoapClient {
        /// <summary>
        /// Defaults to UTF-8; the service address starts null and has to be set before a request is
        /// sent.
        /// </summary>
        public SoapClient()
            : this(null, new UTF8Encoding()) {
        }
        public SoapClient(Uri serviceUri) : this(serviceUri, new UTF8Encoding()) {
        }
        public SoapClient(Uri serviceUri, Encoding encoding) {
            this.ServiceUri = serviceUri;
            this.Encoding = encoding;
        }

        public Uri ServiceUri { get; set; }
        public Encoding Encoding { get; set; }

        #region Asynchronous Methods
        public void BeginRequest(ISoapMessage message, EventHandler<SoapRequestCompletedEventArgs> callback) {
            BeginRequest(message, callback, null);
        }
        public void BeginRequest(
            ISoapMessage message, EventHandler<SoapRequestCompletedEventArgs> callback, object userState) {
            if (message == null) {
                throw new ArgumentNullException("message");
            }
            string soapAction = message.SoapAction;
            WebClient client = new WebClient();
            client.Encoding = this.Encoding;
            // With UTF-8 this yields "text/xml; charset=utf-8".
            client.Headers[HttpRequestHeader.ContentType] = string.Format("text/xml; charset={0}", client.Encoding.WebName);
            // The action is sent in quotes; a null action sends an empty header.
            client.Headers["SOAPAction"] = soapAction == null ? "" : string.Format("\"{0}\"", soapAction);
            client.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            // The request body is the message's ToString text; the array order, callback then
            // state, must match the unpacking in the completion handler.
            client.UploadStringAsync(this.ServiceUri, "POST", message.ToString(), new object[] { callback, userState });
        }

        private void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e) {
            object[] handlerAndState = e.UserState as object[];
            EventHandler<SoapRequestCompletedEventArgs> callback = handlerAndState[0] as EventHandler<SoapRequestCompletedEventArgs>;
            object userState = handlerAndState[1];

            // Without a callback the reply is discarded.
            if (callback != null) {
                SoapRequestCompletedEventArgs args = null;
                try {
                    if (e.Cancelled) {
                        args = new SoapRequestCompletedEventArgs(null, true, userState, null);
                    } else if (e.Error != null) {
                        args = new SoapRequestCompletedEventArgs(e.Error, false, userState, null);
                    } else {
                        // A reply that is not well-formed XML throws here and is reported below as
                        // the error.
                        args = new SoapRequestCompletedEventArgs(null, false, userState, XElement.Parse(e.Result));
                    }
                } catch (Exception ex) {
                    args = new SoapRequestCompletedEventArgs(ex, false, userState, null);
                }
                callback(this, args);
            }
        }
        #endregion
    }
}
