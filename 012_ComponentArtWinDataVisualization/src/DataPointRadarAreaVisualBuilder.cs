/*
 * Maps one radar area data point to screen positions. Logical X and Y values go through
 * Logical2Radar to radar coordinates, then through Target2Device at depth 0. HitTestPolygon turns
 * the point's outer tip into a small square for mouse hits. Relative2Device places positions given
 * relative to the point's logical box.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a an area data point visual object used in Radar Charts
    /// </summary>
    internal class DataPointRadarAreaVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointRadarAreaVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            // The tip sits at the middle of the X0..X1 span and at Y1, the point's upper value.
            Point p = Series.CoordinatesMapping.Logical2Radar((DataPoint.X0Logical + DataPoint.X1Logical) / 2, DataPoint.Y1Logical);

            p = this.Series.CoordinatesMapping.Target2Device(p, 0 );
            SinglePolygon polygonHitTest = new SinglePolygon();
            // A half side of 5 gives a 10 by 10 square: a tip mapped to (120, 80) yields corners
            // from (115, 75) to (125, 85).
            double halfHeight = 5;
            polygonHitTest.Add(new Point(p.X - halfHeight, p.Y - halfHeight));
            polygonHitTest.Add(new Point(p.X - halfHeight, p.Y + halfHeight));
            polygonHitTest.Add(new Point(p.X + halfHeight, p.Y + halfHeight));
            polygonHitTest.Add(new Point(p.X + halfHeight, p.Y - halfHeight));
            return new MultiPolygon(polygonHitTest);
        }

        /// <summary>
        /// xRelative blends X0Logical (at 0) to X1Logical (at 1), and yRelative blends Y0Logical to
        /// Y1Logical. With X0Logical 2, X1Logical 4 and xRelative 0.5, r is 3. zRelative is not
        /// used, and depth is always 0.
        /// </summary>
        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            ChartCoordinatesMapping m_chartCoordinatesMapping = this.Series.CoordinatesMapping;

            double r = (xRelative * DataPoint.X1Logical + ((1 - xRelative) * DataPoint.X0Logical));
            double a = (yRelative * DataPoint.Y1Logical + ((1 - yRelative) * DataPoint.Y0Logical));

            // Convert the radar coordinates to screen coordinates
            return m_chartCoordinatesMapping.Target2Device(m_chartCoordinatesMapping.Logical2Radar(r, a),0) ;

        }

    }
}
