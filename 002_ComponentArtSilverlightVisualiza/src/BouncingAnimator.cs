/*
 * Moves a Canvas-positioned element between two points as progress runs from 0 to 1. The x
 * position is always linear; y bounces when the end lies lower on the canvas than the start, and
 * is linear otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class BouncingAnimator : ProgressAnimator {
        public BouncingAnimator()
            : base() {
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }

        internal override void HandleProgress(double p) {
            FrameworkElement element = this.TargetObject as FrameworkElement;

            Point start = this.StartPoint;
            Point finish = this.EndPoint;

            double y, x;
            if (finish.Y > start.Y)
            {
                // y equals finish.Y whenever p is a multiple of 1/6, including 0, and arcs back
                // toward start.Y in between, with each arc lower than the last: at p = 1/12 the
                // height is 2^(-5/12), about 0.75, of the gap.
                double damping = Math.Pow(2, -5 * p);
                y = finish.Y + (start.Y - finish.Y) * damping * Math.Abs(Math.Sin(6 * Math.PI * p));
            }
            else
            {
                y = p*finish.Y + (1-p)*start.Y;
            }

            x = p*finish.X + (1-p)*start.X;

            element.SetValue(Canvas.LeftProperty, x);
            element.SetValue(Canvas.TopProperty, y);
        }        
    }
}
