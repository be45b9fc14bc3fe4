/*
 * Base class for XML for Analysis requests. A subclass supplies the SOAP action and the request
 * body, XmlaClient sends the request and calls back the protected two-argument OnRequestCompleted,
 * and the subclass turns the raw reply into a typed response before raising RequestCompleted.
 * PropertyChanged lets subclasses report edits to the request.
 */
using System;
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public abstract class XmlaMethod : INotifyPropertyChanged
	{
		#region Constants (1) 

        public const String Namespace = "urn:schemas-microsoft-com:xml-analysis"; 
		
		#endregion Constants 


		#region Events and Delegates (2) 

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<XmlaRequestCompletedEventArgs> RequestCompleted;

		#endregion Events and Delegates 


		#region Constructors (1) 

		public XmlaMethod()
		{
		}

		#endregion Constructors 

		#region Properties (1) 

		public abstract String SoapAction { get; }

		#endregion Properties 


		#region Methods (4) 

		// Public Methods (2) 

		public void BeginRequest(XmlaClient xmlaClient)
		{
			BeginRequest(xmlaClient, null); 
		}

		public virtual void BeginRequest(XmlaClient xmlaClient, object userState)
		{
			// The client receives this method object itself together with the subclass's
			// completion callback; the user state is passed on as given.
			xmlaClient.BeginRequest(this, OnRequestCompleted, userState);
		}

		// Protected Methods (3) 

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected abstract void OnRequestCompleted(object sender, XmlaRequestCompletedEventArgs e);

		/// <summary>
		/// Subclasses call this after building their typed arguments, and subscribers see this
		/// method as the sender.
		/// </summary>
		protected virtual void OnRequestCompleted(XmlaRequestCompletedEventArgs args)
		{
			if (RequestCompleted != null)
				RequestCompleted(this, args);
		}

		#endregion Methods 
	}
}
