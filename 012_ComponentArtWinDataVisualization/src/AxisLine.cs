using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class AxisLine : AxisChartAreaMember
    {
        public static readonly DependencyProperty StrokeProperty =
     DependencyProperty.Register("Stroke", typeof(Brush), typeof(AxisLine), new PropertyMetadata(null, OnStrokeChanged));

        public static readonly DependencyProperty StrokeThicknessProperty =
DependencyProperty.Register("StrokeThickness", typeof(double), typeof(AxisLine), new PropertyMetadata(1.0, OnStrokeThicknessChanged));

        public static readonly DependencyProperty CoordinatesProperty =
DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(AxisLine), new PropertyMetadata(null, OnCoordinatesChanged));


        public static readonly DependencyProperty DepthProperty =
DependencyProperty.Register("Depth", typeof(double), typeof(AxisLine), new PropertyMetadata(5.0, OnDepthChanged));

        public static readonly DependencyProperty MarginProperty =
DependencyProperty.Register("Margin", typeof(Thickness), typeof(AxisLine), new PropertyMetadata(new Thickness(3), OnMarginChanged));

        public AxisLine()
            : base()
        {
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine obj = (AxisLine)o;
            obj.BuildVisual();
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine obj = (AxisLine)o;
            obj.BuildVisual();
        }


        public Coordinates Coordinates
        {
            get { return (Coordinates)GetValue(CoordinatesProperty); }
            set { SetValue(CoordinatesProperty, value); }
        }

        static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine obj = (AxisLine)o;
            obj.BuildVisual();
        }

        public double Depth
        {
            get { return (double)GetValue(DepthProperty); }
            set { SetValue(DepthProperty, value); }
        }

        static void OnDepthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine obj = (AxisLine)o;
            obj.BuildVisual();
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        static void OnMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine obj = (AxisLine)o;
            obj.BuildVisual();
        }

        Canvas Canvas
        {
            get;
            set;
        }

        public override void CreateVisual(object context)
        {
            this.AxisStackPanel = context as CoordinateAxisStackPanel;

            this.Canvas = new Canvas();
            this.Canvas.UseLayoutRounding = true;
            Visual.Children.Add(this.Canvas);

            this.BuildVisual();
        }

        internal override void BuildVisual()
        {
            if (this.Canvas == null)
                return;

            this.Canvas.Children.Clear();

            if (this.AxisStackPanel.Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                this.Canvas.Margin = new Thickness(this.Margin.Left, 0, this.Margin.Right, 0);
            }
            else
            {
                this.Canvas.Margin = new Thickness(0, this.Margin.Top, 0, this.Margin.Bottom);
            }

            Brush actualStroke = this.ActualStroke;

            Point devicePointAxisEnd = this.GetDevicePoint(this.AxisMapping.ActualLogicalMaxValue, this.ActualDepth);
            Point devicePointAxisStart = GetDevicePoint(this.AxisMapping.ActualLogicalMinValue, 0);

            Point devicePointAxisStart2 = GetDevicePoint(this.AxisMapping.ActualLogicalMaxValue, 0);

            this.Canvas.Width = Math.Abs(devicePointAxisEnd.X - devicePointAxisStart.X);
            this.Canvas.Height = Math.Abs(devicePointAxisEnd.Y - devicePointAxisStart.Y);

            Line axisLine = new Line
                                {
                                    X1 = devicePointAxisStart.X,
                                    Y1 = devicePointAxisStart.Y,
                                    X2 = devicePointAxisStart2.X,
                                    Y2 = devicePointAxisStart2.Y,
                                    Stroke = actualStroke,
                                    StrokeThickness = this.ActualStrokeThickness
                                };
#if !SILVERLIGHT
            axisLine.UseLayoutRounding = true;
#endif

            this.Canvas.Children.Add(axisLine);

            Coordinates actualCoordinates = this.ActualCoordinates;
            if (actualCoordinates != null)
            {
                var coordinateValues = actualCoordinates.GetCoordinateValues();
                foreach (Coordinate coordinateValue in coordinateValues)
                {
                    double coordinateValueLogical = this.AxisMapping.Data2Logical(coordinateValue.Value);
                    if ((this.AxisMapping.ActualLogicalMinValue <= coordinateValueLogical) &&
                        (coordinateValueLogical <= this.AxisMapping.ActualLogicalMaxValue))
                    {
                        Point tickDevicePointStart = GetDevicePoint(coordinateValueLogical, 0);
                        Point tickDevicePointEnd = GetDevicePoint(coordinateValueLogical, this.ActualDepth);

                        Line tickLine = new Line
                        {
                            X1 = tickDevicePointStart.X,
                            Y1 = tickDevicePointStart.Y,
                            X2 = tickDevicePointEnd.X,
                            Y2 = tickDevicePointEnd.Y,
                            Stroke = actualStroke,
                            StrokeThickness = this.ActualStrokeThickness,
                        };
#if !SILVERLIGHT
                    tickLine.UseLayoutRounding = true;
#endif
                        
                        this.Canvas.Children.Add(tickLine);

                    }
                }
            }
        }

        Point GetDevicePoint(double logicalCoordinate, double pxlOffset)
        {
            double deviceValue = this.AxisMapping.Logical2Device(logicalCoordinate);
            pxlOffset = Math.Floor(pxlOffset) + 0.5;
            deviceValue = Math.Floor(deviceValue) + 0.5;
            switch (this.AxisStackPanel.Position)
            {
                case AxisPosition.Left: return new Point(pxlOffset, deviceValue);
                case AxisPosition.Right: return new Point(this.ActualDepth - pxlOffset, deviceValue);
                case AxisPosition.Top: return new Point(deviceValue, pxlOffset);
                case AxisPosition.Bottom: return new Point(deviceValue, this.ActualDepth - pxlOffset);
            }
            return new Point();
        }

        Brush ActualStroke
        {
            get
            {
                if (Utils.IsSet(StrokeProperty, this))
                    return this.Stroke;

                return this.AxisStackPanel.Chart.ChartPalette.CoordinatePlaneFrameBrush;
            }
        }

        double ActualStrokeThickness
        {
            get
            {
                return this.StrokeThickness;
            }
        }


        Coordinates ActualCoordinates
        {
            get
            {
                if (this.Coordinates != null)
                    return this.Coordinates;

                if (!string.IsNullOrEmpty(this.AxisId))
                {
                    Axis axis = ((XYChart)this.AxisStackPanel.Chart).Axes[this.AxisId];
                    if (axis != null)
                    {
                        foreach (UIElement item in AxisStackPanel.Children)
                        {
                            var axisCoordinates = item as AxisCoordinates;
                            if (axisCoordinates != null && axisCoordinates.Axis == axis)
                                return axisCoordinates.Coordinates;
                        }

                        return axis.DefaultAxisLabelCoordinates();
                    }
                }

                var defaultAxis = this.AxisStackPanel.DefaultAxis;
                return defaultAxis.DefaultAxisLabelCoordinates();

            }
        }

        double ActualDepth
        {
            get
            {
                return this.Depth;
            }
        }
    }
}
