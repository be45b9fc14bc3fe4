/*
 * Base for the candlestick and open-high-low-close builders. It skips points flagged ToSkip, draws
 * nothing itself, maps relative positions onto the point's low-to-high device span, and hit-tests
 * a rectangle of the series' financial width around the point.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// The base class for the financial visual builders (High-Low-Open-Close and candlestick).
    /// </summary>
    internal class DataPointFinancialVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointFinancialVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override ChartVisual BuildVisual(ChartVisual cv)
        {
            // Skipped points produce no visual at all, so the base builder is never called for
            // them.
            return DataPoint.ToSkip ? null : base.BuildVisual(cv);
        }

        internal override void BuildMainVisual()
        {
        }

        /// <summary>
        /// The x and z inputs are ignored and x is always XDevice. A yRelative of 0 gives
        /// YLowDevice, 1 gives YHighDevice, and 0.5 gives the midpoint.
        /// </summary>
        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            return new Point(DataPoint.XDevice, yRelative * DataPoint.YHighDevice + (1.0 - yRelative) * DataPoint.YLowDevice);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            double halfWidth = Series.FinancialDataPointWidth * 0.5;
            // Five vertices, with the first repeated to close the rectangle.
            return new MultiPolygon(
                new SinglePolygon()
                {
                    new Point(DataPoint.XDevice - halfWidth, DataPoint.YLowDevice),
                    new Point(DataPoint.XDevice - halfWidth, DataPoint.YHighDevice),
                    new Point(DataPoint.XDevice + halfWidth, DataPoint.YHighDevice),
                    new Point(DataPoint.XDevice + halfWidth, DataPoint.YLowDevice),
                    new Point(DataPoint.XDevice - halfWidth, DataPoint.YLowDevice)
                });
        }
    }
}
