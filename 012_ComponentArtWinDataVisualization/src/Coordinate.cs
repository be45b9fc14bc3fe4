/*
 * Represents one labeled position on a chart axis: a data value, the logical range it covers in
 * its dimension, the midpoint of that range, and the text shown for it. The internal constructor
 * derives all of these from a DataDimension, which also formats the default text. Scale re-formats
 * numeric values divided by a factor, and an explicit Text overrides the formatted one. Next and
 * Previous step to the neighboring coordinate in the same dimension, and GetText applies a
 * caller's format string on top.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    #region Coordinate class
    public class Coordinate : FrameworkElement
    {
        public Coordinate() { }
        /// <summary>
        /// Without a dimension only Value is stored, and the logical values and text keep their
        /// defaults. Example: a value whose LogicalMin is 2 and LogicalMax is 3 gets LogicalValue
        /// 2.5.
        /// </summary>
        internal Coordinate(object val, DataDimension dimension, string formattingString)
        {
            Value = val;
            if(dimension!=null)
            {
                this.dimension = dimension;
                this.LogicalMinValue = dimension.LogicalMin(val);
                this.LogicalMaxValue = dimension.LogicalMax(val);
                this.LogicalValue = 0.5 * (this.LogicalMinValue + this.LogicalMaxValue);
                if(dimension is DataDimensionDateTime)
                    this.Level = ((DataDimensionDateTime)dimension).Level;
                else
                    this.Level = DateTimeLevel.None;
                this.FormattingString = formattingString;
                // Formatted unscaled; a later Scale change re-formats a double value.
                defaultText = dimension.Format(val, formattingString);
            }
            else
            {
                this.dimension = null;
            }
        }

        string text;
        string defaultText;
        internal string FormattingString { get; private set; }

        DataDimension dimension;
        internal DataDimension Dimension { get { return dimension; } }
        
        double scale = 1.0;
        internal double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                // Only double values are re-formatted. For example, Value 5000.0 with Scale 1000
                // formats 5; other values keep their text.
                if (dimension != null && Value is double)
                    defaultText = dimension.Format(((double)Value)/Scale, FormattingString);
            }
        }

        /// <summary>
        /// Numeric coordinates return themselves. String coordinates move one logical unit up and
        /// give null at the dimension's MaxValue. Any other dimension is treated as DateTime and
        /// advanced one Level step while the dimension's maximum lies beyond this value's logical
        /// range.
        /// </summary>
        internal Coordinate Next
        {
            get
            {
                if (this.Dimension is DataDimensionNumeric)
                    return this;
                
                if (this.Dimension is DataDimensionString)
                {
                    if (Object.Equals(this.Dimension.MaxValue, this.Value))
                        return null;
                    return new Coordinate(this.Dimension.Logical2Data(this.Dimension.Logical(this.Value) + 1), this.Dimension, FormattingString) { Level = this.Level };
                }

                if (this.Dimension.Logical(this.Dimension.MaxValue) > this.Dimension.LogicalMax(this.Value))
                {
                    System.DateTime v = DateTimeCoordinates.NextDate((DateTime)this.Value, this.Level);
                    return new Coordinate(v, this.Dimension, FormattingString) { Level = this.Level };
                }

                return null;
            }
        }

        /// <summary>
        /// Mirror of Next: a string coordinate moves one unit down and gives null at MinValue, and
        /// a date shifts back one Level step while the dimension's minimum lies below this value's
        /// range.
        /// </summary>
        internal Coordinate Previous
        {
            get
            {
                if (this.Dimension is DataDimensionNumeric)
                    return this;
                
                if (this.Dimension is DataDimensionString)
                {
                    if (Object.Equals(this.Dimension.MinValue, this.Value))
                        return null;
                    return new Coordinate(this.Dimension.Logical2Data(this.Dimension.Logical(this.Value) - 1), this.Dimension,FormattingString) { Level = this.Level };
                }

                if (this.Dimension.Logical(this.Dimension.MinValue) < this.Dimension.LogicalMin(this.Value))
                {
                    DateTime v = DateTimeCoordinates.ShiftDateForMultipleOfStep((DateTime)this.Value, -1, this.Level);
                    return new Coordinate(v, this.Dimension,FormattingString) { Level = this.Level };
                }

                return null;
            }
        }
        
        internal DateTimeLevel Level { get; set; }

        public object Value { get; set; }
        /// <summary>
        /// An explicitly set text wins over the dimension-formatted default, and setting null
        /// restores the default.
        /// </summary>
        public string Text
        {
            get 
            { 
                if (text != null)
                    return text;

                return defaultText; 
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Precedence is explicit text, then a string Value as is, then formatString, then
        /// defaultText. For DateTime dimensions "y" and "m" go through the dimension's own Format,
        /// and doubles are divided by Scale first. Example: Value 2500.0, Scale 1000 and format
        /// "0.0" give "2.5".
        /// </summary>
        internal string GetText(string formatString)
        {
            if (text != null)
                return text;
            else if (this.Value is string)
                return (string)this.Value;
            else if (!string.IsNullOrEmpty(formatString))
            {
                if (this.Dimension is DataDimensionDateTime && (formatString == "y" || formatString == "m"))
                    return (this.Dimension as DataDimensionDateTime).Format(this.Value, formatString);

                if (this.Value is double)
                    return string.Format("{0:" + formatString + "}", ((double)Value) / Scale);

                return string.Format("{0:" + formatString + "}", this.Value);
            }

            return defaultText;
        }

        internal double LogicalValue { get; set; }
        internal double LogicalMinValue { get; set; }
        internal double LogicalMaxValue { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }    
    #endregion
}
