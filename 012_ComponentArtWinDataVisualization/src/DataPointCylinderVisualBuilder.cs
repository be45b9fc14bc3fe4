/*
 * Draws a bar data point as a shaded cylinder. Two rings of points are projected at the bar's
 * lower and upper values, each an ellipse in the X-Z plane around mid-depth. The side body is the
 * polygon between the ring points at the extreme left and right (top and bottom when horizontal),
 * filled with a gradient across that width. In 3D, whichever end cap faces the viewer is drawn
 * over the body.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// The visual builder for a cylinder data point.
    /// </summary>
    internal class DataPointCylinderVisualBuilder : DataPointBarVisualBuilder
    {
        /// <summary>
        /// Initializes a new instance of the DataPointCylinderVisualBuilder class.
        /// </summary>
        /// <param name="dataPoint">The data point for which this builder will build the visual elements.</param>
        public DataPointCylinderVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            ChartCoordinatesMapping mapping = CoordinateSystem;
            Canvas mainCanvas = new Canvas();
            // Radius is half the bar's target width. The ellipse's depth extent is capped at a
            // quarter of the mapping depth.
            double Z = mapping.Depth;
            Color color = DataPoint.ActualColor;

            // This is the equivalent radius in XY units
            double radius = Math.Abs(DataPoint.X1Target - DataPoint.X0Target) * 0.5;

            // This is the equivalent ellipse size in XZ units - depends only on depth
            double ellipseSizeBottom = Math.Min(radius, Z * 0.25);

            // The ring resolution comes from the radius. All angle steps below use this count.
            int numberOfPoints = Utils.NumberOfApproximationPoints(radius, 360);

            double angleStep = 2 * Math.PI / numberOfPoints;
            // Each of the negative-mapping, reversed-X and reversed-Y conditions flips the
            // direction the ring is walked, which keeps the winding used by ClockWise consistent.
            if (!mapping.IsNegative) angleStep = -angleStep;

            double center = (DataPoint.X0Target + DataPoint.X1Target) * 0.5;
            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                // The swap writes back into DataPoint, so Y0Target stays the lower target value
                // after this call.
                double tmp = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = tmp;
            }

            double currentAngle = 0;
            Point p0, p1;
            Collection<Point> pointsFront = new Collection<Point>();
            Collection<Point> pointsBack = new Collection<Point>();

            if (mapping.XAxisMapping.Reversed) angleStep = -angleStep;
            if (mapping.YAxisMapping.Reversed) angleStep = -angleStep;

            // Each ring point is at x = center + radius·cos and z = Z/2 - sin·ellipseSizeBottom.
            // For example, with radius 10 and Z 40, ellipseSizeBottom is 10, so the point at 90°
            // has z = 10.
            for (int i = 0; i < numberOfPoints; i++)
            {
                double cosAngle = Math.Cos(currentAngle);
                double sinAngle = Math.Sin(currentAngle);

                double z = Z * 0.5 - sinAngle * ellipseSizeBottom;
                p0 = mapping.Target2Device(center + radius * cosAngle, DataPoint.Y0Target, z);
                p1 = mapping.Target2Device(center + radius * cosAngle, DataPoint.Y1Target, z);

                // pointsBack holds the Y0 ring and pointsFront holds the Y1 ring. The names mark
                // the bar's two ends, not depth.
                pointsBack.Add(p0);
                pointsFront.Add(p1);

                currentAngle += angleStep;
            }

            // determine which pair of points front/back which will emit
            // the rectangle facing towards projection.
            int index0 = 0;
            int index1 = 0;

            // Scans the Y1 ring for a local minimum (index0) and a local maximum (index1) of X, or
            // of Y when the mapping is horizontal. These are the silhouette edges of the body.
            // With ties, the last matching index wins.
            for (int i = 0; i < pointsFront.Count; i++)
            {
                int i0 = (i + pointsFront.Count - 1) % pointsFront.Count;
                int i1 = (i + 1) % pointsFront.Count;

                double v = !mapping.IsHorizontal ? pointsFront[i].X : pointsFront[i].Y;
                double v0 = !mapping.IsHorizontal ? pointsFront[i0].X : pointsFront[i0].Y;
                double v1 = !mapping.IsHorizontal ? pointsFront[i1].X : pointsFront[i1].Y;
                if (v0 >= v && v1 >= v)
                {
                    index0 = i;
                }

                if (v0 <= v && v1 <= v)
                {
                    index1 = i;
                }
            }
            if (index1 < index0)
            {
                // Lifting index1 past index0 lets the loops below walk forward around the ring,
                // using modulo to wrap indices.
                index1 += pointsFront.Count;
            }

            PointCollection points1 = new PointCollection();

            // The outline runs along the Y1 ring from index0 to index1, then back along the Y0
            // ring from index1 to index0, closing the side body.
            for (int i = index0; i <= index1; i++)
            {
                points1.Add(pointsFront[i % pointsFront.Count]);
            }
            for (int i = index1; i >= index0; i--)
            {
                points1.Add(pointsBack[i % pointsFront.Count]);
            }
            ColorShiftStopCollection colorShifts = new ColorShiftStopCollection("0 25 B+80 50 100 B-50");
            GradientStopCollection gradientStops = colorShifts.GradientStopCollection(color);
            // Absolute mapping places the gradient in device coordinates, so it spans exactly from
            // one silhouette edge to the other.
            var gradient = new LinearGradientBrush() { GradientStops = gradientStops, MappingMode = BrushMappingMode.Absolute };

            if (mapping.IsHorizontal)
            {
                gradient.StartPoint = new Point(0.0, pointsFront[index0 % pointsFront.Count].Y);
                gradient.EndPoint = new Point(0.0, pointsFront[index1 % pointsFront.Count].Y);
            }
            else
            {
                gradient.StartPoint = new Point(pointsFront[index0 % pointsFront.Count].X, 0.0);
                gradient.EndPoint = new Point(pointsFront[index1 % pointsFront.Count].X, 0.0);
            }

            mainCanvas.Children.Add(
                new Polygon()
                {
                    Points = points1,
                    Fill = gradient,
                    Stroke = gradient,
                    StrokeThickness = 1.0,
                    StrokeLineJoin = PenLineJoin.Bevel
                });

            // Caps are added after the body so they paint over it. The winding test picks the cap
            // that faces the viewer: the Y1 ring when clockwise, the Y0 ring when not.
            if (mapping.Is3D)
            {
                // render the contours
                if (ClockWise(pointsFront))
                {
                    RenderContour(mainCanvas, pointsFront, color, 0.3);
                }
                if (!ClockWise(pointsBack))
                {
                    RenderContour(mainCanvas, pointsBack, color, -0.3);
                }
            }
            SetMainVisual(mainCanvas);
        }

        /// <summary>
        /// Uses the same edge sum as DrawFace in the block builder and reports true when the sum is
        /// positive. An empty or collinear ring gives 0 and returns false.
        /// </summary>
        private bool ClockWise(Collection<Point> points)
        {
            double area = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                int i2 = (i + 1) % points.Count;
                area += (points[i2].X - points[i].X) * (points[i2].Y + points[i].Y);
            }
            return area > 0.0;
        }

        /// <summary>
        /// Copies the ring into a PointCollection and fills it with a brightness-shifted solid
        /// color.
        /// </summary>
        private void RenderContour(Canvas canvas, Collection<Point> points, Color color, double brightnessShift)
        {
            PointCollection pts = new PointCollection();
            foreach (Point point in points)
            {
                pts.Add(point);
            }

            ColorShift colorShift = new ColorShift();
            colorShift.BrightnessShift = brightnessShift;

            Brush brush = new SolidColorBrush(colorShift.ApplyOn(color));

            Polygon polygon = new Polygon();

            polygon.Points = pts;
            polygon.Fill = brush;
            polygon.Stroke = brush;
            // Zero thickness means only the fill shows.
            polygon.StrokeThickness = 0.0;

            canvas.Children.Add(polygon);
        }
    }
}
