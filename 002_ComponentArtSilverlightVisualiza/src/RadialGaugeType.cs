/*
 * Lists thirteen radial gauge shapes: one full circle, four half circles and eight quarter
 * circles.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum RadialGaugeType
	{
		Circular,

		SemiCircleNorth,
		SemiCircleEast,
		SemiCircleSouth,
		SemiCircleWest,

		QuarterCircleNorth,
		QuarterCircleNorthEast,
		QuarterCircleEast,
		QuarterCircleSouthEast,
		QuarterCircleSouth,
		QuarterCircleSouthWest,
		QuarterCircleWest,
		QuarterCircleNorthWest
	}
}
