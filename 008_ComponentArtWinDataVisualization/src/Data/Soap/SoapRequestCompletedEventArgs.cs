/*
 * Carries the outcome of an asynchronous SOAP request, adding a Result to the standard error,
 * cancellation and user-state fields. Reading Result throws when the request failed or was
 * cancelled, so check Error and Cancelled first.
 */
using System;
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization.Data.Soap
{

    public class SoapRequestCompletedEventArgs : AsyncCompletedEventArgs 
    {
        private object result;
        
        internal SoapRequestCompletedEventArgs() 
            : this(null, false, null, null)
        {
        }
        
        internal SoapRequestCompletedEventArgs(Exception error, bool cancelled, object userState, object result)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        public object Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();             
                return this.result;
            }
        }
    }

    
}
