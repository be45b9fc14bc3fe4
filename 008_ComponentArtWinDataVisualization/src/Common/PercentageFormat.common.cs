/*
 * Percentage modes against a target, with explicit values 0 and 1.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum PercentageFormat
    {
        FromTarget=0,
        OfTarget=1
    }
}
