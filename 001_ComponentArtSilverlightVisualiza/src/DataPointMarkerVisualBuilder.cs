/*
 * Draws a data point as a Marker at the midpoint of its X0 and X1 logical positions, at its
 * logical Y on the series Z0 plane. The marker is styled from the point's actual marker settings,
 * and the same centre drives the hit-test ellipse.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	class DataPointMarkerVisualBuilder : DataPointBarVisualBuilder
	{
		internal DataPointMarkerVisualBuilder(DataPoint dataPoint) :
			base(dataPoint)
		{
		}

		internal override void PrepareForBuilding()
		{
			base.PrepareForBuilding();
		}

		internal override void BuildMainVisual()
		{
			SetMainVisual(BuildMarker());
		}

		internal Marker BuildMarker()
		{
			CoordinateSystem cs = DataPoint.Chart.Coordinates;
			Point p = cs.Logical2Device(
				(DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.YLogical, Series.Z0);

			Marker marker = new Marker();
			marker.Style = DataPoint.ActualMarkerStyle;			
			double size = DataPoint.ActualMarkerSize;
			marker.Width = size;
			marker.Height = size;
			marker.Fill = DataPoint.ActualMarkerFill;
			marker.Stroke = DataPoint.ActualMarkerStroke;
			marker.StrokeThickness = DataPoint.ActualMarkerStrokeThickness;
			
			marker.SetValue(Canvas.LeftProperty, p.X);
			marker.SetValue(Canvas.TopProperty, p.Y);

            // Gives bindings inside the marker access to the data point.
            marker.DataContext = new DataPointContext(DataPoint);

			return marker;
		}

		internal override MultiPolygon HitTestPolygon()
		{
			CoordinateSystem cs = DataPoint.Chart.Coordinates;
			Point p = cs.Logical2Device(
				(DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.YLogical, Series.Z0);

            // The hit area is an ellipse 4 larger than the marker, so a size-8 marker is hit
            // within a 12 by 12 ellipse around the same point.
            double size = DataPoint.ActualMarkerSize + 4.0;
			return new MultiPolygon(SinglePolygon.CreateEllipse(p.X, p.Y, size, size));
		}

		internal override Shape GetBoundaryShape()
		{
			CoordinateSystem cs = DataPoint.Chart.Coordinates;
			Point p = cs.Logical2Device(
				(DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.YLogical, Series.Z0);

			Rectangle rect = new Rectangle();
            // A square 4 larger than the marker, centered on the origin rather than on the device
            // point.
            double size = DataPoint.ActualMarkerSize + 4.0;
            rect.Width = size;
            rect.Height = size;
			rect.SetValue(Canvas.LeftProperty, -size / 2.0);
			rect.SetValue(Canvas.TopProperty, -size / 2.0);
			return rect;
		}

        /// <summary>
        /// Any yRelative is replaced by 1.0 before the base bar mapping, so only xRelative and
        /// zTarget affect the result.
        /// </summary>
        internal override Point Relative2Device(double xRelative, double yRelative, double zTarget)
        {
            return base.Relative2Device(xRelative, 1.0, zTarget);
        }
	}
}
