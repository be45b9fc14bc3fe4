/*
 * SinglePolygon is a closed polygon stored as its vertex list, with the last vertex joined back to
 * the first. It can be built as an ellipse approximation or from a SimpleLine chain. It can test
 * whether it contains a point, be drawn as a closed path figure, and be turned into a SimpleLine
 * for MultiPolygon's thickening.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace ComponentArt.Silverlight.Visualization.Charting
{
    // All polygons are closed
    internal class SinglePolygon : Collection<Point>
    {
        // Creates an approximation of an ellipse.
        internal static SinglePolygon CreateEllipse(double xCenter, double yCenter, double width, double height)
        {
            int endPoints = Utils.NumberOfApproximationPoints(Math.Max(width, height), 360);
            // Vertices are spaced evenly by angle. With 4 vertices, delta is π/2 and the points
            // are (xCenter+R, yCenter), (xCenter, yCenter+H), (xCenter-R, yCenter), (xCenter,
            // yCenter-H).
            endPoints = Math.Max(4, endPoints);
            double delta = 2 * Math.PI / endPoints;
            double R = width * 0.5;
            double H = height * 0.5;
            SinglePolygon sPol = new SinglePolygon();
            for (int i = 0; i < endPoints; i++)
                sPol.Add(new Point(xCenter + R * Math.Cos(i * delta), yCenter + H * Math.Sin(i * delta)));
            return sPol;
        }

        // Returns true if the signed count of ray intersections is nonzero.
        internal bool HasInside(Point p)
        {
            // Build Right-hand ray and count intersections
            int k = 0;
            double x = p.X;
            double y = p.Y;
            // Main count of intersections of the ray with shape segments 
            for (int i = 0; i < Count; i++)
            {

                // ni wraps to 0 at the last vertex, which closes the polygon.
                int ni = (i + 1) % Count;
                double x1, x2, y1, y2, yi;
                x1 = this[i].X;
                y1 = this[i].Y;
                x2 = this[ni].X;
                y2 = this[ni].Y;

                // Counts edges that span x and cross it at a larger Y than p: edges heading toward
                // smaller X add one, and edges heading toward larger X subtract one. Half-open
                // spans keep a shared vertex from counting twice, and vertical edges match neither
                // branch, so the slope never divides by zero. Example: for the square (0,0),
                // (2,0), (2,2), (0,2) and p (1,1), only the edge (2,2) to (0,2) counts, so k is 1.
                if (x2 < x && x <= x1)
                {
                    yi = y1 + (y2 - y1) / (x2 - x1) * (x - x1);
                    if (yi > p.Y)
                        k++;
                }
                else
                    if (x1 < x && x <= x2)
                    {
                        var yn = y1 + (y2 - y1) / (x2 - x1) * (x - x1);
                        if (yn > y)
                            k--;
                    }
            }
            // Either vertex order works, and a point wound around twice (k = 2) counts as
            // inside.
            return k != 0;
        }

        internal Geometry GetGeometry()
        {
            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(GetPathFigure());
            return pg;
        }

        internal PathFigure GetPathFigure()
        {
            PathFigure pf = new PathFigure();
            // With zero or one vertex, the figure is returned with no start point and no segments.
            if (Count <= 1) return pf;
            pf.StartPoint = this[0];
            for (int i = 1; i < Count; i++)
            {
                LineSegment seg = new LineSegment();
                seg.Point = this[i];
                pf.Segments.Add(seg);
            }
            pf.IsClosed = true;
            return pf;
        }

        internal SimpleLine ConvertToSimpleLine()
        {
            if (Count == 0)
                return new SimpleLine();
            SimpleLine sl;
            int i;
            sl = new SimpleLine(this[0].X, this[0].Y);
            for (i = 1; i < Count; i++)
                sl.Append(this[i].X, this[i].Y);
            return sl;
        }
        /// <summary>
        /// Follows next links from SL until it reaches null or returns to SL, so both open and
        /// circular chains end; SL itself must not be null.
        /// </summary>
        internal static SinglePolygon GetFromSimpleLine(SimpleLine SL)
        {
            SinglePolygon sPol = new SinglePolygon();
            SimpleLine cur = SL;
            do
            {
                sPol.Add(new Point(cur.x, cur.y));
                cur = cur.next;
            } while (cur != null && cur != SL);
            return sPol;
        }
    }
}
