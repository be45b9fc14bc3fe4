/*
 * Unit label styles Short, Long and None, in that value order.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
   public enum UnitType
    {
        Short,
        Long,
        None

    }
}
