/*
 * Drives an effect by animating its own Progress property, from 0 to 1 by default, and handing
 * each new value to HandleProgress. Subclasses override HandleProgress to update the target
 * element. The storyboard targets the animator itself rather than the element, so the effect can
 * be anything a subclass computes from one number.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class ProgressAnimator : Animator {
        #region Dependency properties
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(ProgressAnimator), new PropertyMetadata(new PropertyChangedCallback(OnProgressChanged)));
        #endregion

        public ProgressAnimator()
            : base() {
            this.From = 0;
            this.To = 1;
        }

        public object From { get; set; }
        public object To { get; set; }
        public object By { get; set; }

        public override Storyboard GetStoryboard(double allowedTimeMs) {
            Storyboard storyboard = new Storyboard();

            DoubleAnimation timeline = new DoubleAnimation();

            if (this.From != null) {
                timeline.From = Convert.ToDouble(this.From);
            }
            if (this.To != null) {
                timeline.To = Convert.ToDouble(this.To);
            }
            if (this.By != null) {
                timeline.By = Convert.ToDouble(this.By);
            }

            if (this.EasingFunction != null) {
                timeline.EasingFunction = this.EasingFunction;
            }

            timeline.Duration = new Duration(TimeSpan.FromMilliseconds(allowedTimeMs));
            timeline.AutoReverse = this.AutoReverse;

            Storyboard.SetTarget(timeline, this);
            Storyboard.SetTargetProperty(timeline, new PropertyPath("Progress"));

            storyboard.Children.Add(timeline);

            return storyboard;
        }

        internal virtual void HandleProgress(double p) {
        }

        public double Progress {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Every value the storyboard produces passes through here to the subclass's
        /// HandleProgress.
        /// </summary>
        private static void OnProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            ProgressAnimator animator = (ProgressAnimator)o;
            if (e.NewValue != null) {
                animator.HandleProgress((double)e.NewValue);
            }
        }
    }
}
