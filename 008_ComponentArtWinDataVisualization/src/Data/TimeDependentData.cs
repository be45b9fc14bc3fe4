/*
 * Base for data that can be queried by time range. Subclasses supply GetValueForRange, and the
 * methods here build on it to give last-year values and per-unit sequences. A range is split into
 * sub-ranges with TimeRange.GetTimeRanges using this object's TimeContext, and the sequences are
 * wrapped in EnumerableItemsByTimeUnit.
 */
using System.Collections;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data
{
	public abstract class TimeDependentData
	{
        public TimeDependentData()
        {
            TimeContext = new Common.TimeContext();
        }

        public abstract ITimeRangeItem GetValueForRange(TimeRange range);

        public Common.TimeContext TimeContext { get; set; }

        public virtual TimeRange InputDataTimeRange { get; set; }

        public string Id { get; set; }

	    public ITimeRangeItem GetValueForRangeLastYear(TimeRange range)
	    {
	        // Both ends are shifted back one year before the query. The item is then relabelled
	        // with the requested range so it lines up with this year's values.
	        var item = GetValueForRange(new TimeRange(range.Start.AddYears(-1), range.End.AddYears(-1)));
	        item.TimeRange = range;
	        return item;
	    }

        public System.Collections.IEnumerable GetValuesInRange(TimeRange range, Common.TimeUnit timeUnit)
        {
            return new EnumerableItemsByTimeUnit(GetValuesInRangeLocal(range, timeUnit), this, TimeContext, timeUnit);
        }

        public System.Collections.IEnumerable GetValuesInRangeLastYear(TimeRange range, Common.TimeUnit timeUnit)
        {
            return new EnumerableItemsByTimeUnit(GetValuesInRangeLastYearLocal(range, timeUnit), this, TimeContext, timeUnit);
        }
	    
        public virtual System.Collections.IEnumerable GetValuesInRangeLastYearLocal(TimeRange range, Common.TimeUnit timeUnit)
        {
            foreach (var itemRange in range.GetTimeRanges(timeUnit, this.TimeContext))
            {
                // Unlike GetValuesInRangeLocal, this yields an item for every sub-range even when
                // the whole range has no samples.
                yield return this.GetValueForRangeLastYear(itemRange);
            }
        }

        public virtual System.Collections.IEnumerable GetValuesInRangeLocal(TimeRange range, Common.TimeUnit timeUnit)
        {
            // The whole range is queried first. When it holds no samples, the sequence is empty
            // instead of a run of zero items.
            var jackpot = this.GetValueForRange(range);
            if (jackpot.SampleCount == 0)
            {
                yield break;
            }

            var ranges = range.GetTimeRanges(timeUnit, this.TimeContext);

            foreach (var itemRange in ranges)
            {
                ITimeRangeItem item = this.GetValueForRange(itemRange);
                // The range is set again on the item so each yielded item carries its own
                // sub-range.
                item.TimeRange = itemRange;
                yield return item;
            }
        }
	}
}
