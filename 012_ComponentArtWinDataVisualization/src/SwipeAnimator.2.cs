/*
 * Reveals a FrameworkElement by sweeping a linear-gradient opacity mask across it. When SetStatus
 * receives From, it builds four gradient stops: two outer stops fixed outside the 0–1 range, and
 * two moving stops, A (opaque) and B (transparent). The gap between A and B equals Smoothness and
 * forms the fade edge. HandleProgress moves A and B linearly from their start offsets to their end
 * offsets as p goes from 0 to 1, so the opaque region grows across the element. SetStatus with
 * From has to run before HandleProgress, because that call creates the stops HandleProgress moves.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// An Animator class that performs the Swipe effect.
    /// </summary>
    /// <remarks>
    /// Swipe operates by altering the OpacityMask property of the target object.
    /// </remarks>
    public class SwipeAnimator : ProgressAnimator
    {
        /// <summary>
        /// Smoothness defaults to 0.5 and is clamped to 0–1 when the mask is built; it is the width
        /// of the fade band in gradient offset units.
        /// </summary>
        public static readonly DependencyProperty SmoothnessProperty = DependencyProperty.Register("Smoothness", typeof(double), typeof(SwipeAnimator), new PropertyMetadata(0.5, OnSmoothnessChanged));
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(SwipeDirection), typeof(SwipeAnimator), new PropertyMetadata(SwipeDirection.Horizontal, OnDirectionChanged));

        [SecuritySafeCritical]
        public SwipeAnimator()
        {
        }

        /// <summary>
        /// Gets or sets the chart involved in the animator.
        /// </summary>
        public ChartBase Chart
        {
            [SecurityCritical, SecurityTreatAsSafe]
            get;
            [SecurityCritical, SecurityTreatAsSafe]
            set;
        }

        /// <summary>
        /// Gets or sets the Smoothness property, that determines the start and end offset of the swipe gradient.
        /// </summary>
        public double Smoothness
        {
            get { return (double)GetValue(SmoothnessProperty); }
            set { SetValue(SmoothnessProperty, value); }
        }

        [SecurityCritical, SecuritySafeCritical]
        private static void OnSmoothnessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SwipeAnimator animator = (SwipeAnimator)o;
        }

        /// <summary>
        /// Gets or sets the Direction property, which determines the direction of the swipe.
        /// </summary>
        public SwipeDirection Direction
        {
            get { return (SwipeDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        [SecurityCritical, SecuritySafeCritical]
        private static void OnDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SwipeAnimator animator = (SwipeAnimator)o;
        }

        /// <summary>
        /// Start (p0) and end (p1) offsets of the moving opaque stop A and the moving transparent
        /// stop B.
        /// </summary>
        private double Ap0, Ap1;
        private double Bp0, Bp1;
        /// <summary>
        /// Fixed offsets of the outer opaque stop (T1) and the outer transparent stop (T0); they
        /// sit at -1 and 2 so the moving stops always lie between them.
        /// </summary>
        private double T1, T0;
        /// <summary>
        /// Kept as fields so HandleProgress can move the same stop instances that the mask brush
        /// holds.
        /// </summary>
        private GradientStop GST1, GSA, GSB, GST0;
        private GradientStopCollection GSC;
        private FrameworkElement visual;

        [SecurityCritical, SecuritySafeCritical]
        public override void SetStatus(AnimationStatus status)
        {
            if (TargetObject == null)
                return;

            // Stored for HandleProgress; targets that are not a FrameworkElement get no mask.
            visual = TargetObject as FrameworkElement;

            if (visual == null)
                return;

            if (status == AnimationStatus.From)
            {
                double smoothness = Math.Min(1, Math.Max(0, Smoothness));
                bool inverse = false;
                double angle = 0;

                // Inverse reverses the sweep. With LinearGradientBrush, angle 0 runs left to right
                // and 90 runs top to bottom, so Vertical reveals from the bottom upward and
                // HorizontalBackwards from the right.
                switch (Direction)
                {
                    case SwipeDirection.Horizontal: angle = 0; break;
                    case SwipeDirection.HorizontalBackwards: inverse = true; angle = 0; break;
                    case SwipeDirection.Vertical: inverse = true; angle = 90; break;
                    case SwipeDirection.VerticalDownwards: angle = 90; break;
                }

                if (inverse)
                {
                    // For example, inverse with smoothness 0.5 moves B from 1 to -0.5 and A from
                    // 1.5 to 0, so the 0–1 range starts transparent and ends opaque.
                    T0 = -1; T1 = 2;
                    Ap0 = 1 + smoothness; Bp0 = 1; Ap1 = 0; Bp1 = -smoothness;
                }
                else
                {
                    // For example, forward with smoothness 0.5 moves A from -0.5 to 1 and B from 0
                    // to 1.5; at p = 0.5, A is 0.25 and B is 0.75, so the element is opaque up to
                    // 0.25 and fades out by 0.75.
                    T1 = -1; T0 = 2;    
                    Ap0 = -smoothness; Bp0 = 0; Ap1 = 1; Bp1 = 1 + smoothness;
                }

                GST1 = new GradientStop
                {
                    Color = Color.FromArgb(0xff, 0x00, 0x00, 0x00),
                    Offset = T1
                };
                GSA = new GradientStop
                {
                    Color = Color.FromArgb(0xff, 0x00, 0x00, 0x00),
                    Offset = Ap0
                };
                GSB = new GradientStop
                {
                    Color = Color.FromArgb(0x00, 0x00, 0x00, 0x00),
                    Offset = Bp0
                };
                GST0 = new GradientStop
                {
                    Color = Color.FromArgb(0x00, 0x00, 0x00, 0x00),
                    Offset = T0
                };

                GSC = new GradientStopCollection();

                // In each direction the stops are added in ascending offset order.
                if (inverse)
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

                LinearGradientBrush mask = new LinearGradientBrush(GSC, angle);
                visual.OpacityMask = mask;
            }

            base.SetStatus(status);
        }

        [SecurityCritical, SecuritySafeCritical]
        public override void HandleProgress(double p)
        {
            if (visual == null)
                return;

            // Linear interpolation: p = 0 gives the start offsets and p = 1 gives the end offsets.
            GSA.Offset = p * Ap1 + (1 - p) * Ap0;
            GSB.Offset = p * Bp1 + (1 - p) * Bp0;
        }
    }
}
