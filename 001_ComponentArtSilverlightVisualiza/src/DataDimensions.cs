/*
 * Numeric and string data dimensions that turn raw values into logical axis coordinates and back.
 * InitializeValuesRegistration resets the state that RegisterValue then builds up: a min and max
 * for numbers, and an ordered list of distinct strings for categories. LogicalMin and LogicalMax
 * give the logical span a value covers, and Logical2Data maps a logical coordinate back to a data
 * value. The numeric dimension also pads its range and guards against an empty span, and both
 * dimensions format values for labels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{

    internal class DataDimensionNumeric : DataDimension
    {
        /// <summary>
        /// Stays 0 until SetMinimumLogicalDataPointDistance sets it, and until then X values cover
        /// no width.
        /// </summary>
        double dataPointWidth;

        /// <summary>
        /// On the X axis the width each value covers is the smallest logical distance between
        /// neighbouring points, which the series passes in after sorting its X values.
        /// </summary>
        internal override void SetMinimumLogicalDataPointDistance(double logDistance)
        {
            if (!IsXAxis) return;
            dataPointWidth = logDistance;
        }

        /// <summary>
        /// Clearing MinValue to null makes the next RegisterValue take its value as both the min
        /// and the max.
        /// </summary>
        internal override void InitializeValuesRegistration()
        {
            MinValue = null;
            MaxValue = null;
        }

        internal override void InitializeComputedMinMaxValues()
        {
        }

        internal override void RegisterValue(object val)
        {
            // Values must convert to double; e.g. registering 3, -1 and 7 gives min -1 and max 7.
            double originalVal = Convert.ToDouble(val);
            if (MinValue == null)
            {
                MinValue = originalVal;
                MaxValue = originalVal;
                return;
            }

            MinValue = Math.Min((double)MinValue, originalVal);
            MaxValue = Math.Max((double)MaxValue, originalVal);


        }

        /// <summary>
        /// Converts with the dimension's CultureInfo, so string input is parsed by that culture's
        /// number rules.
        /// </summary>
        internal override object ConvertValue(object source)
        {
            return Convert.ToDouble(source, CultureInfo);
        }


        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.Numeric; }
        }

        internal override double LogicalMin(object coordinate)
        {
            try
            {
                //for x data points logical = value - SomeLogical
                if (IsXAxis)
                {
                    // On X each value covers the width set by
                    // SetMinimumLogicalDataPointDistance, centred on the value.
                    return Convert.ToDouble(coordinate) - this.dataPointWidth / 2.0;
                }
                // Off the X axis a value is a single point, so min and max coincide.
                return Convert.ToDouble(coordinate);
            }
            catch
            {
                // Any conversion failure is rethrown as a plain Exception naming the coordinate
                // and its type.
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a numeric type axis");
            }
        }

        internal override double LogicalMax(object coordinate)
        {
            try
            {
                //for x data points logical = value + SomeLogical
                if (IsXAxis)
                {
                    // E.g. value 10 with a width of 2 spans 9 to 11.
                    return Convert.ToDouble(coordinate) + this.dataPointWidth / 2.0;
                }
                return Convert.ToDouble(coordinate);
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a numeric type axis");
            }
        }

        /// <summary>
        /// Numeric logical coordinates equal the data values, so the value is returned unchanged.
        /// </summary>
        internal override object Logical2Data(double logicalCoordinate)
        {
            return logicalCoordinate;
        }

        /// <summary>
        /// When min equals max, the maximum becomes min + 100, so all values being 5 gives 105. On
        /// non-X axes with useRefValue, the reference value joins the check: values all 5 with
        /// reference 0 span 0..5 and fall through to the base rule.
        /// </summary>
        internal override object SafeMaxValue(object refValue, bool useRefValue)
        {
            double min = Convert.ToDouble(MinValue);
            double max = Convert.ToDouble(MaxValue);
        
            if (!IsXAxis && useRefValue)
            {
            
                max = Math.Max(max, Convert.ToDouble(refValue));
                min = Math.Min(min, Convert.ToDouble(refValue));
            }
            if (max == min)
            {
                return min + 100;
            }
            return base.SafeMaxValue(refValue, useRefValue);
        }

        /// <summary>
        /// Widens the range by a percent of its length, e.g. 10 percent of 0..50 moves the
        /// minimum to -5.
        /// </summary>
        internal override object AdjustMinimumWithPaddingPercent(object minValue, object maxValue, double paddingPercent)
        {
            if (minValue == null || maxValue == null)
                return minValue;
            double min = Convert.ToDouble(minValue);
            double max = Convert.ToDouble(maxValue);
            return min - (max - min) * paddingPercent / 100.0;
        }

        /// <summary>
        /// Mirrors the minimum case, so 10 percent of 0..50 moves the maximum to 55. Null bounds
        /// are returned unchanged.
        /// </summary>
        internal override object AdjustMaximumWithPaddingPercent(object minValue, object maxValue, double paddingPercent)
        {
            if (minValue == null || maxValue == null)
                return maxValue;
            double min = Convert.ToDouble(minValue);
            double max = Convert.ToDouble(maxValue);
            return max + (max - min) * paddingPercent / 100.0;
        }

        internal override string Format(object val, string formatString)
        {
            // An empty format string falls back to the general "G" format.
            if (formatString == "")
            {
                formatString = "G";
            }
            return Convert.ToDouble(val).ToString(formatString, CultureInfo);
        }
    }


    /// <summary>
    /// Each distinct string is placed at the index where it was first registered, and covers the
    /// logical span from that index to the next.
    /// </summary>
    internal class DataDimensionString : DataDimension
    {
        private Collection<string> values = new Collection<string>();

        /// <summary>
        /// The categories in registration order; a category's index is its place on the axis.
        /// </summary>
        internal Collection<string> Values
        {
            get { return this.values; }
        }

        internal override void InitializeValuesRegistration()
        {
            this.values.Clear();
            MinValue = null;
            MaxValue = null;
        }

        internal override void InitializeComputedMinMaxValues()
        {
        }

        internal override object ConvertValue(object source)
        {
            return source == null ? null : source.ToString();
        }
 
        internal override void RegisterValue(object value)
        {
            // MinValue is the first value registered and MaxValue the last newly added distinct
            // value. E.g. registering A, B, A, C gives values A, B, C with min A and max C.
            string sValue = (string)value;
            if (this.values.Count == 0)
            {
                this.MinValue = sValue;
            }
            if (!this.values.Contains(sValue))
            {
                this.values.Add(sValue);
                this.MaxValue = sValue;
            }

        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.String; }
        }


        internal override double LogicalMin(object coordinate)
        {
            try
            {
                // A string that was never registered yields -1; only a non-string coordinate
                // reaches the catch.
                return this.values.IndexOf((string)coordinate);
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a 'string' type axis");
            }
        }

        internal override double LogicalMax(object coordinate)
        {
            // Each category covers one logical unit, so "B" at index 1 spans 1 to 2.
            return this.LogicalMin(coordinate) + 1;
        }

        internal override object Logical2Data(double logicalCoordinate)
        {
            // Flooring maps any point inside a category's unit back to that category, e.g. 2.7
            // gives index 2. Coordinates outside 0..Count-1 give null.
            int ix = (int)Math.Floor(logicalCoordinate);
            if (ix < 0 || ix >= this.values.Count)
            {
                return null;
            }
            return this.values[ix];
        }

        internal override string Format(object val, string formatString)
        {
            // The string is shown as it is, and the format string is ignored.
            return (string)val;
        }

    }

}
