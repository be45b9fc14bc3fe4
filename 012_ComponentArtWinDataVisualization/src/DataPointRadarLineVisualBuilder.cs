/*
 * Maps one radar line data point to screen positions through Logical2Radar and then Target2Device
 * at depth 0. It gives a 10 by 10 hit square around the point's tip and interpolates relative
 * positions inside its logical box.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a line data point visual object used in Radar charts.
    /// </summary>
    internal class DataPointRadarLineVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointRadarLineVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            // The tip is taken at the middle of X0..X1 and at Y1, so hits are tested around the
            // drawn vertex.
            Point p = Series.CoordinatesMapping.Logical2Radar((DataPoint.X0Logical + DataPoint.X1Logical) / 2, DataPoint.Y1Logical);

            p = this.Series.CoordinatesMapping.Target2Device(p, 0);
            SinglePolygon polygonHitTest = new SinglePolygon();
            // With a half side of 5, a tip at (40, 60) gives a square from (35, 55) to (45, 65).
            double halfHeight = 5;
            polygonHitTest.Add(new Point(p.X - halfHeight, p.Y - halfHeight));
            polygonHitTest.Add(new Point(p.X - halfHeight, p.Y + halfHeight));
            polygonHitTest.Add(new Point(p.X + halfHeight, p.Y + halfHeight));
            polygonHitTest.Add(new Point(p.X + halfHeight, p.Y - halfHeight));
            return new MultiPolygon(polygonHitTest);
        }

        /// <summary>
        /// Relative 0 gives the X0/Y0 logical value and 1 gives X1/Y1; zRelative is ignored and
        /// depth is always 0.
        /// </summary>
        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            ChartCoordinatesMapping m_chartCoordinatesMapping = this.Series.CoordinatesMapping;

            double r = (xRelative * DataPoint.X1Logical + ((1 - xRelative) * DataPoint.X0Logical));
            double a = (yRelative * DataPoint.Y1Logical + ((1 - yRelative) * DataPoint.Y0Logical));

            return m_chartCoordinatesMapping.Target2Device(m_chartCoordinatesMapping.Logical2Radar(r, a),0);
        }

    }
}
