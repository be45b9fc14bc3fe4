/*
 * Maps numeric Y values to pixels along one axis. The range is the union of the latest extents
 * reported by each sender. Each sender's most recent minimum and maximum are kept under that
 * sender as key, so a repeat report replaces its earlier range and the union can shrink as well as
 * grow. Senders that implement IHandlesYRangeChange are notified whenever the union changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Maps the Y axis of microchart data coordinates to screen pixels, using the combined range
    /// reported by all senders.
    /// </summary>
    public class YAxisMapping
    {
        /// <summary>
        /// Latest [minimum, maximum] pair reported by each sender.
        /// </summary>
        Dictionary<Object, double[]> senders = new Dictionary<object, double[]>();

        internal YAxisMapping()
        {
            Minimum = 0;
            Maximum = 1;
            IsAxisHorizontal = false;
        }

        /// <summary>
        /// Forgets every reported range, but Minimum and Maximum keep their values until the next
        /// ReportRange.
        /// </summary>
        public void InitializeYRange()
        {
            senders.Clear();
        }


        public bool IsAxisHorizontal { get; set; }
        public double AxisLength { get; set; }

        internal double Minimum { get; set; }
        internal double Maximum { get; set; }

        internal double Padding0 { get; set; }
        internal double Padding1 { get; set; }
        internal double Pixel(double yCoordinate)
        {
            double eff = AxisLength - Padding0 - Padding1;
            // Example: range 0 to 50, AxisLength 40, no padding, y=10. This gives 8, and a
            // vertical axis flips it to 32, so larger values are drawn higher up.
            double range = Maximum - Minimum;
            double y = range == 0 ? eff / 2 : (yCoordinate - Minimum) / range * eff; ;
            if (!IsAxisHorizontal) y = eff - y;
            return (y + Padding0);
        }

        internal void ReportRange(object sender, double yLogMinimum, double yLogMaximum)
        {
            {
                bool change = false;

                double[] o;
                if (!senders.TryGetValue(sender, out o))
                {
                    o = new double[] { yLogMinimum, yLogMaximum };
                    senders.Add(sender, o);
                }
                else
                {
                    senders[sender] = new double[] { yLogMinimum, yLogMaximum };
                }

                // The union is rebuilt from every stored pair on each report. Example: A reports 0
                // to 5 and B reports -2 to 3, giving -2 to 5; if A then reports 1 to 4, the union
                // becomes -2 to 4.
                double min = double.MaxValue;
                double max = double.MinValue;
                foreach (var v in senders.Values)
                {
                    min = Math.Min(min, v[0]);
                    max = Math.Max(max, v[1]);
                }
                if (min != Minimum || max != Maximum)
                {
                    change = true;
                    Minimum = min;
                    Maximum = max;
                }

                // All senders hear of the change, including the one that reported it.
                if (change)
                    foreach (var s in senders.Keys)
                    {
                        if (s is IHandlesYRangeChange)
                            (s as IHandlesYRangeChange).HandleYRangeChange(Minimum,Maximum);
                    }
                    
            }
        }
    }
}
