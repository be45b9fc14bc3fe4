/*
 * Holds one axis coordinate: its raw value, its logical position on the axis and the text shown
 * for it. When it is built with a dimension, the position is the centre of the logical span the
 * value covers, and the default text comes from the dimension's Format. An explicitly set Text
 * overrides both the default text and any format string passed to GetText.
 */
using System;
using System.Windows;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// A coordinate for an axis.
    /// </summary>
    public class Coordinate : FrameworkElement
    {	
        public Coordinate()
        {
        }

        internal Coordinate(object val, DataDimension dimension, string formattingString)
        {
            this.Value = val;
            if (dimension != null)
            {
                this.dimension = dimension;
                // Takes the centre of the value's logical span. Example: if LogicalMin gives 2 and
                // LogicalMax gives 3, LogicalValue is 2.5. With a null dimension LogicalValue
                // stays 0 and defaultText stays null.
                this.LogicalValue = 0.5 * (dimension.LogicalMin(val) + dimension.LogicalMax(val));
                this.defaultText = dimension.Format(val, formattingString);
            }
        }
		
        /// <summary>
        /// Gets or sets the value of the coordinate.
        /// </summary>
        public Object Value { get; set; }
        
        /// <summary>
        /// Gets or sets the text of the coordinate.
        /// </summary>
        public string Text 
        {
            get
            {
                if (this.text != null)
                {
                    return this.text;
                }
                return this.defaultText;
            }
            set
            {
                this.text = value;
            }
        }

        /// <summary>
        /// Order of precedence: explicit Text, then a string Value as it is, then formatString,
        /// then defaultText. On a date-time dimension only "y" and "m" go to the dimension's
        /// Format. Other codes build a composite format; for example "N2" turns 3.14159 into 3.14
        /// under a culture that uses a point as decimal separator.
        /// </summary>
        internal string GetText(string formatString)
        {
            if (this.text != null)
            {
                return this.text;
            }
            if (this.Value is string)
            {
                return (string)this.Value;
            }
            if (!string.IsNullOrEmpty(formatString))
            {
                if (this.dimension is DataDimensionDateTime)
                {
                    if (formatString == "y" || formatString == "m")
                    {
                        return (this.dimension as DataDimensionDateTime).Format(this.Value, formatString);
                    }
                }
                return string.Format("{0:" + formatString + "}", this.Value);
            }

            return this.defaultText;
        }

        internal double LogicalValue { get; set; }

        /// <summary>
        /// Uses the value's single logical point rather than the span centre the constructor uses.
        /// A null dimension leaves LogicalValue unchanged.
        /// </summary>
        internal void ComputeLogicalvalue(DataDimension dimension)
        {
            if(dimension != null)
            {
                this.LogicalValue = dimension.Logical(this.Value);
            }
        }

        private string text;
        private string defaultText;
        private DataDimension dimension;
    }
}
