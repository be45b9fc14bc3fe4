/*
 * Radar area settings are held as WPF dependency properties, and most change callbacks copy the
 * new value into an inherited internal field (LineKindInternal, InternalDoubleLineStyle) before
 * calling UpdateChartVisual to redraw. An animator set by the user is linked back to this series
 * and mirrored into the base class's Animator property. Without one, DefaultAnimator builds a
 * RadarAreaSeriesAnimator on demand. The fill is a radial colour-shift gradient applied to
 * ActualColor. It is centred on the radar and as wide as its radius, so the colour moves from the
 * centre shift to the outer shift. Derived classes add the data paths and chart kind.
 */
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Use the Area class as the base class for all area type series. This gives you the opportunity 
    /// to use some inheritance based methods to exploit certain functionality common to Area 
    /// type series.
    /// </summary>
    public class RadarAreaSeriesBase : Series, IRadarMainChartAreaMember
    {
        /// <summary>
        /// Identifies the AreaKind dependency property.
        /// </summary>
        public static readonly DependencyProperty AreaKindProperty =
            DependencyProperty.Register("AreaKind", typeof(LineKind), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(LineKind.Polygon, OnAreaKindChanged));

        /// <summary>
        /// Gets or sets the kind of the contour line of the area.
        /// </summary>
        /// <value>
        /// The <see cref="LineKind"/>.
        /// </value>
        public LineKind AreaKind
        {
            get { return (LineKind)GetValue(AreaKindProperty); }
            set { SetValue(AreaKindProperty, value); }
        }
        static void OnAreaKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The value goes into LineKindInternal before UpdateChartVisual is called, so the
            // redraw already has the new kind there.
            RadarAreaSeriesBase series = (RadarAreaSeriesBase)o;
            series.LineKindInternal = series.AreaKind;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Use color shift gradient to specify the color of the radar
        /// at its center.
        /// </summary>
        public static readonly DependencyProperty GradientCenterColorShiftProperty =
            DependencyProperty.Register("GradientCenterColorShift", typeof(ColorShift), typeof(RadarAreaSeriesBase),
            new PropertyMetadata((ColorShift)null, OnGradientCenterColorShiftChanged));

        /// <summary>
        /// Gets or sets the color shift to use for the center of the radar chart, when filling the complete radar with a radial 
        /// color gradient.
        /// </summary>
        /// <value>
        /// An object of type ColorShift.
        /// </value>
        public ColorShift GradientCenterColorShift
        {
            get { return (ColorShift)GetValue(GradientCenterColorShiftProperty); }
            set { SetValue(GradientCenterColorShiftProperty, value); }
        }
        /// <summary>
        /// The callback does no work; a changed centre shift is read the next time
        /// SeriesBrushHandlingColorShiftGradient builds the brush.
        /// </summary>
        static void OnGradientCenterColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Use color shift gradient to specify the color of the radar
        /// at its outer edge.
        /// </summary>
        public static readonly DependencyProperty GradientOuterColorShiftProperty =
            DependencyProperty.Register("GradientOuterColorShift", typeof(ColorShift), typeof(RadarAreaSeriesBase),
            new PropertyMetadata((ColorShift)null, OnGradientOuterColorShiftChanged));

        /// <summary>
        /// Gets or sets the color shift to use for the outer contour of the radar, when filling the complete radar with a radial 
        /// color gradient.
        /// </summary>
        /// <value>
        /// An object of type ColorShift.
        /// </value>
        public ColorShift GradientOuterColorShift
        {
            get { return (ColorShift)GetValue(GradientOuterColorShiftProperty); }
            set { SetValue(GradientOuterColorShiftProperty, value); }
        }
        /// <summary>
        /// The callback does no work; a changed outer shift is read the next time
        /// SeriesBrushHandlingColorShiftGradient builds the brush.
        /// </summary>
        static void OnGradientOuterColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Identifies the dependency property DoubleLine.
        /// </summary>
        public static readonly DependencyProperty DoubleLineProperty =
            DependencyProperty.Register("DoubleLine", typeof(bool), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(false, OnDoubleLineChanged));

        /// <summary>
        /// Gets or sets a value indicating whether a double or a single line should be drawn for the radar.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if there the radar contour should be drawn as a double line (outer/inner); 
        /// otherwise, <see langword="false"/> for drawing a single line.
        /// </value>
        public bool DoubleLine
        {
            get { return (bool)GetValue(DoubleLineProperty); }
            set { SetValue(DoubleLineProperty, value); }
        } 
        static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarAreaSeriesBase series = (RadarAreaSeriesBase)o;
            // The new value is taken from the event args and stored in InternalDoubleLineStyle
            // before the redraw is requested.
            series.InternalDoubleLineStyle = (bool)e.NewValue;
            series.UpdateChartVisual();
        }


        /// <summary>
        /// Identifies the dependency property SeriesLineVisible.
        /// </summary>
        public static readonly DependencyProperty SeriesLineVisibleProperty =
            DependencyProperty.Register("SeriesLineVisible", typeof(bool), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(false, OnSeriesLineVisibleChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the area’s contour should be drawn when the area brush is not transparent.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the contour of the area visually separates the fill color from the background when that fill 
        /// color is not transparent; otherwise, <see langword="false"/>.
        /// </value>
        public bool SeriesLineVisible
        {
            get { return (bool)GetValue(SeriesLineVisibleProperty); }
            set { SetValue(SeriesLineVisibleProperty, value); }
        }
        static void OnSeriesLineVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // No internal field is set for this flag; the change only triggers a redraw.
            RadarAreaSeriesBase series = (RadarAreaSeriesBase)o;
            series.UpdateChartVisual();
        }


        /// <summary>
        ///  DependencyPropert for Animator
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(RadarAreaSeriesAnimator), typeof(RadarAreaSeriesBase),
            new PropertyMetadata(null, OnAnimatorChanged));

        /// <summary>
        /// Gets or sets a value indicating the <see cref="RadarAreaSeriesAnimator"/>
        /// that specifies how the data points are animated.
        /// </summary>
        /// <value>
        /// An object of type <see cref="RadarAreaSeriesAnimator"/>.
        /// </value>
        public RadarAreaSeriesAnimator Animator
        {
            get { return (RadarAreaSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }
        static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A non-null animator is pointed back at this series. The value, null included, is
            // then mirrored into SeriesBase.AnimatorProperty, so the base class holds the same
            // animator as this typed property.
            RadarAreaSeriesBase radarAreaSeriesBase = (RadarAreaSeriesBase)o;
            if (e.NewValue != null)
            {
                (e.NewValue as RadarAreaSeriesAnimator).Series = radarAreaSeriesBase;
            }
            radarAreaSeriesBase.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
        }
        /// <summary>
        /// Gets the animator that is created for the type of series.
        /// </summary>
        /// <returns>
        /// An <see cref="Animator"/> of type <see cref="RadarAreaSeriesAnimator"/>.
        /// </returns>
        public override Animator DefaultAnimator()
        {
            // A user-set animator wins. Otherwise a fresh RadarAreaSeriesAnimator is created on
            // every call and kept in createdAnimator, replacing the one built before.
            if (Animator != null)
            {
                return Animator;
            }

            createdAnimator =  new RadarAreaSeriesAnimator(){ Series = this};
            return createdAnimator;
        }

        /// <summary>
        /// Radar areas report that they need no per-point highlighting.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            return false;
        }
        
        internal override Brush SeriesBrush()
        {
            // The series brush is the radial colour-shift gradient built below, not a solid
            // colour.
            return SeriesBrushHandlingColorShiftGradient();
        }

        /// <summary>
        /// Holds the last animator built by DefaultAnimator; it is not set while a user animator is
        /// present.
        /// </summary>
        private RadarAreaSeriesAnimator createdAnimator;

        /// <summary>
        /// Builds the fill from two stops applied to ActualColor: offset 0 (centre) uses
        /// GradientCenterColorShift and offset 1 (outer edge) uses GradientOuterColorShift.
        /// CoordinateSystem must already carry the radar centre and radius when this runs. The
        /// result is cast with as, so anything other than a RadialGradientBrush comes back as null.
        /// </summary>
        internal RadialGradientBrush SeriesBrushHandlingColorShiftGradient()
        {
            RadialGradientBrush gradientBrush;
            RadialColorShiftGradient gradient;

            // A null shift is replaced by a default ColorShift, so the stop values below can
            // always be read.
            ColorShift gradientOuterColorShift = (GradientOuterColorShift == null) ? new ColorShift() : GradientOuterColorShift;
            ColorShift gradientCenterColorShift = (GradientCenterColorShift == null) ? new ColorShift() : GradientCenterColorShift;

            // Add a place-holder ColorShiftStop for the outer shift.
            gradient = new RadialColorShiftGradient();
            gradient.ColorShiftStops.Add(new ColorShiftStop
            {
                Offset = 1,
                AlphaShift = gradientOuterColorShift.AlphaShift,
                BrightnesShift = gradientOuterColorShift.BrightnessShift,
                HueShift = gradientOuterColorShift.HueShift,
                SaturationShift = gradientOuterColorShift.SaturationShift
            });

            // Add a place-holder ColorShiftStop for the inner shift.
            gradient.ColorShiftStops.Add(new ColorShiftStop
            {
                Offset = 0,
                AlphaShift = gradientCenterColorShift.AlphaShift,
                BrightnesShift = gradientCenterColorShift.BrightnessShift,
                HueShift = gradientCenterColorShift.HueShift,
                SaturationShift = gradientCenterColorShift.SaturationShift
            });


            // Centre and origin both sit at the radar centre, so the gradient spreads evenly
            // outwards with no focal offset.
            gradient.Center = new Point(CoordinateSystem.RadarCenterX, CoordinateSystem.RadarCenterY);

            gradient.GradientOrigin = new Point(CoordinateSystem.RadarCenterX, CoordinateSystem.RadarCenterY);

            // Absolute mapping makes the radius count in the element's own coordinates, so offset
            // 1 falls on the outer ring. For a radar centred at (200, 150) with radius 100, the
            // point (300, 150) gets the full outer shift, and (250, 150) lies halfway between the
            // two shifts.
            gradient.RadiusX = CoordinateSystem.RadarRadius;
            gradient.RadiusY = CoordinateSystem.RadarRadius;
            gradient.MappingMode = BrushMappingMode.Absolute;
            gradientBrush = gradient.GetBrush(ActualColor) as RadialGradientBrush;

            return gradientBrush;
        }


    } // class RadarAreaSeriesBase


} // namespace ComponentArt.Win.DataVisualization.Charting
