/*
 * Entrance animators of bar, marker, financial and line series. The point-based ones keep, next
 * to the annotation animator in slot 0, a composite of the data point animators in slot 1: when
 * the animation starts (status From) each point gets the animator of its own Animator property or
 * one built for DataPointAnimation, and the points follow one another, each overlapping the one
 * before by DefaultDataPointAnimationOverlap of its duration. The points run over the first 850 of
 * the 1000 time units, before the annotations. The line animator swipes the series' main visual
 * in over the same span.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public abstract class DataPointsSeriesAnimator : SeriesAnimator
    {
        private CompositeAnimator points = new CompositeAnimator() { BeginTime = 0, Duration = 850 };

        protected DataPointsSeriesAnimator()
        {
            this.SubAnimators.Add(points);
            this.DataPointAnimation = DataPointAnimationKind.Default;
        }

        /// <summary>
        /// How each data point comes in; Default leaves the choice to the series kind.
        /// </summary>
        public DataPointAnimationKind DataPointAnimation { get; set; }

        /// <summary>
        /// The kind Default stands for.
        /// </summary>
        internal abstract DataPointAnimationKind DefaultDataPointAnimation { get; }

        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin && this.Series != null)
            {
                points.Clear();
                DataPointAnimationKind kind = DataPointAnimation == DataPointAnimationKind.Default ? DefaultDataPointAnimation : DataPointAnimation;
                int n = this.Series.DataPoints.Count;
                double overlap = DefaultDataPointAnimationOverlap;
                double pd = points.Duration / (n - (n - 1) * overlap);
                foreach (DataPoint dp in this.Series.DataPoints)
                {
                    Animator animator = dp.Animator ?? DataPointAnimator.GetMainAnimator(kind, dp);
                    if (animator != null)
                    {
                        animator.Duration = pd;
                        points.AppendWithDelay(animator, (1 - overlap) * pd);
                    }
                }
            }
            base.SetStatus(status);
        }
    }

    public class BarSeriesAnimator : DataPointsSeriesAnimator
    {
        internal override DataPointAnimationKind DefaultDataPointAnimation
        {
            get { return DataPointAnimationKind.Growing; }
        }
    }

    public class MarkerSeriesAnimator : DataPointsSeriesAnimator
    {
        internal override DataPointAnimationKind DefaultDataPointAnimation
        {
            get { return DataPointAnimationKind.Growing; }
        }
    }

    public class OHLCSeriesAnimator : DataPointsSeriesAnimator
    {
        internal override DataPointAnimationKind DefaultDataPointAnimation
        {
            get { return DataPointAnimationKind.FadeIn; }
        }
    }

    public class LineSeriesAnimator : SeriesAnimator
    {
        private int lineSlot;

        public LineSeriesAnimator()
        {
            lineSlot = this.SubAnimators.Count;
            this.SubAnimators.Add(new SwipeAnimator() { BeginTime = 0, Duration = 850, Smoothness = 0.05 });
        }

        /// <summary>
        /// Animator of the series line; null stores an EmptyAnimator so the slot stays filled.
        /// </summary>
        public Animator LineAnimator
        {
            get { return this.SubAnimators[lineSlot]; }
            set { this.SubAnimators[lineSlot] = value == null ? new EmptyAnimator() : value; }
        }

        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin && this.Series != null)
            {
                LineAnimator.TargetObject = this.Series.ObjectModelNode.Visual["Main"] as FrameworkElement;
            }
            base.SetStatus(status);
        }
    }
}
