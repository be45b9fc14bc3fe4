/*
 * Declares four ways of choosing where annotations are placed.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public enum AnnotationPlacement { AtMajorTickMarks, AtMinAndMaxValues, DefinedByStep, Custom }
}
