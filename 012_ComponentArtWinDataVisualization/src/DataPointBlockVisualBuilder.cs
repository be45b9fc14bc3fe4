/*
 * Draws a bar data point as a shaded 3D box. The eight corners are projected at the series' front
 * and back depths, and each face is drawn as a filled polygon in a color-shifted version of the
 * point's color. Faces whose winding shows they point away from the viewer are dropped in
 * DrawFace, so only visible faces reach the canvas. The clip area is the front rectangle at Z0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A visual builder for a block data point.
    /// </summary>
    internal class DataPointBlockVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointBlockVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            Canvas mainCanvas = new Canvas();
            Color color = DataPoint.ActualColor;

            ChartCoordinatesMapping mapping = CoordinateSystem;
            // Sizing the canvas to the mapping lets device coordinates be used directly as canvas
            // positions.
            mainCanvas.Width = mapping.Width;
            mainCanvas.Height = mapping.Height;

            // make sure Y0 is less than Y1
            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                // The swap writes back into DataPoint, so its Y0Target and Y1Target stay ordered
                // after this call. The ordering keeps the corner numbering below meaning the same
                // for every point.
                double tmp = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = tmp;
            }

            double z0 = Series.Z0;
            double z1 = Series.Z1;

            // Corners: 0 = (X0, Y0), 1 = (X0, Y1), 2 = (X1, Y1), 3 = (X1, Y0). Front corners use
            // z0 and back corners use z1.
            Point point0Front = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z0);
            Point point1Front = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z0);
            Point point2Front = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z0);
            Point point3Front = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z0);

            Point point0Back = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z1);
            Point point1Back = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z1);
            Point point2Back = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z1);
            Point point3Back = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z1);

            // K doubles the shift on some faces, e.g. 0.2 * K = 0.4.
            double K = 2;

            if (CoordinateSystem.IsNegative)
            {
                // Under a negative mapping, each face lists its corners in the opposite order.
                // This lets the winding test in DrawFace still keep the faces that are visible
                // under that mapping.
                DrawFace(mainCanvas, point3Front, point2Front, point1Front, point0Front, color, 0);
                DrawFace(mainCanvas, point3Back, point2Back, point2Front, point3Front, color, 0.2 * K);
                DrawFace(mainCanvas, point0Front, point1Front, point1Back, point0Back, color, -0.2);
                DrawFace(mainCanvas, point2Front, point2Back, point1Back, point1Front, color, -0.3);
                DrawFace(mainCanvas, point0Back, point3Back, point3Front, point0Front, color, +0.3 * K);
            }
            else
            {
                // The front face gets no shift. Faces are added in order, so a later face paints
                // over an earlier one where they overlap.
                DrawFace(mainCanvas, point0Front, point1Front, point2Front, point3Front, color, 0);
                DrawFace(mainCanvas, point3Front, point2Front, point2Back, point3Back, color, -0.2);
                DrawFace(mainCanvas, point0Back, point1Back, point1Front, point0Front, color, +0.2 * K);
                DrawFace(mainCanvas, point1Front, point1Back, point2Back, point2Front, color, 0.3 * K);
                DrawFace(mainCanvas, point0Front, point3Front, point3Back, point0Back, color, -0.3);
            }

            SetMainVisual(mainCanvas);
        }

        /// <summary>
        /// Adds one quadrilateral face to the canvas, or nothing when it faces away. The loop sums
        /// (x[i+1] - x[i]) * (y[i+1] + y[i]) around the four corners. For example, (0,0), (0,1),
        /// (1,1), (1,0) gives 0 + 2 + 0 + 0 = 2, which is positive, so that face is skipped. A zero
        /// sum, as for an edge-on face, is still drawn.
        /// </summary>
        private void DrawFace(Canvas canvas, Point P0, Point P1, Point P2, Point P3, Color color, double brightnessShift)
        {
            PointCollection points = new PointCollection();
            points.Add(P0);
            points.Add(P1);
            points.Add(P2);
            points.Add(P3);

            // only render polygons which face the viewer
            double area = 0.0;

            // compute area
            for (int i = 0; i < 4; i++)
            {
                area += (points[(i + 1) % 4].X - points[i].X) * (points[(i + 1) % 4].Y + points[i].Y);
            }
            if (area > 0)
            {
                return;
            }

            ColorShift colorShift = new ColorShift();
            colorShift.BrightnessShift = brightnessShift;

            SolidColorBrush brush = new SolidColorBrush(colorShift.ApplyOn(color));

            Polygon polygon = new Polygon();
            polygon.Points = points;
            polygon.Fill = brush;
            // Stroking with the fill brush widens each face slightly, so neighbouring faces
            // overlap along shared edges.
            polygon.Stroke = brush;
            polygon.StrokeThickness = 1;
            polygon.StrokeLineJoin = PenLineJoin.Bevel;

            canvas.Children.Add(polygon);
        }

        internal override System.Windows.Media.Geometry GetClipArea()
        {
            // Target coordinates are refreshed before they are read.
            DataPoint.PrepareForRendering();
            ChartCoordinatesMapping mapping = CoordinateSystem;
            Point point0 = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, Series.Z0);
            Point point1 = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, Series.Z0);

            // Min and max give a non-negative width and height whichever way the axes run.
            double x0 = Math.Min(point0.X, point1.X);
            double x1 = Math.Max(point0.X, point1.X);

            double y0 = Math.Min(point0.Y, point1.Y);
            double y1 = Math.Max(point0.Y, point1.Y);

            System.Windows.Media.RectangleGeometry rectGeom = new System.Windows.Media.RectangleGeometry() { Rect = new System.Windows.Rect(x0, y0, x1 - x0, y1 - y0) };
            return rectGeom;
        }
    }
}
