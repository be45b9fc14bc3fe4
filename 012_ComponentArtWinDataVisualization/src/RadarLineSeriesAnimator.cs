namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// Animator for Radar line series.
    /// </summary>
    [TypeConverter(typeof(RadarLineSeriesAnimatorTypeConverter))]
    public class RadarLineSeriesAnimator : SeriesAnimator
    {
        /// <summary>
        /// These are indices into SubAnimators, fixed by the order the constructor adds the
        /// placeholders.
        /// </summary>
        private int polygonSlot;
        private int markersSlot;

        /// <summary>
        /// Constructor
        /// </summary>
        public RadarLineSeriesAnimator()
        {
            this.polygonSlot = this.SubAnimators.Count;
            this.SubAnimators.Add(new EmptyAnimator());
            this.markersSlot = this.SubAnimators.Count;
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
        public static RadarLineSeriesAnimator Create(string animatorType)
        {
            RadarLineSeriesAnimator a = new RadarLineSeriesAnimator();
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
                // Null is replaced by an EmptyAnimator, so the slot always holds an animator for
                // SetStatus.
                this.SubAnimators[this.polygonSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The animator for the markers on the radar arms.
        /// </summary>
        public Animator MarkersAnimator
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
        /// On Begin, the polygon and marker animators are pointed at their canvases, and a radial
        /// swipe is centred on the radar with half the larger side as its radius.
        /// </summary>
        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin && this.Series != null)
            {
                this.PolygonAnimator.TargetObject = this.PolygonCanvas;
                this.MarkersAnimator.TargetObject = this.MarkerCanvas;

                RadialSwipeAnimator rsa = this.PolygonAnimator as RadialSwipeAnimator;
                if (rsa != null)
                {
                    rsa.Center = new Point(
                        this.Series.CoordinatesMapping.RadarCenterX,
                        this.Series.CoordinatesMapping.RadarCenterY);
                    rsa.Radius = Math.Max(this.Series.CoordinatesMapping.Width, this.Series.CoordinatesMapping.Height) * 0.5;
                }
            }

            base.SetStatus(status);
        }

        private static void PopulateAnimator(RadarLineSeriesAnimator animator, string animatorType)
        {
            // Matching ignores case and surrounding whitespace. An unknown type keeps the swipe
            // setup from the constructor. A null type throws here.
            animatorType = animatorType.Trim().ToLower();

            // Markers fade in during the last 200 of the 1000 time units the polygon animation
            // takes.
            animator.MarkersAnimator = new FadeInAnimator { BeginTime = 800, Duration = 200 };

            if (animatorType == "morph")
            {
                animator.PolygonAnimator = new PolygonRadialMorphingAnimator { BeginTime = 0, Duration = 1000 };
            }
            else if (animatorType == "none")
            {
                animator.PolygonAnimator = null;
                animator.MarkersAnimator = null;
                animator.AnnotationAnimator = null;
            }
            else if (animatorType == "fadein")
            {
                animator.PolygonAnimator = new FadeInAnimator { BeginTime = 0, Duration = 1000 };
            }
            else if (animatorType == "default" || animatorType == "swipe")
            {
                animator.PolygonAnimator = new RadialSwipeAnimator { BeginTime = 0, Duration = 1000 };
            }
        }

        /// <summary>
        /// The "Main" panel is expected to hold the polygons at child 0 and the markers at child 1.
        /// Each getter returns null when its child is missing.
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
    /// Converters between strings and <see cref="RadarLineSeriesAnimator"/> objects,
    /// so that creating styles in Xaml is less awkward.
    /// </summary>
    public class RadarLineSeriesAnimatorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RadarLineSeriesAnimatorTypeConverter()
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
                return RadarLineSeriesAnimator.Create((string)value);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
