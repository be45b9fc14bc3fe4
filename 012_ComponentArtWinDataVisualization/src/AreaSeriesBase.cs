/*
 * Holds the shared state and behavior for filled-area series. Each styling dependency property
 * copies its new value into an internal member of the Series base, such as MarkerInternal,
 * LineKindInternal or InternalLineColor, and then asks for a redraw through UpdateChartVisual.
 * Is3D instead switches ChartKind between Area and Area2D. The fill brush comes from SeriesBrush,
 * which prefers explicit top and bottom ColorShift values. Failing those it uses an "Area"
 * gradient from the owning chart, and otherwise it builds a vertical gradient over the logical Y
 * range covered by the data points. An assigned Animator is linked back to this series and
 * mirrored into the base animator property, and DefaultAnimator builds one when none is set.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using ComponentArt.Win.DataVisualization.Common;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// Represents a generic series that displays area (filled profiles) for its data items.
    /// </summary>
    public class AreaSeriesBase : Series, IXYMainChartAreaMember
    {
        // There are several series subtypes:
        //   (1) AreaSeries - has a single Y co-ordinate for each data item.
        // The following areas are defined on the series:
        // 1.marker - defines how to draw the markers
        // 2.areaKind - Polygon, Spline etc
        // 3.is3D
        // 4.LineColor
        // 5.LineThickness
        // 6.LineDashStyle
        // 7.LineDashes
        // 8.DoubleLine
        // 9.SeriesLineVisible
        // 10.GradientTopColorShift
        // 11.GradientBottomColorShift
        // 12.Animator - defines the animation strategy used to animate the chart.

        /// <summary>
        /// Gets or sets the series data marker.
        /// </summary>
        public object Marker
        {
            // The stored value is always a Marker or null, so the getter casts it back even though
            // the public property is typed object.
            get { return (Marker)GetValue(MarkerProperty); }
            // Values go through SetValueWithConversion together with the Marker type rather than a
            // plain SetValue, which is why the public type can be object.
            set { this.SetValueWithConversion(MarkerProperty, typeof(Marker), value); }
        }

        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(Marker),
            typeof(AreaSeriesBase), new PropertyMetadata(null, OnMarkerChanged));

        /// <summary>
        /// Called when the Marker property has changed.
        /// </summary>
        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // The as-cast hands null to MarkerInternal when the property is cleared or holds
            // something other than a Marker.
            series.MarkerInternal = series.Marker as Marker;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the data markers, as defined by the Marker property.
        /// </summary>
        public bool? MarkerVisible
        {
            get { return (bool?)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }

        public static readonly DependencyProperty MarkerVisibleProperty =
            DependencyProperty.Register("MarkerVisible", typeof(bool?), typeof(AreaSeriesBase),
            new PropertyMetadata(null, OnMarkerVisibleChanged));

        /// <summary>
        /// Called when the MarkerVisible property has changed.
        /// </summary>
        private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // The nullable value is passed on unchanged, so null, the default, reaches
            // MarkerVisibleInternal as null rather than as true or false.
            series.MarkerVisibleInternal = series.MarkerVisible;
            series.UpdateChartVisual();
        }

        ///<summary>
        ///Gets or sets the shape of the area (in form of a filled profile) that is drawn for the data points.
        ///</summary>
        public LineKind AreaKind
        {
            get { return (LineKind)GetValue(AreaKindProperty); }
            set { SetValue(AreaKindProperty, value); }
        }

        /// <summary>
        /// Defaults to Polygon, the same default as LineKind, so the two agree until one of them is
        /// set.
        /// </summary>
        public static readonly DependencyProperty AreaKindProperty =
            DependencyProperty.Register("AreaKind", typeof(LineKind), typeof(AreaSeriesBase),
            new PropertyMetadata(LineKind.Polygon, OnAreaKindChanged));

        /// <summary>
        /// Called when the AreaKind property has changed.
        /// </summary>
        private static void OnAreaKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // AreaKind and LineKind both write LineKindInternal, so whichever was set last decides
            // the drawn shape; of the two handlers, only this one also requests a redraw.
            series.LineKindInternal = series.AreaKind;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the chart should be a 3D or a 2D chart.
        /// </summary>
        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set { SetValue(Is3DProperty, value); }
        }

        public static readonly DependencyProperty Is3DProperty =
            DependencyProperty.Register("Is3D", typeof(bool),
            typeof(AreaSeriesBase), new PropertyMetadata(true, OnIs3DChanged));

        /// <summary>
        /// Called when the Is3D property has changed.
        /// </summary>
        private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // True selects ChartKind.Area and false selects Area2D; this handler changes ChartKind
            // only and does not call UpdateChartVisual itself.
            if ((bool)e.NewValue)
            {
                series.ChartKind = ChartKind.Area;
            }
            else
            {
                series.ChartKind = ChartKind.Area2D;
            }
        }

        /// <summary>
        /// Gets or sets the color to use for the area boundaries.
        /// </summary>
        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(Color), typeof(AreaSeriesBase),
            new PropertyMetadata(new Color(), OnLineColorChanged));

        /// <summary>
        /// Called when the LineColor property has changed.
        /// </summary>
        private static void OnLineColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;

            // WPF raises change callbacks only on actual changes, so the registered default(Color)
            // is never pushed into InternalLineColor from here.
            series.InternalLineColor = (Color)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the thickness (in pixel) for the lines used to draw the area boundaries.
        /// </summary>
        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register("LineThickness", typeof(double), typeof(AreaSeriesBase),
            new PropertyMetadata(0.0, OnLineThicknessChanged));

        /// <summary>
        /// Called when the LineThickness property has changed.
        /// </summary>
        private static void OnLineThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // Thickness is in pixels; because the default 0.0 raises no callback, only an
            // explicitly set value reaches InternalLineThickness.
            series.InternalLineThickness = (double)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the dash style for area lines.
        /// </summary>
        public LineDashStyle LineDashStyle
        {
            get { return (LineDashStyle)GetValue(LineDashStyleProperty); }
            set { SetValue(LineDashStyleProperty, value); }
        }

        public static readonly DependencyProperty LineDashStyleProperty =
            DependencyProperty.Register("LineDashStyle", typeof(LineDashStyle),
            typeof(AreaSeriesBase), new PropertyMetadata(LineDashStyle.Solid, OnLineDashStyleChanged));

        /// <summary>
        /// Called when the LineDashStyle property has changed.
        /// </summary>
        private static void OnLineDashStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;

            // SetDashes receives the new enum value before the redraw, so the redraw sees the
            // updated dash settings.
            series.SetDashes((LineDashStyle)e.NewValue);
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a user-defined pattern for the dashed lines that are used to draw the area boundaries.
        /// </summary>
        public DoubleCollection LineDashes
        {
            get { return (DoubleCollection)GetValue(LineDashesProperty); }
            set { SetValue(LineDashesProperty, value); }
        }

        public static readonly DependencyProperty LineDashesProperty =
            DependencyProperty.Register("LineDashes", typeof(DoubleCollection),
            typeof(AreaSeriesBase), new PropertyMetadata(null, OnLineDashesChanged));

        /// <summary>
        /// Called when the LineDashes property has changed.
        /// </summary>
        private static void OnLineDashesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // The user-supplied collection is stored as the stroke dash array as it is, including
            // null when the property is cleared.
            series.InternalLineStrokeDashArray = (DoubleCollection)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether area lines are double lines.
        /// </summary>
        public bool DoubleLine
        {
            get { return (bool)GetValue(DoubleLineProperty); }
            set { SetValue(DoubleLineProperty, value); }
        }

        public static readonly DependencyProperty DoubleLineProperty =
            DependencyProperty.Register("DoubleLine", typeof(bool), typeof(AreaSeriesBase),
            new PropertyMetadata(false, OnDoubleLineChanged));

        /// <summary>
        /// Called when the DoubleLine property has changed.
        /// </summary>
        private static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // Copies the flag into InternalDoubleLineStyle before redrawing.
            series.InternalDoubleLineStyle = (bool)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether data points will be connected with a line, which creates a kind of base for the other shapes.
        /// </summary>
        public bool SeriesLineVisible
        {
            get { return (bool)GetValue(SeriesLineVisibleProperty); }
            set { SetValue(SeriesLineVisibleProperty, value); }
        }

        public static readonly DependencyProperty SeriesLineVisibleProperty =
            DependencyProperty.Register("SeriesLineVisible", typeof(bool), typeof(AreaSeriesBase),
            new PropertyMetadata(false, OnSeriesLineVisibleChanged));

        /// <summary>
        /// Called when the SeriesLineVisible property has changed.
        /// </summary>
        private static void OnSeriesLineVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // Only requests a redraw; no internal member mirrors this flag.
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets color modifications for the top of the area.
        /// </summary>
        public ColorShift GradientTopColorShift
        {
            get { return (ColorShift)GetValue(GradientTopColorShiftProperty); }
            set { SetValue(GradientTopColorShiftProperty, value); }
        }

        public static readonly DependencyProperty GradientTopColorShiftProperty =
            DependencyProperty.Register("GradientTopColorShift", typeof(ColorShift),
            typeof(AreaSeriesBase), new PropertyMetadata(null, OnGradientTopColorShiftChanged));

        /// <summary>
        /// Called when the GradientTopColorShift property has changed.
        /// </summary>
        private static void OnGradientTopColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // SeriesBrush reads both gradient shifts directly, so a redraw is all a change of
            // either one needs.
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets color modifications for the bottom of the area.
        /// </summary>
        public ColorShift GradientBottomColorShift
        {
            get { return (ColorShift)GetValue(GradientBottomColorShiftProperty); }
            set { SetValue(GradientBottomColorShiftProperty, value); }
        }

        public static readonly DependencyProperty GradientBottomColorShiftProperty =
            DependencyProperty.Register("GradientBottomColorShift", typeof(ColorShift),
            typeof(AreaSeriesBase), new PropertyMetadata(null,
            OnGradientBottomColorShiftChanged));

        /// <summary>
        /// Called when the GradientBottomColorShift property has changed.
        /// </summary>
        private static void OnGradientBottomColorShiftChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the kind of the line being used to draw the shape of the series (this is used by the library).
        /// </summary>
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }

        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(AreaSeriesBase),
            new PropertyMetadata(LineKind.Polygon, OnLineKindChanged));

        /// <summary>
        /// Called when the LineKind property has changed.
        /// </summary>
        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesBase series = (AreaSeriesBase)o;
            // Unlike the AreaKind handler, this one writes LineKindInternal without requesting a
            // redraw and without updating AreaKind.
            series.LineKindInternal = (LineKind)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the default area animator used by the base series.
        /// </summary>
        [TypeConverter(typeof(AreaSeriesAnimatorTypeConverter))]
        public AreaSeriesAnimator Animator
        {
            get { return (AreaSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(AreaSeriesAnimator), typeof(AreaSeriesBase),
            new PropertyMetadata(null, OnAnimatorChanged));

        /// <summary>
        /// Called when the Animator property has changed.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The new animator's Series is pointed at this series. The value, including null, is
            // then copied into SeriesBase.AnimatorProperty, which is a separate property from the
            // one declared here.
            AreaSeriesBase series = (AreaSeriesBase)o;

            // The animator we just set needs a reference to its owning series
            if (e.NewValue != null)
                (e.NewValue as AreaSeriesAnimator).Series = series;

            // Set the value in the base class
            series.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
        }

        /// <summary>
        /// Holds the animator built by DefaultAnimator when no Animator is set.
        /// </summary>
        private AreaSeriesAnimator createdAnimator;

        /// <summary>
        /// Returns the default animator for this series.
        /// </summary>
        public override Animator DefaultAnimator()
        {
            // Each call made while Animator is null builds a new animator and replaces
            // createdAnimator, so repeated calls return different instances; a set Animator is
            // returned as it is.
            if (Animator == null)
            {
                createdAnimator = new AreaSeriesAnimator() { Series = this };
                return createdAnimator;
            }

            return Animator;
        }

        /// <summary>
        /// Constructs an AreaSeriesBase.
        /// </summary>
        public AreaSeriesBase()
        {
            // Matches the Is3D default of true. The Is3D change callback never runs for that
            // default, so ChartKind has to be set here.
            this.ChartKind = ChartKind.Area;
        }

        #region Overrides

        /// <summary>
        /// Returns true if the data points need highlighting, false otherwise.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            // Area series always report that their data points need no highlighting.
            return false;
        }

        /// <summary>
        /// Returns the brush to use for rendering this series.
        /// </summary>
        internal override Brush SeriesBrush()
        {
            // handle gradient mods if they exist, create default ones if not.
            ColorShift shift1 = this.GradientTopColorShift;
            // A null shift means it is not set; only when both shifts are null is the chart-level
            // gradient consulted.
            ColorShift shift2 = this.GradientBottomColorShift;

            // If there are no color shifts, then see if a gradient has been specified on the owning chart.
            if ((shift1 == null) && (shift2 == null))
            {
                // The owning chart is asked for shape info under the "Area" key. Anything other
                // than a LinearColorShiftGradient, including null, falls through to the
                // color-shift gradient below.
                LinearColorShiftGradient structGrad = this.Chart.GetSeriesShapeInfo("Area") as
                    LinearColorShiftGradient;

                if (structGrad != null)
                {
                    // The chart's gradient object is switched to bounding-box mapping in place, so
                    // it stretches over each area's own bounds; its brush is then built from
                    // ActualColor.
                    structGrad.MappingMode = BrushMappingMode.RelativeToBoundingBox;
                    return structGrad.GetBrush(ActualColor);
                }
            }

            // When only one shift is set, the other becomes a default ColorShift, so both gradient
            // stops always have values.
            if (shift1 == null)
                shift1 = new ColorShift();
            if (shift2 == null)
                shift2 = new ColorShift();

            return SeriesBrushHandlingColorShiftGradient(shift1, shift2);
        }

        /// <summary>
        /// Returns a gradient brush for the specified set of shifts.
        /// </summary>
        /// <param name="topShift">ColorShift for the top.</param>
        /// <param name="bottomShift">ColorShift for the bottom.</param>
        /// <returns>LinearGradientBrush</returns>
        internal LinearGradientBrush SeriesBrushHandlingColorShiftGradient(ColorShift topShift, ColorShift bottomShift)
        {
            DataDimension yDim = this.YAxisMapping.Dimension;

            double yFullMinVisible, yFullMaxVisible;
            // The gradient spans from the smallest Y0Logical to the largest Y1Logical over all
            // data points, not the full axis range.
            this.GetVisibleYRange(out yFullMinVisible, out yFullMaxVisible);

            Point fullTop = CoordinateSystem.Logical2Device(0, this.YAxisMapping.ActualLogicalMinValue, Z0);
            Point fullBottom = CoordinateSystem.Logical2Device(0, this.YAxisMapping.ActualLogicalMaxValue, Z0);

            // Both ends are mapped to device space at logical X 0 and depth Z0, and only their Y
            // coordinates are used below. fullTop comes from the minimum and fullBottom from the
            // maximum.
            fullTop = CoordinateSystem.Logical2Device(0, yFullMinVisible, Z0);
            fullBottom = CoordinateSystem.Logical2Device(0, yFullMaxVisible, Z0);

            // Offset 0 carries the top shift and offset 1 the bottom shift; each stop copies the
            // alpha, brightness, hue and saturation shifts.
            LinearColorShiftGradient gradient = new LinearColorShiftGradient();
            gradient.ColorShiftStops.Add(new ColorShiftStop()
            {
                Offset = 0.0,
                AlphaShift = topShift.AlphaShift,
                BrightnesShift = topShift.BrightnessShift,
                HueShift = topShift.HueShift,
                SaturationShift = topShift.SaturationShift
            });
            gradient.ColorShiftStops.Add(new ColorShiftStop()
            {
                Offset = 1.0,
                AlphaShift = bottomShift.AlphaShift,
                BrightnesShift = bottomShift.BrightnessShift,
                HueShift = bottomShift.HueShift,
                SaturationShift = bottomShift.SaturationShift
            });
            gradient.StartPoint = new Point(0.0, 0.0);
            // With absolute mapping, the gradient vector runs from 0 to the device distance
            // between the two ends, and the translation by fullBottom.Y moves it into place. For
            // example, if fullBottom.Y is 40 and fullTop.Y is 240, the vector runs 0 to 200 and
            // after translation covers device Y 40 to 240, which puts the top shift at the maximum
            // value and the bottom shift at the minimum.
            gradient.EndPoint = new Point(0.0, fullTop.Y - fullBottom.Y);
            gradient.MappingMode = BrushMappingMode.Absolute;
            
            // The brush tint is ActualColor as modified by each stop's shifts.
            LinearGradientBrush brush = gradient.GetBrush(this.ActualColor) as LinearGradientBrush;

            brush.Transform = new TranslateTransform()
            {
                X = 0.0,
                Y = fullBottom.Y
            };

            return brush;
        }

        /// <summary>
        /// Scans every data point for the lowest Y0Logical and the highest Y1Logical. For points
        /// whose (Y0, Y1) are (0, 5) and (2, 8), it yields 0 and 8.
        /// </summary>
        private void GetVisibleYRange(out double yMinLogical, out double yMaxLogical)
        {
            // The seeds start at the opposite extremes so the first point replaces both; with no
            // data points, the outputs stay double.MaxValue and double.MinValue.
            yMinLogical = double.MaxValue;
            yMaxLogical = double.MinValue;

            foreach (DataPoint dataPoint in this.DataPoints)
            {
                yMinLogical = Math.Min(yMinLogical, dataPoint.Y0Logical);
                yMaxLogical = Math.Max(yMaxLogical, dataPoint.Y1Logical);
            }
        }

        #endregion Overrides
    }
}
