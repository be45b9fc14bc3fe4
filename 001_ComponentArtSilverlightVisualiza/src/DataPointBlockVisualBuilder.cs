/*
 * Draws a data point as a shaded 3D block. It maps the point's target rectangle to device space at
 * two depths, Series.Z0 and Series.Z1, which gives eight corners. Five faces are painted into a
 * bitmap, and the bitmap becomes the background brush of a canvas sized to the series mapping.
 * GetClipArea returns the device rectangle the point spans at depth Z0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataPointBlockVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointBlockVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            Canvas panel = new Canvas();
            Color color = DataPoint.ActualColor;
            CoordinateSystem coordinates = CoordinateSystem;
            Mapping mapping = Series.Mapping;

            panel.Width = mapping.Width;
            panel.Height = mapping.Height;
            double width = panel.Width;
            double height = panel.Height;
            // Adding 0.5 before the int cast rounds the non-negative size to the nearest pixel, so
            // 100.4 gives 100 and 100.5 gives 101.
            int tileWidth = (int) (panel.Width + 0.5);
            int tileHeight = (int) (panel.Height + 0.5);
            BitmapBuilder bitmap = new BitmapBuilder(tileWidth, tileHeight);
            // Horizontal coordinate systems rotate the bitmap template by -120 and all others by
            // -30, so the two orientations get different shading templates.
            if (coordinates.IsHorizontal)
            {
                bitmap.RotateTemplate(-120);
            }
            else
            {
                bitmap.RotateTemplate(-30);
            }

            double zIn, zOut;
            // The swap writes back into the DataPoint, so after this call Y0Target <= Y1Target
            // stays true for later readers. For example, Y0=5 and Y1=2 become Y0=2 and Y1=5, which
            // lets the corners below treat Y0 as lower and Y1 as upper.
            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                double temp = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = temp;
            }

            zIn = Series.Z0;
            zOut = Series.Z1;

            Point inLowerLeft, inUpperLeft, inUpperRight, inLowerRight, outLowerLeft, outUpperLeft, outUpperRight, outLowerRight;

            // Corners named "in" lie at depth zIn (Z0) and corners named "out" lie at depth zOut
            // (Z1).
            inLowerLeft = coordinates.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, zIn);
            inUpperLeft = coordinates.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, zIn);
            inUpperRight = coordinates.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, zIn);
            inLowerRight = coordinates.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, zIn);

            outLowerLeft = coordinates.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, zOut);
            outUpperLeft = coordinates.Target2Device(DataPoint.X0Target, DataPoint.Y1Target, zOut);
            outUpperRight = coordinates.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, zOut);
            outLowerRight = coordinates.Target2Device(DataPoint.X1Target, DataPoint.Y0Target, zOut);

            // Each face passes the same normal for all four of its vertices. The Z0 face gets the
            // zero vector.
            SizeF nTopFace = new SizeF(0, 0);
            SizeF nRightFace = new SizeF(1, 0);
            SizeF nLeftFace = new SizeF(-1, 0);
            SizeF nFrontFace = new SizeF(0, 1);
            SizeF nBackFace = new SizeF(0, -1);

            // The negative branch lists every face's vertices in the reverse order of the other
            // branch. Both branches draw the same five faces, and neither draws the face made only
            // of Z1 corners.
            if (this.CoordinateSystem.IsNegative)
            {
                DrawFace(bitmap, new Point[] { inLowerRight, inUpperRight, inUpperLeft, inLowerLeft }, new SizeF[] { nTopFace, nTopFace, nTopFace, nTopFace }, color);
                DrawFace(bitmap, new Point[] { outLowerRight, outUpperRight, inUpperRight, inLowerRight }, new SizeF[] { nRightFace, nRightFace, nRightFace, nRightFace }, color);
                DrawFace(bitmap, new Point[] { inLowerLeft, inUpperLeft, outUpperLeft, outLowerLeft }, new SizeF[] { nLeftFace, nLeftFace, nLeftFace, nLeftFace }, color);
                DrawFace(bitmap, new Point[] { inUpperRight, outUpperRight, outUpperLeft, inUpperLeft }, new SizeF[] { nFrontFace, nFrontFace, nFrontFace, nFrontFace }, color);
                DrawFace(bitmap, new Point[] { outLowerLeft, outLowerRight, inLowerRight, inLowerLeft }, new SizeF[] { nBackFace, nBackFace, nBackFace, nBackFace }, color);
            }
            else
            {
                DrawFace(bitmap, new Point[] { inLowerLeft, inUpperLeft, inUpperRight, inLowerRight }, new SizeF[] { nTopFace, nTopFace, nTopFace, nTopFace }, color);
                DrawFace(bitmap, new Point[] { inLowerRight, inUpperRight, outUpperRight, outLowerRight }, new SizeF[] { nRightFace, nRightFace, nRightFace, nRightFace }, color);
                DrawFace(bitmap, new Point[] { outLowerLeft, outUpperLeft, inUpperLeft, inLowerLeft }, new SizeF[] { nLeftFace, nLeftFace, nLeftFace, nLeftFace }, color);
                DrawFace(bitmap, new Point[] { inUpperLeft, outUpperLeft, outUpperRight, inUpperRight }, new SizeF[] { nFrontFace, nFrontFace, nFrontFace, nFrontFace }, color);
                DrawFace(bitmap, new Point[] { inLowerLeft, inLowerRight, outLowerRight, outLowerLeft }, new SizeF[] { nBackFace, nBackFace, nBackFace, nBackFace }, color);
            }            

            panel.Background = bitmap.GetImageBrush();
            SetMainVisual(panel);
        }

        internal override System.Windows.Media.Geometry GetClipArea()
        {
            // This runs before the target coordinates are read, because the clip rectangle is
            // derived from them.
            DataPoint.PrepareForRendering();

            CoordinateSystem coordinates = CoordinateSystem;
            Point location0 = coordinates.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, Series.Z0);
            Point location1 = coordinates.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, Series.Z0);

            // Min/Max make the width and height non-negative whichever corner maps higher. For
            // example, device points (10,80) and (40,20) give Rect(10,20,30,60).
            double x0 = Math.Min(location0.X, location1.X);
            double x1 = Math.Max(location0.X, location1.X);
            double y0 = Math.Min(location0.Y, location1.Y);
            double y1 = Math.Max(location0.Y, location1.Y);
            RectangleGeometry clipArea = new RectangleGeometry();
            clipArea.Rect = new Rect(x0, y0, x1 - x0, y1 - y0);
            return clipArea;
        }
    }
}
