/*
 * Holds the rows of one calendar day. AddRow keeps the newest item in dataItem and, from the
 * second row on, every item in list, so a single-row day never allocates a list.
 * PostDataPopulation must run after all rows are added: it sorts the list and feeds each numeric
 * column into Statistics. The first and last dates and the closest-left lookup read the list by
 * position, so they depend on that sort. Partial-range statistics are rebuilt from the items
 * inside the half-open range from start to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    internal class TimeDependentDataSetDay : TimeDependentDataSetNode
    {
        public TimeDependentDataSetDay()
        {
        }

        DataItem dataItem;
        List<DataItem> list;

        /// <summary>
        /// Stays MinValue until the first AddRow sets it to midnight of the row's date.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
        internal override DateTime StartTime { get { return startTime; } }
        internal override DateTime EndTime { get { return startTime.AddDays(1); } }

        public override void AddRow(DateTime date, GenericTableRow row)
        {
            startTime = new DateTime(date.Year, date.Month, date.Day);

            // Takes one value per entry in Statistics, read from the input table's numeric column
            // with the same index. Each cell must hold a boxed double for the cast to succeed.
            double[] values = new double[Statistics.Length];
            for (int i = 0; i < Statistics.Length; i++)
            {
                double res = (double)row.GetValue(InputTable.NumericColumns[i]);
                values[i] = res;
            }

            if (dataItem == null)
                dataItem = new DataItem() { Date = date, NumericValues = values, Row = row };
            else
            {
                // On the second row the earlier single item is moved into the new list, so from
                // then on list holds every row of the day.
                if (list == null)
                {
                    list = new List<DataItem>();
                    list.Add(dataItem);
                }
                dataItem = new DataItem() { Date = date, NumericValues = values, Row = row };
                list.Add(dataItem);
            }
        }

        internal override void PostDataPopulation()
        {
            // A day with no rows contributes nothing.
            if (dataItem == null) return;

            if (list == null)
            {
                for (int i = 0; i < Statistics.Length; i++)
                    Statistics[i].Add(dataItem.NumericValues[i]);
            }
            else
            {
                // Statistics receive values in sorted order, so First and Last follow that order
                // rather than insertion order.
                list.Sort();
                foreach (DataItem item in list)
                    for (int i = 0; i < Statistics.Length; i++)
                        Statistics[i].Add(item.NumericValues[i]);
            }
        }

        internal override DateTime FirstInputDateTime
        {
            get
            {
                if (list == null)
                    return dataItem.Date;
                else
                    return list[0].Date;
            }
        }

        internal override DateTime LastInputDateTime
        {
            get
            {
                if (list == null)
                    return dataItem.Date;
                else
                    return list[list.Count - 1].Date;
            }
        }

        public DataItem GetClosestLeftItem(DateTime time)
        {
            if (list == null)
            {
                if (dataItem.Date <= time)
                    return dataItem;
                else
                    return null;
            }
            int i = GetInitialIndex(time);
            if (i < 0) return null;
            return list[i];
        }

        internal override StatisticsTimeRangeItem[] GetStatisticsInRange(System.DateTime startTime, System.DateTime endTime)
        {
            // A day lying fully inside the query returns its stored statistics; otherwise only the
            // items inside the range are added.
            if (startTime <= StartTime && EndTime <= endTime)
                return Statistics;

            StatisticsTimeRangeItem[] result = InitializeStatistics(new TimeRange(startTime, endTime));
            foreach (DataItem item in GetDataItemsInRange(startTime, endTime))
            {
                for (int i = 0; i < item.NumericValues.Length; i++)
                {
                    result[i].Add(item.NumericValues[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the last item whose date is at or before time, or -1 when time
        /// precedes the first item.
        /// </summary>
        private int GetInitialIndex(DateTime time)
        {
            if (list == null)
            {
                if (time >= dataItem.Date)
                    return 0;
                else
                    return -1;
            }

            int i = 0;
            if (time < list[0].Date) return -1;
            // A time at or past the day's end maps straight to the last item.
            if (time >= EndTime) return list.Count - 1;

            if (EndTime > StartTime)
            {
                // Guesses the position by assuming items are spread evenly over the day: with 24
                // items and time 06:00, 24 × 0.25 gives index 6, which the two walks below then
                // correct.
                i = (int)((list.Count * (time - StartTime).TotalDays) / (EndTime - StartTime).TotalDays);
                i = Math.Max(0, Math.Min(list.Count - 1, i));
            }

            while ((i < list.Count - 1) && (list[i + 1].Date <= time)) ++i;
            while ((i > 0) && (list[i].Date > time)) --i;
            return i;
        }

        public override IEnumerable<DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime)
        {
            // A day with no rows yields nothing.
            if (dataItem == null) yield break;

            if (list == null || list.Count == 0)
            {
                if (startTime <= dataItem.Date && dataItem.Date < endTime)
                    yield return dataItem;
            }
            else
            {
                // The start bound is inclusive and the end bound exclusive, so an item exactly at
                // endTime is left out.
                foreach (DataItem item in list)
                    if (startTime <= item.Date && item.Date < endTime)
                        yield return item;
            }
        }
    }
}
