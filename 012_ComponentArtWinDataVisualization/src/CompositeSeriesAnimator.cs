/*
 * Turns a composite series into one composite animation made from the animators of its visible
 * sub-series. Each time the animator enters, PopulateCompositeAnimator clears it and adds members
 * again. It follows explicit AnimationTiming entries when any exist, taken from the series or from
 * SubSeriesAnimations. Otherwise it uses each sub-series' own animator timing and spaces the rest
 * by an overlap value.
 */
using System.Collections.ObjectModel;
using System.Windows;

using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Animates <see cref="CompositeSeries"/> by coordinating animation of the series' sub-series
    /// </summary>
    public class CompositeSeriesAnimator : CompositeAnimator
    {
        /// <summary>
        /// Starts as this animator's own collection. PopulateCompositeAnimator replaces it with the
        /// series' SubSeriesAnimationTimings whenever that collection is non-empty, and from then
        /// on the property returns the series' collection.
        /// </summary>
        private ObservableCollection<AnimationTiming> subSeriesAnimations;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CompositeSeriesAnimator()
        {
            subSeriesAnimations = new ObservableCollection<AnimationTiming>();
            Duration = 1000;
        }

        /// <summary>
        /// Gets customized sub-series animations
        /// </summary>
        public ObservableCollection<AnimationTiming> SubSeriesAnimations
        {
            get { return subSeriesAnimations; }
        }

        /// <inheritdoc/>
        public override void SetStatus(Animator.AnimationStatus status)
        {
            // Members are rebuilt before the base handles Begin, so the composite starts with
            // the current sub-series and their visibility.
            if (status == Animator.AnimationStatus.Begin)
            {
                PopulateCompositeAnimator();
            }
            base.SetStatus(status);
        }

        /// <summary>
        /// Overlap interval between sub-series for Composite series animation
        /// </summary>
        public double SubSeriesAnimationOverlap
        {
            get { return (double)GetValue(SubSeriesAnimationOverlapProperty); }
            set { SetValue(SubSeriesAnimationOverlapProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="SubSeriesAnimationOverlap"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SubSeriesAnimationOverlapProperty =
            DependencyProperty.Register("SubSeriesAnimationOverlap", typeof(double), typeof(CompositeSeriesAnimator),
            new PropertyMetadata(0.35, OnSubSeriesAnimationOverlapChanged));
        /// <summary>
        /// The new value is read the next time PopulateCompositeAnimator runs, at the next
        /// Begin.
        /// </summary>
        private static void OnSubSeriesAnimationOverlapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CompositeSeriesAnimator element = (CompositeSeriesAnimator)o;
        }

        internal CompositeSeries Series { get; set; }

        internal void PopulateCompositeAnimator()
        {
            // Clear runs first so that each Begin rebuilds the member list from the start.
            Clear();
            if (this.Series == null)
            {
                return;
            }

            if (this.Series.SubSeriesAnimationTimings.Count > 0)
            {
                subSeriesAnimations = this.Series.SubSeriesAnimationTimings;
            }

            if (SubSeriesAnimations.Count > 0)
            {
                for (int i = 0; i < SubSeriesAnimations.Count; i++)
                {
                    // A timing without a Target is matched by ItemId in SubSeries. Unmatched,
                    // hidden or animator-less entries are skipped, and the timing's duration and
                    // begin time override those of the sub-series animator.
                    var target = SubSeriesAnimations[i].Target;
                    if (target == null)
                    {
                        target = this.Series.SubSeries[SubSeriesAnimations[i].ItemId];
                    }

                    if (target == null)
                    {
                        continue;
                    }

                    if (target.Visible)
                    {
                        Animator anim = target.ActualAnimator;
                        if (anim != null)
                        {
                            anim.Duration = SubSeriesAnimations[i].Duration;
                            Add(anim, SubSeriesAnimations[i].BeginTime);
                        }
                    }
                }

                // Explicit timings take full control, so no overlap is applied to them.
                return;
            }

            bool hasMembers = false;
            foreach (var animator in this.Series.SubSeries)
            {
                if (animator.Visible)
                {
                    Animator anim = animator.ActualAnimator;
                    if (anim != null)
                    {
                        // A sub-series with its own Animator keeps that animator's duration and
                        // begin time. The others are added without a begin time and are flagged,
                        // because their spacing comes from the overlap.
                        if (animator.Animator != null)
                        {
                            anim.Duration = animator.Animator.Duration;
                            Add(anim, animator.Animator.BeginTime);
                        }
                        else
                        {
                            hasMembers = true;
                            Add(anim);
                        }
                    }
                }
            }
            // Stacked kinds always pass an overlap of 1. Other kinds pass
            // SubSeriesAnimationOverlap, 0.35 by default, and only when at least one member was
            // added without its own timing.
            if (this.Series.CompositionKind == CompositionKind.Stacked || this.Series.CompositionKind == CompositionKind.Stacked100)
            {
                SetMembersOverlap(1);
            }
            else if (hasMembers)
            {
                SetMembersOverlap(SubSeriesAnimationOverlap);
            }
        }
    }
}
