/*
 * Draws alternating filled bands between consecutive coordinates of one chart axis: rectangles on
 * an XY chart, or rings and wedges on a radar chart. A change to Odd, AxisId, Coordinates, Brush
 * or StripeTemplate calls UpdateVisual. CreateVisual stores the context, clears the host and calls
 * BuildVisual. BuildVisual resolves the coordinates, creates a Canvas sized to the coordinate
 * mapping and hands the values to the radar or XY builder, which adds one panel of shapes to that
 * canvas. Odd decides whether bands start at the first or second coordinate, and which palette
 * brush is used when Brush is not set.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Charting.Primitives;


namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// One instance serves both XY and radar charts, because BuildVisual branches on whether Chart
    /// is a RadarChart.
    /// </summary>
    public class CoordinateStripes : MainChartAreaMember, IXYMainChartAreaMember, IRadarMainChartAreaMember
    {
        public CoordinateStripes()
        {
        }

        #region Major
        /// <summary>
        /// The default is true, so unless Odd is set, bands start at index 0 and use the primary
        /// palette brushes.
        /// </summary>
        public static readonly DependencyProperty MajorProperty =
            DependencyProperty.Register("Odd", typeof(bool), typeof(CoordinateStripes), new PropertyMetadata(true, OnMajorChanged));

        public bool Odd
        {
            get { return (bool)GetValue(MajorProperty); }
            set { SetValue(MajorProperty, value); }
        }

        /// <summary>
        /// Each property callback in this class rebuilds the whole member through UpdateVisual;
        /// none of them updates a single stripe in place.
        /// </summary>
        private static void OnMajorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateStripes a = (CoordinateStripes)o;
            a.UpdateVisual();
        }



        #endregion

        #region AxisId
        /// <summary>
        /// The value is used as a key into Chart.ChartAreasManager.AllAxes. The exact string
        /// "XAxis" selects the X mapping, and any other value selects the Y mapping.
        /// </summary>
        public static readonly DependencyProperty AxisIdProperty =
            DependencyProperty.Register("AxisId", typeof(string), typeof(CoordinateStripes), new PropertyMetadata(OnAxisIdChanged));

        public string AxisId
        {
            get { return (string)GetValue(AxisIdProperty); }
            set { SetValue(AxisIdProperty, value); }
        }

        private static void OnAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateStripes a = (CoordinateStripes)o;
            a.UpdateVisual();
        }
        #endregion

        #region Coordinates
        /// <summary>
        /// When this is null, ActualCoordinates falls back to coordinates taken from the axis
        /// annotation.
        /// </summary>
        public static readonly DependencyProperty CoordinatesProperty =
            DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(CoordinateStripes), new PropertyMetadata(OnCoordinatesChanged));

        public Coordinates Coordinates
        {
            get { return (Coordinates)GetValue(CoordinatesProperty); }
            set { SetValue(CoordinatesProperty, value); }
        }

        private static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateStripes a = (CoordinateStripes)o;
            a.UpdateVisual();
        }
        #endregion

        #region Brush
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(CoordinateStripes), new PropertyMetadata(OnBrushChanged));

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        private static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateStripes a = (CoordinateStripes)o;
            a.UpdateVisual();
        }
        #endregion

        #region StripeTemplate
        public static readonly DependencyProperty StripeTemplateProperty =
            DependencyProperty.Register("StripeTemplate", typeof(DataTemplate), typeof(CoordinateStripes), new PropertyMetadata(OnStripeTemplateChanged));

        public DataTemplate StripeTemplate
        {
            get { return (DataTemplate)GetValue(StripeTemplateProperty); }
            set { SetValue(StripeTemplateProperty, value); }
        }

        private static void OnStripeTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateStripes a = (CoordinateStripes)o;
            a.UpdateVisual();
        }

        /// <summary>
        /// Returns StripeTemplate as it is; a null template makes the XY builder draw plain
        /// Rectangles.
        /// </summary>
        private DataTemplate ActualStripeTemplate
        {
            get { return StripeTemplate; }
        }
        #endregion

        /// <summary>
        /// A Brush that Utils.IsSet reports as set always wins. Otherwise the X axis gets the
        /// vertical stripe brushes and any other axis the horizontal ones, with Odd picking primary
        /// over secondary. If the result is null, both builders draw nothing.
        /// </summary>
        private Brush ActualBrush
        {
            get
            {
                if (Utils.IsSet(BrushProperty, this))
                    return Brush;
                if (AxisMapping.IsXAxis)
                    return Odd ? Context.Chart.ChartPalette.PrimaryVerticalStripeBrush :
                                 Context.Chart.ChartPalette.SecondaryVerticalStripeBrush;
                else
                    return Odd ? Context.Chart.ChartPalette.PrimaryHorizontalStripeBrush :
                                 Context.Chart.ChartPalette.SecondaryHorizontalStripeBrush;
            }
        }

        /// <summary>
        /// Once filled, this stays set, so later builds see a non-null ActualCoordinates and reuse
        /// it, only rebinding its Axis instead of reading the annotation again.
        /// </summary>
        Coordinates computedCoordinates;
        protected Coordinates ActualCoordinates
        {
            // The setter writes only the computed field, so an explicitly assigned Coordinates
            // value is never replaced.
            get { return Coordinates != null ? Coordinates : computedCoordinates; }
            set { computedCoordinates = value; }
        }

        Canvas visual;
        Size size = new Size(0, 0);

        /// <summary>
        /// Context must be assigned before BuildVisual, which returns early when Context is null.
        /// Resetting visual to null means a failed build leaves the host empty instead of adding
        /// the previous canvas back.
        /// </summary>
        public override void CreateVisual(object context)
        {
            Context = context as IMainChartAreaMemberContext;
            PrepareYAxis();
            Visual.Children.Clear();
            visual = null;
            BuildVisual();
            if (visual != null)
                Visual.Children.Add(visual);
        }

        /// <summary>
        /// The 'as' cast yields null when the entry is not an Axis, and PrepareCoordinates then
        /// reports failure.
        /// </summary>
        internal Axis ActualAxis
        {
            get { return Chart.ChartAreasManager.AllAxes[AxisId] as Axis; }
        }

        /// <summary>
        /// Returns false when there is no axis, no annotation (actual or default), or no coordinate
        /// values. The lookup order is: explicit Coordinates, then cached coordinates, then major
        /// grid line coordinates, then label coordinates.
        /// </summary>
        private bool PrepareCoordinates()
        {
            Axis axis = ActualAxis;
            if (axis == null)
                return false;

            if (ActualCoordinates == null)
            {
                AxisAnnotation axisAnnotation = axis.ActualAnnotation;

                if (axisAnnotation == null)
                    axisAnnotation = axis.GetDefaultAxisAnnotation();

                if (axisAnnotation == null)
                    return false;

                ActualCoordinates = axisAnnotation.ActualMajorGridLineCoordinates;

                // For example, an axis whose major grid lines yield zero values falls back to its
                // label coordinates.
                if (ActualCoordinates == null || ActualCoordinates.GetCoordinateValues().Count == 0)
                    ActualCoordinates = axisAnnotation.ActualLabelCoordinates;
            }
            else
            {
                // Explicit or cached coordinates get their Axis set again, so their values are
                // resolved against the axis currently named by AxisId.
                ActualCoordinates.Axis = axis;
            }

            if (ActualCoordinates == null || ActualCoordinates.GetCoordinateValues().Count == 0)
                return false;

            return true;
        }

        private bool PrepareStyle()
        {
            return true;
        }

        private AxisCoordinatesMapping AxisMapping
        {
            get { return AxisId == "XAxis" ? CoordinatesMapping.XAxisMapping : CoordinatesMapping.YAxisMapping; }
        }

        private AxisCoordinatesMapping OtherAxisMapping
        {
            get { return AxisId == "XAxis" ? CoordinatesMapping.YAxisMapping : CoordinatesMapping.XAxisMapping; }
        }

        /// <summary>
        /// BuildVisual returns without touching visuals when preparation fails, so entries from the
        /// previous build stay registered.
        /// </summary>
        internal override void BuildVisual()
        {
            if (Context == null || !PrepareCoordinates() || !PrepareStyle())
                return;

            {
                visual = new Canvas();
                visual.Children.Clear();
                // The canvas takes the full size of the coordinate mapping, because the stripes
                // are placed on it in absolute device coordinates.
                visual.Width = CoordinatesMapping.Width;
                visual.Height = CoordinatesMapping.Height;

                if (ActualCoordinates != null)
                {
                    Collection<Coordinate> annotationValues = ActualCoordinates.GetCoordinateValues();
                    Chart.Trace("Stripes coordinates [" + ActualCoordinates.GetHashCode() + "] = " + ActualCoordinates.ToString());


                    if (Chart is RadarChart)
                        CreateRadarVisualStripes(annotationValues);
                    else
                        CreateXYVisualStripes(annotationValues);
                }
            }

            // After a successful build, the new canvas becomes the single entry, stored under
            // "MainVisual".
            visuals.Clear();
            visuals.Add("MainVisual", visual);
        }

        /// <summary>
        /// Bands pair coordinates (k, k+1) for k = odd, odd+2, … below Count-1. For example, with 5
        /// coordinates and Odd true the bands are 0–1 and 2–3; with Odd false they are 1–2 and 3–4.
        /// A single coordinate produces an empty panel.
        /// </summary>
        internal void CreateRadarVisualStripes(Collection<Coordinate> annotationValues)
        {
            if (annotationValues == null || annotationValues.Count == 0)
                return;

            if (ActualBrush == null)
                return;

            ChartCoordinatesMapping mapping = CoordinatesMapping;
            AxisCoordinatesMapping orthogonalMapping = AxisMapping.IsXAxis ? mapping.YAxisMapping : mapping.XAxisMapping;

            // Only maxValue is read below, as the outer radius of the angular wedges.
            double minValue = orthogonalMapping.ActualLogicalMinValue;
            double maxValue = orthogonalMapping.ActualLogicalMaxValue;

            Canvas panel = new Canvas();

            int odd = Odd ? 0 : 1;
            for (int k = odd; k < annotationValues.Count - 1; k += 2)
            {
                Shape shape;
                double minLogicalValue = annotationValues[k].LogicalValue;
                double maxLogicalValue = annotationValues[k + 1].LogicalValue;

                Point center = mapping.Target2Device(CoordinatesMapping.RadarCenterX,
                                                     CoordinatesMapping.RadarCenterY, 0);

                // On the radial axis, each band is a ring. The polygon runs forward along the
                // inner circle and then backward along the outer circle, so it closes into an
                // annulus.
                if (!AxisMapping.IsXAxis)
                {
                    // radius
                    int count = 200;
                    double minValueRadius = CoordinatesMapping.LogicalY2Radius(minLogicalValue);
                    double maxValueRadius = CoordinatesMapping.LogicalY2Radius(maxLogicalValue);

                    Polygon polyline = new Polygon();
                    // With count 200, the step is 2π/200 ≈ 0.0314 rad. Because i runs from 0 to
                    // 200 inclusive, each circle gets 201 points and repeats its start point.
                    double stepAngle = 2.0 * System.Math.PI / count;
                    for (int i = 0; i <= count; i++)
                    {
                        polyline.Points.Add(new Point(center.X + minValueRadius * System.Math.Cos(i * stepAngle),
                                                      center.Y + minValueRadius * System.Math.Sin(i * stepAngle)));
                    }
                    for (int i = 0; i <= count; i++)
                    {
                        polyline.Points.Add(new Point(center.X + maxValueRadius * System.Math.Cos(2.0 * System.Math.PI - i * stepAngle),
                                                      center.Y + maxValueRadius * System.Math.Sin(2.0 * System.Math.PI - i * stepAngle)));
                    }
                    shape = polyline;
                }
                else
                {
                    // angle
                    double minValueAngle = CoordinatesMapping.LogicalX2Angle(minLogicalValue);
                    double maxValueAngle = CoordinatesMapping.LogicalX2Angle(maxLogicalValue);
                    // The wedges reach out to the radius of the orthogonal axis maximum, so they
                    // fill the whole radar area.
                    double radius = CoordinatesMapping.LogicalY2Radius(maxValue);

                    // This gives about 100 segments per π radians plus 2, truncated to an integer.
                    // For example, a span of π/2 gives 0.5·100+2 = 52 segments, which is 53 arc
                    // points.
                    int count = (int)((maxValueAngle - minValueAngle) / System.Math.PI * 100 + 2);
                    Polygon polyline = new Polygon();

                    // The center goes first, so the polygon closes as a pie wedge from the center
                    // to the arc.
                    polyline.Points.Add(new Point(center.X, center.Y));
                    double stepAngle = (maxValueAngle - minValueAngle) / count;

                    for (int i = 0; i <= count; i++)
                    {
                        polyline.Points.Add(new Point(center.X + radius * System.Math.Cos(minValueAngle + i * stepAngle),
                                                      center.Y + radius * System.Math.Sin(minValueAngle + i * stepAngle)));
                    }

                    shape = polyline;
                }
                shape.Fill = ActualBrush;
                panel.Children.Add(shape);
            }

            visual.Children.Add(panel);
        }

        internal void CreateXYVisualStripes(Collection<Coordinate> annotationValues)
        {
            if (annotationValues == null || annotationValues.Count == 0)
                return;

            if (ActualBrush == null)
                return;

            ChartCoordinatesMapping mapping = CoordinatesMapping;
            // Any axis other than "XAxis" gets the Y mapping of the axis named by AxisId, so the
            // bands follow that axis's scale.
            if (AxisId != "XAxis")
                mapping.YAxisMapping = ActualAxis.AxisMapping;

            AxisCoordinatesMapping orthogonalMapping = AxisMapping.IsXAxis ? mapping.YAxisMapping : mapping.XAxisMapping;

            double minOrthogonalValue = orthogonalMapping.ActualLogicalMinValue;
            double maxOrthogonalValue = orthogonalMapping.ActualLogicalMaxValue;

            double minValue = AxisMapping.ActualLogicalMinValue;
            double maxValue = AxisMapping.ActualLogicalMaxValue;

            // On a string dimension each coordinate is a category. Its band runs from offset 0 to
            // offset 1 of that category through Data2Logical, so no following coordinate is needed
            // and the limit is Count instead of Count-1.
            bool isStringDimension = AxisMapping.Dimension is DataDimensionString;

            Canvas panel = new Canvas();

            int odd = Odd ? 0 : 1;
            // For example, 4 numeric coordinates with Odd false give only k=1 (band 1–2), while 4
            // string categories with Odd true give k=0 and k=2.
            int limit = isStringDimension ? annotationValues.Count : annotationValues.Count - 1;
            for (int k = odd; k < limit; k += 2)
            {
                double minLogicalValue;
                double maxLogicalValue;

                if (isStringDimension)
                {
                    minLogicalValue = AxisMapping.Data2Logical(annotationValues[k].Value, 0);
                    maxLogicalValue = AxisMapping.Data2Logical(annotationValues[k].Value, 1);
                }
                else
                {
                    minLogicalValue = annotationValues[k].LogicalValue;
                    maxLogicalValue = annotationValues[k + 1].LogicalValue;
                    // Bands are clipped to the visible axis range. With an axis from 0 to 10,
                    // coordinates 8 and 12 give the band 8..10, while 12 and 14 become 12..10 and
                    // are skipped.
                    minLogicalValue = System.Math.Max(minValue, minLogicalValue);
                    maxLogicalValue = System.Math.Min(maxValue, maxLogicalValue);
                    if (minLogicalValue >= maxLogicalValue)
                        continue;
                }
                Point p1;
                Point p2;

                if (AxisMapping.IsXAxis)
                {
                    // Each band spans the full orthogonal range, so X axis bands run across the
                    // whole plot height and Y axis bands across the whole width.
                    p1 = mapping.Logical2Device(minLogicalValue, minOrthogonalValue, mapping.Depth);
                    p2 = mapping.Logical2Device(maxLogicalValue, maxOrthogonalValue, mapping.Depth);
                }
                else
                {
                    p1 = mapping.Logical2Device(minOrthogonalValue, minLogicalValue, mapping.Depth);
                    p2 = mapping.Logical2Device(maxOrthogonalValue, maxLogicalValue, mapping.Depth);
                }
                // A non-finite device point skips only the current band.
                if (!ValidPoint(p1) || !ValidPoint(p2))
                    continue;

                FrameworkElement element;
                Rect rect = new Rect();

                // The rect is normalized from two corners, since p1 may lie right of or below p2
                // in device coordinates.
                rect.X = System.Math.Min(p1.X, p2.X);
                rect.Y = System.Math.Min(p1.Y, p2.Y);
                rect.Width = System.Math.Max(0, System.Math.Abs(p2.X - p1.X));
                rect.Height = System.Math.Max(0, System.Math.Abs(p2.Y - p1.Y));

                if (ActualStripeTemplate != null)
                {
                    // The template's root must be a FrameworkElement. Its DataContext exposes the
                    // mapping, brush, raw bound values, Odd and the rect to bindings; on a string
                    // dimension, MinValue and MaxValue are both the category value.
                    element = ActualStripeTemplate.LoadContent() as FrameworkElement;
                    element.DataContext = new CoordinateStripeContext()
                    {
                        AxisMapping = AxisMapping,
                        Brush = ActualBrush,
                        MinValue = annotationValues[k].Value,
                        MaxValue = isStringDimension ? annotationValues[k].Value : annotationValues[k + 1].Value,
                        Odd = Odd,
                        Rect = rect
                    };
                }
                else
                {
                    element = new Rectangle() { Fill = ActualBrush };
                }
                // Size and Canvas position come from rect after the element is created, so
                // templated and plain stripes are laid out the same way.
                element.Width = System.Math.Max(0, rect.Width);
                element.Height = System.Math.Max(0, rect.Height);
                element.SetValue(Canvas.LeftProperty, rect.X);
                element.SetValue(Canvas.TopProperty, rect.Y);
                panel.Children.Add(element);
            }

            visual.Children.Add(panel);
        }

        private bool ValidPoint(Point p)
        {
            // A point is valid only if both coordinates are finite, meaning neither is NaN nor
            // infinite.
            return !double.IsInfinity(p.X) && !double.IsNaN(p.X) && !double.IsInfinity(p.Y) && !double.IsNaN(p.Y);
        }
    }
}
