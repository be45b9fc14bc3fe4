/*
 * Lays out a stacked composite. After the base preparation, every visible sub-series gets the
 * composite's full MergeX0..MergeX1 range, so their bars occupy the same X slot and stack instead
 * of sitting side by side.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a composite series stacked visual object.
    /// </summary>
    internal class CompositeSeriesStackedVisualBuilder : CompositeSeriesXYVisualBuilder
    {
        #region Constructors

        internal CompositeSeriesStackedVisualBuilder(CompositeSeries series)
            : base(series)
        {
        }

        #endregion
        
        #region Internal methods

        internal override void Prepare()
        {
            base.Prepare();        
            int n = Series.SubSeries.Count;
            for (int i = 0; i < n; ++i)
            {
                // A sub-series that is not a Series is reported through Utils.ExceptionHandler,
                // with its Id in the message. Hidden sub-series are skipped and keep whatever
                // range they had.
                Series subSeries = Series.SubSeries[i] as Series;
                if (subSeries == null)
                {
                    Utils.ExceptionHandler(this, new Exception("Composite series '" + Series.SubSeries[i].Id + "' cannot be stacked."));
                }
                else if (subSeries.Visible)
                {                    
                    subSeries.MergeX0 = Series.MergeX0;
                    subSeries.MergeX1 = Series.MergeX1;
                }
            }
        }

        #endregion              
    }
}
