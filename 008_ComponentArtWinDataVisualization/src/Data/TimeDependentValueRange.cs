/*
 * Pairs two variables so that one time range yields a from-to value pair, for charts that show a
 * band between two series. Each end is the value the matching variable gives for the same range.
 */
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    public abstract class TimeDependentValueRange : TimeDependentData
	{	    
        /// <summary>
        /// The returned object keeps references to both variables and queries them again on every
        /// call.
        /// </summary>
        public static TimeDependentValueRange CreateFromVariables(TimeDependentVariable from, TimeDependentVariable to)
        {
            return new TimeDependentValueRangeFromVariables(from, to);
        }		
	}

    internal class TimeDependentValueRangeFromVariables : TimeDependentValueRange
    {
        TimeDependentVariable from;
        TimeDependentVariable to;
        public TimeDependentValueRangeFromVariables(TimeDependentVariable from, TimeDependentVariable to)
        {
            this.from = from;
            this.to = to;
        }

        public override ITimeRangeItem GetValueForRange(TimeRange range)
        {
            // Each variable's item is cast to SingleValueTimeRangeItem. SampleCount is taken from
            // the from variable only, so rows in the to variable do not affect it.
            var result = new ValueRangeTimeRangeItem()
                    {
                        TimeRange = range,
                        From = (this.from.GetValueForRange(range) as SingleValueTimeRangeItem).Value,
                        To = (this.to.GetValueForRange(range) as SingleValueTimeRangeItem).Value,
                        SampleCount = (this.from.GetValueForRange(range) as SingleValueTimeRangeItem).SampleCount
                    };
            return result;
        }
    }
}
