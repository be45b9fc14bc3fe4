namespace ComponentArt.Win.DataVisualization.Charting
{
    #region using

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Media;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    /// A <see cref="MainChartAreaMember"/> that displays a line representing a value on a specified axis.
    /// </summary>
    public class ConstantLine : MainChartAreaMember, IXYMainChartAreaMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantLine"/> class.
        /// </summary>
        public ConstantLine()
        {
        }

        #region Stroke

        /// <summary>
        /// Gets or sets the color used to stroke the line.
        /// </summary>
        /// <value>The stroke color.</value>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Called when Stroke property changed.
        /// </summary>
        private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine x = (ConstantLine)o;
        }

        #endregion

        #region StrokeDashArray

        /// <summary>
        /// Gets or sets the strike dash pattern.
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        /// <summary>
        /// Called when StrokeDashArray property changed.
        /// </summary>
        private static void OnStrokeDashArrayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine x = (ConstantLine)o;
        }

        #endregion

        #region StrokeThickness

        /// <summary>
        /// Gets or sets the stroke thickness of the line.
        /// </summary>
        /// <value>The thickness in screen pixels.</value>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Called when StrokeThickness property changed.
        /// </summary>
        private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine x = (ConstantLine)o;
        }

        #endregion

        #region AxisId

        /// <summary>
        /// Gets or sets value indicating the axis id where the line presented.
        /// </summary>
        /// <value>Axis id.</value>
        public string AxisId
        {
            get { return (string)GetValue(AxisIdProperty); }
            set { SetValue(AxisIdProperty, value); }
        }

        /// <summary>
        /// Called when AxisId property changed.
        /// </summary>
        private static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine x = (ConstantLine)o;
        }

        #endregion

        #region Value

        /// <summary>
        /// Gets or sets the position where line presented from the origin of specified axis.
        /// </summary>
        /// <value>The position.</value>
        public Object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Called when Value property changed.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine x = (ConstantLine)o;
            x.BuildVisual();
        }
        #endregion

        #region Actual properties

        internal Axis ActualAxis
        {
            get
            {
                // AxisId is a key into the chart's full axis collection, and it defaults to
                // "YAxis". ActualAxis is read on every build.
                return Chart.ChartAreasManager.AllAxes[AxisId];
            }
        }
        #endregion

        #region Exported methods

        /// <summary>
        /// Create UI construction of the ConstantLine for current chart context.
        /// </summary>
        /// <param name="context">The chart area member context.</param>
        public override void CreateVisual(object context)
        {
            // The as-cast leaves Context null when the argument is not an
            // IMainChartAreaMemberContext.
            this.Context = context as IMainChartAreaMemberContext;
            PrepareYAxis();
            // Each call starts from an empty Visual, so creating the visual again replaces the
            // canvas instead of stacking a second one.
            Visual.Children.Clear();
            canvas = new Canvas();
            line = new Line();
            canvas.Children.Add(line);
            BuildVisual();
            if (canvas != null)
            {
                Visual.Children.Add(canvas);
            }
        }

        #endregion

        #region Privates
        private Canvas canvas;
        private Line line;
        private Size size = new Size(0, 0);

        AxisCoordinatesMapping AxisMapping
        {
            get
            {
                return this.ActualAxis.AxisMapping;
            }
        }

        AxisCoordinatesMapping OtherAxisMapping
        {
            get
            {
                // A line on an X axis runs across the Y range, and any other line across the X range.
                return AxisMapping.IsXAxis ? CoordinatesMapping.YAxisMapping : CoordinatesMapping.XAxisMapping;
            }
        }

        internal override void BuildVisual()
        {
            // The line exists only after CreateVisual. A Value change that arrives earlier does
            // nothing, and a null Value leaves the line as it was.
            if (line == null || Value == null) return;
            double v = AxisMapping.Data2Logical(Value);
            // A value outside the visible logical range hides the line and returns early.
            if (v < AxisMapping.ActualLogicalMinValue || v > AxisMapping.ActualLogicalMaxValue)
            {
                line.Visibility = Visibility.Collapsed;
                return;
            }
            line.Visibility = Visibility.Visible;

            ChartCoordinatesMapping m = this.CoordinatesMapping;

            double min2 = OtherAxisMapping.ActualLogicalMinValue;
            double max2 = OtherAxisMapping.ActualLogicalMaxValue;
            double depth = m.ActualDepth;

            // A Stroke that has not been set falls back to opaque mid-gray.
            if (Utils.IsSet(ConstantLine.StrokeProperty, this))
            {
                line.Stroke = Stroke;
            }
            else
            {
                line.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }
            line.StrokeThickness = StrokeThickness;
            if (StrokeDashArray != null)
            {
                // The line gets its own collection holding copies of the values, not the
                // collection assigned to this member.
                line.StrokeDashArray = new DoubleCollection();
                foreach (double s in StrokeDashArray)
                {
                    double d = (double)s;
                    line.StrokeDashArray.Add(d);
                }
            }

            double x, y, x1, y1;

            // IsXAxis decides the orientation. An X axis gives a vertical line from the other
            // axis' minimum to its maximum, and any other axis gives a horizontal one.
            if (AxisMapping.IsXAxis)
            {
                x = v;
                x1 = v;
                y = min2;
                y1 = max2;
            }
            else
            {
                y = v;
                y1 = v;
                x = min2;
                x1 = max2;
            }

            // Both ends use the chart's actual depth, so the line sits in one plane.
            Line(x, y, depth, x1, y1, depth);
        }

        /// <summary>
        /// This maps logical points to device points and snaps axis-aligned lines to pixel centers.
        /// </summary>
        internal void Line(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Point p1 = CoordinatesMapping.Logical2Device(x1, y1, z1);
            Point p2 = CoordinatesMapping.Logical2Device(x2, y2, z2);
            // A 1-pixel stroke centered on a whole-pixel boundary would be drawn blurred across
            // two rows. Moving the coordinate to the pixel's middle keeps it sharp, for example Y
            // 37.8 becomes 37.5.
            if (p1.Y == p2.Y)
            {
                p1.Y = (Math.Floor(p1.Y) + 0.5);
                p2.Y = p1.Y;
            }
            else if (p1.X == p2.X)
            {
                p1.X = (Math.Floor(p1.X) + 0.5);
                p2.X = p1.X;
            }
            line.X1 = p1.X;
            line.Y1 = p1.Y;
            line.X2 = p2.X;
            line.Y2 = p2.Y;
            return;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ConstantLine),
            new PropertyMetadata(OnStrokeChanged));

        /// <summary>
        /// Identifies the <see cref="StrokeDashArray"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeDashArrayProperty =
            DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ConstantLine),
            new PropertyMetadata(OnStrokeDashArrayChanged));

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ConstantLine),
            new PropertyMetadata(1.0, OnStrokeThicknessChanged));

        /// <summary>
        /// Identifies the <see cref="AxisId"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisIdProperty =
            DependencyProperty.Register("AxisId", typeof(string), typeof(ConstantLine),
            new PropertyMetadata("YAxis", OnAxisIdChanged));

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ConstantLine),
            new PropertyMetadata(OnValueChanged));
        #endregion
    }
}
