/*
 * Maps radar-area data points to device coordinates by interpolating within the point's logical X
 * and Y bounds, converting through the radar mapping, and giving each point a small square hit
 * area.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointRadarAreaVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointRadarAreaVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        override internal MultiPolygon HitTestPolygon()
        {
            // The anchor is the middle of the point's X range at its Y1 value, taken first to
            // radar target space and then to the device.
            Point p = Series.CoordinatesMapping.Logical2Radar((DataPoint.X0Logical + DataPoint.X1Logical) / 2, DataPoint.Y1Logical);
            p = this.Series.CoordinatesMapping.Target2Device(p);

            SinglePolygon sPol = new SinglePolygon();
            // Gives a square 10 device units wide, centred on the anchor.
            double s = 5;
            sPol.Add(new Point(p.X - s, p.Y - s));
            sPol.Add(new Point(p.X - s, p.Y + s));
            sPol.Add(new Point(p.X + s, p.Y + s));
            sPol.Add(new Point(p.X + s, p.Y - s));
            return new MultiPolygon(sPol);
        }

        override internal Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            ChartCoordinatesMapping cmp = this.Series.CoordinatesMapping;

            // For example, with X0Logical 2, X1Logical 4 and xRelative 0.5, x is 3. The z argument
            // is not used.
            double x = xRelative * DataPoint.X1Logical + (1 - xRelative) * DataPoint.X0Logical;
            double y = yRelative * DataPoint.Y1Logical + (1 - yRelative) * DataPoint.Y0Logical;
            return cmp.Target2Device(cmp.Logical2Radar(x, y));
        }
    }
}
