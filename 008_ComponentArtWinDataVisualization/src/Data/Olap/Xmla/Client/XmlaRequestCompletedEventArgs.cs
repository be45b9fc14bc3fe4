/*
 * Carries the outcome of an asynchronous request, holding its result object next to the error,
 * cancel flag and user state kept by AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    /// <summary>
    /// Defines the data for a completed XMLA request.
    /// </summary>
    public class XmlaRequestCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object result = null;

        internal XmlaRequestCompletedEventArgs() : this(null, false, null, null){ }

        internal XmlaRequestCompletedEventArgs(Exception error, bool cancelled, object userState, Object result) : base(error, cancelled, userState)
        {
            this.result = result;
        }

        /// <summary>
        /// Gets the result of an asynchronous operation.
        /// </summary>
        public Object Result
        {
            get
            {
                // Throws TargetInvocationException wrapping Error if the request failed, and
                // InvalidOperationException if it was cancelled, so check Error and Cancelled
                // before reading.
                this.RaiseExceptionIfNecessary();
                return result;
            }
        }
    }
}
