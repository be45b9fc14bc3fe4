/*
 * Keeps a horizontal ResizableScrollBar and a chart axis's visible range in step, in both
 * directions. BindToChart subscribes to the chart's ChartVisualUpdated event. Each update reads
 * the axis's global and visible logical ranges, maps them onto the bar's Minimum, Maximum, Value
 * and ViewportSize, and enables handling. Moving or resizing the thumb then passes through
 * OnValueChanged or OnViewportSizeChanged to HandleChange, which turns the bar position back into
 * a visible range for the axis mapping and the chart. SetSBFromChartLogicalRanges and
 * GetChartLogicalRangeFromSB are inverses of each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class XAxisScrollBar : ContentControl
    {
        /// <summary>
        /// Value and VPSize hold the last known bar position and viewport size in the axis's
        /// logical units; both the bar's events and SetSBFromChartLogicalRanges write them.
        /// </summary>
        private ResizableScrollBar SB;
        double Value;
        double VPSize;
        /// <summary>
        /// Values last passed on to HandleChange; NaN means nothing has been handled yet, so the
        /// first event always goes through.
        /// </summary>
        double lastValueHandled = double.NaN, lastVPSizeHandled = double.NaN;
        /// <summary>
        /// Bar changes smaller than tol, in logical units, are ignored.
        /// </summary>
        double tol = 0.001;
        private Axis axis;
        private AxisCoordinatesMapping mapping;
        private double globalMin, globalMax, visibleMin, visibleMax;
        /// <summary>
        /// False until the first chart update has synchronized the bar, so bar events raised before
        /// then do not touch the mapping; it stays true afterwards.
        /// </summary>
        private bool handlingEnabled;
        /// <summary>
        /// Recomputed on every chart update as one two-thousandth of the global logical range, for
        /// example 0.05 for a range from 0 to 100.
        /// </summary>
        private double tolerance;
        public XAxisScrollBar()
        {
            this.SB = new ResizableScrollBar();
            this.Content = SB;
            SB.Orientation = System.Windows.Controls.Orientation.Horizontal;
            this.Loaded += new RoutedEventHandler(XAxisScrollBar_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(XAxisScrollBar_SizeChanged);

            this.SB.SmallChangeVisibility = Visibility.Visible;
            this.SB.SmallChangeVisibility = Visibility.Collapsed;
            this.SB.ViewportSizeChanged += new RoutedPropertyChangedEventHandler<double>(SB_ViewportSizeChanged);
            this.SB.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SB_ValueChanged);

        }

        /// <summary>
        /// The bar fills the width and leaves 16 pixels of height free, never going below 1: a
        /// height of 30 gives 14, and a height of 10 gives 1.
        /// </summary>
        void XAxisScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SB.Width = e.NewSize.Width;
            this.SB.Height = Math.Max(1, e.NewSize.Height - 16);
        }

        public string AxisName
        {
            get { return (string)GetValue(AxisNameProperty); }
            set { SetValue(AxisNameProperty, value); }
        }

        public static readonly DependencyProperty AxisNameProperty =
            DependencyProperty.Register("AxisName", typeof(string), typeof(XAxisScrollBar),
                new PropertyMetadata("XAxis", OnAxisNameChanged));

        /// <summary>
        /// A new AxisName or Chart subscribes to the chart's update event; the axis itself is
        /// looked up by name on each update.
        /// </summary>
        private static void OnAxisNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var obj = (XAxisScrollBar)o;
            obj.BindToChart();
        }

        public XYChart Chart
        {
            get { return (XYChart)GetValue(ChartProperty); }
            set { SetValue(ChartProperty, value); }
        }

        public static readonly DependencyProperty ChartProperty =
            DependencyProperty.Register("Chart", typeof(XYChart), typeof(XAxisScrollBar),
                new PropertyMetadata(null, OnChartChanged));

        private static void OnChartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var obj = (XAxisScrollBar)o;
            var oldChart = e.OldValue as XYChart;
            if (oldChart != null)
                oldChart.ChartVisualUpdated -= new EventHandler<EventArgs>(obj.Chart_DataStructureCreated);
            obj.BindToChart();
        }
        void SB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.OnValueChanged(e.NewValue);
        }

        void SB_ViewportSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.OnViewportSizeChanged(e.NewValue);
        }

        /// <summary>
        /// Stores the new value, but calls HandleChange only when it differs from the last handled
        /// value by more than tol; for example, 25.0 after 25.0004 is dropped.
        /// </summary>
        void OnValueChanged(double newValue)
        {
            this.Value = newValue;
            if (double.IsNaN(this.lastValueHandled) || Math.Abs(this.Value - this.lastValueHandled) > this.tol)
            {
                this.lastValueHandled = this.Value;
                HandleChange();
            }

        }
        void OnViewportSizeChanged(double newValue)
        {
            this.VPSize = newValue;
            if (double.IsNaN(this.lastVPSizeHandled) || Math.Abs(this.VPSize - this.lastVPSizeHandled) > this.tol)
            {
                this.lastVPSizeHandled = this.VPSize;
                HandleChange();
            }
        }
        private void XAxisScrollBar_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Returns without subscribing when Chart is null.
        /// </summary>
        private void BindToChart()
        {
            if (this.Chart == null)
                return;
            this.Chart.ChartVisualUpdated -= new EventHandler<EventArgs>(Chart_DataStructureCreated);
            this.Chart.ChartVisualUpdated += new EventHandler<EventArgs>(Chart_DataStructureCreated);

        }
        /// <summary>
        /// Reads the global range through the two-argument Data2Logical, with 0 for the lower bound
        /// and 1 for the upper, and reads the visible range from the mapping.
        /// </summary>
        private void Chart_DataStructureCreated(object sender, EventArgs e)
        {
            axis = this.Chart.Axes[AxisName];
            if (axis == null)
                return;
            mapping = axis.AxisMapping;
            globalMin = mapping.Data2Logical(mapping.ActualGlobalMinValue, 0);
            globalMax = mapping.Data2Logical(mapping.ActualGlobalMaxValue, 1);
            tolerance = (globalMax - globalMin) / 2000;

            visibleMin = mapping.ActualLogicalMinValue;
            visibleMax = mapping.ActualLogicalMaxValue;
            // Minimum and Maximum are written only when they have changed.
            if (this.SB.Minimum != globalMin || this.SB.Maximum != globalMax)
            { this.SB.Minimum = globalMin; this.SB.Maximum = globalMax; }
            // Derives Value and VPSize from the visible range; they are pushed into the bar only
            // where they differ from it by more than tolerance.
            SetSBFromChartLogicalRanges(visibleMin, visibleMax);

            if (Math.Abs(this.SB.Value - this.Value) > tolerance)
                this.SB.Value = this.Value;
            if (Math.Abs(this.SB.ViewportSize - this.VPSize) > tolerance)
                this.SB.ViewportSize = this.VPSize;

            this.handlingEnabled = true;
        }

        void HandleVPSizeChange()
        {
            if (this.mapping != null && this.handlingEnabled)
            {
                this.mapping.ActualLogicalMinValue = this.Value;
                this.mapping.ActualLogicalMaxValue = this.Value + this.VPSize;
                this.Chart.InvalidateCoordinateRanges("Scrolling");
            }
        }
        void HandleValueChange()
        {
            if (this.mapping != null && this.handlingEnabled)
            {
                this.mapping.ActualLogicalMinValue = this.Value;
                this.mapping.ActualLogicalMaxValue = this.Value + this.VPSize;
                this.Chart.InvalidateCoordinateRanges("Scrolling");
            }

        }

        /// <summary>
        /// Turns the bar's Value and VPSize into a visible logical range and stores it on the
        /// mapping, then notifies the chart. For the axis named XAxis the range is converted to
        /// data values and passed to SetXRange; for any other axis the coordinate ranges are
        /// invalidated.
        /// </summary>
        void HandleChange()
        {
            if (this.mapping != null && this.handlingEnabled)
            {
                double logicalChartMinValue = Value;
                double logicalChartMaxValue = Value + VPSize;
                this.GetChartLogicalRangeFromSB(out logicalChartMinValue, out logicalChartMaxValue);
                this.mapping.ActualLogicalMinValue = logicalChartMinValue;
                this.mapping.ActualLogicalMaxValue = logicalChartMaxValue;

                if (this.AxisName == "XAxis")
                {
                    object minVal = mapping.Dimension.Logical2Data(logicalChartMinValue);
                    object maxVal = mapping.Dimension.Logical2Data(logicalChartMaxValue);

                    this.Chart.SetXRange(minVal, maxVal);
                }
                else
                {

                    this.Chart.InvalidateCoordinateRanges("Scrolling");
                }
            }
        }

        /// <summary>
        /// Solves the inverse of GetChartLogicalRangeFromSB for Value, with the viewport size equal
        /// to the visible range. Example: global 0 to 100 and visible 20 to 40 give VPSize 20 and
        /// Value (20·100 − 0·20)/(100 − 20) = 25. When the visible range covers the whole global
        /// range, Value is pinned to globalMin, which also keeps the divisor positive.
        /// </summary>
        void SetSBFromChartLogicalRanges(double visibleMin, double visibleMax)
        {
            double globalRange = globalMax - globalMin;
            double visibleRange = visibleMax - visibleMin;
            this.VPSize = visibleRange;
            if (visibleRange >= globalRange)
            {
                this.Value = globalMin; return;
            }
            this.Value = (visibleMin * globalRange - globalMin * visibleRange) / (globalRange - visibleRange);
        }

        /// <summary>
        /// Value spans the whole global range, while the window can only start between globalMin
        /// and globalMax minus VPSize, so the start is Value minus its relative position times
        /// VPSize. Example: global 0 to 100, Value 25 and VPSize 20 give relative position 0.25, a
        /// minimum of 20 and a maximum of 40. Value 100 gives 80 to 100.
        /// </summary>
        void GetChartLogicalRangeFromSB(out double logicalChartMinValue, out double logicalChartMaxValue)
        {
            double relativePosition = (Value - globalMin) / (globalMax - globalMin);
            logicalChartMinValue = Value - relativePosition * VPSize;
            logicalChartMaxValue = logicalChartMinValue + VPSize;
        }
    }
}
