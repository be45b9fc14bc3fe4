/*
 * Turns an evaluation failure at a character offset into a readable location: the exception
 * message gets the caller's text followed by a line such as "[Ln 2]: y=^foo(;", where the caret
 * marks the failing column within the failing statement. The base message is built in the
 * constructor by a static helper, because no instance state exists yet at that point. The public
 * LineNumber, Row and SourceLine properties run the same position scan later, the first time any
 * of them is read. All paths share GetPositionMessageParameters, which counts lines and columns
 * and then narrows the text to the single ';'-separated statement.
 */
using System;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Represents an error that occurs during expression evaluation. 
    /// </summary>
    public class ExpressionEvaluatorException : Exception
    {
        #region Private fields

        /// <summary>
        /// Set once ProcessParameters has filled lineNumber, row and sourceLine, so the position
        /// scan runs at most once per instance.
        /// </summary>
        private bool parametersProcessed;
        private int lineNumber;    // The line number in a multi-line source code text where the error occurred (read-only).
        private int row;           // The horizontal index of the error in the source line (read-only).
        private string sourceLine; // The source code where the error occurred (read-only).

        #endregion

        #region Constructor

        /// <summary>Initializes a new instance of the ExpressionEvaluatorException class with a specified error message, a position in the source code, and the source code.</summary>
        /// <param name="message">The exception error message string.</param>
        /// <param name="position">The position in the source code to which the message should refer.</param>
        /// <param name="source">The source code to which the message should refer.</param>
        public ExpressionEvaluatorException(string message, int position, string source)
            : base(CreateMessage(message, source, position))
        {
            // Position and SourceCode are stored so the line, row and source line can be
            // recomputed on demand; the base message was already built from the same two inputs.
            this.Position = position;
            this.SourceCode = source;
        }

        #endregion

        #region Public fields

        /// <summary>Gets the line number in the multi-line source code text where the error occurred (read-only).</summary>
        /// <returns>The line number in the multi-line source code text where the error occurred.</returns>
        public int LineNumber
        {
            get
            {
                this.ProcessParameters();
                return this.lineNumber;
            }
        }

        /// <summary>Gets the horizontal index of the error in the source line (read-only).</summary>
        /// <returns>The horizontal index of the error in the source line.</returns>
        public int Row
        {
            get
            {
                this.ProcessParameters();
                return this.row;
            }
        }

        /// <summary>Gets the source code where the error occurred (read-only).</summary>
        /// <returns>The source code where the error occurred.</returns>
        public string SourceLine
        {
            get
            {
                this.ProcessParameters();
                return this.sourceLine;
            }
        }

        /// <summary>Gets the position in the source code that the error refers to (read-only).</summary>
        /// <returns>The position in the source code that the error refers to.</returns>
        public int Position { get; private set; }

        /// <summary>Gets the source code that the error refers to (read-only).</summary>
        /// <returns>The source code that the error refers to.</returns>
        public string SourceCode { get; private set; }

        /// <summary>Gets the diagostics associated with evaluation of the source code text (read-only).</summary>
        /// <returns>The diagostics associated with evaluation of the source code text.</returns>
        public string DiagnosticMessage { get; private set; }

        /// <summary>Gets the position message stating where the error occurred, including the source line and an indicator to the character position (read-only).</summary>
        /// <returns>The position message stating where the error occurred.</returns>
        public string PositionMessage
        {
            get
            {
                // Same format as the text appended to Message: the caret goes before the character
                // at Row, so row 2 in "b=x" gives "[Ln 1]: b=^x".
                return "[Ln " + this.LineNumber + "]: " + this.SourceLine.Insert(this.Row, "^");
            }
        }

        #endregion

        /// <summary>
        /// Fills the three cached fields on first use; later reads of LineNumber, Row or SourceLine
        /// return the stored values.
        /// </summary>
        private void ProcessParameters()
        {
            if (!this.parametersProcessed)
            {
                ExpressionEvaluatorException.GetPositionMessageParameters(this.SourceCode, this.Position, out this.lineNumber, out this.row, out this.sourceLine);
                this.parametersProcessed = true;
            }
        }

        #region Private static methods

        private static string CreateMessage(string message, string source, int position)
        {
            // Forces a line break so the position line always starts on its own line under the
            // caller's text.
            if (!message.EndsWith("\n"))
            {
                message += "\n";
            }

            return message + ExpressionEvaluatorException.GetPositionMessage(source, position);
        }

        /// <summary>
        /// Computes the same values as ProcessParameters but without caching, because it runs
        /// inside the base constructor call, before any instance field exists.
        /// </summary>
        private static string GetPositionMessage(string source, int position)
        {
            int lineNumber, row;
            string sourceLine;

            ExpressionEvaluatorException.GetPositionMessageParameters(source, position, out lineNumber, out row, out sourceLine);

            return "[Ln " + lineNumber + "]: " + sourceLine.Insert(row, "^");
        }

        /// <summary>
        /// For "x=1;\ny=foo(;z=2" and position 7 (the 'f'), the scan gives lineNumber 2, row 2 and
        /// sourceLine "y=foo(;z=2"; the ';' cut leaves "y=foo(;", no earlier ';' is found, and the
        /// message reads "[Ln 2]: y=^foo(;".
        /// </summary>
        private static void GetPositionMessageParameters(string source, int position, out int lineNumber, out int row, out string sourceLine)
        {
            lineNumber = 1;
            sourceLine = source;
            row = 0;

            // Get parameters.
            for (int i = 0; i < position; i++)
            {
                // Each newline before position bumps lineNumber, resets row and moves sourceLine
                // to the text after it; position must not exceed source.Length, since every index
                // below it is read.
                if (source[i] == '\n')
                {
                    lineNumber++;
                    row = 0;
                    sourceLine = source.Substring(i + 1);
                }
                else
                {
                    row++;
                }
            }

            int ln;

            // Cuts sourceLine at its first newline, so only the line holding the error remains.
            if ((ln = sourceLine.IndexOf('\n')) > 0)
            {
                sourceLine = sourceLine.Substring(0, sourceLine[ln - 1] == '\r' ? ln - 1 : ln);
            }

            // Ends the line at the first ';' at or after the error column, keeping that ';', so
            // later statements on the same line are dropped.
            if ((ln = sourceLine.IndexOf(';', row)) > 0)
            {
                sourceLine = sourceLine.Substring(0, ln + 1);
            }

            // The backward scan starts at Length - 2, so a ';' kept as the last character by the
            // previous step is not taken as the start of the statement.
            ln = sourceLine.Length - 2;

            while (ln >= 0 && sourceLine[ln] != ';')
            {
                ln--;
            }

            // A ';' before the error marks the start of the failing statement: the text up to it
            // is removed and row shifts left by ln + 1; e.g. "a=1;b=x" with position 6 gives ln 3,
            // row 6 - 4 = 2 and sourceLine "b=x".
            if (ln >= 0)
            {
                row -= ln + 1;
                sourceLine = sourceLine.Substring(ln + 1);
            }
        }

        #endregion
    }
}
