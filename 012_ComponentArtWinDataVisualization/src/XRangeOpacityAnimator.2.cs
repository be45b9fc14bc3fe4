/*
 * Fades the chart's center canvas inside or outside an X range by building an opacity-mask
 * gradient. On start it fills a missing range end from the other end, then maps the range to
 * device x on the X axis. Each progress step rebuilds a horizontal gradient that is fully opaque
 * between the two positions and has alpha p everywhere else.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

    public class XRangeOpacityAnimator: ProgressAnimator {
        public XRangeOpacityAnimator(ChartBase chart, object x0Coordinate, object x1Coordinate, bool fadeIn) : this() {
            Chart = chart;
            X0Coordinate = x0Coordinate;
            X1Coordinate = x1Coordinate;

            if (fadeIn) {
                From = 0;
                To = 1;
            } else {
                From = 1;
                To = 0;
            }
        }

        public XRangeOpacityAnimator() : base() { 
        }

        public ChartBase Chart { get; set; }
        public object X0Coordinate { get; set; }
        public object X1Coordinate { get; set; }

        public override void SetStatus(AnimationStatus status) {
            // With no chart, or with neither range end set, the status is dropped before it
            // reaches the base.
            if (Chart == null || (X0Coordinate == null && X1Coordinate == null)) return;

            if (status == AnimationStatus.Started) {
                // A one-sided range collapses to a single coordinate: with only X1 set, X0 becomes
                // equal to X1.
                if (X0Coordinate == null) {
                    X0Coordinate = X1Coordinate;
                } else if (X1Coordinate == null) {
                    X1Coordinate = X0Coordinate;
                }
                visual = Chart.CenterCanvas;
                canvasWidth = Chart.CoordinatesMapping.Width;
                AxisCoordinatesMapping mapping = Chart.XAxis.AxisMapping;
                DataDimension dimension = mapping.Dimension;
                x0Canvas = mapping.Logical2Device(dimension.LogicalMin(X0Coordinate));
                x1Canvas = mapping.Logical2Device(dimension.LogicalMax(X1Coordinate));
            }

            base.SetStatus(status);
        }

        private double x0Canvas, x1Canvas, canvasWidth;
        private FrameworkElement visual;

        public override void HandleProgress(double p) {
            GradientStopCollection gradientStops = new GradientStopCollection();
            GradientStop gradientStop = new GradientStop();
            // Alpha is p scaled to 0..255, so p 0.5 gives alpha 127 outside the range.
            Color opacityColor = Color.FromArgb((byte)((p) * 255), 0, 0, 0);
            Color fullOpacityColor = Color.FromArgb(255, 0, 0, 0);
            gradientStop.Color = opacityColor;
            gradientStop.Offset = 0;
            gradientStops.Add(gradientStop);
            // These edge stops sit one device unit outside the range to give a sharp edge. They
            // are skipped when the range touches a canvas edge, so the offsets stay within 0..1.
            if (x0Canvas > 1) {
                gradientStop = new GradientStop();
                gradientStop.Color = opacityColor;
                gradientStop.Offset = (x0Canvas - 1) / canvasWidth;
                gradientStops.Add(gradientStop);
            }
            gradientStop = new GradientStop();
            gradientStop.Color = fullOpacityColor;
            gradientStop.Offset = x0Canvas / canvasWidth;
            gradientStops.Add(gradientStop);
            gradientStop = new GradientStop();
            gradientStop.Color = fullOpacityColor;
            // Example: width 500 with range 100..200 gives stops at 0, 0.198, 0.2, 0.4, 0.402 and
            // 1.
            gradientStop.Offset = x1Canvas / canvasWidth;
            gradientStops.Add(gradientStop);
            if (x1Canvas < canvasWidth - 1) {
                gradientStop = new GradientStop();
                gradientStop.Color = opacityColor;
                gradientStop.Offset = (x1Canvas + 1) / canvasWidth;
                gradientStops.Add(gradientStop);
                gradientStop = new GradientStop();
                gradientStop.Color = opacityColor;
                gradientStop.Offset = 1;
                gradientStops.Add(gradientStop);
            }

            // Angle 0 makes the gradient run left to right. OpacityMask reads only the alpha
            // channel, so the black color carries nothing but the alpha.
            LinearGradientBrush brush = new LinearGradientBrush(gradientStops, 0); 
            visual.OpacityMask = brush; 
        }
    }
}
