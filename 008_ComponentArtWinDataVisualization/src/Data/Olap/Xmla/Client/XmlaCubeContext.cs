/*
 * Loads the schema of one cube as a chain of asynchronous discover requests. The cube row comes
 * first, then dimensions, measure groups, measures, hierarchies and levels, and each request
 * starts only from the completion handler of the one before. All requests share one XmlaClient
 * built from the constructor's address, and every step restricts by the same catalog and cube
 * names. State and the userState counter together gate each handler, so replies that arrive after
 * a cancel, or that belong to an earlier load, are dropped. The chain ends in OnLoadCompleted,
 * which sets the final State and raises LoadCompleted.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaCubeContext
	{
		#region Fields (1) 

		/// <summary>
		/// Created once in the constructor and reused for every step of every load.
		/// </summary>
		private XmlaClient xmlaClient;
		/// <summary>
		/// Load generation number: LoadAsync increments it and each request carries it as user
		/// state, so a handler can tell whether its reply belongs to the current load. For example,
		/// after a cancel and a second LoadAsync the counter is 2, so a late reply tagged 1 is
		/// ignored.
		/// </summary>
		private int userState = 0;
		/// <summary>
		/// Backing delegate for LoadCompleted; the accessors below update it with compare-exchange,
		/// and OnLoadCompleted reads it once before invoking it.
		/// </summary>
		private AsyncCompletedEventHandler loadCompleted;

		#endregion Fields 

		#region Constructors (1) 

		public XmlaCubeContext(Uri uri, String catalogName, String cubeName)
		{
			Uri = uri;
			CatalogName = catalogName;
			CubeName = cubeName;
			xmlaClient = new XmlaClient(Uri);
		}

		#endregion Constructors 

		#region Properties (8) 

		/// <summary>
		/// Moves to Loading in LoadAsync and to Error, Cancelled or Ready only in OnLoadCompleted.
		/// </summary>
		public CubeContextState State { get; private set; }
		public Uri Uri { get; private set; }
		public String CatalogName { get; private set; }
		public String CubeName { get; private set; }

		/// <summary>
		/// Cube and the collections below stay null until their step of the chain completes, so
		/// during a load the earlier ones can be filled while later ones are still null.
		/// </summary>
		public CubeRowset Cube { get; set; }

		public RowsetCollection Dimensions { get; set; }
		public RowsetCollection MeasureGroups { get; set; }
		public RowsetCollection Measures { get; set; }
		public RowsetCollection Hierarchies { get; set; }
		public RowsetCollection Levels { get; set; }

		#endregion Properties 


		#region Methods (7) 

		// Public Methods (3) 

		public void LoadAsync()
		{
			// A new load starts only from NotLoaded or Cancelled; calls made while Loading, or
			// after Ready or Error, do nothing.
			if (State == CubeContextState.NotLoaded || State == CubeContextState.Cancelled)
			{
				State = CubeContextState.Loading;

				// Results of a previous load are cleared so that its partial data cannot mix with
				// the new load's data.
				Cube = null;
				Dimensions = null;
				MeasureGroups = null;
				Measures = null;
				Hierarchies = null;
				Levels = null;

				// Must come before DiscoverCube so that the first request is tagged with the new
				// generation.
				userState++; 

				DiscoverCube();
			}
		}

		public bool Cancel()
		{
			// Cancelling only marks the context Cancelled and raises LoadCompleted. A request
			// already in flight still completes, but its handler then sees that State is no longer
			// Loading and stops the chain.
			if (State == CubeContextState.Loading)
			{
				OnLoadCompleted(null, true);
			}

			// Returns false when nothing was loading, for example when the load had already
			// finished as Ready.
			return State == CubeContextState.Cancelled;
		}

		public event AsyncCompletedEventHandler LoadCompleted
		{
			add
			{
				// Lock-free update: the new delegate is combined from the one just read and
				// swapped in only if the field still holds that delegate. If another thread
				// changed the field meanwhile, CompareExchange returns the newer value and the
				// loop retries with it.
				AsyncCompletedEventHandler handler = loadCompleted;
				AsyncCompletedEventHandler previous;
				do
				{
					previous = handler;
					AsyncCompletedEventHandler newHandler = (AsyncCompletedEventHandler)Delegate.Combine(previous, value);
					handler = Interlocked.CompareExchange(ref loadCompleted, newHandler, previous);
				} while (handler != previous);
			}

			remove
			{
				// Same retry loop as in add, but using Delegate.Remove.
				AsyncCompletedEventHandler handler = loadCompleted;
				AsyncCompletedEventHandler previous;
				do
				{
					previous = handler;
					AsyncCompletedEventHandler newHandler = (AsyncCompletedEventHandler)Delegate.Remove(previous, value);
					handler = Interlocked.CompareExchange(ref loadCompleted, newHandler, previous);
				} while (handler != previous);
			}
		}

		// Protected Methods (1) 

		protected virtual void OnLoadCompleted(Exception error, Boolean cancelled)
		{
			// An error takes precedence over cancellation, and only a call with neither gives
			// Ready.
			if (error != null)
			{
				State = CubeContextState.Error;
			}
			else if (cancelled)
			{
				State = CubeContextState.Cancelled;
			}
			else
			{
				State = CubeContextState.Ready; 
			}

			// Copied to a local so that a handler removed on another thread between the null check
			// and the call cannot lead to invoking null.
			AsyncCompletedEventHandler handler = loadCompleted;
			if (handler != null)
			{
				handler(this, new AsyncCompletedEventArgs(error, cancelled, null));
			}

		}

		// Private Methods (2) 

		void DiscoverCube()
		{
			XmlaDiscoverMethod discoverDimensionsMethod = new XmlaDiscoverMethod();

			// Restricted by both catalog and cube name, so the reply is expected to hold one row;
			// the handler rejects zero rows or several.
			discoverDimensionsMethod.RequestType = RequestType.MDSCHEMA_CUBES;
			discoverDimensionsMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverDimensionsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverDimensionsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverDimensionsMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverCubesRequestCompleted);
			discoverDimensionsMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverCubesRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			// Every handler repeats this guard: a reply is used only while still Loading and only
			// if it carries the current generation. Otherwise it is dropped without starting the
			// next step.
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				RowsetCollection Collection = Response.ReturnValue as RowsetCollection;

				// Zero matching cubes, or more than one, ends the load with an error and leaves
				// the remaining collections null.
				if (Collection.Count == 0)
				{
					OnLoadCompleted(new Exception(String.Format("Cube '{0}' not found.", CubeName)), false); 
					return; 
				}
				
				if (Collection.Count > 1)
				{
					OnLoadCompleted(new Exception(String.Format("Multiple cubes '{0}' found.", CubeName)), false); 
					return; 
				}
				
				// For MDSCHEMA_CUBES requests the reply rows are built as CubeRowset, which is why
				// the first row is cast to that type.
				Cube = Collection[0] as CubeRowset;
				DiscoverDimensions();
			}
		}

		void DiscoverDimensions()
		{
			XmlaDiscoverMethod discoverDimensionsMethod = new XmlaDiscoverMethod();

			discoverDimensionsMethod.RequestType = RequestType.MDSCHEMA_DIMENSIONS;
			discoverDimensionsMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverDimensionsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverDimensionsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverDimensionsMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverDimensionsRequestCompleted);
			discoverDimensionsMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverDimensionsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				Dimensions = Response.ReturnValue as RowsetCollection;
				// Each handler stores its collection and then starts the next discover, which
				// fixes the order as dimensions, measure groups, measures, hierarchies, levels.
				DiscoverMeasureGroups();
			}
		}

		void DiscoverMeasureGroups()
		{
			XmlaDiscoverMethod discoverMeasuresMethod = new XmlaDiscoverMethod();

			discoverMeasuresMethod.RequestType = RequestType.MDSCHEMA_MEASUREGROUPS;
			discoverMeasuresMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverMeasuresMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverMeasuresMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverMeasuresMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMeasureGroupsRequestCompleted);
			discoverMeasuresMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverMeasureGroupsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				MeasureGroups = Response.ReturnValue as RowsetCollection;
				DiscoverMeasures();
			}
		}

		void DiscoverMeasures()
		{
			XmlaDiscoverMethod discoverMeasuresMethod = new XmlaDiscoverMethod();

			discoverMeasuresMethod.RequestType = RequestType.MDSCHEMA_MEASURES;
			discoverMeasuresMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverMeasuresMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverMeasuresMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverMeasuresMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverMeasuresRequestCompleted);
			discoverMeasuresMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverMeasuresRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				Measures = Response.ReturnValue as RowsetCollection;
				DiscoverHierarchies();
			}
		}

		void DiscoverHierarchies()
		{
			XmlaDiscoverMethod discoverHierarchiesMethod = new XmlaDiscoverMethod();

			discoverHierarchiesMethod.RequestType = RequestType.MDSCHEMA_HIERARCHIES;
			discoverHierarchiesMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverHierarchiesMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverHierarchiesMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverHierarchiesMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverHierarchiesRequestCompleted);
			discoverHierarchiesMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverHierarchiesRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				Hierarchies = Response.ReturnValue as RowsetCollection;
				DiscoverLevels();
			}
		}

		void DiscoverLevels()
		{
			XmlaDiscoverMethod discoverLevelsMethod = new XmlaDiscoverMethod();

			discoverLevelsMethod.RequestType = RequestType.MDSCHEMA_LEVELS;
			discoverLevelsMethod.Properties.Add(new XmlaMethodParameter() { Name = "Catalog", Value = CatalogName });
			discoverLevelsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CATALOG_NAME", Value = CatalogName });
			discoverLevelsMethod.Restrictions.Add(new XmlaMethodParameter() { Name = "CUBE_NAME", Value = CubeName });
			discoverLevelsMethod.RequestCompleted += new EventHandler<XmlaRequestCompletedEventArgs>(m_DiscoverLevelsRequestCompleted);
			discoverLevelsMethod.BeginRequest(xmlaClient, userState);
		}

		void m_DiscoverLevelsRequestCompleted(object sender, XmlaRequestCompletedEventArgs e)
		{
			if (State == CubeContextState.Loading && (int)e.UserState == userState)
			{
				if (e.Error != null)
				{
					OnLoadCompleted(e.Error, false);
					return;
				}

				XmlaDiscoverResponse Response = e.Result as XmlaDiscoverResponse;
				Levels = Response.ReturnValue as RowsetCollection;
				// Levels is the last step, so only here does a load finish as Ready with every
				// collection assigned.
				OnLoadCompleted(null, false);
			}
		}

		#endregion Methods 
	}
}
