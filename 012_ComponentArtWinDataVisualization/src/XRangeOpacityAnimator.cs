/*
 * Fades the chart's centre canvas outside a range of X values by rebuilding a horizontal opacity
 * mask on every tick. The range ends are converted once at start from axis coordinates to device
 * x. HandleProgress turns progress into the alpha of everything outside the range, while the range
 * itself stays fully opaque.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;


namespace ComponentArt.Win.DataVisualization.Charting
{
    public class XRangeOpacityAnimator : ProgressAnimator
    {

        double x0Canvas;
        double x1Canvas;
        double canvasWidth;
        double canvasHeight;
        FrameworkElement visual;


        /// <summary>
        /// fadeIn chooses the From and To pair: 0 to 1 for fading in, 1 to 0 for fading out.
        /// </summary>
        public XRangeOpacityAnimator(ChartBase chart, object x0Coordinate, object x1Coordinate, bool fadeIn) : this()
        {
            Chart = chart;
            X0Coordinate = x0Coordinate;
            X1Coordinate = x1Coordinate;
            if (fadeIn)
            {
                From = 0;
                To = 1;
            }
            else
            {
                From = 1;
                To = 0;
            }
        }

        public XRangeOpacityAnimator()
        {
        }

        public ChartBase Chart
        {
            get;
            set;
        }

        public object X0Coordinate
        {
            get;
            set;
        }

        public object X1Coordinate
        {
            get;
            set;
        }

        public override void SetStatus(AnimationStatus status)
        {

            // With no chart, or with neither coordinate set, nothing is prepared and the status is
            // not forwarded to the base.
            if (Chart == null || ((X0Coordinate == null) && X1Coordinate == null)) return;

            if (status == AnimationStatus.Begin)
            {
                // A single given coordinate is used for both ends, so the range covers just that
                // one value.
                if (X0Coordinate == null)
                {
                    X0Coordinate = X1Coordinate;
                }
                else if (X1Coordinate == null)
                {
                    X1Coordinate = X0Coordinate;
                }

                visual = Chart.CenterCanvas;
                canvasWidth = Chart.CoordinatesMapping.Width;
                canvasHeight = Chart.CoordinatesMapping.Height;

                AxisCoordinatesMapping xmapping = Chart.XAxis.AxisMapping;
                DataDimension xmapdimension = xmapping.Dimension;
                // LogicalMin of the first coordinate and LogicalMax of the second make the range
                // span the full extent of both end values.
                x0Canvas = xmapping.Logical2Device(xmapdimension.LogicalMin(X0Coordinate));
                x1Canvas = xmapping.Logical2Device(xmapdimension.LogicalMax(X1Coordinate));

            }

            base.SetStatus(status);

        }

        public override void HandleProgress(double p)
        {

            GradientStopCollection gsc = new GradientStopCollection();


            GradientStop gs = new GradientStop();

            // The outside colour is black with alpha p * 255, so p = 0.5 gives alpha 127. The
            // inside colour is always fully opaque.
            Color gradientStopColorFrom = Color.FromArgb(
                (byte)(p * 255),
                0, 0, 0);

            Color gradientStopColorTo = Color.FromArgb(
                255,
                0, 0, 0);


            gs.Color = gradientStopColorFrom;
            gs.Offset = 0;

            gsc.Add(gs);

            gs = new GradientStop();

            // Each range edge gets a one-pixel ramp. With width 500, x0 100 and x1 200, the stops
            // are 0 and 0.198 outside, 0.2 and 0.4 inside, then 0.402 and 1 outside. The edge
            // stops are left out when the range comes within one pixel of either side.
            if (x0Canvas > 1)
            {
                gs.Color = gradientStopColorFrom;
                gs.Offset = (x0Canvas - 1) / canvasWidth;
                gsc.Add(gs);
            }

            gs = new GradientStop();

            gs.Color = gradientStopColorTo;
            gs.Offset = x0Canvas / canvasWidth;
            gsc.Add(gs);

            gs = new GradientStop();

            gs.Color = gradientStopColorTo;
            gs.Offset = x1Canvas / canvasWidth;
            gsc.Add(gs);

            if (x1Canvas < canvasWidth - 1)
            {
                gs = new GradientStop();

                gs.Color = gradientStopColorFrom;
                gs.Offset = (x1Canvas + 1) / canvasWidth;
                gsc.Add(gs);

                gs = new GradientStop();

                gs.Color = gradientStopColorFrom;
                gs.Offset = 1;
                gsc.Add(gs);
            }
            // Angle 0 lays the gradient left to right, and a new brush replaces the canvas's
            // OpacityMask on every tick.
            LinearGradientBrush lgb = new LinearGradientBrush(gsc, 0);

            visual.OpacityMask = lgb;

        }

    }
}
