using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    ///  Handles the visual aspects of an Area series.
    /// </summary>
    internal class SeriesAreaVisualBuilder : SeriesVisualBuilder
    {
        /// <summary>
        /// Closed rings of target-space points built by CreateTargetLines; each ring becomes one
        /// device polygon for the fill, wall, border and clip area.
        /// </summary>
        SimpleLineCollection lines;
        /// <summary>
        /// The upper edge uses this series' line kind and the lower edge uses the kind of the
        /// series it is stacked on, so a stacked area's base follows the shape of the area below
        /// it.
        /// </summary>
        LineKind topLineKind, lowerLineKind;
        Canvas mainSeriesCanvas;
        Canvas areaCanvas;
        ChartVisual chartVisual;

        internal SeriesAreaVisualBuilder(Series series)
            : base(series)
        {
        }
        /// <summary>
        ///  Called by custom rendering extensions. The builder should invoke the base virtual method results.
        /// </summary>
        /// <returns></returns>
        internal override ChartVisual BuildVisual()
        {
            //Step 1. Create a canvas for the area series, clipped to a polygon
            chartVisual = new ChartVisual();
            mainSeriesCanvas = new Canvas();
            // Shifting the canvas one pixel left keeps anti-aliased edge pixels at the lower-left
            // corner inside the clipped region.
            mainSeriesCanvas.Margin = new Thickness() { Left = -1.0 };   //offset the clipping pathe to cover potential anti-aliasing pixels at lower-left corner

            chartVisual.Add("Main", mainSeriesCanvas);

            areaCanvas = new Canvas();
            Canvas markerCanvas = new Canvas();

            mainSeriesCanvas.Children.Add(areaCanvas);
            mainSeriesCanvas.Children.Add(markerCanvas);

            // With no data points, only the empty main, area and marker canvases are returned, and
            // no lines or polygons are built.
            if (Series.DataPoints.Count > 0)
            {
                // Order matters: the line kinds must be set before the target lines are built, and
                // the lines must exist before the wall, the polygons and the clip area can use
                // them.
                SetLineKind();
                CreateTargetLines();
                this.BuildWall();

                CreateDevicePolygons();

                mainSeriesCanvas.Width = Series.OwningChart.CoordinatesMapping.Width;
                mainSeriesCanvas.Height = Series.OwningChart.CoordinatesMapping.Height;

                // The polygons are built again here; this set is reused for both the fill and the
                // borders, so each polygon is filled and outlined from the same points.
                MultiPolygon polygons = CreateDevicePolygons();
                if (polygons != null)
                {
                    foreach (SinglePolygon pol in polygons)
                    {
                        RenderDevicePolygon(pol);
                    }
                }
                // The selection outline and overlays are added after the fills, so they draw on
                // top of the area.
                BuildSelectionIndicator();
                BuildOverlays(areaCanvas);

                RenderBorders(polygons, areaCanvas);

                // The series line is added after the area canvas, so it draws over the fill and
                // borders but under nothing else added here.
                BuildLineVisual();

                BuildDataPointVisuals(markerCanvas);
            }

            return chartVisual;
        }
        /// <summary>
        /// Areas use a line visual builder to create the line for the series.
        /// </summary>
        private void BuildLineVisual()
        {
            // Only area and radar-area series carry a line visibility flag; any other series type
            // gets no line.
            if (Series is AreaSeriesBase && ((AreaSeriesBase)Series).SeriesLineVisible || Series is RadarAreaSeriesBase && ((RadarAreaSeriesBase)Series).SeriesLineVisible)
            {
                SeriesLineVisualBuilder builder = new SeriesLineVisualBuilder(Series);
                FrameworkElement visual = builder.BuildMainVisual();
                mainSeriesCanvas.Children.Add(visual);
            }
        }
        /// <summary>
        ///  Builds the datapoint visuals by adding canvases to <c>markerCanvas</c>.
        /// </summary>
        /// <param name="markerCanvas"> Canvas to which datapoint marker canvases will be added</param>
        internal void BuildDataPointVisuals(Canvas markerCanvas)
        {
            DataPointCollection dataPoints = Series.DataPoints;
            int nPoints = dataPoints.Count;

            for (int i = 0; i < nPoints; i++)
            {
                DataPoint dp = dataPoints[i];
                // Points hidden or outside the X range have their visual cleared, so an earlier
                // marker does not remain attached to the node.
                if (dp.InXRange && dp.ActualMarkerVisible)
                {
                    dp.BuildVisual();
                    Marker marker = dp.MarkerVisual;
                    if (marker != null)
                    {
                        marker.Stroke = dp.ActualMarkerStroke;
                        marker.StrokeThickness = dp.ActualMarkerStrokeThickness;
                        marker.Fill = dp.ActualMarkerFill;
                        markerCanvas.Children.Add(marker);
                    }
                }
                else
                {
                    dp.ObjectModelNode.Visual = null;
                }
            }
        }
        /// <summary>
        /// Builds the series selection visual, by adding a shape <c>areaCavas</c>
        /// </summary>
        internal virtual void BuildSelectionIndicator()
        {
            if (Series.Selected && Series.ActualSelectionVisualHint == SelectionVisualHint.DashedLine)
            {
                Shape selectionShape = SelectedBoundaryShape();
                if (selectionShape != null)
                {
                    areaCanvas.Children.Add(selectionShape);
                }
            }
        }
        /// <summary>
        /// Renders the device polygon on <c>areaCanvas</c>
        /// </summary>
        /// <param name="pol">Polygon to render</param>
        private void RenderDevicePolygon(SinglePolygon pol)
        {
            Polygon poly = new Polygon();
            for (int i = 0; i < pol.Count; i++)
            {
                poly.Points.Add(pol[i]);
            }
            poly.Fill = Series.SeriesBrush();
            areaCanvas.Children.Add(poly);
        }
        /// <summary>
        ///  Builds the overlays by adding them to <c>canvas</c>
        /// </summary>
        /// <param name="canvas">Canvas to which to add the overlays</param>
        internal void BuildOverlays(Canvas canvas)
        {
            OverlayCollection overlays = Series.GetAllOverlays();
            for (int index = 0; index < overlays.Count; index++)
            {
                // Each overlay gets the series' device polygons as its clip area, so its drawing
                // follows the area outline.
                Canvas overlayCanvas = overlays[index].Render(new Size(Series.CoordinateSystem.Width, Series.CoordinateSystem.Height),
                    GetClipArea()
                    );
                if (overlayCanvas != null)
                {
                    canvas.Children.Add(overlayCanvas);
                }
            }

            //Clip - Overlays need to be cliped as they are not natively clipped.
            canvas.Clip = new RectangleGeometry() { Rect = new Rect() { Height = Series.CoordinatesMapping.Height, Width = Series.CoordinatesMapping.Width } };
        }
        /// <summary>
        ///  Builds the datapoint markers by adding canvases to <c>markerCanvas</c>.
        /// </summary>
        /// <param name="markerCanvas"> Canvas to which datapoint marker canvases will be added</param>
        internal void BuildMarkers(Canvas markerCanvas)
        {
            // Does the same work as BuildDataPointVisuals, except it leaves the visuals of skipped
            // points untouched.
            int nPoints = Series.DataPoints.Count;

            if (nPoints > 0)
            {
                for (int i = 0; i < nPoints; i++)
                {
                    DataPoint dp = Series.DataPoints[i];
                    if (dp.InXRange && dp.ActualMarkerVisible)
                    {
                        dp.BuildVisual();
                        Marker marker = dp.MarkerVisual;
                        if (marker != null)
                        {
                            marker.Stroke = dp.ActualMarkerStroke;
                            marker.StrokeThickness = dp.ActualMarkerStrokeThickness;
                            marker.Fill = dp.ActualMarkerFill;
                            markerCanvas.Children.Add(marker);
                        }
                    }
                }
            }
        }

        internal void BuildDataPointAnnotations()
        {
        }

        /// <summary>
        /// Returns a clipping area for the area series.
        /// </summary>
        /// <returns></returns>
        internal Geometry GetClipArea()
        {
            // This assumes target lines already exist; before CreateTargetLines runs,
            // CreateDevicePolygons returns null and this call throws.
            MultiPolygon polygons = CreateDevicePolygons();
            return polygons.GetGeometry();
        }
        /// <summary>
        /// Returns the Boundary shape. This is the same shape as the Clip Area.
        /// </summary>
        /// <returns></returns>
        internal Shape GetBoundaryShape()
        {
            return new Path()
            {
                Data = GetClipArea()
            };
        }
        /// <summary>
        /// Modify Boundary shape to make it clearer to the user which data series is selecte.
        /// </summary>
        /// <returns></returns>
        internal Shape SelectedBoundaryShape()
        {
            Shape selection = GetBoundaryShape();
            if (selection != null)
            {
                // A blue 4-on, 2-off dashed outline marks the selected series.
                selection.Stroke = new SolidColorBrush(Colors.Blue);
                DoubleCollection lineStroke = new DoubleCollection();
                lineStroke.Add(4);
                lineStroke.Add(2);
                selection.StrokeDashArray = lineStroke;
            }
            else
            {
                // Only reached if GetBoundaryShape returns null, which it cannot do as written, so
                // callers always get a shape back.
                selection = new Rectangle();
            }
            return selection;
        }

        internal Axis XAxis
        {
            get
            {
                return Series.ActualXAxis;
            }
        }
        internal Axis YAxis
        {
            get
            {
                return Series.ActualYAxis;
            }
        }
        internal AxisCoordinatesMapping XAxisMapping
        {
            get
            {
                return XAxis.AxisMapping;
            }
        }
        internal AxisCoordinatesMapping YAxisMapping
        {
            get
            {
                return YAxis.AxisMapping;
            }
        }
        /// <summary>
        /// The base builder reports itself as 3D.
        /// </summary>
        internal virtual bool Is3D
        {
            get
            {
                return true;
            }
        }

        private void SetLineKind()
        {
            topLineKind = Series.ActualLineKind;
            Series stackedOnSeries = Series.StackedOn;
            if (stackedOnSeries != null)
            {
                lowerLineKind = stackedOnSeries.ActualLineKind;
            }
            else
            {
                lowerLineKind = topLineKind;
            }

        }

        private void RenderBorders(MultiPolygon polygons, Canvas canvas)
        {
            Brush borderBrush = Series.ActualSeriesBorderBrush;
            double borderThickness = Series.ActualSeriesBorderThickness;
            // A null brush or zero thickness means no border, so nothing is added to the canvas.
            if (borderBrush == null || borderThickness == 0)
            {
                // no border
                return;
            }
            foreach (SinglePolygon pol in polygons)
            {
                Polygon poly = new Polygon();
                for (int i = 0; i < pol.Count; i++)
                {
                    poly.Points.Add(pol[i]);
                }
                poly.Stroke = borderBrush;
                poly.StrokeThickness = borderThickness;
                canvas.Children.Add(poly);
            }
        }

        private void BuildWall()
        {
            ChartCoordinatesMapping coordinateSystem = Series.CoordinateSystem;
            // A wall is built only when the builder allows it and the coordinate system is 3D;
            // otherwise the wall visual is left out.
            if (!ToBuildWall() || !coordinateSystem.Is3D)
            {
                return;
            }

            double z0 = Series.Z0;
            // The wall spans the series' depth from Z0 to Z1; for example, Z0 = 2 and Z1 = 5 give
            // dz = 3.
            double dz = Series.Z1 - z0;
            Color wallColor = Series.ActualColor;

            int imageWidth = (int)Series.CoordinateSystem.Width;
            int imageHeight = (int)Series.CoordinateSystem.Height;

            Canvas wallCanvas = new Canvas();
            wallCanvas.Width = imageWidth;
            wallCanvas.Height = imageHeight;

            // the wall image is drawn in a bitmap and then made into a bitmap
            BitmapBuilder wallImage = new BitmapBuilder(imageWidth, imageHeight);
            wallImage.InvertY = false;

            // each wall plane is drawn is drawn by building a quadrilateral between each pair of successive points.

            foreach (SimpleLine wall in lines)
            {
                // Each ring is walked exactly once, starting from its head. The point before the
                // head is its last point, which gives a smooth normal at the first vertex.
                SimpleLine pointsBeforeSegment = wall.LastPoint();
                SimpleLine currentPoint = wall;
                do
                {
                    // translate the current point and the givent g0 into device points (using a given z0), 
                    // and calcluate the normal at the two given points
                    Point p0 = new Point(currentPoint.x, currentPoint.y);
                    Point p1 = new Point(currentPoint.next.x, currentPoint.next.y);
                    // A smooth vertex takes the averaged normal of its neighbouring segments,
                    // while a sharp vertex uses the segment's own normal, so shading is continuous
                    // only across smooth joints.
                    SizeF normalOnP0 = currentPoint.smooth ? pointsBeforeSegment.SmoothNormalToNextPoint() : currentPoint.NormalToSegment();
                    SizeF normalOnP1 = currentPoint.next.smooth ? currentPoint.SmoothNormalToNextPoint() : currentPoint.NormalToSegment();

                    Point wallP00 = coordinateSystem.Target2Device(p0.X, p0.Y, z0);
                    Point wallP01 = coordinateSystem.Target2Device(p0.X, p0.Y, z0 + dz);
                    Point wallP10 = coordinateSystem.Target2Device(p1.X, p1.Y, z0 + dz);
                    Point wallP11 = coordinateSystem.Target2Device(p1.X, p1.Y, z0);

                    // Both corners at a given point share that point's normal, so shading changes
                    // only along the line and not through the depth.
                    wallImage.DrawQuadrilateral(wallP01,
                                                wallP00,  //draw a quadrilateral between the two points
                                                wallP11,
                                                wallP10,
                                                normalOnP0, //use the calculated normals to control shading
                                                normalOnP0,
                                                normalOnP1,
                                                normalOnP1,
                                                wallColor);

                    pointsBeforeSegment = currentPoint;
                    currentPoint = currentPoint.next;
                }
                while (currentPoint != wall);
            }

            // All wall faces are rasterised into one bitmap, which is then used as the canvas
            // background.
            wallCanvas.Background = wallImage.GetImageBrush();

            chartVisual.Add("AreaWall", wallCanvas);

        }

        /// <summary>
        ///  Creates the target lines for the area, keeping only the points near the visible x range
        /// </summary>
        private void CreateTargetLines()
        {
            Series series = Series;
            int count = series.DataPoints.Count;
            bool[] selectedPoint = new bool[count];
            DataDimension xDimension = XAxisMapping.Dimension;
            double logicalMinX = xDimension.LogicalMin(XAxisMapping.ActualMinValue);
            double logicalMaxX = xDimension.LogicalMax(XAxisMapping.ActualMaxValue);
            for (int index = 0; index < count; index++)
            {
                double logicalX = xDimension.Logical(series.DataPoints[index].X);
                // A point inside the logical X range keeps up to two neighbours on each side. For
                // example, with 10 points and only index 5 visible, indexes 3 to 7 are kept, so
                // curves and edges that enter or leave the range are still drawn.
                bool visibleNewPoint = logicalMinX <= logicalX && logicalX <= logicalMaxX;
                if (visibleNewPoint)
                {
                    // Select the two points before and the two after this X position
                    int minIndex = Math.Max(0, index - 2);
                    int maxIndex = Math.Min(count - 1, index + 2);
                    for (int i = minIndex; i <= maxIndex; i = i + 1)
                    {
                        selectedPoint[i] = true;
                    }
                }
            }

            DataPointCollection visibleDataPoints = new DataPointCollection();
            for (int i = 0; i < count; i = i + 1)
            {
                if (selectedPoint[i])
                {
                    visibleDataPoints.Add(series.DataPoints[i]);
                }
            }

            //the lines to draw on screen
            lines = new SimpleLineCollection();

            DataPointCollection dataPoints = visibleDataPoints;
            foreach (DataPoint dp in dataPoints)
            {
                dp.PrepareForRendering();
            }

            Collection<int> i0 = new Collection<int>();
            Collection<int> i1 = new Collection<int>();
            // Missing points split the kept points into runs. Each run becomes its own area, and a
            // run of one point becomes a forced marker instead.
            SeriesLineVisualBuilder.GetContinuousSegments(i0, i1, dataPoints);

            bool closed = Series.Chart is RadarChart;
            for (int i = 0; i < i0.Count; i++)
            {
                int j0 = i0[i], j1 = i1[i];
                if (j1 > j0)
                {
                    for (int j = j0; j <= j1; j++)
                    {
                        dataPoints[j].MarkerVisibilityEnforced = false;
                    }
                    SimpleLine upper = CreateLinkedLine(j0, j1, true, topLineKind, closed, dataPoints);
                    SimpleLine lower = CreateLinkedLine(j0, j1, false, lowerLineKind, closed, dataPoints);
                    SimpleLineCollection segments;
                    // A closed upper line, as on radar charts, already outlines the area;
                    // otherwise the lower and upper bounds are joined into polygons.
                    if (upper.IsClosed())
                    {
                        segments = new SimpleLineCollection(upper);
                    }
                    else
                    {
                        segments = SimpleLineCollection.CreateFromLowerAndUpperBounds(lower, upper);
                    }
                    for (int k = 0; k < segments.Count; k++)
                    {
                        lines.Add(segments[k]);
                    }
                }
                else
                {
                    dataPoints[j0].MarkerVisibilityEnforced = true;
                }
            }
        }

        private SimpleLine CreateLinkedLine(int i0, int i1, bool useHighValue, LineKind lineKind, bool closed, DataPointCollection dataPoints)
        {
            return SeriesLineConstructor.CreateLinkedLine(i0, i1, useHighValue, lineKind, closed, dataPoints, Series);
        }

        /// <summary>
        /// Create the multipolygon that is used to bound clipping, wall and border.
        /// </summary>
        /// <returns>Array of polygons</returns>
        private MultiPolygon CreateDevicePolygons()
        {
            // all pairs of lower and higher points in a single <c>MultiPolygon</c>
            if (lines == null)
            {
                return null;
            }
            MultiPolygon result = new MultiPolygon();
            ChartCoordinatesMapping coordinateSystem = Series.CoordinateSystem;
            foreach (SimpleLine seg in lines)
            {
                SinglePolygon pol = new SinglePolygon();
                SimpleLine runner = seg;
                do
                {
                    // Every vertex is projected at the front depth Z0, so the fill sits on the
                    // front face of the wall.
                    pol.Add(coordinateSystem.Target2Device(runner.x, runner.y, Series.Z0));
                    runner = runner.next;
                }
                while (runner != null && runner != seg);
                result.Add(pol);
            }
            return result;
        }

        /// <summary>
        ///  Called by custom rendering extensions.
        /// </summary>
        internal virtual bool ToBuildWall()
        {
            return true;
        }
    }


    /// <summary>
    /// Handles the visual aspects of an Area2D series
    /// </summary>
    internal class SeriesArea2DVisualBuilder : SeriesAreaVisualBuilder
    {

        internal SeriesArea2DVisualBuilder(Series series)
            : base(series)
        {
        }
        /// <summary>
        ///  Called by custom rendering extensions. Does not build wall.
        /// </summary>
        internal override bool ToBuildWall()
        {
            return false;
        }
    }

}
