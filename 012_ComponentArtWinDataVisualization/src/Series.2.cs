/*
 * Turns bound input items into chart data points, works out the Y ranges used to scale the axes,
 * and builds this series' visuals, legend entries, hit-tests and pop-ups. A data pass runs in
 * order. InitializeDataSourcePreprocessing resets the per-pass state. PreprocessInputItem then
 * records each item's X and Y values, or hands the item to a child series created for each
 * distinct SeriesPath value. FinishDataSourcePreprocessing closes the cache scan. Later,
 * CreateDataPoints pulls points from the data-source cache, ComputeYRangesAndAssignToAxisMappings
 * folds the recorded per-item values through square-root-sized segments, and BuildChartVisual or
 * UpdateChartVisual render through the series visual builder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Series whose DataPoints collection reports additions back to it. Dispose only removes the
    /// collection-changed handler from the collection held at that moment.
    /// </summary>
    public class Series : SeriesBase, IDisposable
    {
        private struct PointSection
        {
            public int i0;
            public int i1;
            public double x0;
            public double x1;
        }

        /// <summary>
        /// A null value means no explicit choice; ActualIsCrossSectionMember then falls back to
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty IsXCrossSectionVisibleProperty =
                DependencyProperty.Register("IsXCrossSectionVisible",
                typeof(bool?), typeof(Series),
                new PropertyMetadata(OnIsXCrossSectionVisibleChanged));

        /// <summary>
        /// The change callback copies each new value into the actualBrush field. ActualColor
        /// compares against that field so it creates a new brush only when the color really
        /// changed.
        /// </summary>
        public static readonly DependencyProperty ActualBrushProperty =
                DependencyProperty.Register("ActualBrush",
                typeof(Brush), typeof(Series),
                new PropertyMetadata(OnActualBrushChanged));

        /// <summary>
        /// Backing store for DataPoints. The constructor and the DataPoints setter attach the
        /// collection-changed handler to whichever collection is held here.
        /// </summary>
        private DataPointCollection dataPoints;
        private object oldDataSource;
        private Brush defaultMarkerFill;
        private Series stackedOn;
        /// <summary>
        /// Series whose points are paired index by index with this series' points by
        /// TopOfSeriesStack.
        /// </summary>
        private Series topOfSeriesStack;
        private bool isRangeValue;
        private bool isFinancial;
        /// <summary>
        /// Default animator created by ActualAnnotationAnimator when no animator has been assigned.
        /// It is replaced on each such read.
        /// </summary>
        private SeriesAnnotationAnimator actualAnnotationAnimator;
        /// <summary>
        /// Animator assigned through the public AnnotationAnimator property. When it is set, it
        /// takes precedence over the default one.
        /// </summary>
        private SeriesAnnotationAnimator annotationAnimator;
        private Collection<PointSection> sections;
        /// <summary>
        /// Index of the last point matched by the linear part of GetPointAtXByBinarySearch.
        /// </summary>
        private int oldIndex;
        /// <summary>
        /// Backing value for VisibleShadowProperty. The setter also reports changes to a dynamic
        /// parent.
        /// </summary>
        private bool visible = true;

        /// <summary>
        /// Subscribing here means every DataPoint added to the initial collection is linked to this
        /// series and to its object-model node.
        /// </summary>
        public Series()
        {
            this.dataPoints = new DataPointCollection();
            this.dataPoints.CollectionChanged += dataPoints_CollectionChanged;
            this.EnableAnimation = true;
            this.ShowPointAnnotations = false;
            this.FinancialDataPointWidth = 6;
        }

        public void Dispose()
        {
            this.dataPoints.CollectionChanged -= dataPoints_CollectionChanged;
        }

        /// <summary>
        /// Utils.Clone produces the copy. The copy's DataPoints is then replaced through the
        /// property setter, so the handler moves off whatever collection the copy began with.
        /// </summary>
        internal Series Clone()
        {
            Series copy = Utils.Clone(this) as Series;
            // The copy is given its own new node, and its own empty collection with its own handler.
            copy.objectModelNode = new ObjectModelNode(copy);
            copy.DataPoints = new DataPointCollection();
            return copy;
        }

        /// <summary>
        /// Adds an entry keyed by this series' Id only when GetPointAtX finds a point near the X
        /// value. Otherwise the dictionary is left untouched for this series.
        /// </summary>
        internal override void PopulateCrossSectionAtXCoordinate(SeriesCrossSectionContext dict, object xCoordinate)
        {
            DataPoint dp = GetPointAtX(xCoordinate);
            if (dp != null)
            {
                dict.Add(this.Id, new DataPointContext(dp));
            }
        }

        public bool? IsXCrossSectionVisible
        {
            get { return (bool?)GetValue(IsXCrossSectionVisibleProperty); }
            set { SetValue(IsXCrossSectionVisibleProperty, value); }
        }

        private static void OnIsXCrossSectionVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)o;
        }

        /// <summary>
        /// An explicit IsXCrossSectionVisible value wins over Visible. Example: a hidden series
        /// with IsXCrossSectionVisible = true still takes part in cross sections.
        /// </summary>
        internal bool ActualIsCrossSectionMember
        {
            get
            {
                if (IsXCrossSectionVisible != null)
                {
                    return IsXCrossSectionVisible.Value;
                }
                return Visible;
            }
        }

        /// <summary>
        /// Width used for financial (stock) points. The constructor sets it to 6.
        /// </summary>
        internal double FinancialDataPointWidth { get; set; }
        internal bool UseDifferentBarColors
        {
            // True for every series on a PieChart. Otherwise it is true only for a series derived
            // from BarSeriesBase whose owning XYChart turns on UseDifferentBarColors.
            get { return this.OwningChart is PieChart || (this.GetType().IsSubclassOf(typeof(BarSeriesBase)) && (this.OwningChart as XYChart).UseDifferentBarColors); }
        }
        /// <summary>
        /// Optional line styling. Each Actual* property below falls back when the value is null:
        /// color to ActualColor, thickness to 2, dash array to null, double style to false.
        /// </summary>
        internal Color? InternalLineColor { get; set; }
        internal double? InternalLineThickness { get; set; }
        internal DoubleCollection InternalLineStrokeDashArray { get; set; }
        internal bool? InternalDoubleLineStyle { get; set; }

        /// <summary>
        /// Cached result of ToShowLineMarkersByDefault. It is cleared by
        /// InitializeDataSourcePreprocessing and by CreateDataPoints, so the decision is recomputed
        /// after new data arrives.
        /// </summary>
        private bool? toShowDefaultLineMarkers = null;
        /// <summary>
        /// Decides whether line markers are drawn by default: markers are dropped when two
        /// neighbouring points sit closer together than two marker sizes.
        /// </summary>
        internal bool ToShowLineMarkersByDefault()
        {
            if (this.toShowDefaultLineMarkers.HasValue)
            {
                return this.toShowDefaultLineMarkers.Value;
            }

            // Pixel length available along the X direction: the control width, or its height when
            // the chart is horizontal.
            double a = !this.Chart.IsHorizontal ? this.Chart.ChartControlSize.Width : this.Chart.ChartControlSize.Height;
            double s = 2 * this.ActualMarkerSize;
            object x0 = null;
            object x1 = null;
            XYChart xyChart = this.Chart as XYChart;
            if (xyChart != null)
            {
                x0 = xyChart.ActualXRangeStart;
                x1 = xyChart.ActualXRangeEnd;

                // When there is no X range end, the cache stays unset and the average spacing
                // check is returned instead.
                if (x1 != null)
                {
                    double r = Math.Abs(this.XAxisMapping.Data2Logical(x1) - this.XAxisMapping.Data2Logical(x0));
                    // Converts the pixel threshold into logical units. Example: a = 400 px, marker
                    // size 4 so s = 8, visible logical X span r = 100; then ds = 8 * 100 / 400 = 2
                    // logical units.
                    double ds = s * r / a;

                    // Squared distances are compared so no square root is needed. The distance
                    // combines the logical X and logical Y differences of consecutive points.
                    double ds2 = ds * ds;
                    if (this.DataPoints.Count > 1)
                    {
                        for (int i = 1; i < this.DataPoints.Count; i++)
                        {
                            double xi0 = this.XAxisMapping.Data2Logical(this.DataPoints[i - 1].X);
                            double yi0 = this.YAxisMapping.Data2Logical(this.DataPoints[i - 1].Y);
                            double xi1 = this.XAxisMapping.Data2Logical(this.DataPoints[i].X);
                            double yi1 = this.YAxisMapping.Data2Logical(this.DataPoints[i].Y);
                            double d2 = (xi0 - xi1) * (xi0 - xi1) + (yi0 - yi1) * (yi0 - yi1);
                            // One pair closer than the threshold is enough to turn markers off and
                            // cache that result.
                            if (d2 < ds2)
                            {
                                toShowDefaultLineMarkers = false;
                                return false;
                            }
                        }
                    }
                    toShowDefaultLineMarkers = true;
                }
                else
                {
                    return a / Math.Max(dataPoints.Count - 1, 1) > s;
                }
            }
            else
            {
                // Outside an XY chart, the average spacing is used instead. Example: 400 px and 51
                // points give 400 / 50 = 8, which is not greater than s = 8, so markers are off.
                toShowDefaultLineMarkers = a / Math.Max(dataPoints.Count - 1, 1) > s;
            }

            return this.toShowDefaultLineMarkers.Value;
        }

        internal Color ActualLineColor
        {
            get
            {
                if (this.InternalLineColor != null)
                {
                    return this.InternalLineColor.Value;
                }
                return this.ActualColor;
            }
        }

        internal double ActualLineThickness
        {
            get
            {
                if (this.InternalLineThickness != null)
                {
                    return this.InternalLineThickness.Value;
                }

                return 2;
            }
        }

        /// <summary>
        /// Returns a fresh copy on each call, so callers never receive the stored collection
        /// itself.
        /// </summary>
        internal DoubleCollection ActualLineStrokeDashArray
        {
            get
            {
                if (this.InternalLineStrokeDashArray != null)
                {
                    DoubleCollection ret = new DoubleCollection();
                    foreach (var dd in this.InternalLineStrokeDashArray)
                    {
                        double d = (double)dd;
                        ret.Add(d);
                    }
                    return ret;
                }
                return null;
            }
        }

       internal bool ActualDoubleLineStyle
        {
                  get
            {
                if (this.InternalDoubleLineStyle != null)
                {
                    return this.InternalDoubleLineStyle.Value;
                }
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the stored dash array from a named style. Entries are in multiples of the
        /// stroke thickness, as WPF reads StrokeDashArray. A zero-length dash entry gives the dot.
        /// Any style not listed leaves the array null.
        /// </summary>
        internal void SetDashes(LineDashStyle style)
        {
            this.InternalLineStrokeDashArray = null;
            double[] ds = null;
            switch (style)
            {
                case LineDashStyle.Dash:
                    ds = new double[] { 3, 1.5 };
                    break;
                case LineDashStyle.Dot:
                    ds = new double[] { 0, 1.5 };
                    break;
                case LineDashStyle.DashDot:
                    ds = new double[] { 3, 1.5, 0, 1.5 };
                    break;
                case LineDashStyle.DashDotDot:
                    ds = new double[] { 3, 1.5, 0, 1.5, 0, 1.5 };
                    break;
                default:
                    ds = null;
                    break;
            }

            if (ds != null)
            {
                this.InternalLineStrokeDashArray = new DoubleCollection();
                foreach (var dd in ds)
                {
                    double d = (double)dd;
                    this.InternalLineStrokeDashArray.Add(d);
                }
            }
        }

        /// <summary>
        /// Asks the cache for the item index at X's logical value. It then looks for an existing
        /// point with that DataSourceIndex by linear scan, and falls back to a point built by the
        /// cache for that index.
        /// </summary>
        public DataPoint DataPointAt(object X)
        {
            int ix = this.ActualDataSourceCasche.IndexAtLogical(this.XAxisMapping.Data2Logical(X));
            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                if (this.DataPoints[i].DataSourceIndex == ix)
                {
                    return this.DataPoints[i];
                }
            }

            return this.ActualDataSourceCasche.CreateDataPoint(ix, this);
        }

        public DataPoint DataPointBefore(object X)
        {
            int ix = this.ActualDataSourceCasche.IndexAtLogical(this.XAxisMapping.Data2Logical(X));
            // When the index found sits exactly on X, it steps back one item. The step is clamped
            // at 0, so at the first item the first item itself is returned.
            if (this.ActualDataSourceCasche.Logical(ix) == this.XAxisMapping.Data2Logical(X))
            {
                ix = Math.Max(0, ix - 1);
            }

            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                if (this.DataPoints[i].DataSourceIndex == ix)
                {
                    return this.DataPoints[i];
                }
            }

            return this.ActualDataSourceCasche.CreateDataPoint(ix, this);
        }

        public DataPoint DataPointAtOrAfter(object X)
        {
            int ix = this.ActualDataSourceCasche.IndexAtLogical(this.XAxisMapping.Data2Logical(X));
            // Steps forward only when the item found lies before X. The clamp to the last index
            // means the last item is returned even when it lies before X.
            if (this.ActualDataSourceCasche.Logical(ix) < this.XAxisMapping.Data2Logical(X))
            {
                ix = Math.Min(this.ActualDataSourceCasche.Items.Count - 1, ix + 1);
            }

            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                if (this.DataPoints[i].DataSourceIndex == ix)
                {
                    return this.DataPoints[i];
                }
            }

            return this.ActualDataSourceCasche.CreateDataPoint(ix, this);
        }

        public DataPoint DataPointAfter(object X)
        {
            int ix = this.ActualDataSourceCasche.IndexAtLogical(this.XAxisMapping.Data2Logical(X));
            // Unlike DataPointAtOrAfter, an item exactly at X also causes a step forward. The
            // result is clamped at the last item as well.
            if (this.ActualDataSourceCasche.Logical(ix) <= this.XAxisMapping.Data2Logical(X))
            {
                ix = Math.Min(this.ActualDataSourceCasche.Items.Count - 1, ix + 1);
            }

            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                if (this.DataPoints[i].DataSourceIndex == ix)
                {
                    return this.DataPoints[i];
                }
            }

            return this.ActualDataSourceCasche.CreateDataPoint(ix, this);
        }

        /// <summary>
        /// Set by CreateDataPoints from whether FromPathInternal is non-empty.
        /// </summary>
        internal bool IsRange
        {
            get
            {
                return this.isRangeValue;
            }
        }

        /// <summary>
        /// Decided by the runtime type: any StockExchangeSeries counts as financial, whatever paths
        /// are set.
        /// </summary>
        internal bool IsFinancial
        {
            get
            {
                return ((this as StockExchangeSeries) != null);
            }
        }

        internal override void AddToVisualTree(Grid container)
        {
            container.Children.Add(this);
        }

        internal override void RemoveFromVisualTree(Grid container)
        {
            // The element is detached through Utils.Detach before it is removed from the
            // container's children.
            Utils.Detach(this);
            container.Children.Remove(this);
        }

        internal override bool HasDataPoints()
        {
            return this.DataPoints.Count > 0;
        }

        /// <summary>
        /// Only Add notifications are handled. Each added DataPoint gets its object-model node
        /// attached under the "DataPoints" child slot and its Series set to this; items that are
        /// not DataPoint are skipped.
        /// </summary>
        void dataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                System.Collections.IEnumerator enumerator = e.NewItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    DataPoint dataPoint = enumerator.Current as DataPoint;
                    if (dataPoint != null)
                    {
                        this.ObjectModelNode.AddCollectionPropertyChild(dataPoint.ObjectModelNode, "DataPoints");
                        dataPoint.Series = this;
                    }
                }
            }
        }

        internal override double Z0
        {
            get
            {
                // For 2D area and rectangle kinds, Z0 and Z1 both collapse to the midpoint of the
                // base depth range. Example: a base range of 0 to 1 gives 0.5 for both, so the
                // shape is flat in the middle.
                if (ActualChartKind == ChartKind.Area2D || ActualChartKind == ChartKind.Rectangle)
                {
                    return (base.Z0 + base.Z1) * 0.5;
                }
                else if (ActualChartKind == ChartKind.Pie || ActualChartKind == ChartKind.Donut)
                {
                    // Pie and donut kinds use the pie thickness as their front depth.
                    return ActualPieThickness;
                }
                else
                {
                    return base.Z0;
                }
            }
        }

        internal override double Z1
        {
            get
            {
                if (ActualChartKind == ChartKind.Area2D || ActualChartKind == ChartKind.Rectangle)
                {
                    return (base.Z0 + base.Z1) * 0.5;
                }
                else
                {
                    return base.Z1;
                }
            }
        }

        /// <summary>
        /// Set only on children made by CreateAndCopyProperties; it points back at the series that
        /// split them off. VisibleShadowProperty uses it to report visibility changes.
        /// </summary>
        internal Series DynamicParent { get; set; }

        public DataPointCollection DataPoints
        {
            get { return this.dataPoints; }
            // Moves the collection-changed handler from the old collection to the new one. Null is
            // accepted on either side.
            set
            {
                if (this.dataPoints != null)
                {
                    this.dataPoints.CollectionChanged -= dataPoints_CollectionChanged;
                }

                this.dataPoints = value;
                if (this.dataPoints != null)
                {
                    this.dataPoints.CollectionChanged += dataPoints_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Searches all points. With an empty collection ix1 is -1, which takes the short linear
        /// branch with no iterations and returns null.
        /// </summary>
        public DataPoint GetPointAtX(object xCoordinate)
        {
            double logicalX = this.XAxisMapping.Data2Logical(xCoordinate);
            return this.GetPointAtXByBinarySearch(logicalX, 0, this.DataPoints.Count - 1);
        }

        /// <summary>
        /// Smallest positive logical X gap between consecutive points, computed by
        /// CreateDataPoints.
        /// </summary>
        internal double MinimumLogicalDataPointDistance { get; set; }

        /// <summary>
        /// Search statistics kept across calls: comparisons made, an estimate of search length, and
        /// their ratio. They do not affect which point is found.
        /// </summary>
        int numberOfComparisons = 0;
        int searchLength = 0;
        double _searchEfficiency = 0;

        /// <summary>
        /// Recursive bisection over points assumed to be sorted by X. Once a window spans at most
        /// six indices it scans them directly. Example with 100 points: 0..99, 49..99, 74..99,
        /// 86..99, 92..99, then 95..99 is scanned.
        /// </summary>
        private DataPoint GetPointAtXByBinarySearch(double logicalX, int ix0, int ix1)
        {
            if (ix1 - ix0 <= 5)
            {
                if (this.XAxisMapping.Dimension is DataDimensionNumeric)
                {
                    // Numeric axes choose the point whose centre (fraction 0.5 of its span) is
                    // nearest in device units. The match is accepted only when it lies strictly
                    // within 10 device units.
                    double deviceX = XAxisMapping.Logical2Device(logicalX);
                    double minDist = double.MaxValue;
                    DataPoint nearestDataPoint = null;

                    for (int i = ix0; i <= ix1; i++)
                    {
                        double dist = Math.Abs(deviceX - this.XAxisMapping.Data2Device(this.DataPoints[i].X, 0.5));
                        if (dist < minDist)
                        {
                            nearestDataPoint = this.DataPoints[i];
                            minDist = dist;
                        }
                    }

                    if (minDist < 10)
                    {
                        return nearestDataPoint;
                    }

                    return null;
                }
                else
                {
                    for (int i = ix0; i <= ix1; i++)
                    {
                        this.numberOfComparisons++;
                        DataPoint p = this.DataPoints[i];


                        double x0, x1;
                        // Line and area kinds widen each point's span to the midpoints between
                        // neighbours, so any X between two points matches one of them.
                        if (this.IsAreaKind || this.IsLineKind)
                        {
                            // For area series, the range of a data point is 1/2 the distance to the
                            // data point before ...

                            if (i > 0)
                            {
                                x0 = (this.XAxisMapping.Data2Logical(p.X, 0) + this.XAxisMapping.Data2Logical(this.DataPoints[i - 1].X, 1)) * 0.5;
                            }
                            else
                            {
                                x0 = this.XAxisMapping.Data2Logical(p.X, 0);
                            }

                            // ... to 1/2 the distance to the data point after.
                            if (i < this.DataPoints.Count - 1)
                            {
                                x1 = (this.XAxisMapping.Data2Logical(p.X, 1) + this.XAxisMapping.Data2Logical(this.DataPoints[i + 1].X, 0)) * 0.5;
                            }
                            else
                            {
                                x1 = this.XAxisMapping.Data2Logical(p.X, 1);
                            }
                        }
                        else
                        {
                            x0 = this.XAxisMapping.Data2Logical(p.X, 0);
                            x1 = this.XAxisMapping.Data2Logical(p.X, 1);
                        }

                        // Both ends are inclusive, so an X on a shared boundary matches the
                        // earlier point first.
                        if (x0 <= logicalX && logicalX <= x1)
                        {
                            this.searchLength += this.DataPoints.Count / 2;
                            this._searchEfficiency = ((double)this.numberOfComparisons) / ((double)this.searchLength);
                            this.oldIndex = i;
                            return p;
                        }
                    }

                    return null;
                }
            }
            else
            {
                // Both halves keep the middle index, because X may fall inside the middle point's
                // span even when its start is less than X.
                int im = (ix0 + ix1) / 2;
                double xm = this.XAxisMapping.Data2Logical(this.DataPoints[im].X, 0);
                this.numberOfComparisons++;
                if (xm < logicalX)
                {
                    return this.GetPointAtXByBinarySearch(logicalX, im, ix1);
                }
                else
                {
                    return this.GetPointAtXByBinarySearch(logicalX, ix0, im);
                }
            }
        }

        /// <summary>
        /// Bindings for the data pass. They are built from the first item after each reset and then
        /// re-pointed at every later item.
        /// </summary>
        PropertyBinding minValueBP;
        PropertyBinding maxValueBP;
        PropertyBinding xValueBP;
        PropertyBinding seriesNameBP;
        /// <summary>
        /// Parallel per-input-item lists. Index i in minYValues, maxYValues and XValuesOfInputItems
        /// refers to the i-th item seen by PreprocessInputItem.
        /// </summary>
        Collection<double> minYValues;
        Collection<double> maxYValues;
        /// <summary>
        /// Child series keyed by the SeriesPath value read from each item. It is null when this
        /// series does not split by SeriesPath.
        /// </summary>
        Dictionary<string, Series> dynamicChildren = null;
        internal Collection<object> XValuesOfInputItems { get; private set; }
        internal string InputSeriesName { get; set; }
        /// <summary>
        /// Zero before the first data pass, when the list has not been created yet.
        /// </summary>
        internal int NumberOfInputItems
        {
            get
            {
                if (this.XValuesOfInputItems != null)
                {
                    return XValuesOfInputItems.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Resets all per-pass state before items are fed to PreprocessInputItem. Dynamic splitting
        /// is enabled only when ActualSeriesPath resolves to a non-empty path.
        /// </summary>
        internal override void InitializeDataSourcePreprocessing()
        {
            base.InitializeDataSourcePreprocessing();
            if (string.IsNullOrEmpty(ActualSeriesPath))
            {
                dynamicChildren = null;
            }
            else
            {
                dynamicChildren = new Dictionary<string, Series>();
            }

            this.seriesNameBP = null;
            this.xValueBP = null;
            this.minValueBP = null;
            this.maxValueBP = null;

            this.toShowDefaultLineMarkers = null;
            this.minYValues = new Collection<double>();
            this.maxYValues = new Collection<double>();
            this.XValuesOfInputItems = new Collection<object>();

            // Dropping the segment table makes ComputeYRangesAndAssignToAxisMappings rebuild it
            // from this pass's values.
            this.minMaxSegments = null;

            // Axis registrations are reset only when this series has no owning series.
            if (this.OwningSeries == null)
            {
                this.XAxisMapping.InitializeRegisteredValues(false);
                this.YAxisMapping.InitializeRegisteredValues(false);
            }
        }

        /// <summary>
        /// Two modes. With dynamic children, the item goes to the child for its SeriesPath value
        /// and nothing is recorded here. Otherwise X and one or two Y values are read, registered
        /// with the axes and appended to the per-item lists.
        /// </summary>
        internal override void PreprocessInputItem(object item)
        {
            if (this.dynamicChildren != null)
            {
                if (this.seriesNameBP == null)
                {
                    this.seriesNameBP = new PropertyBinding(this.ActualSeriesPath);
                    if (this.seriesNameBP == null)
                    {
                        Utils.ExceptionHandler(new Exception("Specified SeriesPath='" + ActualSeriesPath + "' does not exist."));
                        return;
                    }
                }

                this.seriesNameBP.DataContext = item;
                // Example: parent Id "Sales" and an item whose SeriesPath value is "North East"
                // give the dictionary key "North East" and the child Id "Sales.North_East".
                string s = this.seriesNameBP.GetString;
                Series child;
                if (!dynamicChildren.TryGetValue(s, out child))
                {
                    child = CreateAndCopyProperties(s);
                    // The lookup uses the same underscore form as the child Id, so a child the
                    // user hid stays hidden when it is created again on a later pass.
                    if (this.invisibleChildren.Contains((this.Id + "." + s).Replace(' ', '_')))
                    {
                        child.Visible = false;
                    }
                }

                // The item is added to the child's own cache before the child records its values.
                child.ActualDataSourceCasche.AddItem(item);
                child.PreprocessInputItem(item);
                return;
            }

            double v0 = double.NaN;
            double v1 = double.NaN;

            object x = null;
            string paramX = "";
            string xp = this.ActualXPath;
            // Bindings are built once per pass. Precedence is YPath (single value), then
            // FromPath/ToPath, then LowPath/HighPath.
            if (this.minValueBP == null)
            {
                xValueBP = new PropertyBinding(xp);

                if (!string.IsNullOrEmpty(this.YPathInternal))
                {
                    paramX = YPathInternal;
                    this.minValueBP = new PropertyBinding(this.YPathInternal);
                    this.maxValueBP = null;
                }
                else if (!string.IsNullOrEmpty(this.FromPathInternal))
                {
                    paramX = FromPathInternal;
                    this.minValueBP = new PropertyBinding(this.FromPathInternal);
                    this.maxValueBP = new PropertyBinding(this.ToPathInternal);
                }
                else if (!string.IsNullOrEmpty(this.LowPathInternal))
                {
                    paramX = LowPathInternal;
                    this.minValueBP = new PropertyBinding(this.LowPathInternal);
                    this.maxValueBP = new PropertyBinding(this.HighPathInternal);
                }

                // With none of those paths set, the error is reported and the item is not
                // recorded. minValueBP stays null, so the next item tries again.
                if (this.minValueBP == null)
                {
                    Utils.ExceptionHandler(new Exception("Cannot read value from input item type '" + item.GetType().Name + "'. Parameter '" + paramX + "' is wrong."));
                    return;
                }
            }

            if (this.xValueBP != null)
            {
                this.xValueBP.DataContext = item;
                x = this.xValueBP.Value;
            }

            if (this.minValueBP != null)
            {
                this.minValueBP.DataContext = item;
                v0 = Convert.ToDouble(this.minValueBP.Value);
            }

            if (this.maxValueBP != null)
            {
                this.maxValueBP.DataContext = item;
                v1 = Convert.ToDouble(this.maxValueBP.Value);
            }

            // Stays true for charts that are not XY. On an XY chart, X must lie inclusively
            // between the range start and end in logical units; each bound is the shadow range or
            // else the axis actual minimum or maximum. A missing bound makes it false.
            bool inXRange = true;
            if (this.OwningChart is XYChart)
            {
                object x0 = (this.OwningChart as XYChart).XRangeStartShadow;
                if (x0 == null)
                {
                    x0 = this.XAxisMapping.ActualMinValue;
                }
                object x1 = (this.OwningChart as XYChart).XRangeEndShadow;
                if (x1 == null)
                {
                    x1 = this.XAxisMapping.ActualMaxValue;
                }

                if (x0 != null && x1 != null)
                {
                    DataDimension d = this.XAxisMapping.Dimension;
                    inXRange = d != null && d.Logical(x0) <= d.Logical(x) && d.Logical(x) <= d.Logical(x1);
                }
                else
                {
                    inXRange = false;
                }
            }

            this.XAxisMapping.RegisterValue(x, false);

            // Single-valued items use the same value for both bounds, so the min and max lists
            // stay the same length and the item has a zero-height range.
            if (double.IsNaN(v1))
            {
                v1 = v0;
            }

            // For 100% stacking only the fixed values 0 and 100 are registered, not the item's own
            // values.
            if (this.OwningSeries.ShadowCompositionKind == CompositionKind.Stacked100)
            {
                this.YAxisMapping.RegisterValue(0.0, true);
                this.YAxisMapping.RegisterValue(100.0, true);
            }
            else
            {
                this.YAxisMapping.RegisterValue(v0, inXRange);
                this.YAxisMapping.RegisterValue(v1, inXRange);
            }
            
            // The three lists grow together, one entry per recorded item. MinMaxSegmentInfo and
            // GetYRangeAtInputIndex index them by the same position.
            this.minYValues.Add(v0);
            this.maxYValues.Add(v1);
            this.XValuesOfInputItems.Add(x);
        }

        /// <summary>
        /// When the chart has a SynchronizationContext, Send runs the creation on that context and
        /// blocks until it returns. The new series, a WPF element, is therefore made on the UI
        /// thread even when preprocessing runs on a background worker.
        /// </summary>
        private Series CreateAndCopyProperties(string childName)
        {
            if (this.OwningChart.SynchronizationContext != null)
            {
                Series copy = null;

                this.OwningChart.Trace("Calling UI thread from background worker to create series");
                this.OwningChart.SynchronizationContext.Send((c) =>
                {
                    copy = CreateAndCopyProperties(this, childName);
                }, null);

                this.OwningChart.Trace("Returned after calling UI thread");
                return copy;
            }
            else
            {
                return CreateAndCopyProperties(this, childName);
            }
        }

        /// <summary>
        /// Builds a child of the same runtime type using its first public constructor with no
        /// arguments. It copies every readable and writable public property except Id, DataPoints,
        /// DataSource and SeriesPath; a property whose copy throws is skipped.
        /// </summary>
        private static Series CreateAndCopyProperties(Series thisSeries, string childName)
        {
            PropertyInfo[] pis = thisSeries.GetType().GetProperties();
            ConstructorInfo constructor = thisSeries.GetType().GetConstructors()[0];
            Series child = constructor.Invoke(null) as Series;
            foreach (PropertyInfo pi in pis)
            {
                if (pi.Name != "Id" && pi.Name != "DataPoints" && pi.Name != "DataSource" && pi.Name != "SeriesPath" && pi.CanRead && pi.CanWrite)
                {
                    try
                    {
                        object value = pi.GetValue(thisSeries, null);
                        pi.SetValue(child, value, null);
                    }
                    catch
                    {
                    }
                }
            }

            // The Label keeps spaces while the Id turns them into underscores. Example:
            // "Sales.North East" as label, "Sales.North_East" as Id.
            string id = thisSeries.Id + "." + childName;
            child.Id = id.Replace(' ', '_');
            child.Label = id;
            child.SeriesPath = null;
            child.InputSeriesName = childName;
            child.DynamicParent = thisSeries;
            // Dictionary.Add would throw on a duplicate name. The only caller creates a child only
            // after TryGetValue has missed.
            thisSeries.dynamicChildren.Add(childName, child);
            thisSeries.OwningSeries.SubSeries.Add(child);
            child.InitializeDataSourcePreprocessing();
            // The child gets a fresh cache on the parent's X dimension and X path, and follows the
            // chart's subsampling setting.
            child.DataSourceCasche = new DataSourceCache(thisSeries.XAxisMapping.Dimension, null, thisSeries.ActualXPath, thisSeries.Chart.DataPointSubsamplingEnabledShadow);
            return child;
        }

        /// <summary>
        /// A null InternalSeriesPath disables splitting. An empty string means the chart's
        /// InternalSeriesPath is used. A result that is still null or empty disables splitting as
        /// well.
        /// </summary>
        private string ActualSeriesPath
        {
            get
            {
                if (this.InternalSeriesPath == null)
                {
                    return null;
                }

                string s = this.InternalSeriesPath;
                if (s == "")
                {
                    s = this.OwningChart.InternalSeriesPath;
                }

                if (string.IsNullOrEmpty(s))
                {
                    return null;
                }

                return s;
            }
        }

        /// <summary>
        /// Closes the cache scan. A series that produced dynamic children is then handed to its
        /// owner's RemoveDynamicChild, since its items went to the children.
        /// </summary>
        internal override void FinishDataSourcePreprocessing()
        {
            if (this.DataSourceCasche != null)
            {
                this.DataSourceCasche.FinishDataSourceScan();
            }

            if (this.dynamicChildren != null && this.dynamicChildren.Count > 0)
            {
                OwningSeries.RemoveDynamicChild(this);
            }
        }

        /// <summary>
        /// Only a data source assigned to this series itself counts, not one from an owner.
        /// </summary>
        internal override bool AssignedDataSource
        {
            get { return this.AssignedOwnDataSource; }
        }

        internal override bool VisibleShadowProperty
        {
            get { return this.visible; }
            set
            {
                this.visible = value;
                // Children report every change to their dynamic parent, which keeps the hidden Ids
                // across later data passes.
                if (DynamicParent != null)
                {
                    DynamicParent.NotifyChildVisibility(this.Id, this.visible);
                }
            }
        }

        internal void NotifyChildVisibility(string childId, bool childVisible)
        {
            // This tests the child's reported visibility.
            if (childVisible)
            {
                // Removing an Id that is absent has no effect. Adding only when absent keeps the
                // list free of duplicates.
                invisibleChildren.Remove(childId);
            }
            else if (!invisibleChildren.Contains(childId))
            {
                invisibleChildren.Add(childId);
            }
        }
        
        /// <summary>
        /// Ids of hidden dynamic children, in underscore form, as produced by child Ids and looked
        /// up in PreprocessInputItem.
        /// </summary>
        Collection<string> invisibleChildren = new Collection<string>();
        Series.MinMaxSegmentInfo[] minMaxSegments;
        /// <summary>
        /// Folds each segment's results into global and visible Y ranges. All four outputs stay
        /// null when the series is hidden or has no input items.
        /// </summary>
        internal override void ComputeYRangesAndAssignToAxisMappings(out object minY, out object maxY, out object minYVisible, out object maxYVisible)
        {
            minY = null;
            maxY = null;
            minYVisible = null;
            maxYVisible = null;
            if (this.minMaxSegments == null)
            {
                this.minMaxSegments = Series.MinMaxSegmentInfo.CreateRanges(this);
            }

            if (this.Visible && minMaxSegments != null)
            {
                double globalMinY = double.MaxValue;
                double globalMaxY = double.MinValue;
                double visibleMinY = double.MaxValue;
                double visibleMaxY = double.MinValue;

                double prevGlobalMinY = double.MaxValue;
                double prevGlobalMaxY = double.MinValue;
                double nextGlobalMinY = double.MaxValue;
                double nextGlobalMaxY = double.MinValue;

                for (int k = 0; k < this.minMaxSegments.Length; k++)
                {
                    double? segMinY;
                    double? segMaxY;
                    double? segMinYVisible;
                    double? segMaxYVisible;
                    double? prevSegMinY;
                    double? prevSegMaxY;
                    double? nextSegMinY;
                    double? nextSegMaxY;
                    this.minMaxSegments[k].ComputeYRanges(out segMinY, out segMaxY, out segMinYVisible, out segMaxYVisible, out prevSegMinY, out prevSegMaxY, out nextSegMinY, out nextSegMaxY);
                    if (segMinY != null)
                    {
                        globalMinY = Math.Min(globalMinY, segMinY.Value);
                        globalMaxY = Math.Max(globalMaxY, segMaxY.Value);
                        if (segMinYVisible != null)
                        {
                            visibleMinY = Math.Min(visibleMinY, segMinYVisible.Value);
                            visibleMaxY = Math.Max(visibleMaxY, segMaxYVisible.Value);
                        }
                    }

                    // A later segment overwrites the earlier one, so the item nearest on the left
                    // of the visible range wins.
                    if (prevSegMinY != null)
                    {
                        prevGlobalMinY = prevSegMinY.Value;
                        prevGlobalMaxY = prevSegMaxY.Value;
                    }

                    // Only the first value found is kept, so the item nearest on the right of the
                    // visible range wins.
                    if (nextSegMinY != null && nextGlobalMinY == double.MaxValue)
                    {
                        nextGlobalMinY = nextSegMinY.Value;
                        nextGlobalMaxY = nextSegMaxY.Value;
                    }
                }

                // When no item lies inside the visible X range, the visible Y range spans the
                // nearest items on either side. Example: items at X=1 (y=5) and X=10 (y=20) with
                // range 4..6 give a visible range of 5 to 20.
                if (visibleMinY == double.MaxValue)
                {
                    visibleMinY = Math.Min(visibleMinY, prevGlobalMinY);
                    visibleMinY = Math.Min(visibleMinY, nextGlobalMinY);
                    visibleMaxY = Math.Max(visibleMaxY, prevGlobalMaxY);
                    visibleMaxY = Math.Max(visibleMaxY, nextGlobalMaxY);
                }

                XYChart xyChart = this.Chart as XYChart;
                if (xyChart != null)
                {
                    this.Chart.Trace("ComputeYRangesAndAssignToAxisMappings: XRange = " + xyChart.ActualXRangeStart + " " + xyChart.ActualXRangeEnd + " Global = " + globalMinY + " " + globalMaxY + "  Visible = " + visibleMinY + " " + visibleMaxY);
                }

                // Outputs are filled only when TryToSetCurrentYRanges declines and at least one
                // segment held values. An empty fold leaves min above max.
                if (!TryToSetCurrentYRanges(globalMinY, globalMaxY, visibleMinY, visibleMaxY))
                {
                    if (globalMinY <= globalMaxY)
                    {
                        minY = globalMinY;
                        maxY = globalMaxY;
                    }

                    if (globalMinY <= globalMaxY)
                    {
                        minYVisible = visibleMinY;
                        maxYVisible = visibleMaxY;
                    }
                }
            }
        }

        /// <summary>
        /// Reads by input-item position. A hidden series yields nulls. An index outside the lists
        /// makes the Collection indexer throw, and the exception is rethrown.
        /// </summary>
        internal void GetYRangeAtInputIndex(int index, out object minY, out object maxY)
        {
            try
            {
                if (!this.Visible)
                {
                    minY = null;
                    maxY = null;
                    return;
                }

                minY = this.minYValues[index];
                maxY = this.maxYValues[index];
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal Series StackedOn
        {
            get { return this.stackedOn; }
        }

        /// <summary>
        /// Pairs points by index with the top series. s must have at least as many points as this
        /// series, otherwise the indexer throws.
        /// </summary>
        internal void TopOfSeriesStack(Series s)
        {
            this.topOfSeriesStack = s;
            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                this.DataPoints[i].TopOfDataPointStack = this.topOfSeriesStack.DataPoints[i];
            }
        }

        /// <summary>
        /// Rebuilds DataPoints from the cache. Bindings are invalidated first, so the next
        /// DefineBindings call creates them anew.
        /// </summary>
        internal override void CreateDataPoints()
        {
            toShowDefaultLineMarkers = null;
            if (this.ActualDataSourceCasche == null)
            {
                return;
            }

            this.InvalidateBinding();

            // On an XY chart with items, only points inside the axis's logical range are
            // requested, using twice Target2LogicalScale as the resolution argument. Other cases
            // request every point.
            if (this.OwningChart is XYChart && this.ActualDataSourceCasche.Items.Count > 0)
            {
                this.ActualDataSourceCasche.GetDataPoints(this, XAxisMapping.ActualLogicalMinValue, XAxisMapping.ActualLogicalMaxValue, XAxisMapping.Target2LogicalScale() * 2);
            }
            else
            {
                this.ActualDataSourceCasche.GetDataPoints(this, double.MinValue, double.MaxValue, 0);
            }

            // 0.01 is the floor, so a series whose points all have Z = 0 still reports 0.01.
            this.MaximumZValue = 0.01;
            this.MinimumLogicalDataPointDistance = XAxisMapping.ActualLogicalMaxValue - XAxisMapping.ActualLogicalMinValue;
            foreach (DataPoint point in this.DataPoints)
            {
                this.MaximumZValue = Math.Max(this.MaximumZValue, point.Z);
            }

            // Running total over Regular points only, for numeric Y with a Y path. Each point gets
            // its accumulated Y and a link to the previous Regular point. A failed conversion ends
            // the loop and keeps the sum reached so far.
            if (this.YAxisMapping.Dimension is DataDimensionNumeric && !string.IsNullOrEmpty(this.YPathInternal))
            {
                Sum = 0.0;
                DataPoint pPoint = null;
                try
                {
                    foreach (DataPoint p in this.DataPoints)
                    {
                        if (p.State == DataPointState.Regular)
                        {
                            this.Sum += Convert.ToDouble(p.Y);
                            p.AccumulatedY = Sum;
                            p.PreviousDataPoint = pPoint;
                            pPoint = p;
                        }
                    }
                }
                catch
                {
                }
            }

            // Starts from the full logical axis width and keeps the smallest positive gap. Equal
            // or descending X values are ignored. Example: X = 0, 2, 3, 3 gives 1.
            for (int i = 1; i < this.DataPoints.Count; i++)
            {
                double dist = this.XAxisMapping.Data2Logical(this.dataPoints[i].X) - this.XAxisMapping.Data2Logical(this.DataPoints[i - 1].X);
                if (dist > 0)
                {
                    this.MinimumLogicalDataPointDistance = Math.Min(this.MinimumLogicalDataPointDistance, dist);
                }
            }

            this.isRangeValue = !string.IsNullOrEmpty(this.FromPathInternal);
            this.isFinancial = !string.IsNullOrEmpty(this.HighPathInternal);
        }

        /// <summary>
        /// Without explicit axis minimum and maximum, the current points are returned unchanged.
        /// Otherwise the cache refills DataPoints from the start of the minimum item to the end of
        /// the maximum item. Both paths return the same DataPoints instance.
        /// </summary>
        internal DataPointCollection GetSubsetReducedByVisibility()
        {
            if (this.XAxisMapping == null || this.XAxisMapping.MinValue == null || this.XAxisMapping.MaxValue == null)
            {
                return this.DataPoints;
            }

            double logicalMinX = this.XAxisMapping.Data2Logical(this.XAxisMapping.MinValue, 0.0);
            double logicalMaxX = this.XAxisMapping.Data2Logical(this.XAxisMapping.MaxValue, 1.0);
            double extra = 2;
            this.ActualDataSourceCasche.GetDataPoints(this, logicalMinX, logicalMaxX, extra * XAxisMapping.Target2LogicalScale());
            return this.DataPoints;
        }

        internal void PrepareDataPointsForRendering()
        {
            foreach (DataPoint dp in this.DataPoints)
            {
                dp.PrepareForRendering();
            }
        }

        /// <summary>
        /// Thins points to roughly one per two target units. The stride doubles until some pair of
        /// sampled centres lies more than 2 units apart; then every stride-th point and the last
        /// point are kept.
        /// </summary>
        internal DataPointCollection GetSubsetReducedByResolution()
        {
            DataPointCollection ret = new DataPointCollection();

            int n = this.DataPoints.Count;
            if (n > 0)
            {
                double[] x = new double[n];
                for (int i = 0; i < n; i++)
                {
                    DataPoint p = this.DataPoints[i];
                    p.PrepareForRendering();
                    x[i] = this.XAxisMapping.Logical2Target((p.X0Logical + p.X1Logical) * 0.5);
                }

                double resolution = 2;

                int scale;
                // Example: 8 points 1 unit apart. Stride 1 gives a largest gap of 1 and stride 2
                // gives 2, neither above 2; stride 4 gives 4 and stops, keeping indices 0 and 4
                // plus the last point, 7.
                for (scale = 1; scale < n; scale *= 2)
                {
                    double maxDist = 0;
                    for (int i = 0; i < n - scale; i += scale)
                    {
                        maxDist = Math.Max(maxDist, Math.Abs(x[i] - x[i + scale]));
                    }

                    if (maxDist > resolution)
                    {
                        break;
                    }
                }

                int i2 = 0;
                while (i2 < n)
                {
                    ret.Add(this.DataPoints[i2]);
                    i2 += scale;
                }

                // Adds the last point unless the stride already landed on it. A single point is
                // returned alone.
                if (!ret.Contains(this.DataPoints[n - 1]))
                {
                    ret.Add(this.DataPoints[n - 1]);
                }
            }

            return ret;
        }

        /// <summary>
        /// The handler marks points as Missing. They are removed in a second loop because removing
        /// from a collection while enumerating it invalidates the enumerator.
        /// </summary>
        internal override void ProcessMissingPoints()
        {
            MissingPointHandler h = ActualMissingPointHandler;
            if (h == null)
            {
                return;
            }

            h.SetData(this.DataPoints);
            h.ComputeMissingPoints();

            DataPointCollection removeSet = new DataPointCollection();
            foreach (DataPoint p in this.DataPoints)
            {
                if (p.State == DataPointState.Missing)
                {
                    removeSet.Add(p);
                }
            }

            foreach (DataPoint p in removeSet)
            {
                this.DataPoints.Remove(p);
            }
        }

        /// <summary>
        /// Folds the computed Y bounds of every point that is not Missing, plus a visible range
        /// from points in the X range. With no such points the sentinels remain, leaving min above
        /// max.
        /// </summary>
        internal override void ComputeLogicalYRanges()
        {
            this.LogicalYMinValue = double.MaxValue;
            this.LogicalYMaxValue = double.MinValue;
            this.LogicalYVisibleMinValue = double.MaxValue;
            this.LogicalYVisibleMaxValue = double.MinValue;
            for (int i = 0; i < this.DataPoints.Count; i++)
            {
                DataPoint p = this.DataPoints[i];

                if (p.State != DataPointState.Missing)
                {
                    this.LogicalYMinValue = Math.Min(this.LogicalYMinValue, p.YLogicalComputed0);
                    this.LogicalYMaxValue = Math.Max(this.LogicalYMaxValue, p.YLogicalComputed1);
                    if (p.InXRange)
                    {
                        this.LogicalYVisibleMinValue = Math.Min(this.LogicalYVisibleMinValue, p.YLogicalComputed0);
                        this.LogicalYVisibleMaxValue = Math.Max(this.LogicalYVisibleMaxValue, p.YLogicalComputed1);
                        // The running visible bounds are registered after each in-range point,
                        // except under 100% stacking, where preprocessing registered 0 and 100
                        // instead.
                        if (this.OwningSeries.CompositionKind != CompositionKind.Stacked100)
                        {
                            this.YAxisMapping.RegisterValue(this.LogicalYVisibleMinValue, true);
                            this.YAxisMapping.RegisterValue(this.LogicalYVisibleMaxValue, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to a full circle, 0 to 360 degrees, when the owner is not a PieChart.
        /// </summary>
        internal double BeginPieDonutAngle
        {
            get
            {
                PieChart pieChart = OwningChart as PieChart;
                if (pieChart != null)
                {
                    return pieChart.StartingAngle;
                }

                return 0;
            }
        }

        internal double EndPieDonutAngle
        {
            get
            {
                PieChart pieChart = OwningChart as PieChart;
                if (pieChart != null)
                {
                    return pieChart.EndingAngle;
                }

                return 360;
            }
        }

        /// <summary>
        /// Per-item read bindings built by DefineBindings and re-pointed at each source object
        /// afterwards.
        /// </summary>
        internal PropertyBinding ColorBP { get; set; }
        internal PropertyBinding LabelBP { get; set; }
        internal PropertyBinding SeriesBP { get; set; }
        internal PropertyBinding XBP { get; set; }
        internal PropertyBinding YBP { get; set; }
        internal PropertyBinding ZBP { get; set; }
        internal PropertyBinding ShiftBP { get; set; }
        internal PropertyBinding ChartKindBP { get; set; }
        internal PropertyBinding FromBP { get; set; }
        internal PropertyBinding ToBP { get; set; }
        internal PropertyBinding OpenBP { get; set; }
        internal PropertyBinding HighBP { get; set; }
        internal PropertyBinding LowBP { get; set; }
        internal PropertyBinding CloseBP { get; set; }
        internal PropertyBinding MarkerBP { get; set; }

        /// <summary>
        /// Also clears the preprocessing bindings, so PreprocessInputItem rebuilds them from the
        /// current paths.
        /// </summary>
        internal override void InvalidateBinding()
        {
            this.BindingInvalid = true;
            this.xValueBP = null;
            this.minValueBP = null;
            this.maxValueBP = null;
        }

        Type previousBindingType;

        /// <summary>
        /// The first call after invalidation creates all fifteen bindings on the given source and
        /// returns. Later calls only change each binding's DataContext, so a rebuild happens only
        /// after InvalidateBinding.
        /// </summary>
        internal void DefineBindings(object source)
        {
            if (this.BindingInvalid)
            {
                this.BindingInvalid = false;
                this.previousBindingType = source.GetType();
                this.ColorBP = new PropertyBinding(ColorPath, source) { Chart = OwningChart };
                this.LabelBP = new PropertyBinding(LabelPath, source) { Chart = OwningChart };
                this.SeriesBP = new PropertyBinding(ActualSeriesPath, source) { Chart = OwningChart };
                this.XBP = new PropertyBinding(ActualXPath, source) { Chart = OwningChart };
                this.YBP = new PropertyBinding(YPathInternal, source) { Chart = OwningChart };
                this.ZBP = new PropertyBinding(ZPathInternal, source) { Chart = OwningChart };
                this.ShiftBP = new PropertyBinding(ShiftPathInternal, source) { Chart = OwningChart };
                this.ChartKindBP = new PropertyBinding(ChartKindPathInternal, source) { Chart = OwningChart };
                this.FromBP = new PropertyBinding(FromPathInternal, source) { Chart = OwningChart };
                this.ToBP = new PropertyBinding(ToPathInternal, source) { Chart = OwningChart };
                this.OpenBP = new PropertyBinding(OpenPathInternal, source) { Chart = OwningChart };
                this.CloseBP = new PropertyBinding(ClosePathInternal, source) { Chart = OwningChart };
                this.HighBP = new PropertyBinding(HighPathInternal, source) { Chart = OwningChart };
                this.LowBP = new PropertyBinding(LowPathInternal, source) { Chart = OwningChart };
                this.MarkerBP = new PropertyBinding(MarkerPathInternal, source) { Chart = OwningChart };
                return;
            }

            this.ColorBP.DataContext = source;
            this.LabelBP.DataContext = source;
            this.SeriesBP.DataContext = source;
            this.XBP.DataContext = source;
            this.YBP.DataContext = source;
            this.ZBP.DataContext = source;
            this.ShiftBP.DataContext = source;
            this.ChartKindBP.DataContext = source;
            this.FromBP.DataContext = source;
            this.ToBP.DataContext = source;
            this.OpenBP.DataContext = source;
            this.CloseBP.DataContext = source;
            this.HighBP.DataContext = source;
            this.LowBP.DataContext = source;
            this.MarkerBP.DataContext = source;
        }

        internal string YPathInternal { get; set; }
        internal string ZPathInternal { get; set; }
        internal string ShiftPathInternal { get; set; }
        internal string ChartKindPathInternal { get; set; }
        internal string FromPathInternal { get; set; }
        internal string ToPathInternal { get; set; }
        internal string OpenPathInternal { get; set; }
        internal string LowPathInternal { get; set; }
        internal string HighPathInternal { get; set; }
        internal string ClosePathInternal { get; set; }
        internal string MarkerPathInternal { get; set; }

        internal SeriesVisualBuilder Builder
        {
            get { return SeriesVisualBuilder.GetBuilder(this); }
        }

        internal Color[] ColorTable { get; set; }

        internal override void BuildChartVisual()
        {
            // Reading ActualColor also refreshes ActualBrush when the color changed.
            Color actualColor = this.ActualColor;
            // Without an owner, root series, coordinate mapping or cache, an empty visual is
            // stored so later updates have something to replace.
            if (this.OwningChart == null || this.OwningChart.RootSeries == null || this.CoordinatesMapping == null || this.ActualDataSourceCasche == null)
            {
                ObjectModelNode.Visual = new ChartVisual();
                return;
            }

            this.ActualDataSourceCasche.GetDataPoints(this, XAxisMapping.ActualLogicalMinValue, XAxisMapping.ActualLogicalMaxValue, XAxisMapping.Target2LogicalScale() * 2);
            this.CoordinatesMapping.YAxisMapping = this.ActualYAxis.AxisMapping;
            // Pie charts and per-bar coloring need one palette color per point.
            if (OwningChart is PieChart || this.UseDifferentBarColors)
            {
                OwningChart.ChartPalette.NumberOfColors = this.DataPoints.Count;
            }

            ObjectModelNode.Visual = BuildVisualAndHandleVisiblePoints();
        }

        /// <summary>
        /// First point inside the X range. An empty collection gives 1, so a loop from Ix0Visible
        /// to Ix1Visible (0) runs zero times. With no point in range, Count - 1 pairs with
        /// Ix1Visible's 0 to give an empty loop as well.
        /// </summary>
        internal int Ix0Visible
        {
            get
            {
                if (DataPoints.Count == 0)
                {
                    return 1;
                }

                if (this.XAxisMapping.Dimension == null)
                {
                    return 0;
                }

                for (int i = 0; i < DataPoints.Count; i++)
                {
                    if (this.DataPoints[i].InXRange)
                    {
                        return i;
                    }
                }

                return DataPoints.Count - 1;
            }
        }

        /// <summary>
        /// Last point inside the X range, or 0 when there is none. Example: in-range flags F, T, T,
        /// F give Ix0Visible 1 and Ix1Visible 2.
        /// </summary>
        internal int Ix1Visible
        {
            get
            {
                if (DataPoints.Count == 0)
                {
                    return 0;
                }

                if (this.XAxisMapping.Dimension == null)
                {
                    return 0;
                }

                for (int i = DataPoints.Count - 1; i >= 0; i--)
                {
                    if (this.DataPoints[i].InXRange)
                    {
                        return i;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Visible window of the previous build. Points that leave the window have their visuals
        /// cleared.
        /// </summary>
        int ix0VisibleOld;
        int ix1VisibleOld;
        private ChartVisual BuildVisualAndHandleVisiblePoints()
        {
            this.InitiateDPAnnotationsTargetRange();
            int ix0;
            int ix1;
            // The flag is the one last set by the ActualChartKind getter. An empty window (0 to
            // -1) clears visuals for every previously visible point, since the series is drawn as
            // one area.
            if (this.barSeriesPretendingToBeArea)
            {
                ix0 = 0;
                ix1 = -1;
            }
            else
            {
                ix0 = Ix0Visible;
                ix1 = Ix1Visible;
            }

            for (int i = this.ix0VisibleOld; i <= this.ix1VisibleOld; i++)
            {
                if (i < ix0 || i > ix1)
                {
                    // The collection may have shrunk since the old window was recorded.
                    if (i < DataPoints.Count)
                    {
                        DataPoints[i].ObjectModelNode.Visual = null;
                    }
                }
            }

            ix0VisibleOld = ix0;
            ix1VisibleOld = ix1;

            return this.Builder.BuildVisual();
        }


        internal override double DataPointAnnotationsX0
        {
            get;
            set;
        }

        internal override double DataPointAnnotationsX1
        {
            get;
            set;
        }

        internal override double DataPointAnnotationsY0
        {
            get;
            set;
        }

        internal override double DataPointAnnotationsY1
        {
            get;
            set;
        }

        /// <summary>
        /// Plot size at the last reset. The initial -1 forces a reset on the first call.
        /// </summary>
        double oldWidth = -1;
        double oldHeight = -1;

        /// <summary>
        /// Resets the annotation bounding box to an empty one before a build. A change in plot size
        /// also resets the pie radius reduction, so it is built up again.
        /// </summary>
        internal void InitiateDPAnnotationsTargetRange()
        {
            this.DataPointAnnotationsX0 = double.MaxValue;
            this.DataPointAnnotationsY0 = double.MaxValue;
            this.DataPointAnnotationsX1 = double.MinValue;
            this.DataPointAnnotationsY1 = double.MinValue;

            if (OwningChart.CoordinatesMapping.Width != oldWidth || OwningChart.CoordinatesMapping.Height != oldHeight)
            {
                OwningChart.CoordinatesMapping.PieRadiusReduction = 0;
                oldWidth = OwningChart.CoordinatesMapping.Width;
                oldHeight = OwningChart.CoordinatesMapping.Height;
                Chart.Trace(string.Format("Series '{2}': Annotation range reset W = {0:N0}  H = {1:N0}", oldWidth, oldHeight, this.Id));
            }
        }

        /// <summary>
        /// Grows the annotation bounding box. On a pie chart, the largest overshoot of this label
        /// box beyond the label target range on any side is added to the radius reduction and the
        /// chart is invalidated. Example: target X0 = 10 and label x0 = 4 add 6.
        /// </summary>
        internal void NotifyOnAnnotationTargetRange(double x0, double y0, double x1, double y1)
        {
            this.DataPointAnnotationsX0 = Math.Min(x0, this.DataPointAnnotationsX0);
            this.DataPointAnnotationsY0 = Math.Min(y0, this.DataPointAnnotationsY0);
            this.DataPointAnnotationsX1 = Math.Max(x1, this.DataPointAnnotationsX1);
            this.DataPointAnnotationsY1 = Math.Max(y1, this.DataPointAnnotationsY1);

            if (this.OwningChart is PieChart)
            {
                double xov = 0;
                xov = Math.Max(xov, OwningChart.CoordinatesMapping.PieLabelTargetRangeX0 - x0);
                xov = Math.Max(xov, OwningChart.CoordinatesMapping.PieLabelTargetRangeY0 - y0);
                xov = Math.Max(xov, x1 - OwningChart.CoordinatesMapping.PieLabelTargetRangeX1);
                xov = Math.Max(xov, y1 - OwningChart.CoordinatesMapping.PieLabelTargetRangeY1);
                if (xov > 0)
                {
                    OwningChart.CoordinatesMapping.PieRadiusReduction += xov;
                    OwningChart.InvalidateChartVisual(string.Format("New PieRadiusReduction: {0:N}", OwningChart.CoordinatesMapping.PieRadiusReduction));
                }
            }
        }

        internal override void UpdateChartVisual()
        {
            // While updates are held, only the pending request is remembered.
            if (this.HoldVisualUpdate)
            {
                this.holdingVisualUpdate = true;
                return;
            }
            else
            {
                this.holdingVisualUpdate = false;
            }

            if ((this.OwningChart == null) || (this.OwningChart.RootSeries == null))
            {
                return;
            }

            // Pie charts rebuild the whole chart visual. Other charts build from scratch when
            // nothing exists yet, and otherwise swap in newly built elements.
            if (this.OwningChart is PieChart)
            {
                this.OwningChart.InvalidateChartVisual("Series " + Id + ".UpdateChartVisual() invoked");
            }
            else if (this.ObjectModelNode.Visual.Count == 0)
            {
                BuildChartVisual();
            }
            else
            {
                ObjectModelNode.Visual.ReplaceElements(BuildVisualAndHandleVisiblePoints());
            }
        }

        /// <summary>
        /// Set by the ActualChartKind getter when bars are drawn as an area; reset on every read of
        /// that getter.
        /// </summary>
        bool barSeriesPretendingToBeArea;

        internal override ChartKind ActualChartKind
        {
            get
            {
                ChartKind k = base.ActualChartKind;
                this.barSeriesPretendingToBeArea = false;
                // Bars are drawn as a 2D area when there are fewer than four target units per
                // point. Example: 300 points over a target length of 1000 give 1200 > 1000, so
                // Area2D is used.
                if (IsBar(k))
                {
                    if (this.ActualDataSourceCasche != null)
                    {
                        int n = this.ActualDataSourceCasche.NumberOfPointsInNonReducedSubset(XAxisMapping.ActualLogicalMinValue, XAxisMapping.ActualLogicalMaxValue);
                        if (n * 4 > XAxisMapping.TargetLength)
                        {
                            this.barSeriesPretendingToBeArea = true;
                            return ChartKind.Area2D;
                        }
                    }
                }

                return k;
            }
        }

        /// <summary>
        /// Collects only points in the visible window whose builder draws bars.
        /// </summary>
        internal override void PopulateBarDataPointCollection(Collection<DataPoint> collection)
        {
            if (this.Visible)
            {
                if (this.ActualDataSourceCasche == null)
                {
                    return;
                }

                for (int i = Ix0Visible; i <= Ix1Visible; i++)
                {
                    DataPoint dataPoint = DataPoints[i];
                    DataPointBarVisualBuilder builder = dataPoint.Builder as DataPointBarVisualBuilder;
                    if (builder != null)
                    {
                        collection.Add(dataPoint);
                    }
                }
            }
        }

        internal override void PopulateMainVisualNonBars(Canvas canvas)
        {
            if (!this.Visible || this.ActualDataSourceCasche == null || this is BarSeriesBase)
            {
                return;
            }

            // For line charts the series-level visual is added before the per-point visuals.
            if (this.ActualChartKind == ChartKind.Line && this.MainVisual != null)
            {
                canvas.Children.Add(this.MainVisual);
            }

            for (int i = Ix0Visible; i <= Ix1Visible; i++)
            {
                DataPoint p = DataPoints[i];
                if (!(p.Builder is DataPointBarVisualBuilder) && p.MainVisual != null)
                {
                    canvas.Children.Add(p.MainVisual);
                }
            }
        }

        internal override Brush DefaultMarkerFill
        {
            get
            {
                // Created once from the color at first access. Later color changes do not replace
                // it.
                if (this.defaultMarkerFill == null)
                {
                    this.defaultMarkerFill = new SolidColorBrush(Utils.Highlight(this.ActualColor, 1.3, 0.3));
                }

                return this.defaultMarkerFill;
            }
        }

        internal int SeriesIndex
        {
            get
            {
                return OwningChart.SeriesIndex(this);
            }
        }

        /// <summary>
        /// Only block-like kinds count as 1 series sharing an X slot. An unknown kind is reported
        /// through the exception handler and counts as 0.
        /// </summary>
        internal override int NumberOfSeriesSharingXRange()
        {
            if (!this.Visible)
            {
                return 0;
            }

            switch (ActualChartKind)
            {
                case ChartKind.Auto:
                    return 0;
                case ChartKind.Block:
                case ChartKind.Cylinder:
                case ChartKind.RoundedBlock:
                case ChartKind.Rectangle:
                    return 1;
                case ChartKind.Area:
                case ChartKind.Area2D:
                case ChartKind.Line:
                case ChartKind.Marker:
                case ChartKind.Bubble:
                case ChartKind.Pie:
                case ChartKind.Pie2D:
                case ChartKind.Donut:
                case ChartKind.Donut2D:
                case ChartKind.Candlestick:
                case ChartKind.OpenHighLowClose:
                case ChartKind.None:
                    return 0;
                default:
                    Utils.ExceptionHandler(this, new Exception("Implementation: Chart kind not handled here."));
                    return 0;
            }
        }
        /// <summary>
        /// The explicit Color wins, otherwise the palette's primary color at this series' index. A
        /// selected series with the InvertedColor hint gets the inverted color.
        /// </summary>
        internal Color ActualColor
        {
            get
            {
                Color col;
                if (this.IsColorSet)
                {
                    col = Color;
                }
                else
                {
                    col = this.OwningChart.ChartPalette.PrimaryColor(SeriesIndex);
                }

                if (Selected && ActualSelectionVisualHint == SelectionVisualHint.InvertedColor)
                {
                    col = Utils.Invert(col);
                }

                if (this.actualBrush == null || this.actualBrush.Color != col)
                {
                    this.ActualBrush = new SolidColorBrush(col);
                }

                return col;
            }
        }

        public Brush ActualBrush
        {
            get { return (Brush)GetValue(ActualBrushProperty); }
            set { SetValue(ActualBrushProperty, value); }
        }

        private static void OnActualBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)o;
            // The cast requires ActualBrush to hold a SolidColorBrush or null.
            series.actualBrush = (SolidColorBrush)e.NewValue;
        }

        private SolidColorBrush actualBrush;

        internal override Brush ActualMarkerFill
        {
            get
            {
                // The Marker kind builds a new brush from the series color on each read.
                if (ActualChartKind == ChartKind.Marker)
                {
                    return new SolidColorBrush(ActualColor);
                }
                else
                {
                    return base.ActualMarkerFill;
                }
            }
        }

        internal override ChartCategory GetChartCategory()
        {
            switch (this.ActualChartKind)
            {
                case ChartKind.Block:
                case ChartKind.Cylinder:
                case ChartKind.RoundedBlock:
                case ChartKind.Rectangle:
                case ChartKind.Area:
                case ChartKind.Area2D:
                case ChartKind.Line:
                case ChartKind.Marker:
                case ChartKind.Bubble:
                case ChartKind.Candlestick:
                case ChartKind.OpenHighLowClose:
                    return ChartCategory.XYChart;
                case ChartKind.Pie:
                case ChartKind.Pie2D:
                    return ChartCategory.Pie;
                case ChartKind.Donut:
                case ChartKind.Donut2D:
                    return ChartCategory.Donut;
                default:
                    Utils.ExceptionHandler(this, new Exception("Implementation: ChartKind '" + this.ActualChartKind.ToString() + "' not handled in Series.GetChartCategory()."));
                    return ChartCategory.Unknown;
            }
        }

        internal virtual Brush SeriesBrush()
        {
            return SeriesBrushHandlingHighlightedPoint();
        }

        /// <summary>
        /// Builds a gradient that changes color sharply at each point along the device axis, from
        /// the first point's X minimum to the last point's X maximum. At least one point is
        /// required.
        /// </summary>
        internal LinearGradientBrush SeriesBrushHandlingHighlightedPoint()
        {
            int n = this.DataPoints.Count;
            GradientStopCollection stops = new GradientStopCollection();
            DataDimension d = this.XAxisMapping.Dimension;
            Point p0 = CoordinateSystem.Logical2Device(d.LogicalMin(this.DataPoints[0].X), 0, this.Z0);
            Point p1 = CoordinateSystem.Logical2Device(d.LogicalMax(this.DataPoints[n - 1].X), 0, this.Z0);
            // Positions are projected as X + Y, so the same arithmetic works whichever device
            // direction the X axis runs.
            double theStart = p0.X + p0.Y;
            double theEnd = p1.X + p1.Y;
            // Half a device unit in gradient-offset terms. Example: a 200-unit span gives 0.0025.
            double d0 = Math.Abs(0.5 / (theEnd - theStart));
            Color transparent = Color.FromArgb(0, 0, 0, 0);
            double offset;

            for (int k = 0; k < n; k++)
            {
                Color kCol = this.DataPoints[k].ActualColor;
                if (k > 0)
                {
                    // transparent holds the previous point's color after the first iteration. A
                    // fully transparent point (all-zero ARGB) after the first is skipped, so the
                    // prior color runs on.
                    if (kCol == transparent)
                    {
                        continue;
                    }
                }

                Point pk = CoordinateSystem.Logical2Device(d.LogicalMin(this.DataPoints[k].X), 0, this.Z0);
                offset = pk.X + pk.Y;

                // A stop of the previous color just before each new stop turns the color change
                // into a near-step. Example: span 0 to 200, point at 100: previous color at
                // 0.4975, new color at 0.5.
                if (k > 0)
                {
                    GradientStop start = new GradientStop();
                    start.Offset = ((offset - theStart) / (theEnd - theStart)) - d0;
                    start.Color = transparent;
                    stops.Add(start);
                }

                GradientStop color = new GradientStop();
                color.Offset = (offset - theStart) / (theEnd - theStart);
                color.Color = kCol;
                stops.Add(color);
                transparent = kCol;
            }

            GradientStop end = new GradientStop();
            end.Color = this.DataPoints[n - 1].ActualColor;
            end.Offset = 1;
            stops.Add(end);

            LinearGradientBrush ret = new LinearGradientBrush(stops, 0);
            ret.StartPoint = p0;
            ret.EndPoint = p1;
            ret.MappingMode = BrushMappingMode.Absolute;
            return ret;
        }

        internal double Sum { get; set; }

        internal override void HandleMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition((IInputElement)sender);
        }

        /// <summary>
        /// Hit-tests a position. XY charts search by X and then confirm with the point builder;
        /// other charts test every point. The refs stay unchanged when nothing is hit, and are
        /// cleared only when there is no coordinate mapping.
        /// </summary>
        internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
        {
            if (this.CoordinatesMapping == null)
            {
                activeSeries = null;
                activePoint = null;
                return;
            }

            if (this.Chart is XYChart)
            {
                object x = this.CoordinatesMapping.XCoordinate(position);
                if (x != null)
                {
                    DataPoint dp = GetPointAtX(x);
                    if (dp != null && dp.Builder.IsAt(position))
                    {
                        activePoint = dp;
                        activeSeries = this;
                        return;
                    }
                }
            }
            else
            {
                foreach (DataPoint dataPoint in DataPoints)
                {
                    if (dataPoint.Builder.IsAt(position))
                    {
                        activePoint = dataPoint;
                        activeSeries = this;
                        return;
                    }
                }
            }
        }

        internal override void PopulateLegendItemCollection(LegendItemCollection itemCollection, Legend legend)
        {
            if (this.DataPoints.Count == 0)
            {
                return;
            }

            LegendItem currentLegendItem = new LegendItem();
            // Per-point coloring lists one legend entry per point instead of one per series.
            if (UseDifferentBarColors)
            {
                this.PopulatePieLegendItemCollection(itemCollection, legend);
                return;
            }

            switch (ActualChartKind)
            {
                case ChartKind.Block:
                case ChartKind.Cylinder:
                case ChartKind.RoundedBlock:
                case ChartKind.Rectangle:
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Rectangle;
                    break;
                case ChartKind.Area:
                case ChartKind.Area2D:
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Area;
                    break;
                case ChartKind.Line:
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Line;
                    break;
                case ChartKind.Marker:
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Marker;
                    break;
                case ChartKind.Bubble:
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Marker;
                    break;
                case ChartKind.Pie:
                case ChartKind.Pie2D:
                case ChartKind.Donut:
                case ChartKind.Donut2D:
                    this.PopulatePieLegendItemCollection(itemCollection, legend);
                    return;
                default:
                    return;
            }

            if (this.ActualMarker != null && this.ActualMarkerVisible)
            {
                currentLegendItem.Marker = new Marker(this.ActualMarker);
            }

            // A description template gets a context object; otherwise the label text is used
            // directly.
            if (legend.ItemDescriptionTemplate != null)
            {
                currentLegendItem.Data = new DefaultLegendItemDataContext() { Series = this, DataPoint = null };
            }
            else
            {
                currentLegendItem.Data = this.ActualLabel;
            }

            currentLegendItem.ItemSymbolColor = this.ActualColor;
            if (currentLegendItem.Marker != null)
            {
                if (ActualMarkerFill == null)
                {
                    // Without a marker fill, a highlighted version of the series color is used.
                    currentLegendItem.Marker.Fill = new SolidColorBrush(Utils.Highlight(this.ActualColor, 1.3, 128));
                }
                else
                {
                    currentLegendItem.Marker.Fill = ActualMarkerFill;
                }
            }

            itemCollection.Add(currentLegendItem);
        }

        /// <summary>
        /// Adds one rectangle entry per distinct X value. It checks against all entries already in
        /// the collection, including those added by other series, by comparing InternalTag with
        /// object.Equals.
        /// </summary>
        internal void PopulatePieLegendItemCollection(LegendItemCollection itemCollection, ComponentArt.Win.DataVisualization.Common.Legend legend)
        {
            if (dataPoints.Count == 0)
            {
                return;
            }

            DataDimension dim = this.XAxisMapping.Dimension;
            OwningChart.ChartPalette.NumberOfColors = dataPoints.Count;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                bool alreadySeen = false;
                for (int j = 0; j < itemCollection.Count; j++)
                {
                    if (object.Equals(itemCollection[j].InternalTag, dataPoints[i].X))
                    {
                        alreadySeen = true;
                        break;
                    }
                }

                if (!alreadySeen)
                {
                    LegendItem currentLegendItem = new LegendItem();

                    if (legend.ItemDescriptionTemplate != null)
                    {
                        currentLegendItem.Data = new DefaultLegendItemDataContext() { DataPoint = dataPoints[i], Series = this };
                    }
                    else
                    {
                        currentLegendItem.Data = dataPoints[i].ActualLabel;
                    }

                    currentLegendItem.ItemSymbolColor = dataPoints[i].ActualColor;
                    currentLegendItem.ItemSymbolFillType = LegendItemFillType.Rectangle;
                    currentLegendItem.InternalTag = dataPoints[i].X;
                    itemCollection.Add(currentLegendItem);
                }
            }
        }

        public override Animator DefaultAnimator()
        {
            return null;
        }

        public double AnimationProgress
        {
            get { return (double)GetValue(AnimationProgressProperty); }
            set { SetValue(AnimationProgressProperty, value); }
        }

        public static readonly DependencyProperty AnimationProgressProperty =
            DependencyProperty.Register("AnimationProgress",
            typeof(double), typeof(Series),
            new PropertyMetadata(OnAnimationProgressChanged));

        /// <summary>
        /// Fans out the series progress to its points for pie and donut kinds only.
        /// </summary>
        private static void OnAnimationProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)o;
            series.HandleAnimationProgress();
        }

        private void HandleAnimationProgress()
        {
            if (this.OwningChart == null)
            {
                return;
            }

            switch (ActualChartKind)
            {
                case ChartKind.Pie2D:
                case ChartKind.Donut2D:
                    HandlePie2DAnimationProgress();
                    break;
                case ChartKind.Pie:
                case ChartKind.Donut:
                    this.HandlePieAnimationProgress();
                    break;
                default:
                    break;
            }
        }

        private void HandlePie2DAnimationProgress()
        {
            // The 2D variants also redraw each point right away; the 3D variants in
            // HandlePieAnimationProgress only set the progress value.
            foreach (DataPoint dp in this.DataPoints)
            {
                dp.AnimationProgress = this.AnimationProgress;
                dp.UpdateVisual();
            }
        }

        private void HandlePieAnimationProgress()
        {
            foreach (DataPoint dp in this.DataPoints)
            {
                dp.AnimationProgress = this.AnimationProgress;
            }
        }

        public SeriesAnnotationAnimator AnnotationAnimator
        {
            get
            {
                // Each read points the assigned animator back at this series.
                if (this.annotationAnimator != null)
                {
                    this.annotationAnimator.Series = this;
                }

                return this.annotationAnimator;
            }

            set
            {
                this.annotationAnimator = value;
            }
        }

        /// <summary>
        /// Null when point annotations are off and none are configured. An assigned animator wins;
        /// otherwise a new default animator is created on each read.
        /// </summary>
        internal virtual SeriesAnnotationAnimator ActualAnnotationAnimator
        {
            get
            {
                if (!this.ShowPointAnnotations)
                {
                    if (this.DataPointAnnotations == null || this.DataPointAnnotations.Count == 0)
                    {
                        return null;
                    }
                }

                if (this.AnnotationAnimator != null)
                {
                    return this.AnnotationAnimator;
                }

                this.actualAnnotationAnimator = new SeriesAnnotationAnimator() { Series = this };
                return this.actualAnnotationAnimator;
            }
        }

        internal DataPointPopup ActualDataPointPopup
        {
            get
            {
                // Walks up from this series through its owners and returns the first popup found.
                for (SeriesBase s = this; s != null; s = s.OwningSeries)
                {
                    if (s.DataPointPopup != null)
                    {
                        return s.DataPointPopup;
                    }
                }

                DataTemplate d;
                // Financial takes precedence over range, and range over plain, when choosing the
                // default template.
                if (this.IsFinancial)
                {
                    d = ChartBase.GetDefaultDataTemplates()["DataPointPopupFinancial"] as DataTemplate;
                }
                else if (this.IsRange)
                {
                    d = ChartBase.GetDefaultDataTemplates()["DataPointPopupRange"] as DataTemplate;
                }
                else
                {
                    d = ChartBase.GetDefaultDataTemplates()["DataPointPopup"] as DataTemplate;
                }

                return new DataPointPopup() { ValueTemplate = d };
            }
        }

        internal DataTemplate DefaultDataTemplate
        {
            get
            {
                if (this.IsFinancial)
                {
                    return ChartBase.GetDefaultDataTemplates()["DataPointPopupFinancial"] as DataTemplate;
                }
                else if (this.IsRange)
                {
                    return ChartBase.GetDefaultDataTemplates()["DataPointPopupRange"] as DataTemplate;
                }
                else
                {
                    return ChartBase.GetDefaultDataTemplates()["DataPointPopup"] as DataTemplate;
                }
            }
        }

        internal DataTemplate DefaultIndexTemplate
        {
            get { return ChartBase.GetDefaultDataTemplates()["DataPointPopupIndex"] as DataTemplate; }
        }

        internal virtual DataPointPopup DefaultDataPointPopup()
        {
            return null;
        }

        public override void SelectAllPoints(bool select)
        {
            foreach (DataPoint p in this.DataPoints)
            {
                p.Selected = select;
            }
        }

        internal void NotifyPointChanged(DataPoint thisDataPoint)
        {
            // Only pie, area and line kinds redraw the series when one point changes.
            if (IsPieKind || IsAreaKind || ActualChartKind == ChartKind.Line)
            {
                UpdateChartVisual();
            }
        }

        /// <summary>
        /// Min and max Y over a contiguous run of input items, with the logical X of its first and
        /// last item. The visibility tests assume the items are in ascending X order.
        /// </summary>
        private class MinMaxSegmentInfo
        {
            private int index0;
            private int index1;
            private Series series;
            private double minY;
            private double maxY;
            private double logicalXStart;
            private double logicalXEnd;

            public MinMaxSegmentInfo(Series s, int index0, int index1)
            {
                this.index0 = index0;
                this.index1 = index1;
                this.series = s;
                this.minY = double.MaxValue;
                this.maxY = double.MinValue;
                // An empty run (index0 > index1) leaves min above max, which ComputeYRanges treats
                // as having no values.
                if (index0 <= index1)
                {
                    for (int i = index0; i <= index1; i++)
                    {
                        this.minY = Math.Min(this.minY, s.minYValues[i]);
                        this.maxY = Math.Max(this.maxY, s.maxYValues[i]);
                    }

                    this.logicalXStart = s.XAxisMapping.Data2Logical(s.XValuesOfInputItems[index0]);
                    this.logicalXEnd = s.XAxisMapping.Data2Logical(s.XValuesOfInputItems[index1]);
                }
            }

            public void ComputeYRanges(out double? minY, out double? maxY, out double? minYVisible, out double? maxYVisible, out double? prevMinValue, out double? prevMaxValue, out double? nextMinValue, out double? nextMaxValue)
            {
                XYChart xyChart = this.series.Chart as XYChart;
                // Both range bounds use fraction 0 of their X value. On non-XY charts the range is
                // unbounded, so every segment counts as visible.
                double rangeStart = xyChart == null ? double.MinValue : this.series.XAxisMapping.Data2Logical(xyChart.ActualXRangeStart, 0);
                double rangeEnd = xyChart == null ? double.MaxValue : this.series.XAxisMapping.Data2Logical(xyChart.ActualXRangeEnd, 0);
                minY = null;
                maxY = null;
                minYVisible = null;
                maxYVisible = null;
                prevMinValue = null;
                nextMinValue = null;
                prevMaxValue = null;
                nextMaxValue = null;

                if (this.minY <= this.maxY)
                {
                    minY = this.minY;
                    maxY = this.maxY;
                    // Whole run inside the range: all of it is visible. Partial overlap: items are
                    // checked one by one, recording the visible range, the last item on the left
                    // and the first item on the right.
                    if (rangeStart <= this.logicalXStart && this.logicalXEnd <= rangeEnd)
                    {
                        minYVisible = this.minY;
                        maxYVisible = this.maxY;
                    }
                    else if (rangeStart < this.logicalXEnd && rangeEnd > this.logicalXStart)
                    {
                        double visibleMin = double.MaxValue;
                        double visibleMax = double.MinValue;
                        for (int i = this.index0; i <= this.index1; i++)
                        {
                            double x = this.series.XAxisMapping.Data2Logical(this.series.XValuesOfInputItems[i]);
                            if (rangeStart <= x && x <= rangeEnd)
                            {
                                visibleMin = Math.Min(visibleMin, this.series.minYValues[i]);
                                visibleMax = Math.Max(visibleMax, this.series.maxYValues[i]);
                            }
                            else if (x < rangeStart)
                            {
                                prevMinValue = this.series.minYValues[i];
                                prevMaxValue = this.series.maxYValues[i];
                            }
                            else if (rangeEnd < x && nextMinValue == null)
                            {
                                nextMinValue = this.series.minYValues[i];
                                nextMaxValue = this.series.maxYValues[i];
                            }
                        }

                        if (visibleMin <= visibleMax)
                        {
                            minYVisible = visibleMin;
                            maxYVisible = visibleMax;
                        }
                    }
                    else if (this.logicalXEnd < rangeStart)
                    {
                        prevMinValue = this.series.minYValues[this.index1];
                        prevMaxValue = this.series.maxYValues[this.index1];
                    }
                    else if (rangeEnd < this.logicalXStart)
                    {
                        nextMinValue = this.series.minYValues[this.index0];
                        nextMaxValue = this.series.maxYValues[this.index0];
                    }
                }
            }

            public static MinMaxSegmentInfo[] CreateRanges(Series s)
            {
                s.Chart.Trace("ComputeYRanges NumberOfInputItems = " + s.NumberOfInputItems);
                if (s.NumberOfInputItems == 0)
                {
                    return null;
                }

                MinMaxSegmentInfo[] ranges;
                // Up to 100 items use a single segment. Larger inputs use segments of
                // floor(sqrt(n)) items, so each range query touches about sqrt(n) segments plus
                // the items of at most two partly visible ones.
                if (s.NumberOfInputItems <= 100)
                {
                    ranges = new MinMaxSegmentInfo[1];
                    ranges[0] = new MinMaxSegmentInfo(s, 0, s.NumberOfInputItems - 1);
                }
                else
                {
                    // Example: n = 150 gives segments of 12 and 13 segments, the last covering 144
                    // to 149. With n = 144 the thirteenth segment is empty and contributes
                    // nothing.
                    int segmentLength = (int)Math.Sqrt(s.NumberOfInputItems);
                    int numberOfSegments = s.NumberOfInputItems / segmentLength + 1;
                    ranges = new MinMaxSegmentInfo[numberOfSegments];
                    for (int k = 0; k < numberOfSegments; k++)
                    {
                        ranges[k] = new MinMaxSegmentInfo(s, k * segmentLength, Math.Min(s.NumberOfInputItems, (k + 1) * segmentLength) - 1);
                    }
                }

                return ranges;
            }
        }
    }
}
