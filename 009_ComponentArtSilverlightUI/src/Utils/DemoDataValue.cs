/*
 * A plain data record with a label, a date, a string X, numeric Y, Y2 and Z, a From/To pair and
 * Open, Close, High and Low values, plus DemoDataValues as an ordinary Collection of such records.
 */
using System;
using System.Collections.ObjectModel;
namespace ComponentArt.Silverlight.UI.Utils
{
 public class DemoDataValue
    {
        public string Label { get; set; }
        public DateTime Date { get; set; }
        public string X { get; set; }
        public double Y { get; set; }
        public double Y2 { get; set; }
        public double Z { get; set; }
        public double From { get; set; }
        public double To { get; set; }
        public double Open { get; set; }
        public double Close { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        /// <summary>
        /// Shows only X and Y, so X "Mar" with Y 4.5 prints as "Mar = 4.5".
        /// </summary>
        public override string ToString()
        {
            return this.X + " = " + this.Y;
        }
    }

    public class DemoDataValues : Collection<DemoDataValue>
    {
    }
}
