/*
 * Builds an XML for Analysis Discover request and parses its reply into rowsets. The request type,
 * restrictions and properties set by the caller become the XML body produced by ToString.
 * BeginRequest wraps the request type together with the caller's user state. The completion
 * override uses that request type to choose the rowset class, parses the reply through
 * XmlaDiscoverResponse and hands the caller back its own user state.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaDiscoverMethod : XmlaMethod
	{
		#region Constants (1) 

		public const String ElementName = "Discover"; 
		
		#endregion Constants 

		#region Constructors (1) 

		public XmlaDiscoverMethod()
		{
			Properties = new XmlaMethodParameterCollection();
			Restrictions = new XmlaMethodParameterCollection();
		}

		#endregion Constructors 

		#region Properties (3) 

		public override String SoapAction
		{
			get { return String.Format("{0}:{1}", Namespace, ElementName); }
		}

		public RequestType RequestType
		{
			get;
			set;
		}

		public XmlaMethodParameterCollection Properties
		{
			get;
			set;
		}

		public XmlaMethodParameterCollection Restrictions
		{
			get;
			set;
		}

		#endregion Properties 


		#region Methods (3) 

		// Public Methods (2) 

		public override void BeginRequest(XmlaClient xmlaClient, object userState)
		{
			// Stored as a two-element array with the request type first, which the
			// OnRequestCompleted override unpacks. Because the request type is captured at send
			// time, changing RequestType afterwards does not affect how this reply is parsed.
			base.BeginRequest(xmlaClient, new object[] { RequestType, userState });
		}

		public override String ToString()
		{
			XNamespace XmlaNamespace = Namespace;

			// Produces a Discover element with children RequestType, Restrictions/RestrictionList
			// and Properties/PropertyList, all in the XML for Analysis namespace. Each parameter
			// becomes an element named after its Name and holding its value's text, so a
			// restriction CUBE_NAME with value Sales gives a CUBE_NAME element containing Sales. A
			// Name that is not a valid XML name makes the XElement constructor throw.
			XElement root = new XElement(XmlaNamespace + ElementName);

			// Request Type 
			XElement requestType = new XElement(XmlaNamespace + "RequestType");
			requestType.SetValue(RequestType.ToString());
			root.Add(requestType);

			XElement restrictionList = new XElement(XmlaNamespace + "RestrictionList");
			foreach (XmlaMethodParameter parameter in Restrictions)
			{
				XElement element = new XElement(XmlaNamespace + parameter.Name);
				element.SetValue(parameter.Value.ToString());
				restrictionList.Add(element);
			}

			XElement restrictions = new XElement(XmlaNamespace + "Restrictions");
			restrictions.Add(restrictionList);
			root.Add(restrictions);

			XElement propertyList = new XElement(XmlaNamespace + "PropertyList");
			foreach (XmlaMethodParameter parameter in Properties)
			{
				XElement element = new XElement(XmlaNamespace + parameter.Name);
				element.SetValue(parameter.Value.ToString());
				propertyList.Add(element);
			}

			XElement properties = new XElement(XmlaNamespace + "Properties");
			properties.Add(propertyList);
			root.Add(properties);

			return root.ToString();
		}

		// Protected Methods (1) 

		protected override void OnRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			object[] userState = e.UserState as object[];

			// Index 1 is the caller's own state, restored so that subscribers see what they passed
			// in.
			object innerUserState = userState[1];
			RequestType requestType = (RequestType)userState[0];

			XmlaRequestCompletedEventArgs args;
			// Errors and cancellation are passed through with no result.
			if (e.Cancelled || e.Error != null)
			{
				args = new XmlaRequestCompletedEventArgs(e.Error, e.Cancelled, innerUserState, null);
			}
			else
			{
				// A reply that fails to parse is reported as the event's error rather than thrown
				// on the callback.
				try
				{
					args = new XmlaRequestCompletedEventArgs(null, false, innerUserState, new XmlaDiscoverResponse(e.Result as XElement, requestType));
				}
				catch (Exception ex)
				{
					args = new XmlaRequestCompletedEventArgs(ex, false, innerUserState, null);
				}
			}
			OnRequestCompleted(args);
		}

		#endregion Methods 
	}
}
