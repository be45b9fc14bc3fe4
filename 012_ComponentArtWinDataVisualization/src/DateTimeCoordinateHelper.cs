/*
 * Finds the start and end of the time period, of the current TimeUnit (Month by default), that
 * contains a given date within a date range. The periods come from TimeContext.LevelMap for that
 * unit and are cached in nodes. Any change to the context, the unit or either range bound clears
 * the cache, so the next lookup rebuilds it.
 */
using System;
using ComponentArt.Win.DataVisualization.Common;


namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DateTimeCoordinateHelper
    {
        TimeContext timeContext;
        TimeUnit timeUnit;
        TimeNode[] nodes;
        /// <summary>
        /// Start at MaxValue and end at MinValue make an inverted, empty range until both are
        /// assigned; DateLevelRange checks for this.
        /// </summary>
        DateTime dateRangeStart = DateTime.MaxValue;
        DateTime dateRangeEnd = DateTime.MinValue;

        public DateTimeCoordinateHelper()
        {
            timeContext = new TimeContext();
            timeUnit = TimeUnit.Month;
        }

        public TimeContext TimeContext
        {
            get { return timeContext; }
            set { if ((object)timeContext != (object)value) { timeContext = value; nodes = null; } }
        }


        public TimeUnit TimeUnit
        {
            get { return timeUnit; }
            set { if (timeUnit != value) { timeUnit = value; nodes = null; } }
        }


        public DateTime DateRangeStart
        {
            get { return dateRangeStart; }
            set { if (dateRangeStart != value) { dateRangeStart = value; nodes = null; } }
        }
        public DateTime DateRangeEnd
        {
            get { return dateRangeEnd; }
            set { if (dateRangeEnd != value) { dateRangeEnd = value; nodes = null; } }
        }


        public DateTime[] DateLevelRange(DateTime date)
        {
            DateTime[] range = new DateTime[2];
            if (nodes == null)
            {
                // An inverted range has no usable bounds, so the date itself is returned as a
                // zero-length period and nodes stays unbuilt.
                if (DateRangeEnd < dateRangeStart)
                { 
                    //all data probably null
                    range[0] = date;
                    range[1] = date;
                    return (range);
                }
                // Each bound is widened by one millisecond before the periods are requested.
                nodes = TimeContext.LevelMap[TimeUnit].GetNodes(TimeContext, DateRangeStart.AddMilliseconds(-1), DateRangeEnd.AddMilliseconds(+1));
            }

            //estimate to achieve proportional O(1)
            int index = (int)((date - nodes[0].Start).TotalDays / ((nodes[nodes.Length - 1].End - nodes[0].Start).TotalDays));
            // The first guess is clamped to a valid index. When that period does not contain the
            // date, the loop below steps one period at a time, backward or forward, until one
            // does.
            index = Math.Max(0, Math.Min(nodes.Length - 1, index));
            int direction = 0;
            if (date < nodes[index].Start) direction = -1;
            else if (date >= nodes[index].End) direction = +1;

            if (direction != 0)
                while (0 <= index && index < nodes.Length)
                {
                    if (nodes[index].Start <= date && date < nodes[index].End) break;
                    index += direction;
                }

            // Result is the [Start, End) pair of the period that was found.
            range[0] = nodes[index].Start;
            range[1] = nodes[index].End;

            return (range);
        }


    }
}
