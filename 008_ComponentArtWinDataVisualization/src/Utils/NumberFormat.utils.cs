/*
 * Named number display formats; General is 0 and the default, and None is value 11, so it is not
 * the default. Decimal (12) has no case of its own and prints the number's own text.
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
        None,
        Decimal
    }
}
