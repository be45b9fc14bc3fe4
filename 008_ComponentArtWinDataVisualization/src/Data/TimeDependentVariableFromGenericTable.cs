/*
 * Indexes table rows in a tree of year and month nodes and answers statistics and row queries over
 * date ranges. The root files each row by year into a contiguous list of year nodes; each year
 * files it by month into a fixed array of twelve, and month nodes hold the rows. After all rows
 * are added, PostDataPopulation must run so that every node's per-column statistics are summed
 * bottom-up from its children. A range query then returns a node's stored totals when the node
 * lies wholly inside the range, and otherwise combines its children's partial results.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using ComponentArt.Win.DataVisualization.Common;


namespace ComponentArt.Win.DataVisualization.Data
{
    internal abstract class TimeDependentDataSetNode
    {
        private StatisticsTimeRangeItem[] statistics = null;

        public GenericTable InputTable { get; set; }

        /// <summary>
        /// Created lazily with one empty item per numeric column of InputTable, so InputTable must
        /// be set before first access. The array is then kept and accumulated into by
        /// CombineStatistics.
        /// </summary>
        public StatisticsTimeRangeItem[] Statistics
        {
            get
            {
                if (statistics == null)
                {
                    statistics = new StatisticsTimeRangeItem[InputTable.NumericColumns.Count];
                    for (int i = 0; i < statistics.Length; i++)
                    {
                        statistics[i] = new StatisticsTimeRangeItem();
                    }
                }
                return statistics;
            }
        }

        public abstract void AddRow(DateTime date, GenericTableRow row);

        /// <summary>
        /// Fresh per-column items tagged with the queried range, used as accumulators for partial
        /// results.
        /// </summary>
        protected StatisticsTimeRangeItem[] InitializeStatistics(TimeRange timeRange)
        {
            StatisticsTimeRangeItem[] ret = new StatisticsTimeRangeItem[Statistics.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = new StatisticsTimeRangeItem() { TimeRange = timeRange };
            }
            return ret;
        }

        protected void CombineStatistics(StatisticsTimeRangeItem[] other)
        {
            CombineStatistics(Statistics, other);
        }

        /// <summary>
        /// Adds other into first column by column using the items' + operator. A null array on
        /// either side leaves first unchanged.
        /// </summary>
        protected void CombineStatistics(StatisticsTimeRangeItem[] first, StatisticsTimeRangeItem[] other)
        {
            if (first == null || other == null) return;
            for (int i = 0; i < Statistics.Length; i++)
            {
                first[i] = first[i] + other[i];
            }
        }

        /// <summary>
        /// Compares by Date only, so items with equal dates sort as equal whatever their rows.
        /// </summary>
        internal class DataItem : IComparable<DataItem>
        {
            public DateTime Date;
            public GenericTableRow Row;
            public double[] NumericValues = null;

            public int CompareTo(DataItem other)
            {
                return Date < other.Date ? -1 : Date == other.Date ? 0 : 1;
            }
        }

        public abstract IEnumerable<DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime);

        internal abstract void PostDataPopulation();
        internal abstract DateTime StartTime { get; }
        internal abstract DateTime EndTime { get; }

        internal abstract StatisticsTimeRangeItem[] GetStatisticsInRange(DateTime startDate, DateTime endDate);

        internal abstract DateTime FirstInputDateTime { get; }

        internal abstract DateTime LastInputDateTime { get; }
    }

    internal class TimeDependentDataSetRoot : TimeDependentDataSetNode
    {
        private List<TimeDependentDataSetYear> years = new List<TimeDependentDataSetYear>();

        /// <summary>
        /// Rows are filed by the value in the table's date column, and totals are then computed
        /// once. A table with no date column gives a root with no years.
        /// </summary>
        public TimeDependentDataSetRoot(GenericTable table)
        {
            InputTable = table;

            if (table == null) return;

            GenericTableColumn col = table.DateTimeColumn;
            if (col != null)
            {
                foreach (GenericTableRow row in table.GenericRows())
                {
                    AddRow((DateTime)row.GetValue(col), row);
                }
                PostDataPopulation();
            }

        }

        internal override DateTime StartTime
        {
            get { return years[0].StartTime; }
        }

        internal override DateTime EndTime
        {
            get { return years[years.Count - 1].EndTime; }
        }

        /// <summary>
        /// Only the year is decided here; the year node picks the month.
        /// </summary>
        public override void AddRow(DateTime date, GenericTableRow row)
        {
            TimeDependentDataSetYear tddsYear = GetOrCreateNode(date.Year);

            tddsYear.AddRow(date, row);
        }

        /// <summary>
        /// Each year finishes its own totals before they are added into the root's, so this order
        /// matters.
        /// </summary>
        internal override void PostDataPopulation()
        {
            foreach (TimeDependentDataSetYear year in years)
            {
                year.PostDataPopulation();
                CombineStatistics(year.Statistics);
            }
        }

        /// <summary>
        /// Keeps years as an unbroken run of consecutive years, so a year's index is the year minus
        /// the first year. With nodes for 2010 to 2012, asking for 2008 inserts 2009 and then 2008
        /// at the front. Asking for 2015 appends 2013, 2014 and 2015. Years in between that have no
        /// data get nodes with no months.
        /// </summary>
        private TimeDependentDataSetYear GetOrCreateNode(int year)
        {
            if (years.Count == 0)
            {
                TimeDependentDataSetYear tdds = new TimeDependentDataSetYear() { Year = year, InputTable = this.InputTable };
                years.Add(tdds);
                return tdds;
            }

            int firstYear = years[0].Year;
            if (firstYear <= year && (year - firstYear) < years.Count)
            {
                return years[year - firstYear];
            }

            if (year < firstYear)
            {
                for (int i = firstYear - 1; i >= year; i--)
                {
                    years.Insert(0, new TimeDependentDataSetYear() { Year = i, InputTable = InputTable });
                }

                return years[0];
            }

            int lastYear = firstYear + years.Count;
            for (int i = lastYear; i <= year; i++)
            {
                years.Add(new TimeDependentDataSetYear() { Year = i, InputTable = InputTable });
            }

            return years[years.Count - 1];
        }

        internal override DateTime FirstInputDateTime
        {
            get
            {
                if (years == null || years.Count == 0) return DateTime.MinValue;
                return years[0].FirstInputDateTime;
            }
        }

        internal override DateTime LastInputDateTime
        {
            get
            {
                if (years == null || years.Count == 0) return DateTime.MaxValue;
                return years[years.Count - 1].LastInputDateTime;
            }
        }

        public DataItem GetClosestLeftItem(DateTime time)
        {
            // The year index is clamped into the list, so a time before the first year asks the
            // first year node and a time after the last year asks the last one.
            int yearPos = Math.Max(0, Math.Min(years.Count - 1, time.Year - years[0].Year));

            DataItem item = years[yearPos].GetClosestLeftItem(time);
            while (item == null && yearPos > 0) item = years[--yearPos].GetClosestLeftItem(time);
            return item;
        }

        internal override StatisticsTimeRangeItem[] GetStatisticsInRange(DateTime startTime, DateTime endTime)
        {
            //if the set of data doesn't cover the [start,end] span, we'll need to compute the partial results.
            //if the set of data is fully contained in [start,end], we will just return the stats.

            if (years.Count == 0 || ((startTime <= StartTime) && (EndTime <= endTime)))
            {
                return Statistics;
            }

            StatisticsTimeRangeItem[] ret = InitializeStatistics(new TimeRange(startTime, endTime));

            // The scan starts at the year of startTime, or at the first year when startTime is
            // DateTime.MinValue or earlier. It stops at the first year that begins at or after
            // endTime. Each year returns its totals or partial results, which are summed into the
            // new array.
            int firstYear = (startTime == DateTime.MinValue) ? 0 : Math.Max(0, startTime.Year - years[0].Year);

            for (int i = firstYear; i < years.Count; i++)
            {
                if (years[i].StartTime >= endTime) break;

                StatisticsTimeRangeItem[] others = years[i].GetStatisticsInRange(startTime, endTime);
                CombineStatistics(ret, others);
            }
            return ret;
        }

        /// <summary>
        /// Years are scanned as in GetStatisticsInRange, except that a year starting exactly at
        /// endTime is still visited. Which rows fall inside the range is left to the month nodes.
        /// </summary>
        public override IEnumerable<DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime)
        {
            if (years != null && years.Count > 0)
            {
                int firstYear = startTime == DateTime.MinValue ? 0 : Math.Max(0, startTime.Year - years[0].Year);
                for (int i = firstYear; i < years.Count; i++)
                {
                    if (years[i].StartTime > endTime)
                        break;
                    foreach (DataItem di in years[i].GetDataItemsInRange(startTime, endTime))
                    {
                        yield return di;
                    }
                }
            }
        }
    }

    internal class TimeDependentDataSetYear : TimeDependentDataSetNode
    {
        /// <summary>
        /// Index 0 is January; a month stays null until a row for it arrives.
        /// </summary>
        private TimeDependentDataSetMonth[] months = new TimeDependentDataSetMonth[12];

        public int Year { get; set; }

        internal override DateTime StartTime { get { return new DateTime(Year, 1, 1, 0, 0, 0); } }
        internal override DateTime EndTime { get { return new DateTime(Year + 1, 1, 1, 0, 0, 0); } }

        public override void AddRow(DateTime date, GenericTableRow row)
        {
            int monthIndex = date.Month - 1;
            if (months[monthIndex] == null)
            {
                months[monthIndex] = new TimeDependentDataSetMonth() { InputTable = InputTable };
            }

            months[monthIndex].AddRow(date, row);
        }

        internal override void PostDataPopulation()
        {
            foreach (TimeDependentDataSetMonth m in months)
            {
                if (m == null) continue;
                m.PostDataPopulation();
                CombineStatistics(m.Statistics);
            }
        }

        internal override DateTime FirstInputDateTime
        {
            get
            {
                int i = 0;
                // Walks forward from January to the first month that holds rows.
                for (; months[i] == null; i++) ;
                return months[i].FirstInputDateTime;
            }
        }

        internal override DateTime LastInputDateTime
        {
            get
            {
                int i = 11;
                // Walks back from December to the last month that holds rows.
                for (; months[i] == null; i--) ;
                return months[i].LastInputDateTime;
            }
        }

        /// <summary>
        /// A time before this year gives null, and a time after it starts the search from December.
        /// From the time's month, the search steps back to the nearest month holding rows and asks
        /// that month for the item.
        /// </summary>
        public DataItem GetClosestLeftItem(DateTime time)
        {
            int i = time.Month - 1;
            if (time < StartTime)
                return null;

            if (time >= EndTime)
                i = 11;

            while (months[i] == null && i > 0) i--;
            if (months[i] == null) return null;


            DataItem item = months[i].GetClosestLeftItem(time);
            while (item == null && i > 0) if (months[--i] != null) item = months[i].GetClosestLeftItem(time);
            return item;
        }

        public override IEnumerable<DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime)
        {
            // Months before startTime's month are skipped only when startTime falls in this year.
            // Months after endTime are still asked, leaving the upper cut to each month.
            int monthX = startTime.Year == Year ? startTime.Month - 1 : 0;

            for (int i = monthX; i < 12; i++)
            {
                if (months[i] != null)
                {
                    foreach (DataItem di in months[i].GetDataItemsInRange(startTime, endTime))
                    {
                        yield return di;
                    }
                }
            }
        }

        internal override StatisticsTimeRangeItem[] GetStatisticsInRange(DateTime startTime, DateTime endTime)
        {
            //if the set of data doesn't cover the [start,end] span, we'll need to compute the partial results.
            //if the set of data is fully contained in [start,end], we will just return the stats.

            if ((startTime <= StartTime) && (EndTime <= endTime))
            {
                return Statistics;
            }

            StatisticsTimeRangeItem[] ret = InitializeStatistics(new TimeRange(startTime, endTime));

            // Chooses the starting month as GetDataItemsInRange does, but the scan stops at the
            // first populated month that starts at or after endTime.
            int firstMonth = startTime.Year == Year ? startTime.Month - 1 : 0;

            for (int i = firstMonth; i < 12; i++)
            {
                if (months[i] != null)
                {
                    if (months[i].StartTime >= endTime)
                        break;

                    StatisticsTimeRangeItem[] others = months[i].GetStatisticsInRange(startTime, endTime);
                    CombineStatistics(ret, others);
                }
            }
            return ret;
        }
    }
}
