/*
 * Contract for one SOAP request: it exposes the action and any fault, starts through a SoapClient
 * with or without a user state, and signals completion through RequestCompleted.
 */
using System;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Soap 
{
    /// <summary>
    /// Every class inherits ToString from object, so the ToString member is satisfied without an
    /// override; an implementation must override it to return the XML, or the object version
    /// returns the type name.
    /// </summary>
    public interface ISoapMessage
    {
        /// <summary>
        /// Occurs when soap request has completed.
        /// </summary>
        event EventHandler<SoapRequestCompletedEventArgs> RequestCompleted;
        
        /// <summary>
        /// Returns the SOAP header.
        /// </summary>
        /// <returns></returns>
        string SoapAction { get; }
        
        /// <summary>
        /// Gets the SOAP fault that contains the error
        /// Data is null if no fault has occurred
        /// </summary>
        /// <value>The fault.</value>
        SoapFault Fault { get; }

        /// <summary>
        /// Returns a the string version of the XML
        /// </summary>
        /// <returns>XML that's a generated WSDL from the SOAP action</returns>
        string ToString();

        /// <summary>
        /// Begins request for settings' data
        /// </summary>
        /// <param name="client"></param>
        void BeginRequest(SoapClient client);
        
        /// <summary>
        /// Begins request for settings' data
        /// </summary>
        /// <param name="client"></param>
        /// <param name="userState"></param>
        void BeginRequest(SoapClient client, object userState);
    }
}
