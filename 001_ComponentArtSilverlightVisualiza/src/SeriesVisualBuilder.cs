/*
 * Factory and base type for series visual builders. GetBuilder maps a series' actual chart kind to
 * a concrete builder, and the base BuildVisual returns an empty ChartVisual.
 */
using System;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	/// <summary>
	/// Base class for all series visual builders.
	/// Visual builders are responsible for creating the visual hierarchy for the associated series.
	/// </summary>
	internal class SeriesVisualBuilder
	{
		Series series;

		internal SeriesVisualBuilder(Series series)
		{
			this.series = series;
		}
				
		internal Series Series { get { return series; } }

		static public SeriesVisualBuilder GetBuilder(Series series)
		{
			switch (series.ActualChartKind)
			{
				case ChartKind.Block:
				case ChartKind.Cylinder:
				case ChartKind.RoundedBlock:
				case ChartKind.Rectangle:
				case ChartKind.Marker:
				case ChartKind.Bubble:
				// The 2D pie and doughnut kinds go to the points builder. The 3D Pie and Doughnut
				// kinds, as well as Auto and None, are not listed and reach the exception below.
				case ChartKind.Pie2D:
				case ChartKind.Doughnut2D:
				case ChartKind.Candlestick:
				case ChartKind.OpenHighLowClose:
					return new SeriesPointsVisualBuilder (series);
				case ChartKind.Area:
					return new SeriesAreaVisualBuilder(series);
				case ChartKind.Area2D:
					return new SeriesArea2DVisualBuilder (series);
				case ChartKind.Line:
					return new SeriesLineVisualBuilder(series);
			}
			throw new Exception("Not implemented 'SeriesVisual" + series.ActualChartKind.ToString() + "VisualBuilder'.");
		}

		virtual internal ChartVisual BuildVisual()
		{
			return new ChartVisual();
		}
	}
};
