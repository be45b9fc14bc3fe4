/*
 * Compares two variables over the same time ranges, giving the main value together with a
 * secondary value that serves as its target. The factory joins the two inputs into one object that
 * reuses their ranges and time context, and each query reads both variables again.
 */
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    public abstract class TimeDependentComparison : TimeDependentData
	{
        public static TimeDependentComparison CreateFromVariables(TimeDependentVariable main, TimeDependentVariable sec)
        {
                  // The Id joins both Ids with "_vs_". The input range is the union of both
                  // inputs' ranges. The main variable's TimeContext is used unless it is null, in
                  // which case the secondary one is used.
                  var result =  
                       new TimeDependentComparisonFromVariables()
                        {
                            MainValue = main,
                            SecondaryValue = sec,
                            Id = main.Id + "_vs_" + sec.Id,
                            InputDataTimeRange = TimeRange.Union(main.InputDataTimeRange, sec.InputDataTimeRange),
                            TimeContext = (main.TimeContext != null) ? main.TimeContext : sec.TimeContext
                        };
                  
                  return result;
        }
	}

    internal class TimeDependentComparisonFromVariables : TimeDependentComparison
    {
        public TimeDependentVariable MainValue { get; internal set; }
        public TimeDependentVariable SecondaryValue { get; internal set; }

        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            // Value comes from the main variable and Target from the secondary one for the same
            // range. SampleCount reflects the main variable only.
            var jackpot = new ComparisonTimeRangeItem()
            {
                TimeRange = range,
                Value = (MainValue.GetValueForRange(range) as SingleValueTimeRangeItem).Value,
                Target = (SecondaryValue.GetValueForRange(range) as SingleValueTimeRangeItem).Value,
                SampleCount = (MainValue.GetValueForRange(range) as SingleValueTimeRangeItem).SampleCount
            };
            return jackpot;
        }
    }
}
