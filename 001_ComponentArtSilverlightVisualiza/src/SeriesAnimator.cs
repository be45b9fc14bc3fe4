/*
 * Picks a default entrance animator for a series from its chart kind. Point-style kinds combine
 * each data point's own animator into a staggered composite. Area and line kinds get a clip
 * animator over the series visual sized to the chart. Pie and doughnut kinds get an angle animator
 * bound to the series. A separate helper builds fade-in animators for all points but one.
 */
using System.Windows;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	public class SeriesAnimator
    {
		/// <summary>
		/// ChartKind.None and any kind not listed fall through to a null result, meaning no default
		/// animation.
		/// </summary>
		internal static Animator GetDefaultAnimator(Series series)
		{
			switch (series.ActualChartKind)
			{
				case ChartKind.None:
					break;
				case ChartKind.Auto:
				case ChartKind.Block:
				case ChartKind.Cylinder:
				case ChartKind.RoundedBlock:
				case ChartKind.Rectangle:
				case ChartKind.Marker:
				case ChartKind.Candlestick:
				case ChartKind.OpenHighLowClose:
					return GetDefaultPointsAnimator(series);
				case ChartKind.Area:
				case ChartKind.Area2D:
				case ChartKind.Line:
					return GetStandardAnimator(series);
				case ChartKind.Bubble:
					return GetDefaultPointsAnimator(series);
				case ChartKind.Pie:
				case ChartKind.Pie2D:
				case ChartKind.Doughnut:
				case ChartKind.Doughnut2D:
					return GetDefaultPieAnimator(series);
			}
			return null;
		}

		internal static Animator GetStandardAnimator(Series series)
		{
			ClipAnimator anim = new ClipAnimator();
			anim.Size = new Size(series.OwningChart.Coordinates.ChartWidth, series.OwningChart.Coordinates.ChartHeight);
			anim.ClipKind = ClipAnimator.Kind.OriginalSize;
			anim.TargetObject = series.MainVisual;
			return anim;
		}

		/// <summary>
		/// Points without an animator are skipped, so an empty series yields an empty composite.
		/// Each animator is appended with a delay of half its own desired duration; for example, a
		/// 400 ms point animator is appended with a 200 ms delay.
		/// </summary>
		internal static Animator GetDefaultPointsAnimator(Series series)
		{
			CompositeAnimator pointComposite = new CompositeAnimator();
			for(int i = 0; i < series.DataPoints.Count; i++)
			{
				Animator anim = series.DataPoints[i].ActualAnimator;
				if(anim != null)
					pointComposite.AppendWithDelay(anim, anim.DesiredDurationMs * 0.5);
			}
			return pointComposite;
		}

		internal static Animator GetDefaultPieAnimator(Series series)
		{
			PieDoughnutAngleAnimator anim = new PieDoughnutAngleAnimator();
			anim.Series = series;
			return anim;
		}

		/// <summary>
		/// Every data point except remainingPoint, compared with !=, gets a fade-in animator on its
		/// main visual. A null remainingPoint therefore fades in all points.
		/// </summary>
		public static Animator GetFadeAnimator(Series series, DataPoint remainingPoint)
		{
			CompositeAnimator pointComposite = new CompositeAnimator();
			for (int i = 0; i < series.DataPoints.Count; i++)
			{
				if (series.DataPoints[i] != remainingPoint)
				{
					FadeInAnimator anim = new FadeInAnimator();
					anim.TargetObject = series.DataPoints[i].MainVisual;
					pointComposite.Add(anim);
				}
			}
			return pointComposite;
		}
    }
};
