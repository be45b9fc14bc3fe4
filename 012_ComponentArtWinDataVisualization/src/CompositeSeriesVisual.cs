/*
 * Assigns each visible sub-series of a composite series a horizontal slot, stored in MergeX0 and
 * MergeX1, before drawing. The stacked builder gives every sub-series the composite's whole slot,
 * so their values stack in the same place. The merged builder either places each sub-series at a
 * relative begin/end fraction within the slot, or shrinks the slot by the point spacing and splits
 * it into equal, consecutive portions. Both builders run base.Prepare first and only then
 * overwrite the sub-series ranges.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using System.Windows.Media.Effects;
namespace ComponentArt.Win.DataVisualization.Charting
{
    class CompositeSeriesXYVisualBuilder : CompositeSeriesVisualBuilder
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
    class CompositeSeriesStackedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        internal CompositeSeriesStackedVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        internal override void Prepare()
        {
            base.Prepare();
            // Only plain Series sub-series can be stacked. A nested composite is reported through
            // the exception handler and skipped, and the loop goes on.
            for (int i = 0, count = Series.SubSeries.Count; i < count; i++)
            {
                Series s = Series.SubSeries[i] as Series;
                if (s == null)
                {
                    Utils.ExceptionHandler(this, new Exception("Composite series '" + Series.SubSeries[i].Id + "' cannot be stacked."));
                    continue;
                }

                if (s.Visible)
                {
                    // Every visible sub-series receives the identical range, so they share one
                    // slot instead of sitting side by side.
                    s.MergeX0 = Series.MergeX0;
                    s.MergeX1 = Series.MergeX1;
                }
            }
        }
    }

    class CompositeSeriesMergedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        internal CompositeSeriesMergedVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        internal override void Prepare()
        {
            base.Prepare();
            int numberOfSeriesSharingXRange = Series.NumberOfSeriesSharingXRange();

            // Check if the composite series contains series with barRelativeBegin and BarRelativeEnd defined
            bool hasRelativeMerging = false;
            // Relative mode is chosen when at least one visible sub-series sets both its begin and
            // its end.
            foreach (SeriesBase series in Series.SubSeries)
                if (series.Visible && !double.IsNaN(series.BarRelativeBegin) && !double.IsNaN(series.BarRelativeEnd))
                {
                    hasRelativeMerging = true;
                    break;
                }

            if (hasRelativeMerging)
            {                   // if so
                // The composite's range is read once; the loop writes only the sub-series' ranges.
                double mergeX0 = Series.MergeX0, mergeX1 = Series.MergeX1;
                foreach (SeriesBase series in Series.SubSeries)
                {     // go through the series
                    if (series.Visible)
                    {
                        double local0 = double.IsNaN(series.BarRelativeBegin) ? 0 : series.BarRelativeBegin;    // convert barRelativeBegin and barRelativeEnd into a, b in [0, 1]
                        double local1 = double.IsNaN(series.BarRelativeEnd) ? 1 : series.BarRelativeEnd;    // The bar is drawn from mergeX0 * (1-a) + mergeX1 * a to mergeX0 * (1-b) + mergeX1 * b

                        // For example, with a slot from 2 to 4, begin 0.25 and end 0.75, the bar
                        // spans 2.5 to 3.5. A sub-series with neither value set gets the whole
                        // slot from 2 to 4.
                        series.MergeX0 = local0 * mergeX1 + (1 - local0) * mergeX0;
                        series.MergeX1 = local1 * mergeX1 + (1 - local1) * mergeX0;
                    }
                }
            }
            else
            {
                double mergedX0, mergedX1;
                // Half of RelativePointSpace is trimmed from each side. For example, a slot from 0
                // to 1 with spacing 0.2 leaves 0.1 to 0.9.
                mergedX0 = Series.MergeX0 + Series.RelativePointSpace * 0.5;
                mergedX1 = Series.MergeX1 - Series.RelativePointSpace * 0.5;
                // Continuing the example, two sharing sub-series get portions of 0.4 each: 0.1 to
                // 0.5 and 0.5 to 0.9. When no sub-series shares the range, the portion is 0 rather
                // than a division by zero.
                double mportionSizeX = numberOfSeriesSharingXRange > 0 ? (mergedX1 - mergedX0) / numberOfSeriesSharingXRange : 0;
                double transXmProp = mergedX0;

                for (int i = 0; i < Series.SubSeries.Count; i++)
                {
                    SeriesBase sBase = Series.SubSeries[i];

                    if (sBase.Visible)
                    {
                        // Sub-series that do not share the range span the whole trimmed slot and
                        // do not advance the running offset.
                        if (sBase.NumberOfSeriesSharingXRange() > 0)
                        {
                            sBase.MergeX0 = transXmProp;
                            sBase.MergeX1 = transXmProp + mportionSizeX;
                            transXmProp += mportionSizeX;
                        }
                        else
                        {
                            sBase.MergeX0 = mergedX0;
                            sBase.MergeX1 = mergedX1;
                        }
                    }
                }
            }
        }
    }
}
