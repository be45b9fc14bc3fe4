/*
 * Builds the visual of a composite series by choosing a builder subclass from the series' chart
 * kind and composition kind. The base build creates a fresh ChartVisual, builds each sub-series in
 * order and adds its visual under the sub-series Id.
 */
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositeSeriesVisualBuilder
    {
        #region Properties

        protected CompositeSeries series;
        protected ChartVisual chartVisual;

        #endregion

        #region Composite Series Visual Builder

        internal CompositeSeriesVisualBuilder(CompositeSeries series)
        {
            this.series = series;
        }

        internal CompositeSeries Series
        {
            get 
            {
                return series;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Chart kind is checked before composition kind, so a stacked or merged pie or doughnut
        /// still gets a pie builder; any other combination throws.
        /// </summary>
        internal static CompositeSeriesVisualBuilder GetBuilder(CompositeSeries series)
        {
            if (series.ActualChartKind == ChartKind.Pie || series.ActualChartKind == ChartKind.Doughnut)
            {
                return new CompositePieDoughnutVisualBuilder(series);
            }
            if (series.ActualChartKind == ChartKind.Pie2D || series.ActualChartKind == ChartKind.Doughnut2D)
            {
                return new CompositePieDoughnut2DVisualBuilder(series);
            }
            if (series.CompositionKind == CompositionKind.Merged)
            {
                return new CompositeSeriesMergedVisualBuilder(series);
            }
            if (series.CompositionKind == CompositionKind.Stacked || series.CompositionKind == CompositionKind.Stacked100)
            {
                return new CompositeSeriesStackedVisualBuilder(series);
            }

            throw new System.Exception("Implementation: Unsupported composite series builder");
        } 


        #endregion

        #region Build

        /// <summary>
        /// Called at the start of every BuildVisual, so each build starts from an empty visual.
        /// </summary>
        internal virtual void Prepare()
        {
            chartVisual = new ChartVisual();
        }

        internal virtual ChartVisual BuildVisual()
        {
            this.Prepare();

            // Each sub-series must build its own visual before its node's Visual is read and
            // added.
            for (int i = 0; i < series.SubSeries.Count; i++)
            {
                series.SubSeries[i].BuildVisual();
                chartVisual.Add(series.SubSeries[i].Id, series.SubSeries[i].ObjectModelNode.Visual);
            }

            return chartVisual;
        }
        #endregion
    }
}
