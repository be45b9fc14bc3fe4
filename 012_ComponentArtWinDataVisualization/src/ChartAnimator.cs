/*
 * Runs a chart's start-up animation as a composite of a coordinate-system animator and a series
 * animator. On start it rebuilds its list of sub-animators from whichever of the two are set, and
 * points the series animator at the chart's root series visual. Chart must be assigned first,
 * because status changes are ignored while it is null. An exception while animating is turned into
 * an ended status.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class ChartAnimator : ComponentArt.Win.DataVisualization.Utils.CompositeAnimator
    {
		public ChartAnimator() : base()
		{
		}
		
		public ComponentArt.Win.DataVisualization.Utils.Animator CoordinateSystemAnimator { get ; set ; }
		public ComponentArt.Win.DataVisualization.Utils.Animator SeriesAnimator { get ; set ; }
		
		internal ChartBase Chart { get ; set ; }

        public TimeSpan CoordinateSystemBeginTime { get; set; }
        public TimeSpan SeriesBeginTime { get; set; }

        public TimeSpan CoordinateSystemAnimationDuration { get; set; }
        public TimeSpan SeriesAnimationDuration { get; set; }

        public override void SetStatus(Animator.AnimationStatus status)
        {
            if (Chart == null)
                return;

            if (status == Animator.AnimationStatus.Begin)
            {
                Chart.Trace("ChartAnimator Begin");
                // Clearing first keeps a repeated start from adding the same animators twice.
                base.SubAnimators.Clear();

                if (CoordinateSystemAnimator != null)
                    Add(CoordinateSystemAnimator);

                if (SeriesAnimator != null)
                {
                    Add(SeriesAnimator);
                    SeriesAnimator.TargetObject = Chart.RootSeries.MainVisual;
                }
            }
            else
            {
                Chart.Trace("ChartAnimator End");
            }

            base.SetStatus(status);
        }

        public override void Animate(double beginTimeMs, double durationMs)
        {
            try
            {
                base.Animate(beginTimeMs, durationMs);
            }
            catch
            {
                this.SetStatus(Animator.AnimationStatus.End);
            }
        }
   }
}
