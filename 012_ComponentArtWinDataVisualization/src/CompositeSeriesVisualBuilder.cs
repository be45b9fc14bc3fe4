/*
 * Chooses a visual builder for a composite series, then builds that series' chart visual out of
 * its sub-series. GetBuilder chooses by chart kind before composition kind. BuildVisual calls the
 * virtual Prepare to start a new ChartVisual. It then builds each visible sub-series under the
 * parent's context and adds the result keyed by the sub-series Id.
 */
using System;
using System.Windows.Controls;
using System.Windows;


namespace ComponentArt.Win.DataVisualization.Charting
{
	internal class CompositeSeriesVisualBuilder
	{
		protected CompositeSeries series;
		protected ChartVisual chartVisual;

		#region Constructor

		internal CompositeSeriesVisualBuilder(CompositeSeries series)
		{
			this.series = series;
		}
		#endregion

		#region Properties

		internal CompositeSeries Series
		{
			get { return series; }
		}
		#endregion

		/// <summary>
		/// Pie and donut kinds are tested first, so a merged or stacked pie still gets a pie
		/// builder. Composition kind only decides among the other chart kinds.
		/// </summary>
		internal static CompositeSeriesVisualBuilder GetBuilder(CompositeSeries series)
		{
			if (series.ActualChartKind == ChartKind.Pie ||
				series.ActualChartKind == ChartKind.Donut)
			{
				return new CompositePieDonutVisualBuilder(series);
			}
			else if (series.ActualChartKind == ChartKind.Pie2D ||
				series.ActualChartKind == ChartKind.Donut2D)
			{
				return new CompositePieDonut2DVisualBuilder(series);
			}
			else
			{
				if (series.CompositionKind == CompositionKind.Merged)
				{
					return new CompositeSeriesMergedVisualBuilder(series);
				}
				else
				{
					if (series.CompositionKind == CompositionKind.Stacked || series.CompositionKind == CompositionKind.Stacked100)
					{
						return new CompositeSeriesStackedVisualBuilder(series);
					}
					else
					{
						// Composition kinds other than Merged, Stacked and Stacked100 are reported
						// to the handler; if it returns, the caller gets null.
						Utils.ExceptionHandler(new Exception("Implementation: Unsupported composite series builder"));
						return null;
					}
				}
			}
		}

		internal virtual void Prepare()
		{
			chartVisual = new ChartVisual();
		}

		internal virtual ChartVisual BuildVisual()
		{
			// A new ChartVisual is made on every call, so visuals from an earlier build are not
			// carried over.
			Prepare();

			for (int i = 0; i < series.SubSeries.Count; i++)
			{
				if (series.SubSeries[i].Visible)
				{
					// The context is copied before building, so each sub-series builds against its
					// parent's current context.
					series.SubSeries[i].Context = series.Context;
					series.SubSeries[i].BuildChartVisual();
					chartVisual.Add(series.SubSeries[i].Id, series.SubSeries[i].ObjectModelNode.Visual);
				}
			}

			return chartVisual;
		}
	}
}
