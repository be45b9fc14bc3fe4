/*
 * Declares whether content sizes are absolute or relative to gauge size.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum ContentMappingMode { Absolute, RelativeToGaugeSize }
}
