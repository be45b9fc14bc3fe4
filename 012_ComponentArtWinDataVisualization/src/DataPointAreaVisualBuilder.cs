/*
 * Builds the hit-test outline for one area-chart data point. The outline runs from the point's own
 * lower and upper values halfway toward each neighbour, so the outlines of adjacent points meet at
 * shared midpoints and together cover the area without gaps. Positions are mapped from logical to
 * target space, midpoints are taken there, and each vertex is then projected to device space.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// The visual builder for an area data point.
    /// </summary>
    internal class DataPointAreaVisualBuilder : DataPointBarVisualBuilder
    {
        /// <summary>
        /// Initializes a new instance of the DataPointAreaVisualBuilder class.
        /// </summary>
        /// <param name="dataPoint">The data point for which this builder is built.</param>
        public DataPointAreaVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        /// <summary>
        /// Vertices go in one loop: own lower point, midpoints toward the previous lower and upper
        /// points, own upper point, then midpoints toward the next upper and lower points. The
        /// first point has no left pair and the last has no right pair, so a one-point series gives
        /// only two vertices.
        /// </summary>
        internal override MultiPolygon HitTestPolygon()
        {
            SinglePolygon polygon = new SinglePolygon();

            double z = Series.Z0;

            ChartCoordinatesMapping mapping = CoordinateSystem;

            int index = DataPoint.Index;

            // calculate vertices
            Collection<Point> points = new Collection<Point>();

            Point point = mapping.Logical2Target(DataPoint.XLogical, DataPoint.Y0Logical);
            Point point2 = mapping.Logical2Target(DataPoint.XLogical, DataPoint.Y1Logical);

            points.Add(point);
            if (index > 0)
            {
                DataPoint dp = DataPoint.Series.DataPoints[index - 1];
                Point newPoint = mapping.Logical2Target(dp.XLogical, dp.Y0Logical);
                // Midpoint in target space, e.g. a previous lower point at (10, 40) and an own
                // lower point at (30, 60) give (20, 50).
                points.Add(new Point((newPoint.X + point.X) * 0.5, (newPoint.Y + point.Y) * 0.5));

                newPoint = mapping.Logical2Target(dp.XLogical, dp.Y1Logical);
                points.Add(new Point((newPoint.X + point2.X) * 0.5, (newPoint.Y + point2.Y) * 0.5));
            }
            points.Add(point2);
            if (index < Series.DataPoints.Count - 1)
            {
                DataPoint dp = DataPoint.Series.DataPoints[index + 1];
                Point newPoint = mapping.Logical2Target(dp.XLogical, dp.Y1Logical);
                points.Add(new Point((newPoint.X + point2.X) * 0.5, (newPoint.Y + point2.Y) * 0.5));

                newPoint = mapping.Logical2Target(dp.XLogical, dp.Y0Logical);
                points.Add(new Point((newPoint.X + point.X) * 0.5, (newPoint.Y + point.Y) * 0.5));
            }

            // build the polygon.
            for (int i = 0; i < points.Count; i++)
            {
                // Every vertex is projected at the same depth, Series.Z0.
                polygon.Add(mapping.Target2Device(points[i], z));
            }

            return new MultiPolygon(polygon);
        }
    }
}
