/*
 * Gives each area-series data point a hit-test region that reaches halfway toward its neighbours
 * along both the base and the top of the area. Corners are mapped from logical values to target
 * coordinates, and midpoints are taken there. The polygon is then projected to device coordinates
 * at the series front depth Z0.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointAreaVisualBuilder : DataPointBarVisualBuilder
    {
        public DataPointAreaVisualBuilder(DataPoint dataPoint) 
            : base(dataPoint)
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            SinglePolygon hitTestPolygon = new SinglePolygon();

            double z0 = Series.Z0;

            ChartCoordinatesMapping c = CoordinateSystem;

            int index = DataPoint.Index;

            Collection<Point> targetPoints = new Collection<Point>();

            Point p0 = c.Logical2Target(DataPoint.XLogical, DataPoint.Y0Logical);
            Point p1 = c.Logical2Target(DataPoint.XLogical, DataPoint.Y1Logical);

            targetPoints.Add(p0);

            // With a predecessor, midpoints toward its base and then its top are added, so the
            // outline runs from p0 back to p1 without crossing itself. The first point (index 0)
            // skips this, and its region starts at its own vertical edge.
            if (index > 0)
            {
                DataPoint previousDataPoint = DataPoint.Series.DataPoints[index - 1];
                Point p2 = c.Logical2Target(previousDataPoint.XLogical, previousDataPoint.Y0Logical);
                targetPoints.Add(new Point((p2.X + p0.X) * .5, (p2.Y + p0.Y) * .5));

                p2 = c.Logical2Target(previousDataPoint.XLogical, previousDataPoint.Y1Logical);
                targetPoints.Add(new Point((p2.X + p1.X) * .5, (p2.Y + p1.Y) * .5));
            }

            targetPoints.Add(p1);

            // The last point has no successor, so its region ends at its own edge. A single-point
            // series yields only p0 and p1, a two-vertex polygon.
            if (index < Series.DataPoints.Count - 1)
            {
                DataPoint nextDataPoint = DataPoint.Series.DataPoints[index + 1];
                Point p2 = c.Logical2Target(nextDataPoint.XLogical, nextDataPoint.Y1Logical);
                targetPoints.Add(new Point((p2.X + p1.X) * .5, (p2.Y + p1.Y) * .5));

                p2 = c.Logical2Target(nextDataPoint.XLogical, nextDataPoint.Y0Logical);
                targetPoints.Add(new Point((p2.X + p0.X) * .5, (p2.Y + p0.Y) * .5));
            }


            // Every vertex is projected at the same depth z0, so the region lies on the series'
            // front plane.
            for (int i = 0; i < targetPoints.Count; i++)
            {
                hitTestPolygon.Add(c.Target2Device(targetPoints[i], z0));
            }

            return new MultiPolygon(hitTestPolygon);
        }
    }
}
