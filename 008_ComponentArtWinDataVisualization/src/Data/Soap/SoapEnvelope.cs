/*
 * Models a SOAP 1.1 envelope as header elements, body elements and an optional fault. It can be
 * built from a parsed Envelope element, serializes itself in ToString for SoapClient to post, and
 * as an ISoapMessage sends itself and turns the reply into another SoapEnvelope. That reply
 * reaches RequestCompleted subscribers, with a fault in the reply turned into an error.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data.Soap {
    public class SoapEnvelope : ISoapMessage {
        public const string ElementName = "Envelope";
        /// <summary>
        /// Prefix used for the namespace declaration when the envelope is written out.
        /// </summary>
        const string SoapNamespacePrefix = "SOAP-ENV";
        const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        public SoapEnvelope() {
            this.Header = new List<XElement>();
            this.Body = new List<XElement>();
        }
        public SoapEnvelope(XElement xmlElement)
            : this() {
            // A null element throws ArgumentNullException and a local name other than Envelope
            // throws ElementNameMismatchException.
            if (xmlElement == null) {
                throw new ArgumentNullException("xmlElement");
            }

            if (xmlElement.Name.LocalName != ElementName) {
                throw new ElementNameMismatchException("xmlElement");
            }

            XNamespace soapNamespace = xmlElement.Name.Namespace;
            // An envelope in any other namespace gives empty Header and Body and no fault, without
            // an exception.
            if (soapNamespace.NamespaceName != SoapEnvelope.EnvelopeNamespace) {
                return;
            }
            if (xmlElement.Name == soapNamespace + ElementName) {
                foreach (XElement node in xmlElement.Elements()) {
                    // Only Header and Body children in the envelope namespace are read; any other
                    // child is ignored.
                    if (node.Name == soapNamespace + "Header") {
                        foreach (XElement header in node.Elements()) {
                            this.Header.Add(header);
                        }
                    } else if (node.Name == soapNamespace + "Body") {
                        foreach (XElement body in node.Elements()) {
                            // A Fault in the body is stored in Fault, not in Body; if there are
                            // several, the last one wins.
                            if (body.Name == soapNamespace + "Fault") {
                                this.Fault = new SoapFault(body);
                            } else {
                                this.Body.Add(body);
                            }
                        }
                    }
                }
            }
        }

        public ICollection<System.Xml.Linq.XElement> Header { get; set; }
        public ICollection<System.Xml.Linq.XElement> Body { get; set; }
        public SoapFault Fault { get; set; }

        public override string ToString() {
            XNamespace soapNamespace = EnvelopeNamespace;
            XElement envelope = new XElement(soapNamespace + ElementName,
                new XAttribute(XNamespace.Xmlns + SoapNamespacePrefix, soapNamespace.NamespaceName));

            // A Header element is written whenever the collection is non-null, even if empty; Body
            // is always written.
            if (this.Header != null) {
                XElement header = new XElement(soapNamespace + "Header");
                envelope.Add(header);

                foreach (XElement headerElement in this.Header) {
                    header.Add(headerElement);
                }
            }
            {
                XElement body = new XElement(soapNamespace + "Body");
                envelope.Add(body);

                if (this.Body != null) {
                    foreach (XElement bodyElement in this.Body) {
                        body.Add(bodyElement);
                    }
                }

                if (this.Fault != null) {
                    // The fault follows the payload elements, and its children are written without
                    // a namespace.
                    XElement fault = new XElement(soapNamespace + "Fault");
                    body.Add(fault);
                    XElement element;

                    element = new XElement("faultcode");
                    element.SetValue(this.Fault.FaultCode);
                    fault.Add(element);

                    element = new XElement("faultstring");
                    element.SetValue(this.Fault.FaultString);
                    fault.Add(element);

                    element = new XElement("faultactor");
                    element.SetValue(this.Fault.FaultActor);
                    fault.Add(element);

                    element = new XElement("detail");
                    element.SetValue(this.Fault.Detail);
                    fault.Add(element);
                }
            }
            return envelope.ToString();
        }
        #region SoapMessage Members

        public string SoapAction { get; set; }

        public event EventHandler<SoapRequestCompletedEventArgs> RequestCompleted;
        public void BeginRequest(SoapClient client) {
            BeginRequest(client, null);
        }
        public void BeginRequest(SoapClient soapClient, object userState) {
            // This envelope is the message sent, and its own handler receives the reply before
            // subscribers do.
            soapClient.BeginRequest(this, new EventHandler<SoapRequestCompletedEventArgs>(soapClient_RequestCompleted), userState);
        }

        void soapClient_RequestCompleted(object sender, SoapRequestCompletedEventArgs e) {
            SoapRequestCompletedEventArgs args = e;

            // Cancelled or failed requests pass their arguments on unchanged.
            if (!e.Cancelled && e.Error == null) {
                SoapEnvelope soapEnvelope;
                try {
                    soapEnvelope = new SoapEnvelope(e.Result as XElement);
                } catch (Exception ex) {
                    RaiseRequestCompletedEvent(new SoapRequestCompletedEventArgs(ex, false, e.UserState, null));
                    return;
                }
                // The reply envelope carries the request's SOAPAction.
                soapEnvelope.SoapAction = this.SoapAction;

                if (soapEnvelope.Fault != null) {
                    // A fault in the reply becomes an Exception whose message is the FaultString,
                    // with no result.
                    args = new SoapRequestCompletedEventArgs(new Exception(soapEnvelope.Fault.FaultString), false, e.UserState, null);
                } else {
                    args = new SoapRequestCompletedEventArgs(null, false, e.UserState, soapEnvelope);
                }
            }

            RaiseRequestCompletedEvent(args);
        }

        protected void RaiseRequestCompletedEvent(SoapRequestCompletedEventArgs args) {
            if (RequestCompleted != null) {
                RequestCompleted(this, args);
            }
        }
        #endregion
    }
}
