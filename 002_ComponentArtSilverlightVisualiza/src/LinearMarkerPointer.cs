/*
 * Places a marker pointer on a linear gauge at the scale point for its current value. After the
 * template has been applied, each draw asks the LinearScale for the point of Value and offsets the
 * control by half the pointer's height. It then rotates the pointer by a multiple of 90 degrees.
 * The gauge's orientation picks the offset direction and adds a quarter turn, and IsReversed adds
 * a half turn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Represents a marker pointer on a linear scale.
    /// </summary>
    public class LinearMarkerPointer : MarkerPointer
    {
        private bool templateApplied;


        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearMarkerPointer()
        {
            // The base MarkerPointer style key is shared, so this subclass needs no style of its
            // own.
            this.DefaultStyleKey = typeof(MarkerPointer);
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.templateApplied = true;
        }

        protected override void Draw()
        {

            base.Draw();
            // Until OnApplyTemplate sets the flag, only the base draw runs and no position or
            // rotation is set.
            if (!templateApplied) return;

            ScaleContext context = ScaleContext;
            Point point = (context.Scale as LinearScale).CalculatePoint(Value);

            double height = canvasPointer.Height;
            // Example: a reversed pointer on a vertical gauge gets 180 + 90 = 270 degrees, and a
            // plain horizontal one stays at 0.
            double angle = 0;
            if (IsReversed)
                angle += 180;

            if ((context.Gauge as LinearGauge).Orientation == Orientation.Vertical)
            {
                angle += 90;
                SetValue(Canvas.LeftProperty, point.X + height / 2);
                SetValue(Canvas.TopProperty, point.Y);
            }
            else
            {
                SetValue(Canvas.LeftProperty, point.X);
                SetValue(Canvas.TopProperty, point.Y - height / 2);
            }


            // At zero degrees the turn of an earlier draw is cleared.
            if (angle != 0)
            {
                // Turning about the pointer canvas's centre leaves the Left/Top placement above
                // unchanged apart from the turn.
                RotateTransform rotation = new RotateTransform
                {
                    Angle = angle,
                    CenterX = canvasPointer.Width / 2,
                    CenterY = canvasPointer.Height / 2
                };
                RenderTransform = rotation;
            }
            else
            {
                RenderTransform = null;
            }
        }

   
    }
}
