/*
 * Calls a web-service client object by reflection and hands the result to data binding through
 * OnQueryFinished. CreateObjectInstance builds the client from the endpoint name and address.
 * BeginQuery numbers each request. It then either calls MethodName plus "Async" with the request
 * id appended as user state and listens on the matching Completed event, or runs MethodName on a
 * thread-pool thread. Replies from the Async path reach AsyncMethodCompleted through an emitted
 * bridge method, which drops cancelled and, optionally, outdated replies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Reflection.Emit;
using System.Threading;
using System.Reflection;
using System.Globalization;

using System.Windows;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class WcfServiceDataProvider : ObjectDataProvider, IDisposable
    {
        /// <summary>
        /// Incremented before each query and passed as the last call argument; only the latest
        /// value counts as current. After int.MaxValue it wraps to int.MinValue.
        /// </summary>
        private int requestId = 0;
        /// <summary>
        /// Takes the Completed handler of the latest Async query off its client, so that the next
        /// query's handler replaces it and each reply is delivered once.
        /// </summary>
        private Action removeCompletedHandler;
        private string endPointConfigurationName;
        private string remoteAddress;
        public WcfServiceDataProvider()
        {
        }

        public string EndPointConfigurationName 
        { 
            get
            {
                return endPointConfigurationName;
            }
            set
            {
                endPointConfigurationName = value;

                // Setting CreateNewInstance lets the change reach the client that
                // CreateObjectInstance builds from this name; Refresh then runs at once unless
                // refreshes are deferred.
                CreateNewInstance = true;

                if (!IsRefreshDeferred)
                {
                    Refresh();
                }
            }
        }

        public string RemoteAddress
        {
            get
            {
                return remoteAddress;
            }
            set
            {
                remoteAddress = value;

                CreateNewInstance = true;

                if (!IsRefreshDeferred)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Only the Async path honours this, because only AsyncMethodCompleted reads it.
        /// </summary>
        public bool DiscardUnfinishedRequests { get; set; }

        protected override void BeginQuery()
        {
            if (IgnoreInitialQuery)
            {
                return;
            }

            Exception exception = null;

            try
            {
                // A provider with no object set is rejected; the throw lands in the catch below and
                // is reported as a failed query.
                if (this.objectSource == ObjectSource.Unset)
                {
                    throw new Exception(ErrorMessageObjectNotSet);
                }

                object[] methodParameters = GetMethodParameters();
                object[] parameters = new object[methodParameters.Length + 1];
                methodParameters.CopyTo(parameters, 0);
                // Example: with two method parameters and two earlier queries, parameters becomes
                // {p0, p1, 3}; on the Async path that 3 comes back as UserState.
                parameters[parameters.Length - 1] = ++requestId;

                if (IsAsynchronous)
                {
                    // For asynchronous calls, the target method must provide an event used to return results
                    var serviceCompletedEvent = ObjectType.GetEvent(MethodName + "Completed");
                    // GetEvent returns null when the client has no such event, and the resulting
                    // NullReferenceException is reported through the catch.
                    var serviceCompletedEventHandlerType = serviceCompletedEvent.EventHandlerType;
                    var invokeMethodInfo = serviceCompletedEventHandlerType.GetMethod("Invoke");
                    var invokeParameters = invokeMethodInfo.GetParameters();

                    // The bridge takes the provider first, then the sender and the event-args type
                    // read from the handler's Invoke(sender, e).
                    var types = new Type[] { this.GetType(), typeof(object), invokeParameters[1].ParameterType };
                    var dynamicMethod = new DynamicMethod(string.Empty, null, types);
                    var asyncMethodCompleted = this.GetType().GetMethod("AsyncMethodCompleted", BindingFlags.Public | BindingFlags.Static);
                    var ilg = dynamicMethod.GetILGenerator();
                    ilg.Emit(OpCodes.Ldarg, 0);
                    ilg.Emit(OpCodes.Ldarg, 1);
                    ilg.Emit(OpCodes.Ldarg, 2);
                    // The IL pushes its three arguments and calls AsyncMethodCompleted, which must
                    // stay public static with this parameter order; otherwise GetMethod returns
                    // null and EmitCall throws.
                    ilg.EmitCall(OpCodes.Call, asyncMethodCompleted, null);
                    ilg.Emit(OpCodes.Ret);

                    // Binding this as the first argument leaves a delegate shaped like (sender,
                    // e), which the Completed event accepts.
                    Delegate handler = dynamicMethod.CreateDelegate(serviceCompletedEventHandlerType, this);
                    object instance = ObjectInstance;
                    if (removeCompletedHandler != null) removeCompletedHandler();
                    serviceCompletedEvent.AddEventHandler(instance, handler);
                    removeCompletedHandler = () => serviceCompletedEvent.RemoveEventHandler(instance, handler);

                    ObjectType.InvokeMember(MethodName + "Async", BindingFlags.InvokeMethod, null, ObjectInstance, parameters, CultureInfo.InvariantCulture);
                }
                else
                {
                    // This path still runs off the caller's thread: AsyncQuery calls MethodName
                    // with the method parameters alone, as the request id is only a user state.
                    ThreadPool.QueueUserWorkItem(AsyncQuery, methodParameters);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                OnQueryFinished(null, exception, null, null);
            }
        }

        /// <summary>
        /// Cancelled, UserState, Error and Result are read by reflection, so any event-args type
        /// with these property names works; a missing property skips its step.
        /// </summary>
        public static void AsyncMethodCompleted(WcfServiceDataProvider self, object sender, object args)
        {
            object result = null;

            var argsType = args.GetType();
            var cancelled = argsType.GetProperty("Cancelled");
            if (cancelled != null)
            {
                result = cancelled.GetValue(args, null);
                if (result != null && result is bool && ((bool)result) == true)
                {
                    // Above check is required as long as there is no standard way to detect 
                    // when a WCF client call may be orphaned.
                    return;
                }
            }

            if (self.DiscardUnfinishedRequests)
            {
                // Ignore returned results if they do not reflect the most 
                // recent request sent to the service.
                var userState = argsType.GetProperty("UserState");
                if (userState != null)
                {
                    result = userState.GetValue(args, null);
                    // Example: ids 1 and 2 were sent; a late reply carrying UserState 1 no longer
                    // matches requestId 2 and is dropped.
                    if (result != null && result is int && ((int)result) != self.requestId)
                    {
                        return;
                    }
                }
            }

            var error = argsType.GetProperty("Error");
            if (error != null)
            {
                // An Error value that is not an Exception becomes null through the as cast.
                result = error.GetValue(args, null);
                if (result != null)
                {
                    self.OnQueryFinished(null, (result as Exception), null, null);
                    return;
                }
            }

            var servResult = argsType.GetProperty("Result");
            // With no Result property, as for a void operation, OnQueryFinished is not called for
            // this reply.
            if (servResult != null)
            {
                result = servResult.GetValue(args, null);
                self.OnQueryFinished(result);
            }
        }

        private void AsyncQuery(object state)
        {
            try
            {
                var parameters = state as object[];

                object result = ObjectType.InvokeMember(MethodName, 
                    BindingFlags.InvokeMethod, null, ObjectInstance, parameters, CultureInfo.InvariantCulture);

                OnQueryFinished(result);
            }
            catch (Exception ex)
            {
                OnQueryFinished(null, ex, null, null);
            }
        }

        /// <summary>
        /// Calls the parameterless Close or CloseAsync by name; any failure, including a missing
        /// method, is swallowed.
        /// </summary>
        private static void CloseInstanceConnection(object instance, bool isAsynchronous)
        {
            try
            {
                instance.GetType().InvokeMember(
                    isAsynchronous ? "CloseAsync" : "Close", 
                    BindingFlags.InvokeMethod, null, instance, null);
            }
            catch (Exception)
            {
            }
        }

        protected override object CreateObjectInstance()
        {
            object[] parameters = GetConstructorParameters();

            // Arguments are built only when none were given and an endpoint name is set;
            // RemoteAddress alone leaves the array empty, so the parameterless constructor is
            // used.
            if (parameters.Length == 0)
            {
                // Example: with the endpoint name and RemoteAddress both set the array is {name,
                // address}; with RemoteAddress empty it is {name}.
                int paramCount = (!String.IsNullOrEmpty(RemoteAddress)) ? 2 : 1;

                if (!String.IsNullOrEmpty(EndPointConfigurationName))
                {
                    parameters = new object[paramCount];
                    parameters[0] = EndPointConfigurationName;
                    if (paramCount == 2)
                    {
                        parameters[1] = ResolveRemoteAddress(RemoteAddress);
                    }
                }
            }

            return Activator.CreateInstance(ObjectType, parameters);
        }

        private string ResolveRemoteAddress(string remoteAddress)
        {
            // The address is passed through unaltered; this is the place where
            // validation or resolution of the remote address could be done.
            return remoteAddress;
        }

        protected override void DisposeOfInstance(object instance)
        {
            // Both close variants are tried because failures are ignored; the one the client lacks
            // throws inside and is skipped.
            CloseInstanceConnection(instance, true);
            CloseInstanceConnection(instance, false);

            base.DisposeOfInstance(instance);
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                if (this.ObjectInstance != null)
                {
                    CloseInstanceConnection(this.ObjectInstance, this.IsAsynchronous);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
