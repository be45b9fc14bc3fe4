/*
 * Turns one data point into a ChartVisual. A factory picks the concrete builder from the point's
 * chart kind, and BuildVisual fills a fresh visual in a fixed order: main shape, selection
 * outline, overlays, shadow, annotation, marker. Subclasses supply the main shape, the boundary
 * path used to clip overlays and shadows, and the hit-test polygon behind hit testing and
 * selection outlines. The main canvas is shared: SetMainVisual positions it and BuildOverlays
 * reads that position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal abstract class DataPointVisualBuilder
    {
        private DataPoint dataPoint;
        /// <summary>
        /// Exists before the first build; BuildVisual replaces it each time.
        /// </summary>
        private Canvas mainCanvas = new Canvas();
        private ChartKind chartKind;

        internal DataPointVisualBuilder(DataPoint dataPoint)
        {
            this.dataPoint = dataPoint;
            this.chartKind = dataPoint.ActualChartKind;
        }

        /// <summary>
        /// Marker and Bubble share a builder, as do Pie/Doughnut (3D) and Pie2D/Doughnut2D (2D).
        /// Area and Area2D use the bar builder, and any other kind throws.
        /// </summary>
        internal static DataPointVisualBuilder GetBuilder(DataPoint dataPoint)
        {
            switch (dataPoint.ActualChartKind)
            {
                case ChartKind.Block: return new DataPointBlockVisualBuilder(dataPoint);
                case ChartKind.Cylinder: return new DataPointCylinderVisualBuilder(dataPoint);
                case ChartKind.RoundedBlock: return new DataPointRoundedBlockVisualBuilder(dataPoint);
                case ChartKind.Rectangle: return new DataPointRectangleVisualBuilder(dataPoint);
                case ChartKind.Marker:
                case ChartKind.Bubble: return new DataPointMarkerVisualBuilder(dataPoint);
                case ChartKind.Candlestick: return new DataPointCandlestickVisualBuilder(dataPoint);
                case ChartKind.OpenHighLowClose: return new DataPointOpenHighLowCloseVisualBuilder(dataPoint);
                case ChartKind.Pie:
                case ChartKind.Doughnut: return new DataPointDoughnut3DVisualBuilder(dataPoint);
                case ChartKind.Pie2D:
                case ChartKind.Doughnut2D: return new DataPointDoughnut2DVisualBuilder(dataPoint);
                case ChartKind.Area:
                case ChartKind.Area2D: return new DataPointBarVisualBuilder(dataPoint);
                case ChartKind.Line: return new DataPointLineVisualBuilder(dataPoint);
                default: throw new Exception("Not supported " + dataPoint.ActualChartKind.ToString() + " data point visual builder.");
            }
        }

        /// <summary>
        /// Requires the same point instance and an unchanged kind; otherwise a new builder has to
        /// come from GetBuilder.
        /// </summary>
        internal virtual bool CanBuild(DataPoint dataPoint)
        {
            return dataPoint == this.dataPoint && dataPoint.ActualChartKind == this.chartKind;
        }

        protected ChartVisual ChartVisual { get; set; }

        internal DataPoint DataPoint { get { return this.dataPoint; } }
        internal Series    Series    { get { return this.DataPoint.Series; } }

        internal Axis XAxis { get { return this.Series.XAxis; } }
        internal Axis YAxis { get { return this.Series.YAxis; } }

        internal CoordinateSystem CoordinateSystem
        {
            // UseYAxis is called on the chart's Coordinates object on every read, so fetch it
            // right before use instead of caching it across series.
            get
            {
                CoordinateSystem cs = this.Series.OwningChart.Coordinates;
                cs.UseYAxis(this.YAxis);
                return cs;
            }
        }

        internal virtual void PrepareForBuilding()
        {
            this.DataPoint.PrepareForRendering();
        }

        internal virtual ChartVisual BuildVisual()
        {
            PrepareForBuilding();

            // A new visual and canvas per build keep old children out. BuildMainVisual must
            // precede BuildOverlays, which offsets overlays by the canvas position that
            // SetMainVisual sets.
            this.ChartVisual = new ChartVisual();
            mainCanvas = new Canvas();
            this.ChartVisual["Main"] = mainCanvas;
            this.ChartVisual.ObjectShown = this.DataPoint;

            this.BuildMainVisual();
            this.BuildSelectionIndicator();
            this.BuildOverlays();
            this.BuildShadow();
            this.BuildAnnotation();
            this.BuildMarker();
            return this.ChartVisual;
        }

        /// <summary>
        /// The base adds nothing, so the main canvas stays empty without an override.
        /// </summary>
        internal virtual void BuildMainVisual()
        {
            return;
        }

        /// <summary>
        /// Creates an opaque black canvas of mapping size, clipped to the point's outline and
        /// stored under Shadow, not added to the main canvas. Without a clip area, no shadow entry
        /// is made.
        /// </summary>
        internal virtual void BuildShadow()
        {
            Geometry clipArea = this.GetClipArea();
            if (clipArea == null) return;
            Canvas shadow = new Canvas();
            shadow.Width  = this.Series.Mapping.Size.Width;
            shadow.Height = this.Series.Mapping.Size.Height;
            shadow.Clip = clipArea;
            shadow.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            this.ChartVisual["Shadow"] = shadow;
        }

        internal virtual void BuildSelectionIndicator()
        {
            if (this.DataPoint.ActualSelected && this.DataPoint.Series.ActualSelectionVisualHint == SelectionVisualHint.Individual)
            {
                Shape shape = this.SelectedBoundaryShape();
                if (shape != null) mainCanvas.Children.Add(shape);
            } 
        }

        /// <summary>
        /// The outline has a blue stroke dashed 4 on and 2 off. Without a boundary shape an empty
        /// Rectangle is returned, so the result is never null.
        /// </summary>
        internal Shape SelectedBoundaryShape()
        {
            Shape shape = this.GetBoundaryShape();
            if (shape != null)
            {
                shape.Stroke = new SolidColorBrush(Colors.Blue);
                DoubleCollection dc = new DoubleCollection();
                dc.Add(4);
                dc.Add(2);
                shape.StrokeDashArray = dc;
            }
            else
            {
                Rectangle r = new Rectangle();
                shape = r;
            }
            return shape;
        }

        /// <summary>
        /// Each overlay covers the mapping size, is clipped to the point, and is shifted by minus
        /// the main canvas offset. A canvas at (30, 40) therefore puts the overlay at (-30, -40),
        /// aligning it with the mapping origin.
        /// </summary>
        internal virtual void BuildOverlays()
        {
            Geometry clipArea = this.GetClipArea();
            if (clipArea != null)
            {
                OverlayCollection overlays = this.DataPoint.Series.ActualOverlays;
                for (int index = 0; index < overlays.Count; index++)
                {
                    Canvas overlay = overlays[index].Render(this.Series.Mapping.Size, this.GetClipArea());
                    if (overlay != null)
                    {
                        double left = (double)this.mainCanvas.GetValue(Canvas.LeftProperty);
                        double top = (double)this.mainCanvas.GetValue(Canvas.TopProperty);
                        overlay.SetValue(Canvas.LeftProperty, -left);
                        overlay.SetValue(Canvas.TopProperty, -top);
                        mainCanvas.Children.Add(overlay);
                    }
                }
            }
        }

        internal void BuildAnnotation()
        {
            FrameworkElement fe = this.DataPoint.DataPointAnnotation.GetVisual();
            if (fe != null)
            {
                // Creating the visual when absent lets this run outside BuildVisual.
                if (this.ChartVisual == null) this.ChartVisual = new ChartVisual();
                this.ChartVisual["Annotation"] = fe;
            }
        }

        private void BuildMarker()
        {
            DataPointMarkerVisualBuilder visualBuilder = new DataPointMarkerVisualBuilder(this.DataPoint);
            this.ChartVisual["Marker"] = visualBuilder.BuildMarker();
        }

        /// <summary>
        /// Moves the element's canvas position onto the main canvas, sizes the canvas to the
        /// element and puts the element at (0, 0) inside it. An element at (50, 20) sized 10 by 80
        /// leaves the canvas at (50, 20), 10 by 80.
        /// </summary>
        protected void SetMainVisual(FrameworkElement fe)
        {
            this.mainCanvas.Width = fe.Width;
            this.mainCanvas.Height = fe.Height;

            double left = (double)fe.GetValue(Canvas.LeftProperty);
            double top  = (double)fe.GetValue(Canvas.TopProperty);

            this.mainCanvas.SetValue(Canvas.LeftProperty, left);
            this.mainCanvas.SetValue(Canvas.TopProperty,  top);

            fe.SetValue(Canvas.LeftProperty, 0.0);
            fe.SetValue(Canvas.TopProperty, 0.0);
            this.mainCanvas.Children.Add(fe);
        }

        internal virtual Point VisualDevicePosition
        {
            get { return new Point(0, 0); }
        }

        internal virtual double DistanceFromViewPoint()
        {
            return 0;
        }


        internal virtual Path GetBoundaryPath()
        {
            return null;
        }

        /// <summary>
        /// Null without a boundary path, which turns off both shadows and overlays.
        /// </summary>
        internal virtual Geometry GetClipArea()
        {
            Path path = this.GetBoundaryPath();
            if (path != null) return path.Data;
            return null;
        }

        /// <summary>
        /// Wraps the hit-test polygon's geometry in an unstyled Path; the base polygon is empty.
        /// </summary>
        internal virtual Shape GetBoundaryShape()
        {
            MultiPolygon p = this.HitTestPolygon();
            if (p != null)
            {
                Path path = new Path();
                path.Data = p.GetGeometry();
                return path;
            }
            else
                return null;
        }

        /// <summary>
        /// Makes the same clipped black canvas as BuildShadow but appends it to the chart's shadow
        /// canvas. Nothing is drawn if that canvas or the clip area is missing.
        /// </summary>
        internal virtual void RenderShadow()
        {
            Canvas shadowCanvas = this.Series.OwningChart.ShadowCanvas;
            if (shadowCanvas == null) return;

            Geometry clipArea = this.GetClipArea();
            if (clipArea == null) return;

            Canvas shadow = new Canvas();
            shadow.Width  = this.Series.Mapping.Size.Width;
            shadow.Height = this.Series.Mapping.Size.Height;
            shadow.Clip = clipArea;
            shadow.Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            shadowCanvas.Children.Add(shadow);
        }

        /// <summary>
        /// Missing points are never hit; otherwise containment in the hit-test polygon decides.
        /// </summary>
        internal virtual bool IsAt(Point position)
        {
            if (this.DataPoint.State == DataPointState.Missing) return false;
            return this.HitTestPolygon().HasInside(position);
        } 

        internal virtual MultiPolygon HitTestPolygon()
        {
            return new MultiPolygon();
        }

        internal abstract Point Relative2Device(double xRelative, double yRelative, double zRelative);
    }
}
