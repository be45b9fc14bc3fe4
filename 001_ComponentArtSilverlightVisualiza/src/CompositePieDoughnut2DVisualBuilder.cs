/*
 * Composite builder for 2D pie and doughnut series; Prepare only runs the base preparation.
 */
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositePieDoughnut2DVisualBuilder : CompositeSeriesVisualBuilder
    {
        internal CompositePieDoughnut2DVisualBuilder(CompositeSeries series) : base(series) { }

        internal override void Prepare()
        {
            base.Prepare();
        }
    }
}
