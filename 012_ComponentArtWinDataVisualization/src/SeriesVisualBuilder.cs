/*
 * Selects the visual builder for a series from its owning chart and actual chart kind. Radar
 * charts use only the line, points or area builders, while other charts also accept the Area2D
 * kind and the point-based kinds. The base builder's BuildVisual returns an empty ChartVisual.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
	class SeriesVisualBuilder
	{

        Series series;

        internal SeriesVisualBuilder(Series series)
        {
            this.series = series;
        }

        internal Series Series { get { return series; } }

		/// <summary>
		/// Subclasses override this; the base version yields a visual with no elements.
		/// </summary>
		internal virtual ChartVisual BuildVisual()
		{
			return new ChartVisual();
		}

        public static SeriesVisualBuilder GetBuilder(Series series)
        {
            // The radar check runs first, so a radar series never reaches the general switch
            // below.
            if (series.OwningChart is RadarChart)
            {
                switch (series.ActualChartKind)
                {
                    case ChartKind.Auto:
                    case ChartKind.Line:
                        return new SeriesLineVisualBuilder(series);
                    case ChartKind.Marker:
                        return new SeriesPointsVisualBuilder(series);
                    case ChartKind.Area:
                        return new SeriesAreaVisualBuilder(series);
                    // On radar charts, any unlisted kind falls back to the line builder instead of
                    // failing.
                    default:
                        return new SeriesLineVisualBuilder(series);
                }
            }


            switch (series.ActualChartKind)
            {
                case ChartKind.Block:
                case ChartKind.Cylinder:
                case ChartKind.RoundedBlock:
                case ChartKind.Rectangle:
                case ChartKind.Marker:
                case ChartKind.Bubble:
                case ChartKind.Pie2D:
                case ChartKind.Donut2D:
                case ChartKind.Candlestick:
                case ChartKind.OpenHighLowClose:
                    // Every point-based kind shares one builder, which builds a visual for each
                    // data point.
                    return new SeriesPointsVisualBuilder(series);
                case ChartKind.Area:
                    return new SeriesAreaVisualBuilder(series);
                case ChartKind.Area2D:
                    return new SeriesArea2DVisualBuilder(series);
                case ChartKind.Line:
                    return new SeriesLineVisualBuilder(series);
                default:
                    // Any other kind, Auto included, is reported through the exception handler,
                    // and null is returned, so callers must handle a missing builder.
                    Utils.ExceptionHandler(new System.Exception("Not implemented 'SeriesVisual" + series.ActualChartKind.ToString() + "VisualBuilder'."));
                    return null;
            }
        }
    }
}
