/*
 * Draws an axis line, plus a tick mark at each coordinate inside the axis range, on a private
 * canvas. CreateVisual takes the axis stack panel from its context, creates the canvas and builds.
 * Before that, BuildVisual returns at once; afterwards, any change to Stroke, StrokeThickness,
 * Coordinates, Depth or Margin redraws everything. GetDevicePoint converts a logical position
 * along the axis, plus an offset across it, into a canvas point according to the side the axis
 * sits on. When stroke and coordinates are not set here, they fall back to the chart palette and
 * to the coordinates of a sibling AxisCoordinates or of the axis.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class AxisLine : AxisChartAreaMember
    {
        public AxisLine()
            : base()
        {

        }

        /// <summary>
        /// Created in CreateVisual and null until then, which BuildVisual treats as its signal that
        /// there is nothing to draw into.
        /// </summary>
        private Canvas Canvas { get; set; }
        #region Stroke DependencyProperty

        public Brush Stroke
        {
            get
            {
                return (Brush)GetValue(StrokeProperty);
            }
            set
            {
                SetValue(StrokeProperty, value);
            }

        }
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke",
            typeof(Brush),
            typeof(AxisLine),
            new PropertyMetadata(
                new PropertyChangedCallback(
                    OnStrokeChanged)
            )
        );

        private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine a = (AxisLine)o;
            a.BuildVisual();
        }

        #endregion
        #region StrokeThickness DependencyProperty

        public double StrokeThickness
        {
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }

        }
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness",
            typeof(double),
            typeof(AxisLine),
            new PropertyMetadata((double)1,
                new PropertyChangedCallback(
                    OnStrokeThicknessChanged)
            )
        );

        private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine a = (AxisLine)o;
            a.BuildVisual();
        }

        #endregion

        #region Coordinates DependencyProperty

        public Coordinates Coordinates
        {
            get
            {
                return (Coordinates)GetValue(CoordinatesProperty);
            }
            set
            {
                SetValue(CoordinatesProperty, value);
            }

        }
        public static readonly DependencyProperty CoordinatesProperty =
            DependencyProperty.Register("Coordinates",
            typeof(Coordinates),
            typeof(AxisLine),
            new PropertyMetadata(
                new PropertyChangedCallback(
                    OnCoordinatesChanged)
            )
        );

        private static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine a = (AxisLine)o;
            a.BuildVisual();
        }

        #endregion
        #region Depth DependencyProperty

        /// <summary>
        /// Length in pixels of tick marks across the axis, default 5. It also sets the canvas
        /// thickness across the axis.
        /// </summary>
        public double Depth
        {
            get
            {
                return (double)GetValue(DepthProperty);
            }
            set
            {
                SetValue(DepthProperty, value);
            }

        }
        public static readonly DependencyProperty DepthProperty =
            DependencyProperty.Register("Depth",
            typeof(double),
            typeof(AxisLine),
            new PropertyMetadata((double)5,
                new PropertyChangedCallback(
                    OnDepthChanged)
            )
        );

        private static void OnDepthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine a = (AxisLine)o;
            a.BuildVisual();
        }

        #endregion

        #region Margin DependencyProperty

        /// <summary>
        /// Only the two sides along the axis are used: Left and Right for a horizontal stack panel,
        /// Top and Bottom for a vertical one. The default is 3 on all sides.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                return (Thickness)GetValue(MarginProperty);
            }
            set
            {
                SetValue(MarginProperty, value);
            }

        }
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin",
            typeof(Thickness),
            typeof(AxisLine),
            new PropertyMetadata(new Thickness(3.0),
                new PropertyChangedCallback(
                    OnMarginChanged)
            )
        );

        private static void OnMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLine a = (AxisLine)o;
            a.BuildVisual();
        }
        #endregion

        /// <summary>
        /// The context is expected to be a CoordinateAxisStackPanel. The canvas snaps to whole
        /// pixels through UseLayoutRounding before it is added to Visual and drawn.
        /// </summary>
        public override void CreateVisual(object context)
        {
            AxisStackPanel = context as CoordinateAxisStackPanel;
            Canvas = new Canvas();
            Canvas.UseLayoutRounding = true;
            Visual.Children.Add(Canvas);
            BuildVisual();
        }

        internal override void BuildVisual()
        {
            if (Canvas == null)
            {
                return;
            }

            // The drawing is rebuilt from scratch on every call, so each property callback can
            // call BuildVisual without stacking duplicate lines.
            Canvas.Children.Clear();
            if (AxisStackPanel.Orientation == Orientation.Horizontal)
            {
                Canvas.Margin = new Thickness(Margin.Left, 0, Margin.Right, 0);
            }
            else
            {
                Canvas.Margin = new Thickness(0, Margin.Top, 0, Margin.Bottom);
            }

            Brush actualStroke = ActualStroke;
            // There are three reference points: the axis minimum at offset 0, the axis maximum at
            // offset 0, and the axis maximum at full depth. The canvas spans the first and last in
            // both directions, that is, the axis length by the tick depth.
            Point iMax = GetDevicePoint(AxisMapping.ActualLogicalMaxValue, ActualDepth);
            Point iMin = GetDevicePoint(AxisMapping.ActualLogicalMinValue, 0);
            Point iCenter = GetDevicePoint(AxisMapping.ActualLogicalMaxValue, 0);
            Canvas.Width = Math.Abs(iMax.X - iMin.X);
            Canvas.Height = Math.Abs(iMax.Y - iMin.Y);

            { //Center line
                // The main line runs along the axis at offset 0, from the minimum to the maximum.
                Line line = new Line()
                {
                    X1 = iMin.X,
                    Y1 = iMin.Y,
                    X2 = iCenter.X,
                    Y2 = iCenter.Y,
                    Stroke = actualStroke,
                    StrokeThickness = ActualStrokeThickness,
                };
                line.UseLayoutRounding = true;
                Canvas.Children.Add(line);
            }

            Coordinates coordinates = ActualCoordinates;

            if (coordinates != null)
            {
                System.Collections.ObjectModel.Collection<Coordinate> col = coordinates.GetCoordinateValues();
                foreach (Coordinate val in col)
                {
                    // Coordinates outside the logical axis range get no tick. Each tick runs
                    // across the axis at its position, from offset 0 to ActualDepth.
                    double pos = AxisMapping.Data2Logical(val.Value);
                    if (AxisMapping.ActualLogicalMinValue <= pos && pos <= AxisMapping.ActualLogicalMaxValue)
                    {
                        Point iMinVal = GetDevicePoint(pos, 0);
                        Point iMaxVal = GetDevicePoint(pos, ActualDepth);

                        Line line = new Line()
                        {
                            X1 = iMinVal.X,
                            Y1 = iMinVal.Y,
                            X2 = iMaxVal.X,
                            Y2 = iMaxVal.Y,
                            Stroke = actualStroke,
                            StrokeThickness = ActualStrokeThickness,
                        };
                        line.UseLayoutRounding = true;
                        Canvas.Children.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Snaps both values to pixel centers by flooring and adding 0.5, so one-pixel lines are
        /// not spread over two pixels; 12.7 becomes 12.5. On Left and Top the offset is measured
        /// from the canvas edge at 0, and on Right and Bottom from ActualDepth, so ticks mirror.
        /// With Depth 5 on Bottom, offset 0 maps to y 4.5 and offset 5 to y -0.5. Any other
        /// position yields the origin.
        /// </summary>
        private Point GetDevicePoint(double logicalCoordinate, double pxlOffset)
        {
            double devPos = AxisMapping.Logical2Device(logicalCoordinate);
            pxlOffset = Math.Floor(pxlOffset) + 0.5f;
            devPos = Math.Floor(devPos) + 0.5f;
            switch (AxisStackPanel.Position)
            {
                case AxisPosition.Left:
                    return new Point(pxlOffset, devPos);

                case AxisPosition.Right:
                    return new Point(ActualDepth - pxlOffset, devPos);

                case AxisPosition.Top:
                    return new Point(devPos, pxlOffset);

                case AxisPosition.Bottom:
                    return new Point(devPos, ActualDepth - pxlOffset);

            }
            return new Point();
        }


        /// <summary>
        /// Uses Stroke only when it has been set on this element, as reported by Utils.IsSet;
        /// otherwise it uses the chart palette's coordinate plane frame brush.
        /// </summary>
        private Brush ActualStroke
        {
            get
            {
                if (Utils.IsSet(StrokeProperty, this))
                {
                    return Stroke;
                }
                else
                {
                    return AxisStackPanel.Chart.ChartPalette.CoordinatePlaneFrameBrush;
                }
            }
        }
        private double ActualStrokeThickness
        {
            get
            {
                return StrokeThickness;
            }
        }
        /// <summary>
        /// Picks tick coordinates in this order: this element's Coordinates first. Next, when
        /// AxisId names an axis of the XYChart, it takes the Coordinates of the first
        /// AxisCoordinates in the same stack panel bound to that axis, or else that axis's default
        /// label coordinates. Otherwise, including when AxisId names no axis, it uses the default
        /// label coordinates of the stack panel's default axis.
        /// </summary>
        private Coordinates ActualCoordinates
        {
            get
            {
                if (Coordinates != null)
                {
                    return Coordinates;
                }
                else
                {
                    Axis axis;
                    if (!String.IsNullOrEmpty(AxisId) && (axis = (AxisStackPanel.Chart as XYChart).Axes[AxisId]) != null)
                    {
                        //Finds the first AxisCoordinates related to this axis
                        foreach (UIElement element in AxisStackPanel.Children)
                        {
                            AxisCoordinates axisLabels = element as AxisCoordinates;
                            if (axisLabels != null && axisLabels.Axis == axis)
                            {
                                return axisLabels.Coordinates;
                            }
                        }
                        //None found, use the axis default coordinates
                        return axis.DefaultAxisLabelCoordinates();
                    }
                }
                return AxisStackPanel.DefaultAxis.DefaultAxisLabelCoordinates();
            }
        }

        private double ActualDepth
        {
            get
            {
                return Depth;
            }
        }

    }
}
