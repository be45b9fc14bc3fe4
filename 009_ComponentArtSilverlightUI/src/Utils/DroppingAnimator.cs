/*
 * Animates the target element from a start point toward an end point along the straight line
 * between them, overshooting back toward the start in shrinking swings before settling.
 * SetStatus(Begin) fixes both endpoints, defaulting to the current Canvas position, and must
 * precede HandleProgress. Any other status snaps the element to the end point. Unlike the bouncing
 * animator, the same weight drives both axes in every direction.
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
    public class DroppingAnimator : ProgressAnimator
    {
        private static Random Rnd = new Random(13);
        /// <summary>
        /// Per-instance phase in [0,1) drawn from a shared generator with a fixed seed, so
        /// animators created in the same order get the same phases every run.
        /// </summary>
        private double rnd = Rnd.NextDouble();

        private Point P1;
        private Point P2;

        public DroppingAnimator()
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

                if (StartPoint != null)
                {
                    P1 = StartPoint.Value;
                }
                else
                {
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

                HandleProgress(0);
                fe.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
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

         
            // top1 is the share of the distance still toward P1. It lies in [0,1] and falls to 0
            // at p=1. With rnd=0 and p=1/6, (5/6)^2≈0.694 and cos(π)=-1, so top1≈0.694.
            double top1 = (1 - p) * (1 - p);
            top1 = Math.Max(0, top1);
            top1 *= Math.Cos((6 * p + rnd) * Math.PI);
            top1 = Math.Abs(top1);


            double top; 
            double left;

            // Both coordinates use the same weight, so the element stays on the P1–P2 line. With
            // top1=0.694 it sits about 69% of the way back from P2 toward P1.
            top = top1 * P1.Y + (1 - top1) * P2.Y;
            left = top1 * P1.X + (1 - top1) * P2.X;


            fe.SetValue(Canvas.LeftProperty, left);
            fe.SetValue(Canvas.TopProperty, top);


        }
    }
}
