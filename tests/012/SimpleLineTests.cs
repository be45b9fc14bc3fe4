/*
 * Builds SimpleLine chains from flat coordinate lists and checks cropping at a horizontal or
 * vertical boundary, smoothing, closing an area between two bounds, and the polygon hit test. Each
 * SimpleLine is a node with x, y, a smooth flag and next. Count and LastPoint walk that chain.
 */
using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The point lists that area, line and radar series are drawn from.
    public class SimpleLineTests
    {
        /// <summary>
        /// Takes x, y pairs: the first pair becomes the head node and each later pair is appended,
        /// so the list needs an even number of values.
        /// </summary>
        private static SimpleLine Line(params double[] xy)
        {
            SimpleLine line = new SimpleLine(xy[0], xy[1]);
            for (int i = 2; i < xy.Length; i += 2)
            {
                line.Append(xy[i], xy[i + 1]);
            }
            return line;
        }

        [Fact]
        public void CropLineAtY_SplitsAtTheCrossingsAndKeepsThePartsBelow()
        {
            // Up over the boundary 5 and back down: two pieces, each ending on the boundary.
            SimpleLineCollection pieces = new SimpleLineCollection(Line(0, 0, 10, 10, 20, 0)).CropLineAtY(5, true);
            // (0,0)-(10,10)-(20,0) crosses y = 5 at x = 5 and x = 15. Keeping the parts below
            // leaves (0,0)-(5,5) and a piece from (15,5) to (20,0).
            Assert.Equal(2, pieces.Count);
            Assert.Equal(2, pieces[0].Count);
            Assert.Equal(5.0, pieces[0].LastPoint().x);
            Assert.Equal(5.0, pieces[0].LastPoint().y);
            Assert.Equal(15.0, pieces[1].x);
            Assert.Equal(20.0, pieces[1].LastPoint().x);
        }

        [Fact]
        public void CropLineAtX_KeepsThePartAtOrAboveTheBoundary()
        {
            // false keeps x at or above 15. The falling edge meets x = 15 at y = 5, so one piece
            // runs from (15,5) to (20,0).
            SimpleLineCollection pieces = new SimpleLineCollection(Line(0, 0, 10, 10, 20, 0)).CropLineAtX(15, false);
            Assert.Single(pieces);
            Assert.Equal(15.0, pieces[0].x);
            Assert.Equal(5.0, pieces[0].y);
            Assert.Equal(20.0, pieces[0].LastPoint().x);
        }

        [Fact]
        public void SmoothFunctionLine_PassesThroughThePointsAndNeverTurnsBackInX()
        {
            SimpleLine smooth = Line(0, 0, 1, 2, 3, 1).SmoothFunctionLine(false);
            // Each of the two segments adds NumberOfSmoothingSteps points after the first point,
            // giving 1 + 2 * steps.
            Assert.Equal(1 + 2 * SimpleLine.NumberOfSmoothingSteps, smooth.Count);
            double lastX = double.MinValue;
            int i = 0;
            for (SimpleLine p = smooth; p != null; p = p.next, i++)
            {
                // x must rise strictly at every node, so the curve never turns back between
                // points.
                Assert.True(p.x > lastX);
                lastX = p.x;
                // One segment's worth of steps after the start is the original middle point (1,2),
                // so the curve passes through it.
                if (i == SimpleLine.NumberOfSmoothingSteps)
                {
                    Assert.Equal(1.0, p.x, 9);
                    Assert.Equal(2.0, p.y, 9);
                }
            }
            // Only interior nodes carry the smooth flag; the first and last nodes keep it off.
            Assert.False(smooth.smooth);
            Assert.False(smooth.LastPoint().smooth);
            Assert.True(smooth.next.smooth);
        }

        [Fact]
        public void CreateFromLowerAndUpperBounds_MakesOneClosedRing()
        {
            // The lower bound (0,0)-(10,0) and the upper bound (0,5)-(10,5) join into a single
            // closed ring of the four corners.
            SimpleLineCollection area = SimpleLineCollection.CreateFromLowerAndUpperBounds(Line(0, 0, 10, 0), Line(0, 5, 10, 5));
            Assert.Single(area);
            Assert.True(area[0].IsClosed());
            Assert.Equal(4, area[0].Count);
        }

        [Fact]
        public void SinglePolygon_PointAboveTheRightmostVertexIsOutside()
        {
            // The vertical through (10, 5) meets the triangle only at that vertex, where both right
            // edges end; the hit test counts both or neither.
            SinglePolygon triangle = new SinglePolygon() { new System.Windows.Point(0, 0), new System.Windows.Point(10, 5), new System.Windows.Point(0, 10) };
            Assert.False(triangle.HasInside(new System.Windows.Point(10, 0)));
            Assert.True(triangle.HasInside(new System.Windows.Point(5, 5)));
        }

        [Fact]
        public void SinglePolygon_CentreOfAStarWoundTwiceIsInside()
        {
            // A five-pointed star drawn in one stroke winds twice around its centre.
            SinglePolygon star = new SinglePolygon() { new System.Windows.Point(0, 10), new System.Windows.Point(6, -8), new System.Windows.Point(-10, 3), new System.Windows.Point(10, 3), new System.Windows.Point(-6, -8) };
            // The centre lies inside two turns of the stroke; counting windings, it is inside, as
            // a point in one of the arms is.
            Assert.True(star.HasInside(new System.Windows.Point(0, 0)));
            Assert.True(star.HasInside(new System.Windows.Point(0, 5)));
            // A point well to the right of every vertex is outside.
            Assert.False(star.HasInside(new System.Windows.Point(20, 0)));
        }
    }
}
