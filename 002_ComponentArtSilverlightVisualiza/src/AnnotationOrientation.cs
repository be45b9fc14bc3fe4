/*
 * Declares three ways an annotation can be turned relative to a scale.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public enum AnnotationOrientation { Horizontal, NormalToScale, TangentToScale }
}
