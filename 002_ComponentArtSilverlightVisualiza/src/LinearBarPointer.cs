/*
 * Draws a bar pointer on a linear gauge as a rectangle running from the scale's minimum value to
 * the current value. OnApplyTemplate creates the rectangle. Each Draw then sizes it and positions
 * it along the gauge's orientation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class LinearBarPointer : BarPointer
    {
        private bool templateApplied;

        private Rectangle bar;

        /// <summary>
        /// Initializes a new instance of the LinearBarPointer class.
        /// </summary>
        public LinearBarPointer()
            : base()
        {
            this.DefaultStyleKey = typeof(LinearBarPointer);
        }

        /// <summary>
        /// Template setup.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            bar = new Rectangle();
            layoutRoot.Children.Add(bar);
            templateApplied = true;
        }

        protected override void Draw()
        {
            base.Draw();
            // Draw can run before the template is applied, and bar is still null until then.
            if (!templateApplied)
                return;

            LinearScale linearScale = this.ScaleContext.Scale as LinearScale;
            Point minPoint = linearScale.CalculatePoint(linearScale.MinValue);
            Point valuePoint = linearScale.CalculatePoint(this.Value);

            if ((this.ScaleContext.Gauge as LinearGauge).Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // The length is the distance between the two scale points, and the top is the
                // smaller Y, so the bar works in either direction. For example, min at Y=200 and
                // value at Y=80 give height 120 and top 80.
                bar.Height = Math.Abs(minPoint.Y - valuePoint.Y);
                bar.Width = Size;

                bar.SetValue(Canvas.TopProperty, Math.Min(minPoint.Y,valuePoint.Y));
                // Across the scale, the bar is centered on the minimum point.
                bar.SetValue(Canvas.LeftProperty, minPoint.X - bar.Width / 2);
            }
            else
            {
                bar.Height = Size;
                bar.Width = Math.Abs(minPoint.X - valuePoint.X);

                bar.SetValue(Canvas.TopProperty, minPoint.Y - bar.Height / 2);
                bar.SetValue(Canvas.LeftProperty, Math.Min(minPoint.X, valuePoint.X));
            }

            bar.Fill = this.Foreground;
        }
    }
}
