/*
 * The span over which week numbers count: Year (0) or Month (1).
 */
namespace ComponentArt.Win.DataVisualization.Common
{   
    public enum WeekNumberInterval
    {
        Year = 0,
        Month = 1,

    }
}
