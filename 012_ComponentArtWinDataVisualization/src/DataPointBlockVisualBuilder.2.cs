/*
 * Renders a bar data point as a shaded 3D block and supplies its clip rectangle. BuildMainVisual
 * normalizes the point's vertical target range and projects the block's eight corners at the
 * series front and back depths. It draws five faces, each with one normal, into a bitmap that
 * becomes the background of a canvas sized to the coordinate system. GetClipArea prepares the
 * point for rendering and returns the screen rectangle spanned by the front face.
 */
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointBlockVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointBlockVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            Canvas visual = new Canvas();

            Color c = DataPoint.ActualColor;

            ChartCoordinatesMapping cs = CoordinateSystem;


            visual.Width = cs.Width;
            visual.Height = cs.Height;

            // Adding 0.5 before truncation rounds positive sizes to the nearest pixel, e.g. 199.6
            // becomes 200.
            BitmapBuilder b = new BitmapBuilder((int)(visual.Width + 0.5), (int)(visual.Height + 0.5));

            if (cs.IsHorizontal)
            {
                b.RotateTemplate(-120);
            }
            else
            {
                b.RotateTemplate(-30);
            }

            double t;

            // Swapping keeps Y0Target <= Y1Target, e.g. 80 and 20 become 20 and 80. This writes
            // back into the DataPoint, so later readers of these targets see the swapped values.
            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                t = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = t;
            }

            double z0 = Series.Z0;
            double z1 = Series.Z1;

            Point p00 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z0);
            Point p01 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z0);
            Point p11 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z0);
            Point p10 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z0);

            // The primed points are the same four X/Y corners projected at the back depth z1.
            Point p10_ = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, z1);
            Point p01_ = cs.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, z1);
            Point p11_ = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, z1);
            Point p00_ = cs.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, z1);

            // n0 is a zero vector used for the front face. n1 and n1_ go with the faces at X1 and
            // X0, and n2 and n2_ with the faces at Y1 and Y0. Each face repeats one normal for all
            // four of its vertices.
            SizeF n0 = new SizeF(0, 0);
            SizeF n1 = new SizeF(1, 0);
            SizeF n1_ = new SizeF(-1, 0);
            SizeF n2 = new SizeF(0, 1);
            SizeF n2_ = new SizeF(0, -1);

            // For a negative coordinate system, each face's vertex list is the reverse of the one
            // used otherwise. In both branches the face lying at depth z1 is not drawn.
            if (CoordinateSystem.IsNegative)
            {
                DrawFace(b, new Point[] { p10, p11, p01, p00 }, new SizeF[] { n0, n0, n0, n0 }, c);
                DrawFace(b, new Point[] { p00_, p11_, p11, p10 }, new SizeF[] { n1, n1, n1, n1 }, c);
                DrawFace(b, new Point[] { p00, p01, p01_, p10_ }, new SizeF[] { n1_, n1_, n1_, n1_ }, c);
                DrawFace(b, new Point[] { p11, p11_, p01_, p01 }, new SizeF[] { n2, n2, n2, n2 }, c);
                DrawFace(b, new Point[] { p10_, p00_, p10, p00 }, new SizeF[] { n2_, n2_, n2_, n2_ }, c);
            }
            else
            {
                DrawFace(b, new Point[] { p00, p01, p11, p10 }, new SizeF[] { n0, n0, n0, n0 }, c);
                DrawFace(b, new Point[] { p10, p11, p11_, p00_ }, new SizeF[] { n1, n1, n1, n1 }, c);
                DrawFace(b, new Point[] { p10_, p01_, p01, p00 }, new SizeF[] { n1_, n1_, n1_, n1_ }, c);
                DrawFace(b, new Point[] { p01, p01_, p11_, p11 }, new SizeF[] { n2, n2, n2, n2 }, c);
                DrawFace(b, new Point[] { p00, p10, p00_, p10_ }, new SizeF[] { n2_, n2_, n2_, n2_ }, c);
            }

            // The drawn faces reach the screen only as this background brush; the canvas itself
            // gets no children.
            visual.Background = b.GetImageBrush();

            SetMainVisual(visual);
        }

        internal override Geometry GetClipArea()
        {
            // Preparation runs before the target coordinates are read below.
            DataPoint.PrepareForRendering();

            ChartCoordinatesMapping c = CoordinateSystem;

            Point p00 = c.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, Series.Z0);
            Point p11 = c.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, Series.Z0);

            // Min and max give a rectangle with non-negative size whatever the projection's
            // orientation. For example, p00=(40,100) and p11=(60,30) give Rect(40,30,20,70).
            double dx0 = Math.Min(p00.X, p11.X);
            double dx1 = Math.Max(p00.X, p11.X);
            double dy0 = Math.Min(p00.Y, p11.Y);
            double dy1 = Math.Max(p00.Y, p11.Y);

            return new RectangleGeometry() { Rect = new Rect(dx0, dy0, dx1 - dx0, dy1 - dy0) };
        }
    }
}
