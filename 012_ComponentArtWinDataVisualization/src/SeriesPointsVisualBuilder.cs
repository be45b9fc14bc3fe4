/*
 * Builds one visual per data point in the series' visible index range, from Ix0Visible to
 * Ix1Visible inclusive. Each visual is keyed by the series Id, a dot and the point index. A hidden
 * series yields an empty ChartVisual. Trace enter and exit calls bracket the loop.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    ///  Handles the visual rendering of individual datapoints (ex pie). Completely encapsulates <c>Visual</c>.
    /// </summary>
    internal class SeriesPointsVisualBuilder : SeriesVisualBuilder
    {
        internal SeriesPointsVisualBuilder(Series series)
            : base(series)
        {
        }

        internal override ChartVisual BuildVisual()
        {
            ChartVisual chartVisual = new ChartVisual();

            if (Series.Visible)
            {
                int i0 = Series.Ix0Visible;
                int i1 = Series.Ix1Visible;
                // The inclusive range holds i1 - i0 + 1 points; for indices 3 to 7 that is 5.
                string m = string.Concat("Series '", Series.Id, "' Building Visual (", i1 - i0 + 1, " pts)");
                Series.OwningChart.TraceEnter(m);

                for (int i = i0; i <= i1; i++)
                {
                    DataPoint dp = Series.DataPoints[i];
                    dp.BuildVisual();
                    chartVisual.Add(Series.Id + "." + i.ToString(), dp.ObjectModelNode.Visual);
                }
                Series.OwningChart.TraceExit("Series '" + Series.Id + "' Building Visual");
            }
            return chartVisual;
        }

    }
}
