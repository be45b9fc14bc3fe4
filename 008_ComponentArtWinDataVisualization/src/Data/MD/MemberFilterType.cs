/*
 * Member filter modes: Inclusive 0, Exclusive 1, Partial 2. The member tree names them by check
 * state: Select (checked) is Inclusive, Unselect (unchecked) is Exclusive, All (mixed) is Partial.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public enum MemberFilterType
    {
        Inclusive = 0,
        Exclusive = 1,
        Partial = 2,
        Select = Inclusive,
        Unselect = Exclusive,
        All = Partial
    }
}
