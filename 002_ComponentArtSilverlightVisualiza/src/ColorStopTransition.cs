/*
 * Declares two ways of moving between color stops: blended or abrupt.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum ColorStopTransition { Gradient, Solid }
}
