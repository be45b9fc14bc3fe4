/*
 * Holds the per-point helpers used by charts: a collection that finds a point by its X value, an
 * annotation settings object that resolves its alignment and template per point, and popup logic
 * that fills the chart's shared ChartPopup and places it over a point. CreateVisual is the popup
 * entry point. It stores the target point and the mouse position, then gets an anchor from
 * DataPointPosition. It then refreshes the popup's index and value contexts through UpdateContext,
 * and finally hides or shows the chart's popup. The popup's Tag and the remembered oldPosition let
 * a repeated call return early without redrawing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Charting;
using Path = System.Windows.Shapes.Path;
using Thickness = System.Windows.Thickness;
using Point = System.Windows.Point;

namespace ComponentArt.Win.DataVisualization.Charting {
    public class DataPointCollection : ObservableCollection<DataPoint> {

        /// <summary>
        /// Scans points in collection order and uses the X object's Equals, so the first match wins
        /// when X values repeat, and an empty collection or no match gives null. Boxed numbers only
        /// match the same type: if a point's X holds a double 3.0, passing an int 3 finds nothing.
        /// </summary>
        internal DataPoint GetPointAtX(object xCoordinate) {
            foreach (DataPoint dp in this) {
                if (dp.X.Equals(xCoordinate)) {
                    return dp;
                }
            }
            return null; // none found
        }
    }

    #region first attempt

    #region DataPointAnnotation
    /// <summary>
    /// Placement and styling settings for annotations on data points. Code that draws a point's
    /// annotation should read them through ActualVerticalAlignment and ActualTemplate, which fill
    /// in defaults that depend on that point's chart kind and chart type.
    /// </summary>
    public class DataPointAnnotation : DependencyObject {
        #region dependency properties

        /// <summary>
        /// Defaults to Center, so reading the property never says whether it was set explicitly;
        /// ActualVerticalAlignment uses Utils.IsSet for that.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(DataPointAnnotation), new PropertyMetadata(HorizontalAlignment.Center, OnHorizontalAlignmentChanged));
        public HorizontalAlignment HorizontalAlignment {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }
        private static void OnHorizontalAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(DataPointAnnotation), new PropertyMetadata(VerticalAlignment.Center, OnVerticalAlignmentChanged));
        public VerticalAlignment VerticalAlignment {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }
        private static void OnVerticalAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(DataPointAnnotation), new PropertyMetadata(OnTemplateChanged));
        public DataTemplate Template {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }
        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        /// <summary>
        /// RelativeX and RelativeY both default to 0.5.
        /// </summary>
        public static readonly DependencyProperty RelativeXProperty = DependencyProperty.Register("RelativeX", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(0.5, OnRelativeXChanged));
        public double RelativeX {
            get { return (double)GetValue(RelativeXProperty); }
            set { SetValue(RelativeXProperty, value); }
        }
        private static void OnRelativeXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty RelativeYProperty = DependencyProperty.Register("RelativeY", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(0.5, OnRelativeYChanged));
        public double RelativeY {
            get { return (double)GetValue(RelativeYProperty); }
            set { SetValue(RelativeYProperty, value); }
        }
        private static void OnRelativeYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        /// <summary>
        /// The metadata gives no default value, so the property system supplies 0.0 for this
        /// double.
        /// </summary>
        public static readonly DependencyProperty RelativeRadialOffsetProperty = DependencyProperty.Register("RelativeRadialOffset", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(OnRelativeRadialOffsetChanged));
        public double RelativeRadialOffset {
            get { return (double)GetValue(RelativeRadialOffsetProperty); }
            set { SetValue(RelativeRadialOffsetProperty, value); }
        }
        private static void OnRelativeRadialOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(0.0, OnHorizontalOffsetChanged));
        public double HorizontalOffset {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }
        private static void OnHorizontalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        /// <summary>
        /// Default brush is black at alpha 128 (about half opaque); as a metadata default, this one
        /// brush instance is shared by every annotation that does not set LineStroke.
        /// </summary>
        public static readonly DependencyProperty LineStrokeProperty = DependencyProperty.Register("LineStroke", typeof(Brush), typeof(DataPointAnnotation), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), OnLineStrokeChanged));
        public Brush LineStroke {
            get { return (Brush)GetValue(LineStrokeProperty); }
            set { SetValue(LineStrokeProperty, value); }
        }

        private static void OnLineStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(1.0, OnLineThicknessChanged));
        public double LineThickness {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }
        private static void OnLineThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        /// <summary>
        /// The MinimumPercentage and MaximumPercentage defaults span the whole double range.
        /// </summary>
        public static readonly DependencyProperty MinimumPercentageProperty = DependencyProperty.Register("MinimumPercentage", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(double.MinValue, OnMinimumPercentageChanged));
        public double MinimumPercentage {
            get { return (double)GetValue(MinimumPercentageProperty); }
            set { SetValue(MinimumPercentageProperty, value); }
        }
        private static void OnMinimumPercentageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }

        public static readonly DependencyProperty MaximumPercentageProperty = DependencyProperty.Register("MaximumPercentage", typeof(double), typeof(DataPointAnnotation), new PropertyMetadata(double.MaxValue, OnMaximumPercentageChanged));
        public double MaximumPercentage {
            get { return (double)GetValue(MaximumPercentageProperty); }
            set { SetValue(MaximumPercentageProperty, value); }
        }
        private static void OnMaximumPercentageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointAnnotation dpa = (DataPointAnnotation)o;
        }
        #endregion dependency properties


        /// <summary>
        /// An explicitly set VerticalAlignment always wins. Otherwise Marker, Bubble, Area, Area2D
        /// and Line points get Bottom, and any other kind falls through to the registered default
        /// Center. For example, an unset annotation on a Line point gives Bottom, and on a pie
        /// point gives Center.
        /// </summary>
        internal VerticalAlignment ActualVerticalAlignment(DataPoint dataPoint) {
            if (Utils.IsSet(VerticalAlignmentProperty, this)) { return VerticalAlignment; }
            else if (!Utils.IsSet(VerticalAlignmentProperty, this)) {
                if (dataPoint.ActualChartKind == ChartKind.Marker || dataPoint.ActualChartKind == ChartKind.Bubble ||
                     dataPoint.ActualChartKind == ChartKind.Area || dataPoint.ActualChartKind == ChartKind.Area2D ||
                     dataPoint.ActualChartKind == ChartKind.Line) {
                    return VerticalAlignment.Bottom;
                }
            }
            return VerticalAlignment; // default method if annotation is already defined
        }

        /// <summary>
        /// An explicit Template wins. Without one, the chart's DefaultDataTemplates are looked up
        /// under the pie key for a PieChart and the general key otherwise. If still nothing is
        /// found, including when the point has no chart, an exception naming the series Id goes to
        /// Utils.ExceptionHandler and null is returned if that returns.
        /// </summary>
        internal DataTemplate ActualTemplate(DataPoint dataPoint) {
            DataTemplate dt = Template;
            if (dt == null && dataPoint.Chart != null) {
                if (dataPoint.Chart is PieChart) {   // if its pie, use other template
                    dt = dataPoint.Chart.DefaultDataTemplates[(object)"DataPointAnnotationPie"] as DataTemplate;
                }
                else {
                    dt = dataPoint.Chart.DefaultDataTemplates[(object)"DataPointAnnotation"] as DataTemplate;
                }
            }
            if (dt != null) { return dt; }
            Utils.ExceptionHandler(this, new Exception("Data point annotation template is not defined for series '" + dataPoint.Series.Id + "'."));
            return null;
        }

    }
    #endregion DataPointAnnotation

    #region DataPointAnnotationCollection
    /// <summary>
    /// Plain Collection, so unlike DataPointCollection it raises no change notifications when
    /// annotations are added or removed.
    /// </summary>
    public class DataPointAnnotationCollection : System.Collections.ObjectModel.Collection<DataPointAnnotation> {
    }
    #endregion DataPointAnnotationCollection

    #region DataPointPopup
    /// <summary>
    /// Drives the single popup owned by the chart (Chart.ChartPopup) rather than creating its own
    /// visual; it only decides content, position and whether to show or hide.
    /// </summary>
    public class DataPointPopup : DependencyObject {

        /// <summary>
        /// Point the popup currently targets; CreateVisual sets it before anything else, because
        /// DataPointPosition and UpdateContext read it.
        /// </summary>
        protected DataPoint dataPoint;
        /// <summary>
        /// Anchor of the last popup that reached the show stage, compared with the new anchor to
        /// skip redraws; starts as (0,0).
        /// </summary>
        private Point oldPosition;

        #region dependency properties

        /// <summary>
        /// NaN means unset: DataPointPosition then picks 1 for pie-like series and 0.5 otherwise
        /// for X.
        /// </summary>
        public static readonly DependencyProperty RelativePositionXProperty = DependencyProperty.Register("RelativePositionX", typeof(double), typeof(DataPointPopup), new PropertyMetadata(double.NaN, OnRelativePositionXChanged));
        public double RelativePositionX {
            get { return (double)GetValue(RelativePositionXProperty); }
            set { SetValue(RelativePositionXProperty, value); }
        }
        private static void OnRelativePositionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointPopup popup = (DataPointPopup)o;
        }

        /// <summary>
        /// NaN means unset: DataPointPosition then picks 0.5 for pie-like series and 1 otherwise
        /// for Y.
        /// </summary>
        public static readonly DependencyProperty RelativePositionYProperty = DependencyProperty.Register("RelativePositionY", typeof(double), typeof(DataPointPopup), new PropertyMetadata(double.NaN, OnRelativePositionYChanged));
        public double RelativePositionY {
            get { return (double)GetValue(RelativePositionYProperty); }
            set { SetValue(RelativePositionYProperty, value); }
        }
        private static void OnRelativePositionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointPopup popup = (DataPointPopup)o;
        }

        /// <summary>
        /// With no value template, UpdateContext sets the popup's Value to an empty string instead
        /// of a point context.
        /// </summary>
        public static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(DataPointPopup), new PropertyMetadata(null, OnValueTemplateChanged));
        public DataTemplate ValueTemplate {
            get { return (DataTemplate)GetValue(ValueTemplateProperty); }
            set { SetValue(ValueTemplateProperty, value); }
        }
        private static void OnValueTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointPopup popup = (DataPointPopup)o;
        }

        /// <summary>
        /// When unset, ActualIndexTemplate falls back to the chart-wide default
        /// "DataPointPopupIndex" template.
        /// </summary>
        public static readonly DependencyProperty IndexTemplateProperty = DependencyProperty.Register("IndexTemplate", typeof(DataTemplate), typeof(DataPointPopup), new PropertyMetadata(OnIndexTemplateChanged));
        public DataTemplate IndexTemplate {
            get { return (DataTemplate)GetValue(IndexTemplateProperty); }
            set { SetValue(IndexTemplateProperty, value); }
        }
        private static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            DataPointPopup popup = (DataPointPopup)o;
        }
        #endregion dependency properties

        /// <summary>
        /// Popups start anchored to the data point rather than following the pointer.
        /// </summary>
        public DataPointPopup() {
            MouseTracking = false;
        }

        /// <summary>
        /// When true, DataPointPosition returns MousePosition unchanged, with no coordinate
        /// transform.
        /// </summary>
        public bool MouseTracking { get; set; }
        internal Point MousePosition { get; set; }

        private DataTemplate ActualValueTemplate {
            get {
                if (ValueTemplate != null) { return ValueTemplate; }
                return null;
            }
        }

        /// <summary>
        /// The default lookup means an index template is normally found, so the popup's Index is
        /// usually a DataPointContext. The raw X value is used only when both the property and the
        /// default entry are missing.
        /// </summary>
        private DataTemplate ActualIndexTemplate {
            get {
                if (IndexTemplate != null) { return IndexTemplate; }
                return (ChartBase.GetDefaultDataTemplates())[(object)("DataPointPopupIndex")] as DataTemplate;
            }
        }

        internal void CreateVisual(DataPoint activeDataPoint, Point position) {
            // Must come first: every later step, including the early returns, reads the point
            // through the dataPoint field.
            DataPoint = activeDataPoint;

            ComponentArt.Win.DataVisualization.Common.DashboardPopup dataPointPopup = dataPoint.Chart.ChartPopup;
            // Without a chart popup, nothing is shown and the stored point, mouse position and
            // oldPosition are left as they were.
            if (dataPointPopup == null) { return; }
            // Remove the popup if the data point contains no popup
            if (!dataPoint.Series.ActualEnableDataPointPopup) {
                // Clearing Tag before hiding ensures a later call for this same point cannot match
                // the same-point check and return early.
                dataPointPopup.Tag = null;
                dataPointPopup.Hide();
                return;
            }

            // We cannot use the 'dataPoint.Position' directly here because things (like positioning) are not initialized in dynamic charts
            this.MousePosition = position;
            // The anchor is computed before the same-point check because that check compares it
            // with oldPosition; with MouseTracking on, a moved pointer counts as a new anchor.
            Point pos = DataPointPosition();
            // if the popup is already up and over the data point in question we needn't redraw it
            if (dataPointPopup.Tag == dataPoint && oldPosition == pos) { return; }

            // Tag is set to the point before the NaN check, so a NaN anchor leaves the popup
            // tagged with this point but otherwise unchanged.
            dataPointPopup.Tag = dataPoint;

            double x = pos.X, y = pos.Y;
            // A NaN coordinate, for example from a mouse position that was never set, stops here
            // before any content is updated.
            if (double.IsNaN(x) || double.IsNaN(y)) { return; }

            // We need to update the popup context every time we're about to show a popup,
            // because the target Point may have been moved, and the popup would otherwise
            // render the old Point
            UpdateContext();

            // Recorded before the drag check, so the next call compares against this anchor even
            // if the popup was hidden below.
            oldPosition = pos;
            // Chart.LeftMouseButtonDown signifies a pointer dragging operation
            if (Series.Chart.LeftMouseButtonDown) {
                // Make sure we close the popup now
                dataPointPopup.HideNow();
                // While the left button is held, HideNow runs and Show is skipped. Tag still holds
                // the point here, so a repeat call at the same anchor returns at the same-point
                // check.
                return;
            }
            // Tag is replaced by the boxed anchor. After a show, Tag no longer equals the point,
            // so the same-point check only matches after paths that left Tag as the point, such as
            // the drag hide.
            dataPointPopup.Tag = pos;
            // The anchor is already in PopupParent's coordinates, because DataPointPosition
            // transforms it into that element's space.
            dataPointPopup.Show((FrameworkElement)dataPoint.Chart.PopupParent, pos);
        }

        /// <summary>
        /// Update the data contexts and content templates used in the popup
        /// </summary>
        internal void UpdateContext() {
            // Do we use a popup for tooltips?
            if (dataPoint == null || dataPoint.Chart == null || dataPoint.Chart.ChartPopup == null)
                return;

            // Each call rebuilds both slots from the current point. The index slot gets a
            // DataPointContext plus the template, or the raw X when no template exists. The value
            // slot gets a context plus ValueTemplate, or an empty string. In the fallback cases
            // the popup's templates are not touched.
            ComponentArt.Win.DataVisualization.Common.DashboardPopup dataPointPopup = dataPoint.Chart.ChartPopup;
            DataTemplate valueDT = ActualValueTemplate;
            DataTemplate indexDT = ActualIndexTemplate;
            if (indexDT != null) {
                dataPointPopup.Index = new DataPointContext(dataPoint);
                dataPointPopup.IndexTemplate = indexDT;
            }
            else {
                dataPointPopup.Index = dataPoint.X;
            }
            if (valueDT != null) {
                dataPointPopup.Value = new DataPointContext(dataPoint);
                dataPointPopup.ValueTemplate = valueDT;
            }
            else {
                dataPointPopup.Value = "";
            }
        }


        /// <summary>
        /// Unset defaults give (0.5, 1) for ordinary series and (1, 0.5) for pie-like series. On XY
        /// charts the relative Y is flipped when relative 1 maps lower on screen than relative 0.
        /// The device point is then optionally pinned to the top of the plot and finally converted
        /// from CenterCanvas to PopupParent coordinates.
        /// </summary>
        internal Point DataPointPosition() {
            // We cannot use the 'dataPoint.Position' directly here because things (like positioning) are not initialized 
            // in dynamic charts because the visual tree hasn't been built yet, and several things are still lacking.
            // Instead, we factor the positioning code in DataPoint.Draw() into a function that is useable by both.

            if (MouseTracking || dataPoint.Chart == null) {
                // Also taken when the point has no chart, since the later steps need the chart's
                // canvas and popup parent.
                return this.MousePosition;
            }

            bool pieLike = (Series.IsPieKind);

            double useRelativeX = 0.5;
            double useRelativeY = 0.5;
            if (double.IsNaN(this.RelativePositionX)) {
                if (pieLike) { useRelativeX = 1; }
                else { useRelativeX = 0.5; }
            }
            else { useRelativeX = this.RelativePositionX; }
            if (double.IsNaN(this.RelativePositionY)) {
                if (pieLike) { useRelativeY = 0.5; }
                else { useRelativeY = 1; }
            }
            else { useRelativeY = this.RelativePositionY; }

            // flip y if necessary...
            if (Series.Chart is XYChart) {
                // Device Y grows downward, so relative 1 landing below relative 0 means the axis
                // is drawn reversed or the value is negative. In that case flipping makes the
                // default Y of 1 become 0, which picks whichever end of the point sits higher on
                // screen.
                Point temp = dataPoint.Relative2Device(useRelativeX, 1.0, 0.0);
                if (temp.Y > dataPoint.Relative2Device(useRelativeX, 0, 0).Y) { useRelativeY = 1.0 - useRelativeY; }
            }

            // Depth comes from the series' Z0, so the anchor matches the series' own depth plane.
            Point dp = dataPoint.Relative2Device(useRelativeX, useRelativeY, dataPoint.Series.Z0);
            Point ct = dp;

            // Only vertical XY charts can pin the popup to the plot top; horizontal charts and
            // other chart types keep the point's own device Y.
            if (dataPoint.Chart is XYChart && !dataPoint.Chart.IsHorizontal) {
                XYChart chart = (XYChart)dataPoint.Chart;
                // have popups appear flush with the top of the plot area
                if (chart.PopupPositionOnTop) {
                    ChartCoordinatesMapping ccm = dataPoint.Series.CoordinatesMapping;
                    // The device Y of the Y axis's logical maximum is the plot's top edge;
                    // PopupPositionYOffset is added to it, while the point's device X is kept.
                    double yPos = ccm.Logical2Device(0, ccm.YAxisMapping.ActualLogicalMaxValue, 0).Y + chart.PopupPositionYOffset;
                    ct = new Point(ct.X, yPos);
                }
            }

            // The chart popup is shown relative to PopupParent, so the anchor computed on
            // CenterCanvas must be mapped into that element's coordinates.
            GeneralTransform gt = this.DataPoint.Chart.CenterCanvas.TransformToVisual(this.DataPoint.Chart.PopupParent);
            return gt.Transform(ct);
        }

        internal DataPoint DataPoint {
            get { return dataPoint; }
            set { dataPoint = value; }
        }

        public Series Series {
            get { return DataPoint.Series; }
        }
    }
    #endregion DataPointPopup
    #endregion first attempt
}
