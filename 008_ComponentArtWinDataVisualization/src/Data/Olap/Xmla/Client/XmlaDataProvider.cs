/*
 * Exposes the result of one XML for Analysis method as WPF data source data. Changing the service
 * address, replacing the method, or any property change the method reports calls Refresh, which
 * leads to BeginQuery sending the method through a new XmlaClient. The completion handler passes
 * the parsed response or the error to OnQueryFinished, and can ignore replies from requests that
 * are no longer the latest.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaDataProvider : DataSourceProvider
	{
		#region Fields (2) 

		/// <summary>
		/// Incremented before each request and sent as that request's user state, so the latest
		/// request is the one whose id equals this field.
		/// </summary>
		private int requestId = 0;

		private Uri serviceUri;
		private XmlaMethod method;

		#endregion Fields 

		#region Constructors (1) 

		public XmlaDataProvider()
		{
		}

		#endregion Constructors 

		#region Properties (3) 

		public Uri ServiceUri
		{
			get { return serviceUri; }
			set
			{
				if (!object.Equals(serviceUri, value))
				{
					serviceUri = value; 
					Refresh();
				}
			}
		}

		public XmlaMethod Method
		{
			get { return method; }
			set
			{
				if (object.Equals(method, value)) return; 

				// Handlers are moved from the old method to the new one, so that only the current
				// method can trigger a refresh or deliver results.
				if (method != null)
				{
					method.PropertyChanged -= new PropertyChangedEventHandler(method_PropertyChanged);
					method.RequestCompleted -= new EventHandler<XmlaRequestCompletedEventArgs>(method_RequestCompleted);
				}

				method = value;

				if (method != null)
				{
					method.PropertyChanged += new PropertyChangedEventHandler(method_PropertyChanged);
					method.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(method_RequestCompleted);
				}

				Refresh();
			}
		}
		
		/// <summary>
		/// When true, replies carrying an id older than requestId are ignored. When false, every
		/// reply reaches OnQueryFinished in arrival order, so a slow earlier request can overwrite
		/// a newer result.
		/// </summary>
		public Boolean DiscardUnfinishedRequests
		{
			get;
			set; 
		}

		#endregion Properties 


		#region Methods (5) 

		// Protected Methods (1) 

		protected override void BeginQuery()
		{
			// No request is sent while a DeferRefresh block is open.
			if (IsRefreshDeferred) return; 

			try
			{
				XmlaClient xmlaClient = new XmlaClient(ResolveRemoteAddress(ServiceUri));
				method.BeginRequest(xmlaClient, ++requestId);
			}
			catch (Exception ex)
			{
				// A failure while starting the request is reported as the query error instead of
				// being thrown.
				OnQueryFinished(null, ex, null, null);
			}
		}

		// Private Methods (4) 

		void method_RequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			// Cancelled replies are dropped without calling OnQueryFinished.
			if (e.Cancelled) return;

			if (DiscardUnfinishedRequests && (int)e.UserState != requestId) return; 

			if (e.Error != null)
			{
				OnQueryFinished(null, e.Error, null, null);
				return; 
			}

			OnQueryFinished(e.Result);
		}

		public void method_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Refresh();
		}

		private Uri ResolveRemoteAddress(Uri remoteAddress)
		{
			return remoteAddress;
		}

		#endregion Methods 
	}
}
