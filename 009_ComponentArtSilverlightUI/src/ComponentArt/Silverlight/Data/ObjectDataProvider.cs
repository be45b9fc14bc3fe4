using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ComponentArt.Silverlight.Data
{
	/// <summary>
	/// Fetches data from specified source object, 
	/// can also be used to create and manage the lifetime and activation of an object. 
	/// This class exposes the resulting object as its Data property, for data binding.
	/// </summary>
	public class ObjectDataProvider : DataSourceProvider
	{
		protected const string ErrorMessageObjectAlreadySet = "ObjectType or ObjectInstance has already been set.";
		protected const string ErrorMessageObjectNotSet = "ObjectType or ObjectInstance has not been been set yet.";

		/// <summary>
		/// Records which of ObjectType, ObjectTypeRef or ObjectInstance was set. Only one of them
		/// may be set, and only once.
		/// </summary>
		protected enum ObjectSource
		{
			Unset = 0,
			Type = 1,
			Instance = 2
		}

		protected ObjectSource objectSource;
		private Type objectType;
		private object objectInstance;
		private object objectTypeRef;

		/// <summary>
		/// The paramaters that have been set to use when the underlying object is created.
		/// </summary>
		private ObservableCollection<object> constructorParams;

		/// <summary>
		/// The paramaters that have been set to use when the underlying method is called.
		/// </summary>
		private ObservableCollection<object> methodParams;

		private bool ignoreInitialQuery;

		private readonly object instanceLock = new object();

		public ObjectDataProvider()
		{
			// Property Bags must not be null, so instantiate it now
			this.constructorParams = new ObservableCollection<object>();
			this.constructorParams.CollectionChanged += new NotifyCollectionChangedEventHandler(constructorParams_CollectionChanged);
			this.methodParams = new ObservableCollection<object>();
			this.methodParams.CollectionChanged += new NotifyCollectionChangedEventHandler(methodParams_CollectionChanged);
		}

		/// <summary>
		/// Setting this to true will effectively process the query on a background thread,
		/// rather than on the UI thread. Use it to support obtaining the data asynchronously.
		/// </summary>
		public bool IsAsynchronous { get; set; }

		/// <summary>
		/// Gets or sets the name of the method to process.
		/// </summary>
		public string MethodName { get; set; }

		/// <summary>
		/// Gets a collection with the parameters that will be passed to the method being
		/// requested. Use this to support filtering and other query operations on the
		/// underlying collection.
		/// </summary>
		public IList MethodParameters
		{
			get { return this.methodParams; }
		}

		/// <summary>
		/// The collection comprised of the constructor parameters that will be used
		/// when the underlying object is created. Use this to support filtering and
		/// other query operations on the underlying collection.
		/// </summary>
		public IList ConstructorParameters
		{
			get { return this.constructorParams; }
		}

		protected bool IgnoreInitialQuery
		{
			get { return this.ignoreInitialQuery; }
		}

		protected bool CreateNewInstance { get; set; }

		/// <summary>
		/// Gets or sets the object instance.
		/// </summary>
		public object ObjectInstance
		{
			get
			{
				// The instance is created lazily on read when the source is a type and it is
				// marked stale. The previous instance is disposed first.
				lock (this.instanceLock)
				{
					if (this.CreateNewInstance && this.objectSource == ObjectSource.Type)
					{
						if (this.objectInstance != null)
							DisposeOfInstance(this.objectInstance);

						this.objectInstance = CreateObjectInstance();
						this.CreateNewInstance = false;
					}

					return this.objectInstance;
				}
			}
			set
			{
				if(this.objectSource != ObjectSource.Unset)
					throw new Exception(ObjectDataProvider.ErrorMessageObjectAlreadySet);

				objectSource = ObjectSource.Instance;
				this.objectInstance = value;
				this.objectType = value.GetType();
				this.CreateNewInstance = false;
			}
		}

		public object ObjectTypeRef
		{
			get { return objectTypeRef; }
			set
			{
				if (this.objectSource != ObjectSource.Unset)
					throw new Exception(ObjectDataProvider.ErrorMessageObjectAlreadySet);

				objectSource = ObjectSource.Type;
				this.objectTypeRef = value;
				// Instances are created from the runtime type of value. The value itself is only
				// kept for the getter.
				this.objectType = value.GetType();
				this.CreateNewInstance = true;
			}
		}

		public Type ObjectType
		{
			get { return objectType; }
			set
			{
				if (this.objectSource != ObjectSource.Unset)
					throw new Exception(ObjectDataProvider.ErrorMessageObjectAlreadySet);

				objectSource = ObjectSource.Type;
				this.objectType = value;
				this.CreateNewInstance = true;
			}
		}

		protected virtual object CreateObjectInstance()
		{
			// Activator picks the constructor that matches these arguments. An empty list selects
			// the parameterless constructor.
			object[] parameters = new object[this.ConstructorParameters.Count];
			this.ConstructorParameters.CopyTo(parameters, 0);
			return Activator.CreateInstance(this.objectType, parameters);
		}

		protected override void EndInit()
		{
			// This prevents the base.EndInit() method from processing the
			// initial query if IsInitialLoadEnabled is false. This must be done
			// because we don't know whether we should process the query or not
			// until we've finished coalescing the properties and this method
			// is the perfect place to do it. If we set IsInitialLoadEnabled here
			// and it was originally false, the property's callback method calls
			// DataSourceProvider.Refresh() and we don't want to do that.
			if (!this.IsInitialLoadEnabled)
			{
				// BeginQuery reads this flag and skips the query that base.EndInit would start.
				this.ignoreInitialQuery = true;
			}

			// do the work
			base.EndInit();

			// Reset the flag so that the Data property value can be set after
			// the initial query, e.g. by a DataBoundControl.
			this.ignoreInitialQuery = false;
		}

		protected override void BeginQuery()
		{
			// If the provider should ignore the QueryInitial
			if (this.IgnoreInitialQuery) return;

			try
			{
				// This error is not thrown to the caller. It is reported through OnQueryFinished
				// like a query failure.
				if (objectSource == ObjectSource.Unset)
					throw new Exception(ObjectDataProvider.ErrorMessageObjectNotSet);

				// Create literal copies of the parameters. This must
				// be done so that the values can be used on the worker thread
				object[] parameters = new object[this.MethodParameters.Count];
				this.MethodParameters.CopyTo(parameters, 0);

				// When asynchronous, DoQuery runs on a pool thread, and so does the ObjectInstance
				// getter, which may create the instance there.
				if (this.IsAsynchronous)
				{
					// Run the query on a thread pool thread.
					ThreadPool.QueueUserWorkItem(DoQuery, parameters);
				}
				else
				{
					this.DoQuery(parameters);
				}
			}

				// We've caught an exception so we can notify the Data Binding Framework
			catch (Exception ex)
			{
				// Notify the Data Binding Framework that a new value is available
				this.OnQueryFinished(null, ex, null, null);
			}
		}

		private void DoQuery(object state)
		{
			try
			{
				object[] parameters = state as object[];
				// Only methods are invoked, on the runtime type. A null or unknown MethodName ends
				// up in the catch below and is reported as a query error.
				object result = ObjectType.InvokeMember(MethodName, BindingFlags.InvokeMethod, null, ObjectInstance, parameters);
				this.OnQueryFinished(result);
			}

				// We've caught an exception so we can notify the Data Binding Framework
			catch (Exception ex)
			{
				// Notify the Data Binding Framework that a new value is available
				this.OnQueryFinished(null, ex, null, null);
			}
		}

		/// <summary>
		/// While refresh is not deferred, each change re-runs the query, so adding three parameters
		/// runs it three times.
		/// </summary>
		private void methodParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Auto-refresh by default
			if (!this.IsRefreshDeferred)
				this.Refresh();
		}

		/// <summary>
		/// Changes here make the next ObjectInstance read dispose the old object and build a new
		/// one.
		/// </summary>
		private void constructorParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Will require a new instance of the object to reflect the new constructor parameters used
			// the next time the underlying method is invoked.
			this.CreateNewInstance = true;

			// Auto-refresh by default
			if (!this.IsRefreshDeferred)
				this.Refresh();
		}

		/// <summary>
		/// Instances that do not implement IDisposable are simply dropped.
		/// </summary>
		protected virtual void DisposeOfInstance(object instance)
		{
			if (instance is IDisposable)
				(instance as IDisposable).Dispose();
		}
	}
}
