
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
