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
        /// These are indices into SubAnimators, assigned in the order the constructor adds the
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
            this.polygonSlot = this.SubAnimators.Count;
            this.SubAnimators.Add(new EmptyAnimator());
            this.markersSlot = this.SubAnimators.Count;
            this.SubAnimators.Add(new EmptyAnimator());
            this.lineSlot = this.SubAnimators.Count;
            this.SubAnimators.Add(new EmptyAnimator());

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
                return this.SubAnimators[this.polygonSlot];
            }
            set
            {
                // Null is replaced by an EmptyAnimator, so the slot always holds an animator and
                // SetStatus can set TargetObject without a null check.
                this.SubAnimators[this.polygonSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The animator for the markers on the radar arms.
        /// </summary>
        internal Animator MarkersAnimator
        {
            get
            {
                return this.SubAnimators[this.markersSlot];
            }
            set
            {
                this.SubAnimators[this.markersSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The animator for the series line.
        /// </summary>
        internal Animator SeriesLineAnimator
        {
            get
            {
                return this.SubAnimators[this.lineSlot];
            }
            set
            {
                this.SubAnimators[this.lineSlot] = value == null ? new EmptyAnimator() : value;
            }
        }
        /// <summary>
        /// The Begin status wires each sub-animator to its part of the series visual and centres
        /// any radial swipe on the radar. The second polygon child is hidden while animating and
        /// shown again on every other status.
        /// </summary>
        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin && this.Series != null)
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
                // "none" clears SeriesLineAnimator too, so the line doesn't animate.
                animator.PolygonAnimator = null;
                animator.SeriesLineAnimator = null;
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

}
