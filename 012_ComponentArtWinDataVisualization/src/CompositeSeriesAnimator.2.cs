/*
 * Animates the sub-series of a composite series, rebuilding the sub-animator list on every start.
 * When AnimationTiming entries exist, each resolved, visible member's own animator is added with
 * that entry's begin time and duration. With no entries, every visible sub-series animator is
 * added and they are overlapped by the default series overlap.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Utils;

    public class CompositeSeriesAnimator: CompositeAnimator {
        private ObservableCollection<AnimationTiming> subSeriesAnimations;

        public CompositeSeriesAnimator() {
            subSeriesAnimations = new ObservableCollection<AnimationTiming>();
            // The default total duration is 1000, in the same time units as the AnimationTiming
            // values.
            base.Duration = 1000;
        }

        public ObservableCollection<AnimationTiming> SubSeriesAnimations {
            get { return subSeriesAnimations; }
        }

        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Started) {
                PopulateCompositeAnimator();
            }

            // this will propagate status to subanimators
            base.SetStatus(status); 
        }

        internal CompositeSeries Series { get; set; }

        internal void PopulateCompositeAnimator() {
            // Clearing first stops repeated starts from adding the same animators again. A missing
            // Series leaves the composite empty.
            this.Clear();
            if (Series == null) return;
            
            if (SubSeriesAnimations.Count > 0) {
                for (int i = 0; i < SubSeriesAnimations.Count; i++) {
                    ChartAreaMember member = SubSeriesAnimations[i].Target;
                    if (member == null) {
                        // An entry with no resolved Target falls back to looking up its ItemId
                        // among the sub-series.
                        member = Series.SubSeries[SubSeriesAnimations[i].ItemId];
                    }
                    if (member != null) {
                        if (member.Visible) {
                            Animator animator = member.ActualAnimator;
                            if (animator != null) {
                                // The entry's Duration overwrites the member animator's own
                                // duration, so the new value stays set on that animator object.
                                animator.Duration = SubSeriesAnimations[i].Duration;
                                Add(animator, SubSeriesAnimations[i].BeginTime);
                            }
                        }
                    }
                }
            } else {
                // default animation behavior: one subseries at time (one data points set from all series) 
                foreach (SeriesBase series in Series.SubSeries) {
                    if (series.Visible) {
                        Add(series.ActualAnimator);
                    }
                }
                // default animator
                SetMembersOverlap(SeriesAnimator.DefaultSeriesAnimationOverlap);
            }
        } 
    }
}
