/*
 * Shades a band between From and To on one axis, across the whole range of the other axis, as a
 * Border in a Canvas that Template content can optionally fill. CreateVisual stores the context
 * and calls BuildVisual, which replaces the canvas on every run. BuildVisual converts From and To
 * through the axis dimension into logical values, defaults a missing end to the axis limit, clamps
 * both into the axis range and maps the band's corners to device coordinates. The property
 * callbacks do not redraw, so changes appear at the next CreateVisual.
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
    using System.Windows.Markup;

    using Common;

    public class ConstantRange : MainChartAreaMember, IXYMainChartAreaMember
    {
        #region fields
        System.Windows.Controls.Canvas canvas;
        Size size = new Size(0, 0);
        #endregion

        #region .ctor
        /// <summary>
        /// Initializes a new instance of the ConstantRange class.
        /// </summary>
        public ConstantRange()
            : base()
        {
        }
        #endregion

        #region dependency properties

        /// <summary>
        /// Gets or sets the initial value of the range or band area. 
        /// It should correspond to the Axis scale type. When not set, the range starts at the axis minimum.
        /// </summary>
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(object), typeof(ConstantRange), new PropertyMetadata(null, OnFromChanged));
        public object From
        {
            get { return GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }
        static void OnFromChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }

        /// <summary>
        /// Gets or sets the final value of the range or band area. It should correspond to the Axis scale type. When not set, the range ends at the axis maximum.
        /// </summary>
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(object), typeof(ConstantRange), new PropertyMetadata(null, OnToChanged));
        public object To
        {
            get { return GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
        static void OnToChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }

        /// <summary>
        /// Sets the name of the axis you want to draw the range or band on.
        /// </summary>
        public static readonly DependencyProperty AxisIdProperty = DependencyProperty.Register("AxisId", typeof(string), typeof(ConstantRange), new PropertyMetadata(null, OnAxisIdChanged));
        public string AxisId
        {
            get { return (string)GetValue(AxisIdProperty); }
            set { SetValue(AxisIdProperty, value); }
        }
        static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }

        /// <summary>
        /// Gets or sets the brush used to paint the range area.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(ConstantRange), new PropertyMetadata(null, OnBackgroundChanged));
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
        static void OnBackgroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(ConstantRange), new PropertyMetadata(null, OnBrushChanged));
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
        static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }

        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(ConstantRange), new PropertyMetadata(null, OnTemplateChanged));
        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }
        static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange constantRange = (ConstantRange)o;
        }
        #endregion

        #region main methods and properties
        /// <summary>
        /// (Overrides MainChartAreaMember.CreateVisual).
        /// </summary>
        public override void CreateVisual(object context)
        {
            this.Context = context as IMainChartAreaMemberContext;
            this.PrepareYAxis();
            this.BuildVisual();
        }

        /// <summary>
        /// Gets the Axis to which the range is connected, as named by AxisId.
        /// </summary>
        internal Axis ActualAxis
        {
            get { return this.Chart.ChartAreasManager.AllAxes[this.AxisId]; }
        }

        /// <summary>
        /// Any AxisId other than the X axis name resolves to the shared Y axis mapping, which
        /// BuildVisual first points at the named axis. An X band always uses the main X axis
        /// mapping.
        /// </summary>
        private AxisCoordinatesMapping AxisMapping
        {
            get
            {
                if (this.AxisId == "XAxis")
                {
                    return this.CoordinatesMapping.XAxisMapping;
                }
                else
                {
                    return this.CoordinatesMapping.YAxisMapping;
                }
            }
        }
        private AxisCoordinatesMapping OtherAxisMapping
        {
            get
            {
                if (this.AxisId != "XAxis")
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
            // Nothing happens without a context or when both ends are missing, and the previous
            // canvas is then left untouched.
            if (this.Context == null || (this.From == null && this.To == null))
            {
                return;
            }
            // From here on each build replaces the canvas, so an earlier band disappears even when
            // the checks below stop drawing.
            this.Visual.Children.Clear();
            this.canvas = new Canvas();
            this.Visual.Children.Add(this.canvas);
            if (this.AxisMapping.Dimension == null)
            {
                return;
            }
            ChartCoordinatesMapping mapping = this.CoordinatesMapping;
            if (this.AxisId != "XAxis")
            {
                // Sets the named axis's mapping as the Y axis mapping of the shared
                // ChartCoordinatesMapping, which also changes what other members reading
                // YAxisMapping see afterwards.
                mapping.YAxisMapping = this.ActualAxis.AxisMapping;
            }
            double y1 = this.OtherAxisMapping.ActualLogicalMinValue;
            double y2 = this.OtherAxisMapping.ActualLogicalMaxValue;
            double min = this.AxisMapping.ActualLogicalMinValue;
            double max = this.AxisMapping.ActualLogicalMaxValue;
            object from = this.From == null ? null : this.AxisMapping.Dimension.ConvertValue(this.From);
            object to = this.To == null ? null : this.AxisMapping.Dimension.ConvertValue(this.To);
            double start;
            double end;
            // On a string axis, From is mapped at fraction 0 and To at fraction 1, so From "b" and
            // To "d" shade from the start of b to the end of d. A missing end takes the axis
            // minimum or maximum.
            if (this.AxisMapping.Dimension is DataDimensionString)
            {
                start = this.From == null ? min : this.AxisMapping.Data2Logical(from, 0.0);
                end = this.To == null ? max : this.AxisMapping.Data2Logical(to, 1.0);
            }
            else
            {
                start = this.From == null ? min : this.AxisMapping.Data2Logical(from);
                end = this.To == null ? max : this.AxisMapping.Data2Logical(to);
            }
            // Clamping keeps the band inside the visible range. If the band ends up empty or
            // reversed, for example with From after To, nothing is drawn.
            start = Math.Max(start, min);
            end = Math.Min(end, max);
            if (start >= end)
            {
                return;
            }
            Point p1;
            Point p2;
            if (this.AxisMapping.IsXAxis)
            {
                // Each corner pairs one band end with one limit of the other axis's full range, at
                // the mapping's Depth.
                p1 = mapping.Logical2Device(start, y1, mapping.Depth);
                p2 = mapping.Logical2Device(end, y2, mapping.Depth);
            }
            else
            {
                p1 = mapping.Logical2Device(y1, start, mapping.Depth);
                p2 = mapping.Logical2Device(y2, end, mapping.Depth);
            }
            Border b = new Border { Background = this.Background };
            canvas.Children.Add(b);
            // Left, top, width and height come from the smaller and larger of each coordinate,
            // because the two corners can come out in either order, for example with reversed axes
            // or a horizontal chart.
            b.SetValue(Canvas.LeftProperty, Math.Min(p1.X, p2.X));
            b.SetValue(Canvas.TopProperty, Math.Min(p1.Y, p2.Y));
            b.Width = Math.Max(p1.X, p2.X) - Math.Min(p1.X, p2.X);
            b.Height = Math.Max(p1.Y, p2.Y) - Math.Min(p1.Y, p2.Y);
            // The template content gets a CoordinateStripeContext holding the axis mapping, the
            // Background brush and the raw, unconverted From and To values, and becomes the
            // border's only child.
            if (this.Template != null)
            {
                var x = this.Template.LoadContent() as FrameworkElement;
                x.DataContext = new CoordinateStripeContext
                {
                    AxisMapping = this.AxisMapping,
                    Brush = this.Background,
                    MinValue = this.From,
                    MaxValue = this.To
                };
                b.Child = x;
            }
        }
        #endregion
    }
}
