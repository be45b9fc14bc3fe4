/*
 * Holds what a chart passes to the label of one axis range: its start and end, raw and formatted,
 * the series it belongs to, and its position among the ranges.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Common;



namespace ComponentArt.Win.DataVisualization.Charting
{
    public class AxisLabelContext
    {
        public object RangeStart { get; internal set; }

        public object FormattedStartValue { get; internal set; }

        public object RangeEnd { get; internal set; }

        public object FormattedEndValue { get; internal set; }

        public CompositeSeries Series { get; internal set; }

        /// <summary>
        /// Compare with LastIndex to detect the final range; both setters are internal, so labels
        /// only read these values.
        /// </summary>
        public int Index { get; internal set; }

        public int LastIndex { get; internal set; }
    }
}
