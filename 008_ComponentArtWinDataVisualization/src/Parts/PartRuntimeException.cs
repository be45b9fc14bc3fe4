/*
 * Exception for failures while parts run, carrying a message, an optional inner exception and
 * extra parameter objects; the shorter constructors chain to the full one with null for what they
 * omit.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public class PartRuntimeException : Exception
    {
        private object[] exceptionParams;

        public PartRuntimeException(string message, Exception innerException, params object[] exceptionParams)
            :base(message, innerException)
        {
            this.exceptionParams = exceptionParams;
        }

        public PartRuntimeException(string message, params object[] exceptionParams)
            : this(message, null, exceptionParams)
        {
        }

        public PartRuntimeException(string message)
            : this(message, null, null)
        {
        }
    }
}
