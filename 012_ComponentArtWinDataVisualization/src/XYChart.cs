/*
 * Builds a WPF XY chart control on ChartBase. Each dependency property's change callback copies
 * the new value into a shared collaborator (RootSeries, ChartAreasManager or CoordinatesMapping)
 * and then asks for a visual redraw, a coordinate-range recalculation or a series-and-visual
 * invalidation, depending on what the value affects. The X range flows from the user-set
 * XRangeStart/XRangeEnd into ActualXRangeStart/ActualXRangeEnd. Those fall back to the X axis
 * bounds when null, and from there the range reaches the chart areas manager and the logical axis
 * mapping. Hover events from the coordinate system drive an optional X-coordinate popup, created
 * lazily on load or when enabled. The companion collection holds the main-area children and
 * mirrors every insert and removal into the main chart area's members, the root series' sub-series
 * and the visual tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// XY / Cartesian chart.
    /// </summary>
    [System.Windows.Markup.ContentProperty("XYChartMainArea")]
    public class XYChart : ChartBase
    {
        /// <summary>
        /// Wires the chart's collaborators to their starting state and hooks the load and hover
        /// events; no data or layout work happens here.
        /// </summary>
        public XYChart()
        {
            // The ContentProperty attribute sends XAML child elements into XYChartMainArea, so the
            // collection must exist before markup content is added to it.
            XYChartMainArea = new XYMainChartAreaMemberCollection(this);
            RootSeries.SetChartKind(XYChartKind.Rectangle);
            ActualHighlightXCoordinateOnHover = false;

            // A property-changed callback does not run for a registered default, so the 3D flags
            // are seeded here from Is3D (false unless a value was already applied).
            InternalIs3D = Is3D;
            CoordinatesMapping.Is3D = Is3D;

            // Matches the registered default of DefaultCoordinateSystemFrameVisible (true),
            // because its callback never runs for the default value.
            ChartAreasManager.DefaultCoordinateSystemFrameVisible = true;

            // Loaded runs after markup has been applied, so a popup flag or axes declared in XAML
            // are already present when the handler runs.
            Loaded += new RoutedEventHandler(XYChart_Loaded);

            // X-coordinate popup handling
            MouseHoverOverCoordinateSystem += new EventHandler<CoordinateSystemPointEventArgs>(XYChart_MouseHoverOverCoordinateSystem);
            // Paired with the hover handler: the popup is shown while the pointer moves over the
            // coordinate system and hidden when it leaves.
            MouseLeaveCoordinateSystem += new EventHandler<EventArgs>(XYChart_MouseLeaveCoordinateSystem);
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example after the control is removed from and
        /// re-added to the tree, so this handler only creates the popup when none exists.
        /// </summary>
        private void XYChart_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps a popup that the user assigned, or that
            // OnEnableXCoordinatePopupChanged already created, instead of replacing it.
            if (EnableXCoordinatePopup && XCoordinatePopup == null)
            {
                XCoordinatePopup = new XCoordinatePopup();
            }

            // Runs after markup-declared axes have been added to the Axes collection, which is the
            // manager's AllAxes.
            Axes.CombineSameNameAxes();
        }

        /// <summary>
        /// Defines how the data from multiple series is composed:
        /// - Default: series are overlaid on top of each other in the same area
        /// - StackedByPoint : for each X value, the series values (Y values) are stacked
        /// - SideBySide : for each X value, the series values (Y values) are displayed side by side
        /// </summary>
        public CompositionKind CompositionKind
        {
            get { return (CompositionKind)GetValue(CompositionKindProperty); }
            set { SetValue(CompositionKindProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CompositionKind.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CompositionKindProperty =
            DependencyProperty.Register("CompositionKind", typeof(CompositionKind), typeof(XYChart), new PropertyMetadata(CompositionKind.SideBySide, OnCompositionKindChanged));

        /// <summary>
        /// The root series keeps its own copy of the composition, so the new value is copied there
        /// and both the series and the visual are invalidated, not just the visual.
        /// </summary>
        private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.RootSeries.CompositionKind = (CompositionKind)e.NewValue;
            c.InvalidateSeriesAndChartVisual("OnCompositionKindChanged");
        }

        /// <summary>
        /// Gets or sets whether to show the chart in 3D.
        /// </summary>
        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set { SetValue(Is3DProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Is3D.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty Is3DProperty =
            DependencyProperty.Register("Is3D", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnIs3DChanged));

        /// <summary>
        /// Only InternalIs3D is updated here; unlike the other callbacks, this one requests no
        /// invalidation itself.
        /// </summary>
        private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.InternalIs3D = (bool)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the default visibilty for the CoordinateSystemFrame.
        /// </summary>
        public bool DefaultCoordinateSystemFrameVisible
        {
            get { return (bool)GetValue(DefaultCoordinateSystemFrameVisibleProperty); }
            set { SetValue(DefaultCoordinateSystemFrameVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DefaultCoordinateSystemFrameVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultCoordinateSystemFrameVisibleProperty =
            DependencyProperty.Register("DefaultCoordinateSystemFrameVisible", typeof(bool), typeof(XYChart), new PropertyMetadata(true, OnDefaultCoordinateSystemFrameVisibleChanged));

        /// <summary>
        /// Reading the property instead of e.NewValue gives the same value, because WPF stores the
        /// new value before calling the callback. Only the visual is redrawn; ranges do not depend
        /// on frame visibility.
        /// </summary>
        private static void OnDefaultCoordinateSystemFrameVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.DefaultCoordinateSystemFrameVisible = c.DefaultCoordinateSystemFrameVisible;
            c.InvalidateChartVisual("OnDefaultCoordinateSystemFrameVisibleChanged");
        }
        
        /// <summary>
        /// Gets or sets the default visibilty for the X and Y Axis annotations.
        /// </summary>
        public bool DefaultAxisAnnotationsVisible
        {
            get { return (bool)GetValue(DefaultAxisAnnotationsVisibleProperty); }
            set { SetValue(DefaultAxisAnnotationsVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DefaultAxisAnnotationsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultAxisAnnotationsVisibleProperty =
            DependencyProperty.Register("DefaultAxisAnnotationsVisible", typeof(bool), typeof(XYChart), new PropertyMetadata(true, OnDefaultAxisAnnotationsVisibleChanged));

        /// <summary>
        /// Same pattern as the frame flag: the manager holds the value the chart areas read, and a
        /// visual redraw applies it.
        /// </summary>
        private static void OnDefaultAxisAnnotationsVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.DefaultAxisAnnotationsVisible = c.DefaultAxisAnnotationsVisible;
            c.InvalidateChartVisual("OnDefaultAxisAnnotationsVisibleChanged");
        }


        /// <summary>
        /// Gets or sets the default visibilty for the X and Y Axis GridLines.
        /// </summary>
        public bool DefaultGridLinesVisible
        {
            get { return (bool)GetValue(DefaultGridLinesVisibleProperty); }
            set { SetValue(DefaultGridLinesVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DefaultGridLinesVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultGridLinesVisibleProperty =
            DependencyProperty.Register("DefaultGridLinesVisible", typeof(bool), typeof(XYChart), new PropertyMetadata(true, OnDefaultGridLinesVisibleChanged));

        /// <summary>
        /// Copies the grid-line default into the manager and redraws; existing coordinate ranges
        /// are kept.
        /// </summary>
        private static void OnDefaultGridLinesVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.DefaultGridLinesVisible = c.DefaultGridLinesVisible;
            c.InvalidateChartVisual("OnDefaultGridLinesVisibleChanged");
        }

        /// <summary>
        /// Default visibility for stripes, registered as true and copied into ChartAreasManager by
        /// the callback below.
        /// </summary>
        public bool DefaultStripesVisible 
        {
            get { return (bool)GetValue(DefaultStripesVisibleProperty); }
            set { SetValue(DefaultStripesVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DefaultStripesVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DefaultStripesVisibleProperty =
            DependencyProperty.Register("DefaultStripesVisible", typeof(bool), typeof(XYChart), new PropertyMetadata(true, OnDefaultStripesVisibleChanged));

        private static void OnDefaultStripesVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.DefaultStripesVisible = c.DefaultStripesVisible;
            c.InvalidateChartVisual("OnDefaultStripesVisibleChanged");
        }

        /// <summary>
        /// Gets or sets whether fractional coordinates are allowed on the X axis between points when PointWidth is set.
        /// The default is false.
        /// </summary>
        /// <value>true to allow fractional X coordinates when PointWidth is set; otherwise, false.</value>
        public bool AllowFractionalPointXRange
        {
            get { return (bool)GetValue(AllowFractionalPointXRangeProperty); }
            set { SetValue(AllowFractionalPointXRangeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AllowFractionalPointXRange.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AllowFractionalPointXRangeProperty =
            DependencyProperty.Register("AllowFractionalPointXRange", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnAllowFractionalPointXRangeChanged));

        /// <summary>
        /// Copied into the manager and followed only by a visual redraw, so no coordinate-range
        /// recalculation is requested here.
        /// </summary>
        private static void OnAllowFractionalPointXRangeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.AllowFractionalPointXRange = (bool)e.NewValue;
            c.InvalidateChartVisual("OnAllowFractionalPointXRangeChanged");
        }

        /// <summary>
        /// Gets or sets the X-range starting value (Minimum) to use when mapping from x-coordinates to screen coordinates.
        /// Use this property to introduce minimum padding or as an alternative to ordinal-point-width-based coordinates.
        /// </summary>
        public object XRangeStart
        {
            get { return GetValue(XRangeStartProperty); }
            set { SetValue(XRangeStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for XRangeStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XRangeStartProperty =
            DependencyProperty.Register("XRangeStart", typeof(object), typeof(XYChart), new PropertyMetadata(null, OnXRangeStartChanged));

        /// <summary>
        /// Order matters. Setting ActualXRangeStart may itself run OnActualXRangeStartChanged. The
        /// shadow keeps the raw value. The mapping then reads ActualXRangeStart back through its
        /// getter. For example, setting XRangeStart to null stores null, but the getter returns
        /// XAxis.ActualMinValue, so the logical minimum follows the axis minimum instead of
        /// becoming null.
        /// </summary>
        private static void OnXRangeStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.ActualXRangeStart = e.NewValue;
            c.XRangeStartShadow = e.NewValue;
            // When no X axis mapping exists yet, only the actual value and the shadow are stored
            // and the logical minimum is left unchanged.
            if (c.CoordinatesMapping != null && c.CoordinatesMapping.XAxisMapping != null)
            {
                c.CoordinatesMapping.XAxisMapping.ActualLogicalMinValue = c.CoordinatesMapping.XAxisMapping.Data2Logical(c.ActualXRangeStart);
            }

            // Called even though the ActualXRangeStart callback may already have invalidated. That
            // callback only fires when the stored value actually changes, for example not when
            // XRangeStart is set to a value ActualXRangeStart already holds.
            c.InvalidateCoordinateRanges("OnXRangeStartChanged");
        }

        /// <summary>
        /// Gets or sets the X-range ending value (Maximum) to use when mapping from x-coordinates to screen coordinates.
        /// Use this property to introduce minimum padding or as an alternative to ordinal-point-width-based coordinates.
        /// </summary>
        public object XRangeEnd
        {
            get { return GetValue(XRangeEndProperty); }
            set { SetValue(XRangeEndProperty, value); }
        }

        // Using a DependencyProperty as the backing store for XRangeEnd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XRangeEndProperty =
            DependencyProperty.Register("XRangeEnd", typeof(object), typeof(XYChart), new PropertyMetadata(null, OnXRangeEndChanged));

        /// <summary>
        /// Mirror of OnXRangeStartChanged for the right edge: a null XRangeEnd makes the logical
        /// maximum follow XAxis.ActualMaxValue through the ActualXRangeEnd getter.
        /// </summary>
        private static void OnXRangeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.ActualXRangeEnd = e.NewValue;
            c.XRangeEndShadow = e.NewValue;
            if (c.CoordinatesMapping != null && c.CoordinatesMapping.XAxisMapping != null)
            {
                c.CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue = c.CoordinatesMapping.XAxisMapping.Data2Logical(c.ActualXRangeEnd);
            }

            c.InvalidateCoordinateRanges("OnXRangeEndChanged");
        }

        /// <summary>
        /// Gets or sets whether to color each of the bars with its own color from the theme.
        /// </summary>
        /// <value>true to use a different color on each bar; otherwise, false.</value>
        public bool UseDifferentBarColors
        {
            get { return (bool)GetValue(UseDifferentBarColorsProperty); }
            set { SetValue(UseDifferentBarColorsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UseDifferentBarColors.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UseDifferentBarColorsProperty =
            DependencyProperty.Register("UseDifferentBarColors", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnUseDifferentBarColorsChanged));

        /// <summary>
        /// Nothing is forwarded; the flag is read back from the property, and a visual redraw is
        /// enough to recolor the bars.
        /// </summary>
        private static void OnUseDifferentBarColorsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.InvalidateChartVisual("OnUseDifferentBarColorsChanged");
        }

        /// <summary>
        /// Gets or sets whether to show value popups on top of the data points.
        /// </summary>
        public bool PopupPositionOnTop
        {
            get { return (bool)GetValue(PopupPositionOnTopProperty); }
            set { SetValue(PopupPositionOnTopProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopupPositionOnTop.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopupPositionOnTopProperty =
            DependencyProperty.Register("PopupPositionOnTop", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnPopupPositionOnTopChanged));

        private static void OnPopupPositionOnTopChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
        }
        
        /// <summary>
        /// Gets or sets the offset for the y coordinate of the popups from its final calculared position. Use a negative value to move up; a positive value to move down.
        /// </summary>
        public double PopupPositionYOffset
        {
            get { return (double)GetValue(PopupPositionYOffsetProperty); }
            set { SetValue(PopupPositionYOffsetProperty, value); }
        }
       
        // Using a DependencyProperty as the backing store for PopupPositionYOffset.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopupPositionYOffsetProperty =
            DependencyProperty.Register("PopupPositionYOffset", typeof(double), typeof(XYChart), new PropertyMetadata(0.0, OnPopupPositionYOffsetChanged));

        private static void OnPopupPositionYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
        }
                           
        /// <summary>
        /// Gets or sets how the data points in each serie are connected together.
        /// A general chart based on continuous data, like Line and Area, requires that the key and value are computed from, 
        /// or converted into, continuously ordered values on the X and Y coordinate system respectively.
        /// This LineKind property is used to define how the data points in each serie are connected.
        /// By default, coordinate lines that connect data points are drawn by connecting data points with straigt lines - which is the bahavior in the Line chart.
        /// But, LineKind can be set to Step to display the Line / Area chart using Step.
        /// </summary>
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LineKind.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(XYChart), new PropertyMetadata(LineKind.Polygon, OnLineKindChanged));

        /// <summary>
        /// The root series carries the line kind used to connect points. Only the visual is
        /// invalidated because the points and ranges stay the same.
        /// </summary>
        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.RootSeries.LineKindInternal = (LineKind)e.NewValue;
            c.InvalidateChartVisual("LineKind changed");
        }

        /// <summary>
        /// Gets or sets whether the chart is drawn Vertically (showing the data points on the Y axis as bar lenghts; centered on the X axis) 
        /// or Horizontal (showing the data points on the X axis as bar lenghts; centered on the Y axis).
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Orientation.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(XYChart), new PropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        /// <summary>
        /// The orientation flag is always recorded. The chart areas are rebuilt only once the chart
        /// has loaded; before that only the flag is stored. Series and visual are then both
        /// invalidated, since swapping the axis directions changes series geometry.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.ChartAreasManager.IsHorizontal = (Orientation)e.NewValue == Orientation.Horizontal;
            if (c.chartLoaded)
            {
                c.ChartAreasManager.InitializeChartAreas();
            }

            c.InvalidateSeriesAndChartVisual("Orientation changed");
        }

        /// <summary>
        /// Gets or sets the brush used for the strokes of the series.
        /// </summary>
        public Brush SeriesStroke
        {
            get { return (Brush)GetValue(SeriesStrokeProperty); }
            set { SetValue(SeriesStrokeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SeriesStroke.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SeriesStrokeProperty =
            DependencyProperty.Register("SeriesStroke", typeof(Brush), typeof(ChartBase), new PropertyMetadata(null, OnSeriesStrokeChanged));

        private static void OnSeriesStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase c = (ChartBase)o;
        }

        /// <summary>
        /// Gets or sets the stroke thickness for the paths in the chart.
        /// </summary>
        public double SeriesStrokeThickness
        {
            get { return (double)GetValue(SeriesStrokeThicknessProperty); }
            set { SetValue(SeriesStrokeThicknessProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SeriesStrokeThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SeriesStrokeThicknessProperty =
            DependencyProperty.Register("SeriesStrokeThickness", typeof(double), typeof(ChartBase), new PropertyMetadata(0.0, OnSeriesStrokeThicknessChanged));

        private static void OnSeriesStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase c = (ChartBase)o;
        }


        /// <summary>
        /// Gets the actual value for the left side of the X axis.
        /// </summary>
        /// <value>The actual X range start.</value>
        public object ActualXRangeStart
        {
            // A null stored value means "no explicit start". The getter then returns the X axis
            // ActualMinValue, or null if there is no X axis. For example, with nothing set and an
            // axis spanning 2..9, this returns 2.
            get 
            {
                object value = GetValue(ActualXRangeStartProperty);
                if(value == null && XAxis != null)
                {
                    return XAxis.ActualMinValue;
                }
                return value;
            }
            set { SetValue(ActualXRangeStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ActualXRangeStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActualXRangeStartProperty =
            DependencyProperty.Register("ActualXRangeStart", typeof(object), typeof(XYChart), new PropertyMetadata(null, OnActualXRangeStartChanged));

        /// <summary>
        /// The diagnostic text writes null as "null", because calling ToString on a null NewValue
        /// would throw.
        /// </summary>
        private static void OnActualXRangeStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.InvalidateCoordinateRanges("ActualXRangeStart = " + (e.NewValue == null ? "null" : e.NewValue.ToString()));
        }

        /// <summary>
        /// Gets the actual value for the right side of the X axis.
        /// </summary>
        public object ActualXRangeEnd
        {
            // Falls back to XAxis.ActualMaxValue when nothing is stored. With an axis spanning
            // 2..9 and no stored value, it returns 9.
            get 
            {
                object value = GetValue(ActualXRangeEndProperty);
                if(value == null && XAxis != null)
                {
                    return XAxis.ActualMaxValue;
                }
                return value;
            }
            set { SetValue(ActualXRangeEndProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ActualXRangeEnd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActualXRangeEndProperty =
            DependencyProperty.Register("ActualXRangeEnd", typeof(object), typeof(XYChart), new PropertyMetadata(null, OnActualXRangeEndChanged));

        private static void OnActualXRangeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            c.InvalidateCoordinateRanges("ActualXRangeEnd = " + (e.NewValue == null ? "null" : e.NewValue.ToString()));
        }

        /// <summary>
        /// Gets or sets the padding as a percentage of the current overall coordinate system range.
        /// </summary>
        public Thickness CoordinatesPaddingPercentage
        {
            get { return (Thickness)GetValue(CoordinatesPaddingPercentageProperty); }
            set { SetValue(CoordinatesPaddingPercentageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CoordinatesPaddingPercentage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CoordinatesPaddingPercentageProperty =
            DependencyProperty.Register("CoordinatesPaddingPercentage", typeof(Thickness), typeof(XYChart), new PropertyMetadata(new Thickness(), OnCoordinatesPaddingPercentageChanged));

        /// <summary>
        /// Padding widens the coordinate ranges themselves, one Thickness side per edge, so the
        /// ranges are recalculated rather than only redrawn.
        /// </summary>
        private static void OnCoordinatesPaddingPercentageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.CoordinatesPaddingPercentage = (Thickness)e.NewValue;

            c.InvalidateCoordinateRanges("OnCoordinatesPaddingPercentageChanged");
        }

        /// <summary>
        /// Gets or sets whether the data series are rendered in the order they are specified,
        /// or in the order the coordinate systems were initialized
        /// </summary>
        public bool RenderSeriesInSpecifiedOrder
        {
            get { return (bool)GetValue(RenderSeriesInSpecifiedOrderProperty); }
            set { SetValue(RenderSeriesInSpecifiedOrderProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RenderSeriesInSpecifiedOrder.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RenderSeriesInSpecifiedOrderProperty =
            DependencyProperty.Register("RenderSeriesInSpecifiedOrder", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnRenderSeriesInSpecifiedOrderChanged));

        /// <summary>
        /// Nothing is forwarded; the value is read at render time, and the message records the new
        /// setting.
        /// </summary>
        private static void OnRenderSeriesInSpecifiedOrderChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.InvalidateChartVisual("RenderSeriesInSpecifiedOrder = " + e.NewValue.ToString());
        }

        /// <summary>
        /// Gets or sets whether to show a horizontal scroll bar on the XYChart to scroll the chart horizontally.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HorizontalScrollBarVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(XYChart), new PropertyMetadata(ScrollBarVisibility.Disabled, OnHorizontalScrollBarVisibilityChanged));

        /// <summary>
        /// Forwarded to the manager without any invalidation request from this callback.
        /// </summary>
        private static void OnHorizontalScrollBarVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
            c.ChartAreasManager.HorizontalScrollBarVisibility = (ScrollBarVisibility)e.NewValue;
        }

        /// <summary>
        /// Returns the manager's AllAxes, the same collection that the Loaded handler combines by
        /// name.
        /// </summary>
        public AxisCollection Axes
        {
            get { return ChartAreasManager.AllAxes; }
        }

        /// <summary>
        /// Compares against the root series' range, not ActualXRangeStart/End. object.Equals
        /// handles nulls and compares boxed values by value. For example, with the root series at
        /// [0,10], SetXRange(0,10) does nothing, while SetXRange(0,20) sets both actual edges and
        /// redraws. XRangeStart/XRangeEnd are left untouched, so an explicit user range still wins
        /// in ProcessAfterDataSource.
        /// </summary>
        internal void SetXRange(object xRangeStart, object xRangeEnd)
        {
            if (!object.Equals(RootSeries.XRangeStart, xRangeStart) || !object.Equals(RootSeries.XRangeEnd, xRangeEnd))
            {
                string message = string.Format("ChartXY: SetXRange: [{0:g},{1:g}] --> [{2:g},{3:g}]",
                    RootSeries.XRangeStart, RootSeries.XRangeEnd, xRangeStart, xRangeEnd);
                // Assigning the actual edges can also run their change callbacks, which request
                // coordinate-range invalidation on top of the visual invalidation below.
                ActualXRangeStart = xRangeStart;
                ActualXRangeEnd = xRangeEnd;
                InvalidateChartVisual(message);
            }
        }

        /// <summary>
        /// The Y range is owned entirely by the manager; the chart keeps no Y range state of its
        /// own.
        /// </summary>
        internal void SetYRange(object yRangeStart, object yRangeEnd)
        {
            ChartAreasManager.SetYRange(yRangeStart, yRangeEnd);
        }

        /// <summary>
        /// Gets the collection that contains chart children displayed relative to the Main distribution/ percent of all AxisMarks.
        /// * Default chart area member = a series / MainSeries in every new XYChart.
        /// </summary>
        public XYMainChartAreaMemberCollection XYChartMainArea { get; private set; }

        /// <summary>
        /// Gets the AxisChartAreaMembers associated with X-Axis distribution/percent of X-Axis annotations
        /// </summary>
        public AxisChartAreaMembers XAxisArea
        {
            get { return ChartAreasManager.X1AxisAreaMembers; }
        }

        /// <summary>
        /// Gets the AxisChartAreaMembers associated with Y-Axis distribution/percent of Y-Axis annotations
        /// </summary>
        public AxisChartAreaMembers YAxisArea
        {
            get { return ChartAreasManager.Y1AxisAreaMembers; }
        }

        /// <summary>
        /// Gets the AxisChartAreaMembers associated with Secondary X-Axis distribution
        /// </summary>
        public AxisChartAreaMembers X2AxisArea
        {
            get { return ChartAreasManager.X2AxisAreaMembers; }
        }

        /// <summary>
        /// Gets the AxisChartAreaMembers associated with Secondary Y-Axis distribution
        /// </summary>
        public AxisChartAreaMembers Y2AxisArea
        {
            get { return ChartAreasManager.Y2AxisAreaMembers; }
        }

        /// <summary>
        /// Gets or sets whether data points should be highlighted when hovered on the chart.
        /// </summary>
        public virtual bool HighlightXCoordinateOnHover
        {
            // Plain pass-through to ActualHighlightXCoordinateOnHover, which the constructor sets
            // to false, so hover highlighting starts off. Being virtual, a derived chart can
            // replace this pass-through.
            get { return ActualHighlightXCoordinateOnHover; }
            set { ActualHighlightXCoordinateOnHover = value; }
        }

        /// <summary>
        /// Gets or sets whether to display an the X coordinate popup.
        /// </summary>
        public bool EnableXCoordinatePopup
        {
            get { return (bool)GetValue(EnableXCoordinatePopupProperty); }
            set { SetValue(EnableXCoordinatePopupProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EnableXCoordinatePopup.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EnableXCoordinatePopupProperty =
            DependencyProperty.Register("EnableXCoordinatePopup", typeof(bool), typeof(XYChart), new PropertyMetadata(false, OnEnableXCoordinatePopupChanged));

        /// <summary>
        /// Enabling creates a popup only if none exists; it is not shown until the next hover.
        /// Disabling hides the popup but keeps the instance, so re-enabling reuses the same one.
        /// </summary>
        private static void OnEnableXCoordinatePopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;

            if ((bool)e.NewValue)
            {
                if (c.XCoordinatePopup == null)
                {
                    c.XCoordinatePopup = new XCoordinatePopup();
                }
            }
            else
            {
                if (c.XCoordinatePopup != null)
                {
                    c.XCoordinatePopup.Hide();
                }
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate popup on the chart.
        /// </summary>
        public XCoordinatePopup XCoordinatePopup
        {
            get { return (XCoordinatePopup)GetValue(XCoordinatePopupProperty); }
            set { SetValue(XCoordinatePopupProperty, value); }
        }

        // Using a DependencyProperty as the backing store for XCoordinatePopup.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XCoordinatePopupProperty =
            DependencyProperty.Register("XCoordinatePopup", typeof(XCoordinatePopup), typeof(XYChart), new PropertyMetadata(null, OnXCoordinatePopupChanged));

        private static void OnXCoordinatePopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart c = (XYChart)o;
        }

        /// <summary>
        /// Gets the Rectangle of the main area as used on the screen.
        /// </summary>
        /// <returns>A rectangle of the main area as used on the screen.</returns>
        public Rect GetMainAreaScreenRect()
        {
            // Maps the inner grid's corners into this control's coordinates and takes their
            // difference as the size. For example, a grid at offset (40,10) sized 300x200 with no
            // scaling gives Rect(40,10,300,200). The result is relative to the chart, not the
            // desktop.
            GeneralTransform trans = InnerGrid.TransformToVisual(this);
            Point p1 = trans.Transform(new Point(0, 0));
            Point p2 = trans.Transform(new Point(InnerGridSize.Width, InnerGridSize.Height));
            return new Rect()
            {
                X = p1.X,
                Y = p1.Y,
                Width = p2.X - p1.X,
                Height = p2.Y - p1.Y
            };
        }
      
        // Shadows that "hold" the raw value of the properties concerned
        internal object XRangeStartShadow { get; set; }
        /// <summary>
        /// Both shadows are written alongside the actual values in the XRange change callbacks.
        /// They keep null when the user clears a range, while the Actual getters substitute the
        /// axis bound.
        /// </summary>
        internal object XRangeEndShadow { get; set; }

        /// <summary>
        /// Both checks are needed because disabling the popup keeps the instance; without the flag
        /// test, a hidden popup would reappear on hover.
        /// </summary>
        private void XYChart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (XCoordinatePopup != null && EnableXCoordinatePopup)
            {
                XCoordinatePopup.Show(this, e.XCoordinate);
            }
        }

        /// <summary>
        /// Hides only; the instance is kept for the next hover.
        /// </summary>
        private void XYChart_MouseLeaveCoordinateSystem(object sender, EventArgs e) 
        {
            if (XCoordinatePopup != null && EnableXCoordinatePopup)
            {
                XCoordinatePopup.Hide();
            }
        }

        /// <summary>
        /// Runs once data has been processed. An explicit XRangeStart wins; otherwise the X
        /// dimension's data minimum is used if there are points; with neither, the previous actual
        /// start is kept. For example, data X from 3 to 17 with no explicit range gives [3,17], and
        /// XRangeStart = 0 gives [0,17]. The manager is told to update each edge in every case.
        /// </summary>
        internal override void ProcessAfterDataSource()
        {
            if (Utils.IsSet(XRangeStartProperty, this))
            {
                ActualXRangeStart = XRangeStart;
            }
            else if (RootSeries.HasDataPoints())
            {
                ActualXRangeStart = CoordinatesMapping.XAxisMapping.Dimension.MinValue;
            }
            ChartAreasManager.UpdateXStart();

            if (Utils.IsSet(XRangeEndProperty, this))
            {
                ActualXRangeEnd = XRangeEnd;
            }
            else if (RootSeries.HasDataPoints())
            {
                ActualXRangeEnd = CoordinatesMapping.XAxisMapping.Dimension.MaxValue;
            }
            ChartAreasManager.UpdateXEnd();
        }

        /// <summary>
        /// Copies only user-set edges into the manager; an edge that was never set keeps whatever
        /// value the manager already holds.
        /// </summary>
        internal void UpdateActualXRange()
        {
            if (Utils.IsSet(XRangeStartProperty, this))
            {
                ChartAreasManager.XRangeStart = XRangeStart;
            }
            if (Utils.IsSet(XRangeEndProperty, this))
            {
                ChartAreasManager.XRangeEnd = XRangeEnd;
            }
        }

        /// <summary>
        /// Pushes the axis mapping's visible bounds into its logical bounds, one edge at a time. A
        /// null visible bound leaves that logical edge unchanged. Each update is traced together
        /// with the corresponding actual range edge for comparison.
        /// </summary>
        internal void UpdateActualLogicalXRange()
        {
            if (XAxis.AxisMapping.VisibleMinValue != null)
            {
                XAxis.AxisMapping.UpdateActualLogicalMinValue(XAxis.AxisMapping.VisibleMinValue);
                Trace("ActualLogicalXValueUpdated Min: " + XAxis.AxisMapping.ActualLogicalMinValue + " (ActualXRangeStart: " + ActualXRangeStart + ")");
            }
            if (XAxis.AxisMapping.VisibleMaxValue != null) 
            {
                XAxis.AxisMapping.UpdateActualLogicalMaxValue(XAxis.AxisMapping.VisibleMaxValue);
                Trace("ActualLogicalXValueUpdated Max: " + XAxis.AxisMapping.ActualLogicalMaxValue + " (ActualXRangeEnd: " + ActualXRangeEnd + ")");
            }
        }
    }

    /// <summary>
    /// Each change is mirrored into the main chart area in one of two ways. During an internal
    /// contents update, the one item is added or removed directly. Otherwise the whole area is
    /// rebuilt from the collection's current order.
    /// </summary>
    public class XYMainChartAreaMemberCollection : Collection<IXYMainChartAreaMember>
    {
        /// <summary>
        /// The owning chart, through which the manager, the main area and the member container are
        /// reached.
        /// </summary>
        XYChart chart;
        internal XYMainChartAreaMemberCollection(XYChart chart)
        {
            this.chart = chart;
            this.InInternalContentsUpdate = false;
        }

        /// <summary>
        /// Starts false, so ordinary edits take the full rebuild path; only internal updates switch
        /// to the per-item path.
        /// </summary>
        internal bool InInternalContentsUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved through the chart on every access, so it always refers to the manager's current
        /// main chart area.
        /// </summary>
        MainChartArea MainChartArea
        {
            get { return chart.ChartAreasManager.MainChartArea; }
        }

        /// <summary>
        /// Collection&lt;T&gt;.Remove locates the item and calls RemoveItem, so this static helper
        /// goes through the same mirroring logic as any other removal.
        /// </summary>
        internal static void Remove(XYMainChartAreaMemberCollection collection, IXYMainChartAreaMember member)
        {
            collection.Remove(member);
        }

        /// <summary>
        /// The base insert runs first, so the rebuild path enumerates a collection that already
        /// contains the new item.
        /// </summary>
        protected override void InsertItem(int index, IXYMainChartAreaMember item)
        {
            base.InsertItem(index, item);
            if (InInternalContentsUpdate)
            {
                // Per-item path: the item becomes a sub-series of the root series, is given the
                // manager as its context, and is added to the main area's members.
                MainChartArea.RootSeries.SubSeries.Add(item as SeriesBase);
                (item as MainChartAreaMember).Context = chart.ChartAreasManager;
                MainChartArea.MembersAdd(item as MainChartAreaMember);
            }
            else
            {
                // Rebuilds all members and sub-series from scratch; this keeps the area's order
                // matching the collection's order after an insert at any index.
                PopulateMainChartArea();
            }

            // Series add their own visuals to the shared container; any other member is added to
            // it directly as a child element.
            if (item is SeriesBase)
            {
                (item as SeriesBase).AddToVisualTree(chart.AreaMembersContainer);
            }
            else
            {
                chart.AreaMembersContainer.Children.Add(item as MainChartAreaMember);
            }
        }

        protected override void RemoveItem(int index)
        {
            // Captured before removal because base[index] refers to a different item, or is out of
            // range, once the base removal has run.
            MainChartAreaMember member = base[index] as MainChartAreaMember;
            if (InInternalContentsUpdate)
            {
                // The sub-series and members are removed while base[index] still refers to the
                // removed item, before the base removal shifts indexes.
                MainChartArea.RootSeries.SubSeries.Remove(base[index] as SeriesBase);
                MainChartArea.Members.Remove(base[index] as MainChartAreaMember);
                base.RemoveItem(index);
            }
            else
            {
                // The member is detached before it leaves the collection, and the rebuild then
                // runs over the remaining items only, so the removed member is not re-added.
                member.DetachAreaMember();
                base.RemoveItem(index);
                PopulateMainChartArea();
            }
            RemoveFromAreaMembersContainer(member);
        }

        // Visual-tree cleanup mirrors InsertItem: series remove their own visuals, and other
        // members are detached and taken out of the container.
        private void RemoveFromAreaMembersContainer(MainChartAreaMember member)
        {
            if(member is SeriesBase)
            {
                (member as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
            }
            else
            {
                Utils.Detach(member);
                chart.AreaMembersContainer.Children.Remove(member);
            }
        }

        /// <summary>
        /// Takes every member out of the visual tree, empties the collection, and then rebuilds the
        /// main area from the now empty collection.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (IXYMainChartAreaMember item in this)
            {
                MainChartAreaMember member = item as MainChartAreaMember;
                if (!InInternalContentsUpdate)
                {
                    member.DetachAreaMember();
                }
                RemoveFromAreaMembersContainer(member);
            }
            base.ClearItems();
            PopulateMainChartArea();
        }

        /// <summary>
        /// Clears the area, then re-adds members in collection order. The root series takes the
        /// place of the first series, and every series becomes one of its sub-series. For example,
        /// [A (series), M (other), B (series)] gives members [RootSeries, M] with sub-series [A,
        /// B]. Ends by invalidating the series and the visual.
        /// </summary>
        void PopulateMainChartArea()
        {
            MainChartArea.MembersClear();
            MainChartArea.RootSeries.SubSeries.Clear();
            // Despite its name, the flag records whether a series has already been met, so
            // RootSeries is added to the members exactly once.
            bool first = false;
            foreach (IXYMainChartAreaMember m in this)
            {
                if (m is SeriesBase)
                {
                    if (!first)
                    {
                        MainChartArea.MembersAdd(MainChartArea.RootSeries);
                    }
                    first = true;
                    MainChartArea.RootSeries.SubSeries.Add(m as SeriesBase);
                }
                else
                {
                    MainChartArea.MembersAdd(m as MainChartAreaMember);
                }
            }
            // The chart is reached through the area's manager; the invalidation covers series as
            // well as visuals because the set of sub-series changed.
            MainChartArea.ChartAreasManager.Chart.InvalidateSeriesAndChartVisual("XYChart.MainChartArea populated");
        }     
    }
}
