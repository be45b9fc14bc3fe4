/*
 * A line as a linked list of points in target coordinates. Each node is a point; the node a line
 * is held by is its first point. A line is open (the last node's next is null) or a ring (the last
 * node's next is the first), as CreateFromLowerAndUpperBounds and CreateThickLine make it. A node
 * marked smooth lies inside a smoothed curve, so shading averages the normals of the segments on
 * both sides of it. Append is called on the first node and adds a point at the end.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class SimpleLine
    {
        internal double x;
        internal double y;
        internal SimpleLine next;
        internal bool smooth;

        /// <summary>
        /// Last node of the line; kept on the first node so that Append does not walk the list.
        /// </summary>
        private SimpleLine tail;

        internal SimpleLine()
        {
            tail = this;
        }

        internal SimpleLine(double x, double y)
            : this()
        {
            this.x = x;
            this.y = y;
        }

        internal void Append(double x, double y)
        {
            Append(x, y, false);
        }

        internal void Append(double x, double y, bool smooth)
        {
            SimpleLine node = new SimpleLine(x, y) { smooth = smooth };
            SimpleLine last = LastPoint();
            node.next = last.next;
            last.next = node;
            tail = node;
        }

        /// <summary>
        /// The last node: the one before the first in a ring, the one without next otherwise.
        /// </summary>
        internal SimpleLine LastPoint()
        {
            if (tail != null && (tail.next == null || tail.next == this))
            {
                return tail;
            }
            SimpleLine p = this;
            while (p.next != null && p.next != this)
            {
                p = p.next;
            }
            tail = p;
            return p;
        }

        /// <summary>
        /// True for a ring, and for an open line that ends where it starts (a radar line after
        /// its first point is appended again).
        /// </summary>
        internal bool IsClosed()
        {
            SimpleLine last = LastPoint();
            if (last.next == this)
            {
                return true;
            }
            return last != this && last.x == x && last.y == y;
        }

        internal int Count
        {
            get
            {
                int n = 0;
                SimpleLine p = this;
                do
                {
                    n++;
                    p = p.next;
                } while (p != null && p != this);
                return n;
            }
        }

        /// <summary>
        /// Unit normal of the segment from this point to the next, the segment direction turned by
        /// 90 degrees counterclockwise: a segment going in +x has the normal (0, 1). A last point
        /// of an open line has no segment and gives (0, 0).
        /// </summary>
        internal SizeF NormalToSegment()
        {
            if (next == null)
            {
                return new SizeF(0, 0);
            }
            return new SizeF(next.x - x, next.y - y).Unit.Norm;
        }

        /// <summary>
        /// Normal at the next point, averaged over the segments before and after it; at the end of
        /// an open line it is the normal of the last segment.
        /// </summary>
        internal SizeF SmoothNormalToNextPoint()
        {
            SizeF n0 = NormalToSegment();
            if (next == null || next.next == null)
            {
                return n0;
            }
            return (n0 + next.NormalToSegment()).Unit;
        }

        /// <summary>
        /// Returns a smoothed copy through the same points, NumberOfSmoothingSteps points per
        /// segment. An open line is smoothed as a function of x: x runs straight along each segment
        /// and y follows a cubic whose slope at each point is that of the line between the two
        /// neighbouring points (one-sided at the ends), so the curve never turns back in x. A
        /// closed line (radar) is smoothed in both coordinates with the neighbours taken around
        /// the ring, up to the point before the first, which the caller appends to close it. Every
        /// point but the two ends of an open line is marked smooth.
        /// </summary>
        internal SimpleLine SmoothFunctionLine(bool closed)
        {
            int n = Count;
            double[] px = new double[n];
            double[] py = new double[n];
            SimpleLine p = this;
            for (int i = 0; i < n; i++)
            {
                px[i] = p.x;
                py[i] = p.y;
                p = p.next;
            }
            if (n < 3)
            {
                return Copy();
            }

            SimpleLine result = new SimpleLine(px[0], py[0]) { smooth = closed };
            int segments = closed ? n : n - 1;
            for (int i = 0; i < segments; i++)
            {
                int i1 = (i + 1) % n;
                for (int k = 1; k <= NumberOfSmoothingSteps; k++)
                {
                    double t = (double)k / NumberOfSmoothingSteps;
                    double sx, sy;
                    if (closed)
                    {
                        int i0 = (i - 1 + n) % n;
                        int i2 = (i + 2) % n;
                        sx = CatmullRom(px[i0], px[i], px[i1], px[i2], t);
                        sy = CatmullRom(py[i0], py[i], py[i1], py[i2], t);
                    }
                    else
                    {
                        double dx = px[i1] - px[i];
                        sx = px[i] + t * dx;
                        sy = Hermite(py[i], py[i1], Slope(px, py, i) * dx, Slope(px, py, i1) * dx, t);
                    }
                    bool end = !closed && i1 == n - 1 && k == NumberOfSmoothingSteps;
                    if (closed && i1 == 0 && k == NumberOfSmoothingSteps)
                    {
                        break;
                    }
                    result.Append(sx, sy, !end);
                }
            }
            return result;
        }

        internal const int NumberOfSmoothingSteps = 8;

        private static double Slope(double[] px, double[] py, int i)
        {
            int n = px.Length;
            int a = Math.Max(0, i - 1);
            int b = Math.Min(n - 1, i + 1);
            double dx = px[b] - px[a];
            return dx == 0 ? 0 : (py[b] - py[a]) / dx;
        }

        private static double Hermite(double y0, double y1, double m0, double m1, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * y0 + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * y1 + (t3 - t2) * m1;
        }

        private static double CatmullRom(double v0, double v1, double v2, double v3, double t)
        {
            return Hermite(v1, v2, 0.5 * (v2 - v0), 0.5 * (v3 - v1), t);
        }

        /// <summary>
        /// A ring around this line at half the thickness on each side: the points moved along
        /// their normals one way, then back along the other side. A closed line uses the normals
        /// around the ring.
        /// </summary>
        internal SimpleLine CreateThickLine(double thickness)
        {
            double h = thickness / 2;
            bool ring = LastPoint().next == this;
            SimpleLine upper = null;
            SimpleLine lower = null;
            SimpleLine before = ring ? LastPoint() : null;
            SimpleLine p = this;
            do
            {
                SizeF n;
                if (before != null && p.next != null)
                    n = before.SmoothNormalToNextPoint();
                else if (p.next != null)
                    n = p.NormalToSegment();
                else if (before != null)
                    n = before.NormalToSegment();
                else
                    n = new SizeF(0, 0);
                if (upper == null)
                {
                    upper = new SimpleLine(p.x + h * n.X, p.y + h * n.Y);
                    lower = new SimpleLine(p.x - h * n.X, p.y - h * n.Y);
                }
                else
                {
                    upper.Append(p.x + h * n.X, p.y + h * n.Y);
                    lower.Append(p.x - h * n.X, p.y - h * n.Y);
                }
                before = p;
                p = p.next;
            } while (p != null && p != this);
            return SimpleLineCollection.CreateFromLowerAndUpperBounds(lower, upper)[0];
        }

        /// <summary>
        /// An open copy of the points in order; a ring is copied from its first point round to its
        /// last.
        /// </summary>
        internal SimpleLine Copy()
        {
            SimpleLine result = new SimpleLine(x, y) { smooth = smooth };
            for (SimpleLine p = next; p != null && p != this; p = p.next)
            {
                result.Append(p.x, p.y, p.smooth);
            }
            return result;
        }
    }
}
