/*
 * Moves the target element from a start point to an end point on a Canvas by rewriting Canvas.Left
 * and Canvas.Top on each progress tick. Left always moves linearly, and top bounces with decaying
 * height when the path goes downward. SetStatus(Begin) fixes the two endpoints and must run before
 * HandleProgress is driven, because HandleProgress reads them. Any other status snaps the element
 * to the end point, and the call then passes to the base animator.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class BouncingAnimator : ProgressAnimator
    {
        /// <summary>
        /// Shared by every instance and seeded with a fixed value, so the phase offsets handed to
        /// successive animators repeat the same way on every run.
        /// </summary>
        private static Random Rnd = new Random(13);
        /// <summary>
        /// Phase offset in [0,1) for this instance. HandleProgress adds it inside the cosine so
        /// animators created together do not bounce in step.
        /// </summary>
        private double rnd = Rnd.NextDouble();

        private Point P1;
        private Point P2; 

        public BouncingAnimator()
            : base()
        {

        }

        public Point? StartPoint { get; set; }
        public Point? EndPoint { get; set; }


        public override void SetStatus(AnimationStatus status)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;
            

            if (fe == null) return;
            

            if (status == AnimationStatus.Begin)
            {

                if(StartPoint != null) 
                { 
                    P1 = StartPoint.Value;
                }
                else
                {
                    // Without a StartPoint, the element's current Canvas position is the start. P2
                    // below uses the same fallback, so with neither point set the element stays
                    // where it is.
                    P1 = new Point((double)fe.GetValue(Canvas.LeftProperty),
                            (double)fe.GetValue(Canvas.TopProperty));
                }

                if (EndPoint != null)
                {
                    P2 = EndPoint.Value;
                }
                else
                {
                    P2 = new Point((double)fe.GetValue(Canvas.LeftProperty),
                            (double)fe.GetValue(Canvas.TopProperty));
                }
                    

                // Places the element at the progress-0 position. HandleProgress makes it Visible,
                // so it is collapsed again right after until real progress arrives.
                HandleProgress(0); 
                fe.Visibility = System.Windows.Visibility.Collapsed;

            }
            else
            {
                // Any status other than Begin snaps the element to the end point.
                fe.SetValue(Canvas.LeftProperty, P2.X);
                fe.SetValue(Canvas.TopProperty, P2.Y);  
            }

            base.SetStatus(status);
        }

        public override void HandleProgress(double p)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;

            if (fe == null) return;

            fe.Visibility = System.Windows.Visibility.Visible;
       
            double left = p * P2.X + (1 - p) * P1.X;

            double top; 

            // The bounce only applies when the end lies below the start, meaning a larger Y on the
            // Canvas. Upward or level moves take the linear branch.
            if (P2.Y > P1.Y)
            { 

                double top2 = (1 - p) * (1 - p);
                top2 = Math.Max(0, top2);
                top2 *= Math.Cos((6 * p + rnd) * Math.PI);
                
                // |top2| is the fraction of the vertical gap still above P2, and it reaches 0 at
                // p=1. With rnd=0 and p=0.5, (1-p)^2=0.25 and cos(3π)=-1, so top = P2.Y +
                // 0.25*(P1.Y-P2.Y).
                top = P2.Y + (P1.Y - P2.Y) * Math.Abs(top2);

            }
            else
            {
                top = p * P2.Y + (1 - p) * P1.Y;
            }
       
            fe.SetValue(Canvas.LeftProperty, left);
            fe.SetValue(Canvas.TopProperty, top);
    
        }

    }
}
