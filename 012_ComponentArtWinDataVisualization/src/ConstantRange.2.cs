/*
 * Shades a band of a chart area between two values on one axis. CreateVisual stores the chart
 * context and calls BuildVisual, which rebuilds everything each time. It clears Visual, adds a
 * fresh Canvas and maps From and To to logical values on the chosen axis. It spans the other
 * axis's full logical range, converts both corners to device points and places a Border filled
 * with Background there. An optional Template is loaded into that Border.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    #region using

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System;

    #endregion

    /// <summary>
    /// A <see cref="MainChartAreaMember"/> that highlights a specified region on a chart area.
    /// </summary>
    public class ConstantRange : MainChartAreaMember, IXYMainChartAreaMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantRange"/> class.
        /// </summary>
        public ConstantRange()
        {
        }

        #region From

        /// <summary>
        /// Gets or sets the beginning of the region.
        /// </summary>
        /// <value>The origin of the region.</value>
        public object From
        {
            get { return GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        /// <summary>
        /// Called when From property changed.
        /// </summary>
        private static void OnFromChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The callback only casts the sender and does not call BuildVisual, so a new From
            // shows once BuildVisual next runs.
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        #region To

        /// <summary>
        /// Gets or sets the end of the region.
        /// </summary>
        /// <value>The end of the region.</value>
        public object To
        {
            get { return GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Called when To property changed.
        /// </summary>
        private static void OnToChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // As with From, changing To does not trigger a rebuild here.
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        #region AxisId

        /// <summary>
        /// Gets or sets value indicating the axis id where the range presented.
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
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        #region Background

        /// <summary>
        /// Brush that fills the Border covering the range; it is also passed as Brush to a
        /// Template's data context.
        /// </summary>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Called when Background property changed.
        /// </summary>
        private static void OnBackgroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        #region Brush

        /// <summary>
        /// Gets or sets the brush applied to the region.
        /// </summary>
        /// <value>Brush cousumed to paint the visual.</value>
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        /// <summary>
        /// Called when Brush property changed.
        /// </summary>
        private static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        #region Template

        /// <summary>
        /// Optional template whose content becomes the Border's child, bound to a
        /// CoordinateStripeContext that describes the range.
        /// </summary>
        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        /// <summary>
        /// Called when Template property changed.
        /// </summary>
        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ConstantRange x = (ConstantRange)o;
        }

        #endregion

        /// <summary>
        /// Context must be set before BuildVisual, which returns without drawing while it is null.
        /// </summary>
        public override void CreateVisual(object context)
        {
            Context = context as IMainChartAreaMemberContext;
            PrepareYAxis();
            BuildVisual();
        }

        #region Actual members
        /// <summary>
        /// Looks up the axis named by AxisId among all of the chart's axes; BuildVisual uses its
        /// mapping for any AxisId other than "XAxis".
        /// </summary>
        internal Axis ActualAxis
        {
            get
            {
                return Chart.ChartAreasManager.AllAxes[AxisId];
            }
        }
        #endregion

        #region Privates
        private Canvas canvas;
        private Size size = new Size(0, 0);

        AxisCoordinatesMapping AxisMapping
        {
            get
            {
                // Only the exact string "XAxis" selects the X mapping; any other id, including
                // null, reads the Y mapping, which BuildVisual may have replaced.
                return this.AxisId == "XAxis" ? CoordinatesMapping.XAxisMapping : CoordinatesMapping.YAxisMapping;
            }
        }

        AxisCoordinatesMapping OtherAxisMapping
        {
            get
            {
                // Always the opposite of AxisMapping, so the band stretches across the other
                // axis's full logical range.
                return this.AxisId == "XAxis" ? CoordinatesMapping.YAxisMapping : CoordinatesMapping.XAxisMapping;
            }
        }

        internal override void BuildVisual()
        {
            // With neither bound set nothing is redrawn, and the previous canvas stays because
            // Visual has not been cleared yet.
            if (Context == null || (From == null && To == null)) return;

            // From here on the earlier band is discarded and an empty canvas added, so every early
            // return below leaves the area blank.
            this.Visual.Children.Clear();
            canvas = new Canvas();
            this.Visual.Children.Add(canvas);

            // Without a dimension the bounds can't be converted; this check reads the mapping
            // before the Y mapping is switched below.
            if (AxisMapping.Dimension == null) return;
            ChartCoordinatesMapping m = this.CoordinatesMapping;

            if (this.AxisId != "XAxis")
            {
                // Replaces the Y mapping on the shared coordinates mapping, so later reads of
                // AxisMapping return the named axis's mapping and the points are placed on its
                // scale.
                m.YAxisMapping = ActualAxis.AxisMapping;
            }
            double min2 = OtherAxisMapping.ActualLogicalMinValue;
            double max2 = OtherAxisMapping.ActualLogicalMaxValue;

            double min = AxisMapping.ActualLogicalMinValue;
            double max = AxisMapping.ActualLogicalMaxValue;

            // Bounds are converted to the dimension's value type before mapping; a null bound
            // stays null.
            object f = this.From == null ? null : AxisMapping.Dimension.ConvertValue(From);
            object t = this.To == null ? null : AxisMapping.Dimension.ConvertValue(To);

            double v1, v2;
            if (AxisMapping.Dimension is DataDimensionString)
            {
                // A missing bound extends to the edge of the axis range: no From means min, no To
                // means max.
                v1 = From == null ? min : AxisMapping.Data2Logical(f, 0);
                v2 = To == null ? max : AxisMapping.Data2Logical(t, 1);
            }
            else
            {
                v1 = From == null ? min : AxisMapping.Data2Logical(f);
                v2 = To == null ? max : AxisMapping.Data2Logical(t);
            }
            // Clamping keeps the band inside the visible range. Example with min 0 and max 10:
            // From -5 and To 4 give 0 to 4; From 12 and To 20 give v1 12 and v2 10, and the check
            // below draws nothing.
            v1 = Math.Max(v1, min);
            v2 = Math.Min(v2, max);

            // An empty or inverted band, such as From lying after To, leaves the canvas empty.
            if (v1 >= v2) return;

            Point p1, p2;
            // On an X axis v1 and v2 are horizontal positions and min2 to max2 vertical; otherwise
            // the roles swap.
            if (AxisMapping.IsXAxis)
            {
                p1 = m.Logical2Device(v1, min2, m.Depth);
                p2 = m.Logical2Device(v2, max2, m.Depth);
            }
            else
            {
                p1 = m.Logical2Device(min2, v1, m.Depth);
                p2 = m.Logical2Device(max2, v2, m.Depth);
            }
            Border border = new Border() { Background = this.Background };
            canvas.Children.Add(border);
            // Device coordinates may run opposite to logical ones, so the top-left corner takes
            // the smaller of each coordinate and the size is the absolute difference.
            border.SetValue(Canvas.LeftProperty, Math.Min(p1.X, p2.X));
            border.SetValue(Canvas.TopProperty, Math.Min(p1.Y, p2.Y));
            border.Width = Math.Max(p1.X, p2.X) - Math.Min(p1.X, p2.X);
            border.Height = Math.Max(p1.Y, p2.Y) - Math.Min(p1.Y, p2.Y);
            if (Template != null)
            {
                // Each build loads fresh template content, since the Border is new every time.
                FrameworkElement visual = Template.LoadContent() as FrameworkElement;
                // MinValue and MaxValue receive the raw From and To, not the clamped logical
                // values, and Brush receives Background.
                visual.DataContext = new CoordinateStripeContext() { AxisMapping = AxisMapping, Brush = Background, MinValue = From, MaxValue = To };
                border.Child = visual;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Identifies the <see cref="From"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(object), typeof(ConstantRange),
            new PropertyMetadata(OnFromChanged));

        /// <summary>
        /// Identifies the <see cref="To"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(object), typeof(ConstantRange),
            new PropertyMetadata(OnToChanged));

        /// <summary>
        /// Identifies the <see cref="AxisId"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisIdProperty =
            DependencyProperty.Register("AxisId", typeof(string), typeof(ConstantRange),
            new PropertyMetadata(OnAxisIdChanged));

        /// <summary>
        /// Identifies the <see cref="Background"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(ConstantRange),
            new PropertyMetadata(OnBackgroundChanged));

        /// <summary>
        /// Identifies the <see cref="Brush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(ConstantRange),
            new PropertyMetadata(OnBrushChanged));

        /// <summary>
        /// Identifies the Template dependency property.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(DataTemplate), typeof(ConstantRange),
            new PropertyMetadata(OnTemplateChanged));
        #endregion
    }
}
