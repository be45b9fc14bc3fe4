/*
 * Draws shaded faces of 3D bars, areas and pies into a PixelArray and hands the result out as an
 * image brush or a canvas. Faces are convex polygons in device pixels; each pixel is tested at the
 * eight sub-pixel points of Pixel, and the mask of points inside becomes the coverage with which
 * the colour covers the pixel, which gives antialiased edges. Shading comes from the face normals,
 * 2D vectors in the drawing plane: a face facing the light keeps its colour, one facing away is
 * darkened. DrawQuadrilateral takes a normal per corner and interpolates the shading across the
 * face; DrawConvexPolygon shades the whole face alike.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class BitmapBuilder
    {
        private readonly int nx;
        private readonly int ny;
        private readonly PixelArray pixels;

        /// <summary>
        /// Direction the light comes from, up and a little to the left.
        /// </summary>
        private static readonly SizeF light = new SizeF(-0.3, 0.95).Unit;

        internal BitmapBuilder(int nx, int ny)
        {
            this.nx = Math.Max(1, nx);
            this.ny = Math.Max(1, ny);
            pixels = new PixelArray(this.nx, this.ny);
            InvertY = true;
        }

        /// <summary>
        /// When true, row 0 of the drawing becomes the bottom row of the image.
        /// </summary>
        internal bool InvertY { get; set; }

        internal void Clear()
        {
            pixels.Clear();
        }

        /// <summary>
        /// Draws the other image over this one with its origin at (x, y).
        /// </summary>
        internal void DrawRasterImage(BitmapBuilder image, int x, int y)
        {
            if (x == 0 && y == 0)
            {
                pixels.Ovelay(image.pixels);
                return;
            }
            for (int ix = 0; ix < image.nx; ix++)
            {
                for (int iy = 0; iy < image.ny; iy++)
                {
                    int tx = ix + x, ty = iy + y;
                    if (tx < 0 || ty < 0 || tx >= nx || ty >= ny)
                        continue;
                    Pixel p = image.pixels[ix, iy];
                    if (p.C != 0)
                        pixels.CoverBy(tx, ty, p.A, p.R, p.G, p.B, p.C);
                }
            }
        }

        internal ImageBrush GetImageBrush()
        {
            return new ImageBrush(pixels.GetBitmapSource(InvertY));
        }

        internal Canvas GetCanvas()
        {
            return new Canvas() { Width = nx, Height = ny, Background = GetImageBrush() };
        }

        internal void DrawQuadrilateral(Point p0, Point p1, Point p2, Point p3, SizeF n0, SizeF n1, SizeF n2, SizeF n3, Color color)
        {
            Point[] points = new Point[] { p0, p1, p2, p3 };
            double[] shades = new double[] { Shade(n0), Shade(n1), Shade(n2), Shade(n3) };
            Fill(points, color, (x, y) =>
            {
                // Interpolated over the triangle (p0, p1, p2) or (p0, p2, p3) that holds the point.
                double s;
                if (!Interpolate(p0, p1, p2, shades[0], shades[1], shades[2], x, y, out s))
                    Interpolate(p0, p2, p3, shades[0], shades[2], shades[3], x, y, out s);
                return s;
            });
        }

        internal void DrawConvexPolygon(Point[] points, SizeF normal, Color color)
        {
            double shade = Shade(normal);
            Fill(points, color, (x, y) => shade);
        }

        /// <summary>
        /// Brightness factor for a normal: 1 facing the light, down to 0.5 facing away. A zero
        /// normal is not shaded.
        /// </summary>
        private static double Shade(SizeF normal)
        {
            if (normal.Abs == 0)
                return 1;
            double cos = normal.Unit * light;
            return 0.75 + 0.25 * cos;
        }

        /// <summary>
        /// Barycentric interpolation of three values at (x, y); false when the point lies outside
        /// the triangle, the value is then still the extrapolated one.
        /// </summary>
        private static bool Interpolate(Point a, Point b, Point c, double va, double vb, double vc, double x, double y, out double v)
        {
            double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            if (d == 0)
            {
                v = va;
                return false;
            }
            double wa = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / d;
            double wb = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / d;
            double wc = 1 - wa - wb;
            v = wa * va + wb * vb + wc * vc;
            return wa >= -1e-9 && wb >= -1e-9 && wc >= -1e-9;
        }

        private void Fill(Point[] points, Color color, Func<double, double, double> shadeAt)
        {
            int n = points.Length;
            if (n < 3)
                return;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (Point p in points)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }
            int ix0 = Math.Max(0, (int)Math.Floor(minX));
            int iy0 = Math.Max(0, (int)Math.Floor(minY));
            int ix1 = Math.Min(nx - 1, (int)Math.Ceiling(maxX));
            int iy1 = Math.Min(ny - 1, (int)Math.Ceiling(maxY));

            float a = color.A / 255f, r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            for (int iy = iy0; iy <= iy1; iy++)
            {
                for (int ix = ix0; ix <= ix1; ix++)
                {
                    double cx = ix + 0.5, cy = iy + 0.5;
                    byte coverage = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        if (Inside(points, cx + Pixel.subPxlX[j], cy + Pixel.subPxlY[j]))
                            coverage |= Pixel.covMask[j];
                    }
                    if (coverage == 0)
                        continue;
                    float k = (float)Math.Max(0, Math.Min(1, shadeAt(cx, cy)));
                    pixels.CoverBy(ix, iy, a, r * k, g * k, b * k, coverage);
                }
            }
        }

        /// <summary>
        /// Inside a convex polygon of either winding: on the same side of every edge. Points on an
        /// edge count as inside.
        /// </summary>
        private static bool Inside(Point[] points, double x, double y)
        {
            int n = points.Length;
            int sign = 0;
            for (int i = 0; i < n; i++)
            {
                Point p = points[i];
                Point q = points[(i + 1) % n];
                double cross = (q.X - p.X) * (y - p.Y) - (q.Y - p.Y) * (x - p.X);
                if (cross == 0)
                    continue;
                int s = cross > 0 ? 1 : -1;
                if (sign == 0)
                    sign = s;
                else if (s != sign)
                    return false;
            }
            return sign != 0;
        }
    }
}
