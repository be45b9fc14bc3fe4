/*
 * Turns a series' data points into polylines and marker shapes on canvases. BuildMainVisual
 * prepares the points and splits them at missing points into continuous runs with
 * GetContinuousSegments. Each run of two or more points becomes a linked line through
 * SeriesLineConstructor, and on XY charts the lines are cropped to the target range. Each line is
 * then mapped to device coordinates at depth Z0 and drawn as one or two polylines, and the markers
 * are added last. The fields lines, dataPoints and polygons carry state between these steps, so
 * dataPoints must be set before CreateTargetLines runs, and CreateTargetLines must run before
 * CreateDevicePolygons.
 */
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
    ///  Handles the visual aspects of a line segment
    /// </summary>
    internal class SeriesLineVisualBuilder : SeriesVisualBuilder
    {
        /// <summary>
        /// Target-space lines, one per continuous run of at least two points; the crop steps in
        /// CreateTargetLines replace this collection.
        /// </summary>
        SimpleLineCollection lines;
        LineKind lineKind;
        /// <summary>
        /// Device-space polygons from CreateDevicePolygons, one per entry of lines, each drawn by
        /// BuildDevicePolygon.
        /// </summary>
        MultiPolygon polygons;
        Canvas mainSeriesCanvas;
        ChartVisual chartVisual;
        /// <summary>
        /// Points captured in BuildMainVisual; CreateTargetLines and BuildDataPointVisuals read
        /// this field, so they work only after BuildMainVisual has set it.
        /// </summary>
        DataPointCollection dataPoints;
        internal SeriesLineVisualBuilder(Series series)
            : base(series)
        {
        }

        internal Brush LineStroke { get; set; }

        /// <summary>
        /// Wraps the canvas from BuildMainVisual under the key "Main"; area series call
        /// BuildMainVisual directly and skip this wrapper.
        /// </summary>
        internal override ChartVisual BuildVisual()
        {
            chartVisual = new ChartVisual();
            chartVisual.Add("Main", this.BuildMainVisual());

            return chartVisual;
        }
        /// <summary>
        /// Builds the main visual for the series.
        /// </summary>
        /// <returns>Main Series Visual, including canvases for series lines and data point markers.</returns>
        internal FrameworkElement BuildMainVisual()
        {
            mainSeriesCanvas = new Canvas();

            Canvas seriesLine = new Canvas();
            Canvas markerCanvas = new Canvas();

            // Children added later draw on top, so the line canvas goes first and markers are
            // drawn over the lines.
            mainSeriesCanvas.Children.Add(seriesLine);
            mainSeriesCanvas.Children.Add(markerCanvas);

            // Points are prepared before the collection is read, because the logical values used
            // by SeriesLineConstructor come from them.
            Series.PrepareDataPointsForRendering();

            dataPoints = Series.DataPoints;

            // With no points, the empty, unsized canvas pair is returned as it is.
            if (dataPoints.Count > 0)
            {
                lineKind = Series.ActualLineKind;
                mainSeriesCanvas.Width = Series.OwningChart.CoordinatesMapping.Width;
                mainSeriesCanvas.Height = Series.OwningChart.CoordinatesMapping.Height;
                seriesLine.Width = Series.OwningChart.CoordinatesMapping.Width;
                seriesLine.Height = Series.OwningChart.CoordinatesMapping.Height;
                markerCanvas.Width = Series.OwningChart.CoordinatesMapping.Width;
                markerCanvas.Height = Series.OwningChart.CoordinatesMapping.Height;
                // This fills lines, which CreateDevicePolygons reads on the next line.
                CreateTargetLines(lineKind);

                polygons = CreateDevicePolygons();
                // CreateDevicePolygons returns null only when lines was never set.
                if (polygons != null)
                {
                    foreach (SinglePolygon pol in polygons)
                    {
                        BuildDevicePolygon(seriesLine, pol);
                    }
                }
                BuildDataPointVisuals(markerCanvas);
            }

            return mainSeriesCanvas;
        }
        /// <summary>
        ///  Creates a polypath used to render the lines on the screen, with the <c>LinkedLine</c> being placed on the <c>canvas</c>
        /// </summary>
        ///<param name="canvas">Canvas to which lines are to be added.</param>
        ///<param name="pol">Polygon from which to get line points.</param>
        private void BuildDevicePolygon(Canvas canvas, SinglePolygon pol)
        {
            double thickness = Series.ActualLineThickness;
            DoubleCollection dash = Series.ActualLineStrokeDashArray;

            Color c = Series.ActualLineColor;
            Brush brush = new SolidColorBrush(c);

            // Double-line style draws a darker, wider outline under the main polyline, but only
            // when there is no dash pattern. With thickness 2 the outline is 4 wide, which leaves
            // a rim of 1 on each side of the main stroke.
            if (Series.ActualDoubleLineStyle)
            {
                if (dash == null || dash.Count == 0)
                {
                    Polyline poly = new Polyline();
                    poly.StrokeMiterLimit = 2.0;
                    for (int i = 0; i < pol.Count; i++)
                    {
                        poly.Points.Add(pol[i]);
                    }
                    // A brightness shift of -0.3 darkens the line color for the outline.
                    Color outlineColor = new ColorShift() { BrightnessShift = -0.3 }.ApplyOn(c);
                    poly.Stroke = new SolidColorBrush(outlineColor);
                    poly.StrokeThickness = thickness + 2.0;
                    poly.StrokeDashCap = PenLineCap.Round;
                    poly.StrokeEndLineCap = PenLineCap.Flat;
                    canvas.Children.Add(poly);
                }
            }

            // The main polyline is added after any outline, so it is drawn on top of it.
            Polyline polyline = new Polyline();
            polyline.StrokeMiterLimit = 2.0;
            for (int i = 0; i < pol.Count; i++)
            {
                polyline.Points.Add(pol[i]);
            }
            polyline.Stroke = brush;
            polyline.StrokeThickness = thickness;
            // A null dash array keeps the default solid stroke.
            if (dash != null)
            {
                polyline.StrokeDashArray = dash;
            }
            polyline.StrokeDashCap = PenLineCap.Round;
            polyline.StrokeEndLineCap = PenLineCap.Flat;
            canvas.Children.Add(polyline);
        }
        /// <summary>
        /// Places the datapoint visuals onto <c>markerCanvas</c>
        /// </summary>
        ///<param name="markerCanvas">Canvas to which to add the datapoint visuals.</param>
        internal void BuildDataPointVisuals(Canvas markerCanvas)
        {
            // Only points inside the X range with a visible marker get a marker. Points that fail
            // the test are skipped and keep whatever visual they had.
            for (int i = 0; i < dataPoints.Count; i++)
            {
                DataPoint dp = dataPoints[i];
                if (dp.InXRange && dp.ActualMarkerVisible)
                {
                    dp.BuildVisual();
                    Marker marker = dp.MarkerVisual;
                    if (marker != null)
                    {
                        marker.Stroke = dp.ActualMarkerStroke;
                        marker.StrokeThickness = dp.ActualMarkerStrokeThickness;
                        marker.Fill = dp.ActualMarkerFill;

                        // detach before attach!  this prevents crashes when dragging the legend.
                        Utils.Detach(marker);

                        markerCanvas.Children.Add(marker);
                        
                    }
                }
            }

            // Because of charting not having a strict left and right boundary, some small part of the markers 
            // could get drawn onto the left hand margins of the chart.  We therefore, use a rectangle to crop them as the markers
            // are drawn across all Visual.
            markerCanvas.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, Series.CoordinatesMapping.Width, Series.CoordinatesMapping.Height) };
        }

        /// <summary>
        ///  Creates the target lines for (X,Y) datapoints for line-based chart series (areas, lines etc)
        /// </summary>
        ///<param name="lineKind">Lines can be created in different styles (eg. straight vs curved).</param>
        private void CreateTargetLines(LineKind lineKind)
        {
            Series series = Series;
            lines = new SimpleLineCollection();

            DataPointCollection dataPoints = this.dataPoints;

            // Points whose State is not Regular get a copy of the missing-point marker, and their
            // marker is forced visible.
            if (Series.MissingDataPointMarker != null)
            {
                for (int i = 0; i < dataPoints.Count; ++i)
                {
                    if (dataPoints[i].State != DataPointState.Regular)
                    {
                        dataPoints[i].Marker = new Marker(Series.MissingDataPointMarker);
                        dataPoints[i].MarkerVisibilityEnforced = true;
                    }
                }
            }

            Collection<int> i0 = new Collection<int>();
            Collection<int> i1 = new Collection<int>();
            // Fills i0 and i1 with the first and last indices of each run of non-missing points.
            GetContinuousSegments(i0, i1, dataPoints);

            for (int i = 0; i < i0.Count; ++i)
            {
                int j0 = i0[i], j1 = i1[i];
                // A run needs two or more points to form a line. A one-point run would draw
                // nothing, so its marker is forced visible instead.
                if (j1 > j0)
                {
                    // Radar charts pass closed as true, and the smoothing step then treats the
                    // line as a loop.
                    lines.Add(CreateLinkedLine(j0, j1, lineKind, series.Chart is RadarChart, dataPoints));
                }
                else
                {
                    dataPoints[j0].MarkerVisibilityEnforced = true;
                }
            }


            // perform a crop on all line segments depending on intersection point
            if (Series.OwningChart is XYChart)
            {
                // Min and Max order the bounds, so the crop works whichever target limit is
                // larger. Each crop returns a new collection that replaces lines: both X bounds
                // are applied first, then both Y bounds.
                double valLo = Math.Min(Series.ActualXTargetMinimum, Series.ActualXTargetMaximum);
                double valHi = Math.Max(Series.ActualXTargetMinimum, Series.ActualXTargetMaximum);
                lines = lines.CropLineAtX(valLo, false);
                lines = lines.CropLineAtX(valHi, true);
                valLo = Math.Min(Series.ActualYTargetMinimum, Series.ActualYTargetMaximum);
                valHi = Math.Max(Series.ActualYTargetMinimum, Series.ActualYTargetMaximum);
                lines = lines.CropLineAtY(valLo, false);
                lines = lines.CropLineAtY(valHi, true);
            }
        }

        
        /// <summary>
        ///  Finds the continuous segments in a number of points
        /// </summary>
        /// <param name="i0">First index of the segment</param>
        /// <param name="i1">Last index of the segment</param>
        ///<param name="points">Datapoint collection</param>
        internal static void GetContinuousSegments(Collection<int> i0, Collection<int> i1, DataPointCollection points)
        {
            // newSegment is true while inside a run. The loop appends to i0 and i1 without
            // clearing them. For states Regular, Regular, Missing, Regular, Missing, Missing,
            // Regular, Regular, Regular the result is i0 = [0, 3, 6] and i1 = [1, 3, 8]. Any state
            // other than Missing counts as part of a run. With no points, nothing is added.
            bool newSegment = false;
            for (int i = 0; i < points.Count; ++i)
            {
                if (points[i].State == DataPointState.Missing)
                {
                    newSegment = false;
                }
                else if (!newSegment)
                {
                    newSegment = true;
                    i0.Add(i);
                    i1.Add(i);
                }
                else
                {
                    // The run grows by moving its last end index to the current point.
                    i1[i1.Count - 1] = i;
                }
            }
            
        }

        private SimpleLine CreateLinkedLine(int i0, int i1, LineKind lineKind, bool closed,DataPointCollection dataPoints)
        {
            // Lines always use the high value (Y1Logical); only area series build a lower line
            // from Y0.
            return SeriesLineConstructor.CreateLinkedLine(i0, i1, true, lineKind, closed, dataPoints, Series);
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

            // Every point is mapped at the series' Z0 depth.
            double z = Series.Z0;
            MultiPolygon result = new MultiPolygon();
            ChartCoordinatesMapping cm = Series.CoordinateSystem;

            foreach (SimpleLine seg in lines)
            {
                SinglePolygon pol = new SinglePolygon();
                SimpleLine runner = seg;
                // The walk follows next until it reaches null, which ends an open line, or comes
                // back to seg, which ends a closed ring. Each point is added once.
                do
                {
                    pol.Add(cm.Target2Device(runner.x, runner.y, z));
                    runner = runner.next;
                }
                while (runner != null && runner != seg);

                result.Add(pol);
            }
            return result;
        }

        /// <summary>
        /// Exposes the series' actual line thickness.
        /// </summary>
        public double Thickness
        {
            get
            {
                return Series.ActualLineThickness;
            }
        }
    }

    /// <summary>
    ///  Static class used to create a line from a range of points
    /// </summary>
    internal static class SeriesLineConstructor
    {
        /// <summary>
        ///  Create a simple line from point i0 to point i1
        /// </summary>
        internal static SimpleLine CreateLinkedLine(int i0, int i1, bool useHighValue, LineKind lineKind, bool closed, DataPointCollection dataPoints, Series series)
        {
            // line stays null until the first point creates it; later points are appended in index
            // order from i0 to i1.
            SimpleLine line = null;
            for (int i = i0; i <= i1; i++)
            {
                DataPoint dp = dataPoints[i];
                // useHighValue picks the upper logical Y (Y1Logical), otherwise the lower one
                // (Y0Logical).
                double mainValue = useHighValue ? dp.Y1Logical : dp.Y0Logical;
                bool specialValue = mainValue == series.YAxisMapping.ActualReferenceValue;
                // A value exactly equal to the reference value is raised by 0.0001 of the logical
                // Y range. For a logical range of 0 to 200 the shift is 0.02.
                if (specialValue)
                {
                    mainValue = mainValue + 0.0001 * Math.Abs(series.YAxisMapping.ActualLogicalMaxValue - series.YAxisMapping.ActualLogicalMinValue);
                }
                if (lineKind != LineKind.Step)
                {
                    //straight or smooth
                    Point currentPoint;
                    if (series.CoordinatesMapping.IsRadar)
                    {
                        // Non-step points sit at the midpoint of their X0 and X1 logical edges.
                        // Radar mapping places them by angle and value; otherwise each axis maps
                        // its logical value to target space.
                        currentPoint = series.CoordinatesMapping.Logical2Radar((dp.X0Logical + dp.X1Logical) / 2.0, mainValue);
                    }
                    else
                    {
                        double targetX = series.XAxisMapping.Logical2Target((dp.X0Logical + dp.X1Logical) / 2.0);
                        double targetY = series.YAxisMapping.Logical2Target(mainValue);
                        currentPoint = new Point(targetX, targetY);
                    }
                    if (line == null)
                    {
                        line = new SimpleLine(currentPoint.X, currentPoint.Y);
                    }
                    else
                    {
                        line.Append(currentPoint.X, currentPoint.Y);
                    }
                }
                else
                {
                    // stepped
                    Point firstPoint;
                    // A step spans the point's logical X edges at offsets 0 and 1. Inner edges are
                    // moved to the midpoint with the neighbour's facing edge. For edges [1,2] and
                    // a next point at [4,5], secondX becomes (2+4)/2 = 3 and the next firstX
                    // becomes (4+2)/2 = 3, so the steps meet at 3. The first and last points of
                    // the run keep their outer edges.
                    double firstX = series.XAxisMapping.Data2Logical(dp.X, 0);
                    double secondX = series.XAxisMapping.Data2Logical(dp.X, 1);
                    if (i > i0)
                    {
                        firstX = (firstX + series.XAxisMapping.Data2Logical(dataPoints[i - 1].X, 1)) * 0.5;
                    }
                    if (i < i1)
                    {
                        secondX = (secondX + series.XAxisMapping.Data2Logical(dataPoints[i + 1].X, 0)) * 0.5;
                    }
                    if (series.CoordinatesMapping.IsRadar)
                    {
                        firstPoint = series.CoordinatesMapping.Logical2Radar(firstX, mainValue);
                    }
                    else
                    {
                        firstPoint = series.CoordinatesMapping.Logical2Target(firstX, mainValue);
                    }

                    if (line == null)
                    {
                        line = new SimpleLine(firstPoint.X, firstPoint.Y);
                    }
                    else
                    {
                        line.Append(firstPoint.X, firstPoint.Y);
                    }
                    // add a second anchor point 
                    if (series.CoordinatesMapping.IsRadar)
                    {
                        // add a new segment
                        int k = 10;
                        // With k = 10 the loop runs j = 1..8 and adds points at fractions 0.1 to
                        // 0.8 between firstX and secondX, all at the same value. In radar mapping
                        // the step is therefore drawn as several short chords rather than one
                        // straight chord.
                        double deltaI = 1.0 / k;
                        double fraction = deltaI;
                        for (int j = 1; j < k - 1; j++)
                        {
                            Point p;
                            if (series.CoordinatesMapping.IsRadar)
                            {
                                p = series.CoordinatesMapping.Logical2Radar(fraction * secondX + (1.0 - fraction) * firstX, mainValue);
                            }
                            else
                            {
                                p = series.CoordinatesMapping.Logical2Target(fraction * secondX + (1.0 - fraction) * firstX, mainValue);
                            }
                            line.Append(p.X, p.Y);
                            fraction += deltaI;
                        }
                    }

                    Point secondPoint;
                    if (series.CoordinatesMapping.IsRadar)
                    {
                        secondPoint = series.CoordinatesMapping.Logical2Radar(secondX, mainValue);
                    }
                    else
                    {
                        secondPoint = series.CoordinatesMapping.Logical2Target(secondX, mainValue);
                    }
                    // Each step adds its right edge point, so a step point contributes a start and
                    // an end at the same value.
                    line.Append(secondPoint.X, secondPoint.Y);
                }
            } // for

            if (lineKind == LineKind.Smooth)
            {
                // Smoothing replaces the whole line with a smoothed copy, using closed to decide
                // whether it wraps around.
                line = line.SmoothFunctionLine(closed);
            }
            if (series.CoordinatesMapping.IsRadar)
            {
                // Radar lines get their first point appended again, so the last point joins back
                // to the start.
                line.Append(line.x, line.y); // "Close" the polygon
            }
            return line;
        } // CreateLinkedLine
    
    }
}
