/*
 * A WPF control that draws pie and donut charts on top of ChartBase. Each appearance setting is a
 * dependency property whose change callback passes the value on where needed and then invalidates
 * the chart visual so it redraws. ChartKind goes to the root series, the radii to the donut radius
 * fields, and thickness and slice shift to CoordinatesMapping. SetAnglesAndRefresh sets both
 * angles with the per-property redraws held back and then performs one update. Content placed in
 * XAML goes into PieChartMainArea.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Charting component that displays pie and donut charts.
    /// </summary>
    /// <remarks>
	/// <para>
	/// Set the ChartKind property to change to display a donut chart.
	/// </para>
	/// 
	/// <para>
	/// Set the StartingAngle and EndingAngle in degrees to form pie slices instead
	/// of full circles.
	/// </para>
	///	
    /// <para>
    /// Set the RelativeInnerCircleRadius property to control the inner radius of a donut chart and the
    /// RelativeCircleRadius property to control its outer radius.
    /// </para>
	/// 
    /// <para>
    /// Use the PieChartMainArea collection property to add members to the main chart area.
    /// </para>
    /// </remarks>

    [ContentProperty("PieChartMainArea")]
    public class PieChart : ChartBase
    {

	    /// <summary>
	    /// Initializes an instance of PieChart
	    /// </summary>
        public PieChart()
        {
            // base.ChartKind is the ChartBase member; the PieChartKind property declared below is
            // a separate property on this class.
            base.ChartKind = ComponentArt.Win.DataVisualization.Charting.ChartKind.Pie;
            PieChartMainArea = new PieMainChartAreaMemberCollection(this);
            // The root series gets the default kind here because WPF does not run
            // OnChartKindChanged for a property's default value.
            RootSeries.SetChartKind(ChartKind);
            // The hover highlight of the X coordinate is off by default.
            ActualHighlightXCoordinateOnHover = false;
            // Shadows are switched on by default.
            ChartAreasManager.RootSeries.EnableShadows = true;
            // The data-point popup is off by default.
            EnableDataPointPopup = false;
        }




        /// <summary>
        /// Gets or Sets the kind of Pie chart that should be displayed.
        /// </summary>
        public PieChartKind ChartKind
        {
            get { return (PieChartKind)GetValue(ChartKindProperty); }
            set { SetValue(ChartKindProperty, value); }
        }
        /// <summary>
        /// Handles changes to the ChartKindProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // The root series is updated first, so the redraw requested below already uses the new
            // kind.
            chart.RootSeries.SetChartKind(chart.ChartKind);
            // The internal 3D flag is on only for Donut and Pie; any other kind turns it off.
            chart.InternalIs3D = (((PieChartKind)e.NewValue) == PieChartKind.Donut || ((PieChartKind)e.NewValue) == PieChartKind.Pie);
            chart.InvalidateChartVisual("ChartKindChanged");
        }

        /// <summary>
        /// Identifies the <see cref="ChartKind"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartKindProperty =
            DependencyProperty.Register("ChartKind", typeof(PieChartKind), typeof(PieChart),
                new PropertyMetadata(PieChartKind.Pie, OnChartKindChanged));




        /// <summary>
        /// Gets or Sets the starting angle of arcs in the pie chart data display.
        /// </summary>
        public double StartingAngle
        {
            get { return (double)GetValue(StartingAngleProperty); }
            set { SetValue(StartingAngleProperty, value); }
        }
        /// <summary>
        /// Handles changes to the StartingAngleProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnStartingAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // Skipped while SetAnglesAndRefresh is assigning both angles, so an angle pair causes
            // one redraw instead of two.
            if (!chart.holdRefreshOnAngleChange) chart.InvalidateChartVisual("StartingAngle changed");
        }

        /// <summary>
        /// Identifies the <see cref="StartingAngle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartingAngleProperty =
            DependencyProperty.Register("StartingAngle", typeof(double), typeof(PieChart),
                new PropertyMetadata(0.0, OnStartingAngleChanged));







        /// <summary>
        /// Gets or Sets the ending angle of arcs in the pie chart data display.
        /// </summary>
        public double EndingAngle
        {
            get { return (double)GetValue(EndingAngleProperty); }
            set { SetValue(EndingAngleProperty, value); }
        }
        /// <summary>
        /// Handles changes to the EndingAngleProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnEndingAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // Held back by the same flag as StartingAngle, for the same single-redraw reason.
            if (!chart.holdRefreshOnAngleChange) chart.InvalidateChartVisual("EndingAngle changed");
        }

        /// <summary>
        /// Identifies the <see cref="EndingAngle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndingAngleProperty =
            DependencyProperty.Register("EndingAngle", typeof(double), typeof(PieChart),
            new PropertyMetadata(360.0, OnEndingAngleChanged));













        /// <summary>
        /// Gets or Sets the relative inner circle radius. 
        /// </summary>
        public double RelativeInnerCircleRadius
        {
            get { return (double)GetValue(RelativeInnerCircleRadiusProperty); }
            set { SetValue(RelativeInnerCircleRadiusProperty, value); }
        }
        /// <summary>
        /// Handles changes to the RelativeInnerCircleRadiusProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnRelativeInnerCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // Copied into RelativeDonutInnerCircleRadius before the redraw, so the drawing reads
            // the new inner radius.
            chart.RelativeDonutInnerCircleRadius = (double)e.NewValue;
            chart.InvalidateChartVisual("RelativeInnerCircleRadius changed");
        }


        /// <summary>
        /// Identifies the <see cref="RelativeInnerCircleRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativeInnerCircleRadiusProperty =
            DependencyProperty.Register("RelativeInnerCircleRadius", typeof(double), typeof(PieChart),
                new PropertyMetadata(0.0, OnRelativeInnerCircleRadiusChanged));




        /// <summary>
        /// Gets or Sets the relative circle radius.
        /// </summary>
        public double RelativeCircleRadius
        {
            get { return (double)GetValue(RelativeCircleRadiusProperty); }
            set { SetValue(RelativeCircleRadiusProperty, value); }
        }
        /// <summary>
        /// Handles changes to the RelativeCircleRadiusProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnRelativeCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // Copied into RelativeDonutOuterCircleRadius before the redraw, so the drawing reads
            // the new outer radius. The default is 0.9.
            chart.RelativeDonutOuterCircleRadius = (double)e.NewValue;
            chart.InvalidateChartVisual("RelativeCircleRadius changed");
        }

        /// <summary>
        /// Identifies the <see cref="RelativeCircleRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativeCircleRadiusProperty = DependencyProperty.Register("RelativeCircleRadius",
            typeof(double), typeof(PieChart), new PropertyMetadata(0.9, OnRelativeCircleRadiusChanged));






        /// <summary>
        /// Gets or Sets the pie thickness.
        /// </summary>
        public double PieThickness
        {
            get { return (double)GetValue(PieThicknessProperty); }
            set { SetValue(PieThicknessProperty, value); }
        }
        /// <summary>
        /// Handles changes to the PieThicknessProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnPieThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // Stored on CoordinatesMapping before the invalidation, so the redraw uses the new
            // thickness.
            chart.CoordinatesMapping.PieThickness = (double)e.NewValue;
            chart.InvalidateChartVisual("OnPieThicknessChanged");
        }

        /// <summary>
        /// Identifies the <see cref="PieThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PieThicknessProperty = DependencyProperty.Register("PieThickness",
            typeof(double), typeof(PieChart), new PropertyMetadata(0.0, OnPieThicknessChanged));




        /// <summary>
        /// Gets or Sets the maximum allowed shift of a slice away from the center to draw an exploded chart.
        /// </summary>
        public double AllowMaximumPieShift
        {
            get { return (double)GetValue(AllowMaximumPieShiftProperty); }
            set { SetValue(AllowMaximumPieShiftProperty, value); }
        }
        /// <summary>
        /// Handles changes to the AllowMaximumPieShiftProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnAllowMaximumPieShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Cast to ChartBase because only base members are touched: the slice-shift limit goes
            // to CoordinatesMapping and the chart is redrawn.
            ChartBase chart = (ChartBase)o;
            chart.CoordinatesMapping.AllowMaximumPieShift = (double)e.NewValue;
            chart.InvalidateChartVisual("OnAllowMaximumPieShiftChanged");
        }

        /// <summary>
        /// Identifies the <see cref="AllowMaximumPieShift"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowMaximumPieShiftProperty = DependencyProperty.Register("AllowMaximumPieShift",
            typeof(double), typeof(PieChart), new PropertyMetadata(0.0, OnAllowMaximumPieShiftChanged));




        /// <summary>
        /// Gets or Sets a value indicating whether the slices should be displayed with a gradient or a solid color.
        /// </summary>
        public bool EnableGradient
        {
            get { return (bool)GetValue(EnableGradientProperty); }
            set { SetValue(EnableGradientProperty, value); }
        }
        /// <summary>
        /// Handles changes to the EnableGradientProperty.
        /// </summary>
        /// <param name="o">The <see cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnEnableGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // No other state is updated; the redraw reads EnableGradient directly.
            chart.InvalidateChartVisual("OnEnableGradientChanged");
        }

        /// <summary>
        /// Identifies the <see cref="EnableGradient"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableGradientProperty = DependencyProperty.Register("EnableGradient",
            typeof(bool), typeof(PieChart), new PropertyMetadata(true, OnEnableGradientChanged));







        /// <summary>
        /// Gets the definition of main chart area members.
        /// </summary>
        public PieMainChartAreaMemberCollection PieChartMainArea { get; private set; }

        /// <summary>
        /// All four margin overrides return the same fixed fraction, 0.05, so the pie area is inset
        /// equally on every side.
        /// </summary>
        internal override double LeftMarginFraction
        {
            get { return (0.05); }
        }

        internal override double TopMarginFraction
        {
            get { return (0.05); }
        }

        internal override double RightMarginFraction
        {
            get { return (0.05); }
        }

        internal override double BottomMarginFraction
        {
            get { return (0.05); }
        }


        internal override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator()
        {
            return (base.DefaultAnimator());
        }

        /// <summary>
        /// Raised only inside SetAnglesAndRefresh; both angle callbacks read it to decide whether
        /// to invalidate.
        /// </summary>
        bool holdRefreshOnAngleChange;
        /// <summary>
        /// The flag must be raised before the two assignments and lowered only after
        /// FinishUpdatingChartVisual. Otherwise each angle callback would invalidate on its own,
        /// giving two redraws with a half-updated angle pair in between. The single update is
        /// tagged "Animation".
        /// </summary>
        internal void SetAnglesAndRefresh(double startingAngle, double endingAngle)
        {
            holdRefreshOnAngleChange = true;
            StartingAngle = startingAngle;
            EndingAngle = endingAngle;
            FinishUpdatingChartVisual("Animation");
            holdRefreshOnAngleChange = false;
        }

    }
}
