/*
 * Reports an element name the parsers did not expect, with a two-line message: a caller's text (or
 * a default), then the element name. For example, new UnexpectedElementException("Foo") gives
 * "Unexpected element was encountered." followed by "Element name: Foo" on the next line. The
 * two-string constructor takes the element name first. The (string, Exception) constructor instead
 * takes the full message first and adds no element line.
 */
#region Using Directives

using System;

#endregion

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// The exception thrown when an unexpected element is found while the ComponentArt Element Parsers try to populate the model from the input.
    /// </summary>
    public class UnexpectedElementException : Exception
    {
        /// <summary>
        /// Joins the message and the element line with a newline.
        /// </summary>
        private const string CompositeFormat = "{0}\n{1}";
        private const string DefaultMessage = "Unexpected element was encountered.";
        /// <summary>
        /// The element name goes into this line; a null name formats as an empty string.
        /// </summary>
        private const string ElementNameLineFormat = "Element name: {0}";

        /// <summary>
        /// Initializes a new instance of <see cref="UnexpectedElementException"/>
        /// </summary>
        public UnexpectedElementException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="UnexpectedElementException"/>
        /// </summary>
        /// <param name="elementName">The element name</param>
        public UnexpectedElementException(string elementName)
            : this(elementName, DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="UnexpectedElementException"/>
        /// </summary>
        /// <param name="elementName">The element name</param>
        /// <param name="message">The message</param>
        public UnexpectedElementException(string elementName, string message)
            : base(string.Format(CompositeFormat, message, string.Format(ElementNameLineFormat, elementName)))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="UnexpectedElementException"/>
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="innerException">The inner exception</param>
        public UnexpectedElementException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
