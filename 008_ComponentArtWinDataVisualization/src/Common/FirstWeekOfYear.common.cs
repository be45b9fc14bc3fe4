/*
 * Rules for choosing a year's first week, with explicit values 0 to 3.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum FirstWeekOfYear
    {
        FirstDayOfYear = 0,
        FirstFourDays = 1,
        FirstFullWeek = 2,
        FirstDayOfWeekOfYear = 3,
    }
}
