/*
 * Stretches the chart's root series visual over the series' coordinate-system rectangle. On start,
 * each of OrigRect, FromRect and ToRect that is still unset defaults to the full rectangle (0, 0,
 * width, height), so values set beforehand are kept. The target is always reset to the owning
 * chart's RootSeries main visual, not this series' own visual.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SeriesStretchAnimator : StretchAnimator
    {
        private SeriesBase series;

        public SeriesStretchAnimator(SeriesBase series)
        {
            this.series = series;
        }

        public override void SetStatus(AnimationStatus status)
        {
            if (status == AnimationStatus.Begin)
            {
                double w = series.CoordinateSystem.Width;
                double h = series.CoordinateSystem.Height;
                if (!OrigRect.HasValue)
                {
                    OrigRect = new Rect(0, 0, series.CoordinateSystem.Width, series.CoordinateSystem.Height);
                }
                TargetObject = series.OwningChart.RootSeries.MainVisual;
                if (!FromRect.HasValue)
                {
                    FromRect = new Rect(0, 0, w, h);
                }
                if (!ToRect.HasValue)
                {
                    ToRect = new Rect(0, 0, w, h);
                }
            }
            base.SetStatus(status);
        }
    }
}
