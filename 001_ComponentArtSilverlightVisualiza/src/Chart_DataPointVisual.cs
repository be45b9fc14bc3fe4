/*
 * Builds bar-shaped visuals, hit areas and device rectangles for one data point that spans target
 * corners (X0Target, Y0Target) to (X1Target, Y1Target), with a line variant that uses a small
 * square as its hit area. Missing points give no visual, an empty rectangle and an empty hit
 * polygon. Relative positions inside the bar are interpolated between the two corners and then
 * projected through the series' coordinate system.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataPointBarVisualBuilder: DataPointVisualBuilder
    {
        internal DataPointBarVisualBuilder(DataPoint dataPoint) : base(dataPoint)
        {
        }

        internal override ChartVisual BuildVisual()
        {
            // A missing point is skipped, and the caller receives null instead of a ChartVisual.
            if (this.DataPoint.State == DataPointState.Missing)
                return null;
            return base.BuildVisual();
        }

        /// <summary>
        /// Draws one face with per-vertex normals. Both untyped arguments are cast, and nothing is
        /// drawn if either cast fails or if the array holds other than 3 or 4 points.
        /// </summary>
        protected void DrawFace(object bmbObject, Point[] points, object normalsObject, Color color)
        {
            BitmapBuilder bmb = bmbObject as BitmapBuilder;
            SizeF[] normals = normalsObject as SizeF[];
            if (bmb == null || normals == null) return;

            bool negative = CoordinateSystem.IsNegative;

            int[] sequence = null, sequence2 = null;
            // A negative coordinate system feeds the vertices in reverse order, flipping the
            // winding. Normals use the same index sequence, so each stays paired with its point.
            if (negative)
            {
                sequence = new int[3] { 2, 1, 0 };
                sequence2 = new int[4] { 3, 2, 1, 0 };
            }
            else
            {
                sequence = new int[3];
                sequence[1] = 1; sequence[2] = 2;
                sequence2 = new int[4] { 0, 1, 2, 3 };
            }

            Mapping mapping = Series.Mapping;
            // Y is mirrored against the mapping height before drawing: with height 200, a point at
            // Y 50 is drawn at 150.
            float mappingHeight = (float)mapping.Height;
            if (points.Length == 3)
                bmb.DrawTriangle(
                    (PointF)new Point(points[sequence[0]].X, mappingHeight - points[sequence[0]].Y),
                    (PointF)new Point(points[sequence[1]].X, mappingHeight - points[sequence[1]].Y),
                    (PointF)new Point(points[sequence[2]].X, mappingHeight - points[sequence[2]].Y),
                    normals[sequence[0]], normals[sequence[1]], normals[sequence[2]],
                    color);
            else if (points.Length == 4)
                bmb.DrawQuadrilateral(
                    (PointF)new Point(points[sequence2[0]].X, mappingHeight - points[sequence2[0]].Y),
                    (PointF)new Point(points[sequence2[1]].X, mappingHeight - points[sequence2[1]].Y),
                    (PointF)new Point(points[sequence2[2]].X, mappingHeight - points[sequence2[2]].Y),
                    (PointF)new Point(points[sequence2[3]].X, mappingHeight - points[sequence2[3]].Y),
                    normals[sequence2[0]], normals[sequence2[1]], normals[sequence2[2]], normals[sequence2[3]],
                    color);
        }

        internal System.Windows.Rect DeviceRect()
        {
            if (this.DataPoint.State == DataPointState.Missing) return Rect.Empty;
            PrepareForBuilding();

            CoordinateSystem cs = this.CoordinateSystem;

            // Both corners are projected on the front plane Z0, and min/max keep width and height
            // non-negative in any axis direction. For example, begin (40,120) and end (60,30) give
            // left 40, top 30, width 20 and height 90.
            Point deviceBegin = cs.Target2Device(this.DataPoint.X0Target, this.DataPoint.Y0Target, this.Series.Z0);
            Point deviceEnd   = cs.Target2Device(this.DataPoint.X1Target, this.DataPoint.Y1Target, this.Series.Z0);

            double left   = Math.Min(deviceBegin.X, deviceEnd.X);
            double top    = Math.Min(deviceBegin.Y, deviceEnd.Y);
            double right  = Math.Max(deviceBegin.X, deviceEnd.X);
            double bottom = Math.Max(deviceBegin.Y, deviceEnd.Y);

            return new Rect(left, top, right-left, bottom-top);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            if (this.DataPoint.State == DataPointState.Missing) return new MultiPolygon();
            PrepareForBuilding();

            // Corners are added in perimeter order on plane Z0, so the polygon is the projected
            // front face of the bar.
            SinglePolygon p = new SinglePolygon();
            double z0 = this.Series.Z0, z1 = this.Series.Z1;
            CoordinateSystem cs = this.CoordinateSystem;

            Point p00 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z0);
            Point p01 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z0);
            Point p11 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z0);
            Point p10 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z0);
            p.Add(p00);
            p.Add(p01);
            p.Add(p11);
            p.Add(p10);
            return new MultiPolygon(p);
        }

        internal override Point Relative2Device(double xRelative, double yRelative, double zTarget)
        {
            Point targetPoint = Relative2Target(xRelative, yRelative);
            return this.Series.CoordinateSystem.Target2Device(targetPoint.X, targetPoint.Y, zTarget);
        }

        /// <summary>
        /// Interpolates linearly, where 0 gives the X0/Y0 corner and 1 gives the X1/Y1 corner. With
        /// X0Target 2, X1Target 6 and xRelative 0.25, the result is 0.25*6 + 0.75*2 = 3.
        /// </summary>
        internal Point Relative2Target(double xRelative, double yRelative)
        {
            double xTarget = xRelative * this.DataPoint.X1Target + (1-xRelative) * this.DataPoint.X0Target;
            double yTarget = yRelative * this.DataPoint.Y1Target + (1-yRelative) * this.DataPoint.Y0Target;
            return new Point(xTarget, yTarget);
        }
    }

    internal class DataPointLineVisualBuilder: DataPointBarVisualBuilder
    {
        public DataPointLineVisualBuilder(DataPoint dataPoint) : base(dataPoint) { }

        /// <summary>
        /// The hit square is centred on the logical midpoint of the X range at Y1. Its half-side is
        /// the smaller of 5 and half the target width, so X0Target 10 and X1Target 14 give a square
        /// 4 wide.
        /// </summary>
        internal override MultiPolygon HitTestPolygon()
        {
            SinglePolygon p = new SinglePolygon();
            double z0 = this.Series.Z0, z1 = this.Series.Z1;
            CoordinateSystem cs = this.CoordinateSystem;

            Point p00 = cs.Logical2Device((DataPoint.X0Logical + DataPoint.X1Logical)*0.5, DataPoint.Y1Logical, z0);
            double rad = Math.Min(5, Math.Abs(DataPoint.X1Target - DataPoint.X0Target)*0.5);
            p.Add(new Point(p00.X-rad, p00.Y-rad));
            p.Add(new Point(p00.X-rad, p00.Y+rad));
            p.Add(new Point(p00.X+rad, p00.Y+rad));
            p.Add(new Point(p00.X+rad, p00.Y-rad));

            return new MultiPolygon(p);
        }
     }
}
