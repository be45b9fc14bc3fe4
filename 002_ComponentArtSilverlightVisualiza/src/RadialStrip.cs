/*
 * Draws the colored band of a radial range inside the LayoutRoot canvas. Each Draw, whether
 * triggered by arrange or by the range, first resizes the child list to match the range's settings
 * and then fills it. A Gradient transition uses one Image holding a per-pixel angular gradient
 * clipped to the band's outline; any other transition uses one filled Path per color stop, each
 * covering its slice of the range. Both kinds of outline are traced from angles supplied by the
 * RadialScale, with thickness tapering from StripStartSize to StripEndSize across the whole range.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using WriteableBitmap = Silverlight.WriteableBitmap;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public class RadialStrip : Container {

        #region Fields

        /// <summary>
        /// Supplies the range, scale and gauge that the strip reads at draw time.
        /// </summary>
        RangeContext rangeContext;
        bool templateApplied;
        /// <summary>
        /// Records the transition the current children were built for; a change makes
        /// CreateStripItems discard them.
        /// </summary>
        ColorStopTransition transition;

        #endregion

        #region Constructors

        internal RadialStrip(RangeContext rangeContext) {
            this.rangeContext = rangeContext;
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            templateApplied = true;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            finalSize = base.ArrangeOverride(finalSize);
            // Redraws on every arrange pass, after the base layout has run.
            Draw();
            return finalSize;
        }

        internal void Draw() {
            if (!templateApplied) {
                return;
            }
            CreateStripItems();
            if (this.transition == ColorStopTransition.Gradient) {
                DrawGradientStrip();
            }
            else {
                DrawSolidStrip();
            }
        }

        private void DrawGradientStrip() {
            RadialRange range = this.rangeContext.Range as RadialRange;
            RadialScale scale = this.rangeContext.Scale as RadialScale;
            LayoutRoot.Visibility = range.StripVisibility;
            int childCount = LayoutRoot.Children.Count;
            ColorStopCollection stripColors = range.StripColors;
            // Nothing is drawn when the strip is collapsed, has no child yet, or has no colors.
            if (LayoutRoot.Visibility == Visibility.Collapsed || childCount == 0 || stripColors.Count == 0) {
                return;
            }
            (LayoutRoot.Children[0] as Image).Source = GetBitmapSource();
            double scaleSize = range.CalculatedSize;
            double startAngle = scale.CalculateAngle(range.MinValue);
            double endAngle = scale.CalculateAngle(range.MaxValue);
            // Places roughly one vertex per 3 pixels of arc at the range radius, never fewer than
            // 6: a quarter turn at radius 120 gives 188.5 / 3, so 62 vertices.
            int numberOfLines = (int)System.Math.Max(6, System.Math.Abs(endAngle - startAngle) * scaleSize / 3);
            double[] angles = scale.CalculateAngleRange(range.MinValue, range.MaxValue, numberOfLines);
            double offset = range.StripOffset;
            double startThickness = range.StripStartSize;
            double endThickness = range.StripEndSize;
            // In relative mode the sizes and the offset are fractions of the range radius;
            // otherwise they are pixels.
            if (range.StripMappingMode == RangeMappingMode.RelativeToRangeSize) {
                startThickness *= scaleSize;
                endThickness *= scaleSize;
                offset *= scaleSize;
            }
            PathFigure figure = new PathFigure();
            // Outer-edge points fill the first half of the segments from start to end, and
            // inner-edge points fill the second half from end back to start. The list therefore
            // walks out along the outer edge and back along the inner one.
            int numberOfSegments = numberOfLines * 2;
            for (int i = 0; i < numberOfSegments; i++) {
                figure.Segments.Add(new LineSegment());
            }
            for (int i = 0; i < numberOfLines; i++) {
                double angle = angles[i];
                // Tapers linearly between the two sizes; numberOfLines is at least 6, so the
                // divisor is never zero.
                double thickness = startThickness + ((endThickness - startThickness) * (i / (double)(numberOfLines - 1)));
                double dist;
                // Inside puts the band's outer edge on the range radius, Middle centers the band
                // there, and any other position puts its inner edge there; the offset then moves
                // the whole band.
                if (range.StripPosition == RangePosition.Inside) {
                    dist = -1 * thickness;
                }
                else if (range.StripPosition == RangePosition.Middle) {
                    dist = -0.5 * thickness;
                }
                else {
                    dist = 0;
                }
                double layer = scaleSize + dist + offset;
                LineSegment outer = figure.Segments[i] as LineSegment;
                // Y is subtracted because screen Y grows downward.
                outer.Point = new Point {
                    X = scale.CalculatedCenterPoint.X + ((layer + thickness) * System.Math.Cos(angle)),
                    Y = scale.CalculatedCenterPoint.Y - ((layer + thickness) * System.Math.Sin(angle)),
                };
                LineSegment inner = figure.Segments[(numberOfLines * 2) - i - 1] as LineSegment;
                inner.Point = new Point {
                    X = scale.CalculatedCenterPoint.X + ((layer) * System.Math.Cos(angle)),
                    Y = scale.CalculatedCenterPoint.Y - ((layer) * System.Math.Sin(angle)),
                };
                // The first inner point is also the last segment's target, so the figure ends
                // where it starts and the outline closes.
                if (i == 0) {
                    figure.StartPoint = inner.Point;
                }
            }
            PathGeometry pathLines = new PathGeometry();
            pathLines.Figures.Add(figure);
            // The full-size gradient image is shown only inside this band.
            LayoutRoot.Clip = pathLines;
        }

        private void DrawSolidStrip() {
            RadialRange range = this.rangeContext.Range as RadialRange;
            RadialScale scale = this.rangeContext.Scale as RadialScale;
            LayoutRoot.Visibility = range.StripVisibility;
            int childCount = LayoutRoot.Children.Count;
            ColorStopCollection stripColors = range.StripColors;
            if (LayoutRoot.Visibility == Visibility.Collapsed || childCount == 0 || stripColors.Count == 0) {
                return;
            }
            ColorStop[] colorStops = stripColors.ToSortedArray();
            double scaleSize = range.CalculatedSize;
            double startAngle = scale.CalculateAngle(range.MinValue);
            double endAngle = scale.CalculateAngle(range.MaxValue);
            double angleRange = endAngle - startAngle;
            for (int i = 0; i < childCount; i++) {
                // Stops are sorted by offset and the child count equals the stop count, so child i
                // is paired with stop i. The first slice is pinned to the range start and the last
                // to its end; with stops at 0.2 and 0.6 over values 0 to 100, the slices cover 0
                // to 60 and 60 to 100.
                ColorStop cs = colorStops[i];
                double ratio1 = i == 0 ? 0 : cs.Offset;
                double ratio2 = i == childCount - 1 ? 1 : colorStops[i + 1].Offset;
                double valueRange = range.MaxValue - range.MinValue;
                double value1 = range.MinValue + (valueRange * ratio1);
                double value2 = range.MinValue + (valueRange * ratio2);
                double angle1 = scale.CalculateAngle(value1);
                double angle2 = scale.CalculateAngle(value2);
                int numberOfLines = (int)System.Math.Max(6, System.Math.Abs(angle2 - angle1) * scaleSize / 3);
                double[] angles = scale.CalculateAngleRange(value1, value2, numberOfLines);
                double offset = range.StripOffset;
                // Thickness is taken from the slice's position in the whole range, not from its
                // own ends, so adjacent slices meet at equal widths and together form one taper.
                double ratioStart = (angle1 - startAngle) / angleRange;
                double ratioEnd = (angle2 - startAngle) / angleRange;
                double startThickness = range.StripStartSize + (ratioStart * (range.StripEndSize - range.StripStartSize));
                double endThickness = range.StripStartSize + (ratioEnd * (range.StripEndSize - range.StripStartSize));
                if (range.StripMappingMode == RangeMappingMode.RelativeToRangeSize) {
                    startThickness *= scaleSize;
                    endThickness *= scaleSize;
                    offset *= scaleSize;
                }
                PathFigure figure = new PathFigure();
                int numberOfSegments = numberOfLines * 2;
                for (int j = 0; j < numberOfSegments; j++) {
                    figure.Segments.Add(new LineSegment());
                }
                for (int j = 0; j < numberOfLines; j++) {
                    double angle = angles[j];
                    double thickness = startThickness + ((endThickness - startThickness) * (j / (double)(numberOfLines - 1)));
                    double dist;
                    if (range.StripPosition == RangePosition.Inside) {
                        dist = -1 * thickness;
                    }
                    else if (range.StripPosition == RangePosition.Middle) {
                        dist = -0.5 * thickness;
                    }
                    else {
                        dist = 0;
                    }
                    double layer = scaleSize + dist + offset;
                    LineSegment outer = figure.Segments[j] as LineSegment;
                    outer.Point = new Point {
                        X = scale.CalculatedCenterPoint.X + ((layer + thickness) * System.Math.Cos(angle)),
                        Y = scale.CalculatedCenterPoint.Y - ((layer + thickness) * System.Math.Sin(angle)),
                    };
                    LineSegment inner = figure.Segments[(numberOfLines * 2) - j - 1] as LineSegment;
                    inner.Point = new Point {
                        X = scale.CalculatedCenterPoint.X + ((layer) * System.Math.Cos(angle)),
                        Y = scale.CalculatedCenterPoint.Y - ((layer) * System.Math.Sin(angle)),
                    };
                    if (j == 0) {
                        figure.StartPoint = inner.Point;
                    }
                }
                PathGeometry pathLines = new PathGeometry();
                pathLines.Figures.Add(figure);
                Path path = LayoutRoot.Children[i] as Path;
                path.Data = pathLines;
                path.Fill = new SolidColorBrush(cs.Color);
            }
        }

        private void CreateStripItems() {
            if (!templateApplied) {
                return;
            }
            int childCount = 0;
            RadialRange range = this.rangeContext.Range as RadialRange;
            RadialScale scale = this.rangeContext.Scale as RadialScale;
            UIElementCollection children = LayoutRoot.Children;
            // A new transition needs a different child type, so the old children and the clip are
            // dropped.
            if (range.StripTransition != transition) {
                children.Clear();
                transition = range.StripTransition;
                LayoutRoot.Clip = null;
            }
            // A hidden strip keeps no children; a gradient needs one Image, and solid slices need
            // one Path per color.
            if (range.StripVisibility == Visibility.Visible) {
                if (transition == ColorStopTransition.Gradient) {
                    childCount = 1;
                }
                else {
                    childCount = range.StripColors.Count;
                }
            }
            // Surplus children are removed from the front and missing ones are appended, leaving
            // the remaining children in place.
            while (children.Count > childCount) {
                children.RemoveAt(0);
            }
            while (children.Count < childCount) {
                if (transition == ColorStopTransition.Gradient) {
                    children.Add(new Image());
                }
                else {
                    children.Add(new Path());
                }
            }
        }

        public BitmapSource GetBitmapSource() {
            RadialGauge gauge = this.rangeContext.Gauge as RadialGauge;
            RadialScale scale = this.rangeContext.Scale as RadialScale;
            RadialRange range = this.rangeContext.Range as RadialRange;
            ColorStopCollection stripColors = range.StripColors;
            // With no sweep there is no angle to spread the colors over.
            if (scale.CalculatedRotationAngle == 0) {
                return null;
            }
            int width = (int)System.Math.Round(gauge.ControlWidth), height = (int)System.Math.Round(gauge.ControlHeight);
            Point center = scale.CalculatedCenterPoint;
            // Shifts pixel coordinates to the scale center with Y pointing up, matching the
            // scale's angle convention.
            double ox = (-1 * center.X), oy = center.Y;
            double angleStart = scale.NormalizeAngle(scale.CalculateAngle(range.MinValue));
            double angleRange = scale.CalculateAngle(range.MaxValue) - scale.CalculateAngle(range.MinValue);
            // Requests one color per bitmap pixel; a pixel's sweep fraction picks the color at
            // round(alpha * lastIndex), so alpha 0.5 with 101 colors picks entry 50.
            Color[] colorRange = stripColors.GetColorRange(width * height, ColorStopTransition.Gradient);
            int lastIndex = colorRange.Length - 1;
            bool relativeSizes = range.StripMappingMode == RangeMappingMode.RelativeToRangeSize;
            double rangeSize = range.CalculatedSize;
            double rangeOffset = range.StripOffset * (relativeSizes ? rangeSize : 1);
            double pi2 = 2 * System.Math.PI;
            double fullAngle = angleStart + pi2;
            double startSize = range.StripStartSize;
            double endSize = range.StripEndSize;
            WriteableBitmap wbp = new WriteableBitmap(width, height);
            int[] pixels = wbp.Pixels;
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    int pos = y * width + x;
                    double X = x + ox;
                    double Y = oy - y;
                    double r = System.Math.Sqrt(System.Math.Pow(X, 2) + System.Math.Pow(Y, 2));
                    double pointAngle = 0;
                    if (r != 0) {
                        // Asin gives an angle from -π/2 to π/2 from the height alone. Points left
                        // of center are then mirrored and negative angles wrapped, giving 0 to 2π;
                        // the exact center gets angle 0.
                        pointAngle = System.Math.Asin(Y / r);
                    }
                    if (X < 0) {
                        pointAngle = System.Math.PI - pointAngle;
                    }
                    if (pointAngle < 0) {
                        pointAngle += pi2;
                    }
                    double alpha;
                    // A point is measured from the start in the sweep's own direction: on a
                    // negative (clockwise) sweep a point above the start lies a full turn back, on
                    // a positive one a point below it lies a full turn on.
                    if (pointAngle > angleStart) {
                        // Worked example with a start of 3.927 rad and a sweep of -4.712 rad: a
                        // point straight up (1.571) takes the second branch, giving (1.571 -
                        // 3.927) / -4.712 = 0.5. A point straight down (4.712) takes this branch,
                        // giving -(10.21 - 4.712) / -4.712 = 1.17, which lies outside the sweep.
                        alpha = (angleRange < 0 ? -1 * (fullAngle - pointAngle) : pointAngle - angleStart) / angleRange;
                    }
                    else {
                        alpha = (angleRange < 0 ? pointAngle - angleStart : pointAngle + pi2 - angleStart) / angleRange;
                    }
                    // Pixels outside the sweep are not written; the color is packed as A, R, G, B
                    // from the high byte down.
                    if (!(alpha < 0 || alpha > 1)) {
                        Color c = colorRange[(int)System.Math.Round(alpha * lastIndex)];
                        pixels[pos] = c.B | (c.G << 8) |
                            (c.R << 16) | (c.A << 24);
                    }
                }
            }
            return wbp;
        }
        #endregion

    }
}
