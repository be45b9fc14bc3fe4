/*
 * Top-level chart animator. On start it rebuilds its sub-animator list from the coordinate-system
 * and series animators, then lets the composite base pass the status on to them.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;

    public class ChartAnimator : CompositeAnimator {
        public ChartAnimator() : base() { 
            // main animator
        }

        public Animator CoordinateSystemAnimator { get; set; }
        public Animator SeriesAnimator { get; set; }
        
        internal ChartBase Chart { get; set; }

        public TimeSpan CoordinateSystemBeginTime { get; set; }
        public TimeSpan SeriesBeginTime { get; set; }

        public TimeSpan CoordinateSystemAnimationDuration { get; set; }
        public TimeSpan SeriesAnimationDuration { get; set; }

        public override void SetStatus(AnimationStatus status) {
            // With no chart the status is dropped entirely, and the base never receives it.
            if (Chart == null) return;

            if (status == AnimationStatus.Started) {
                // Loaded animation: here includes updating values => animated
                // Check if designer or somebody updated chart series
                subAnimators.Clear();
                // The list was just cleared, so animators assigned since the last run replace
                // earlier ones rather than accumulating. Null properties are left out.
                if (CoordinateSystemAnimator != null) Add(CoordinateSystemAnimator);
                if (SeriesAnimator != null) {
                    Add(SeriesAnimator);
                    // At each start the series animator is aimed at the root series visual,
                    // overriding any target already set on it.
                    SeriesAnimator.TargetObject = Chart.RootSeries.MainVisual;
                }
            }

            // this will propagate call to subanimators
            base.SetStatus(status); 
        }
         
    }
}
