/*
 * Calls a service proxy's asynchronous operation by reflection and feeds its completion back into
 * the provider's query pipeline. BeginQuery finds the proxy's "{MethodName}Completed" event and
 * emits a small method matching that event's handler type, which forwards to AsyncMethodCompleted.
 * It swaps that handler onto the current proxy and then invokes "{MethodName}Async".
 * AsyncMethodCompleted reads Error or Result from the event arguments and reports through
 * OnQueryFinished. CreateObjectInstance builds the proxy from the endpoint name and address, and
 * DisposeOfInstance and Dispose close it by calling Close or CloseAsync.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace ComponentArt.Silverlight.Data
{
    /// <summary>
    /// WCF service data provider.  Allow you to bind data to WCF operations (methods) as if they are local methods.  Set CreateNewInstance=true before refreshing it.
    /// </summary>
    public class WcfServiceDataProvider : ObjectDataProvider, IDisposable
    {
        /// <summary>
        /// Takes the Completed handler of the latest query off its proxy, so that the next query's
        /// handler replaces it and each reply is delivered once.
        /// </summary>
        private Action removeCompletedHandler;
        private string endPointConfigurationName;
        private string remoteAddress;

        public WcfServiceDataProvider()
        {

        }

        /// <summary>
        /// Create an instance of proxy with specified endpoint configuration. obj = new Proxy.Proxy(endPointConfigurationName, remoteAddress);
        /// </summary>
        public string EndPointConfigurationName
        {
            get
            {
                return this.endPointConfigurationName;
            }
            set
            {
                // Setting CreateNewInstance makes the next refresh build a fresh proxy with the
                // new endpoint name instead of reusing the old one. The refresh runs at once
                // unless refreshes are deferred.
                this.endPointConfigurationName = value;
                this.CreateNewInstance = true;

                if (!this.IsRefreshDeferred)
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Create an instance of proxy with specified endpoint configuration. obj = new Proxy.Proxy(endPointConfigurationName, remoteAddress);
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                return this.remoteAddress;
            }
            set
            {
                // As with the endpoint name, a new address only takes effect when a new proxy is
                // created.
                this.remoteAddress = value;
                this.CreateNewInstance = true;

                if (!this.IsRefreshDeferred)
                {
                    this.Refresh();
                }
            }
        }

        protected override void BeginQuery()
        {
            // Returns without calling OnQueryFinished, so nothing is reported for this query.
            if (this.IgnoreInitialQuery)
            {
                return;
            }

            try
            {
                if (this.objectSource == ObjectSource.Unset)
                {
                    // A provider with no object set is rejected. The exception goes to OnQueryFinished rather
                    // than to the caller.
                    throw new Exception(ErrorMessageObjectNotSet);
                }

                // InvokeMember needs a plain array, so the parameter collection is copied in its
                // current order.
                object[] parameters = new object[this.MethodParameters.Count];
                this.MethodParameters.CopyTo(parameters, 0);

                // For MethodName "GetItems" this looks up "GetItemsCompleted". If no such event
                // exists, e is null and the resulting exception is reported through the catch
                // below.
                EventInfo e = this.ObjectType.GetEvent(String.Format("{0}Completed", this.MethodName));
                Type eventHandlerType = e.EventHandlerType;
                MethodInfo eventHandlerInvokeMethod = eventHandlerType.GetMethod("Invoke");
                ParameterInfo[] eventHandlerParameters = eventHandlerInvokeMethod.GetParameters();

                // The first parameter is later bound to this provider by CreateDelegate, so the
                // delegate exposes only (sender, args). That matches the event handler, whose
                // second Invoke parameter supplies the argument type.
                Type[] paramTypes = new Type[] { this.GetType(), typeof(object), eventHandlerParameters[1].ParameterType };
                DynamicMethod dynamicMethod = new DynamicMethod("", null, paramTypes);
                // Must stay public and static, or this lookup returns null and the emitted call
                // fails.
                MethodInfo asyncCompletedMethod = this.GetType().GetMethod("AsyncMethodCompleted", BindingFlags.Public | BindingFlags.Static);

                ILGenerator ilgen = dynamicMethod.GetILGenerator();

                // Pushes provider, sender and args in order and passes them straight to
                // AsyncMethodCompleted.
                ilgen.Emit(OpCodes.Ldarg, 0);
                ilgen.Emit(OpCodes.Ldarg, 1);
                ilgen.Emit(OpCodes.Ldarg, 2);
                ilgen.EmitCall(OpCodes.Call, asyncCompletedMethod, null);
                ilgen.Emit(OpCodes.Ret);

                Delegate dynamicDelegate = dynamicMethod.CreateDelegate(eventHandlerType, this);

                object instance = this.ObjectInstance;
                // Detaches the previous query's handler first, so a reply is not delivered twice
                // when the same proxy is reused.
                if (this.removeCompletedHandler != null) this.removeCompletedHandler();
                e.AddEventHandler(instance, dynamicDelegate);
                // Captures instance so the removal targets the proxy the handler was added to,
                // even if ObjectInstance is later replaced.
                this.removeCompletedHandler = () => e.RemoveEventHandler(instance, dynamicDelegate);
                // For "GetItems" this calls GetItemsAsync with the copied parameters. The result
                // arrives later through the Completed event.
                this.ObjectType.InvokeMember(String.Format("{0}Async", this.MethodName), BindingFlags.InvokeMethod, null, this.ObjectInstance, parameters);
            }
            catch (Exception ex2)
            {
                // Every failure while wiring or starting the call is reported as an error with no
                // data.
                this.OnQueryFinished(null, ex2, null, null);
            }
        }

        public static void AsyncMethodCompleted(WcfServiceDataProvider self, object sender, object args)
        {
            object subData = null;
            Type t = args.GetType();
            PropertyInfo property = t.GetProperty("Error");

            if (property != null)
            {
                subData = property.GetValue(args, null);
            }

            // A non-null Error wins over Result. If Error is not an Exception, the cast passes
            // null.
            if (subData != null)
            {
                self.OnQueryFinished(null, subData as Exception, null, null);
            }
            else
            {
                property = t.GetProperty("Result");

                if (property != null)
                {
                    subData = property.GetValue(args, null);
                }

                // If the args have no Result property, null is reported as the data.
                self.OnQueryFinished(subData);
            }
        }

        private static void CloseInstanceConnection(object instance, bool isAsynchronous)
        {
            try
            {
                // Every exception is swallowed, so a proxy lacking the chosen method is silently
                // skipped.
                instance.GetType().InvokeMember(isAsynchronous ? "CloseAsync" : "Close", BindingFlags.InvokeMethod, null, instance, null);
            }
            catch { }
        }

        protected override object CreateObjectInstance()
        {
            object[] constructorArgs = new object[this.ConstructorParameters.Count];
            this.ConstructorParameters.CopyTo(constructorArgs, 0);

            //Support constructor parameters.
            if (constructorArgs.Length == 0)
            {
                int paramLength = (this.RemoteAddress != null && this.RemoteAddress != "") ? 2 : 1;

                if (this.EndPointConfigurationName != null && this.EndPointConfigurationName != "")
                {
                    constructorArgs = new object[paramLength];
                    constructorArgs[0] = this.EndPointConfigurationName;

                    if (paramLength == 2)
                    {
                        constructorArgs[1] = this.RemoteAddress;
                    }
                }
            }

            return Activator.CreateInstance(this.ObjectType, constructorArgs);
        }

        protected override void DisposeOfInstance(object instance)
        {
            // Both close methods are tried, since either may be absent and failures are ignored.
            CloseInstanceConnection(instance, true);    // Attempt to close the async interface.
            CloseInstanceConnection(instance, false);   // Attempt to close the sync interface.
            base.DisposeOfInstance(instance);
        }

        public void Dispose()
        {
            try
            {
                Object instance = this.ObjectInstance;

                if (instance != null)
                {
                    // IsAsynchronous picks CloseAsync or Close. Errors are swallowed so disposal
                    // never throws.
                    WcfServiceDataProvider.CloseInstanceConnection(instance, IsAsynchronous);
                }
            }
            catch { }
        }
    }
}
