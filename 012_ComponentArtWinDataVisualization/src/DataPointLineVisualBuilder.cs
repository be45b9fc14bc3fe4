/*
 * Builds a small square hit-test area for a line data point, centred at the middle of its x range
 * and at its Y1 value.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
namespace ComponentArt.Win.DataVisualization.Charting
{
	internal class DataPointLineVisualBuilder : DataPointBarVisualBuilder
	{
		public DataPointLineVisualBuilder(DataPoint dataPoint) : base(dataPoint) { }

		internal override MultiPolygon HitTestPolygon()
		{
			SinglePolygon hitTestPolygon = new SinglePolygon();

			double z0 = Series.Z0;

			ChartCoordinatesMapping mapping = CoordinateSystem;

			Point p = mapping.Logical2Device((DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.Y1Logical, z0);

			// Half the square's side is capped at 5. A 30-unit gap between X0Target and X1Target
			// gives a 10-by-10 square; a 4-unit gap gives a 4-by-4 one.
			double width = Math.Min(5, Math.Abs(DataPoint.X1Target - DataPoint.X0Target) * 0.5);

			hitTestPolygon.Add(new Point(p.X - width, p.Y - width));
			hitTestPolygon.Add(new Point(p.X - width, p.Y + width));
			hitTestPolygon.Add(new Point(p.X + width, p.Y + width));
			hitTestPolygon.Add(new Point(p.X + width, p.Y - width));

			return new MultiPolygon(hitTestPolygon);
		}
	}
}
