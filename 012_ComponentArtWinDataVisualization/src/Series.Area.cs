using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series, which is drawn in the manner of an AreaChart, with no data-binding and no categories.
    /// See <see cref="AreaSeries"/> and <see cref="AreaSeriesRange"/> for databindable implementations of AreaSeriesBase.
    /// </summary>
    /// <remarks>AreaSeries can be either be filled with a color that can be specified, or with a Gradient.</remarks>
    public class AreaSeriesBase : Series, IXYMainChartAreaMember
    {
        /// <summary>
        /// Creates an instance of an AreaSeriesBase with no data.
        /// </summary>
        public AreaSeriesBase()
        {
            // Is3D defaults to true, so the 3D Area kind matches the default; OnIs3DChanged
            // switches it to Area2D only when Is3D is set to false.
            ChartKind = ChartKind.Area;
        }

        /// <summary>
        /// Gets or sets the marker (can be a Rectangle, Triangle etc. etc.)
        /// </summary>
        public Marker Marker
        {
            get { return (Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the Marker property.
        /// </summary>
        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(Marker), typeof(AreaSeriesBase), new PropertyMetadata(OnMarkerChanged));
        /// <summary>
        /// The marker is copied into the internal field before redrawing so the visual is rebuilt
        /// from the new value.
        /// </summary>
        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;

            art.MarkerInternal = art.Marker;
            art.UpdateChartVisual();
        }


        /// <summary>
        /// Gets or sets whether the marker will be visible.
        /// </summary>
        public bool? MarkerVisible
        {
            get { return (bool?)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the MarkerVisible property.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibleProperty =
            DependencyProperty.Register("MarkerVisible", typeof(bool?), typeof(AreaSeriesBase), new PropertyMetadata(OnMarkerVisibleChanged));
        /// <summary>
        /// MarkerVisible is nullable, and the null state is passed through to the internal field
        /// unchanged.
        /// </summary>
        private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;

            art.MarkerVisibleInternal = art.MarkerVisible;
            art.UpdateChartVisual();
        }
       
        /// <summary>
        /// Gets or sets the shape that will be used to draw the area (Straight lines or Spline curves).
        /// </summary>

        public LineKind AreaKind
        {
            get { return (LineKind)GetValue(AreaKindProperty); }
            set { SetValue(AreaKindProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the AreaKind property.
        /// </summary>
        public static readonly DependencyProperty AreaKindProperty =
            DependencyProperty.Register("AreaKind", typeof(LineKind), typeof(AreaSeriesBase), new PropertyMetadata(OnAreaKindChanged));
        /// <summary>
        /// AreaKind and LineKind both write LineKindInternal, so whichever was set last decides the
        /// shape of the area.
        /// </summary>
        private static void OnAreaKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;

            art.LineKindInternal = art.AreaKind;
            art.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets whether the Areas will be drawn 3-dimensionally
        /// </summary>

        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set { SetValue(Is3DProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the Is3D property.
        /// </summary>
        public static readonly DependencyProperty Is3DProperty =
            DependencyProperty.Register("Is3D", typeof(bool), typeof(AreaSeriesBase), new PropertyMetadata(true, OnIs3DChanged));
        /// <summary>
        /// This only changes ChartKind and does not call UpdateChartVisual itself; any redraw
        /// depends on what setting ChartKind triggers.
        /// </summary>
        private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;

            // True maps to ChartKind.Area and false maps to ChartKind.Area2D.
            if ((bool)(e.NewValue))
                series.ChartKind = ChartKind.Area;
            else
                series.ChartKind = ChartKind.Area2D;
        }

        #region SERIES LINE

        /// <summary>
        /// Gets or sets the line color of the outline surrounding the drawn area.
        /// </summary>
        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the LineColor property.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(Color), typeof(AreaSeriesBase), new PropertyMetadata(OnLineColorChanged));
        /// <summary>
        /// The new color is taken from e.NewValue and copied to the internal field before the
        /// visual is rebuilt.
        /// </summary>
        private static void OnLineColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.InternalLineColor = (Color)e.NewValue;
            art.UpdateChartVisual();
        }


        /// <summary>
        /// Gets or sets the line thickness.
        /// </summary>
        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }
        /// <summary>
        /// DependencyProperty for the LineThickness property.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register("LineThickness", typeof(double), typeof(AreaSeriesBase), new PropertyMetadata(OnLineThicknessChanged));
        private static void OnLineThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.InternalLineThickness = (double)e.NewValue;
            art.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets one of six predefined dash styles to be applied to the chart's lines. 
        /// </summary>
        public LineDashStyle LineDashStyle
        {
            get { return (LineDashStyle)GetValue(LineDashStyleProperty); }
            set { SetValue(LineDashStyleProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the LineDashStyle property.
        /// </summary>
        public static readonly DependencyProperty LineDashStyleProperty =
            DependencyProperty.Register("LineDashStyle", typeof(LineDashStyle), typeof(AreaSeriesBase), new PropertyMetadata(OnLineDashStyleChanged));
        /// <summary>
        /// The dash style is turned into dash values by SetDashes before the redraw, so the redraw
        /// sees the new pattern.
        /// </summary>
        private static void OnLineDashStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.SetDashes((LineDashStyle)e.NewValue);
            art.UpdateChartVisual();
        }


        
        /// <summary>
        /// Gets the Line dash style of the Series
        /// </summary>
        public DoubleCollection LineDashes
        {
            get { return (DoubleCollection)GetValue(LineDashesProperty); }
            set { SetValue(LineDashesProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the LineDashes property.
        /// </summary>
        public static readonly DependencyProperty LineDashesProperty =
            DependencyProperty.Register("LineDashes", typeof(DoubleCollection), typeof(AreaSeriesBase), new PropertyMetadata(OnLineDashesChanged));
        /// <summary>
        /// A null collection is passed through to the internal stroke dash array as is.
        /// </summary>
        private static void OnLineDashesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.InternalLineStrokeDashArray = (DoubleCollection)e.NewValue;
            art.UpdateChartVisual();
        }



        /// <summary>
        /// Gets or sets whether the line drawn around the area will be double-lined (with a white background)
        /// </summary>
        public bool DoubleLine
        {
            get { return (bool)GetValue(DoubleLineProperty); }
            set { SetValue(DoubleLineProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the DoubleLine property.
        /// </summary>
        public static readonly DependencyProperty DoubleLineProperty =
            DependencyProperty.Register("DoubleLine", typeof(bool), typeof(AreaSeriesBase), new PropertyMetadata(false, OnDoubleLineChanged));
        private static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.InternalDoubleLineStyle = (bool)e.NewValue;
            art.UpdateChartVisual();
        }


        /// <summary>
        /// Gets or sets whether the series displays its SeriesLine.
        /// </summary>
        public bool SeriesLineVisible
        {
            get { return (bool)GetValue(SeriesLineVisibleProperty); }
            set { SetValue(SeriesLineVisibleProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the SeriesLineVisible property.
        /// </summary>
        public static readonly DependencyProperty SeriesLineVisibleProperty =
            DependencyProperty.Register("SeriesLineVisible", typeof(bool), typeof(AreaSeriesBase), new PropertyMetadata(false, OnSeriesLineVisibleChanged));
        /// <summary>
        /// No internal field is set here; the visual reads SeriesLineVisible directly when it is
        /// rebuilt.
        /// </summary>
        private static void OnSeriesLineVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.UpdateChartVisual();
        }


        #endregion

        #region GRADIENT
        /// <summary>
        /// Gets and sets the color shift of the color generated for the top anchor in the gradient, relative to the full-alpha series color.
        /// </summary>
        /// <remarks>If no gradient colors are provided, either from the chart's or series's DefaultColors property, this effectively determines the top color of the gradient.</remarks>
        public ColorShift GradientTopColorShift
        {
            get { return (ColorShift)GetValue(GradientTopColorShiftProperty); }
            set { SetValue(GradientTopColorShiftProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the GradientTopColorShift property.
        /// </summary>
        public static readonly DependencyProperty GradientTopColorShiftProperty =
            DependencyProperty.Register("GradientTopColorShift", typeof(ColorShift), typeof(AreaSeriesBase), new PropertyMetadata(OnGradientTopColorShiftChanged));
        /// <summary>
        /// The shift is read back by SeriesBrushHandlingColorShiftGradient during the redraw, so
        /// only a redraw is needed.
        /// </summary>
        private static void OnGradientTopColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.UpdateChartVisual();
        }

        /// <summary>
        /// Gets and sets the color shift of the color generated for the bottom anchor in the gradient, relative to the full-alpha series color.
        /// </summary>
        /// <remarks>If no gradient colors are provided, either from the chart's or series's DefaultColors property, this effectively determines the bottom color of the gradient.</remarks>
        public ColorShift GradientBottomColorShift
        {
            get { return (ColorShift)GetValue(GradientBottomColorShiftProperty); }
            set { SetValue(GradientBottomColorShiftProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the GradientBottomColorShift property.
        /// </summary>
        public static readonly DependencyProperty GradientBottomColorShiftProperty =
            DependencyProperty.Register("GradientBottomColorShift", typeof(ColorShift), typeof(AreaSeriesBase), new PropertyMetadata(OnGradientBottomColorShiftChanged));
        private static void OnGradientBottomColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.UpdateChartVisual();
        }

        #endregion

        #region OVERRIDDEN SERIES PROPS

        /// <summary>
        /// Gets or sets the way the Area will be drawn.
        /// </summary>
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }
        /// <summary>
        /// DependencyProperty for the LineKind property.
        /// </summary>
        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(AreaSeriesBase), new PropertyMetadata(OnLineKindChanged));
        /// <summary>
        /// Unlike AreaKind, this handler does not call UpdateChartVisual, so the change shows only
        /// on the next redraw.
        /// </summary>
        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase art = (AreaSeriesBase)o;
            art.LineKindInternal =(LineKind) e.NewValue;
        }




        #endregion

        #region ANIMATOR PROPS
        /// <summary>
        /// Gets or sets the type of animation and which aspects of it to animate.
        /// </summary>
        [TypeConverter(typeof(AreaSeriesAnimatorTypeConverter))]
        public AreaSeriesAnimator Animator
        {
            get { return (AreaSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the Animator property.
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(AreaSeriesAnimator), typeof(AreaSeriesBase), new PropertyMetadata(OnAnimatorChanged));
        /// <summary>
        /// A non-null animator is tied back to this series. A null value leaves the previous
        /// animator's Series reference as it was.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase s = (AreaSeriesBase)o;
            if (e.NewValue != null)
                (e.NewValue as AreaSeriesAnimator).Series = s;
        }

        private AreaSeriesAnimator createdAnimator = null;
        /// <summary>
        /// Provides a default animator to animate series data depending on the rules provided by the animator.
        /// </summary>
        public override Utils.Animator DefaultAnimator()
        {
            if (Animator == null)
            {
                createdAnimator = new AreaSeriesAnimator() { Series = this };
                return createdAnimator;
            }
            else return Animator;
        }
        #endregion

        /// <summary>
        /// Area series never ask for per-data-point highlighting.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            return false;
        }

        internal override System.Windows.Media.Brush SeriesBrush()
        {
            return SeriesBrushHandlingColorShiftGradient();
        }

        /// <summary>
        /// Builds a vertical gradient in device coordinates that spans the whole y-axis range
        /// rather than the data's extent. All points therefore share one gradient, and each point's
        /// color depends on its y value.
        /// </summary>
        internal LinearGradientBrush SeriesBrushHandlingColorShiftGradient()
        {

            double yAxisDimension = YAxisMapping.Dimension;
            // The Logical2Device points are computed at x = 0 and depth Z0, and only their
            // vertical positions matter for the gradient direction.
            Point top = CoordinateSystem.Logical2Device(0, YAxisMapping.ActualLogicalMinValue, Z0);
            Point bottom = CoordinateSystem.Logical2Device(0, YAxisMapping.ActualLogicalMaxValue, Z0);

            LinearColorShiftGradient gradient = new LinearColorShiftGradient();

            // A missing shift falls back to a default ColorShift, so both stops always exist.
            ColorShift topColorShift = GradientTopColorShift == null ? new ColorShift() : GradientTopColorShift;
            ColorShift bottomColorShift = GradientBottomColorShift == null ? new ColorShift() : GradientBottomColorShift;

            // Offset 0 takes the top shift and offset 1 takes the bottom shift. The gradient runs
            // from StartPoint to EndPoint.
            gradient.ColorShiftStops.Add(new ColorShiftStop()
            {
                Offset = 0,
                AlphaShift = topColorShift.AlphaShift,
                BrightnesShift = topColorShift.BrightnessShift,
                HueShift = topColorShift.HueShift,
                SaturationShift = topColorShift.SaturationShift
            });

            gradient.ColorShiftStops.Add(new ColorShiftStop()
            {
                Offset = 1,
                AlphaShift = bottomColorShift.AlphaShift,
                BrightnesShift = bottomColorShift.BrightnessShift,
                HueShift = bottomColorShift.HueShift,
                SaturationShift = bottomColorShift.SaturationShift
            });

            // StartPoint is the device point of the logical max and EndPoint that of the logical
            // min. Swapping them would flip the top and bottom colors.
            gradient.StartPoint = bottom;
            gradient.EndPoint = top;
            // Absolute mapping makes the points device coordinates rather than fractions of each
            // shape's bounds.
            gradient.MappingMode = BrushMappingMode.Absolute;

            // The shifts are applied to the series' ActualColor. The result is cast with "as", so
            // it is null if GetBrush returns a brush of another type.
            return gradient.GetBrush(this.ActualColor) as LinearGradientBrush;
        }



    }
}
