using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Charting;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a pie chart.
    /// </summary>
    [System.Windows.Markup.ContentProperty("PieChartMainArea")]
    public class PieChart : ChartBase
    {

        /// <summary>
        /// Initializes a new instance of the PieChart class.
        /// </summary>
        public PieChart()
            : base()
        {
            // This sets the base class's ChartKind. The PieChart.ChartKind property below hides
            // that member and has a different type.
            base.ChartKind = ComponentArt.Win.DataVisualization.Charting.ChartKind.Pie;
            PieChartMainArea = new PieMainChartAreaMemberCollection(this);
            // The ChartKind property callback does not run for the registered default of Pie. This
            // pushes that default to the root series so it matches before any value is set.
            RootSeries.SetChartKind(this.ChartKind);
            this.ActualHighlightXCoordinateOnHover = false;
            this.ChartAreasManager.RootSeries.EnableShadows = true;
            this.EnableDataPointPopup = false;
        }

        /// <summary>
        /// Gets or sets the kind of the chart.
        /// </summary>
        public PieChartKind ChartKind
        {
            get { return (PieChartKind)GetValue(ChartKindProperty); }
            set { SetValue(ChartKindProperty, value); }
        }

        /// <summary>
        /// Identifies the ChartKind dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartKindProperty = DependencyProperty.Register(
            "ChartKind",
            typeof(PieChartKind),
            typeof(PieChart),
            new PropertyMetadata(PieChartKind.Pie, OnChartKindChanged));

        private static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            chart.RootSeries.SetChartKind(chart.ChartKind);
            // Only Pie and Donut turn on 3D rendering. Any other PieChartKind value turns it off.
            chart.InternalIs3D = ((PieChartKind)e.NewValue == PieChartKind.Donut) || ((PieChartKind)e.NewValue == PieChartKind.Pie);
            chart.InvalidateChartVisual("ChartKindChanged");
        }

        /// <summary>
        /// Gets or sets the angle in degrees that specifies the position of the part (slice) where data point begins.
        /// </summary>
        public double StartingAngle
        {
            get { return (double)GetValue(StartingAngleProperty); }
            set { SetValue(StartingAngleProperty, value); }
        }

        /// <summary>
        /// Identifies the StartingAngle dependency property.
        /// </summary>
        public static readonly DependencyProperty StartingAngleProperty = DependencyProperty.Register(
            "StartingAngle",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(0.0, OnStartingAngleChanged));

        private static void OnStartingAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // SetAnglesAndRefresh raises this flag so that moving both angles triggers a single
            // redraw instead of one per angle.
            if (!chart.holdRefreshOnAngleChange)
            {
                chart.InvalidateChartVisual("StartingAngle changed");
            }
        }

        /// <summary>
        ///  Gets or sets the angle in degrees that specifies the position of the part (slice) where data point ends.
        /// </summary>
        public double EndingAngle
        {
            get { return (double)GetValue(EndingAngleProperty); }
            set { SetValue(EndingAngleProperty, value); }
        }

        /// <summary>
        /// Identifies the EndingAngle dependency property.
        /// </summary>
        public static readonly DependencyProperty EndingAngleProperty = DependencyProperty.Register(
            "EndingAngle",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(360.0, OnEndingAngleChanged));

        private static void OnEndingAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            if (!chart.holdRefreshOnAngleChange)
            {
                chart.InvalidateChartVisual("EndingAngle changed");
            }
        }

        /// <summary>
        /// Gets or sets the size of inner circle relative to the outer circle of two concentric paths in donut.
        /// </summary>
        public double RelativeInnerCircleRadius
        {
            get { return (double)GetValue(RelativeInnerCircleRadiusProperty); }
            set { SetValue(RelativeInnerCircleRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the RelativeInnerCircleRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativeInnerCircleRadiusProperty = DependencyProperty.Register(
            "RelativeInnerCircleRadius",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(OnRelativeInnerCircleRadiusChanged));

        private static void OnRelativeInnerCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // This forwards the value to the base class and requests invalidation, as the outer
            // radius does.
            chart.RelativeDonutInnerCircleRadius = (double)e.NewValue;
            chart.InvalidateChartVisual("RelativeInnerCircleRadius changed");
        }

        /// <summary>
        /// Gets or sets the relative size as compared to plot-area.
        /// </summary>
        public double RelativeCircleRadius
        {
            get { return (double)GetValue(RelativeCircleRadiusProperty); }
            set { SetValue(RelativeCircleRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the RelativeCircleRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativeCircleRadiusProperty = DependencyProperty.Register(
            "RelativeCircleRadius",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(0.9, OnRelativeCircleRadiusChanged));

        private static void OnRelativeCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            chart.RelativeDonutOuterCircleRadius = (double)e.NewValue;
            chart.InvalidateChartVisual("RelativeCircleRadius changed");
        }

        /// <summary>
        /// Gets or sets the thickness of the pie as a measure relative to the maximum thickness (when the view plane is parallel to the base of the pie).
        /// </summary>
        public double PieThickness
        {
            get { return (double)GetValue(PieThicknessProperty); }
            set { SetValue(PieThicknessProperty, value); }
        }

        /// <summary>
        /// Identifies the PieThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty PieThicknessProperty = DependencyProperty.Register(
            "PieThickness",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(OnPieThicknessChanged));

        private static void OnPieThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PieChart chart = (PieChart)o;
            // A boxed double unboxes directly to double?, so the mapping always receives a
            // non-null value here.
            chart.CoordinatesMapping.PieThickness = (double?)e.NewValue;
            chart.InvalidateChartVisual("OnPieThicknessChanged");
        }

        /// <summary>
        /// Gets or sets the maximum shift allowed for pie slices.
        /// </summary>
        public double AllowMaximumPieShift
        {
            get { return (double)GetValue(AllowMaximumPieShiftProperty); }
            set { SetValue(AllowMaximumPieShiftProperty, value); }
        }

        /// <summary>
        /// Identifies the AllowMaximumPieShift dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowMaximumPieShiftProperty = DependencyProperty.Register(
            "AllowMaximumPieShift",
            typeof(double),
            typeof(PieChart),
            new PropertyMetadata(0.0, OnAllowMaximumPieShiftChanged));

        private static void OnAllowMaximumPieShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Only ChartBase members are used, so the cast does not require a PieChart.
            ChartBase chart = (ChartBase)o;
            chart.CoordinatesMapping.AllowMaximumPieShift = (double)e.NewValue;
            chart.InvalidateChartVisual("OnAllowMaximumPieShiftChanged");
        }

        /// <summary>
        /// Represents a collection of IPieMainChartAreaMembers that comprise a pie chart.
        /// </summary>
        public PieMainChartAreaMemberCollection PieChartMainArea { get; private set; }

        /// <summary>
        /// Each side reserves 5% of the chart. For example, a 400-unit width keeps 20 units on the
        /// left and 20 on the right, leaving 360 for the pie.
        /// </summary>
        internal override double LeftMarginFraction
        {
            get { return 0.05; }
        }

        internal override double TopMarginFraction
        {
            get { return 0.05; }
        }

        internal override double RightMarginFraction
        {
            get { return 0.05; }
        }

        internal override double BottomMarginFraction
        {
            get { return 0.05; }
        }

        internal override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator()
        {
            return base.DefaultAnimator();
        }

        /// <summary>
        /// This sets both angles with their change callbacks muted, then finishes the visual update
        /// once. It prevents a redraw in which the starting angle is new and the ending angle is
        /// still old.
        /// </summary>
        internal void SetAnglesAndRefresh(double startingAngle, double endingAngle)
        {
            holdRefreshOnAngleChange = true;
            StartingAngle = startingAngle;
            EndingAngle = endingAngle;
            // The flag is still set here, so this call is the only refresh caused by the two angle
            // assignments.
            FinishUpdatingChartVisual("Animation");
            holdRefreshOnAngleChange = false;
        }

        /// <summary>
        /// This is only raised inside SetAnglesAndRefresh.
        /// </summary>
        private bool holdRefreshOnAngleChange;
    }

    /// <summary>
    /// This class holds the pie chart's main area members. It implements the collection changed handler needed
    /// to keep the chart up to date after the main area changes.
    /// </summary>
    public class PieMainChartAreaMemberCollection : Collection<IPieMainChartAreaMember>
    {
        private PieChart chart;
        internal PieMainChartAreaMemberCollection(PieChart chart) 
        {
            this.chart = chart;
        }

        private MainChartArea MainChartArea
        {
            // The area is read through the chart on each access instead of being captured in the
            // constructor.
            get { return chart.ChartAreasManager.MainChartArea;  }
        }

        protected override void InsertItem(int index, IPieMainChartAreaMember item)
        {
            // The base insert runs first so that the rebuild below already sees the new item.
            base.InsertItem(index, item);
            PopulateMainChartArea();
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
            // The item is read before removal, because afterwards the index refers to a different
            // item or is out of range.
            MainChartAreaMember item = this[index] as MainChartAreaMember;
            base.RemoveItem(index);
            // The area is rebuilt from the remaining items before the removed item's visuals are
            // taken out.
            PopulateMainChartArea();
            RemoveFromAreaMembersContainer(item);
        }

        private void RemoveFromAreaMembersContainer(MainChartAreaMember item)
        {
            if (item is SeriesBase)
            {
                (item as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
            }
            else
            {
                Utils.Detach(item);
                chart.AreaMembersContainer.Children.Remove(item);
            }
        }

        protected override void ClearItems()
        {
            List<IPieMainChartAreaMember> removedItems = new List<IPieMainChartAreaMember>(this);
            base.ClearItems();
            // With the collection now empty, the rebuild leaves the main area with no members and
            // no sub-series.
            PopulateMainChartArea();
            foreach (IPieMainChartAreaMember removed in removedItems)
            {
                RemoveFromAreaMembersContainer(removed as MainChartAreaMember);
            }
        }

        /// <summary>
        /// This rebuilds the main area from scratch on every change. Non-series items keep their
        /// collection order. The root series is placed where the first series appears, and every
        /// series joins it as a sub-series in collection order.
        /// </summary>
        private void PopulateMainChartArea()
        {
            MainChartArea.MembersClear();
            MainChartArea.RootSeries.SubSeries.Clear();
            bool rootAdded = false;
            foreach (IPieMainChartAreaMember item in this)
            {
                // Smush all series together into a series group to be drawn as a single unit.
                // Non-series are added as-is.
                if (item is SeriesBase)
                {
                    // The root series is added at most once, however many series the collection
                    // holds.
                    if (!rootAdded) MainChartArea.MembersAdd(MainChartArea.RootSeries);
                    rootAdded = true;
                    MainChartArea.RootSeries.SubSeries.Add(item as SeriesBase);
                }
                else
                {
                    MainChartArea.MembersAdd(item as MainChartAreaMember);
                }
            }
            // Series data is invalidated as well as the visual, because sub-series membership may
            // have changed.
            this.MainChartArea.ChartAreasManager.Chart.InvalidateSeriesAndChartVisual("PieMainChartArea populated");
        }
    }
}
