/*
 * Draws a line or area sparkline and can instead export the same geometry as a metadata dictionary
 * for script-based rendering. Render is the single entry point, and IsRenderingMetaData decides
 * which path it takes. On both paths GetPolygon turns DataPoints into pixel points through XPixel
 * and YPixel. On screen, the line series either draws one polyline or, when markers show, draws
 * shortened segments plus an ellipse per point in a separate canvas. The area series adds a filled
 * polygon closed at the ReferenceValue baseline before calling the base Render, so the line and
 * markers draw over the fill.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Line sparkline. The fields polygon, markersCanvas and segmentLines hold what the last view
    /// render added to SeriesCanvas, so the next Render can remove them before adding fresh ones.
    /// </summary>
    public class MicroLineSeries : MicroSeries
    {
        /// <summary>
        /// MarkerVisibility has three cases: Visible always shows markers, NotVisible never does,
        /// and any other value uses the spacing test in ActualAreMarkersVisible.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibilityProperty = DependencyProperty.Register(
            "MarkerVisibility", typeof(MarkerVisibility), typeof(MicroLineSeries),
                new PropertyMetadata()
                {
                    DefaultValue = MarkerVisibility.NotVisible,
                    PropertyChangedCallback = OnMarkerVisibilityChanged
                });

        /// <summary>
        /// Step gives flat segments, Smooth produces no points and so draws nothing, and any other
        /// kind joins the midpoints of the points' X ranges.
        /// </summary>
        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register(
            "LineKind", typeof(LineKind), typeof(MicroLineSeries),
                new PropertyMetadata()
                {
                    DefaultValue = LineKind.Polygon,
                    PropertyChangedCallback = OnLineKindChanged
                });

        /// <summary>
        /// Stroke width in pixels for the line and the marker outlines; it also sets the marker
        /// size (see ActualMarkerSize).
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(
            "Thickness", typeof(double), typeof(MicroLineSeries),
                new PropertyMetadata()
                {
                    DefaultValue = 2.0,
                    PropertyChangedCallback = OnThicknessChanged
                });

        Polyline polygon;    // visual element that draws lines
        Canvas markersCanvas; // visual element that contains markers on each node
        List<Line> segmentLines = new List<Line>(); // segment lines drawn between markers

        /// <summary>
        /// Built from ActualLineColor in each view Render and reused by RenderPointMarkers for the
        /// marker outlines, so it must be assigned before markers are built.
        /// </summary>
        Brush stroke;

        public MicroLineSeries()
        {
            Loaded += new RoutedEventHandler(MicroLineSeries_Loaded);
        }

        /// <summary>
        /// Applies the theme every time Loaded fires, so a series that is unloaded and loaded again
        /// is themed again.
        /// </summary>
        void MicroLineSeries_Loaded(object sender, RoutedEventArgs e)
        {
            Theming.UpdateTheme(this);
        }

        public MarkerVisibility MarkerVisibility {
            get { return (MarkerVisibility)GetValue(MarkerVisibilityProperty); }
            set { SetValue(MarkerVisibilityProperty, value); }
        }
        /// <summary>
        /// The callback does nothing, so a new value takes effect only at the next Render. The
        /// callbacks for LineKind and Thickness below are empty in the same way.
        /// </summary>
        static void OnMarkerVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
        {
        }

        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }
        static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }
        static void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }        

        /// <summary>
        /// In metadata mode, builds the MetaData dictionary and returns without touching any
        /// visuals. In view mode, first removes the previous polyline, segment lines and marker
        /// canvas from SeriesCanvas, then rebuilds them. MicroAreaSeries calls this after adding its
        /// fill and then overrides some of the MetaData entries.
        /// </summary>
        internal override void Render()
        {
            // build object model - we need it also for meta data rendering
            if (IsRenderingMetaData)
            {
                MetaData = new Dictionary<string, object>();
                MetaData["ElementType"] = "LineSeries";
                
                MetaData["MarkerVisible"] = ActualAreMarkersVisible;
                // Radius is half the diameter: with Thickness 2 the marker size is 6, so
                // MarkerRadius is 3.
                MetaData["MarkerRadius"] = ActualMarkerSize / 2.0;
                MetaData["lineWidth"] = Thickness;
                MetaData["lineColor"] = MCStyle.rgba(ActualLineColor);
                polygon = GetPolygon();
                List<double[]> PointsData = new List<double[]>();
                foreach (Point p in polygon.Points)
                {
                    // Pixel coordinates are rounded to whole numbers before export. Step lines
                    // therefore export two points per data point, and other kinds export one.
                    PointsData.Add(new double[] { Math.Round(p.X), Math.Round(p.Y) });
                }
                MetaData["PointsData"] = PointsData;
                return;
            }

            // this is view rendering only
            // clean up old elements
            if (polygon != null)
            {
                SeriesCanvas.Children.Remove(polygon);
            }
            if (markersCanvas !=null)
            {
                SeriesCanvas.Children.Remove(markersCanvas);
                markersCanvas = null;
            }
            foreach (Line segment in segmentLines)
            {
                SeriesCanvas.Children.Remove(segment);
            }
            segmentLines.Clear();
            polygon = GetPolygon();
            stroke = new SolidColorBrush(ActualLineColor);

            // construct visual elements
            if (ActualAreMarkersVisible)
            {
                // Only an exact MicroLineSeries clears the whole canvas here. Subclasses skip the
                // clear, so the area fill they added just before base.Render survives.
                if (this.GetType() == typeof(MicroLineSeries))
                {
                    SeriesCanvas.Children.Clear();
                }
                // we need to draw a bit smarter lines to make sure markers nicely fit
                PointCollection points = polygon.Points;
                double r = ActualMarkerSize / 2.0;
                // Each segment is trimmed by the marker radius at both ends so it stops at the
                // marker's edge. Example: points (0,0) and (10,0) with marker size 6 give r = 3
                // and d = 10, so the line runs from x = 3 to x = 7.
                for (int i = 1; i < points.Count; i++)
                {
                    Point p0 = points[i - 1];
                    Point p1 = points[i];
                    double dx = p1.X - p0.X;
                    double dy = p1.Y - p0.Y;
                    double d = Math.Sqrt(dx * dx + dy * dy);

                    // only draw segments that are longer than markersize
                    if (d <= ActualMarkerSize)
                    {
                        continue;
                    }

                    // Normalises (dx, dy) to a unit vector, so that multiplying by r moves exactly
                    // r pixels along the segment.
                    dx /= d;
                    dy /= d;

                    p0 = new Point(p0.X + dx * r, p0.Y + dy * r);
                    p1 = new Point(p1.X - dx * r, p1.Y - dy * r);
                    Line line = new Line()
                    {
                        X1 = p0.X,
                        Y1 = p0.Y,
                        X2 = p1.X,
                        Y2 = p1.Y,
                        Stroke = stroke,
                        StrokeThickness = Thickness,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round
                    };
                    SeriesCanvas.Children.Add(line);
                    segmentLines.Add(line);
                }
                RenderPointMarkers();
            }
            else // no markers, build a polyline
            {
                polygon.Stroke = stroke;
                polygon.StrokeThickness = Thickness;
                // A miter join with limit 3 keeps sharp corners pointed but bevels them once the
                // spike would exceed three times the stroke width.
                polygon.StrokeLineJoin = PenLineJoin.Miter;
                polygon.StrokeMiterLimit = 3.0;
                SeriesCanvas.Children.Add(polygon);
            }
            // Adding the marker canvas last keeps the markers above the lines in z-order.
            if (markersCanvas != null)
            {
                SeriesCanvas.Children.Add(markersCanvas);
            }
        }

        /// <summary>
        /// MicroAreaSeries overrides this so its outline color can differ from the fill color.
        /// </summary>
        protected virtual Color ActualLineColor
        {
            get { return ActualColor; }
        }

        /// <summary>
        /// Builds a polyline in pixel space from DataPoints. The rad margin extends the range on
        /// both sides, so markers that hang over the chart edges are still produced.
        /// </summary>
        Polyline GetPolygon()
        {
            Polyline polygon = new Polyline();
           
            Collection<MicroDataPoint> dataPoints = DataPoints;
            int count = dataPoints.Count;
            double rad = ActualMarkerSize * 0.5;
            // The loop tests the X0 of the previous point, so it stops only after one point
            // starting beyond XAxisLength + rad has been added. The line therefore reaches past
            // the right edge instead of ending short.
            double actualX1 = XAxisLength + rad;
            double currentX0 = 0;
            double currentX1 = 0;
            double currentY = 0;
            int i = 0;

            // clamp to prevent index == -1, if border markers are drawn outside of chart area
            int minIndex = Math.Max(0, this.FindFirstVisibleXIndex(dataPoints, -1*rad) - 1);

            // LineKind.Smooth falls to its own empty case and returns an empty polyline.
            switch (LineKind)
            {
                // Special handling for step
                case LineKind.Step:
                    {
                        // Step implementation: only flat segments are added for each point,
                        // the vertical parts come from connecting consecutive segments.

                        for (i = minIndex; i < count && currentX0 <= actualX1; ++i)
                        {

                            // Example: a point with X0 = 10 px, X1 = 20 px and Y = 50 px adds
                            // (10,50) and (20,50). The next point's first vertex then forms the
                            // vertical riser.
                            MicroDataPoint p1 = dataPoints[i];
                            currentX0 = XPixel(p1.X0);
                            currentX1 = XPixel(p1.X1);
                            currentY = YPixel(p1.Y);

                            polygon.Points.Add(new Point()
                            {
                                X = currentX0,
                                Y = currentY
                            });
                            polygon.Points.Add(new Point()
                            {
                                X = currentX1,
                                Y = currentY
                            });
                        }

                        break;
                    }
                // Smooth is not supported
                case LineKind.Smooth:
                    break;

                // default and Line
                default:
                    {
                        for (i = minIndex; i < count && currentX0 <= actualX1; ++i)
                        {
                            MicroDataPoint p = dataPoints[i];
                            currentX0 = XPixel(p.X0);
                            currentX1 = XPixel(p.X1);
                            currentY = YPixel(p.Y);

                            // Example: X0 = 10 px and X1 = 20 px place the vertex at x = 15, the
                            // centre of the point's slot.
                            polygon.Points.Add(new Point()
                            {
                                X = (currentX0 + currentX1) * 0.5,
                                Y = currentY
                            });
                        }

                        break;
                    }
            }
            return polygon;
        }

        /// <summary>
        /// Decides whether markers are drawn. Explicit Visible or NotVisible wins. Otherwise, with
        /// zero or one data point, markers show. With more points, they hide as soon as the pixel
        /// distance between neighbouring points is below twice the marker size; with size 6 that
        /// threshold is 12 px.
        /// </summary>
        bool ActualAreMarkersVisible
        {
            get
            {
                if (MarkerVisibility == MarkerVisibility.Visible)
                {
                    return true;
                }

                if (MarkerVisibility == MarkerVisibility.NotVisible)
                {
                    return false;
                }

                // auto mode: hide markers if there diameter exceeds distance between markers
                double size = ActualMarkerSize;
                double size2 = size * 2;
                if (DataPoints.Count <= 1)
                {
                    return true;
                }

                // Marker positions use the midpoint of X0 and X1 and the Y value, the same
                // position RenderPointMarkers uses.
                double x0 = XPixel((DataPoints[0].X0 + DataPoints[0].X1) * 0.5);
                double y0 = YPixel(DataPoints[0].Y);

                for (int i = 1; i < DataPoints.Count; i++)
                {
                    double x1 = XPixel((DataPoints[i].X0 + DataPoints[i].X1) * 0.5);
                    double y1 = YPixel(DataPoints[i].Y);

                    if (Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)) < size2)
                    {
                        return false;
                    }
                    x0 = x1;
                    y0 = y1;
                }
                return true;
            }
        }

        /// <summary>
        /// The marker diameter is three times the line thickness, but never below 5 px. Thickness 1
        /// gives 5, and thickness 2 gives 6.
        /// </summary>
        double ActualMarkerSize
        {
            get
            {
                return Math.Max(5, Thickness * 3);
            }
        }

        /// <summary>
        /// Picks the marker fill color. Children of a MicroGroupSeries use the parent palette's
        /// default marker fill. An exact MicroLineSeries whose shape is "Gradient" uses its own
        /// series color. Every other case uses this series' palette default. The brush is cached
        /// and rebuilt only when the chosen color changes.
        /// </summary>
        internal virtual Brush ActualMarkerFill
        {
            get
            {
                Color newColor;
                if (ParentSeries != null && ParentSeries.ChartPalette != null && ParentSeries.ChartPalette.Appearance != null)
                {
                    if (ParentSeries is MicroGroupSeries)
                    {
                        newColor = (Color)ParentSeries.ChartPalette.Appearance.DefaultMarkerFillColor;
                    }
                    else
                    {
                        if (ActualSeriesShape == "Gradient" && this.GetType() == typeof(MicroLineSeries))
                        {
                            newColor = ActualColor;
                        }
                        else
                        {
                            newColor = (Color)this.ChartPalette.Appearance.DefaultMarkerFillColor;
                        }
                    }
                }
                else
                {
                    if (ActualSeriesShape == "Gradient" && this.GetType() == typeof(MicroLineSeries))
                    {
                        newColor = ActualColor;
                    }
                    else
                    {
                        newColor = (Color)this.ChartPalette.Appearance.DefaultMarkerFillColor;
                    }
                }

                // Reusing the cached brush when the color is unchanged avoids allocating a new
                // brush on every Render.
                if (newColor != markerFillColor || actualMarkerFill == null)
                {
                    markerFillColor = newColor;
                    actualMarkerFill = new SolidColorBrush(markerFillColor);
                }
                return actualMarkerFill;
            }
        }

        /// <summary>
        /// Cache for ActualMarkerFill, valid only while markerFillColor matches the freshly
        /// computed color.
        /// </summary>
        Brush actualMarkerFill;
        Color markerFillColor;

        /// <summary>
        /// Replaces markersCanvas with a new, empty canvas on every call. Render then adds that
        /// canvas to SeriesCanvas. When markers are not visible, the canvas stays empty.
        /// </summary>
        void RenderPointMarkers()
        {
            markersCanvas = new Canvas();
            if (!ActualAreMarkersVisible)
            {
                return;
            }

            Brush markerFill = ActualMarkerFill;

            MicroDataPoint p;
            Collection<MicroDataPoint> dataPoints = DataPoints;
            int count = dataPoints.Count;
            double rad = ActualMarkerSize * 0.5;
            // Uses the same visible range and starting index as GetPolygon, so markers line up
            // with the trimmed segments.
            double actualX1 = XAxisLength + rad;
            double currentX = 0;
            double currentY = 0;

            // clamp to prevent index == -1, if border markers are drawn outside of chart area
            int minIndex = Math.Max(0, this.FindFirstVisibleXIndex(dataPoints, -1 * rad) - 1);
            for (int i = minIndex; i < count && currentX <= actualX1; ++i)
            {
                p = dataPoints[i];
                currentX = XPixel((p.X0 + p.X1) * 0.5);
                currentY = YPixel(p.Y);
                Ellipse marker = new Ellipse()
                {
                    Width = ActualMarkerSize,
                    Height = ActualMarkerSize,
                    Stroke = stroke,
                    StrokeThickness = Thickness
                };
                // Offsetting by half the diameter centres the ellipse on the data point, because
                // Canvas.Left and Canvas.Top position its top-left corner.
                marker.SetValue(Canvas.LeftProperty, currentX - ActualMarkerSize / 2);
                marker.SetValue(Canvas.TopProperty, currentY - ActualMarkerSize / 2);
                marker.Fill = markerFill;
                markersCanvas.Children.Add(marker); // sets owner, visual parent                
            }
        }
    }

    /// <summary>
    /// Area sparkline: draws a filled polygon from the data down to the ReferenceValue baseline,
    /// with the inherited line and markers drawn on top. Its polygon field hides the base class
    /// field, so the fill and the line are tracked separately.
    /// </summary>
    public class MicroAreaSeries : MicroLineSeries
    {
        Polygon polygon;
        Brush actualMarkerFill;

        /// <summary>
        /// The property is registered as Color, but the wrapper accepts object so strings can be
        /// assigned; those are converted with ColorExt.FromString before they are stored.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty = DependencyProperty.Register(
            "LineColor", typeof(Color), typeof(MicroAreaSeries),
                new PropertyMetadata()
                {
                    DefaultValue = Colors.Red,
                    PropertyChangedCallback = OnLineColorChanged
                });
        /// <summary>
        /// The getter returns the stored value boxed as object, and ActualLineColor casts it back
        /// to Color.
        /// </summary>
        public object LineColor
        {
            get { return GetValue(LineColorProperty); }
            set 
            {
                if(value is string)
                {
                    SetValue(LineColorProperty, ComponentArt.Win.DataVisualization.Utils.ColorExt.FromString((string)value));
                } 
                else 
                {
                    SetValue(LineColorProperty, value);
                }
                    
            }
        }
        static void OnLineColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The gradient fill is used only when both this shift and GradientBottomColorShift are
        /// set. Each may be a ColorShift instance or a string that is parsed into one.
        /// </summary>
        public static readonly DependencyProperty GradientTopColorShiftProperty = DependencyProperty.Register(
            "GradientTopColorShift", typeof(object), typeof(MicroAreaSeries),
                new PropertyMetadata()
                {
                    DefaultValue = null,
                    PropertyChangedCallback = OnGradientTopColorShiftChanged
                });
        public object GradientTopColorShift
        {
            get { return GetValue(GradientTopColorShiftProperty); }
            set { SetValue(GradientTopColorShiftProperty, value); }
        }
        static void OnGradientTopColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty GradientBottomColorShiftProperty = DependencyProperty.Register(
            "GradientBottomColorShift", typeof(object), typeof(MicroAreaSeries),
                new PropertyMetadata()
                {
                    DefaultValue = null,
                    PropertyChangedCallback = OnGradientBottomColorShiftChanged
                });
        public object GradientBottomColorShift
        {
            get { return GetValue(GradientBottomColorShiftProperty); }
            set { SetValue(GradientBottomColorShiftProperty, value); }
        }
        static void OnGradientBottomColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A locally set LineColor wins. Otherwise the outline comes from ActualColor passed
        /// through ColorShift.ShiftBrightness with a shift of 0.
        /// </summary>
        protected override Color ActualLineColor
        {
            get {
                if (Utils.IsSet(LineColorProperty, this))
                {
                    return (Color)LineColor;
                }
                return ComponentArt.Win.DataVisualization.Common.ColorShift.ShiftBrightness(ActualColor, 0);
            }
        }

        internal override void Render()
        {            
            // The fill polygon goes into SeriesCanvas before base.Render adds the line and
            // markers, so it stays beneath them. In metadata mode no visual is built here.
            if (!IsRenderingMetaData)
            {
                if (polygon != null)
                {
                    SeriesCanvas.Children.Remove(polygon);
                }
                polygon = GetPolygon();
                polygon.Fill = GetPolygonBrush();
                SeriesCanvas.Children.Add(polygon);
            }

            base.Render();            

            // base.Render has just created MetaData as a line series; these entries retag it as an
            // area and add the fill stops and the baseline pixel.
            if (IsRenderingMetaData)
            {
                MetaData["ElementType"] = "AreaSeries";
                MetaData["ColorStops"] = MCStyle.GetJSGradient(GetPolygonBrush());
                MetaData["ReferenceValueY"] = YPixel(ReferenceValue);
            }
        }

        /// <summary>
        /// Created from ActualColor on first use and then kept for the life of the instance. Unlike
        /// the base version, it ignores the palette's marker fill.
        /// </summary>
        internal override Brush ActualMarkerFill
        {
            get
            {
                if (actualMarkerFill == null)
                {
                    actualMarkerFill = new SolidColorBrush(ActualColor);
                }
                return actualMarkerFill;
            }
        }

        /// <summary>
        /// Returns a vertical two-stop gradient when both color shifts are set. Offset 0 is the
        /// shifted top color and offset 1 the shifted bottom color, with a 90 degree angle relative
        /// to the polygon's bounding box. Otherwise it returns the series' "Area" brush. A shift
        /// that is neither a ColorShift nor a string leaves the top stop Transparent and the bottom
        /// stop ActualColor.
        /// </summary>
        Brush GetPolygonBrush()
        {

            if (GradientBottomColorShift != null && GradientTopColorShift != null)
            {
                Color topColor = Colors.Transparent;
                if (GradientTopColorShift != null)
                {
                    if (GradientTopColorShift is ComponentArt.Win.DataVisualization.Common.ColorShift)
                    {
                        topColor = ((ComponentArt.Win.DataVisualization.Common.ColorShift)GradientTopColorShift).ApplyOn(ActualColor);
                    }
                    else if (GradientTopColorShift is String)
                    {
                        topColor = new ComponentArt.Win.DataVisualization.Common.ColorShift((string)GradientTopColorShift).ApplyOn(ActualColor);
                    }
                }
                else
                {
                    topColor = ActualColor;
                }

                Color bottomColor = ActualColor;
                if (GradientBottomColorShift != null)
                {
                    if (GradientBottomColorShift is ComponentArt.Win.DataVisualization.Common.ColorShift)
                    {
                        bottomColor = ((ComponentArt.Win.DataVisualization.Common.ColorShift)GradientBottomColorShift).ApplyOn(ActualColor);
                    }
                    else if (GradientBottomColorShift is String)
                    {
                        bottomColor = new ComponentArt.Win.DataVisualization.Common.ColorShift((string)GradientBottomColorShift).ApplyOn(ActualColor);
                    }
                    else
                    {
                        bottomColor = ActualColor;
                    }
                }
                else
                {
                    bottomColor = ActualColor;
                }
                

                LinearGradientBrush gradient = new LinearGradientBrush(
                    new GradientStopCollection() 
                { 
                    new GradientStop() {Offset = 0, Color = topColor}, 
                    new GradientStop() {Offset = 1, Color = bottomColor} 
                }, 90);
                gradient.MappingMode = BrushMappingMode.RelativeToBoundingBox;
                return gradient;                
            }
            else
            {                
                return this.CreateSeriesBrush(ActualColor, "Area");
            }
        }

        /// <summary>
        /// Builds the fill outline: the data vertices, then two points on the baseline at
        /// YPixel(ReferenceValue) that close the shape back to the first data point. There is no
        /// marker margin here, so the range is exactly 0 to XAxisLength. With no data points the
        /// polygon stays empty, because dataPoints[minIndex] is read after the loop.
        /// </summary>
        Polygon GetPolygon()
        {
            Polygon polygon = new Polygon();
          
            double currentX0 = 0;
            double currentX1 = 0;
            double currentY = 0;
            double yy = YPixel(ReferenceValue);
            MicroDataPoint p;
            Collection<MicroDataPoint> dataPoints = DataPoints;
            int count = dataPoints.Count;
            double actualX1 = XAxisLength;
            int i = 0;
            if (count == 0)
            {
                return polygon;
            }

            // clamp to prevent index == -1, if border markers are drawn outside of chart area
            int minIndex = Math.Max(0, this.FindFirstVisibleXIndex(dataPoints, 0) - 1);
            switch (LineKind)
            {
                // Special handling for step
                case LineKind.Step:
                    {
                        // Step implementation: only flat segments are added for each point,
                        // the vertical parts come from connecting consecutive segments.

                        for (i = minIndex; i < count && currentX0 <= actualX1; ++i)
                        {
                            p = dataPoints[i];

                            currentX0 = XPixel(p.X0);
                            currentX1 = XPixel(p.X1);
                            currentY = YPixel(p.Y);

                            polygon.Points.Add(new Point()
                            {
                                X = currentX0,
                                Y = currentY
                            });

                            polygon.Points.Add(new Point()
                            {
                                X = currentX1,
                                Y = currentY
                            });
                        }

                        // Drops from the last segment's right end to the baseline, then runs back
                        // along the baseline to the first point's X0. The polygon closes itself
                        // from there up to the first vertex.
                        polygon.Points.Add(new Point()
                        {
                            X = currentX1,
                            Y = yy
                        });
                        polygon.Points.Add(new Point()
                        {
                            X = XPixel(dataPoints[minIndex].X0),
                            Y = yy
                        });

                        break;
                    }
                // Smooth is not supported
                case LineKind.Smooth:
                    break;

                // default and Line
                default:
                    {
                        for (i = minIndex; i < count && currentX0 <= actualX1; ++i)
                        {
                            p = dataPoints[i];

                            currentX0 = XPixel(p.X0);
                            currentX1 = XPixel(p.X1);
                            currentY = YPixel(p.Y);

                            polygon.Points.Add(new Point()
                            {
                                X = (currentX0 + currentX1) * 0.5,
                                Y = currentY
                            });
                        }
                        // draw the right edge horizontal line as well
                        p = dataPoints[minIndex];
                        polygon.Points.Add(new Point()
                        {
                            X = (currentX0 + currentX1) * 0.5,
                            Y = yy
                        });

                        polygon.Points.Add(new Point()
                        {
                            X = XPixel((p.X0 + p.X1) * 0.5),
                            Y = yy
                        });

                        break;
                    }
            }

            // With fewer than three points nothing can be filled. Smooth, for example, leaves the
            // polygon empty.
            if (polygon.Points.Count > 2)
            {
                Point p0 = polygon.Points[0];
                // If the first vertex lies left of the chart, two points are appended at its X,
                // spanning the pixel positions of YDataMinimum and YDataMaximum.
                if (p0.X < 0)
                {
                    // almost a step, we need the area mode to fill in backward as flat
                    // we know mindate is before first point, we'll use previous point and set X as minimum screen
                    Point p00 = polygon.Points[0];
                    polygon.Points.Add(new Point(p00.X,YPixel(this.YDataMinimum)));
                    polygon.Points.Add(new Point(p00.X, YPixel(this.YDataMaximum)));                    
                }
                else if(polygon.Points[polygon.Points.Count-3].X >= actualX1)
                {
                    // almost a step, we need the area mode to fill in forward as flat
                    // we know maxdate is after last point, we'll use previous point and set X as maximum screen
                    int previousIndex = polygon.Points.Count - 3;
                    Point pEnd = polygon.Points[previousIndex];
                    polygon.Points.Insert(previousIndex + 1, new Point(pEnd.X, YPixel(this.YDataMaximum)));
                    polygon.Points.Insert(previousIndex + 2, new Point(pEnd.X, YPixel(this.YDataMinimum)));    
                }
            }

            return polygon;
        }
    }
}
