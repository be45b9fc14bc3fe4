/*
 * Declares whether a scale runs in normal or reversed direction.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public enum ScaleDirection { Normal, Reversed }
}
