using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    /// <summary>
    /// Base of the gauges' animators (part 002). An animator builds a storyboard that fits the
    /// time it is allowed and runs it; unlike part 009's animators it has no start and end states
    /// to snap its target to, since each subclass's storyboard starts and holds the values itself.
    /// </summary>
    public abstract class Animator : DependencyObject {
        /// <summary>
        /// Default is 1000 ms with QuarticEase.
        /// </summary>
        public Animator() {
            this.DesiredDurationMs = 1000.0;
            this.EasingFunction = new QuarticEase();
        }

        /// <summary>
        /// Runs the animator at once for the given time.
        /// </summary>
        public static void Animate(Animator animator, TimeSpan duration) {
            animator.Animate(0, duration.TotalMilliseconds);
        }

        public DependencyObject TargetObject { get; set; }

        public IEasingFunction EasingFunction { get; set; }

        public bool AutoReverse { get; set; }

        /// <summary>
        /// Virtual because CompositeAnimator computes it from its children and ignores assignments.
        /// </summary>
        public virtual double DesiredDurationMs { get; set; }

        /// <summary>
        /// Starts the storyboard that fits durationMs after beginTimeMs. Nothing runs when
        /// GetStoryboard returns null.
        /// </summary>
        public virtual void Animate(double beginTimeMs, double durationMs) {
            this.sb = this.GetStoryboard(durationMs);
            if (this.sb == null) {
                return;
            }
            this.sb.BeginTime = TimeSpan.FromMilliseconds(beginTimeMs);
            this.sb.Begin();
        }

        /// <summary>
        /// Returns a storyboard, not yet running, that lasts allowedTimeMs.
        /// </summary>
        public abstract Storyboard GetStoryboard(double allowedTimeMs);

        protected Storyboard sb;
    }
}
