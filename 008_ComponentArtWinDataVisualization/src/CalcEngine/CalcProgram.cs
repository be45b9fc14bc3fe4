/*
 * Turns Source text into a program node: the text is parsed and the parsed tree is added as a
 * child, while any parser message or exception text is stored in Error instead of being thrown.
 */
using System;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// A CalcProgram is an ASNode that can be used to create expressions by
    /// compiling code fragments.  
    /// </summary>
    /// <seealso cref="CalcEngine"/>
    [ContentProperty("Source")]
    public class CalcProgram : ASNode
    {
        private string source;
        private string errorMessage;

        /// <summary>
        /// Creates an empty program node.
        /// </summary>
        public CalcProgram()
        {
            this.OpKind = OpKind.Program;
        }

        /// <summary>
        /// Gets or sets the Source property.
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                // Only a changed text is parsed again.
                if (source != value)
                {
                    source = value;
                    Compile();
                }
            }
        }

        /// <summary>
        /// Gets the error message of the last compilation, if any.
        /// </summary>
        public string Error
        {
            get { return errorMessage; }
        }

        /// <summary>
        /// Parses the source and adds the resulting node as a child.
        /// </summary>
        private void Compile()
        {
            // Error is reset first so that it reflects only this compilation.
            errorMessage = null;
            base.Children.Clear();
            Parser parser = new Parser();
            try
            {
                ASNode node = parser.Parse(source);
                // The parser's message is kept even when a node is returned, so a program can have
                // both a child and an Error.
                errorMessage = parser.ErrorMessage;
                if (node != null)
                {
                    base.Children.Add(node);
                }
            }
            catch (Exception e)
            {
                // An exception during parsing is stored as the message, and no child is added.
                errorMessage = e.Message;
            }
        }
    }
}
