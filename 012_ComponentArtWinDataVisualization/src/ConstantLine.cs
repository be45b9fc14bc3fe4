/*
 * Draws one straight reference line at a fixed value of a chosen axis, running across the full
 * logical range of the other axis. CreateVisual builds a Canvas holding a single Line and calls
 * BuildVisual. BuildVisual converts Value to a logical position, applies colour, thickness and
 * dash pattern, and hands both end points to Line for conversion to device coordinates. Only a
 * Value change redraws the line; the other property callbacks do nothing, so their settings appear
 * at the next build.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Data.Common;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Shapes;
    using System.Windows.Markup;

    using Common;

    /// <summary>
    /// Creates one constant line in a given axis direction.
    /// It could be a line parallel to the X or Y axes.
    /// When an instance of the ConstantLine class is added to the chart, 
    /// you must specify the axis along which the line will be drawn and 
    /// a numeric or date value for the line that it will intersect the axis at. 
    /// For example, if you created a line in the X axis and assigned it the value of 6, 
    /// there would be a line going through the chart at the 6 units mark on the X axis. 
    /// You can also change the line's main attributes (such as the color, width and style).
    /// </summary>
    public class ConstantLine : MainChartAreaMember, IXYMainChartAreaMember
    {
        #region fields
        /// <summary>
        /// Created by CreateVisual and reused by every later BuildVisual.
        /// </summary>
        System.Windows.Controls.Canvas canvas;
        System.Windows.Shapes.Line line;
        Size size = new Size(0, 0);
        #endregion

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the ConstantLine class.
        /// </summary>
        public ConstantLine()
            : base()
        {
        }

        #endregion

        #region dependency properties
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ConstantLine), new PropertyMetadata(null, OnStrokeChanged));
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine constantLine = (ConstantLine)o;
        }

        /// <summary>
        /// Gets or sets a collection of DoubleCollection values that indicate 
        /// the dash pattern of the line (Brush). 
        /// ConstantLine.StrokeDashArray Property.
        /// </summary>
        /// <example>
        /// The following example shows the use of the StrokeDashArray properties to create a dashed line.
        /// <code>
        /// &lt;cc1dv:ConstantLine
        ///    Value="0"
        ///    AxisId="YAxis"
        ///    Stroke="Black"
        ///    StrokeThickness="2"
        ///    StrokeDashArray="5, 1, 2" /&gt;
        /// </code>
        /// The example below shows a vertical constant line with a number value equal to 1.1. 
        /// This line is drawn in the red solid line. 
        /// We used the ConstantLine.StrokeDashArray (5, 1) to create a dashed line.
        /// <code>
        /// <![CDATA[
        /// <cc1dv:Chart Width="600" Height="400" BorderBrush="Azure" BorderThickness="2" Margin="10" >
        ///     <cc1dv:LineSeries SelectedItem="2" Title="My Series" Foreground="Red" Points="a, 10 &amp; b, 0.5 &amp; c, 2 &amp; d, 3 &amp; e, 1 &amp; f, 5 &amp; g, 2.5" >
        ///         <cc1dv:ConstantLine Value="b" AxisId="XAxis" Stroke="Red" StrokeThickness="2" StrokeDashArray="5,1"/>
        ///         <cc1dv:ConstantLine Value="4.2" AxisId="YAxis" Stroke="Blue" StrokeThickness="4"/>
        ///     </cc1dv:LineSeries>
        /// </cc1dv:Chart>
        /// ]]>
        /// </code>
        /// </example>
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ConstantLine), new PropertyMetadata(null, OnStrokeDashArrayChanged));
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }
        static void OnStrokeDashArrayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine constantLine = (ConstantLine)o;
        }

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ConstantLine), new PropertyMetadata(1.0, OnStrokeThicknessChanged));
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine constantLine = (ConstantLine)o;
        }

        /// <summary>
        /// Defaults to "YAxis", so a line without an AxisId is placed at a value of the axis
        /// registered under that name.
        /// </summary>
        public static readonly DependencyProperty AxisIdProperty = DependencyProperty.Register("AxisId", typeof(string), typeof(ConstantLine), new PropertyMetadata("YAxis", OnAxisIdChanged));
        public string AxisId
        {
            get { return (string)GetValue(AxisIdProperty); }
            set { SetValue(AxisIdProperty, value); }
        }
        static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine constantLine = (ConstantLine)o;
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ConstantLine), new PropertyMetadata(null, OnValueChanged));
        /// <summary>
        /// Gets or sets a value that must correspond to the axis scale type 
        /// i.e. it could be numeric, if the axis has a linear scale or Date (the level of the date unit 
        /// depends on the scale unit property of the axis).
        /// The line will intersect the axis you have specified at this value.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantLine constantLine = (ConstantLine)o;
            // Before CreateVisual has made the line, this BuildVisual call returns at once.
            constantLine.BuildVisual();
        }
        #endregion

        #region main methods and properties
        /// <summary>
        /// Gets the Axis to which the line is connected, as named by AxisId.
        /// </summary>
        internal Axis ActualAxis
        {
            // Looks the axis up by AxisId in the chart's full axis collection, so secondary axes
            // can be named as well as the main ones.
            get { return this.Chart.ChartAreasManager.AllAxes[this.AxisId]; }
        }

        /// <summary>
        /// (Overrides MainChartAreaMember.CreateVisual).
        /// </summary>
        public override void CreateVisual(object context)
        {
            // Order matters here. The line must exist before BuildVisual, which returns early when
            // it is null, and old children are cleared so repeated calls leave a single canvas.
            this.Context = context as IMainChartAreaMemberContext;
            this.PrepareYAxis();
            this.Visual.Children.Clear();
            this.canvas = new Canvas();
            this.line = new System.Windows.Shapes.Line();
            this.canvas.Children.Add(this.line);
            this.BuildVisual();
            if (this.canvas != null)
            {
                this.Visual.Children.Add(this.canvas);
            }
        }

        private AxisCoordinatesMapping AxisMapping
        {
            get { return this.ActualAxis.AxisMapping; }
        }
        private AxisCoordinatesMapping OtherAxisMapping
        {
            get
            {
                // A line on any X axis spans the main Y axis; any other line spans the main X axis.
                if (!this.AxisMapping.IsXAxis)
                {
                    return this.CoordinatesMapping.XAxisMapping;
                }
                else
                {
                    return this.CoordinatesMapping.YAxisMapping;
                }
            }
        }

        /// <summary>
        /// (Overrides MainChartAreaMember.BuildVisual).
        /// </summary>
        internal override void BuildVisual()
        {
            if (this.line == null || this.Value == null)
            {
                return;
            }
            double line = this.AxisMapping.Data2Logical(this.Value);
            // A value outside the axis's current logical range hides the line and draws nothing new.
            if (line < this.AxisMapping.ActualLogicalMinValue || line > this.AxisMapping.ActualLogicalMaxValue)
            {
                this.line.Visibility = Visibility.Collapsed;
                return;
            }
            this.line.Visibility = Visibility.Visible;
            double min = this.OtherAxisMapping.ActualLogicalMinValue;
            double max = this.OtherAxisMapping.ActualLogicalMaxValue;
            double depth = this.CoordinatesMapping.ActualDepth;
            // Without a Stroke that Utils.IsSet reports as set, the line is drawn in opaque mid
            // grey.
            if (Utils.IsSet(StrokeProperty, this))
            {
                this.line.Stroke = this.Stroke;
            }
            else
            {
                this.line.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }
            this.line.StrokeThickness = this.StrokeThickness;
            // The dash values are copied into a new collection owned by the Line. When
            // StrokeDashArray is null, the Line's existing dash pattern is left as it is.
            if (this.StrokeDashArray != null)
            {
                this.line.StrokeDashArray = new DoubleCollection();
                foreach (double value in this.StrokeDashArray)
                {
                    double element = (double)value;
                    this.line.StrokeDashArray.Add(element);
                }
            }
            double x1, x2, y1, y2;
            // On an X axis the line has a constant X and runs from the other axis's minimum to its
            // maximum; otherwise it has a constant Y. Both ends sit at the chart's actual depth,
            // which is 0 in 2D.
            if (this.AxisMapping.IsXAxis)
            {
                x1 = line;
                x2 = x1;
                y1 = min;
                y2 = max;
            }
            else
            {
                x1 = min;
                x2 = max;
                y1 = line;
                y2 = y1;
            }
            this.Line(x1, y1, depth, x2, y2, depth);
        }

        /// <summary>
        /// Positions the line between two logical points, snapping horizontal and vertical lines to the pixel center.
        /// </summary>
        internal void Line(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Point p1 = this.CoordinatesMapping.Logical2Device(x1, y1, z1);
            Point p2 = this.CoordinatesMapping.Logical2Device(x2, y2, z2);
            // When the ends share a device Y, or a device X, exactly, that coordinate is moved to
            // the pixel centre so a thin stroke is not spread across two pixels; for example Y
            // 120.7 becomes 120.5. Sloped lines keep their exact positions.
            if (p1.Y == p2.Y)
            {
                p1.Y = Math.Floor(p1.Y) + 0.5;
                p2.Y = p1.Y;
            }
            else if (p1.X == p2.X)
            {
                p1.X = Math.Floor(p1.X) + 0.5;
                p2.X = p1.X;
            }
            this.line.X1 = p1.X;
            this.line.Y1 = p1.Y;
            this.line.X2 = p2.X;
            this.line.Y2 = p2.Y;
        }
        #endregion
    }
}
