/*
 * Pie and donut composites use the shared composite preparation unchanged; Prepare only calls
 * base.Prepare.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a composite pie/donut (2D) series visual object.
    /// </summary>
    internal class CompositePieDonut2DVisualBuilder : CompositeSeriesVisualBuilder
    {
        internal CompositePieDonut2DVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        internal override void Prepare()
        {
            base.Prepare();
        }
    }
}
