/*
 * Declares whether a tick mark keeps its size, scales uniformly, or stretches lengthwise.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum TickMarkStretch { None, Uniform, Lengthwise }
}
