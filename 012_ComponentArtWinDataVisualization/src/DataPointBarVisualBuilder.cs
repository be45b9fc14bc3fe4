/*
 * Maps one bar data point between its relative box, target coordinates and device pixels. Missing
 * points produce no visual, an empty rectangle and an empty hit polygon. DeviceRect and
 * HitTestPolygon call PrepareForBuilding before reading the target values. They then map the
 * corners of the X0..X1 by Y0..Y1 box at the series depth Z0.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a bar data point visual object.
    /// </summary>
    internal class DataPointBarVisualBuilder : DataPointVisualBuilder
    {
        internal DataPointBarVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override ChartVisual BuildVisual(ChartVisual cv)
        {
            // A missing point returns null, so no bar is built for it.
            if (DataPoint.State == DataPointState.Missing)
            {
                return null;
            }
            return base.BuildVisual(cv);
        }

        internal Rect DeviceRect()
        {
            if (DataPoint.State == DataPointState.Missing) return Rect.Empty;

            PrepareForBuilding();
            ChartCoordinatesMapping mapping = CoordinateSystem;

            double y0 = DataPoint.Y0Target;
            double y1 = DataPoint.Y1Target;

            // Clamping to 0..TargetLength cuts bars at the plot edges: with TargetLength 200, a
            // Y1Target of 250 becomes 200 and -30 becomes 0.
            y0 = Math.Max(0, Math.Min(y0, mapping.YAxisMapping.TargetLength));
            y1 = Math.Max(0, Math.Min(y1, mapping.YAxisMapping.TargetLength));

            Point east = mapping.Target2Device(
                DataPoint.X0Target,
                y0, 
                Series.Z0);

            Point west = mapping.Target2Device(
                DataPoint.X1Target,
                y1, 
                Series.Z0);

            // Taking min and max gives a non-negative width and height whichever way the axes run.
            double p_LeftBottom_x = Math.Min(east.X, west.X);
            double p_LeftBottom_y = Math.Min(east.Y, west.Y);
            double p_RightTop_x = Math.Max(east.X, west.X);
            double p_RightTop_y = Math.Max(east.Y, west.Y);


            // Rounding snaps the edges to whole units: a left edge of 10.4 and a right edge of
            // 30.6 become 10 and 31, a width of 21.
            p_LeftBottom_x = Math.Round(p_LeftBottom_x);
            p_RightTop_x = Math.Round(p_RightTop_x);

            p_LeftBottom_y = Math.Round(p_LeftBottom_y);
            p_RightTop_y = Math.Round(p_RightTop_y);


            return new Rect(p_LeftBottom_x, p_LeftBottom_y, p_RightTop_x - p_LeftBottom_x, p_RightTop_y - p_LeftBottom_y);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            // A missing point gets an empty polygon, so it cannot be hit.
            if (DataPoint.State == DataPointState.Missing)
            {
                return new MultiPolygon();
            }

            // Unlike DeviceRect, the corners here are neither clamped to the axis nor rounded.
            PrepareForBuilding();
            SinglePolygon polygonHitTest = new SinglePolygon();
            double zPosition = Series.Z0;
            ChartCoordinatesMapping mapping = CoordinateSystem;

            Point topLeft = mapping.Target2Device(
                DataPoint.X0Target, 
                DataPoint.Y0Target, 
                zPosition);

            Point topRight = mapping.Target2Device(
                DataPoint.X0Target, 
                DataPoint.Y1Target, 
                zPosition);

            Point bottomRight = mapping.Target2Device(
                DataPoint.X1Target, 
                DataPoint.Y1Target, 
                zPosition);

            Point bottomLeft = mapping.Target2Device(
                DataPoint.X1Target, 
                DataPoint.Y0Target, 
                zPosition);
 
            // The corners are added in order around the box, so the polygon does not cross itself.
            polygonHitTest.Add(topLeft);
            polygonHitTest.Add(topRight);
            polygonHitTest.Add(bottomRight);
            polygonHitTest.Add(bottomLeft);
            return new MultiPolygon(polygonHitTest);
        }

        internal override Point Relative2Device(double xRelative, double yRelative, double zTarget)
        {
            // Interpolates in target space first, then maps with the given depth, which is used as
            // it is.
            Point p = Relative2Target(xRelative, yRelative);
            return this.Series.CoordinateSystem.Target2Device(p.X, p.Y, zTarget);
        }

        internal Point Relative2Target(double xRelative, double yRelative)
        {
            // Relative 0 gives the X0/Y0 edge and 1 gives the X1/Y1 edge: X0Target 10, X1Target 30
            // and xRelative 0.25 give 15.
            double xTarget = xRelative * DataPoint.X1Target + ((1 - xRelative) * DataPoint.X0Target);
            double yTarget = yRelative * DataPoint.Y1Target + ((1 - yRelative) * DataPoint.Y0Target);
            return new Point(xTarget, yTarget);
        }
    }
}
