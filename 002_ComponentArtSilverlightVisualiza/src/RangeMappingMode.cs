/*
 * Declares whether tick sizes are absolute or scaled by range size.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum RangeMappingMode { Absolute, RelativeToRangeSize }
}
