/*
 * Adds nothing to the composite series builder; Prepare defers to the base class.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    class CompositePieDonut2DVisualBuilder : CompositeSeriesVisualBuilder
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
