/*
 * An XY chart control whose dependency properties pass settings on to its ChartAreasManager,
 * RootSeries and coordinate mapping, and then invalidate coordinate ranges, series or visuals. The
 * X range has two layers: XRangeStart and XRangeEnd as set by the user, and ActualXRangeStart and
 * ActualXRangeEnd. The actual values fall back to the X axis limits when unset and are pushed into
 * ChartAreasManager. After data binding, ProcessAfterDataSource fills the actual range from the
 * explicit values or from the data's X dimension. XYMainChartAreaMemberCollection keeps the main
 * chart area's members, the root series' SubSeries and the visual tree in step with items added or
 * removed in XAML or code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;


namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Content written directly inside the chart element in XAML goes into XYChartMainArea.
    /// </summary>
    [ContentProperty("XYChartMainArea")]
    public class XYChart : ComponentArt.Win.DataVisualization.Charting.ChartBase
    {
        #region Constructors

        /// <summary>
        /// The member collection is created first because later members and callbacks reach it
        /// through the chart. The Is3D default is copied into both InternalIs3D and the coordinate
        /// mapping here, because a change callback does not run for a default value.
        /// </summary>
        public XYChart()
            : base()
        {
            XYChartMainArea = new XYMainChartAreaMemberCollection(this);
            this.RootSeries.SetChartKind(XYChartKind.Rectangle);
            ActualHighlightXCoordinateOnHover = false;
            this.InternalIs3D = Is3D;
            this.CoordinatesMapping.Is3D = Is3D;

            // Mirrors the true default of DefaultCoordinateSystemFrameVisibleProperty, whose
            // callback does not fire until the value changes.
            ChartAreasManager.DefaultCoordinateSystemFrameVisible = true;

            Loaded += XYChart_Loaded;
            MouseHoverOverCoordinateSystem += XYChart_MouseHoverOverCoordinateSystem;
            // A left click on the coordinate system uses the hover handler, so the X coordinate
            // popup also appears on click.
            MouseLeftButtonDownOnCoordinateSystem += XYChart_MouseHoverOverCoordinateSystem; 
            MouseLeave += XYChart_MouseLeave; 
        }
        #endregion Constructors

        /// <summary>
        /// The default popup is created only when the popup is enabled and none was supplied, so an
        /// explicitly set XCoordinatePopup is kept. Axes that share a name are merged once the
        /// control has loaded.
        /// </summary>
        void XYChart_Loaded(object sender, RoutedEventArgs e)
        {
            if (EnableXCoordinatePopup && XCoordinatePopup == null)
            {
                XCoordinatePopup = new XCoordinatePopup();
            }

            Axes.CombineSameNameAxes();
        }

        #region CompositionKind Property

        public CompositionKind CompositionKind
        {
            get { return (CompositionKind)GetValue(CompositionKindProperty); }
            set { SetValue(CompositionKindProperty, value); }
        }

        public static readonly DependencyProperty CompositionKindProperty =
            DependencyProperty.Register("CompositionKind", typeof(CompositionKind), typeof(XYChart),
            new PropertyMetadata(OnCompositionKindChanged));

        /// <summary>
        /// Unlike the Default* settings, a composition change invalidates the series as well as the
        /// chart visual.
        /// </summary>
        private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.RootSeries.CompositionKind = (CompositionKind)e.NewValue;
            chart.InvalidateSeriesAndChartVisual("OnCompositionKindChanged");
        }
        #endregion CompositionKind Property


        #region Is3D Property

        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set { SetValue(Is3DProperty, value); }
        }

        public static readonly DependencyProperty Is3DProperty =
            DependencyProperty.Register("Is3D", typeof(bool), typeof(XYChart),
            new PropertyMetadata(false, OnIs3DChanged));

        private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.InternalIs3D = (bool)e.NewValue;
        }
        #endregion Is3D Property

        #region DefaultCoordinateSystemFrameVisible Property

        public bool DefaultCoordinateSystemFrameVisible
        {
            get { return (bool)GetValue(DefaultCoordinateSystemFrameVisibleProperty); }
            set { SetValue(DefaultCoordinateSystemFrameVisibleProperty, value); }
        }

        public static readonly DependencyProperty DefaultCoordinateSystemFrameVisibleProperty =
            DependencyProperty.Register("DefaultCoordinateSystemFrameVisible", typeof(bool), typeof(XYChart),
            new PropertyMetadata(true, OnDefaultCoordinateSystemFrameVisibleChanged));

        /// <summary>
        /// Each Default* callback copies the new value into the matching ChartAreasManager default
        /// and invalidates only the chart visual. It leaves series and coordinate ranges alone.
        /// </summary>
        private static void OnDefaultCoordinateSystemFrameVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.DefaultCoordinateSystemFrameVisible = chart.DefaultCoordinateSystemFrameVisible;
            chart.InvalidateChartVisual("OnDefaultCoordinateSystemFrameVisibleChanged");
        }
        #endregion DefaultCoordinateSystemFrameVisible Property

        #region DefaultAxisAnnotationsVisible Property

        public bool DefaultAxisAnnotationsVisible
        {
            get { return (bool)GetValue(DefaultAxisAnnotationsVisibleProperty); }
            set { SetValue(DefaultAxisAnnotationsVisibleProperty, value); }
        }

        public static readonly DependencyProperty DefaultAxisAnnotationsVisibleProperty =
            DependencyProperty.Register("DefaultAxisAnnotationsVisible", typeof(bool), typeof(XYChart),
            new PropertyMetadata(true, OnDefaultAxisAnnotationsVisibleChanged));

        private static void OnDefaultAxisAnnotationsVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.DefaultAxisAnnotationsVisible = chart.DefaultAxisAnnotationsVisible;
            chart.InvalidateChartVisual("OnDefaultAxisAnnotationsVisibleChanged");
        }
        #endregion DefaultAxisAnnotationsVisible Property

        #region DefaultGridLinesVisible Property

        public bool DefaultGridLinesVisible
        {
            get { return (bool)GetValue(DefaultGridLinesVisibleProperty); }
            set { SetValue(DefaultGridLinesVisibleProperty, value); }
        }

        public static readonly DependencyProperty DefaultGridLinesVisibleProperty =
            DependencyProperty.Register("DefaultGridLinesVisible", typeof(bool), typeof(XYChart),
            new PropertyMetadata(true, OnDefaultGridLinesVisibleChanged));

        private static void OnDefaultGridLinesVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.DefaultGridLinesVisible = chart.DefaultGridLinesVisible;
            chart.InvalidateChartVisual("OnDefaultGridLinesVisibleChanged");
        }
        #endregion DefaultGridLinesVisible Property

        #region DefaultStripesVisible Property

        public bool DefaultStripesVisible
        {
            get { return (bool)GetValue(DefaultStripesVisibleProperty); }
            set { SetValue(DefaultStripesVisibleProperty, value); }
        }

        public static readonly DependencyProperty DefaultStripesVisibleProperty =
            DependencyProperty.Register("DefaultStripesVisible", typeof(bool), typeof(XYChart),
            new PropertyMetadata(true, OnDefaultStripesVisibleChanged));

        private static void OnDefaultStripesVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.DefaultStripesVisible = chart.DefaultStripesVisible;
            chart.InvalidateChartVisual("OnDefaultStripesVisibleChanged");
        }
        #endregion DefaultStripesVisible Property

        #region AllowFractionalPointXRange Property

        public bool AllowFractionalPointXRange
        {
            get { return (bool)GetValue(AllowFractionalPointXRangeProperty); }
            set { SetValue(AllowFractionalPointXRangeProperty, value); }
        }

        public static readonly DependencyProperty AllowFractionalPointXRangeProperty =
            DependencyProperty.Register("AllowFractionalPointXRange", typeof(bool), typeof(XYChart),
            new PropertyMetadata(false, OnAllowFractionalPointXRangeChanged));

        private static void OnAllowFractionalPointXRangeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.AllowFractionalPointXRange = (bool)e.NewValue;
            chart.InvalidateChartVisual("OnAllowFractionalPointXRangeChanged");
        }
        #endregion AllowFractionalPointXRange Property


        #region X range

        public object XRangeStart
        {
            get { return GetValue(XRangeStartProperty); }
            set { SetValue(XRangeStartProperty, value); }
        }

        public static readonly DependencyProperty XRangeStartProperty =
            DependencyProperty.Register("XRangeStart", typeof(object), typeof(XYChart),
            new PropertyMetadata(OnXRangeStartChanged));

        /// <summary>
        /// Setting XRangeStart also overwrites ActualXRangeStart, whose callback passes the value
        /// to ChartAreasManager and invalidates ranges. Example: XRangeStart = 10 gives
        /// ActualXRangeStart 10, then ChartAreasManager.XRangeStart 10, and ranges are invalidated
        /// twice. The shadow keeps the value set here even after SetXRange or
        /// ProcessAfterDataSource replace the actual start.
        /// </summary>
        private static void OnXRangeStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ActualXRangeStart = e.NewValue;
            chart.XRangeStartShadow = e.NewValue;
            chart.InvalidateCoordinateRanges("OnXRangeStartChanged");
        }

        public object XRangeEnd
        {
            get { return GetValue(XRangeEndProperty); }
            set { SetValue(XRangeEndProperty, value); }
        }

        public static readonly DependencyProperty XRangeEndProperty =
            DependencyProperty.Register("XRangeEnd", typeof(object), typeof(XYChart),
            new PropertyMetadata(OnXRangeEndChanged));

        /// <summary>
        /// Same flow as the start: the actual end, ChartAreasManager and the shadow copy all
        /// receive the new end before ranges are invalidated.
        /// </summary>
        private static void OnXRangeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ActualXRangeEnd = e.NewValue;
            chart.XRangeEndShadow = e.NewValue;
            chart.InvalidateCoordinateRanges("OnXRangeEndChanged");
        }
        #endregion X range

        #region UseDifferentBarColors Property

        public bool UseDifferentBarColors
        {
            get { return (bool)GetValue(UseDifferentBarColorsProperty); }
            set { SetValue(UseDifferentBarColorsProperty, value); }
        }

        /// <summary>
        /// No default is given, so the value starts as false; a change only redraws the chart
        /// visual.
        /// </summary>
        public static readonly DependencyProperty UseDifferentBarColorsProperty =
            DependencyProperty.Register("UseDifferentBarColors", typeof(bool), typeof(XYChart),
            new PropertyMetadata(OnUseDifferentBarColorsChanged));

        private static void OnUseDifferentBarColorsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
            chart.InvalidateChartVisual("OnUseDifferentBarColorsChanged");
        }
        #endregion UseDifferentBarColors Property

        #region PopupPositionOnTop Property

        public bool PopupPositionOnTop
        {
            get { return (bool)GetValue(PopupPositionOnTopProperty); }
            set { SetValue(PopupPositionOnTopProperty, value); }
        }

        public static readonly DependencyProperty PopupPositionOnTopProperty =
            DependencyProperty.Register("PopupPositionOnTop", typeof(bool), typeof(XYChart),
            new PropertyMetadata(false, OnPopupPositionOnTopChanged));

        private static void OnPopupPositionOnTopChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
        }
        #endregion PopupPositionOnTop Property

        #region PopupPositionYOffset Property

        public double PopupPositionYOffset
        {
            get { return (double)GetValue(PopupPositionYOffsetProperty); }
            set { SetValue(PopupPositionYOffsetProperty, value); }
        }

        public static readonly DependencyProperty PopupPositionYOffsetProperty =
            DependencyProperty.Register("PopupPositionYOffset", typeof(double), typeof(XYChart),
            new PropertyMetadata(0.0, OnPopupPositionYOffsetChanged));

        private static void OnPopupPositionYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
        }
        #endregion PopupPositionYOffset Property

        #region LineKind Property

        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }

        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(XYChart),
            new PropertyMetadata(OnLineKindChanged));

        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            // Line kind lives on the root series, so every sub-series draws from it.
            chart.RootSeries.LineKindInternal = (LineKind)e.NewValue;
            chart.InvalidateChartVisual("LineKind changed");
        }
        #endregion LineKind Property

        #region Orientation Property

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(XYChart),
            new PropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        /// <summary>
        /// The IsHorizontal flag is always updated, but the chart areas are rebuilt only once the
        /// chart has loaded. Series and visuals are invalidated in both cases.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
            chart.ChartAreasManager.IsHorizontal = (Orientation)e.NewValue == Orientation.Horizontal;
            if (chart.chartLoaded)
            {
                chart.ChartAreasManager.InitializeChartAreas();
            }

            chart.InvalidateSeriesAndChartVisual("Orientation changed");
        }
        #endregion Orientation Property


        #region SeriesStroke Property

        public Brush SeriesStroke
        {
            get { return (Brush)GetValue(SeriesStrokeProperty); }
            set { SetValue(SeriesStrokeProperty, value); }
        }

        public static readonly DependencyProperty SeriesStrokeProperty =
            DependencyProperty.Register("SeriesStroke", typeof(Brush), typeof(ChartBase),
            new PropertyMetadata(OnSeriesStrokeChanged));

        private static void OnSeriesStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }
        #endregion SeriesStroke Property

        #region SeriesStrokeThickness Property

        public double SeriesStrokeThickness
        {
            get { return (double)GetValue(SeriesStrokeThicknessProperty); }
            set { SetValue(SeriesStrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty SeriesStrokeThicknessProperty =
            DependencyProperty.Register("SeriesStrokeThickness", typeof(double), typeof(ChartBase),
            new PropertyMetadata(OnSeriesStrokeThicknessChanged));

        private static void OnSeriesStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }
        #endregion SeriesStrokeThickness Property     

        #region Virtual X range

        /// <summary>
        /// While no start is stored, the getter returns XAxis.ActualMinValue, provided an X axis
        /// exists. The stored value stays null, so reading this property and writing the result
        /// back would turn the fallback into a fixed start. Example: unset, axis minimum 0 gives 0.
        /// </summary>
        public object ActualXRangeStart
        {
            get
            {
                object rangeStart = GetValue(ActualXRangeStartProperty);

                if (rangeStart == null && XAxis != null)
                {
                    return XAxis.ActualMinValue;
                }
                else
                {
                    return rangeStart;
                }
            }

            set { SetValue(ActualXRangeStartProperty, value); }
        }

        public static readonly DependencyProperty ActualXRangeStartProperty =
            DependencyProperty.Register("ActualXRangeStart", typeof(object), typeof(XYChart),
            new PropertyMetadata(OnActualXRangeStartChanged));

        /// <summary>
        /// Every change of the actual start, including clearing it to null, goes to
        /// ChartAreasManager and invalidates the coordinate ranges. The trace text shows "null"
        /// when cleared.
        /// </summary>
        private static void OnActualXRangeStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.XRangeStart = e.NewValue;
            chart.InvalidateCoordinateRanges("ActualXRangeStart = " + (e.NewValue == null ? "null" : e.NewValue.ToString()));
        }

        /// <summary>
        /// Mirrors ActualXRangeStart, falling back to XAxis.ActualMaxValue while no end is stored.
        /// </summary>
        public object ActualXRangeEnd
        {
            get
            {
                object rangeEnd = GetValue(ActualXRangeEndProperty);

                if (rangeEnd == null && XAxis != null)
                {
                    return XAxis.ActualMaxValue;
                }
                else
                {
                    return rangeEnd;
                }
            }

            set { SetValue(ActualXRangeEndProperty, value); }
        }

        public static readonly DependencyProperty ActualXRangeEndProperty =
            DependencyProperty.Register("ActualXRangeEnd", typeof(object), typeof(XYChart),
            new PropertyMetadata(OnActualXRangeEndChanged));

        private static void OnActualXRangeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.XRangeEnd = e.NewValue;
            chart.InvalidateCoordinateRanges("ActualXRangeEnd = " + (e.NewValue == null ? "null" : e.NewValue.ToString()));
        }
        #endregion Virtual X range

        #region CoordinatesPaddingPercentage Property

        public Thickness CoordinatesPaddingPercentage
        {
            get { return (Thickness)GetValue(CoordinatesPaddingPercentageProperty); }
            set { SetValue(CoordinatesPaddingPercentageProperty, value); }
        }

        public static readonly DependencyProperty CoordinatesPaddingPercentageProperty =
            DependencyProperty.Register("CoordinatesPaddingPercentage", typeof(Thickness), typeof(XYChart),
            new PropertyMetadata(OnCoordinatesPaddingPercentageChanged));

        /// <summary>
        /// The padding is handed to ChartAreasManager as a whole Thickness, and the ranges are
        /// recomputed because padding changes the mapped extent.
        /// </summary>
        private static void OnCoordinatesPaddingPercentageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;

            chart.ChartAreasManager.SetCoordinatesPaddingPercentage((Thickness)e.NewValue);
            chart.InvalidateCoordinateRanges("OnCoordinatesPaddingPercentageChanged");
        }
        #endregion CoordinatesPaddingPercentage Property

        /// <summary>
        /// Every axis of every chart area, as collected by ChartAreasManager; the chart keeps no
        /// list of its own.
        /// </summary>
        public AxisCollection Axes
        {
            get { return ChartAreasManager.AllAxes; }
        }

        /// <summary>
        /// Compares against the root series' range, not the ActualXRange* values, and does nothing
        /// when both ends are equal under object.Equals. Boxed numbers compare by value only within
        /// the same type, so a boxed 5.0 equals 5.0 but not an int 5. The message is built before
        /// the assignments so it shows the old range. Each assignment also invalidates coordinate
        /// ranges through its callback.
        /// </summary>
        internal void SetXRange(object xRangeStart, object xRangeEnd)
        {
            if (!object.Equals(RootSeries.XRangeStart, xRangeStart) || !object.Equals(RootSeries.XRangeEnd, xRangeEnd))
            {
                string mes = string.Format("ChartXY: SetXRange: [{0:g},{1:g}] --> [{2:g},{3:g}]", RootSeries.XRangeStart, RootSeries.XRangeEnd, xRangeStart, xRangeEnd);
                ActualXRangeStart = xRangeStart;
                ActualXRangeEnd = xRangeEnd;
                InvalidateChartVisual(mes);
            }
        }

        /// <summary>
        /// The Y range is not mirrored on the chart; it is passed straight to ChartAreasManager.
        /// </summary>
        internal void SetYRange(object yRangeStart, object yRangeEnd)
        {
            ChartAreasManager.SetYRange(yRangeStart, yRangeEnd);
        }

        /// <summary>
        /// Set once in the constructor and the target of XAML content; it cannot be replaced from
        /// outside.
        /// </summary>
        public XYMainChartAreaMemberCollection XYChartMainArea{get; private set;}

        /// <summary>
        /// Shortcuts to the member collections of the four axis areas held by ChartAreasManager.
        /// </summary>
        public AxisChartAreaMembers XAxisArea { get { return ChartAreasManager.X1AxisAreaMembers; } }
        public AxisChartAreaMembers YAxisArea { get { return ChartAreasManager.Y1AxisAreaMembers; } }
        public AxisChartAreaMembers X2AxisArea { get { return ChartAreasManager.X2AxisAreaMembers; } }
        public AxisChartAreaMembers Y2AxisArea { get { return ChartAreasManager.Y2AxisAreaMembers; } }

        /// <summary>
        /// Hides the base member with new; reads and writes go to
        /// ActualHighlightXCoordinateOnHover, which the constructor sets to false.
        /// </summary>
        public virtual new bool HighlightXCoordinateOnHover { get { return ActualHighlightXCoordinateOnHover; } set { ActualHighlightXCoordinateOnHover = value; } }

        #region EnableXCoordinatePopup Property

        public bool EnableXCoordinatePopup
        {
            get { return (bool)GetValue(EnableXCoordinatePopupProperty); }
            set { SetValue(EnableXCoordinatePopupProperty, value); }
        }

        public static readonly DependencyProperty EnableXCoordinatePopupProperty =
            DependencyProperty.Register("EnableXCoordinatePopup", typeof(bool), typeof(XYChart),
            new PropertyMetadata(false, OnEnableXCoordinatePopupChanged));

        private static void OnEnableXCoordinatePopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
        }
        #endregion EnableXCoordinatePopup Property

        #region XCoordinatePopup Property

        public XCoordinatePopup XCoordinatePopup
        {
            get { return (XCoordinatePopup)GetValue(XCoordinatePopupProperty); }
            set { SetValue(XCoordinatePopupProperty, value); }
        }

        public static readonly DependencyProperty XCoordinatePopupProperty =
            DependencyProperty.Register("XCoordinatePopup", typeof(XCoordinatePopup), typeof(XYChart), new PropertyMetadata(OnXCoordinatePopupChanged));


        private static void OnXCoordinatePopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XYChart chart = (XYChart)o;
        }
        #endregion XCoordinatePopup Property

        /// <summary>
        /// Maps InnerGrid's corners (0,0) and (InnerGridSize) into the chart's own coordinates, so
        /// the result is relative to the chart, not the screen. Example: a grid offset by (40,10)
        /// with size 300x200 and no scaling gives X=40, Y=10, Width=300, Height=200.
        /// </summary>
        public Rect GetMainAreaScreenRect()
        {
            GeneralTransform innerGridTransfomer = InnerGrid.TransformToVisual(this);

            Point topLeft = innerGridTransfomer.Transform(new Point(0, 0));
            Point bottomRight = innerGridTransfomer.Transform(new Point(InnerGridSize.Width, InnerGridSize.Height));

            Rect mainAreaScreenRect = new Rect
            {
                X = topLeft.X,
                Y = topLeft.Y,
                Width = bottomRight.X - topLeft.X,
                Height = bottomRight.Y - topLeft.Y,
            };
            return mainAreaScreenRect;
        }

        internal object XRangeStartShadow { get; set; }

        internal object XRangeEndShadow { get; set; }

        /// <summary>
        /// Handles both hover and left click; the popup is shown only when an instance exists and
        /// EnableXCoordinatePopup is true.
        /// </summary>
        private void XYChart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (XCoordinatePopup != null && EnableXCoordinatePopup)
            {
                XCoordinatePopup.Show(this, e.XCoordinate);
            }
        }

        /// <summary>
        /// Hides the popup when the pointer leaves the chart, under the same two conditions that
        /// allow showing it.
        /// </summary>
        private void XYChart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (XCoordinatePopup != null && EnableXCoordinatePopup)
            {
                XCoordinatePopup.Hide();
            }
        }

        /// <summary>
        /// An explicitly set XRangeStart or XRangeEnd wins. Otherwise that end is taken from the X
        /// dimension of the mapped data. With no data points it keeps its previous value. The start
        /// is settled and pushed with UpdateXStart before the end is handled. Example: XRangeEnd
        /// unset and data X running from 1 to 12 gives ActualXRangeEnd = 12.
        /// </summary>
        internal override void ProcessAfterDataSource()
        {
            if (Utils.IsSet(XRangeStartProperty, this))
            {
                ActualXRangeStart = XRangeStart;
            }
            else
            {
                if (RootSeries.HasDataPoints())
                {
                    ActualXRangeStart = CoordinatesMapping.XAxisMapping.Dimension.MinValue;
                }
            }
            ChartAreasManager.UpdateXStart();

            if (Utils.IsSet(XRangeEndProperty, this))
            {
                ActualXRangeEnd = XRangeEnd;
            }
            else
            {
                if (RootSeries.HasDataPoints())
                {
                    ActualXRangeEnd = CoordinatesMapping.XAxisMapping.Dimension.MaxValue;
                }
            }
            ChartAreasManager.UpdateXEnd();
        }

        /// <summary>
        /// Copies the axis mapping's visible minimum and maximum into its actual logical minimum
        /// and maximum, each side only when non-null. It needs XAxis to be non-null. The trace
        /// shows each result next to the matching ActualXRange* value for comparison.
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
    /// Mirrors its items into the main chart area in one of two modes. With
    /// InInternalContentsUpdate set, each change is applied directly to RootSeries.SubSeries and
    /// Members; otherwise the area's contents are rebuilt from the whole collection. In both modes
    /// the item's visuals are added to or removed from AreaMembersContainer.
    /// </summary>
    public class XYMainChartAreaMemberCollection : System.Collections.ObjectModel.Collection<IXYMainChartAreaMember>
    {
        internal XYMainChartAreaMemberCollection(XYChart chart)
        {
            this.chart = chart;
            // Starts false, so changes made from XAML or user code take the rebuild path.
            InInternalContentsUpdate = false;
        }

        /// <summary>
        /// Goes through Remove and therefore RemoveItem, so the area and the visuals are updated
        /// too.
        /// </summary>
        internal static void Remove(XYMainChartAreaMemberCollection collection, IXYMainChartAreaMember member)
        {
            collection.Remove(member);
        }

        internal bool InInternalContentsUpdate { get; set; }

        #region implementation

        /// <summary>
        /// Resolved on every access, so it follows whichever main area ChartAreasManager holds at
        /// the time.
        /// </summary>
        private MainChartArea MainChartArea { get { return chart.ChartAreasManager.MainChartArea; } }

        /// <summary>
        /// The base insert runs first so that PopulateMainChartArea, which walks this collection,
        /// already sees the new item.
        /// </summary>
        protected override void InsertItem(int index, IXYMainChartAreaMember item)
        {
            base.InsertItem(index, item);

            if (InInternalContentsUpdate)
            {
                MainChartArea.RootSeries.SubSeries.Add(item as SeriesBase);
                (item as MainChartAreaMember).Context = chart.ChartAreasManager;
                MainChartArea.MembersAdd(item as MainChartAreaMember);
            }
            else
            {
                PopulateMainChartArea();
            }

            // A series adds its own visuals; any other member is itself the child element placed
            // in the container.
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
            // The member is read before base.RemoveItem, because afterwards this[index] no longer
            // refers to it.
            MainChartAreaMember member = this[index] as MainChartAreaMember;

            // In the direct path, SubSeries and Members are updated while this[index] still names
            // the item, and only then is it removed from the list.
            if (InInternalContentsUpdate)
            {
                MainChartArea.RootSeries.SubSeries.Remove(this[index] as SeriesBase);
                MainChartArea.Members.Remove(this[index] as MainChartAreaMember);
                base.RemoveItem(index);
            }
            else // The series is explicitly removed from the main chart area. There is no way to remove series from the .Members. We will re-create the chart area's content
            {
                // The member is detached and removed before the rebuild, so PopulateMainChartArea
                // no longer includes it.
                member.DetachAreaMember();
                base.RemoveItem(index);
                PopulateMainChartArea();
            }

            if (member is SeriesBase)
            {
                (member as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
            }
            else
            {
                // A non-series member is detached before it leaves the container's children.
                Utils.Detach(member);
                chart.AreaMembersContainer.Children.Remove(member);
            }
        }

        /// <summary>
        /// Clears the area's members, the root series' SubSeries and the members' visuals.
        /// </summary>
        protected override void ClearItems()
        {
            // Visuals are removed while the items can still be enumerated, before base.ClearItems
            // empties the list.
            foreach (IXYMainChartAreaMember item in this)
            {
                if (item is SeriesBase)
                {
                    (item as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
                }
                else
                {
                    chart.AreaMembersContainer.Children.Remove(item as MainChartAreaMember);
                }
            }
            base.ClearItems();
            MainChartArea.MembersClear();
            MainChartArea.RootSeries.SubSeries.Clear();
        }

        /// <summary>
        /// Rebuilds the area in this collection's order. Non-series members are added as they
        /// appear. The root series is added once, at the position of the first series, and every
        /// series becomes one of its sub-series. Example: items [A, S1, B, S2], where S1 and S2 are
        /// series, give Members A, RootSeries, B and SubSeries S1, S2. With no series at all, the
        /// root series is not a member.
        /// </summary>
        private void PopulateMainChartArea()
        {
            MainChartArea.MembersClear();
            MainChartArea.RootSeries.SubSeries.Clear();
            bool rootSeriesAdded = false;
           
            foreach (IXYMainChartAreaMember mcam in this)
            {
                if (mcam is SeriesBase)
                {
                    if (!rootSeriesAdded)
                    {
                        MainChartArea.MembersAdd(MainChartArea.RootSeries);
                    }
                    rootSeriesAdded = true;
                    MainChartArea.RootSeries.SubSeries.Add(mcam as SeriesBase);
                }
                else
                {
                    MainChartArea.MembersAdd(mcam as MainChartAreaMember);
                }
            }
            // A rebuild can change both the series set and the layout, so both series and the
            // chart visual are invalidated.
            MainChartArea.ChartAreasManager.Chart.InvalidateSeriesAndChartVisual("XYChart.MainChartArea populated");
        }
        #endregion implementation

        XYChart chart;
    }
}
