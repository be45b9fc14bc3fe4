/*
 * Named number display formats; General is 0 and the default, and None comes last at value 11, so
 * it is not the default.
 */
namespace ComponentArt.Win.DataVisualization.Utils
{
    public enum NumberFormat
    {
        General,
        Abbreviated,
        DefaultCurrency,
        DefaultCurrencyWithDecimals,
        AbbreviatedDefaultCurrency,
        Percent,
        PercentWithDecimals,
        GeneralWithoutDecimals,
        TimeSpanGeneral,
        TimeSpanHoursAndMinutes,
        TimeSpanMinutesAndSeconds,
        None
    }
}
