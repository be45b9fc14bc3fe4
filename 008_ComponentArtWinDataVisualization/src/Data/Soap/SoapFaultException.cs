/*
 * Exception that keeps a SoapFault and takes the fault's FaultString as its message; constructors
 * given a fault read it at once, so it must not be null.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data.Soap {
    public class SoapFaultException : Exception {
        public SoapFaultException() {
        }

        public SoapFaultException(SoapFault soapFault)
            : base(soapFault.FaultString) {
            this.SoapFault = soapFault;
        }

        public SoapFaultException(SoapFault soapFault, Exception innerException)
            : base(soapFault.FaultString, innerException) {
            this.SoapFault = soapFault;
        }

        public SoapFault SoapFault { get; private set; }
    }
}
