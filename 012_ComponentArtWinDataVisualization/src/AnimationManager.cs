/*
 * Queues chart element animations and plays them one at a time. ProcessChartAnimation first runs
 * the chart's own on-load animator and keeps the queue closed through CanAnimate until it
 * completes. HandleOnLoadAnimationCompleted then opens the queue. AppendAnimator adds or updates
 * entries, and DoAnimation starts the head entry and sets CanAnimate to false. The animator's
 * Completed handler sets CanAnimate back to true, and that setter calls DoAnimation again, so the
 * queue drains in order. SetInitialAnimationState puts queued animators in their Begin state
 * before they play.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class AnimationManager : DependencyObject
    {
        /// <summary>
        /// Works as a first-in, first-out queue: DoAnimation always takes index 0. A target is held
        /// at most once, because AppendAnimator updates an existing entry instead of adding a
        /// second one.
        /// </summary>
        Collection<AnimationItem> animationItems = new Collection<AnimationItem>();

        private class AnimationItem
        {
            public IAnimationProvider target;
            /// <summary>
            /// Null means the target's ActualAnimator is read when the entry is prepared or
            /// started.
            /// </summary>
            public Animator animator;
            public TimeSpan duration;
        }

        /// <summary>
        /// Moves from NotScheduled to Scheduled to Completed, or straight to Completed when the
        /// chart has no animator; DoAnimation does nothing until it reaches Completed.
        /// </summary>
        private OnLoadAnimationStatus onLoadAnimationStatus = OnLoadAnimationStatus.NotScheduled;
        private bool canAnimate;
        private Animator activeAnimator;
        private ChartBase chart;
        private Animator chartAnimator;

        internal bool ChartInBuildingMode { get; set; }

        internal void ProcessChartAnimation(ChartBase chart)
        {
            if (!AnimationEnabled)
                return;

            if (onLoadAnimationStatus == OnLoadAnimationStatus.NotScheduled)
            {
                this.chart = chart;
                chartAnimator = chart.ActualAnimator;
                // With no chart animator, the on-load phase completes at once and the queue opens.
                if (chartAnimator != null)
                {
                    // Closes the queue so element animations appended in the meantime wait for the
                    // chart's own animation.
                    CanAnimate = false;
                    chartAnimator.SetStatus(Animator.AnimationStatus.Begin);
                    onLoadAnimationStatus = OnLoadAnimationStatus.Scheduled;
                    chartAnimator.Completed += ChartAnimatorCompleted;
                    // Animate is deferred through the dispatcher so the Begin state is applied
                    // first.
                    Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            chartAnimator.Animate(this.chart.AnimationDuration);
                        }));
                }
                else
                {
                    HandleOnLoadAnimationCompleted();
                }
            }
            else if (onLoadAnimationStatus == OnLoadAnimationStatus.Completed)
            {
                // While Scheduled, nothing happens here; the pending Completed handler opens the
                // queue.
                DoAnimation();
            }
        }

        private void ChartAnimatorCompleted(object sender, EventArgs e)
        {
            HandleOnLoadAnimationCompleted();
        }

        private void HandleOnLoadAnimationCompleted()
        {
            this.onLoadAnimationStatus = OnLoadAnimationStatus.Completed;
            chart.HandleAnimationOnLoadCompleted();
            // The chart's entry is removed before CanAnimate opens the queue, so the chart is not
            // animated again after its on-load run; only the first ChartBase entry is removed.
            RemoveChartAnimation();
            CanAnimate = true;
        }

        private void RemoveChartAnimation()
        {
            int idx = -1;
            for (int i = 0; i < animationItems.Count; i++)
            {
                if (animationItems[i].target is ChartBase)
                {
                    idx = i;
                    break;
                }
            }
            if (idx >= 0)
            {
                animationItems.RemoveAt(idx);
            }
        }

        private enum OnLoadAnimationStatus
        {
            NotScheduled,
            Scheduled,
            Completed
        }

        internal bool AnimationEnabled { get; set; }

        internal bool CanAnimate
        {
            get { return canAnimate; }
            set 
            {
                canAnimate = value;
                if (canAnimate)
                {
                    DoAnimation();
                }
            }
        }

        internal void AppendAnimator(IAnimationProvider target, TimeSpan duration)
        {
            if (target == null)
                return;

            bool add = false;
            for (int i = 0; i < animationItems.Count; i++)
            {
                // Re-appending a queued target keeps its place in the queue but takes the new
                // duration and drops the cached animator.
                if (animationItems[i].target == target) 
                {
                    add = true;
                    animationItems[i].duration = duration;
                    animationItems[i].animator = null;
                    add = true;
                    break;
                }
            }
            if (!add)
            {
                animationItems.Add(
                    new AnimationItem()
                    {
                        target = target,
                        duration = duration,
                        animator = null,
                    });
            }

            DoAnimation();
        }

        private void AnimatorCompleted(object sender, EventArgs e)
        {
            Animator animator = sender as Animator;
            // Unsubscribing here stops a reused animator from reopening the queue more than once.
            animator.Completed -= AnimatorCompleted;

            CanAnimate = true;
        }

        private void DoAnimation()
        {
            // All four conditions must hold; each path that can make one true (on-load completion,
            // CanAnimate set to true, a new append) calls back here.
            if (CanAnimate && animationItems.Count > 0 && onLoadAnimationStatus == OnLoadAnimationStatus.Completed && !ChartInBuildingMode)
            {
                // The queue is closed before the animation starts, so a reentrant call cannot
                // start a second animation alongside it.
                CanAnimate = false;

                IAnimationProvider target = animationItems[0].target;
                activeAnimator = animationItems[0].animator == null ? target.ActualAnimator : animationItems[0].animator;
                TimeSpan duration = animationItems[0].duration;
                animationItems.RemoveAt(0);
                if (activeAnimator != null)
                {
                    activeAnimator.Completed += AnimatorCompleted;
                    activeAnimator.Animate(duration);
                }
                else
                {
                    // When a target has no animator, reopening the queue calls DoAnimation
                    // recursively, which moves on to the next entry.
                    CanAnimate = true;
                }
            }
        }

        internal void SetInitialAnimationState()
        {
            // Puts every queued animator in its Begin state so elements start hidden before they
            // play.
            foreach (AnimationItem item in animationItems)
            {
                if (item.animator == null)
                    item.animator = item.target.ActualAnimator;

                if (item.animator != null)
                    item.animator.SetStatus(Animator.AnimationStatus.Begin);
            }
        }
    }
}
