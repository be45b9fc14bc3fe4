/*
 * Converts radar line points to device coordinates in the same way as the radar area builder. The
 * anchor is taken at the middle of the X range at Y1, a 10-unit square around it serves as the hit
 * area, and relative positions are interpolated inside the point's logical X and Y bounds.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointRadarLineVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointRadarLineVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            Point p = Series.CoordinatesMapping.Logical2Radar((DataPoint.X0Logical + DataPoint.X1Logical) / 2, DataPoint.Y1Logical);
            p = this.Series.CoordinatesMapping.Target2Device(p);

            SinglePolygon sPol = new SinglePolygon();
            // The square's half-width is 5, so it spans 10 device units.
            double s = 5;
            sPol.Add(new Point(p.X - s, p.Y - s));
            sPol.Add(new Point(p.X - s, p.Y + s));
            sPol.Add(new Point(p.X + s, p.Y + s));
            sPol.Add(new Point(p.X + s, p.Y - s));
            return new MultiPolygon(sPol);
        }
        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            ChartCoordinatesMapping cmp = this.Series.CoordinatesMapping;

            // At relative 0 the value is X0Logical or Y0Logical, and at relative 1 it is X1Logical
            // or Y1Logical; values outside 0 to 1 extrapolate. The z argument is ignored.
            double x = xRelative * DataPoint.X1Logical + (1 - xRelative) * DataPoint.X0Logical;
            double y = yRelative * DataPoint.Y1Logical + (1 - yRelative) * DataPoint.Y0Logical;
            return cmp.Target2Device(cmp.Logical2Radar(x, y));
        }


    }
}
