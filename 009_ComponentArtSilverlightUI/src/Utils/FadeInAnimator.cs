/*
 * Fades the target element in by setting its opacity straight to the progress value. The element's
 * opacity is saved and zeroed on Begin, and the saved value is put back on any other status.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class FadeInAnimator : ProgressAnimator
    {
        /// <summary>
        /// Captured at Begin and restored at the end, so an element that started partly transparent
        /// returns to that value after the animation.
        /// </summary>
        private double savedOpacity; 

        public FadeInAnimator()
            : base()
        {

        }

        public override void SetStatus(Animator.AnimationStatus status)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;

            if (fe == null) return;

            if (status == Animator.AnimationStatus.Begin)
            {
                savedOpacity = fe.Opacity;
                fe.Opacity = 0;
            }
            else
            {
                fe.Opacity = savedOpacity;
            }

            base.SetStatus(status);
        }

        public override void HandleProgress(double p)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;

            if (fe == null) return;

            // Progress maps one-to-one onto opacity, so during the fade it rises toward 1
            // regardless of the saved value.
            fe.Opacity = p;

        }
    }
}
