/*
 * Combines several animators into one timeline, each starting at its own offset in milliseconds.
 * The two private lists stay index-aligned because every addition goes through Add, which appends
 * to both or to neither. The combined duration is the latest finish of any child. Building the
 * storyboard scales every child's start and length by the same factor so the whole fits the time
 * allowed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Animation;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges {

    public class CompositeAnimator : Animator {
        #region Private fields
        private Collection<Animator> subAnimators = new Collection<Animator>();
        private Collection<double> beginTime = new Collection<double>();
        #endregion

        public CompositeAnimator()
            : base() {
        }

        public Animator this[int index] {
            get {
                return this.subAnimators[index];
            }
        }

        public int Count {
            get {
                return this.subAnimators.Count;
            }
        }

        public void Clear() {
            this.subAnimators.Clear();
            this.beginTime.Clear();
        }

        public void Add(Animator animator, double beginTimeMs) {
            if (animator != null)
            {
                this.subAnimators.Add(animator);
                this.beginTime.Add(beginTimeMs);
            }
        }

        /// <summary>
        /// The delay counts from the previous entry's start, not its end: after an entry at 0, a
        /// delay of 200 begins at 200 whatever the first entry's length.
        /// </summary>
        public void AppendWithDelay(Animator animator, double delayMs) {
            if (this.Count > 0)
            {
                this.Add(animator, this.beginTime[this.Count - 1] + delayMs);
            }
            else
            {
                this.Add(animator, delayMs);
            }
        }
        public void Add(Animator animator) {
            this.Add(animator, 0);
        }

        /// <summary>
        /// A child starting at 0 lasting 500 and another starting at 200 lasting 500 give 700.
        /// Assigned values are ignored because the length follows from the children.
        /// </summary>
        public override double DesiredDurationMs {
            get {
                double desiredDurationMs = 0;
                for (int i = 0; i < this.Count; i++)
                {
                    double currentDuration = this.beginTime[i] + this[i].DesiredDurationMs;
                    desiredDurationMs = Math.Max(desiredDurationMs, currentDuration);
                }
                return desiredDurationMs;
            }
            set {
                // do nothing
            }
        }

        public override Storyboard GetStoryboard(double allowedTimeMs) {
            double internalDesiredDurationMs = this.DesiredDurationMs;

            // There is nothing to play when there are no children or when all of them finish at
            // time zero.
            if (internalDesiredDurationMs == 0)
            {
                return null;
            }

            // With 700 desired and 350 allowed, the factor is 0.5, so the second child above runs
            // for 250 ms starting at 100. Children that produce no storyboard are left out.
            double allowedTimescale = allowedTimeMs / internalDesiredDurationMs;

            Storyboard storyboard = new Storyboard();

            for (int i = 0; i < this.Count; i++)
            {
                Storyboard sb = this[i].GetStoryboard(allowedTimescale * this[i].DesiredDurationMs);
                if (sb == null)
                {
                    continue;
                }
                sb.BeginTime = TimeSpan.FromMilliseconds(allowedTimescale * this.beginTime[i]);
                
                storyboard.Children.Add(sb);
            }

            storyboard.Duration = TimeSpan.FromMilliseconds(allowedTimeMs);
            storyboard.AutoReverse = this.AutoReverse;

            return storyboard;
        }
    }
}
