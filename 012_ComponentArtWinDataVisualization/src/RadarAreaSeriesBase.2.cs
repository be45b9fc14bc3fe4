namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ComponentArt.Win.DataVisualization.Common;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// Animator for Radar area and line series.
    /// </summary>
    [TypeConverter(typeof(RadarAreaSeriesAnimatorTypeConverter))]
    public class RadarAreaSeriesAnimator : SeriesAnimator
    {
        /// <summary>
        /// These are indices into subAnimators, assigned in the order the constructor adds the
        /// placeholders. The property setters rely on them.
        /// </summary>
        private int polygonSlot;
        private int markersSlot;
        private int lineSlot;

        /// <summary>
        /// Constructor
        /// </summary>
        public RadarAreaSeriesAnimator()
        {
            // Empty placeholders reserve the slots so the later setters can replace entries by
            // index.
            this.polygonSlot = this.subAnimators.Count;
            this.subAnimators.Add(new EmptyAnimator());
            this.markersSlot = this.subAnimators.Count;
            this.subAnimators.Add(new EmptyAnimator());
            this.lineSlot = this.subAnimators.Count;
            this.subAnimators.Add(new EmptyAnimator());

            // A new animator starts with the swipe setup. Create then applies the requested type
            // over it.
            PopulateAnimator(this, "Swipe");
        }

        /// <summary>
        /// New animator with specific params
        /// </summary>
        /// <param name="animatorType"></param>
        /// <returns></returns>
        public static RadarAreaSeriesAnimator Create(string animatorType)
        {
            RadarAreaSeriesAnimator a = new RadarAreaSeriesAnimator();
            PopulateAnimator(a, animatorType);
            return a;
        }

        /// <summary>
        /// The animator for the polygones.
        /// </summary>
        public Animator PolygonAnimator
        {
            get
            {
                return this[this.polygonSlot];
            }
            set
            {
                // Null is replaced by an EmptyAnimator, so the slot always holds an animator and
                // SetStatus can set TargetObject without a null check.
                this.subAnimators[this.polygonSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The animator for the markers on the radar arms.
        /// </summary>
        internal Animator MarkersAnimator
        {
            get
            {
                return this[this.markersSlot];
            }
            set
            {
                this.subAnimators[this.markersSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The animator for the series line.
        /// </summary>
        internal Animator SeriesLineAnimator
        {
            get
            {
                return this[this.lineSlot];
            }
            set
            {
                this.subAnimators[this.lineSlot] = value == null ? new EmptyAnimator() : value;
            }
        }
        /// <summary>
        /// The Initial status wires each sub-animator to its part of the series visual and centres
        /// any radial swipe on the radar. The second polygon child is hidden while animating and
        /// shown again on every other status.
        /// </summary>
        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Initial && this.Series != null)
            {
                this.PolygonAnimator.TargetObject = this.PolygonCanvas;
                this.MarkersAnimator.TargetObject = this.MarkerCanvas;
                this.SeriesLineAnimator.TargetObject = this.SeriesLineCanvas;

                if (this.PolygonCanvas.Children.Count > 1)
                {
                    this.PolygonCanvas.Children[1].Opacity = 0;
                }
                Point c = new Point(
                    this.Series.CoordinatesMapping.RadarCenterX,
                    this.Series.CoordinatesMapping.RadarCenterY);
                // Half the larger side of the mapping area is used as the radius, so the swipe
                // covers the whole radar.
                double r = Math.Max(this.Series.CoordinatesMapping.Width, this.Series.CoordinatesMapping.Height) * 0.5;

                RadialSwipeAnimator rsa = this.PolygonAnimator as RadialSwipeAnimator;
                if (rsa != null)
                {
                    rsa.Center = c;
                    rsa.Radius = r;
                }

                rsa = this.SeriesLineAnimator as RadialSwipeAnimator;
                if (rsa != null)
                {
                    rsa.Center = c;
                    rsa.Radius = r;
                }
            }
            else
            {
                if (this.PolygonCanvas.Children.Count > 1)
                {
                    this.PolygonCanvas.Children[1].Opacity = 1;
                }
            }

            base.SetStatus(status);
        }

        private static void PopulateAnimator(RadarAreaSeriesAnimator animator, string animatorType)
        {
            // Matching ignores case and surrounding whitespace. An unknown type leaves whatever
            // was already set in place, which is the constructor's swipe setup. A null type throws
            // here.
            animatorType = animatorType.Trim().ToLower();

            // Markers fade in over the last 200 of the 1000 time units the series animations take.
            animator.MarkersAnimator = new FadeInAnimator { BeginTime = 800, Duration = 200 };

            if (animatorType == "morph")
            {
                animator.PolygonAnimator = new PolygonRadialMorphingAnimator { BeginTime = 0, Duration = 1000 };
                animator.SeriesLineAnimator = new PolygonRadialMorphingAnimator { BeginTime = 0, Duration = 1000 };
            }
            else if (animatorType == "none")
            {
                // "none" doesn't touch SeriesLineAnimator, so the line keeps the animator set
                // before this call.
                animator.PolygonAnimator = null;
                animator.MarkersAnimator = null;
                animator.AnnotationAnimator = null;
            }
            else if (animatorType == "fadein")
            {
                animator.PolygonAnimator = new FadeInAnimator { BeginTime = 0, Duration = 1000 };
                animator.SeriesLineAnimator = new FadeInAnimator { BeginTime = 0, Duration = 1000 };
            }
            else if (animatorType == "default" || animatorType == "swipe")
            {
                animator.PolygonAnimator = new RadialSwipeAnimator { BeginTime = 0, Duration = 1000 };
                animator.SeriesLineAnimator = new RadialSwipeAnimator { BeginTime = 0, Duration = 1000 };
            }
        }

        /// <summary>
        /// The series "Main" panel is expected to hold the polygons at child 0, the markers at
        /// child 1 and a panel wrapping the series line at child 2. Each getter returns null when
        /// its child is missing.
        /// </summary>
        private Canvas PolygonCanvas
        {
            get
            {
                Panel seriesVisual = this.Series.ObjectModelNode.Visual["Main"] as Panel;

                if (seriesVisual == null || seriesVisual.Children.Count == 0)
                {
                    return null;
                }

                return seriesVisual.Children[0] as Canvas;
            }
        }

        private FrameworkElement SeriesLineCanvas
        {
            get
            {
                Panel seriesVisual = this.Series.ObjectModelNode.Visual["Main"] as Panel;
                if (seriesVisual == null || seriesVisual.Children.Count <= 2)
                {
                    return null;
                }

                seriesVisual = seriesVisual.Children[2] as Panel;

                if (seriesVisual != null && seriesVisual.Children.Count > 0)
                {
                    return seriesVisual.Children[0] as FrameworkElement;
                }

                return null;
            }
        }

        private Canvas MarkerCanvas
        {
            get
            {
                Panel seriesVisual = this.Series.ObjectModelNode.Visual["Main"] as Panel;
                if (seriesVisual == null || seriesVisual.Children.Count <= 1)
                {
                    return null;
                }

                return seriesVisual.Children[1] as Canvas;
            }
        }
    }

    /// <summary>
    /// Converters between strings and <see cref="RadarAreaSeriesAnimator"/> objects,
    /// so that creating styles in Xaml is less awkward.
    /// </summary>
    public class RadarAreaSeriesAnimatorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RadarAreaSeriesAnimatorTypeConverter()
            : base()
        {
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type, using the specified context.
        /// </summary>
        /// <param name="context">
        /// An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides 
        /// a format context.
        /// </param>
        /// <param name="sourceType"></param>
        /// <returns>
        /// True if the conversion is supported.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context. </param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"/> to convert.</param>
        /// <returns>
        /// The converted <see cref="T:System.Object"/>.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value throws here, because GetType is called before any check.
            if (value.GetType() == typeof(string))
            {
                return RadarAreaSeriesAnimator.Create((string)value);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Area series type on a Polar chart.
    /// </summary>
    public class RadarAreaSeriesBase : Series, IRadarMainChartAreaMember
    {
        /// <summary>
        /// Identifies the <see cref="AreaKind"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty AreaKindProperty =
            DependencyProperty.Register("AreaKind", typeof(LineKind), typeof(RadarAreaSeriesBase), new PropertyMetadata(OnAreaKindChanged));

        /// <summary>
        /// Identifies the <see cref="GradientCenterColorShift"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty GradientCenterColorShiftProperty =
            DependencyProperty.Register("GradientCenterColorShift", typeof(ColorShift), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(OnGradientCenterColorShiftChanged));

        /// <summary>
        /// Identifies the <see cref="GradientOuterColorShift"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty GradientOuterColorShiftProperty =
            DependencyProperty.Register("GradientOuterColorShift", typeof(ColorShift), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(OnGradientOuterColorShiftChanged));

        /// <summary>
        /// Identifies the <see cref="DoubleLine"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty DoubleLineProperty =
            DependencyProperty.Register("DoubleLine", typeof(bool), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(OnDoubleLineChanged));

        /// <summary>
        /// Identifies the SeriesLineVisible dependency property. 
        /// </summary>
        public static readonly DependencyProperty SeriesLineVisibleProperty =
            DependencyProperty.Register("SeriesLineVisible", typeof(bool), typeof(RadarAreaSeriesBase),
              new PropertyMetadata(OnSeriesLineVisibleChanged));

        /// <summary>
        /// Identifies the Animator dependency property. 
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty =
           DependencyProperty.Register("Animator", typeof(RadarAreaSeriesAnimator), typeof(RadarAreaSeriesBase), new PropertyMetadata(OnAnimatorChanged));

        private RadarAreaSeriesAnimator createdAnimator;

        /// <summary>
        /// Area series linke kind.
        /// </summary>
        public LineKind AreaKind
        {
            get { return (LineKind)this.GetValue(AreaKindProperty); }
            set { this.SetValue(AreaKindProperty, value); }
        }

        private static void OnAreaKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
            s.LineKindInternal = s.AreaKind;
            s.UpdateChartVisual();
        }

        /// <summary>
        /// Specifies the color shift of the area series modifying the color at the gradient center.
        /// </summary>
        public ColorShift GradientCenterColorShift
        {
            get { return (ColorShift)this.GetValue(GradientCenterColorShiftProperty); }
            set { this.SetValue(GradientCenterColorShiftProperty, value); }
        }

        private static void OnGradientCenterColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
        }

        /// <summary>
        /// Specifies the color shift of the area series modifying the color at the gradient outer edge.
        /// </summary>
        public ColorShift GradientOuterColorShift
        {
            get { return (ColorShift)this.GetValue(GradientOuterColorShiftProperty); }
            set { this.SetValue(GradientOuterColorShiftProperty, value); }
        }

        private static void OnGradientOuterColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
        }

        /// <summary>
        /// Whether the series is from a dual dataset.
        /// </summary>
        public bool DoubleLine
        {
            get { return (bool)this.GetValue(DoubleLineProperty); }
            set { this.SetValue(DoubleLineProperty, value); }
        }

        private static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
            s.InternalDoubleLineStyle = (bool)e.NewValue;
            s.UpdateChartVisual();
        }

        /// <summary>
        /// Specifies whether the series line is visible.
        /// </summary>
        public bool SeriesLineVisible
        {
            get { return (bool)this.GetValue(SeriesLineVisibleProperty); }
            set { this.SetValue(SeriesLineVisibleProperty, value); }
        }

        private static void OnSeriesLineVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
            s.UpdateChartVisual();
        }

        /// <summary>
        /// The animator that should be used for this series.
        /// </summary>
        public RadarAreaSeriesAnimator Animator
        {
            get { return (RadarAreaSeriesAnimator)this.GetValue(AnimatorProperty); }
            set { this.SetValue(AnimatorProperty, value); }
        }

        /// <summary>
        /// The series is attached to the new animator so SetStatus can reach the coordinate mapping
        /// and the visuals. The old animator keeps its Series reference.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase s = (RadarAreaSeriesBase)o;
            if (e.NewValue != null)
            {
                (e.NewValue as RadarAreaSeriesAnimator).Series = s;
            }
        }

        /// <summary>
        /// Default value for the Animator property
        /// </summary>
        /// <returns></returns>
        public override Animator DefaultAnimator()
        {
            if (this.Animator != null)
            {
                return this.Animator;
            }

            this.createdAnimator = new RadarAreaSeriesAnimator() { Series = this };
            return this.createdAnimator;
        }

        internal override bool NeedsDataPointHighlighting()
        {
            return false;
        }

        internal override Brush SeriesBrush()
        {
            return this.SeriesBrushHandlingColorShiftGradient();
        }

        internal RadialGradientBrush SeriesBrushHandlingColorShiftGradient()
        {
            // These results are discarded: yMax is never read, and the two Logical2Device return
            // values are not used.
            double yMax = YAxisMapping.Dimension;

            CoordinateSystem.Logical2Device(0, YAxisMapping.ActualLogicalMinValue, Z0);
            CoordinateSystem.Logical2Device(0, YAxisMapping.ActualLogicalMaxValue, Z0);

            RadialColorShiftGradient g = new RadialColorShiftGradient();
            // Null colour shifts are replaced by a default ColorShift.
            ColorShift outerColorShift = this.GradientOuterColorShift == null
                ? new ColorShift() : this.GradientOuterColorShift;
            ColorShift centerColorShift = this.GradientCenterColorShift == null
                ? new ColorShift() : this.GradientCenterColorShift;

            // Offset 1 is the outer edge and offset 0 is the radar centre. The gradient is centred
            // on the radar in absolute coordinates, so the colour depends on distance from the
            // centre, not on the polygon's bounds.
            g.ColorShiftStops.Add(
                new ColorShiftStop()
                {
                    Offset = 1,
                    AlphaShift = outerColorShift.AlphaShift,
                    BrightnesShift = outerColorShift.BrightnessShift,
                    HueShift = outerColorShift.HueShift,
                    SaturationShift = outerColorShift.SaturationShift
                });
            g.ColorShiftStops.Add(
                new ColorShiftStop()
                {
                    Offset = 0,
                    AlphaShift = centerColorShift.AlphaShift,
                    BrightnesShift = centerColorShift.BrightnessShift,
                    HueShift = centerColorShift.HueShift,
                    SaturationShift = centerColorShift.SaturationShift
                });

            g.Center = new Point(CoordinateSystem.RadarCenterX, CoordinateSystem.RadarCenterY);
            g.GradientOrigin = g.Center;
            g.RadiusX = CoordinateSystem.RadarRadius;
            g.RadiusY = CoordinateSystem.RadarRadius;
            g.MappingMode = BrushMappingMode.Absolute;

            RadialGradientBrush brush = g.GetBrush(this.ActualColor) as RadialGradientBrush;
            return brush;
        }
    }

    /// <summary>
    /// Radar area series with a single y value for each data point.
    /// </summary>
    public class RadarAreaSeries : RadarAreaSeriesBase
    {
        /// <summary>
        /// Identifies the <see cref="YPath"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(RadarAreaSeries), new PropertyMetadata(OnYPathChanged));

        /// <summary>
        /// Constructor
        /// </summary>
        public RadarAreaSeries()
        {
            ChartKind = ChartKind.Area;
        }

        /// <summary>
        /// The name of the property, in the enumerable the series is bound to,
        /// that provides the y value for the series data points.
        /// </summary>
        public string YPath
        {
            get { return (string)this.GetValue(YPathProperty); }
            set { this.SetValue(YPathProperty, value); }

        }

        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeries s = (RadarAreaSeries)o;
            s.YPathInternal = s.YPath;
            s.UpdateSeriesAndVisual();
        }
    }

    /// <summary>
    /// Radar area series with a high and low y value for each data point.
    /// </summary>
    public class RadarAreaSeriesRange : RadarAreaSeriesBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RadarAreaSeriesRange()
        {
        }

        /// <summary>
        /// YPath that provides the low y value.
        /// </summary>
        public string FromPath
        {
            // FromPath and ToPath are plain CLR properties, not dependency properties, so they
            // can't be bound or styled, and setting them raises no change notification.
            get { return FromPathInternal; }
            set { FromPathInternal = value; }
        }

        /// <summary>
        /// YPath that provides the high y value.
        /// </summary>
        public string ToPath
        {
            get { return ToPathInternal; }
            set { ToPathInternal = value; }
        }
    }
}
