/*
 * Provides the shared behaviour of the financial point builders, whose subclasses override
 * BuildMainVisual. A point flagged ToSkip produces no visual. Relative coordinates map onto the
 * vertical line between the low and high device values. Hit testing uses a rectangle whose width
 * is the series' financial point width and which spans from low to high.
 */
using System.Windows.Controls;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointFinancialVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointFinancialVisualBuilder(DataPoint dataPoint) : base(dataPoint) { }

        internal override ChartVisual BuildVisual(ChartVisual cv)
        {
            if (!DataPoint.ToSkip)
            {
                return base.BuildVisual(cv);
            }
            else
            {
                // Returning null instead of a visual lets skipped points drop out without building
                // anything.
                return null;
            }
        }

        internal override void BuildMainVisual() { }

        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            // The x and z arguments are ignored, and y is interpolated linearly from low (0) to
            // high (1). For example, low 200, high 100 and yRelative 0.25 give 0.25·100 + 0.75·200
            // = 175.
            return new Point(DataPoint.XDevice, yRelative * DataPoint.YHighDevice + (1 - yRelative) * DataPoint.YLowDevice);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            double dx = Series.FinancialDataPointWidth * 0.5;

            // The outline repeats its first corner at the end to close the rectangle, which is
            // centred on XDevice with a half-width of dx.
            return new MultiPolygon(new SinglePolygon() {
                    new Point(DataPoint.XDevice - dx, DataPoint.YLowDevice),  
                    new Point(DataPoint.XDevice - dx, DataPoint.YHighDevice), 
                    new Point(DataPoint.XDevice + dx, DataPoint.YHighDevice),
                    new Point(DataPoint.XDevice + dx, DataPoint.YLowDevice),
                    new Point(DataPoint.XDevice - dx, DataPoint.YLowDevice)      
                }
            );
        }
    }
}
