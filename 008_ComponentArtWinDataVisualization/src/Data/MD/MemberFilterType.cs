/*
 * Member filter modes: Inclusive 0, Exclusive 1, Partial 2.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public enum MemberFilterType
    {
        Inclusive = 0,
        Exclusive = 1,
        Partial = 2
    }
}
