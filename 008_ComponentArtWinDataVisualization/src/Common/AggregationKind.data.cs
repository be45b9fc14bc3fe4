/*
 * Aggregation kinds numbered as powers of two, Sum 1 through Last 64, with None 0.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum AggregationKind
    {
        None = 0,
        
        Sum = 1,
        
        Avg = 2,
        
        Count = 4,
        
        Min = 8,
        Max = 16,
        First = 32,
        Last = 64,
    }
}
