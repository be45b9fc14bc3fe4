/*
 * Produces data by reflection. The target is set exactly once, either as a ready instance or as a
 * type that is created lazily with Activator and ConstructorParameters, and each query then
 * invokes MethodName on it with MethodParameters, on a thread-pool thread when IsAsynchronous is
 * set. Results and exceptions are both reported through OnQueryFinished rather than thrown. Edits
 * to either parameter collection trigger Refresh unless refresh is deferred. Editing the
 * constructor parameters also marks the instance for re-creation, and the old instance is disposed
 * when it implements IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class ObjectDataProvider : DataSourceProvider
    {
        protected const string ErrorMessageObjectAlreadySet = 
            "ObjectType or ObjectInstance has already been set.";
        protected const string ErrorMessageObjectNotSet = 
            "ObjectType or ObjectInstance has not been been set yet.";

        public ObjectDataProvider()
        {
            // The collections are created once and never replaced, so the handlers attached here
            // see every edit made through the parameter lists.
            constructorParams = new ObservableCollection<object>();
            constructorParams.CollectionChanged += 
                new NotifyCollectionChangedEventHandler(
                    constructorParams_CollectionChanged);

            methodParams = new ObservableCollection<object>();
            methodParams.CollectionChanged += 
                new NotifyCollectionChangedEventHandler(
                    methodParams_CollectionChanged);
        }

        public bool IsAsynchronous { get; set; }

        public string MethodName { get; set; }

        public IList MethodParameters
        {
            get
            {
                return methodParams;
            }
        }

        public IList ConstructorParameters
        {
            get
            {
                return constructorParams;
            }
        }

        protected bool IgnoreInitialQuery
        {
            get
            {
                return ignoreInitialQuery;
            }
        }

        /// <summary>
        /// Set when the target was given as a type or when the constructor parameters change; the
        /// ObjectInstance getter consumes it.
        /// </summary>
        protected bool CreateNewInstance { get; set; }

        public object ObjectInstance
        {
            get
            {
                // The instance is created on first read, not when the type is set. When
                // ConstructorParameters change, the previous instance is disposed and a new one is
                // built with the current parameters.
                lock (instanceLock)
                {
                    if (CreateNewInstance && objectSource == ObjectSource.Type)
                    {
                        if (objectInstance != null)
                        {
                            DisposeOfInstance(objectInstance);
                        }

                        objectInstance = CreateObjectInstance();
                        CreateNewInstance = false;
                    }
                    return objectInstance;
                }
            }
            set
            {
                // ObjectInstance, ObjectTypeRef and ObjectType share one source slot, so after any
                // one of them is assigned, every further assignment throws.
                if (objectSource != ObjectSource.Unset)
                {
                    throw new Exception(ErrorMessageObjectAlreadySet);
                }

                objectSource = ObjectSource.Instance;
                objectInstance = value;
                objectType = value.GetType();
                CreateNewInstance = false;
            }
        }

        public object ObjectTypeRef
        {
            get
            {
                return objectTypeRef;
            }
            set
            {
                if (objectSource != ObjectSource.Unset)
                {
                    throw new Exception(ErrorMessageObjectAlreadySet);
                }

                objectSource = ObjectSource.Type;
                objectTypeRef = value;
                // Only the runtime type of the given object is used for creation. Passing an
                // existing object of some class therefore yields a new object of that class, built
                // from ConstructorParameters.
                objectType = value.GetType();
                CreateNewInstance = true;
            }
        }

        public Type ObjectType
        {
            get
            {
                return objectType;
            }
            set
            {
                if (objectSource != ObjectSource.Unset)
                {
                    throw new Exception(ErrorMessageObjectAlreadySet);
                }

                objectSource = ObjectSource.Type;
                objectType = value;
                CreateNewInstance = true;
            }
        }

        protected virtual object CreateObjectInstance()
        {
            object[] parameters = GetConstructorParameters();
            // Activator picks the constructor that matches the count and types of the resolved
            // parameters; an empty list selects the parameterless one.
            return Activator.CreateInstance(objectType, parameters);
        }

        protected override void EndInit()
        {
            // When the initial load is disabled, any BeginQuery reached during base.EndInit
            // returns immediately; later refreshes run normally.
            if (!IsInitialLoadEnabled)
            {
                ignoreInitialQuery = true;
            }

            base.EndInit();
            ignoreInitialQuery = false;
        }

        protected object[] GetConstructorParameters()
        {
            object[] values = new object[ConstructorParameters.Count];
            ConstructorParameters.CopyTo(values, 0);

            for (int i = 0; i < values.Length; i++)
            {
                // MethodParameter entries are replaced by their GetTypedValue result, and all
                // other entries are passed through unchanged.
                if (values[i] is Data.MethodParameter)
                {
                    values[i] = (values[i] as MethodParameter).GetTypedValue();
                }
            }

            return values;
        }

        protected object[] GetMethodParameters()
        {
            object[] values = new object[MethodParameters.Count];
            MethodParameters.CopyTo(values, 0);

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is Data.MethodParameter)
                {
                    values[i] = (values[i] as MethodParameter).GetTypedValue();
                }
            }

            return values;
        }

        protected override void BeginQuery()
        {
            if (IgnoreInitialQuery)
            {
                return;
            }

            try
            {
                // A missing target is reported through OnQueryFinished like any other query error,
                // not thrown to the caller.
                if (objectSource == ObjectSource.Unset)
                {
                    throw new Exception(ErrorMessageObjectNotSet);
                }

                // The parameters are snapshotted before queuing, so an asynchronous query uses the
                // values in effect when it began.
                object[] values = GetMethodParameters();
                if (IsAsynchronous)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoQuery), values);
                }
                else
                {
                    DoQuery(values);
                }
            }
            catch (Exception e)
            {
                OnQueryFinished(null, e, null, null);
            }
        }

        private void DoQuery(object state)
        {
            try
            {
                object[] values = state as object[];
                // In asynchronous mode this runs on a pool thread, so any lazy instance creation
                // in the ObjectInstance getter also happens there. For an instance source,
                // ObjectType is the instance's runtime type.
                object data = ObjectType.InvokeMember(MethodName,
                    System.Reflection.BindingFlags.InvokeMethod, null,
                    ObjectInstance, values, CultureInfo.InvariantCulture);

                OnQueryFinished(data);
            }
            catch (Exception e)
            {
                OnQueryFinished(null, e, null, null);
            }
        }

        private void methodParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsRefreshDeferred)
            {
                Refresh();
            }
        }

        private void constructorParams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the constructor parameters force a new instance; method parameter edits reuse
            // the existing one.
            CreateNewInstance = true;

            if (!IsRefreshDeferred)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Called before a lazily created instance is replaced. Subclasses can override it to
        /// change how the old instance is released.
        /// </summary>
        protected virtual void DisposeOfInstance(object instance)
        {
            if (instance is IDisposable)
            {
                (instance as IDisposable).Dispose();
            }
        }

        protected ObjectSource objectSource = ObjectSource.Unset;
        private Type objectType;
        private object objectInstance;
        private object objectTypeRef;
        private ObservableCollection<object> constructorParams;
        private ObservableCollection<object> methodParams;
        private bool ignoreInitialQuery;
        private readonly object instanceLock = new object();

        /// <summary>
        /// Unset until one of the three target setters runs; Type enables lazy creation, and
        /// Instance uses the given object as is.
        /// </summary>
        protected enum ObjectSource
        {
            Unset,
            Type,
            Instance,
        }
    }
}
