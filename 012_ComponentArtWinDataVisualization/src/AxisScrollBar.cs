/*
 * Keeps an axis's visible range and a resizable scrollbar in step, in both directions.
 * ResizableScrollbarWrapper owns the scrollbar, which runs on a fixed 0..1 scale, and turns its
 * value and viewport size into relative start and end fractions. ChartContextWrapper turns those
 * fractions into logical axis coordinates, writes them to the axis mapping and asks the chart to
 * recompute its ranges; in the other direction it turns data-valued limits into logical ones and
 * moves the thumb. AxisScrollBar sits between them: property callbacks push sizes and data limits
 * into the wrappers, and two flags stop a change from one side echoing back. The chart wrapper is
 * initialized only from CreateVisual with a CoordinateAxisStackPanel context; until then its
 * mapping is null and updates have no effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Common;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// The range properties are typed as object so they can hold data values of whatever kind the
    /// axis dimension uses; they are turned into logical coordinates through the axis mapping.
    /// </summary>
    public class AxisScrollBar : AxisChartAreaMember
    {
        /// <summary>
        /// Both wrappers keep a back reference to this instance, and the scroll wrapper copies the
        /// current Height and Width (16 by default) into the scrollbar as it is built.
        /// </summary>
        public AxisScrollBar()
        {
            scrollWrapper = new ResizableScrollbarWrapper(this);
            chartWrapper = new ChartContextWrapper(this);
        }

        /// <summary>
        /// Thickness of a horizontal scrollbar; for a vertical one the wrapper overwrites the
        /// scrollbar height with the axis length whenever that length is positive.
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(AxisScrollBar), new PropertyMetadata(16d, OnHeightChanged));
        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        private static void OnHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            sb.scrollWrapper.Height = (double)e.NewValue;
        }

        /// <summary>
        /// Thickness of a vertical scrollbar; for a horizontal one the wrapper overwrites the
        /// scrollbar width with the axis length whenever that length is positive.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(AxisScrollBar), new PropertyMetadata(16d, OnWidthChanged));
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        private static void OnWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            sb.scrollWrapper.Width = (double)e.NewValue;
        }

        /// <summary>
        /// Start of the visible data range; the chart wrapper ignores a value equal to the current
        /// one and otherwise recomputes logical positions and moves the thumb.
        /// </summary>
        public static readonly DependencyProperty RangeMinValueProperty =
            DependencyProperty.Register("RangeMinValue", typeof(object), typeof(AxisScrollBar), new PropertyMetadata(OnRangeMinValueChanged));
        public object RangeMinValue
        {
            get { return GetValue(RangeMinValueProperty); }
            set { SetValue(RangeMinValueProperty, value); }
        }

        private static void OnRangeMinValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            sb.chartWrapper.ScrollRangeMin = e.NewValue;
        }

        /// <summary>
        /// End of the visible data range, handled the same way as RangeMinValue.
        /// </summary>
        public static readonly DependencyProperty RangeMaxValueProperty =
            DependencyProperty.Register("RangeMaxValue", typeof(object), typeof(AxisScrollBar), new PropertyMetadata(OnRangeMaxValueChanged));
        public object RangeMaxValue
        {
            get { return GetValue(RangeMaxValueProperty); }
            set { SetValue(RangeMaxValueProperty, value); }
        }

        private static void OnRangeMaxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            sb.chartWrapper.ScrollRangeMax = e.NewValue;
        }

        /// <summary>
        /// Lower end of the scrollable data range; the null default makes the chart wrapper fall
        /// back to the axis mapping's ActualGlobalMinValue.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(object), typeof(AxisScrollBar), new PropertyMetadata(null, OnMinimumChanged));
        public object Minimum
        {
            get { return GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            // The minimum viewport fraction is recomputed after each limit change, since it is
            // derived from the axis's current logical extent.
            sb.chartWrapper.ScrollMin = e.NewValue;
            sb.AdjustMinimumViewportSize();
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(object), typeof(AxisScrollBar), new PropertyMetadata(null, OnMaximumChanged));
        public object Maximum
        {
            get { return GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnMaximumChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisScrollBar sb = (AxisScrollBar)o;
            sb.chartWrapper.ScrollMax = e.NewValue;
            sb.AdjustMinimumViewportSize();
        }

        /// <summary>
        /// Smallest visible extent the user can shrink the viewport to; see
        /// ActualMinLogicalViewportSize for how strings, numbers and null are read.
        /// </summary>
        public static readonly DependencyProperty MinimumViewportSizeProperty =
            DependencyProperty.Register("MinimumViewportSize", typeof(object), typeof(AxisScrollBar), new PropertyMetadata(OnMinimumViewportSizeChanged));

        public object MinimumViewportSize
        {
            get { return GetValue(MinimumViewportSizeProperty); }
            set { SetValue(MinimumViewportSizeProperty, value); }
        }

        private static void OnMinimumViewportSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            
        }

        #region Implementation of AxisChartAreaMember

        /// <summary>
        /// When the mapping has computed limits they replace any scroll limits set through Minimum
        /// and Maximum, and each assignment runs a full chart wrapper update.
        /// </summary>
        public override void CreateVisual(object context)
        {
            coordinateAxisStack = context as CoordinateAxisStackPanel;

            if (AxisMapping.ComputedMaxValue != null)
                chartWrapper.ScrollMax = AxisMapping.ComputedMaxValue;
            if (AxisMapping.ComputedMinValue != null)
                chartWrapper.ScrollMin = AxisMapping.ComputedMinValue;

            // Runs before the context check so the minimum viewport fraction stays current even
            // when no visual is built.
            AdjustMinimumViewportSize();

            // Without a coordinate axis stack the orientation cannot be found, so the visual is
            // emptied and nothing is initialized.
            if (coordinateAxisStack == null)
            {
                Visual.Children.Clear();
                return;
            }
                  
            Initialize();
            // The same scrollbar control, with its event handlers, is reused across calls; it is
            // added only when it is not already the child.
            if (!Visual.Children.Contains(scrollWrapper.Visual))
            {
                Visual.Children.Clear();
                Visual.Children.Add(scrollWrapper.Visual);
            }
        }

        /// <summary>
        /// Re-applies orientation and the current axis length, for example after a resize, without
        /// touching the data limits.
        /// </summary>
        internal override void UpdateVisual()
        {
            scrollWrapper.Initialize(IsHorizontal ? Orientation.Horizontal : Orientation.Vertical, AxisMapping.TargetLength);
            AdjustMinimumViewportSize();

        }

        /// <summary>
        /// Turns the logical visible range into fractions of the scrollable range for the thumb.
        /// Example: scroll limits 0..100 and visible range 20..50 give 0.2..0.5. The chart flag is
        /// cleared meanwhile, so the scrollbar events raised by moving the thumb are not sent back
        /// to the chart.
        /// </summary>
        internal void UpdateLogicalCoordinates(double logicalScrollMin, double logicalScrollMax, double logicalScrollRangeMin, double logicalScrollRangeMax)
        {
            if (toNotifyScrollbarOnChanges)
            {
                toNotifyChartOnChanges = false;
                double range = logicalScrollMax - logicalScrollMin;
                scrollWrapper.HandleRelativeScrollbarRange((logicalScrollRangeMin - logicalScrollMin)/range, (logicalScrollRangeMax-logicalScrollMin)/range);
                toNotifyChartOnChanges = true;
            }
        }

        /// <summary>
        /// Sizes the scrollbar along the axis and makes the visual match it, using the orientation
        /// already worked out by Initialize.
        /// </summary>
        internal override void BuildVisual()
        {
            scrollWrapper.Initialize(IsHorizontal ? Orientation.Horizontal : Orientation.Vertical, AxisMapping.TargetLength);

            if (Visual != null)
            {
                Visual.Width = scrollWrapper.Width;
                Visual.Height = scrollWrapper.Height;
            }
        }

        #endregion Implementation of AxisChartAreaMember

        #region Implementation

        /// <summary>
        /// A vertically stacked axis panel gets a horizontal scrollbar and a horizontal one gets a
        /// vertical scrollbar; the chart wrapper is initialized only on the first call.
        /// </summary>
        private void Initialize()
        {
            IsHorizontal = coordinateAxisStack.Orientation == Orientation.Vertical;
             
            scrollWrapper.Initialize(IsHorizontal ? Orientation.Horizontal : Orientation.Vertical, AxisMapping.TargetLength);

            if (Visual != null)
            {
                Visual.Width = scrollWrapper.Width;
                Visual.Height = scrollWrapper.Height;
            }

            if (!initialized)
            {
                chartWrapper.Initialize();
                initialized = true;
            }
        }

        /// <summary>
        /// Owns the scrollbar control and converts between its 0..1 units and relative fractions.
        /// </summary>
        private ResizableScrollbarWrapper scrollWrapper;
        /// <summary>
        /// Owns the data-valued and logical scroll limits and writes the visible range to the
        /// chart.
        /// </summary>
        private ChartContextWrapper chartWrapper;

        private CoordinateAxisStackPanel coordinateAxisStack;
       
        /// <summary>
        /// Set only through IsHorizontal, so the wrapper's orientation never lags behind it.
        /// </summary>
        private bool isHorizontal;

        private bool initialized = false;

        private bool IsHorizontal
        {
            get { return isHorizontal; }
            set
            {
                isHorizontal = value;
                // The wrapper resizes at once, using the last axis length it was given.
                scrollWrapper.Orientation = isHorizontal ? Orientation.Horizontal : Orientation.Vertical;
            }
        }

        /// <summary>
        /// Cached logical minimum viewport size; written only by AdjustMinimumViewportSize.
        /// </summary>
        private double minimumLogicalViewportSize;

        private double ActualMinLogicalViewportSize
        {
            get
            {
                if (MinimumViewportSize != null)
                {
                    if (MinimumViewportSize is string)
                    {
                        TimeSpan ts;
                        if (AxisMapping.Dimension is DataDimensionDateTime && TimeSpan.TryParse((string) MinimumViewportSize, out ts))
                        {
                            if (!(AxisMapping.Dimension is DataDimensionDateTime))
                                return 0;

                            // The span is converted through two Data2Logical calls, and their
                            // difference is its logical length.
                            DateTime from = DateTime.Now;
                            DateTime till = from + ts;
                            return AxisMapping.Data2Logical(till) - AxisMapping.Data2Logical(from);
                        }
                    }
                    // Strings that did not parse as a TimeSpan, or any string on a non-date axis,
                    // also end up here.
                    double result;
                    try
                    {
                        result = Convert.ToDouble(MinimumViewportSize);
                    }
                    catch
                    {
                        result = 0;
                    }
                    return result;
                }
                else
                {
                    if (AxisMapping.IsYAxis)
                        return 0;

                    return SeriesBase.MinimumLogicalDataDistanceX(Chart.RootSeries)*5;
                }
            }
        }

        /// <summary>
        /// Turns the logical minimum into a fraction of the axis's logical extent. Example: minimum
        /// 10 on an extent of 0..200 gives 0.05, which the wrapper multiplies by its scrollbar
        /// range of 1. When the minimum is 0 or the extent is empty, the wrapper keeps its previous
        /// minimum.
        /// </summary>
        private void AdjustMinimumViewportSize()
        {
            minimumLogicalViewportSize = ActualMinLogicalViewportSize;
            double logicalMinValue = AxisMapping.ActualLogicalMinValue;
            double logicalMaxValue = AxisMapping.ActualLogicalMaxValue;

            if (minimumLogicalViewportSize > 0 && logicalMaxValue>logicalMinValue)
            {
                scrollWrapper.SetMinimumRelativeViewportSize(minimumLogicalViewportSize / (logicalMaxValue - logicalMinValue));
            }
        }

        /// <summary>
        /// Called by the scroll wrapper after the thumb moves; the scrollbar flag is cleared while
        /// the chart updates, so the resulting logical update does not reposition the thumb during
        /// the drag.
        /// </summary>
        private void HandleResizableScrollbarViewport(double relativeRangeStart, double relativeRangeEnd)
        {
            if (toNotifyChartOnChanges)
            {
                toNotifyScrollbarOnChanges = false;
                chartWrapper.HandleRelativeRange(relativeRangeStart, relativeRangeEnd);
                toNotifyScrollbarOnChanges = true;
            }
        }

        /// <summary>
        /// The three trace helpers add a fixed suffix to the message and do nothing while Chart is
        /// null.
        /// </summary>
        private void Trace(string message)
        {
            if (Chart != null)
                Chart.Trace(message+"@@S@@");
        }
      
        private void TraceEnter(string message)
        {
            if (Chart != null)
                Chart.TraceEnter(message+"@@S@@");
        }

        private void TraceExit(string message)
        {
            if (Chart != null)
                Chart.TraceExit(message+"@@S@@");
        }

        /// <summary>
        /// Each flag is false only while a change is being forwarded in the opposite direction.
        /// </summary>
        private bool toNotifyChartOnChanges=true;
        private bool toNotifyScrollbarOnChanges=true;

        #endregion Implementation

        #region Nested classes

        /// <summary>
        /// The scrollbar runs from 0 to 1, so its value and viewport size are already fractions of
        /// the scrollable range. Value and viewport size are cached here, and events that move them
        /// by less than 0.1 percent of the range are ignored.
        /// </summary>
        private class ResizableScrollbarWrapper
        {
            private AxisScrollBar axisScrollBar;

            private ResizableScrollBar scrollBar;

            private double width;
            private double height;

            public Orientation orientation;
            private double length;

            /// <summary>
            /// Last accepted value and viewport size in scrollbar units; the change filters compare
            /// events against these, not against the scrollbar's previous values.
            /// </summary>
            private double value;
            private double viewportSize;
            private double rangeMin;
            private double rangeMax;
            /// <summary>
            /// Minimum viewport in scrollbar units; incoming viewport sizes are raised to it.
            /// </summary>
            private double minimumViewportSize;

            public ResizableScrollbarWrapper(AxisScrollBar axisScrollBar)
            {
                this.axisScrollBar = axisScrollBar;
                scrollBar = new ResizableScrollBar();
                scrollBar.SmallChangeVisibility = Visibility.Visible;
                scrollBar.SmallChangeVisibility = Visibility.Collapsed;
               
                Height = axisScrollBar.Height;
                Width = axisScrollBar.Width;

                // Fixed 0..1 scale; the data range is never written to the scrollbar itself.
                scrollBar.Minimum = 0;
                scrollBar.Maximum = 1;
                scrollBar.ViewportSize=0.1;
                scrollBar.Value = 0;
                scrollBar.IsEnabled = true;


                // Only value and viewport changes reach the chart; the mouse and size handlers
                // affect popups and layout.
                scrollBar.ViewportSizeChanged += scrollBar_ViewportSizeChanged;
                scrollBar.ValueChanged += scrollBar_ValueChanged;
                scrollBar.MouseEnter += scrollBar_MouseEnter;
                scrollBar.SizeChanged += scrollBar_SizeChanged;
            }

            public FrameworkElement Visual
            {
                get { return scrollBar; }
            }

            public double Height
            {
                get { return height; }
                set 
                {
                    height = value;
                    scrollBar.Height = value;
                }
            }

            public double Width
            {
                get { return width; }
                set 
                {
                    width = value;
                    scrollBar.Width = value;
                }
            }

            /// <summary>
            /// Hides the chart's popups as soon as the pointer enters the scrollbar.
            /// </summary>
            private void scrollBar_MouseEnter(object sender, MouseEventArgs e)
            {
                if (axisScrollBar.Axis != null && axisScrollBar.Axis.Chart != null)
                    axisScrollBar.Axis.Chart.HideAllPopupsNow();
            }

            /// <summary>
            /// In vertical orientation, if layout gives the scrollbar a width other than the
            /// configured Width it is reset. The reset is queued with BeginInvoke, so it runs after
            /// the current size-change handling instead of inside it.
            /// </summary>
            private void scrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                if (scrollBar.Orientation == Orientation.Vertical)
                {
                    if (e.NewSize.Width != axisScrollBar.Width)
                    {
                        axisScrollBar.Dispatcher.BeginInvoke(new Action(() =>
                                                                            {
                                                                                scrollBar.Width = axisScrollBar.Width;
                                                                            }
                            ));
                    }
                }
            }

            /// <summary>
            /// The change is measured against the last accepted value, relative to Maximum (1).
            /// Example: 0.2500 to 0.2505 is ignored, 0.25 to 0.26 is passed on. Because the cache
            /// updates only on acceptance, many small steps add up until one crosses the threshold.
            /// </summary>
            private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                if (Math.Abs((this.value - e.NewValue) / scrollBar.Maximum) > 0.001)
                {
                    Trace("Scrollbar value changed: "+this.value.ToString("0.0000")+" --> "+e.NewValue.ToString("0.0000"));
                    this.value = e.NewValue;
                    ComputeResizableScrollbarRangeAndNotifyAxisScrollBar();
                }
                else
                    Trace("Scrollbar value changed: " + this.value.ToString("0.0000") + " --> " +
                          e.NewValue.ToString("0.0000")+" IGNORED");
            }

            /// <summary>
            /// The incoming size is first raised to the minimum. Example: with a minimum of 0.05, a
            /// size of 0.02 is treated as 0.05. Only the cached size is corrected; the scrollbar's
            /// own ViewportSize is left as it came in.
            /// </summary>
            private void scrollBar_ViewportSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                double vps = Math.Max(minimumViewportSize, e.NewValue);
                if (Math.Abs((this.viewportSize - vps) / scrollBar.Maximum) > 0.001)
                {
                    Trace("Scrollbar viewport changed: " + this.viewportSize.ToString("0.0000") + " --> " +
                          e.NewValue.ToString("0.0000")+" Corrected to "+vps.ToString("0.0000"));
                    this.viewportSize = vps;
                    ComputeResizableScrollbarRangeAndNotifyAxisScrollBar();
                }
                else
                    Trace("Scrollbar viewport changed: " + this.viewportSize.ToString("0.0000") + " --> " +
                          e.NewValue.ToString("0.0000") + " IGNORED");
            }

            /// <summary>
            /// Value 0 puts the window at the start of the range and value 1 puts its end at
            /// Maximum. Example: value 0.6 and viewport 0.2 give offset 0.6 and a window of
            /// 0.48..0.68. A vertical scrollbar has its Minimum at the top, so the fractions are
            /// mirrored (0.48..0.68 becomes 0.32..0.52). An empty or inverted range reports the
            /// whole axis, 0..1.
            /// </summary>
            private void ComputeResizableScrollbarRangeAndNotifyAxisScrollBar()
            {
                double range = scrollBar.Maximum - scrollBar.Minimum;
                if (range <= 0)
                {
                    rangeMin = scrollBar.Minimum;
                    rangeMax = scrollBar.Maximum;
                    axisScrollBar.HandleResizableScrollbarViewport(0, 1);
                }
                else
                {
                    double offset = ((double) scrollBar.Value - scrollBar.Minimum)/range;
                    rangeMin = scrollBar.Value - offset*viewportSize;
                    rangeMax = rangeMin + viewportSize;
            
                    double relativeRangeMin = (rangeMin-scrollBar.Minimum)/range;
                    double relativeRangeMax = (rangeMax-scrollBar.Minimum)/range;

                    if (scrollBar.Orientation == Orientation.Vertical)
                    {
                        double t = relativeRangeMin;
                        relativeRangeMin = 1 - relativeRangeMax;
                        relativeRangeMax = 1 - t;
                    }

                    Trace("Scrollbar relative viewport: "+relativeRangeMin.ToString("0.000")+" -- "+relativeRangeMax.ToString("0.000"));

                    axisScrollBar.HandleResizableScrollbarViewport(relativeRangeMin, relativeRangeMax);
                }
            }

            private void Trace(string msg)
            {
                if (axisScrollBar.Chart != null)
                    axisScrollBar.Chart.Trace(msg);
            }

            /// <summary>
            /// Setting Orientation already resizes using the old length; the resize is repeated
            /// once the new length is stored.
            /// </summary>
            public void Initialize(Orientation orientation, double length)
            {
                Orientation = orientation;
                this.length = length;
                AdjustSizeToOrientation();
            }

            /// <summary>
            /// A length of 0 or less, as before the first layout pass, leaves the size unchanged;
            /// otherwise only the size along the axis is set, and the other one keeps the Height or
            /// Width thickness.
            /// </summary>
            private void AdjustSizeToOrientation()
            {
                if (length > 0)
                {
                    if (Orientation == Orientation.Horizontal)
                    {
                        scrollBar.Orientation = Orientation.Horizontal;
                        scrollBar.HorizontalAlignment = HorizontalAlignment.Left;
                        Width = length;
                    }
                    else
                    {
                        scrollBar.Orientation = Orientation.Vertical;
                        scrollBar.VerticalAlignment = VerticalAlignment.Top;
                        scrollBar.HorizontalAlignment = HorizontalAlignment.Left;
                        Height = length;
                    }

                }
            }

            /// <summary>
            /// Inverse of ComputeResizableScrollbarRangeAndNotifyAxisScrollBar. Example: horizontal
            /// fractions 0.48..0.68 give viewport 0.2, free space 0.8, offset 0.48 / 0.8 = 0.6 and
            /// value 0.6. A viewport as large as the whole range shows everything with the value at
            /// Minimum.
            /// </summary>
            internal void HandleRelativeScrollbarRange(double relativeRangeMin, double relativeRangeMax)
            {
                if (scrollBar.Orientation == Orientation.Vertical)
                {
                    double t = relativeRangeMin;
                    relativeRangeMin = 1 - relativeRangeMax;
                    relativeRangeMax = 1 - t;
                }

                double range = scrollBar.Maximum - scrollBar.Minimum;
                if (range > 0)
                {
                    double newRangeMin = relativeRangeMin*range + scrollBar.Minimum;
                    double newRangeMax = relativeRangeMax*range + scrollBar.Minimum;
                    double newViewportSize = newRangeMax - newRangeMin;


                    double newMaxMinusNewViewportSize = (scrollBar.Maximum - scrollBar.Minimum) - newViewportSize;
                    double newValue;
                    if (newMaxMinusNewViewportSize <= 0)
                    {
                        newViewportSize = (scrollBar.Maximum - scrollBar.Minimum);
                        newValue = scrollBar.Minimum;
                    }
                    else
                    {
                        double newOffset = (newRangeMin - scrollBar.Minimum)/newMaxMinusNewViewportSize;
                        newValue = newOffset*scrollBar.Maximum + (1 - newOffset)*scrollBar.Minimum;
                    }

                    double ccValue = Math.Abs((newValue - this.value) / range);
                    double ccViewport = Math.Abs((newViewportSize - this.viewportSize) / range);
                    
                    // Cached fields are updated before the scrollbar properties, so the change
                    // events the scrollbar then raises find no difference and are ignored.
                    if (ccValue > 0.001 || ccViewport > 0.001)
                    {
                        this.value = newValue;
                        this.viewportSize = newViewportSize;

                        this.rangeMin = newRangeMin;
                        this.rangeMax = newRangeMax;

                        scrollBar.Value = value;
                        scrollBar.ViewportSize = viewportSize;
                    }
                }
            }

            /// <summary>
            /// Setting the orientation resizes the scrollbar at once.
            /// </summary>
            public Orientation Orientation
            {
                get { return orientation; }
                set
                {
                    orientation = value;
                    AdjustSizeToOrientation();
                }
            }

            /// <summary>
            /// Converts the relative minimum into scrollbar units; with the 0..1 scale the number
            /// is unchanged. It applies only to later viewport changes.
            /// </summary>
            public void SetMinimumRelativeViewportSize(double mrvps)
            {
                minimumViewportSize = (scrollBar.Maximum-scrollBar.Minimum) * mrvps;
            }
        }

        /// <summary>
        /// Holds the scroll limits and visible range both as data values and as logical
        /// coordinates. The code treats Data2Logical(v, 0) and Data2Logical(v, 1) as the lower and
        /// upper logical edges of a data value v.
        /// </summary>
        private class ChartContextWrapper
        {
            /// <summary>
            /// Relative changes smaller than this in both ends are ignored by HandleRelativeRange.
            /// </summary>
            double eps = 0.001;

            private readonly AxisScrollBar axisScrollBar;

            private XYChart xyChart;
            private Axis axis;
            private AxisCoordinatesMapping axisMapping;

            /// <summary>
            /// Resolved scroll limits, after null ones have fallen back to the axis's global
            /// limits.
            /// </summary>
            private object minimum;
            private object maximum;
            private double logicalScrollMin;
            private double logicalScrollRangeMin;
            private double logicalScrollRangeMax;
            private double logicalScrollMax;
            private object scrollMin;
            private object scrollMax;
            private object scrollRangeMin;
            private object scrollRangeMax;

            public ChartContextWrapper(AxisScrollBar axisScrollBar)
            {
                this.axisScrollBar = axisScrollBar;
            }

            /// <summary>
            /// A logical range end is recomputed from its data value only when it has left that
            /// value's logical span, so a position inside the span is kept and not snapped to an
            /// edge. Any exception ends the update without effect, including the one raised while
            /// the mapping is still null.
            /// </summary>
            private void UpdateAxisScrollBar()
            {
                try
                {
                    UpdateScrollMinMax();

                    if (!LogicalValueInLogicalRange(logicalScrollRangeMin, scrollRangeMin))
                        logicalScrollRangeMin = axisMapping.Data2Logical(scrollRangeMin, 0);

                    if (!LogicalValueInLogicalRange(logicalScrollRangeMax, scrollRangeMax))
                        logicalScrollRangeMax = axisMapping.Data2Logical(scrollRangeMax, 1);

                    axisScrollBar.UpdateLogicalCoordinates(logicalScrollMin, logicalScrollMax, logicalScrollRangeMin, logicalScrollRangeMax);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Null scroll limits fall back to the axis's global limits. Range ends are filled only
            /// while null, first from the axis MinValue or MaxValue and then from the resolved
            /// limits, so a value set explicitly persists.
            /// </summary>
            private void UpdateScrollMinMax()
            {
                if (axisMapping == null)
                    return;

                minimum = ScrollMin;
                if (minimum == null)
                    minimum = axisMapping.ActualGlobalMinValue;
                logicalScrollMin = axisMapping.Data2Logical(minimum, 0);

                maximum = ScrollMax;
                if (maximum == null)
                    maximum = axisMapping.ActualGlobalMaxValue;
                logicalScrollMax = axisMapping.Data2Logical(maximum, 1);

                if (scrollRangeMin == null)
                    scrollRangeMin = axisMapping.MinValue;
                if (scrollRangeMin == null)
                    scrollRangeMin = minimum;
                
                if (scrollRangeMax == null)
                    scrollRangeMax = axisMapping.MaxValue;
                if (scrollRangeMax == null)
                    scrollRangeMax = maximum;
            }

            private bool LogicalValueInLogicalRange(double logical, object value)
            {
                return axisMapping.Data2Logical(value, 0) <= logical && logical<= axisMapping.Data2Logical(value, 1);
            }

            /// <summary>
            /// Unlike the range setters, an equal value still runs a full update.
            /// </summary>
            public object ScrollMin
            {
                get { return scrollMin; }
                set
                {
                    scrollMin = value;

                    UpdateAxisScrollBar();
                }
            }

            public object ScrollMax
            {
                get { return scrollMax; }
                set
                {
                    scrollMax = value;
                    UpdateAxisScrollBar();
                }
            }

            /// <summary>
            /// The update runs only for a different value: doubles are compared numerically and
            /// anything else with Object.Equals, so setting the current value does nothing.
            /// </summary>
            public object ScrollRangeMin
            {
                get { return scrollRangeMin; }
                set
                {
                    bool t = true;
                    if (value is double && scrollRangeMin is double)
                        t = ((double) value) != (double) scrollRangeMin;
                    else
                        t = !Object.Equals(scrollRangeMin, value);
                        
                    if (t)
                    {
                        this.scrollRangeMin = value;
                        UpdateAxisScrollBar();
                    }
                }
            }

            public object ScrollRangeMax
            {
                get { return scrollRangeMax; }
                set
                {
                    bool t = true;
                    if (value is double && scrollRangeMax is double)
                        t = ((double)value) != (double)scrollRangeMax;
                    else
                        t = !Object.Equals(scrollRangeMax, value);
                    if (t)
                    {
                        this.scrollRangeMax = value;
                        UpdateAxisScrollBar();
                    }
                }
            }

            /// <summary>
            /// Does nothing unless there is an axis and the chart is an XYChart; otherwise it puts
            /// the axis into scrolling mode and runs the first update.
            /// </summary>
            public void Initialize()
            {
                axis = axisScrollBar.Axis;
                xyChart = axisScrollBar.Chart as XYChart;
                if (axis == null || xyChart == null)
                    return;

                axisMapping = axis.AxisMapping;
                axis.InScrollingMode = true;

                UpdateAxisScrollBar();
            }

            /// <summary>
            /// The old fractions come from the limits before UpdateScrollMinMax refreshes them.
            /// Example: limits 0..100 and fractions 0.2..0.5 give a logical range of 20..50.
            /// Changes within eps at both ends, or empty limits, leave the chart alone.
            /// </summary>
            public void HandleRelativeRange(double relativeRangeMin, double relativeRangeMax)
            {
                if (logicalScrollMin >= logicalScrollMax)
                    return;

                if (xyChart != null)
                    xyChart.Trace("ChartContextWrapper.HandleRelativeRange("+Math.Round(relativeRangeMin, 4)+ ","+ Math.Round(relativeRangeMax, 4)+")");

                double oldRelativeMin = (logicalScrollRangeMin - logicalScrollMin)/(logicalScrollMax - logicalScrollMin);
                double oldRelativeMax = (logicalScrollRangeMax - logicalScrollMin)/(logicalScrollMax - logicalScrollMin);

                if (Math.Abs(relativeRangeMin - oldRelativeMin) < eps && Math.Abs(relativeRangeMax - oldRelativeMax) < eps)
                    return;

                UpdateScrollMinMax();

                logicalScrollRangeMin = relativeRangeMin * logicalScrollMax + (1-relativeRangeMin) * logicalScrollMin;
                logicalScrollRangeMax = relativeRangeMax * logicalScrollMax + (1-relativeRangeMax) * logicalScrollMin;

                if (xyChart != null)
                    xyChart.Trace("ChartContextWrapper: ActualLogicalMinMaxValues [" + axisMapping.ActualLogicalMinValue + " -- " + axisMapping.ActualLogicalMaxValue + "] -- > [" +
                                logicalScrollRangeMin + " -- " + logicalScrollRangeMax + "]");

                axisMapping.ActualLogicalMaxValue = logicalScrollRangeMax;
                axisMapping.ActualLogicalMinValue = logicalScrollRangeMin;
                
                // The data-valued range end is replaced only when the new logical position has
                // left its span. The field is written directly, not through the property, so no
                // update runs to move the thumb back during its own drag.
                if (logicalScrollRangeMin < axisMapping.Data2Logical(ScrollRangeMin, 0) ||
                    logicalScrollRangeMin > axisMapping.Data2Logical(ScrollRangeMin, 1))
                {
                    scrollRangeMin = axisMapping.Dimension.Logical2Data(logicalScrollRangeMin);
                    // Only the axis whose Id is "XAxis" reports the new range to the chart's
                    // XRangeStart and XRangeEnd.
                    if (axis.Id == "XAxis")
                        xyChart.XRangeStart = ScrollRangeMin;
                }
                if (logicalScrollRangeMax < axisMapping.Data2Logical(ScrollRangeMax, 0) ||
                    logicalScrollRangeMax > axisMapping.Data2Logical(ScrollRangeMax, 1))
                {
                    scrollRangeMax = axisMapping.Dimension.Logical2Data(logicalScrollRangeMax);
                    if (axis.Id == "XAxis")
                        xyChart.XRangeEnd = ScrollRangeMax;
                }

                // Makes the chart recompute its coordinate ranges from the mapping values just
                // written.
                xyChart.InvalidateCoordinateRanges("Scroll values changed " + axis.Id+" Logical Range = "+Math.Round(logicalScrollRangeMin, 2)+" - "+Math.Round(logicalScrollRangeMax, 2));
            }
        }
        #endregion Nested classes
    }
}
