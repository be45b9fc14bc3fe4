/*
 * When a chart animation begins, rebuilds the composite's sub-animator list from up to two
 * configured animators, aiming one at the chart's coordinate grid canvas and the other at the root
 * series visual, each with its own begin time and duration. Then it hands the status to the base
 * composite. Chart must be set before any status change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
  public class ChartAnimator : CompositeAnimator
  {
    public ChartAnimator()
      : base()
    {
    }

    public Animator CoordinateSystemAnimator { get; set; }
    public Animator SeriesAnimator { get; set; }

    internal Chart Chart { get; set; }

    public TimeSpan CoordinateSystemBeginTime { get; set; }
    public TimeSpan SeriesBeginTime { get; set; }

    public TimeSpan CoordinateSystemAnimationDuration { get; set; }
    public TimeSpan SeriesAnimationDuration { get; set; }

    public override void SetStatus(Animator.AnimationStatus status)
    {
      // With no chart attached, the base SetStatus is skipped as well, so the status change is
      // dropped entirely.
      if (Chart == null) return;

      if (status == AnimationStatus.Beginning)
      {
        // Clearing first means the list holds only the animators assigned at this moment, not
        // those from earlier runs.
        subAnimators.Clear();

        if (CoordinateSystemAnimator != null)
        {
          this.Add(CoordinateSystemAnimator);

          CoordinateSystemAnimator.BeginTime = CoordinateSystemBeginTime;
          CoordinateSystemAnimator.Duration = CoordinateSystemAnimationDuration;
          CoordinateSystemAnimator.TargetObject = Chart.Coordinates.GridCanvas;
        }

        if (SeriesAnimator != null)
        {
          this.Add(SeriesAnimator);

          SeriesAnimator.BeginTime = SeriesBeginTime;
          SeriesAnimator.Duration = SeriesAnimationDuration;
          SeriesAnimator.TargetObject = Chart.RootSeries.MainVisual;
        }

      }

      base.SetStatus(status);
    }
  }
}
