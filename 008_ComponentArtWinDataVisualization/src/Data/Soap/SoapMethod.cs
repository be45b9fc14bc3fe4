/*
 * Builds SOAP request messages from a namespace, a method name and named parameters, and reads
 * SOAP responses back into that same shape. A SoapMethod writes itself out through ToString as a
 * SoapEnvelope, and it derives its SoapAction from the namespace and the method name. BeginRequest
 * passes the method to a SoapClient together with a private completion handler. That handler
 * unwraps the returned envelope, turns a SOAP fault into an error, and otherwise delivers the
 * first body element as a SoapMethodResponse through RequestCompleted. SoapMethodResponse reuses
 * the parsing constructor and treats its first parameter as the return value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Soap
{
	public class SoapMethod : ISoapMessage
	{
		/// <summary>
		/// Starts with an empty namespace and an empty parameter collection, so parameters can be
		/// added straight away.
		/// </summary>
		public SoapMethod()
		{
			ServiceNamespace = "";
			MethodParameters = new SoapMethodParameterCollection();
		}
		
		public SoapMethod(System.Xml.Linq.XElement xmlElement)
			: this()
		{
			if (xmlElement == null)
			{
				throw new System.ArgumentNullException("xmlElement");
			}

            // The element's XML namespace becomes the service namespace, so a response carries the
            // namespace it was sent in.
            this.ServiceNamespace = xmlElement.Name.NamespaceName;
            string soapMethod = xmlElement.Name.LocalName;
            // A trailing "Response" is cut from the local name, so a GetDataResponse element
            // yields MethodName GetData and the same SoapAction as the request.
            this.MethodName = soapMethod.EndsWith("Response") ? soapMethod.Substring(0, soapMethod.Length - "Response".Length) : soapMethod; 

			foreach (XElement element in xmlElement.Elements())
			{
				object parameterValue;
				// An element with no child elements counts as a simple value and is stored as its
				// unescaped text. An element with children is kept whole as an XElement
				// for the caller to read.
				if (!element.HasElements) // means that is simple type
				{
					parameterValue = element.Value;
				}
				else
				{
					parameterValue = element;
				}
				// Parameters keep document order, and ReturnValue in SoapMethodResponse depends on
				// that order because it reads the first one.
				this.MethodParameters.Add(new SoapMethodParameter { Name = element.Name.LocalName, Value = parameterValue });
			}
		}
		
		public string ServiceNamespace { get; set; }
		public string MethodName { get; set; }
		public SoapMethodParameterCollection MethodParameters { get; set; }
		
		/// <summary>
		/// Built by URI resolution against the namespace. A namespace ending in a slash gets the
		/// method name appended, while one without a trailing slash has its last path segment
		/// replaced by the method name.
		/// </summary>
		public string SoapAction
		{
			get
			{
				Uri namespaceUri = new Uri(ServiceNamespace, UriKind.RelativeOrAbsolute);
				Uri soapActionUri = new Uri(namespaceUri, MethodName);
				return soapActionUri.AbsoluteUri;
			}
		}

		public override string ToString()
		{
			XNamespace ns = ServiceNamespace;
			XElement soapMethodElement = new XElement(ns + MethodName);

            if (MethodParameters != null)
            {
                foreach (SoapMethodParameter parameter in MethodParameters)
                {
                    // Each value is converted with ToString and assigned to Value, so it is
                    // written as escaped text even when it is itself an XElement.
                    soapMethodElement.Add(new XElement(ns + parameter.Name) { Value = parameter.Value.ToString() });
                }
            }
			
			// The body holds the single method element, and any Fault set on this method is
			// written into the same envelope.
			SoapEnvelope envelope = new SoapEnvelope
			{
				Body = { soapMethodElement },
				Fault = this.Fault
			};
			
			return envelope.ToString();
		}

        /// <summary>
        /// Only the first body element is read and its first parameter is returned. The result is
        /// null when the body is empty or that element has no children.
        /// </summary>
        public virtual object ParseResponse(XElement xmlResponse)
        {
            SoapEnvelope envelope = new SoapEnvelope(xmlResponse);
            foreach (XElement bodyElement in envelope.Body)
            {
                SoapMethodResponse response = new SoapMethodResponse(bodyElement);
                return response.ReturnValue;
            }
            return null;
        }

        public SoapFault Fault { get; set; }

        public event EventHandler<SoapRequestCompletedEventArgs> RequestCompleted;

        public void BeginRequest(SoapClient client)
        {
            this.BeginRequest(client, null);
        }

        public void BeginRequest(SoapClient soapClient, object userState)
        {
            // Completion goes to this instance's own handler, which converts the raw envelope
            // before RequestCompleted is raised.
            soapClient.BeginRequest(this, soapClient_RequestCompleted, userState);
        }

        void soapClient_RequestCompleted(object sender, SoapRequestCompletedEventArgs e)
        {
            SoapRequestCompletedEventArgs notifyingResult = e;
            // Cancelled or failed requests are passed on unchanged. Only a successful reply is
            // unpacked.
            if (!e.Cancelled && e.Error == null)
            {
                SoapEnvelope returnedEnvelope;
                try
                {
                    returnedEnvelope = new SoapEnvelope(e.Result as XElement);
                }
                catch (Exception ex)
                {
                    this.RaiseRequestCompletedEvent(new SoapRequestCompletedEventArgs(ex, false, e.UserState, null));
                    return;
                }
                returnedEnvelope.SoapAction = this.SoapAction;
                if (returnedEnvelope.Fault != null)
                {
                    // A SOAP fault becomes the Error of the new arguments, so reading Result on
                    // them throws.
                    notifyingResult = new SoapRequestCompletedEventArgs(new Exception(returnedEnvelope.Fault.FaultString), false, e.UserState, null);
                }
                else
                {
                    SoapMethodResponse response = null;
                    // Only the first body element is used. If the body is empty, Result stays
                    // null.
                    foreach (XElement bodyElement in returnedEnvelope.Body)
                    {
                        response = new SoapMethodResponse(bodyElement);
                        break;
                    }
                    notifyingResult = new SoapRequestCompletedEventArgs(null, false, e.UserState, response);
                }
            }
            this.RaiseRequestCompletedEvent(notifyingResult);
        }
        protected void RaiseRequestCompletedEvent(SoapRequestCompletedEventArgs args)
        {
            // Copying is not needed for a single check here. With no subscribers the result is
            // dropped.
            if (RequestCompleted != null)
            {
                RequestCompleted(this, args);
            }
        }      
	}

    /// <summary>
    /// Observable, so bound views see parameters being added or inserted. The copy constructor is
    /// used by SoapMethodResponse.ToString for a snapshot.
    /// </summary>
    public class SoapMethodParameterCollection : System.Collections.ObjectModel.ObservableCollection<SoapMethodParameter>
    {
        public SoapMethodParameterCollection()
        {
        }

        public SoapMethodParameterCollection(IEnumerable<SoapMethodParameter> collection)
            : base(collection)
        {
        }
    }

    public class SoapMethodResponse : SoapMethod
    {
        public SoapMethodResponse()
            : base()
        {
        }
        
        public SoapMethodResponse(System.Xml.Linq.XElement xmlElement)
            :base(xmlElement)
        {
        }

        /// <summary>
        /// The first parameter is taken as the return value. With no parameters this returns null.
        /// </summary>
        public object ReturnValue
        {
            get
            {
                SoapMethodParameterCollection parameters = this.MethodParameters;
                return (parameters.Count > 0 ? parameters[0].Value : null);
            }
        }        
        
        public override string ToString()
        {
            string result = string.Empty;
           
            // Replace the first parameter with the result if ReturnValue is not null
            SoapMethodParameterCollection backupParameters = this.MethodParameters;
            // Snapshot taken before the change. It is assigned back after serialising, so
            // MethodParameters holds the original first element afterwards.
            SoapMethodParameterCollection parameters = new SoapMethodParameterCollection(backupParameters);
            
            if (this.ReturnValue != null)
            {
                // When there is a return value, an element named after the method plus "Result"
                // takes the place of the first parameter it was read from in the live collection,
                // so base.ToString writes it once, ahead of the other parameters.
                backupParameters[0] = new SoapMethodParameter { Name = string.Format("{0}Result", this.MethodName), Value = this.ReturnValue };
            }

            result = base.ToString();

            // Restore backup parameters
            this.MethodParameters = parameters;
                        
            return result;
        }

        /// <summary>
        /// Unlike the base version, this returns the whole response wrapper rather than only its
        /// first value.
        /// </summary>
        public override object ParseResponse(XElement xmlResponse)
        {
            return new SoapMethodResponse(xmlResponse);
        }
       
    }
}
