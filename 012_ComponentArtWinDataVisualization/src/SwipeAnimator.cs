/*
 * Reveals a visual with a moving soft edge by animating a four-stop gradient opacity mask. At
 * start, Direction picks the gradient angle and whether the edge runs from the near or far side.
 * Smoothness sets the width of the soft edge, and the mask is installed on the target.
 * HandleProgress then only moves the two inner stops between their start and end offsets. At
 * progress 0 the whole visual is transparent and at 1 it is fully opaque.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SwipeAnimator : ProgressAnimator
    {
        /// <summary>
        /// Ap and Bp hold the start (0) and end (1) offsets of the opaque inner stop GSA and the
        /// transparent inner stop GSB; T0 and T1 are the fixed outer stops.
        /// </summary>
        double Ap0, Ap1, Bp0, Bp1, T1, T0, x0Start, x0End, x1Start, x1End, y0Start, y0End, y1Start, y1End;
        GradientStop GST1, GSA, GSB, GST0;
        GradientStopCollection GSC;
        FrameworkElement visual;

        public ChartBase Chart { get; set; }

        public SwipeAnimator()
        {
            
        }

        public double Smoothness
        {
            get { return (double)GetValue(SmoothnessProperty); }
            set { SetValue(SmoothnessProperty, value); }
        }

        public static readonly DependencyProperty SmoothnessProperty = DependencyProperty.Register("Smoothness", typeof(double), typeof(SwipeAnimator), new PropertyMetadata(0.5, OnSmoothnessChanged));

        static void OnSmoothnessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
           SwipeAnimator anim = o as SwipeAnimator;
        }

        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(SwipeDirection), typeof(SwipeAnimator), new PropertyMetadata(SwipeDirection.Horizontal, OnDirectionChanged));

        public SwipeDirection Direction
        {
            get { return (SwipeDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        static void OnDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SwipeAnimator anim = o as SwipeAnimator;
        }

        public override void SetStatus(AnimationStatus status)
        {
            // Without a FrameworkElement target, nothing is set up and the status is not forwarded
            // to the base.
            if (TargetObject == null)
            {
                return;
            }
            visual = TargetObject as FrameworkElement;
            if (visual == null)
            {
                return;
            }

            if (status == AnimationStatus.Begin)
            {
                // k is the width of the soft edge as a fraction of the visual, clamped to 0..1.
                double k = Math.Min(1, Math.Max(0, Smoothness));
                bool backwards = false;
                double gradientDirection = 0;

                x0Start = x0End = y0Start = y0End = 0;
                x1Start = x1End = y1Start = y1End = 1;
                // Horizontal and VerticalDownwards run forward from the left or top, while
                // HorizontalBackwards and Vertical run backwards from the right or bottom. Angle
                // 90 turns the gradient to run top to bottom.
                switch (Direction)
                {
                    case SwipeDirection.Horizontal:
                        x1Start = 0;
                        break;                   

                    case SwipeDirection.HorizontalBackwards:
                        x0Start = 1;
                        backwards = true;
                        break;
                    case SwipeDirection.Vertical:
                        gradientDirection = 90;
                        y0Start = 1;
                        backwards = true;
                        break;
                    case SwipeDirection.VerticalDownwards:
                        gradientDirection = 90;
                        y1Start = 0;
                        break;
                }

                // Backwards, the transparent stop travels from 1 to -k and the opaque stop from 1
                // + k to 0, so the opaque area grows from the far end.
                if (backwards)
                {
                    T0 = -1;
                    T1 = 2;
                    Ap0 = 1 + k;
                    Bp0 = 1;
                    Ap1 = 0;
                    Bp1 = -k;
                }
                else
                {
                    // Forward, the opaque stop travels from -k to 1 and the transparent stop from
                    // 0 to 1 + k. At p = 0 everything in 0..1 is transparent; at p = 1 everything
                    // is opaque.
                    T1 = -1;
                    T0 = 2;
                    Ap0 = -k;
                    Bp0 = 0;
                    Ap1 = 1;
                    Bp1 = 1 + k;
                }

                GST1 = new GradientStop { Color = Color.FromArgb(255, 0, 0, 0), Offset = T1 };
                GSA = new GradientStop { Color = Color.FromArgb(255, 0, 0, 0), Offset = Ap0 };
                GSB = new GradientStop { Color = Color.FromArgb(0, 0, 0, 0), Offset = Bp0 };
                GST0 = new GradientStop { Color = Color.FromArgb(0, 0, 0, 0), Offset = T0 };
                GSC = new GradientStopCollection();
                // Stops are added in increasing offset order, opaque before transparent going
                // forward and the reverse going backwards. The outer stops at -1 and 2 lie beyond
                // the visible 0..1 range.
                if (backwards)
                {
                    GSC.Add(GST0);
                    GSC.Add(GSB);
                    GSC.Add(GSA);
                    GSC.Add(GST1);
                }
                else
                {
                    GSC.Add(GST1);
                    GSC.Add(GSA);
                    GSC.Add(GSB);
                    GSC.Add(GST0);
                }

                LinearGradientBrush lgb = new LinearGradientBrush(GSC, gradientDirection);

                visual.OpacityMask = lgb;
                             
            }
            base.SetStatus(status);
        }

        public override void HandleProgress(double p)
        {
            if (visual == null)
            {
                return;
            }
            // Both inner stops move linearly and stay k apart. With k = 0.5 forward and p = 0.5,
            // GSA is 0.25 and GSB 0.75, so the visual is opaque up to a quarter and faded out by
            // three quarters. The stops belong to the brush already on OpacityMask, so moving them
            // updates the mask without a new brush. This relies on a Begin call having created
            // them.
            GSA.Offset = p * Ap1 + (1 - p) * Ap0;
            GSB.Offset = p * Bp1 + (1 - p) * Bp0;
        }

    }
}
