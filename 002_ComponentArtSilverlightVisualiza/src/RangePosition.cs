/*
 * Declares tick placement against a range. Inside, Right and Below share one value, and Outside,
 * Left and Above share another.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum RangePosition { Inside=1, Right=1, Below=1, Outside=2, Left=2, Above=2, Middle=3 }
}
