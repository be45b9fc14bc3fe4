/*
 * Builds a chart's top-level drawing surface as six canvases stacked in one Grid, and keeps that
 * surface in step with the axis mappings. CreateVisual must run first: it sets Context and the
 * areas manager and then calls BuildVisual. BuildVisual applies the stored horizontal range, stops
 * early on empty data or a range of near-zero width, and grows the pie radius reduction so labels
 * fit. It then clears and resizes the canvases, fills the main canvas and registers the grid as
 * "MainVisual". HighlightXYChartRange and UpdateVisibleYRange work on the same canvases and
 * mappings after the surface is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class RootSeries : CompositeSeries
    {
        private ChartAreasManager chartAreaManager;
		private CustomDrawingCanvas customDrawingCanvas;
        private Grid visualRoot = new Grid();
        private Canvas shadowCanvas = new Canvas();
		private Canvas backHighlightCanvas = new Canvas();
        private Canvas mainCanvas = new Canvas();
		private Canvas annotationCanvas = new Canvas();
        private Canvas highlightCanvas = new Canvas();
        /// <summary>
        /// Logical bounds of the band drawn last, used to skip redrawing the same band. NaN means
        /// nothing is highlighted, and because NaN equals nothing, the first real band is always
        /// drawn.
        /// </summary>
        private double highlightedCoordinate0 = double.NaN;
        private double highlightedCoordinate1 = double.NaN;

        public RootSeries(ChartCoordinatesMapping coordinatesMapping, Axis xAxis, Axis yAxis)
        {
			this.customDrawingCanvas = new CustomDrawingCanvas(coordinatesMapping, this);
			this.XAxis = xAxis;
			this.YAxis = yAxis;
            visualRoot = new Grid();
            visualRoot.UseLayoutRounding = true;
            mainCanvas.UseLayoutRounding = true;
            
            // Children added later are drawn on top, so this order sets the z-order: shadows at
            // the back, then back highlight, series, custom drawing, annotations, and the front
            // highlight over everything.
            visualRoot.Children.Add(shadowCanvas);
            visualRoot.Children.Add(backHighlightCanvas);
            visualRoot.Children.Add(mainCanvas);
            visualRoot.Children.Add(this.customDrawingCanvas);
            visualRoot.Children.Add(annotationCanvas);
            visualRoot.Children.Add(highlightCanvas);
            // On by default; BuildVisual applies the chart's shadow effect to the main canvas only
            // when this is true and the chart is not 3D.
            this.EnableShadows = true;
        }

		/// <summary>
		/// Raw range limits as the caller set them; the XRangeStart and XRangeEnd getters convert
		/// them to the axis dimension's underlying type.
		/// </summary>
		private object xRangeStart = null;
		private object xRangeEnd = null;


        /// <summary>
        /// On an XY chart the child is handed to the main chart area while InInternalContentsUpdate
        /// is set, and the base list is not touched. Other charts use the base behaviour.
        /// </summary>
        internal override void AddDynamicChild(Series child)
        {
            XYChart chart = OwningChart as XYChart;
            if (chart != null)
            {
                chart.XYChartMainArea.InInternalContentsUpdate = true;
                chart.XYChartMainArea.Add(child as IXYMainChartAreaMember);
                chart.XYChartMainArea.InInternalContentsUpdate = false;
            }
            else
            {
                base.AddDynamicChild(child);
            }
        }

        internal override void RemoveDynamicChild(Series child)
        {
            XYChart chart = OwningChart as XYChart;
            if (chart != null)
            {
                chart.XYChartMainArea.InInternalContentsUpdate = true;
                if (chart.SynchronizationContext != null)
                {
                    OwningChart.Trace("Calling UI thread from background worker to remove series");
                    // Send runs the removal synchronously on the captured context, so the flag is
                    // cleared only after the removal has finished.
                    chart.SynchronizationContext.Send((c) => chart.XYChartMainArea.Remove(child as IXYMainChartAreaMember), null);
                    OwningChart.Trace("Returned after calling UI thread");
                }
                else
                {
                    chart.XYChartMainArea.Remove(child as IXYMainChartAreaMember);
                }
                chart.XYChartMainArea.InInternalContentsUpdate = false;
            }

            // Unlike AddDynamicChild, base removal runs for every chart type, including XY charts.
            base.RemoveDynamicChild(child);
        }

        public SeriesCrossSectionContext CrossSectionAtXCoordinate(object xCoordinate)
        {
            SeriesCrossSectionContext ctx = new SeriesCrossSectionContext();
            PopulateCrossSectionAtXCoordinate(ctx, xCoordinate);
            return ctx;
        }
		
        public override void CreateVisual(object context)
        {
            // The context must implement IMainChartAreaMemberContext; otherwise Context is null
            // and the next line throws.
            this.Context = context as IMainChartAreaMemberContext;
            this.chartAreaManager = this.Context.Chart.ChartAreasManager;
           
            this.Visual.Children.Clear();
            this.Visual.UseLayoutRounding = true;
            BuildVisual();
            this.Visual.Children.Add(this.visualRoot);
            // Hit testing is off for the whole layered visual, so none of the canvases catch mouse
            // input.
            this.Visual.IsHitTestVisible = false;
        }

        internal object XRangeStart
        {
            get
            {
                // The stored value is converted only when a mapping with a dimension exists;
                // otherwise it is returned unchanged, and null stays null.
                if (this.XAxisMapping != null  &&  this.XAxisMapping.Dimension != null  &&  this.xRangeStart != null)
                {
                    return this.XAxisMapping.Dimension.ConvertValueToUnderlyingDimension(this.xRangeStart);
                }
                else
                {
                    return this.xRangeStart;
                }
            }
            set
            {
                this.xRangeStart = value;
            }
        }

        internal object XRangeEnd
        {
            get
            {
                if (this.XAxisMapping != null && this.XAxisMapping.Dimension != null  &&  this.xRangeEnd != null)
                {
                    return this.XAxisMapping.Dimension.ConvertValueToUnderlyingDimension(this.xRangeEnd);
                }
                else
                {
                    return this.xRangeEnd;
                }
            }
            set { this.xRangeEnd = value; }
        }

		/// <summary>
		/// Walks down the first sub-series of each composite to the first plain series, then scans
		/// its points with the X dimension's equality. It returns the first matching index, or -1
		/// for null or no match. Every composite on that path must have at least one sub-series.
		/// </summary>
		internal int IndexOfXCoordinate(object x)
		{
			if (x == null)
			{
				return -1;
			}

			SeriesBase seriesBase = this;
			while (seriesBase is CompositeSeries)
			{
				seriesBase = (seriesBase as CompositeSeries).SubSeries[0];
			}

			DataPointCollection dataPoints = (seriesBase as Series).DataPoints;
			DataDimension dataDimension = this.ActualDataSourceCasche.XDimension;
			for (int i = 0; i < dataPoints.Count; i++)
			{
				if (dataDimension.Equal(x, dataPoints[i].X))
				{
					return i;
				}
			}

			return -1;
		}

        internal override void BuildVisual()
        {
            // Without a mapped X dimension or any data points there is nothing to draw, and the
            // previous canvas contents stay in place.
            if (this.CoordinatesMapping == null  ||  this.CoordinatesMapping.XAxisMapping == null  ||  this.CoordinatesMapping.XAxisMapping.Dimension == null  ||  !this.HasDataPoints())
            {
                return;
            }

            // Assigns only when the value differs, so an unchanged range does not rewrite the
            // mapping.
            if (this.XRangeStart != null  &&  !object.Equals(this.CoordinatesMapping.XAxisMapping.MinValue, this.XRangeStart))
            {
                this.CoordinatesMapping.XAxisMapping.MinValue = this.XRangeStart;
            }
            if (this.XRangeEnd != null  &&  !object.Equals(this.CoordinatesMapping.XAxisMapping.MaxValue, this.XRangeEnd))
            {
                this.CoordinatesMapping.XAxisMapping.MaxValue = this.XRangeEnd;
            }

            this.CoordinatesMapping.XAxisMapping.Logical2Target(this.CoordinatesMapping.XAxisMapping.ActualLogicalMinValue);

            if (!(this.Chart is PieChart))
            {
                double xmin = this.CoordinatesMapping.XAxisMapping.ActualLogicalMinValue;
                double xmax = this.CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue;
                // A range of zero or negative width stops the build. For a positive minimum the
                // width is compared relative to the minimum: with min 1e9 and max 1e9+1, xdif
                // becomes 1e-9, which is below 1e-8, so nothing is drawn. For a minimum of zero or
                // below, the absolute width is used.
                double xdif = xmax - xmin;
                if (xdif <= 0)
                {
                    return;
                }
                if (xmin > 0)
                {
                    xdif /= xmin;
                }
                if (xdif < 0.00000001)
                {
                    return;
                }
            }

            // Runs before BuildChartVisual so the series is built with the enlarged pie reduction.
            this.UpdatePiePointAnnotationAreaRange();

            this.BuildChartVisual();
            this.shadowCanvas.Children.Clear();
            this.backHighlightCanvas.Children.Clear();
            this.mainCanvas.Children.Clear();
			this.customDrawingCanvas.Children.Clear();
			this.annotationCanvas.Children.Clear();
			this.highlightCanvas.Children.Clear();
            this.highlightedCoordinate0 = double.NaN;
            this.highlightedCoordinate1 = double.NaN;
            // Only the root, main, shadow and annotation canvases get explicit sizes here.
            double width = this.CoordinatesMapping.Width;
            double height = this.CoordinatesMapping.Height;
            this.visualRoot.Width = width;
            this.visualRoot.Height = height;
            this.mainCanvas.Width = width;
            this.mainCanvas.Height = height;
            this.shadowCanvas.Width = width;
            this.shadowCanvas.Height = height;
            this.annotationCanvas.Width = width;
            this.annotationCanvas.Height = height;
            
            PopulateMainVisual(this.mainCanvas);

            // Annotations go on their own canvas only when series are not rendered in a specified
            // order.
            if (!this.ToRenderSeriesInSpecifiedOrder)
            {
                PopulateCanvasByVisualName("Annotation", this.annotationCanvas);
            }

            if (this.EnableShadows  &&  !this.Chart.InternalIs3D)
            {
                this.mainCanvas.Effect = this.Chart.ShadowEffect;
            }
            else
            {
                this.mainCanvas.Effect = null;
            }

            // The visuals map is reset to hold only the layered root.
            this.visuals.Clear();
            this.visuals["MainVisual"] = this.visualRoot;
			this.customDrawingCanvas.ReferentSeries = CompositeSeries.GetFirstSeries(this);

            // The shadow canvas is collapsed after every build, whatever EnableShadows says.
            this.shadowCanvas.Visibility = Visibility.Collapsed;
        }

		/// <summary>
		/// For pie charts, measures how far the point annotations extend past the label target area
		/// on each side and takes the largest overflow. Example: with a current reduction of 10 and
		/// annotations reaching x0 = -20 against a target x0 of 0, the overflow is 20. That exceeds
		/// 10, so the reduction becomes 25. Annotations that fit give negative differences, so the
		/// reduction never shrinks here.
		/// </summary>
		void UpdatePiePointAnnotationAreaRange()
		{
			if (this.Chart is PieChart)
			{
				double desirableRedution = this.CoordinatesMapping.PieRadiusReduction;

				desirableRedution = Math.Max(desirableRedution, this.CoordinatesMapping.PieLabelTargetRangeX0 - this.DataPointAnnotationsX0);
				desirableRedution = Math.Max(desirableRedution, this.DataPointAnnotationsX1 - this.CoordinatesMapping.PieLabelTargetRangeX1);
				desirableRedution = Math.Max(desirableRedution, this.CoordinatesMapping.PieLabelTargetRangeY0 - this.DataPointAnnotationsY0);
				desirableRedution = Math.Max(desirableRedution, this.DataPointAnnotationsY1 - this.CoordinatesMapping.PieLabelTargetRangeY1);

				if (desirableRedution > this.CoordinatesMapping.PieRadiusReduction)
				{
					this.CoordinatesMapping.PieRadiusReduction = desirableRedution + 5;
				}
			}
		}

        internal double ShadowOffsetX { get; set; }
        internal double ShadowOffsetY { get; set; }
        internal double ShadowStrength { get; set; }
        internal bool EnableShadows { get; set; }

        internal Canvas CenterCanvas
        {
            get { return this.mainCanvas; }
        }

        internal Canvas HighlightCanvas
        {
            get { return this.highlightCanvas; }
        }

        internal Canvas BackHighlightCanvas
        {
            get { return this.backHighlightCanvas; }
        }

        internal Canvas DataPointAnnotationCanvas
        {
            get { return this.annotationCanvas; }
        }

        internal CustomDrawingCanvas CustomDrawingCanvas
        {
            get { return this.customDrawingCanvas; }
        }

        internal Canvas ShadowCanvas
        {
            get { return this.shadowCanvas; }
        }

        /// <summary>
        /// Draws a band across the full range of the other axis. If one end is null it takes the
        /// other end's value; if both are null, the highlight is cleared. LogicalMin and LogicalMax
        /// are taken over both coordinates, so the band covers each coordinate's whole logical
        /// extent whichever order they are given in.
        /// </summary>
        internal void HighlightXYChartRange(AxisCoordinatesMapping axisMapping, object coordinate0, object coordinate1)
        {
            if (coordinate0 == null)
            {
                coordinate0 = coordinate1;
            }
            if (coordinate1 == null)
            {
                coordinate1 = coordinate0;
            }

            if (coordinate0 == null)
            {
                this.highlightCanvas.Children.Clear();
                this.backHighlightCanvas.Children.Clear();
                this.highlightedCoordinate0 = double.NaN;
                this.highlightedCoordinate1 = double.NaN;
                return;
            }

            ChartCoordinatesMapping ccm = this.OwningChart.CoordinatesMapping;
            AxisCoordinatesMapping otherAxisMapping = axisMapping.IsXAxis ? ccm.YAxisMapping : ccm.XAxisMapping;

            double logicalMin0 = otherAxisMapping.ActualLogicalMinValue;
            double logicalMax1 = otherAxisMapping.ActualLogicalMaxValue;
            double g0 = Math.Min(axisMapping.Dimension.LogicalMin(coordinate0), axisMapping.Dimension.LogicalMin(coordinate1));
            double g1 = Math.Max(axisMapping.Dimension.LogicalMax(coordinate0), axisMapping.Dimension.LogicalMax(coordinate1));
            // The same band as last time is left as it is, which avoids rebuilding template
            // content.
            if (g0 == this.highlightedCoordinate0  &&  g1 == this.highlightedCoordinate1)
            {
                return;
            }
            
            this.highlightedCoordinate0 = g0;
            this.highlightedCoordinate1 = g1;
            
            this.highlightCanvas.Children.Clear();
            this.backHighlightCanvas.Children.Clear();

            Point p0;
            Point p1;
            Point p2;
            Point p3;

            if (axisMapping.IsXAxis)
            {
                // p0 and p1 lie on the back plane at full depth, and p2 and p3 lie on the front
                // plane at depth 0.
                p0 = ccm.Logical2Device(g0, logicalMin0, ccm.Depth);
                p1 = ccm.Logical2Device(g1, logicalMax1, ccm.Depth);
                p2 = ccm.Logical2Device(g0, logicalMin0, 0);
                p3 = ccm.Logical2Device(g1, logicalMax1, 0);
            }
            else
            {
                p0 = ccm.Logical2Device(logicalMin0, g0, ccm.Depth);
                p1 = ccm.Logical2Device(logicalMax1, g1, ccm.Depth);
                p2 = ccm.Logical2Device(logicalMin0, g0, 0);
                p3 = ccm.Logical2Device(logicalMax1, g1, 0);
            }

            // In 3D, an extra rectangle marks the band on the back plane, behind the series.
            if (ccm.Is3D)
            {
                FrameworkElement be = this.Chart.ActualHighlightTemplate.LoadContent() as FrameworkElement;
                be.Width = Math.Abs(p0.X - p1.X);
                be.Height = Math.Abs(p0.Y - p1.Y);
                be.SetValue(Canvas.LeftProperty, Math.Min(p0.X, p1.X));
                be.SetValue(Canvas.TopProperty, Math.Min(p0.Y, p1.Y));
                this.backHighlightCanvas.Children.Add(be);
            }

            // Each call loads a new element from the highlight template; the front rectangle goes
            // on the topmost canvas.
            FrameworkElement behind = this.Chart.ActualHighlightTemplate.LoadContent() as FrameworkElement;
            behind.Width = Math.Abs(p2.X - p3.X);
            behind.Height = Math.Abs(p2.Y - p3.Y);
            behind.SetValue(Canvas.LeftProperty, Math.Min(p2.X, p3.X));
            behind.SetValue(Canvas.TopProperty, Math.Min(p2.Y, p3.Y));
            this.highlightCanvas.Children.Add(behind);
        }

        /// <summary>
        /// Resets the registered Y values of every visible series, then recomputes the ranges. The
        /// out values are not used; the recomputation is needed for its assignment to the axis
        /// mappings.
        /// </summary>
        internal void UpdateVisibleYRange()
        {
            this.InitializeVisibleAndComputedYRange(this);
            object yMin0;
            object yMax0;
            object yMin1; 
            object yMax1;
            this.ComputeYRangesAndAssignToAxisMappings(out yMin0, out yMax0, out yMin1, out yMax1);
        }

        /// <summary>
        /// Recurses through composites but skips any subtree whose VisibleShadowProperty is false.
        /// On non-XY charts, each series' X mapping also re-registers its global minimum and
        /// maximum.
        /// </summary>
        private void InitializeVisibleAndComputedYRange(SeriesBase sb)
        {
            if (sb.VisibleShadowProperty)
            {
                Series series = sb as Series;
                if (series != null)
                {
                    if (!(this.Chart is XYChart))
                    {
                        AxisCoordinatesMapping xm = series.XAxisMapping;
                        xm.RegisterValue(xm.RegisteredGlobalMinValue, true);
                        xm.RegisterValue(xm.RegisteredGlobalMaxValue, true);
                    }
                    AxisCoordinatesMapping ym = series.YAxisMapping;
                    ym.InitializeRegisteredValues(true);
                    ym.ComputedMinValue = null;
                    ym.ComputedMaxValue = null;
                }
                else
                {
                    CompositeSeries compositeSeries = sb as CompositeSeries;
                    foreach (SeriesBase subSeries in compositeSeries.SubSeries)
                    {
                        this.InitializeVisibleAndComputedYRange(subSeries);
                    }
                }
            }
        }
    }
}
