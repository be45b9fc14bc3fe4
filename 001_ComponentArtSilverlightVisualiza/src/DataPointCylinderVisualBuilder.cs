using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

#if DEBUG
#endif

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataPointCylinderVisualBuilder : DataPointBarVisualBuilder
    {
        public DataPointCylinderVisualBuilder(DataPoint dataPoint) : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            CoordinateSystem coordinates = CoordinateSystem;
            double depth = coordinates.Depth;
            BitmapBuilder bitmap = new BitmapBuilder((int) (coordinates.DrawingAreaWidth + 0.5), (int) (coordinates.DrawingAreaHeight + 0.5));

            bitmap.RotateTemplate(80);

            Color color = DataPoint.ActualColor;

            double xRadius = Math.Abs(DataPoint.X1Target - DataPoint.X0Target) * 0.5;
            double yRadius = Math.Min(xRadius, depth * 0.25);
            int steps = Utils.NumberOfApproximationPoints(xRadius, 360);
            double phi = 0;
            double deltaPhi = 2 * Math.PI / steps;

            if (!coordinates.IsNegative) deltaPhi = -deltaPhi;

            double xVal = (DataPoint.X0Target + DataPoint.X1Target) * 0.5;

            if (DataPoint.Y0Target > DataPoint.Y1Target)
            {
                double temp = DataPoint.Y0Target;
                DataPoint.Y0Target = DataPoint.Y1Target;
                DataPoint.Y1Target = temp;
            }

			Point lastTopLower = new Point(0, 0);
            Point lastTopUpper = new Point(0, 0);
            Point lastBackUpper = new Point(0, 0);
            Point topLower, topUpper, backUpper;
            Point rearUpper = coordinates.Target2Device(xVal, DataPoint.Y1Target, depth / 2);
            SizeF lastNormal = new SizeF();
            SizeF nUp = new SizeF(0, 1);
            double capOffset = 0;

            for (int n = 0; n <= steps; n++)
            {
                double cosPhi = Math.Cos(phi);
                double sinPhi = Math.Sin(phi);

                double backOffset = depth * 0.5 - sinPhi * yRadius;
                double shiftOffset = backOffset + capOffset * sinPhi;

                topLower = coordinates.Target2Device(xVal + xRadius * cosPhi, DataPoint.Y0Target, backOffset);
                topUpper = coordinates.Target2Device(xVal + xRadius * cosPhi, DataPoint.Y1Target - capOffset, backOffset);
                backUpper = coordinates.Target2Device(xVal + (xRadius - capOffset) * cosPhi, DataPoint.Y1Target - capOffset, shiftOffset);
                
                SizeF nNext = new SizeF(-(float)cosPhi, 0);
                if (n > 0)
                {
                    DrawFace(bitmap, new Point[] {lastTopLower, lastTopUpper, topUpper, topLower}, new SizeF[] {lastNormal, lastNormal, nNext, nNext}, color);
                    DrawFace(bitmap, new Point[] {lastTopUpper, lastBackUpper, backUpper, topUpper }, new SizeF[] { lastNormal, nUp, nUp, lastNormal }, color);
                    DrawFace(bitmap, new Point[] {lastBackUpper, rearUpper, rearUpper, backUpper}, new SizeF[] {nUp, nUp, nUp, nUp}, color);
                }
                lastTopLower = topLower;
                lastTopUpper = topUpper;
                lastBackUpper = backUpper;
                lastNormal = nNext;
                phi += deltaPhi;
            }

            SetMainVisual(bitmap.GetCanvas());
        }
    }
}
