/*
 * Common base for the XY composite builders; Prepare only calls base.Prepare, and the stacked and
 * merged builders build their X layout on top of it.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a composite XY series visual object.
    /// </summary>
    internal class CompositeSeriesXYVisualBuilder : CompositeSeriesVisualBuilder
    {
        internal CompositeSeriesXYVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        internal override void Prepare()
        {
            base.Prepare();
        }

    }
}
