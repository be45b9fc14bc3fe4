/*
 * Stretch animator that, on start, sets any unset original, from and to rectangles to the full
 * coordinate system at the origin. It targets the chart's root series visual rather than this
 * series' own visual.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using ComponentArt.Win.DataVisualization.Utils;

    public class SeriesStretchAnimator : StretchAnimator {
        private SeriesBase series;
        public SeriesStretchAnimator(SeriesBase series) {
            this.series = series;
        }
        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Started) {
                double width = series.CoordinateSystem.Width;
                double height = series.CoordinateSystem.Height;

                // Only null rectangles are filled in, so caller-supplied ones survive each start.
                if (OrigRect == null) this.OrigRect = new Rect(0, 0, series.CoordinateSystem.Width, series.CoordinateSystem.Height);

                TargetObject = series.OwningChart.RootSeries.MainVisual;

                if (FromRect == null) this.FromRect = new Rect(0, 0, width, height);
                if (ToRect == null) this.ToRect = new Rect(0, 0, width, height);
            }

            base.SetStatus(status);
        }
    }
}
