/*
 * Composite animator for one series. The constructor places the annotation animator, with begin
 * time 850 and duration 150, in the first sub-animator slot. At Begin the series is handed to that
 * annotation animator.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

    public class SeriesAnimator: CompositeAnimator {
        /// <summary>
        /// Default overlap fractions; CompositeSeriesAnimator applies DefaultSeriesAnimationOverlap
        /// between its sub-series.
        /// </summary>
        internal static readonly double DefaultDataPointAnimationOverlap = 0.5;
        internal static readonly double DefaultSeriesAnimationOverlap = 0.5;

        private Series series;

        public SeriesAnimator() : base() {
            SubAnimators.Add(new SeriesAnnotationAnimator() { BeginTime = 850, Duration = 150 });
        }
        
        internal Series Series { 
            get {
                return series;
            }
            set {
                series = value;
            }
        }		

        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Begin) {				
                if (Series != null && AnnotationAnimator != null) {
                    AnnotationAnimator.Series = Series;
                }
            }
            base.SetStatus(status);										
        }

        public SeriesAnnotationAnimator AnnotationAnimator {
            get {
                return SubAnimators[0] as SeriesAnnotationAnimator;
            }
            set {
                SeriesAnnotationAnimator animator = value;
                if (animator == null) {
                    // Assigning null keeps slot 0 filled with an EmptyAnimator, so the getter then
                    // returns null while the index stays valid.
                    SubAnimators[0] = new EmptyAnimator();
                } else {
                    SubAnimators[0] = animator;
                }
            }
        }
    }
}
