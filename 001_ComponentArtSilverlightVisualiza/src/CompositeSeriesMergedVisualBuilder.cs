/*
 * Splits a merged composite's X range among its sub-series. Half a point space is trimmed from
 * each end, sub-series that share the range get consecutive equal slices, and the others get the
 * whole trimmed range.
 */
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositeSeriesMergedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        internal CompositeSeriesMergedVisualBuilder(CompositeSeries series) : base(series) { }

        internal override void Prepare()
        {
            base.Prepare();

            // For example, MergeX0 0, MergeX1 1, point space 0.2 and two sharing series give
            // slices 0.1–0.5 and 0.5–0.9.
            double left = this.Series.MergeX0 + this.Series.RelativePointSpace*0.5;
            double right = this.Series.MergeX1 - this.Series.RelativePointSpace*0.5;

            int n = this.Series.NumberOfSeriesSharingXRange();
            double w  = n > 0 ? (right-left)/n : 0;

            double xBegin = left;
            for (int index = 0; index < this.Series.SubSeries.Count; index++)
            {
                SeriesBase thisSeries = this.Series.SubSeries[index];
                if (thisSeries.NumberOfSeriesSharingXRange() > 0)
                {
                    thisSeries.MergeX0 = xBegin;
                    thisSeries.MergeX1 = xBegin+w;
                    xBegin+=w;
                }
                else
                {
                    thisSeries.MergeX0 = left;
                    thisSeries.MergeX1 = right;
                }
            }
        }
    }
}
