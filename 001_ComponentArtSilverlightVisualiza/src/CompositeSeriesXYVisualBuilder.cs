/*
 * Composite XY builder whose Prepare only runs the base composite preparation.
 */
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class CompositeSeriesXYVisualBuilder : CompositeSeriesVisualBuilder
    {
        internal CompositeSeriesXYVisualBuilder(CompositeSeries series) : base(series) { }

        internal override void Prepare()
        {
            base.Prepare();
        }
    }
}
