/*
 * Builds an XML for Analysis Execute request from a command text and a property list, and wraps a
 * successful reply in an XmlaExecuteResponse. Setting Command to a new value, or adding, removing
 * or replacing entries in Properties, raises PropertyChanged. XmlaDataProvider answers that with
 * Refresh, so an edited request is sent again. The user state is not wrapped, so it reaches
 * subscribers unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaExecuteMethod : XmlaMethod
	{
		#region Constants (1) 

		public const String ElementName = "Execute"; 
		
		#endregion Constants 

		#region Fields (1) 

		String command;

		#endregion Fields 

		#region Constructors (1) 

		public XmlaExecuteMethod()
		{
			Properties = new XmlaMethodParameterCollection();
			// Only changes to the collection itself are reported; editing a parameter that is
			// already in the collection raises nothing here.
			Properties.CollectionChanged += new NotifyCollectionChangedEventHandler(Properties_CollectionChanged);
		}

		#endregion Constructors 

		#region Properties (3) 

		public String Command
		{
			get{ return command; }
			set
			{
				// Assigning the same text again raises no notification and therefore no refresh.
				if (!object.Equals(command, value))
				{
					command = value;
					OnPropertyChanged("Command");
				}
			}
		}

		public override String SoapAction
		{
			get { return String.Format("{0}:{1}", Namespace, ElementName); }
		}

		public XmlaMethodParameterCollection Properties
		{
			get;
			// The private setter keeps in place the collection that the constructor subscribed to.
			private set;
		}

		#endregion Properties 


		#region Methods (3) 

		// Public Methods (1) 

		public override String ToString()
		{
			XNamespace XmlaNamespace = Namespace;

			// Produces an Execute element with children Command/Statement, holding the command
			// text, and Properties/PropertyList, with one element per parameter named by its Name.
			XElement root = new XElement(XmlaNamespace + ElementName);

			XElement statement = new XElement(XmlaNamespace + "Statement");
			statement.SetValue(Command);

			XElement command = new XElement(XmlaNamespace + "Command");
			command.Add(statement);
			root.Add(command);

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
			XmlaRequestCompletedEventArgs args = e;
			// Cancelled or failed replies are forwarded as they arrived; only a success has its
			// result replaced by the parsed response.
			if (!e.Cancelled && e.Error == null)
			{
				args = new XmlaRequestCompletedEventArgs(null, false, e.UserState, new XmlaExecuteResponse(e.Result as XElement));
			}
			OnRequestCompleted(args);
		}

		// Private Methods (1) 

		void Properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("Properties");
		}

		#endregion Methods 
	}
}
