/*
 * Draws a data point as a marker. The series' actual marker is sized, filled and stroked, then
 * placed on a Canvas at the point's device location. The same location drives the circular hit
 * area and the relative anchoring. GetDevicePoint chooses between the radar mapping and the plain
 * Cartesian mapping, so radar and non-radar series share this builder.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Media.Effects;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointMarkerVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointMarkerVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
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
            // The marker object is the data point's ActualMarker instance itself, so its
            // properties are set on that object and it is returned rather than copied.
            ChartCoordinatesMapping cmp = DataPoint.Chart.CoordinatesMapping;
            Point cDevice = GetDevicePoint();
            Marker marker = this.DataPoint.ActualMarker;
            double mSize = this.DataPoint.ActualMarkerSize;
            marker.Width = marker.Height = mSize;
            marker.UseHotSpot = true;
            marker.Fill = this.DataPoint.ActualMarkerFill;
            marker.Stroke = this.DataPoint.ActualMarkerStroke;
            marker.StrokeThickness = this.DataPoint.ActualMarkerStrokeThickness;
            // The device point is written straight to Canvas.Left and Canvas.Top, with no offset
            // applied here.
            marker.SetValue(Canvas.LeftProperty, cDevice.X);
            marker.SetValue(Canvas.TopProperty, cDevice.Y);
            marker.ScaleStrokeThickness = false;
            marker.DataContext = new DataPointContext(DataPoint);
            return marker;
        }

        internal override MultiPolygon HitTestPolygon()
        {
            Point p = GetDevicePoint();
            // The hit circle is 4 units wider than the marker. For example, a size-10 marker is
            // hit within a circle 14 across, centred on the point.
            double d = DataPoint.ActualMarkerSize + 4;
            return new MultiPolygon(SinglePolygon.CreateEllipse(p.X, p.Y, d, d));
        }

        /// <summary>
        /// Returns a rectangle - attach a marker to it to get its exact border
        /// </summary>
        /// <returns></returns>
        internal override System.Windows.Shapes.Shape GetBoundaryShape()
        {
            Point cDevice = GetDevicePoint();
            Rectangle r = new Rectangle();
            double d = DataPoint.ActualMarkerSize + 4;
            r.Width = d;
            r.Height = d;
            // The negative half offsets centre the square on the origin of whatever it is attached
            // to, not on the data point. For example, size 10 gives a 14-unit square at -7, -7.
            r.SetValue(Canvas.LeftProperty, -d / 2);
            r.SetValue(Canvas.TopProperty, -d / 2);
            return r;
        }

        private Point GetDevicePoint()
        {
            if (this.Series.CoordinatesMapping.IsRadar)
            {
                Point p = this.Series.CoordinatesMapping.Logical2Radar((DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.Y1Logical);
                // In the radar branch, Y is flipped against the mapping height to turn the radar
                // result into a top-down device coordinate.
                return new Point(p.X, this.Series.CoordinatesMapping.Height - p.Y);
            }
            else
                return this.Series.CoordinatesMapping.Logical2Device((DataPoint.X0Logical + DataPoint.X1Logical) * 0.5, DataPoint.Y1Logical, Series.Z0);
        }

        override internal Point Relative2Device(double xRelative, double yRelative, double zTarget)
        {
            // Forces the vertical fraction to 1, so anything anchored to the point sits at its Y1
            // level, where the marker is drawn.
            return base.Relative2Device(xRelative, 1, zTarget);
        }
    }
}
