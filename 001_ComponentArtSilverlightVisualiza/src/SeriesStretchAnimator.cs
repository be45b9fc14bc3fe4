/*
 * Stretch animator for a series. When the Prepared status arrives, it aims at the chart's root
 * series visual, not this series' own visual. Any unset rectangles default to the center canvas
 * size.
 */
using System.Windows;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	public class SeriesStretchAnimator : StretchAnimator
	{
		SeriesBase series;

		public SeriesStretchAnimator(SeriesBase series)
		{
			this.series = series;
		}

		public override void SetStatus(Animator.AnimationStatus status)
		{
			if (status == Animator.AnimationStatus.Prepared)
			{
				double w = series.CoordinateSystem.CenterCanvasWidth;
				double h = series.CoordinateSystem.CenterCanvasHeight;

				if (OrigRect == null)
					OrigRect = new Rect(0, 0, series.CoordinateSystem.CenterCanvasWidth, series.CoordinateSystem.CenterCanvasHeight);
				TargetObject = series.OwningChart.RootSeries.MainVisual;
				// From and To both default to the same full-canvas rectangle, so the animation
				// changes the size only when at least one of them is set beforehand.
				if (FromRect == null)
					FromRect = new Rect(0, 0, w, h);
				if (ToRect == null)
					ToRect = new Rect(0, 0, w, h);
			}

			base.SetStatus(status);
		}
	}
};
