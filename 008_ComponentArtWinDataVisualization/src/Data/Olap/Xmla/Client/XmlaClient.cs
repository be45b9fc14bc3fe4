/*
 * Sends XML for Analysis methods over SOAP. It is a SoapClient for the server's address: each
 * request puts the method's XML (its ToString) as the body of a SoapEnvelope, which SoapClient posts
 * with the method's SOAPAction. The envelope turns a SOAP fault in the reply into an error; otherwise
 * the callback receives the first element of the reply's body, such as DiscoverResponse or
 * ExecuteResponse, as the result. The callback and the caller's state are kept per request.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Data.Soap;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaClient : SoapClient
	{
		#region Constructors (1) 

		public XmlaClient(Uri serviceUri) : base(serviceUri)
		{
		}

		#endregion Constructors 

		#region Methods (1) 

		public void BeginRequest(XmlaMethod method, EventHandler<XmlaRequestCompletedEventArgs> callback, object userState)
		{
			SoapEnvelope envelope = new SoapEnvelope();
			envelope.Body.Add(XElement.Parse(method.ToString()));
			envelope.SoapAction = method.SoapAction;
			envelope.RequestCompleted += delegate(object sender, SoapRequestCompletedEventArgs e)
			{
				XmlaRequestCompletedEventArgs args;
				if (e.Cancelled || e.Error != null)
				{
					args = new XmlaRequestCompletedEventArgs(e.Error, e.Cancelled, e.UserState, null);
				}
				else
				{
					SoapEnvelope reply = e.Result as SoapEnvelope;
					args = new XmlaRequestCompletedEventArgs(null, false, e.UserState, reply.Body.FirstOrDefault());
				}
				callback(this, args);
			};
			envelope.BeginRequest(this, userState);
		}

		#endregion Methods 
	}
}
