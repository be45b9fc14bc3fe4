/*
 * Renders a bar as a shaded 3D cylinder into a bitmap and uses the bitmap's canvas as the main
 * visual. The loop sweeps an angle around the bar's horizontal centre and maps a bottom-rim point,
 * a top-rim point and a top-edge point from target space to device space at each step. From the
 * second step on, it draws three faces for each segment: the side wall, a rim strip and a wedge of
 * the top that ends at the top centre. The per-vertex normals passed to DrawFace control shading.
 * The method may swap the point's Y0Target and Y1Target in place, and that change persists.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointCylinderVisualBuilder : DataPointBarVisualBuilder
    {
        public DataPointCylinderVisualBuilder(DataPoint dataPoint): base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            ChartCoordinatesMapping coordinateSystem = CoordinateSystem;

            double depth = coordinateSystem.Depth;

            // The bitmap matches the coordinate system's size, with each dimension rounded to the
            // nearest integer by adding 0.5 before truncating.
            BitmapBuilder bb = new BitmapBuilder((int)(coordinateSystem.Width + 0.5), (int)(coordinateSystem.Height + 0.5));

            bb.RotateTemplate(80);

            Color color = DataPoint.ActualColor;

            // rx is the radius across the bar's width, and td is the radius along the depth,
            // capped at a quarter of the depth. For example, X0 10, X1 30 and depth 100 give rx
            // 10, td min(10, 25) = 10 and a centre xc of 20.
            double rx = Math.Abs(DataPoint.X1Target - DataPoint.X0Target) * 0.5;
            double td = Math.Min(rx, depth * 0.25);
            int numOfSegments = Utils.NumberOfApproximationPoints(rx, 360);
            double angle = 0;
            // With n segments, the loop below visits n + 1 angles, so the last point returns to
            // angle 2π and closes the circle.
            double angleIncrement = 2 * Math.PI / numOfSegments;

            // Reversing the sweep direction reverses the vertex order of every face drawn below.
            if (!coordinateSystem.IsNegative)
            {
                angleIncrement = -angleIncrement;
            }

            double xc = (DataPoint.X0Target + DataPoint.X1Target) * 0.5;

            double tmp;

            //this may not be necessary but since the algorithm depends on relationship between Y0Target and Y1Target
            //other coordinate systems may violate the Y0Target < Y1Target assumption
            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                tmp = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = tmp;
            }

            Point p = new Point();
            Point sf = new Point();
            Point se = new Point();
            Point out0, fp, ep;

            // v10 is the centre of the top face at mid depth, where every top wedge meets.
            Point v10 = coordinateSystem.Target2Device(xc, DataPoint.Y1Target, depth / 2);
            SizeF outwardNormal0 = new SizeF();
            SizeF outwardNormal1;

            //we need our normals towards positive direction of z-axis in order back-facing to work properly
            SizeF normalonZAxis = new SizeF(0, 1f);

            //the height of quad faces, make this not necessary zero to produce a cap on the top
            double height = 0;

            for (int j = 0; j <= numOfSegments; j++)
            {
                var cos = Math.Cos(angle);
                var sin = Math.Sin(angle);
                // z2 moves the rim around the depth centre. At angle 0 it is depth/2, and at angle
                // π/2 it is depth/2 - td.
                var z2 = depth * 0.5 - sin * td;
                var y = z2 + height * sin;

                out0 = coordinateSystem.Target2Device(xc + rx * cos, DataPoint.Y0Target, z2);

                fp = coordinateSystem.Target2Device(xc + rx * cos, DataPoint.Y1Target - height, z2);

                ep = coordinateSystem.Target2Device(xc  + (rx - height) * cos, DataPoint.Y1Target - height, y);

                outwardNormal1 = new SizeF(-(float)cos, 0);

                // On the first step (j == 0) nothing is drawn; the step only seeds the previous
                // points and normal for the first segment. With height 0, ep equals fp, so the rim
                // strip is degenerate.
                if (j > 0)
                {
                    DrawFace(bb, new Point[] { p, sf, fp, out0 }, new SizeF[] { outwardNormal0, outwardNormal0, outwardNormal1, outwardNormal1 }, color);

                    DrawFace(bb, new Point[] { sf, se, ep, fp }, new SizeF[] { outwardNormal0, normalonZAxis, normalonZAxis, outwardNormal0 }, color);

                    DrawFace(bb, new Point[] { se, v10, v10, ep }, new SizeF[] { normalonZAxis, normalonZAxis, normalonZAxis, normalonZAxis }, color);
                }

                // The current rim points and normal become the previous ones for the next segment.
                p = out0;
                sf = fp;
                se = ep;
                outwardNormal0 = outwardNormal1;
                angle += angleIncrement;
            }

            SetMainVisual(bb.GetCanvas());
        }
    }
}
