/*
 * Exception whose message puts the given text on the first line and the expected element name on
 * the second.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// An exception that occurs when an element does not have the expected name.
    /// </summary>
    public class ElementNameMismatchException : Exception
    {
        /// <summary>
        /// Layout is the message, a newline, then the expected-name line.
        /// </summary>
        private const string CompositeFormat = "{0}\n{1}";

        /// <summary>
        /// First line used by the one-argument constructor.
        /// </summary>
        private const string DefaultMessage = "Element name mismatch.";

        /// <summary>
        /// Example: the one-argument constructor with "Series" gives "Element name mismatch."
        /// followed on the next line by "Expected element name: Series".
        /// </summary>
        private const string ExpectedNameLineFormat = "Expected element name: {0}";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementNameMismatchException" /> class.
        /// </summary>
        public ElementNameMismatchException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementNameMismatchException" /> class.
        /// </summary>
        /// <param name="elementName">Expected element name.</param>
        public ElementNameMismatchException(string elementName)
            : this(
                elementName,
                DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementNameMismatchException" /> class.
        /// </summary>
        /// <param name="elementName">Expected element name.</param>
        /// <param name="message">An exception message.</param>
        public ElementNameMismatchException(string elementName, string message)
            : base(
                string.Format(
                    CompositeFormat,
                    message,
                    string.Format(
                        ExpectedNameLineFormat,
                        elementName)))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementNameMismatchException" /> class.
        /// </summary>
        /// <param name="message">An exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ElementNameMismatchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
