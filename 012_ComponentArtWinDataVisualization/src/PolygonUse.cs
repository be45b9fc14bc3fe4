/*
 * Holds point-list polygons used for hit testing and geometry. A polygon can be built as an
 * approximated ellipse or read back from a linked SimpleLine chain. It can test whether a point is
 * inside, by winding number, and be turned into a closed WPF path figure. MultiPolygon groups
 * several polygons: a point is inside if any member contains it, and thickening or geometry
 * conversion handles each member in turn.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
namespace ComponentArt.Win.DataVisualization.Charting
{
    class SinglePolygon : Collection<Point>
    {
        internal static SinglePolygon CreateEllipse(double xCenter, double yCenter, double width, double height)
        {
            // how many segments?
            int n = Utils.NumberOfApproximationPoints(Math.Max(width, height), 360);
            // At least four vertices are used even for tiny sizes. Points run at equal angles from
            // angle 0, which is the rightmost point.
            n = Math.Max(4, n);
            double step = 2 * Math.PI / n;
            double radiusX = width / 2;
            double radiusY = height / 2;
            SinglePolygon res = new SinglePolygon();
            for (int i = 0; i < n; i++)
                res.Add(new Point(xCenter + radiusX * Math.Cos(i * step), yCenter + radiusY * Math.Sin(i * step)));
            return res;
        }

        internal bool HasInside(Point p)
        {
            // Each edge crossed by the vertical ray from p towards larger Y adds or subtracts one,
            // depending on its direction.
            int w = 0;                          // w counts directed intersection points
            double x = p.X, y = p.Y;
            for (int i = 0; i < Count; i++)
            {
                int j = (i + 1) % Count;       // j is the next index - cyclic
                double x1i = this[i].X, y1i = this[i].Y;
                double x1j = this[j].X, y1j = this[j].Y;
                // The half-open interval counts a vertex shared by two edges only once. Vertical
                // edges match neither branch and are skipped, so the division below never has a
                // zero denominator.
                if (x1j < x && x <= x1i)
                {     // q is downward and maybe intersects ray from my point
                    double hitY = y1i + (y1j - y1i) / (x1j - x1i) * (x - x1i);
                    if (hitY > y)
                        w++;            // a downward crossing
                }
                else if (x1i < x && x <= x1j)
                {        // q is upward and may intersect the ray
                    double hitY = y1i + (y1j - y1i) / (x1j - x1i) * (x - x1i);
                    if (hitY > y)
                        w--;       // an upward intersection
                }
            }
            // The point is inside the polygon exactly when w is nonzero
            // When the point is right on the border use zero to have a representative answer
            return w != 0;
        }

        internal Geometry GetGeometry()
        {
            return new PathGeometry() { Figures = { this.GetPathFigure() } };
        }

        internal PathFigure GetPathFigure()
        {
            PathFigure pf = new PathFigure();
            // With zero or one point, an empty figure is returned, without a start point or
            // segments.
            if (Count <= 1)
                return pf;
            pf.StartPoint = this[0];
            for (int i = 1; i < Count; i++)
            {
                LineSegment ls = new LineSegment();
                ls.Point = this[i];
                pf.Segments.Add(ls);
            }
            // Closing the figure joins the last point back to the first, so the polygon's vertices
            // need no repeated endpoint.
            pf.IsClosed = true;
            return pf;
        }

        internal SimpleLine ConvertToSimpleLine()
        {
            // An empty polygon gives a default SimpleLine instead of reading this[0].
            if (Count == 0)
                return new SimpleLine();

            SimpleLine res;

            res = new SimpleLine(this[0].X, this[0].Y);
            for (int i = 1; i < Count; i++)
                res.Append(this[i].X, this[i].Y);
            return res;
        }

        internal static SinglePolygon GetFromSimpleLine(SimpleLine SL)
        {
            SinglePolygon sPol = new SinglePolygon();
            SimpleLine sl = SL;
            // The walk follows next links until the chain ends or comes back to its start, so both
            // open and cyclic chains terminate. The argument must not be null, because the first
            // node is read before any check.
            do
            {
                sPol.Add(new Point(sl.x, sl.y));
                sl = sl.next;
            } while (sl != null && sl != SL);
            return sPol;
        }
    }


    class MultiPolygon : Collection<SinglePolygon>
    {
        public MultiPolygon()
            : base()
        {
        }

        public MultiPolygon(SinglePolygon sPol)
            : this()
        {
            this.Add(sPol);
        }
        /// <summary>
        /// True as soon as any member contains the point; an empty MultiPolygon contains nothing.
        /// </summary>
        internal bool HasInside(Point p)
        {
            foreach (SinglePolygon pg in this)
                if (pg.HasInside(p))
                    return true;
            return false;
        }

        /// <summary>
        /// Each member is converted to a line, thickened, and converted back, so the result has one
        /// polygon for each input polygon, in the same order.
        /// </summary>
        internal MultiPolygon GetThickMultiPolygon(double thicknes)
        {
            MultiPolygon res = new MultiPolygon();
            foreach (SinglePolygon pg in this)
            {
                SimpleLine sl = pg.ConvertToSimpleLine();
                SimpleLine slt = sl.CreateThickLine(thicknes);
                SinglePolygon newSingle = SinglePolygon.GetFromSimpleLine(slt);
                res.Add(newSingle);
            }
            return res;
        }

        /// <summary>
        /// All members become figures of one PathGeometry, with no merging of overlaps.
        /// </summary>
        internal Geometry GetGeometry()
        {
            PathGeometry pg = new PathGeometry();
            foreach (SinglePolygon singlePolygon in this)
                pg.Figures.Add(singlePolygon.GetPathFigure());
            return pg;
        }

    }
}
