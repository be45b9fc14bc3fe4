/*
 * Declares whether tick marks point normally or are flipped 180 degrees.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum TickMarkOrientation { Normal, Inverted }
}
