/*
 * How range bounds relate to a target; PercentageOfTarget is the default.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum TargetValueRangeMappingMode
    {
        PercentageOfTarget,
        RelativeToTarget,
        Absolute
    }
}
