/*
 * Builds the pieces of a bar data point: its visual, its device rectangle, its hit-test outline
 * and the mapping of points given relative to the bar. Each entry point first checks for a Missing
 * point and then yields nothing: a null visual, Rect.Empty or an empty MultiPolygon. DeviceRect
 * and HitTestPolygon call PrepareForBuilding before reading the point's target coordinates, and
 * both map them to the device at the series' Z0. DrawFace rasterizes one shaded face into a
 * BitmapBuilder that is passed in untyped.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Media.Effects;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointBarVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointBarVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        override internal ChartVisual BuildVisual(ChartVisual cv)
        {
            if (DataPoint.State == DataPointState.Missing)
                return null;
            return base.BuildVisual(cv);
        }

        /// <summary>
        /// The builder and the normals arrive as object and are cast; if either has the wrong type,
        /// the face is skipped without notice. Normals are indexed in the same order as the points,
        /// so norm needs at least as many entries as points.
        /// </summary>
        protected void DrawFace(object bmbObject, Point[] points, object normalsObject, Color color)
        {
            BitmapBuilder bitmapBuilder = bmbObject as BitmapBuilder;
            SizeF[] norm = normalsObject as SizeF[];
            if (bitmapBuilder == null || norm == null)
                return;
            // In a negative coordinate system the corners are taken in reverse order, and the
            // normals with them, so each normal stays paired with its own corner.
            bool isNeg = CoordinateSystem.IsNegative;
            int[] order3 = isNeg ? new[] { 2, 1, 0 } : new[] { 0, 1, 2 };
            int[] order4 = isNeg ? new[] { 3, 2, 1, 0 } : new[] { 0, 1, 2, 3 };

            // Device y is flipped against the coordinate system height: with a height of 200, a
            // point at y 50 is drawn at 150.
            float zero = (float)this.Series.CoordinateSystem.Height;

            // Faces that are neither triangles nor quadrilaterals draw nothing.
            if (points.Length == 3)
                bitmapBuilder.DrawTriangle(
                    (PointF)new Point(points[order3[0]].X, zero - points[order3[0]].Y),
                    (PointF)new Point(points[order3[1]].X, zero - points[order3[1]].Y),
                    (PointF)new Point(points[order3[2]].X, zero - points[order3[2]].Y),
                    norm[order3[0]], norm[order3[1]], norm[order3[2]],
                    color);
            else if (points.Length == 4)
                bitmapBuilder.DrawQuadrilateral(
                    (PointF)new Point(points[order4[0]].X, zero - points[order4[0]].Y),
                    (PointF)new Point(points[order4[1]].X, zero - points[order4[1]].Y),
                    (PointF)new Point(points[order4[2]].X, zero - points[order4[2]].Y),
                    (PointF)new Point(points[order4[3]].X, zero - points[order4[3]].Y),
                    norm[order4[0]], norm[order4[1]], norm[order4[2]], norm[order4[3]],

                    color);
        }

        /// <summary>
        /// Returns the device rectangle representing the rectangular bar
        /// </summary>
        /// <returns></returns>
        internal Rect DeviceRect()
        {
            if (DataPoint.State == DataPointState.Missing)
                return Rect.Empty;

            PrepareForBuilding();
            ChartCoordinatesMapping cmp = CoordinateSystem;
            double y0 = DataPoint.Y0Target;
            double y1 = DataPoint.Y1Target;
            // Clamping to the axis target range keeps the rectangle inside the plot: with a
            // TargetLength of 100, a Y0Target of -5 becomes 0 and one of 130 becomes 100.
            y0 = Math.Max(0, Math.Min(y0, cmp.YAxisMapping.TargetLength));
            y1 = Math.Max(0, Math.Min(y1, cmp.YAxisMapping.TargetLength));

            Point p0 = cmp.Target2Device(DataPoint.X0Target, y0, Series.Z0);
            Point p1 = cmp.Target2Device(DataPoint.X1Target, y1, Series.Z0);

            // The corners are sorted so that width and height stay non-negative whichever way the
            // axes map, and are then rounded to whole device pixels.
            double x0 = Math.Min(p0.X, p1.X);
            double y0a = Math.Min(p0.Y, p1.Y);
            double x1 = Math.Max(p0.X, p1.X);
            double y1a = Math.Max(p0.Y, p1.Y);
            x0 = Math.Round(x0);
            x1 = Math.Round(x1);
            y0a = Math.Round(y0a);
            y1a = Math.Round(y1a);
            return new Rect(x0, y0a, x1 - x0, y1a - y0a);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            if (DataPoint.State == DataPointState.Missing)
                return new MultiPolygon();

            PrepareForBuilding();
            SinglePolygon sPol = new SinglePolygon();
            double z0 = Series.Z0, z1 = Series.Z1;

            ChartCoordinatesMapping cmp = CoordinateSystem;
            // Unlike in DeviceRect, the targets are not clamped here. The corners run p00, p01,
            // p11, p10 around the bar's outline at Z0, so the polygon does not cross itself.
            Point p00 = cmp.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z0);
            Point p01 = cmp.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z0);
            Point p11 = cmp.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z0);
            Point p10 = cmp.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z0);
            sPol.Add(p00);
            sPol.Add(p01);
            sPol.Add(p11);
            sPol.Add(p10);
            return new MultiPolygon(sPol);
        }

        /// <summary>
        /// Takes a relative point and returns the device point.
        /// </summary>
        override internal Point Relative2Device(double xRelative, double yRelative, double zTarget)
        {
            Point p = Relative2Target(xRelative, yRelative);
            return Series.CoordinateSystem.Target2Device(p.X, p.Y, zTarget);
        }

        internal Point Relative2Target(double xRelative, double yRelative)
        {
            // Linear blend between the bar's edges: 0 gives X0Target and 1 gives X1Target. With
            // X0Target 10 and X1Target 30, 0.25 gives 15. Values outside 0 to 1 extrapolate beyond
            // the bar.
            double x = xRelative * DataPoint.X1Target + (1 - xRelative) * DataPoint.X0Target;
            double y = yRelative * DataPoint.Y1Target + (1 - yRelative) * DataPoint.Y0Target;
            return new Point(x, y);
        }
    }

}
