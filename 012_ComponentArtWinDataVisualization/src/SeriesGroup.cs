/*
 * Renders a group of sub-series into a layered grid of canvases and manages that group's X range,
 * highlight bands and Y range recomputation. CreateVisual binds the group to its chart area and
 * calls BuildVisual. BuildVisual checks the X axis mapping, applies any requested X range, and
 * stops early for empty or tiny ranges. Otherwise it sizes the palette, adjusts pie label space,
 * builds the chart visual, and clears, resizes and refills the canvases. HighlightXYChartRange
 * draws highlight rectangles on the two highlight canvases and remembers the last logical range so
 * repeated calls are skipped. Dynamic series are routed through the XYChart main area when the
 * owner is an XYChart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series of series non-categorized or categorized on an axis.
    /// </summary>
    /// <remarks>
    /// One partition is created for on axis for each group. There cannot be more than two GroupSeries per chart.
    /// A Chart may have only one horizontal and one vertical axis. For Series that represent categorized groups, 
    /// the width of a partition is usually zero. However, there may be cases (e.g. Org Charts) when this may not 
    /// be applicable.
    /// </remarks>
    internal class SeriesGroup: CompositeSeries
    {
        /// <summary>
        /// Captured from the chart in CreateVisual.
        /// </summary>
        private ChartAreasManager chartAreaManager;
        /// <summary>
        /// The constructor adds the canvases to this grid in a fixed order, and later children of a
        /// Grid render above earlier ones. The stack runs from the shadow canvas at the bottom to
        /// the highlight canvas on top.
        /// </summary>
        Grid              visualRoot = new Grid();
        Canvas            shadowCanvas = new Canvas();
        Canvas            backHighlightCanvas = new Canvas();
        Canvas            mainCanvas = new Canvas();
        Canvas            annotationCanvas = new Canvas();
        Canvas            highlightCanvas = new Canvas();
        CustomDrawingCanvas customDrawingCanvas;
        /// <summary>
        /// NaN means nothing is highlighted. Because NaN never compares equal, the "same range"
        /// check in HighlightXYChartRange cannot skip the first highlight drawn after a reset.
        /// </summary>
        double highlightedCoordinate0 = double.NaN;
        double highlightedCoordinate1 = double.NaN;

        /// <summary>
        /// Initializes a new instance of the SeriesGroup class.
        /// </summary>
        public SeriesGroup(ChartCoordinatesMapping coordinatesMapping, Axis xAxis, Axis yAxis)
        {
            // The custom drawing canvas is built from the coordinate mapping passed in and a
            // reference back to this group.
            customDrawingCanvas = new CustomDrawingCanvas(coordinatesMapping, this);
            XAxis               = xAxis;
            YAxis               = yAxis;

            visualRoot          = new Grid();

            // Layout rounding snaps the root and the main canvas to whole device pixels.
            visualRoot.UseLayoutRounding = true;
            mainCanvas.UseLayoutRounding = true;

            visualRoot.Children.Add(shadowCanvas);
            visualRoot.Children.Add(backHighlightCanvas);
            visualRoot.Children.Add(mainCanvas);
            visualRoot.Children.Add(customDrawingCanvas);
            visualRoot.Children.Add(annotationCanvas);
            visualRoot.Children.Add(highlightCanvas);

            // Shadows start enabled, but BuildVisual applies the chart's shadow effect only when
            // the chart is also not 3D.
            EnableShadows = true;
        }

        /// <summary>
        /// For an XYChart owner, the child goes into the main chart area and the method returns
        /// without calling the base implementation. Any other owner falls through to the base.
        /// </summary>
        internal override void AddDynamicChild(Series child)
        {
            XYChart chart = this.OwningChart as XYChart;
            if (chart != null)
            {
                // indicate to average legend layout that we're going to add some stuff here
                chart.XYChartMainArea.InInternalContentsUpdate = true;
                // add it to the XAml tree
                chart.XYChartMainArea.Add(child as IXYMainChartAreaMember);
                chart.XYChartMainArea.InInternalContentsUpdate = false;
                return;
            }
            base.AddDynamicChild(child);
        }

        /// <summary>
        /// Unlike AddDynamicChild, this calls the base implementation in every case, after any
        /// XYChart-specific removal.
        /// </summary>
        internal override void RemoveDynamicChild(Series child)
        {
            XYChart chart = this.OwningChart as XYChart;
            if (chart != null)
            {
                // indicate to average legend layout that we're going to change something here
                chart.XYChartMainArea.InInternalContentsUpdate = true;
                if (chart.SynchronizationContext != null)
                {
                    this.OwningChart.Trace("Calling UI thread from background worker to remove series");
                    // SynchronizationContext.Send blocks until the delegate has run, so the
                    // removal is finished before the update flag is cleared below.
                    chart.SynchronizationContext.Send(o => { XYMainChartAreaMemberCollection.Remove(chart.XYChartMainArea, child as IXYMainChartAreaMember); }, null);
                    this.OwningChart.Trace("Returned after calling UI thread");
                }
                else
                {
                    // remove the series from our XAML tree
                    chart.XYChartMainArea.Remove(child as IXYMainChartAreaMember);
                }
                chart.XYChartMainArea.InInternalContentsUpdate = false;
            }
            base.RemoveDynamicChild(child);
        }

        /// <summary>
        /// Builds the cross-section of the series at the given X coordinate.
        /// </summary>
        /// <param name="xCoordinate">The X coordinate.</param>
        /// <returns>Data point contexts indexed by series name.</returns>
        public SeriesCrossSectionContext CrossSectionAtXCoordinate(object xCoordinate)
        {
            // Each call builds a fresh dictionary, so results from earlier calls are never shared
            // or mutated.
            SeriesCrossSectionContext context = new SeriesCrossSectionContext();
            PopulateCrossSectionAtXCoordinate(context, xCoordinate);
            return context;
        }

        /// <summary>
        /// Creates a visual tree representing this series group in the context given.
        /// </summary>
        /// <param name="context">The context in which the VisualTree appears, typically
        /// MainChartArea.</param>
        public override void CreateVisual(object context)
        {
            // The context must implement IMainChartAreaMemberContext; otherwise Context is null
            // and the next line throws.
            Context      = context as IMainChartAreaMemberContext;
            chartAreaManager    = Context.Chart.ChartAreasManager;

            // Old content is removed before rebuilding, so the root grid is the only child after
            // this method runs.
            Visual.Children.Clear();
            Visual.UseLayoutRounding    = true;

            this.BuildVisual();
            this.Visual.Children.Add(visualRoot);
            // Hit testing is disabled on the whole group visual, so pointer input is not captured
            // by these canvases.
            Visual.IsHitTestVisible = false;
        }

        /// <summary>
        /// The stored value is raw. Each read converts it through the X dimension's ConvertValue
        /// when a mapping and dimension exist, otherwise it returns the raw value.
        /// </summary>
        internal object XRangeStart
        {
            get 
            {
                if (this.XAxisMapping != null && this.XAxisMapping.Dimension != null && this.xRangeStart != null)
                    return this.XAxisMapping.Dimension.ConvertValue(this.xRangeStart);
                return this.xRangeStart;
            }
            set { this.xRangeStart = value; }
        }

        internal object XRangeEnd
        {
            get
            {
                if (this.XAxisMapping != null && this.XAxisMapping.Dimension != null && this.xRangeEnd != null)
                    return this.XAxisMapping.Dimension.ConvertValue(this.xRangeEnd);
                return this.xRangeEnd;
            }
            set { this.xRangeEnd = value; }
        }

        internal double ShadowOffsetX { get; set; }
        internal double ShadowOffsetY { get; set; }
        internal double ShadowStrength { get; set; }
        internal bool EnableShadows { get; set; }

        internal Canvas CenterCanvas
        {
            get { return mainCanvas; }
        }

        internal Canvas HighlightCanvas
        {
            get { return highlightCanvas; }
        }

        internal Canvas BackHighlightCanvas
        {
            get { return backHighlightCanvas; }
        }

        internal Canvas DataPointAnnotationCanvas
        {
            get { return annotationCanvas; }
        }

        internal CustomDrawingCanvas CustomDrawingCanvas
        {
            get { return customDrawingCanvas; }
        }

        internal Canvas ShadowCanvas
        {
            get
            {
                return shadowCanvas;
            }
        }

        object xRangeStart;
        object xRangeEnd;

        /// <summary>
        /// Descends through the first sub-series at each level until it reaches a simple series. It
        /// then does a linear search with object.Equals over that series' X values. For X values
        /// [a, b, c] and x = b, the result is 1; a value not found gives -1. Only that first leaf
        /// series is searched.
        /// </summary>
        internal int IndexOfXCoordinate(object x)
        {
            SeriesBase sb = this;
            while (sb is CompositeSeries) sb  = (sb as CompositeSeries).SubSeries[0];
            DataPointCollection dpc = (sb as Series).DataPoints;
            for (int ix = 0; ix < dpc.Count; ++ix)
                if (object.Equals(x, dpc[ix].X)) return ix;
            return -1;
        }

        internal override void BuildVisual()
        {
            // No chart, no visualization
            if (CoordinatesMapping == null || 
                CoordinatesMapping.XAxisMapping == null || 
                CoordinatesMapping.XAxisMapping.Dimension == null)
                return;

            // At least one point is needed
            if (!this.HasDataPoints()) return;

            // Ensure valid range on X axis based on the user request
            if (XRangeStart != null && !object.Equals(CoordinatesMapping.XAxisMapping.MinValue, XRangeStart))
                CoordinatesMapping.XAxisMapping.MinValue = XRangeStart;
            // The requested start and end override the axis mapping's min and max only when they
            // differ from the values already set.
            if (XRangeEnd != null && !object.Equals(CoordinatesMapping.XAxisMapping.MaxValue, XRangeEnd))
                CoordinatesMapping.XAxisMapping.MaxValue = XRangeEnd;
            CoordinatesMapping.XAxisMapping.Logical2Target(CoordinatesMapping.XAxisMapping.ActualLogicalMinValue); // cache the converter

            // Let's evaluate the range to decide wether to draw or not
            if (!(Chart is PieChart))
            {
                // The check below compares the span with the minimum when the minimum is positive.
                // For min 100 and max 100.0000001, the span is 1e-7 and the relative span is 1e-9,
                // which is under 1e-8, so nothing is drawn. When min is zero or negative, the
                // absolute span is used. Pie charts skip this check.
                double valMin = this.CoordinatesMapping.XAxisMapping.ActualLogicalMinValue;
                double valMax = this.CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue;
                double relRange = valMax - valMin;

                if (relRange <= 0) // Don't draw if empty
                    return;

                if (valMin > 0)
                    relRange = relRange / valMin;

                if (relRange < 1e-08) // Don't draw if too small
                    return;
            }

            // One palette color per simple series
            Chart.ChartPalette.NumberOfColors = SeriesBase.GetTotalNumberOfSimpleSeries(this);

            // update the pie radius reduction from the annotation extents
            UpdatePiePointAnnotationAreaRange();

            // Actual build of the visual tree
            this.BuildChartVisual();

            // The canvases are cleared only after BuildChartVisual and before being refilled.
            // Resetting the highlight state here makes the next HighlightXYChartRange call redraw
            // even if the range is the same.
            this.shadowCanvas.Children.Clear();
            this.backHighlightCanvas.Children.Clear();
            this.mainCanvas.Children.Clear();
            this.customDrawingCanvas.Children.Clear();
            this.annotationCanvas.Children.Clear();
            this.highlightCanvas.Children.Clear();
            this.highlightedCoordinate0 = double.NaN;
            this.highlightedCoordinate1 = double.NaN;

            double width = this.CoordinatesMapping.Width;
            double height = this.CoordinatesMapping.Height;

            // Only the root, main, shadow and annotation canvases are sized here; the custom
            // drawing and highlight canvases are not.
            this.visualRoot.Width = width;
            this.visualRoot.Height = height;
            this.mainCanvas.Width = width;
            this.mainCanvas.Height = height;
            this.shadowCanvas.Width = width;
            this.shadowCanvas.Height = height;
            this.annotationCanvas.Width = width;
            this.annotationCanvas.Height = height;

            // The main canvas is filled by PopulateMainVisual, and the annotation canvas receives
            // the visuals registered under the name "Annotation".
            this.PopulateMainVisual(this.mainCanvas);
            this.PopulateCanvasByVisualName("Annotation", this.annotationCanvas);


            if (EnableShadows && !Chart.InternalIs3D)
            {
                this.mainCanvas.Effect = Chart.ShadowEffect;
            }
            else
            {
                this.mainCanvas.Effect = null;
            }
            // After a rebuild the visuals dictionary holds one entry, the root grid under
            // "MainVisual".
            this.visuals.Clear();
            this.visuals.Add("MainVisual", this.visualRoot);

            this.customDrawingCanvas.ReferentSeries = CompositeSeries.GetFirstSeries(this);

            // The shadow canvas stays collapsed; any visible shadow comes from the Effect set on
            // the main canvas above.
            this.shadowCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For pie charts, finds how far the annotation extents overshoot the label target range on
        /// each side and keeps the largest overshoot. If that exceeds the current reduction, it
        /// stores the overshoot plus 5. For example, with reduction 10, target X0 50 and
        /// annotations starting at 30, the overshoot is 20 and the reduction becomes 25. The
        /// reduction can only grow here.
        /// </summary>
        private void UpdatePiePointAnnotationAreaRange()
        {
            if (Chart is PieChart)
            {
                double pieRadiusReduction = CoordinatesMapping.PieRadiusReduction;

                // try to fit label within horizontal and vertical limits
                pieRadiusReduction = Math.Max(pieRadiusReduction, CoordinatesMapping.PieLabelTargetRangeX0 - this.DataPointAnnotationsX0);
                pieRadiusReduction = Math.Max(pieRadiusReduction, this.DataPointAnnotationsX1 - CoordinatesMapping.PieLabelTargetRangeX1);
                pieRadiusReduction = Math.Max(pieRadiusReduction, CoordinatesMapping.PieLabelTargetRangeY0 - this.DataPointAnnotationsY0);
                pieRadiusReduction = Math.Max(pieRadiusReduction, this.DataPointAnnotationsY1 - CoordinatesMapping.PieLabelTargetRangeY1);
                if (pieRadiusReduction > CoordinatesMapping.PieRadiusReduction)
                    CoordinatesMapping.PieRadiusReduction = pieRadiusReduction + 5;
            }
        }

        /// <summary>
        /// A single null coordinate is replaced by the other; if both are null, both highlight
        /// canvases are cleared and the state reset. Taking the min of both LogicalMin values and
        /// the max of both LogicalMax values makes argument order irrelevant and covers the full
        /// extent of each coordinate.
        /// </summary>
        internal void HighlightXYChartRange(AxisCoordinatesMapping axisMapping, object coordinate0, object coordinate1)
        {
            if (coordinate0 == null)
                coordinate0 = coordinate1;
            if (coordinate1 == null)
                coordinate1 = coordinate0;

            if (coordinate0 == null)
            {
                this.highlightCanvas.Children.Clear();
                this.backHighlightCanvas.Children.Clear();
                this.highlightedCoordinate0 = Double.NaN;
                this.highlightedCoordinate1 = Double.NaN;
                return;
            }

            ChartCoordinatesMapping chartCoordinatesMapping = this.OwningChart.CoordinatesMapping;
            // The band spans the whole actual logical range of the perpendicular axis, so it
            // crosses the full plot area.
            AxisCoordinatesMapping dataAxisMapping = axisMapping.IsXAxis ? chartCoordinatesMapping.YAxisMapping : chartCoordinatesMapping.XAxisMapping;
            double min = dataAxisMapping.ActualLogicalMinValue;
            double max = dataAxisMapping.ActualLogicalMaxValue;

            double coordinateValueMin = Math.Min(axisMapping.Dimension.LogicalMin(coordinate0),
                                                 axisMapping.Dimension.LogicalMin(coordinate1));

            double coordinateValueMax = Math.Max(axisMapping.Dimension.LogicalMax(coordinate0), 
                                                 axisMapping.Dimension.LogicalMax(coordinate1));

            if (coordinateValueMin == this.highlightedCoordinate0 && coordinateValueMax == this.highlightedCoordinate1)
                return;

            this.highlightedCoordinate0 = coordinateValueMin;
            this.highlightedCoordinate1 = coordinateValueMax;

            this.highlightCanvas.Children.Clear();
            this.backHighlightCanvas.Children.Clear();

            Point p0, p1, p0f, p1f;
            if (axisMapping.IsXAxis)
            {
                // p0 and p1 lie on the back plane at the mapping's Depth, while p0f and p1f lie on
                // the front plane at depth zero.
                p0 = chartCoordinatesMapping.Logical2Device(coordinateValueMin, min, chartCoordinatesMapping.Depth);
                p1 = chartCoordinatesMapping.Logical2Device(coordinateValueMax, max, chartCoordinatesMapping.Depth);
                p0f = chartCoordinatesMapping.Logical2Device(coordinateValueMin, min, 0);
                p1f = chartCoordinatesMapping.Logical2Device(coordinateValueMax, max, 0);
            }
            else
            {
                p0 = chartCoordinatesMapping.Logical2Device(min, coordinateValueMin, chartCoordinatesMapping.Depth);
                p1 = chartCoordinatesMapping.Logical2Device(max, coordinateValueMax, chartCoordinatesMapping.Depth);
                p0f = chartCoordinatesMapping.Logical2Device(min, coordinateValueMin, 0);
                p1f = chartCoordinatesMapping.Logical2Device(max, coordinateValueMax, 0);
            }

            FrameworkElement back = null;

            // In 3D a second copy of the highlight template is placed on the back highlight
            // canvas, behind the main canvas. The front copy below is always added to the top
            // canvas.
            if (chartCoordinatesMapping.Is3D)
            {
                back = this.Chart.ActualHighlightTemplate.LoadContent() as FrameworkElement;

                back.Width = Math.Abs(p0.X - p1.X);
                back.Height = Math.Abs(p0.Y - p1.Y);

                back.SetValue(Canvas.LeftProperty, Math.Min(p0.X, p1.X));
                back.SetValue(Canvas.TopProperty, Math.Min(p0.Y, p1.Y));

                this.backHighlightCanvas.Children.Add(back);
            }

            FrameworkElement front = this.Chart.ActualHighlightTemplate.LoadContent() as FrameworkElement;
            front.Width = Math.Abs(p0f.X - p1f.X);
            front.Height = Math.Abs(p0f.Y - p1f.Y);

            front.SetValue(Canvas.LeftProperty, Math.Min(p0f.X, p1f.X));
            front.SetValue(Canvas.TopProperty, Math.Min(p0f.Y, p1f.Y));

            this.highlightCanvas.Children.Add(front);

        }

        /// <summary>
        /// Resets registered Y values for all visible series, then recomputes ranges and assigns
        /// them to the axis mappings. The computed out values are not used here.
        /// </summary>
        internal void UpdateVisibleYRange()
        {
            this.InitializeVisibleAndComputedYRange(this);

            object yMin, yMax, xMin, xMax;
            this.ComputeYRangesAndAssignToAxisMappings(out yMin, out yMax, out xMin, out xMax);
        }

        /// <summary>
        /// Scans the first sub-series from Ix0Visible through Ix1Visible inclusive, taking the min
        /// and max YLogical of points flagged InXRange.
        /// </summary>
        private void DumpVisibleRange()
        {
            Series s = this.SubSeries[0] as Series;
            if (s != null)
            {
                double yMin = double.MaxValue;
                double yMax = double.MinValue;

                int ix0 = s.Ix0Visible;
                int ix1 = s.Ix1Visible;
                for (int ix = ix0; ix <= ix1; ix++)
                {
                    DataPoint dp = s.DataPoints[ix];
                    if (dp.InXRange)
                    {
                        double yLog = dp.YLogical;
                        yMin = Math.Min(yMin, yLog);
                        yMax = Math.Max(yMax, yLog);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses only into series whose VisibleShadowProperty is true, so hidden series and all
        /// their sub-series are skipped. For each visible simple series, it clears the Y mapping's
        /// registered and computed min and max. For non-XY charts, it also re-registers the X
        /// mapping's global min and max.
        /// </summary>
        private void InitializeVisibleAndComputedYRange(SeriesBase sb)
        {
            if (sb.VisibleShadowProperty)
            {
                Series s = sb as Series;
                if (s != null)
                {
                    if (!(Chart is XYChart))
                    {
                        var xMapping = s.XAxisMapping;
                        xMapping.RegisterValue(xMapping.RegisteredGlobalMinValue, true);
                        xMapping.RegisterValue(xMapping.RegisteredGlobalMaxValue, true);
                    }
                    
                    var yMapping = s.YAxisMapping;
                    yMapping.InitializeRegisteredValues(true);
                    yMapping.ComputedMinValue = null;
                    yMapping.ComputedMaxValue = null;
                }
                else
                {
                    CompositeSeries cs = sb as CompositeSeries;
                    foreach (SeriesBase ssb in cs.SubSeries)
                        this.InitializeVisibleAndComputedYRange(ssb);
                }
            }
        }

        /// <summary>
        /// Pie charts get one color per data point of the first simple series, so five slices give
        /// 5. Other charts get one color per simple series, so three line series give 3. No simple
        /// series gives 0.
        /// </summary>
        internal int GetNumberOfColors()
        {
            Collection<Series> simpleSeries = new Collection<Series>();
            AddSimpleSeriesToCollection(simpleSeries);
            if (simpleSeries.Count == 0)
                return 0;
            if (Chart is PieChart || simpleSeries[0] is PieSeries)
                return simpleSeries[0].DataPoints.Count;
            else
                return simpleSeries.Count;
        }
    }
}
