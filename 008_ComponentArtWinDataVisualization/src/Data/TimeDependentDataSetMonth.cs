/*
 * Holds one calendar month of rows in 31 day slots, indexed by day of month minus one, and routes
 * each added row to its day node. After loading, PostDataPopulation finalizes every day and then
 * folds that day's statistics into the month's, in day order. Range queries start at the query's
 * day when the query begins in this month. They walk days forward and stop at the first populated
 * day that starts at or after the query end.
 */
using System;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data
{
    internal class TimeDependentDataSetMonth : TimeDependentDataSetNode
    {
        private DateTime startTime;
        internal override DateTime StartTime { get { return startTime; } }

        internal override DateTime EndTime { get { return startTime.AddMonths(1); } }

        /// <summary>
        /// Slot 0 is day 1 and slot 30 is day 31; days that never received a row stay null and are
        /// skipped by every loop.
        /// </summary>
        private TimeDependentDataSetDay[] days = new TimeDependentDataSetDay[31];

        public override void AddRow(DateTime date, GenericTableRow row)
        {
            // Reset on every call from the row's date, so all rows routed here must fall in the
            // same month.
            startTime = new DateTime(date.Year, date.Month, 1);
            int i = date.Day - 1;
            if (days[i] == null)
                days[i] = new TimeDependentDataSetDay() { InputTable = InputTable };
            days[i].AddRow(date, row);
        }

        internal override void PostDataPopulation()
        {
            foreach (TimeDependentDataSetDay day in days)
                if (day != null)
                {
                    day.PostDataPopulation();
                    // Runs only after the day has built its own statistics, so the month combines
                    // finished day totals.
                    CombineStatistics(day.Statistics);
                }
        }

        internal override DateTime FirstInputDateTime
        {
            get
            {
                int i = 0;
                while (days[i] == null) ++i;
                return days[i].FirstInputDateTime;
            }
        }

        internal override DateTime LastInputDateTime
        {
            get
            {
                int i = 30;
                while (days[i] == null) --i;
                return days[i].LastInputDateTime;
            }
        }

        public DataItem GetClosestLeftItem(DateTime time)
        {
            // Before this month there is nothing earlier to return; a time past the month's end
            // starts the search from the last slot.
            if (time < StartTime) return null;
            int i = time.Day - 1;
            if (time >= EndTime) 
                i = 30;

            while ((days[i] == null) && (i > 0)) --i;
            while ((days[i] == null) && (i < 30)) ++i;

            // The backward scan finds the nearest populated day at or before the requested one,
            // and the forward scan moves only if none was found. The chosen day then returns its
            // latest item not later than time, or null.
            DataItem item = days[i].GetClosestLeftItem(time);
            while (item == null && i > 0) if (days[--i] != null) item = days[i].GetClosestLeftItem(time);
            return item;
        }

        internal override StatisticsTimeRangeItem[] GetStatisticsInRange(System.DateTime startTime, System.DateTime endTime)
        {
            // The parameters shadow the field startTime, while StartTime and EndTime still read
            // this month's bounds. A month lying fully inside the query returns its stored totals
            // without visiting any day.
            if (startTime <= StartTime && EndTime <= endTime)
                return Statistics;

            StatisticsTimeRangeItem[] result = InitializeStatistics(new TimeRange(startTime, endTime));

            // For example, a query from March 10 on a March node starts at slot 9; a query
            // starting in an earlier month starts at slot 0.
            int startIndex = StartTime.Year == startTime.Year && StartTime.Month == startTime.Month ? startTime.Day-1 : 0;

            for (int i = startIndex; i < 31; i++)
            {
                if (days[i] != null)
                {
                    // Days are visited in order, so once one starts at or after the end, no later
                    // day can overlap the query.
                    if (days[i].StartTime >= endTime) break;

                    StatisticsTimeRangeItem[] dayResult = days[i].GetStatisticsInRange(startTime, endTime);
                    CombineStatistics(result, dayResult);
                }
            }

            return result;
        }

        public override IEnumerable<DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime)
        {
            // Uses the same start slot and early stop as GetStatisticsInRange, and yields items
            // day by day in slot order.
            for (int i = startTime.Year == StartTime.Year && startTime.Month == StartTime.Month ? startTime.Day - 1 : 0; i < 31; ++i)
            {
                if (days[i] != null)
                {
                    if (days[i].StartTime >= endTime) break;
                    foreach (DataItem item in days[i].GetDataItemsInRange(startTime, endTime))
                        yield return item;
                }
            }
        }
    }
}
