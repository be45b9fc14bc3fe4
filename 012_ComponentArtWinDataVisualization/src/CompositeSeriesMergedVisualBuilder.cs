/*
 * Places the bars of a composite's visible sub-series side by side within the composite's
 * MergeX0..MergeX1 range. If any visible sub-series defines both BarRelativeBegin and
 * BarRelativeEnd, each visible sub-series is placed by its own relative begin and end. Otherwise
 * the range, less half the point spacing at each side, is cut into equal slots handed out in
 * order.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a composite series merged visual object.
    /// </summary>
    internal class CompositeSeriesMergedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        #region Constructors

        internal CompositeSeriesMergedVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        #endregion

        #region Internal methods

        internal override void Prepare()
        {
            base.Prepare();
            int numberOfSeriesSharingXRange = Series.NumberOfSeriesSharingXRange();
            bool hasBarRelativeRange = false;
            // One visible sub-series with both values defined is enough to switch every visible
            // sub-series to relative placement.
            foreach (SeriesBase s in Series.SubSeries)
            {
                if (s.Visible)
                {
                    bool x0Undefined = double.IsNaN(s.BarRelativeBegin);
                    bool x1Undefined = double.IsNaN(s.BarRelativeEnd);
                    if (!x0Undefined && !x1Undefined)
                    {
                        hasBarRelativeRange = true;
                        break;
                    }
                }
            }
            if (hasBarRelativeRange)
            {
                // For example, a composite range of 0.2..0.6 with begin 0.25 and end 0.75 gives
                // MergeX0 = 0.25*0.6 + 0.75*0.2 = 0.3 and MergeX1 = 0.5. A sub-series with neither
                // value gets the whole 0.2..0.6.
                double mergex0 = Series.MergeX0;
                double mergex1 = Series.MergeX1;
                foreach (SeriesBase s in Series.SubSeries)
                {
                    if (s.Visible)
                    {
                        // For a bar series, empty beginning indicates start of the bar plot area.
                        double barBegin = (double.IsNaN(s.BarRelativeBegin)) ? 0 : s.BarRelativeBegin;

                        // For a bar series, empty end indicates stop of the bar plot area.
                        double barEnd = (double.IsNaN(s.BarRelativeEnd)) ? 1 : s.BarRelativeEnd;

                        // Here that the series X0, X1 values are assigned from the BarRelativeBegin, BarRelativeEnd.
                        s.MergeX0 = barBegin * mergex1 + (1 - barBegin) * mergex0;
                        s.MergeX1 = barEnd * mergex1 + (1 - barEnd) * mergex0;
                    }
                }
            }
            else
            {
                // this algorithm merges by the assumption that x0 of each 
                // sub series is equal to the same position on the relative 
                // range of the composite series.
                double barOffset = Series.MergeX0 + Series.RelativePointSpace * 0.5;
                double barEnd = Series.MergeX1 - Series.RelativePointSpace * 0.5;

                // For example, range 0..1, RelativePointSpace 0.2 and two sharing sub-series give
                // barOffset 0.1, barEnd 0.9 and a slot width of 0.4, so the first gets 0.1..0.5
                // and the second 0.5..0.9. With no sharing sub-series the width is set to 0,
                // avoiding a division by zero.
                double barHalfWidth = (numberOfSeriesSharingXRange > 0) ? (barEnd - barOffset) / numberOfSeriesSharingXRange : 0;

                double barRunning = barOffset;

                for (int i = 0; i < Series.SubSeries.Count; ++i)
                {
                    SeriesBase series = Series.SubSeries[i];
                    if (series.Visible)
                    {
                        // Sub-series that share the X range take the next slot in list order; the
                        // others span the whole inner range and overlap the slots.
                        if (series.NumberOfSeriesSharingXRange() > 0)
                        {
                            series.MergeX0 = barRunning;
                            series.MergeX1 = series.MergeX0 + barHalfWidth;
                            barRunning += barHalfWidth;
                        }
                        else
                        {
                            series.MergeX0 = barOffset;
                            series.MergeX1 = barEnd;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
