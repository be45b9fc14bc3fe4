/*
 * Gives each line-series data point a small square hit-test region centred where the line passes
 * through the point's value, at the series front depth.
 */
using System.Windows;
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointLineVisualBuilder : DataPointBarVisualBuilder 
    {
        public DataPointLineVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            SinglePolygon hitTestPolygon = new SinglePolygon();

            double z0 = Series.Z0;

            ChartCoordinatesMapping c = CoordinateSystem;

            Point p1 = c.Logical2Device((DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.Y1Logical, z0);
            
            // The half-side r is capped at 5 and at half the point's target width. Width 6 gives
            // r=3 and a 6x6 square, while width 40 gives r=5. r is measured in target units but
            // applied to device coordinates.
            double r = Math.Min(5, Math.Abs(DataPoint.X1Target - DataPoint.X0Target) * 0.5);

            hitTestPolygon.Add(new Point(p1.X - r, p1.Y - r));
            hitTestPolygon.Add(new Point(p1.X - r, p1.Y + r));
            hitTestPolygon.Add(new Point(p1.X + r, p1.Y + r));
            hitTestPolygon.Add(new Point(p1.X + r, p1.Y - r));

            return new MultiPolygon(hitTestPolygon);
        }
    }
}
