/*
 * Base for financial point builders: it skips points flagged ToSkip and supplies the shared
 * hit-test area and relative mapping, while subclasses draw the visual itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	class DataPointFinancialVisualBuilder : DataPointVisualBuilder
	{
		internal DataPointFinancialVisualBuilder(DataPoint dataPoint) :
			base(dataPoint)
		{
		}
        internal override ChartVisual BuildVisual()
        {
            if (DataPoint.ToSkip)
            {
                return null;
            }
            return base.BuildVisual();
        }
        internal override void BuildMainVisual()
        {
        }

        /// <summary>
        /// X is the point's device X. yRelative 0 gives the low and 1 the high, so 0.5 with low 200
        /// and high 100 gives 150.
        /// </summary>
        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            double x = DataPoint.XDevice;
            double y = yRelative * DataPoint.YHighDevice + (1.0 - yRelative) * DataPoint.YLowDevice;
            return new Point(x, y);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            // A rectangle as wide as the financial point width, spanning low to high; the first
            // corner is repeated to close the ring.
            double hw = Series.FinancialDataPointWidth * 0.5;
            SinglePolygon pol = new SinglePolygon();
            pol.Add(new Point(DataPoint.XDevice - hw, DataPoint.YLowDevice));
            pol.Add(new Point(DataPoint.XDevice - hw, DataPoint.YHighDevice));
            pol.Add(new Point(DataPoint.XDevice + hw, DataPoint.YHighDevice));
            pol.Add(new Point(DataPoint.XDevice + hw, DataPoint.YLowDevice));
            pol.Add(new Point(DataPoint.XDevice - hw, DataPoint.YLowDevice));
            return new MultiPolygon(pol);
        }
	}
}
