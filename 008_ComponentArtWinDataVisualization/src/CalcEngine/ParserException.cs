/*
 * Parser error that carries the character offset in the source where the problem was found, which
 * can be read or changed through Location.
 */
using System;


namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    internal class ParserException : Exception
    {
        int loc;

        public ParserException(string message, int loc)
            : base(message)
        {
            this.loc = loc;
        }
        public int Location
        {
            get { return this.loc; }
            set { this.loc = value; }
        }
    }
}
