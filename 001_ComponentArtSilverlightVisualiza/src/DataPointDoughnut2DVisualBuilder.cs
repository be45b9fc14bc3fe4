using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

#if DEBUG
#endif

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataPointDoughnut2DVisualBuilder : DataPointVisualBuilder
    {
        private Path slice;
        private Point sliceCenter;

        internal DataPointDoughnut2DVisualBuilder(DataPoint dataPoint) : base(dataPoint)
        {
        }

        internal double R0 { get { return DataPoint.R0; } }
        internal double R1 { get { return DataPoint.R1; } }
        internal double Angle0 { get { return DataPoint.ActualAngle0; } }
        internal double Angle1 { get { return DataPoint.ActualAngle1; } }

        internal double RelativeRadiusMidpoint { get { return ((R1 + R0) / R1) / 2; } }
        internal double RelativeInnerRadius { get { return (R0 / R1); } }

        private void PrepareValues()
        {
            double angle0 = DataPoint.ActualAngle0;
            double angle1 = DataPoint.ActualAngle1;
            double angle = 0.5 * (angle0 + angle1); // Center angle
            double xTranslation = DataPoint.Shift;
            Point center = DataPoint.Series.OwningChart.PieCenter;
            double xc = center.X + xTranslation * Math.Cos(angle * Math.PI / 180);
            double yc = center.Y + xTranslation * Math.Sin(angle * Math.PI / 180);
            sliceCenter = new Point(xc, yc);
        }

        internal override void BuildMainVisual()
        {
            PrepareValues();

            Canvas panel = new Canvas();
            panel.Children.Clear();
            panel.Width = DataPoint.Series.ActualMapping.Width;
            panel.Height = DataPoint.Series.ActualMapping.Height;
            panel.Children.Add(CreatePieSlice(DataPoint.ActualColor)); 
            panel.Children.Add(CreateShade(panel.Width, panel.Height));
            panel.Children.Add(CreateCoverReflection(panel.Width, panel.Height));
            panel.Children.Add(CreateCoverReflection(panel.Width - 4, panel.Height - 4));
            panel.Children.Add(CreateCoverReflection(panel.Width - 8, panel.Height - 8));
            SetMainVisual(panel);
        }

        internal override MultiPolygon HitTestPolygon()
        {
            return BorderPolygon(DataPoint.Angle0, DataPoint.Angle1);
        }

        internal MultiPolygon BorderPolygon(double a0, double a1)
        {
            DataPoint dataPoint = DataPoint;

            Mapping mapping = dataPoint.Series.Mapping;
            double minSize = Math.Min(mapping.Width, mapping.Height) / 2;

            double r0 = dataPoint.R0;
            double r1 = dataPoint.R1;

            int steps = Utils.NumberOfApproximationPoints(r1, a1 - a0);

			double deltaA = (a1 - a0) / (steps - 1);
            double xT = dataPoint.Shift;
            double angleM = 0.5 * (a0 + a1);
            Point center = dataPoint.Series.OwningChart.PieCenter;
            double xc = center.X + xT * Math.Cos(angleM * Math.PI / 180);
            double yc = center.Y + xT * Math.Sin(angleM * Math.PI / 180);

			SinglePolygon polygon = new SinglePolygon();

			// Draw outer border
            for (int n = 0; n < steps; n++)
            {
                double angle = (a0 + n * deltaA) * Math.PI / 180;
                double cosAngle = Math.Cos(angle);
                double sinAngle = Math.Sin(angle);
                Point mapped = mapping.Map(xc + cosAngle * r1, yc + sinAngle * r1);
                mapped = new Point(mapped.X, mapping.Height - mapped.Y);
                polygon.Add(mapped);
            }

            if (r0 == 0)
            {
				// Inner border is simply center
                Point mapped = mapping.Map(xc, yc);
				mapped = new Point(mapped.X, mapping.Height - mapped.Y);
                polygon.Add(mapped);
            }
            else
            {
				// Draw inner border
				for (int n = steps - 1; n >= 0; n--)
                {
                    double angle = (a0 + n * deltaA) * Math.PI / 180;
                    double cosAngle = Math.Cos(angle);
                    double sinAngle = Math.Sin(angle);
                    Point mapped = mapping.Map(xc + cosAngle * r0, yc + sinAngle * r0);
                    mapped = new Point(mapped.X, mapping.Height - mapped.Y);
					polygon.Add(mapped);
                }
            }

            return new MultiPolygon(polygon);
        }

        internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
        {
            Point target = Relative2Target(xRelative, yRelative);
            return new Point(target.X, Series.OwningChart.Coordinates.PieChartHeight - target.Y);
        }

        internal Point Relative2Target(double xRelative, double yRelative)
        {
            double r = xRelative * R1 + (1 - xRelative) * R0;
            double xTranslation = DataPoint.Shift;
            double angleM = (Angle0 + Angle1) / 2;
            double angle = yRelative * Angle1 + (1 - yRelative) * Angle0;
            Point center = Series.OwningChart.PieCenter;
            double xc = center.X + xTranslation * Math.Cos(angleM * Math.PI / 180);
            double yc = center.Y + xTranslation * Math.Sin(angleM * Math.PI / 180);
            double xT = xc + r * Math.Cos(angle * Math.PI / 180);
            double yT = yc + r * Math.Sin(angle * Math.PI / 180);
            return new Point(xT, yT);
        }

        private void GetShiftOffsets(out double xOffset, out double yOffset)
        {
            double shift = DataPoint.Shift;
            double angleM = (Angle0 + Angle1) / 2;
            xOffset = shift * Math.Cos(angleM * Math.PI / 180);
            yOffset = shift * Math.Sin(angleM * Math.PI / 180);
        }

        System.Windows.Media.PathGeometry ComputeSliceGeometry()
        {
            return (PathGeometry) BorderPolygon(DataPoint.ActualAngle0, DataPoint.ActualAngle1).GetGeometry();
        }

        private FrameworkElement CreatePieSlice(Color color)
        {
            slice = new Path();
            slice.Data = ComputeSliceGeometry();
            slice.Fill = new SolidColorBrush(color);

            return slice;
        }

        private RadialGradientBrush GetShadeBrush()
        {
            byte alpha = 50;
            RadialGradientBrush shadeBrush = new RadialGradientBrush();
            GradientStop innerStop = new GradientStop();
            innerStop.Color = Color.FromArgb(0, 0, 0, 0);
            innerStop.Offset = RelativeRadiusMidpoint;
            shadeBrush.GradientStops.Add(innerStop);

            GradientStop outerStop = new GradientStop();
            outerStop.Color = Color.FromArgb(alpha, 0, 0, 0);
            outerStop.Offset = 1;
            shadeBrush.GradientStops.Add(outerStop);

            GradientStop outerStop3 = new GradientStop();
            outerStop3.Color = Color.FromArgb((byte)(.125 * alpha), 0, 0, 0);
            outerStop3.Offset = (outerStop.Offset + innerStop.Offset) / 2;
            shadeBrush.GradientStops.Add(outerStop3);

            GradientStop outerStop2 = new GradientStop();
            outerStop2.Color = Color.FromArgb((byte)(.25 * alpha), 0, 0, 0);
            outerStop2.Offset = (outerStop.Offset + outerStop3.Offset) / 2;
            shadeBrush.GradientStops.Add(outerStop2);

            GradientStop outerStop1 = new GradientStop();
            outerStop1.Color = Color.FromArgb((byte)(.5 * alpha), 0, 0, 0);
            outerStop1.Offset = (outerStop.Offset + outerStop2.Offset) / 2;
            shadeBrush.GradientStops.Add(outerStop1);

            GradientStop innerStopAlt = new GradientStop();
            innerStopAlt.Color = Color.FromArgb(0, 0, 0, 0);
            innerStopAlt.Offset = RelativeRadiusMidpoint;
            shadeBrush.GradientStops.Add(innerStopAlt);

            GradientStop innerStop3 = new GradientStop();
            innerStop3.Color = Color.FromArgb(alpha, 0, 0, 0);
            innerStop3.Offset = RelativeInnerRadius;
            shadeBrush.GradientStops.Add(innerStop3);

            GradientStop innerStop2 = new GradientStop();
            innerStop2.Color = Color.FromArgb((byte)(.125 * alpha), 0, 0, 0);
            innerStop2.Offset = (innerStop3.Offset + innerStopAlt.Offset) / 2;
            shadeBrush.GradientStops.Add(innerStop2);

            GradientStop innerStop1 = new GradientStop();
            innerStop1.Color = Color.FromArgb((byte)(.25 * alpha), 0, 0, 0);
            innerStop1.Offset = (innerStop3.Offset + innerStop2.Offset) / 2;
            shadeBrush.GradientStops.Add(innerStop1);

            GradientStop innerStop0 = new GradientStop();
            innerStop0.Color = Color.FromArgb((byte)(.5 * alpha), 0, 0, 0);
            innerStop0.Offset = (innerStop3.Offset + innerStop1.Offset) / 2;
            shadeBrush.GradientStops.Add(innerStop0);

            return shadeBrush;
        }

        private FrameworkElement CreateShade(double width, double height)
        {
            double xOffset, yOffset;
            GetShiftOffsets(out xOffset, out yOffset);

            Canvas canvas = new Canvas();
            canvas.Height = height;
            canvas.Width = width;
            Ellipse shadeEllipse = new Ellipse();            
            shadeEllipse.Width = R1 * 2;
            shadeEllipse.Height = R1 * 2;
            shadeEllipse.SetValue(Canvas.LeftProperty, (width - shadeEllipse.Width) / 2 + xOffset);
            shadeEllipse.SetValue(Canvas.TopProperty, (height - shadeEllipse.Height) / 2 - yOffset);
            shadeEllipse.Fill = GetShadeBrush();
            canvas.Children.Add(shadeEllipse);
            canvas.Clip = ComputeSliceGeometry();

            return canvas;
        }

        private FrameworkElement CreateCoverReflection(double width, double height)
        {
            double xOffset, yOffset;
            GetShiftOffsets(out xOffset, out yOffset);

            Canvas canvas = new Canvas();
            canvas.Height = height;
            canvas.Width = width;
            Ellipse reflectionEllipse = new Ellipse();            
            reflectionEllipse.Width = (R1 - 2 ) * 1.5;
            reflectionEllipse.Height = R1 - 2;
            double widthOverTwo = (width - reflectionEllipse.Width) / 2;
            double y = (sliceCenter.Y - R1 / 2) - reflectionEllipse.Height / 2;
            reflectionEllipse.SetValue(Canvas.LeftProperty, widthOverTwo + xOffset);
            reflectionEllipse.SetValue(Canvas.TopProperty, y - yOffset);
            reflectionEllipse.Fill = CoverReflectionBrush();
            canvas.Children.Add(reflectionEllipse);
            canvas.Clip = ComputeSliceGeometry();

            return canvas;
        }

        private Brush CoverReflectionBrush()
        {
            GradientStopCollection stops = new GradientStopCollection() { new GradientStop() { Color = Color.FromArgb(0x20, 0xFF, 0xFF, 0xFF), Offset = 0 }, new GradientStop() { Color = Color.FromArgb(0x08, 0xFF, 0xFF, 0xFF), Offset = 1 } };
            LinearGradientBrush brush;
            brush = new LinearGradientBrush(stops, 0);
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);
            return brush;
        }
    }
}
