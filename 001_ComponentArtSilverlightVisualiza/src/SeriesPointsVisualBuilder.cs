/*
 * Builds one visual per data point, without filtering by range or marker visibility, and registers
 * each one under the key "<series id>.<index>".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class SeriesPointsVisualBuilder: SeriesVisualBuilder
    {
        internal SeriesPointsVisualBuilder(Series series) 
            : base(series)
        {
        }

        internal override ChartVisual BuildVisual()
        {
            ChartVisual chartVisual = new ChartVisual();
            int n = this.Series.DataPoints.Count;
            for (int i = 0; i < n; i++)
            {
                DataPoint dataPoint = this.Series.DataPoints[i];
                dataPoint.BuildVisual();
                // The index suffix keeps the keys distinct within the series.
                chartVisual.Add(this.Series.Id + "." + i.ToString(), dataPoint.ObjectModelNode.Visual);
            }
            return chartVisual;
        }
    }
}
