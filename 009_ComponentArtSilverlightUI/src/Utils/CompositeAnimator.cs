/*
 * Runs a set of child animators as one timed group, scaling their begin offsets and durations so
 * the group fits a requested time. Children are added with begin offsets in milliseconds. The
 * group's desired length is derived from the latest child end, so it cannot be set directly.
 * Animate starts each child itself and counts their Completed events, raising this animator's own
 * completion after every child has reported. GetStoryboard instead nests the children's
 * storyboards inside one storyboard, using the same scaling.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// Use Count and this[index]
    /// </summary>
    public class CompositeAnimator : Animator
    {
        #region private member fields

        /// <summary>
        /// Children in insertion order; AppendWithDelay measures its offset from the last entry.
        /// </summary>
        protected Collection<Animator> subAnimators = new Collection<Animator>();
        /// <summary>
        /// One delegate instance is kept so the same handler can be both attached to and detached
        /// from each child.
        /// </summary>
        protected EventHandler subAnimatorCompletedHandler;
        /// <summary>
        /// Children finished during the current Animate run; reset to zero at each start.
        /// </summary>
        int nCompleted;

        #endregion

        #region public ctor CompositeAnimator()
        public CompositeAnimator()
        {
            subAnimatorCompletedHandler = new EventHandler(SubAnimatorCompleted);
        }
        #endregion

        #region public Animator this[int index]
        public Animator this[int index]
        {
            get { return subAnimators[index]; }
        }
        #endregion

        #region public int Count
        public int Count
        {
            get { return subAnimators.Count; }
        }
        #endregion

        #region public override void Animate()
        public override void Animate(double beginTimeMs, double durationMs)
        {
            // All children are put in their start state before any of them starts. With no
            // children or a zero derived length, completion is raised at once, so code waiting on
            // Completed is still notified.
            SetStatus(AnimationStatus.Begin);
            double desDuration = DesiredDurationMs;
            if (Count == 0 || desDuration == 0.0)
            {
                // animation is done.
                StoryboardCompleted(this, EventArgs.Empty);
                return;
            }
            // Scale factor from the group's natural length to the requested one; see the
            // DesiredDurationMs example, where Animate(0, 2600) gives k = 2, so the children start
            // at 0 and 600 and run for 1000 and 2000 ms.
            double k = durationMs/desDuration;
            nCompleted = 0;
            for (int i = 0; i < Count; i++)
            {
                // register for sub-completion
                subAnimators[i].Completed += subAnimatorCompletedHandler;
                // The subscription just made must come before this call, because a child composite
                // with no children raises its completion synchronously inside Animate.
                subAnimators[i].Animate(beginTimeMs + k * this[i].BeginTimeMs, k * this[i].DesiredDurationMs);
            }
        }
        #endregion

        #region private void SubAnimatorCompleted(object sender, EventArgs args)
        /// <summary>
        /// Detaches from the finished child, so each child counts once per run, and raises the
        /// group's completion when the count reaches Count.
        /// </summary>
        void SubAnimatorCompleted(object sender, EventArgs args)
        {
            (sender as Animator).Completed -= subAnimatorCompletedHandler;
            nCompleted++;
            if (nCompleted == this.Count)
            {
                StoryboardCompleted(this, EventArgs.Empty);
            }
        }
        #endregion

        #region public override void DumpTrace(string header, int indent)
        /// <summary>
        /// The base version does nothing; each child is traced one level deeper, with its index in
        /// the header.
        /// </summary>
        public override void DumpTrace(string header, int indent)
        {
            base.DumpTrace(header, indent);
            for (int i = 0; i < Count; i++)
            {
                this.subAnimators[i].DumpTrace("Subanimator " + i, indent+1);
            }
        }
        #endregion

        #region public void Clear();
        /// <summary>
        /// Removes the children without stopping any that are running or detaching their completion
        /// handlers.
        /// </summary>
        public void Clear()
        {
            subAnimators.Clear();
        }
        #endregion

        #region public void Add(Animator animator, double beginTimeMs)
        /// <summary>
        /// Null and EmptyAnimator entries are dropped. EmptyAnimator builds no storyboard, so the
        /// base Animate returns before hooking completion, and the child would never report; the
        /// completion count would then never reach Count. The begin offset is written onto the
        /// child itself, replacing any it had.
        /// </summary>
        public void Add(Animator animator, double beginTimeMs)
        {
            if (animator == null) return;
            if (animator is EmptyAnimator) return;
            subAnimators.Add(animator);
            animator.BeginTimeMs = beginTimeMs;
        }
        #endregion

        #region public void AppendWithDelay(Animator animator, double delayMs)
        /// <summary>
        /// The offset is measured from the previous child's begin, not its end. Example: if the
        /// last child begins at 200 ms, a delayMs of 100 gives 300 ms. With no children, the new
        /// one begins at delayMs.
        /// </summary>
        public void AppendWithDelay(Animator animator, double delayMs)
        {
            if (Count > 0)
            {
                Add(animator, this[Count-1].BeginTimeMs + delayMs);
                return;
            }
            Add(animator, delayMs);
        }
        #endregion

        #region public void Add(Animator animator)
        public void Add(Animator animator)
        {
            Add(animator, 0);
        }
        #endregion

        #region public override double DesiredDurationMs : computed getter, ignored setter
        /// <summary>
        /// The group's length is the latest child end (begin plus desired duration) plus this
        /// group's own BeginTimeMs. Example: children at 0 for 500 ms and at 300 for 1000 ms, with
        /// begin 0, give 1300. The setter discards values, so the base constructor's 1000 ms
        /// default and any Duration assignment have no effect.
        /// </summary>
        public override double DesiredDurationMs
        {
            get
            {
                double result = 0;
                for (int i = 0; i < Count; i++)
                {
                    result = Math.Max(result, this[i].BeginTimeMs + this[i].DesiredDurationMs);
                }
                return result + BeginTimeMs;
            }
            set
            {
                // ignore
            }
        }
        #endregion

        #region public override void SetDesiredDurationMs(double duration)
        /// <summary>
        /// Scales each child's desired duration by the ratio of the new length to the current one;
        /// begin offsets are left unchanged. Example: children at 0 for 500 and at 0 for 1000, set
        /// to 2000, give k = 2, so the durations become 1000 and 2000.
        /// </summary>
        public override void SetDesiredDurationMs(double duration)
        {
            double myOldDesiredDuration = DesiredDurationMs;
            double k = duration/myOldDesiredDuration;
            for (int i = 0; i < Count; i++)
            {
                this[i].SetDesiredDurationMs(k*this[i].DesiredDurationMs);
            }
        }
        #endregion

        #region public override Storyboard GetStoryboard(double allowedTimeMs)
        /// <summary>
        /// Builds one storyboard holding each child's storyboard, with every time multiplied by
        /// allowed/desired. A zero derived length yields null, which the base Animate treats as
        /// nothing to run. Children that return null are skipped.
        /// </summary>
        public override Storyboard GetStoryboard(double allowedTimeMs)
        {
            double desDuration = DesiredDurationMs;
            if (desDuration == 0) return null;
            double k = allowedTimeMs / desDuration;

            Storyboard result = new Storyboard();
            for (int i = 0; i < Count; i++)
            {
                Storyboard sb = this[i].GetStoryboard(k*this[i].DesiredDurationMs);
                if (sb != null)
                { 
                    sb.BeginTime = TimeSpan.FromMilliseconds(k * this[i].BeginTimeMs);
                    result.Children.Add(sb);
                }
            }
            // The total length is fixed to the allowed time so the scaled children fit inside it;
            // AutoReverse applies to the whole group.
            result.Duration = TimeSpan.FromMilliseconds(allowedTimeMs);
            result.AutoReverse = AutoReverse;
            return result;
        }
        #endregion

        #region public override void SetStatus(AnimationStatus status)
        /// <summary>
        /// Forwards the status to each child in order; with no children it does nothing.
        /// </summary>
        public override void SetStatus(AnimationStatus status)
        {
            foreach (Animator x in subAnimators)
            {
                x.SetStatus(status);
            }
        }
        #endregion

        #region public override void Dump(int depth)
        /// <summary>
        /// The base version only builds an indent string; children are visited one level deeper.
        /// </summary>
        public override void Dump(int depth)
        {
            base.Dump(depth);
            for (int i = 0; i < subAnimators.Count; i++)
            {
                subAnimators[i].Dump(depth + 1);
            }
        }
        #endregion
    }
}
