/*
 * Positions the major and minor tick marks of a linear gauge range. Each arrange pass runs Draw.
 * Draw first has CreateTickMarks recompute the tick values and their scale points, and grow or
 * shrink two child canvases to one mark per value. It then places every mark with PlotTickMark.
 * The range and scale come from the shared RangeContext and are cast to their linear types. Theme
 * styles are kept in fields and copied to new and existing marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public class LinearTickMarkGroup : Container, IThemeable {
        RangeContext rangeContext;
        Canvas majorTickMarks;
        Canvas minorTickMarks;
        /// <summary>
        /// Set by OnApplyTemplate. Until then Draw returns at once, because the two canvases do not
        /// yet exist.
        /// </summary>
        bool templateApplied;
        Theme theme;

        /// <summary>
        /// CreateTickMarks keeps these in step: majorPoints[i] is the scale point for
        /// majorValues[i], and the major canvas holds one child per value. Draw relies on this when
        /// it indexes children by i.
        /// </summary>
        double[] majorValues = new double[] { };
        Point[] majorPoints = new Point[] { };

        /// <summary>
        /// Follows the same pairing and child-count rule as the major arrays, for the minor canvas.
        /// </summary>
        double[] minorValues = new double[] { };
        Point[] minorPoints = new Point[] { };

        Style majorTickMarkStyle;
        Style minorTickMarkStyle;

        internal LinearTickMarkGroup(RangeContext rangeContext) {
            this.rangeContext = rangeContext;
        }

        internal double[] MajorValues { get { return majorValues; } }
        internal Point[] MajorAngles { get { return majorPoints; } }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The minor canvas is added first, so major marks are drawn later and sit on top where
            // the two overlap.
            minorTickMarks = new Canvas();
            majorTickMarks = new Canvas();
            LayoutRoot.Children.Add(minorTickMarks);
            LayoutRoot.Children.Add(majorTickMarks);
            templateApplied = true;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            finalSize = base.ArrangeOverride(finalSize);
            // Draw runs on every arrange pass, so any layout change replots all marks.
            Draw();
            return finalSize;
        }

        internal void Draw() {
            if (!templateApplied) { return; }
            CreateTickMarks();
            // The range must be a LinearRange. A hidden set has empty arrays, so its loop below
            // does nothing.
            LinearRange range = rangeContext.Range as LinearRange;
            
            majorTickMarks.Visibility = range.MajorTickMarkVisibility;
            minorTickMarks.Visibility = range.MinorTickMarkVisibility;

            int n = majorValues.Length;
            for (int i = 0; i < n; i++) {
                if (majorTickMarks != null) {
                    MajorTickMark tickMark = (MajorTickMark)majorTickMarks.Children[i];
                    PlotTickMark(tickMark, majorPoints[i], range.MajorTickMarkSize, range.MajorTickMarkOffset, range.MajorTickMarkPosition, range.MajorTickMarkStretch, range.MajorTickMarkMappingMode, range.MajorTickMarkOrientation);
                }
            }

            n = minorValues.Length;
            for (int i = 0; i < n; i++) {
                if (minorTickMarks != null) {
                    MinorTickMark tickMark = (MinorTickMark)minorTickMarks.Children[i];
                    PlotTickMark(tickMark, minorPoints[i], range.MinorTickMarkSize, range.MinorTickMarkOffset, range.MinorTickMarkPosition, range.MinorTickMarkStretch, range.MinorTickMarkMappingMode, range.MinorTickMarkOrientation);
                }
            }
        }

        private void CreateTickMarks() {
            LinearRange range = rangeContext.Range as LinearRange;
            LinearScale scale = rangeContext.Scale as LinearScale;

            // A NaN step means unset, and the range then supplies a default from
            // CalculateDefaultStep.
            double majorStep = range.MajorTickMarkStep;
            if (double.IsNaN(range.MajorTickMarkStep)) { 
                majorStep = range.CalculateDefaultStep();
            }
            // A hidden set gets empty arrays, which the loops below turn into zero marks.
            bool majorVisible = range.MajorTickMarkVisibility == Visibility.Visible;
            majorValues = majorVisible ? range.CalculateValueRange(majorStep) : new double[] { };
            majorPoints = majorVisible ? scale.CalculatePointRange(majorValues) : new Point[] { };

            int n = majorValues.Length;
            UIElementCollection majorTickMarkCollection = majorTickMarks.Children;
            // Surplus marks are removed from the front and unhooked from SizeChanged, so removed
            // marks no longer trigger arranges. New marks get the current style, the handler and
            // any template set on the range.
            while (majorTickMarkCollection.Count > n) {
                MajorTickMark tickMark = majorTickMarkCollection[0] as MajorTickMark;
                tickMark.SizeChanged -= new SizeChangedEventHandler(tickMark_SizeChanged);
                majorTickMarkCollection.RemoveAt(0);
            }
            while (majorTickMarkCollection.Count < n) {
                MajorTickMark tickMark = new MajorTickMark();
                tickMark.Style = majorTickMarkStyle;
                tickMark.SizeChanged += new SizeChangedEventHandler(tickMark_SizeChanged);
                if (range.MajorTickMarkTemplate != null) { tickMark.Template = range.MajorTickMarkTemplate; }
                majorTickMarkCollection.Add(tickMark);
            }

            double minorStep = range.MinorTickMarkStep;
            if (double.IsNaN(range.MinorTickMarkStep)) {
                // With no explicit minor step, the major step is divided. 10 gives 2 (divided by
                // 5). 8 gives 2 (divided by 4, since 8/4 = 2 is even). 4 gives 2 (divided by 2,
                // since 4/4 = 1 is odd). 3 gives 1.5 (divided by 2).
                if (majorStep % 5 == 0) {
                    minorStep = majorStep / 5;
                } else if (majorStep % 2 == 0 && (majorStep / 4) % 2 == 0) {
                    minorStep = majorStep / 4;
                } else {
                    minorStep = majorStep / 2;
                }
            }

            bool minorVisible = range.MinorTickMarkVisibility == Visibility.Visible;
            minorValues = minorVisible ? range.CalculateValueRange(minorStep, 0, true) : new double[] { };
            minorPoints = minorVisible ? scale.CalculatePointRange(minorValues) : new Point[] { };

            n = minorValues.Length;
            UIElementCollection minorTickMarkCollection = minorTickMarks.Children;
            // Follows the same resize and hook rule as the major marks.
            while (minorTickMarkCollection.Count > n) {
                MinorTickMark tickMark = minorTickMarkCollection[0] as MinorTickMark;
                tickMark.SizeChanged -= new SizeChangedEventHandler(tickMark_SizeChanged);
                minorTickMarkCollection.RemoveAt(0);
            }
            while (minorTickMarkCollection.Count < n) {
                MinorTickMark tickMark = new MinorTickMark();
                tickMark.Style = minorTickMarkStyle;
                tickMark.SizeChanged += new SizeChangedEventHandler(tickMark_SizeChanged);
                if (range.MinorTickMarkTemplate != null) { tickMark.Template = range.MinorTickMarkTemplate; }
                minorTickMarkCollection.Add(tickMark);
            }
        }

        void tickMark_SizeChanged(object sender, SizeChangedEventArgs e) {
            // When a mark's size changes, for example when it first gets a measured size, a new
            // arrange is triggered. Draw then replots using the new ActualWidth and ActualHeight.
            this.InvalidateArrange();
        }

        private void PlotTickMark(TickMark tickMark, Point point, double size, double offset, 
            RangePosition position, TickMarkStretch stretch, RangeMappingMode mappingMode, TickMarkOrientation orientation) {
            LinearRange range = rangeContext.Range as LinearRange;
            LinearScale scale = rangeContext.Scale as LinearScale;

            if (stretch == TickMarkStretch.None) {
                // natural size
                size = tickMark.ActualWidth;
            }

            // In RelativeToRangeSize mode, size and offset are fractions of the range's
            // CalculatedSize: 0.1 and 0.05 on 200 give 20 and 10. With stretch None the natural
            // width is kept unscaled.
            double referenceSize = range.CalculatedSize;
            if (mappingMode == RangeMappingMode.RelativeToRangeSize) {
                if (stretch != TickMarkStretch.None) { size *= referenceSize; }
                offset *= referenceSize;
            }

            // w is the horizontal scale that turns the mark's natural width into size: size 20
            // over width 10 gives 2. A zero width gives 1. Only Uniform stretch also scales
            // thickness, so there halfThickness becomes 2 × height / 2.
            double w = tickMark.ActualWidth == 0 ? 1 : (size / tickMark.ActualWidth);
            double thicknessScale = stretch == TickMarkStretch.Uniform ? w : 1;

            double halfThickness = thicknessScale * tickMark.ActualHeight / 2;
            double sizePosition = 0;

            ScaleTransform scaleTransform = new ScaleTransform();
            RotateTransform rotateTransform = new RotateTransform();
            // As in LinearScale.CalculatePoint and LinearStrip, a Vertical scale runs along X.
            bool isHorizontalScale = (scale.Orientation == Orientation.Vertical);

            // The mark is pushed along its length by the full size for the far side (Inside on a
            // horizontal scale, Outside otherwise), by half for Middle, and not at all for other
            // positions.
            if (position == (isHorizontalScale ? RangePosition.Inside : RangePosition.Outside)) {
                // shift by the full size
                sizePosition = 1 * size;
            } else if (position == RangePosition.Middle) {
                // place middle
                sizePosition = 0.5 * size;
            }

            // tick mark pivot at its middle left
            double sign = isHorizontalScale ? +1 : -1;
            // The push runs along +Y for a horizontal scale and along −X otherwise, and then the
            // offset is added. For example, Outside with size 20 and offset 5 on the other
            // orientation gives −20 + 5 = −15.
            double newSizePosition = sign * sizePosition + offset;
            // With the default top-left render origin, each pair of branches covers the same span.
            // In the other orientation, normal rotates 180° from X+n+size and inverted starts at
            // X+n; both fill X+n to X+n+size, centred on Y by halfThickness. Only the mark's
            // direction differs.
            if (isHorizontalScale) {
                if (orientation == TickMarkOrientation.Inverted) {
                    point.X += halfThickness;
                    point.Y += newSizePosition - size;
                    rotateTransform.Angle = 90;
                } else {
                    point.X -= halfThickness;
                    point.Y += newSizePosition;
                    rotateTransform.Angle = -90;
                }
            } else {
                if (orientation == TickMarkOrientation.Inverted) {
                    point.X += newSizePosition;
                    point.Y -= halfThickness;
                } else {
                    point.X += newSizePosition + size;
                    point.Y += halfThickness;
                    rotateTransform.Angle = 180;
                }
            }

            tickMark.SetValue(Canvas.LeftProperty, point.X);
            tickMark.SetValue(Canvas.TopProperty, point.Y);

            // Scaling is applied before rotation, as the group's child order gives. A mark with
            // zero width stays unscaled.
            if (tickMark.ActualWidth > 0) {
                scaleTransform.ScaleX = w;
                if (stretch == TickMarkStretch.Uniform) { scaleTransform.ScaleY = w; }
            }

            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(rotateTransform);
            tickMark.RenderTransform = transformGroup;
        }

        #region IThemeable Members

        public Theme Theme {
            get { return theme; }
            set {  
                // A null theme keeps the previously loaded styles, and OnApplyTheme then reapplies
                // them.
                theme = value;
                if (theme != null) {
                    majorTickMarkStyle = (Style)Theming.GetResource(theme, typeof(MajorTickMark));
                    minorTickMarkStyle = (Style)Theming.GetResource(theme, typeof(MinorTickMark));
                }
                OnApplyTheme();
            }
        }

        /// <summary>
        /// The canvases are null before the template is applied, so only marks that already exist
        /// are restyled. Marks created later take the stored style in CreateTickMarks.
        /// </summary>
        public void OnApplyTheme() {
            if (majorTickMarks != null) {
                foreach (MajorTickMark majorTickMark in majorTickMarks.Children) {
                    majorTickMark.Style = majorTickMarkStyle;
                }
            }
            if (minorTickMarks != null) {
                foreach (MinorTickMark minorTickMark in minorTickMarks.Children) {
                    minorTickMark.Style = minorTickMarkStyle;
                }
            }
        }
        #endregion
    }
}
