/*
 * A process-wide singleton that posts delegates to the current thread's dispatcher with
 * BeginInvoke. While a delegate queued through QueueMethod is still pending, further requests for
 * an equal delegate are dropped. Equality is the delegate's, meaning the same target and method,
 * so repeated requests for one instance method collapse into a single call. Exceptions thrown by
 * queued methods are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public sealed class DispatcherQueue
    {
        public delegate void QueuedMethod();

        private static volatile DispatcherQueue instance = new DispatcherQueue();
        /// <summary>
        /// Holds delegates that are posted but not yet run; it is the only record used for
        /// de-duplication.
        /// </summary>
        private HashSet<QueuedMethod> methodQueue;

        private DispatcherQueue()
        {
            methodQueue = new HashSet<QueuedMethod>();
        }

        public static DispatcherQueue Current
        {
            get
            {
                return instance;
            }
        }

        public void QueueMethod(QueuedMethod queuedMethod)
        {
            if (!methodQueue.Contains(queuedMethod))
            {
                methodQueue.Add(queuedMethod);
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
                    // The entry is removed before the call runs, so the method can queue itself
                    // again while it executes.
                    methodQueue.Remove(queuedMethod);
                    try { queuedMethod(); }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// This always posts, even when the same delegate is already pending from QueueMethod, so
        /// both calls run.
        /// </summary>
        public void InvokeMethod(QueuedMethod queuedMethod)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                methodQueue.Remove(queuedMethod);
                try { queuedMethod(); }
                catch (Exception) { }
            }));
        }

        /// <summary>
        /// This only clears the pending mark. A call already posted still runs, because the posted
        /// lambda does not check the set.
        /// </summary>
        public void RemoveMethod(QueuedMethod queuedMethod)
        {
            if (methodQueue.Contains(queuedMethod))
                methodQueue.Remove(queuedMethod);
        }

        public bool IsQueued(QueuedMethod queuedMethod)
        {
            return methodQueue.Contains(queuedMethod);
        }
    }
}
