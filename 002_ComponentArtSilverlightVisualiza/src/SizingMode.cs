/*
 * Declares whether a size is scaled or set explicitly.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum SizingMode { Scaled, Explicit }
}
