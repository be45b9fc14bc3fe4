/*
 * Gives every sub-series of a stacked composite the parent's full merge range, so all stacks share
 * one X slot. Prepare throws if a sub-series is itself composite.
 */
using System;
using System.Windows;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositeSeriesStackedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        internal CompositeSeriesStackedVisualBuilder(CompositeSeries series) : base(series) { }

        internal override void Prepare()
        {
            base.Prepare();
            int n = this.Series.SubSeries.Count;
            for (int index = 0; index < n; index++)
            {
                Series s = this.Series.SubSeries[index] as Series;
                // Any sub-series that is not a simple Series fails this cast.
                if (s == null)
                {
                    throw new Exception("Composite series '" + this.Series.SubSeries[index].Id +"' cannot be stacked.");
                }
                else
                {
                    s.MergeX0 = this.Series.MergeX0;
                    s.MergeX1 = this.Series.MergeX1;
                }
            }
        }
    }
}
