/*
 * Public WPF-facing entry point over a tree of time nodes. Setting DataSource builds a new
 * TimeDependentDataSetRoot from the table, and every query then delegates to that root. DataSource
 * must therefore be set before any query, or root is null. Row and item queries can thin their
 * output with a minimum spacing measured from the last item yielded. Statistics queries return the
 * root's per-column array.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class TimeDependentDataSet : DependencyObject
    {
        public TimeDependentDataSet()
        {
        }

        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource",
            typeof(GenericTable),
            typeof(TimeDependentDataSet),
            new PropertyMetadata(null, OnDataSourceChanged)
            );

        public GenericTable DataSource
        {
            get { return (GenericTable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TimeDependentDataSet node = (TimeDependentDataSet)o;
            // Any change rebuilds the tree from scratch; rows are not merged into the old one.
            node.root = new TimeDependentDataSetRoot(e.NewValue as GenericTable);
        }

        public static readonly DependencyProperty TimeContextProperty = DependencyProperty.Register(
            "TimeContext", 
            typeof(TimeContext),
            typeof(TimeDependentDataSet), 
            new PropertyMetadata(null, OnTimeContextChanged)
            );

        public TimeContext TimeContext
        {
            get { return (TimeContext)GetValue(TimeContextProperty); }
            set { SetValue(TimeContextProperty, value); }
        }

        static void OnTimeContextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Nothing beyond the cast happens on a TimeContext change, so the tree is left as it
            // is.
            TimeDependentDataSet node = (TimeDependentDataSet)o;
        }

        TimeDependentDataSetRoot root;

        private ComponentArt.Win.DataVisualization.Common.TimeContext timeContext = new ComponentArt.Win.DataVisualization.Common.TimeContext();

        public TimeRange InputDataTimeRange
        {
            // Spans from the earliest to the latest row date held by the root.
            get { return new TimeRange(root.FirstInputDateTime, root.LastInputDateTime); }
        }

        internal IEnumerable<TimeDependentDataSetNode.DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime)
        {
            return this.GetDataItemsInRange(startTime, endTime, TimeSpan.FromDays(0));
        }

        internal IEnumerable<TimeDependentDataSetNode.DataItem> GetDataItemsInRange(DateTime startTime, DateTime endTime, TimeSpan minimumDistance)
        {
            // MinValue makes the first item's gap very large, so the first item always passes any
            // non-negative spacing.
            DateTime prevTime = DateTime.MinValue;
            foreach (TimeDependentDataSetNode.DataItem dataItem in root.GetDataItemsInRange(startTime, endTime))
            {
                TimeSpan diff = dataItem.Date - prevTime;
                // The gap is measured from the last yielded item, not the last one seen. With
                // items at 0, 5, 8 and 12 minutes and a spacing of 6 minutes, only 0 and 8 are
                // yielded.
                if (diff >= minimumDistance)
                {
                    prevTime = dataItem.Date;
                    yield return dataItem;
                }
            }
        }

        public IEnumerable<GenericTableRow> GetRowsInRange(DateTime startTime, DateTime endTime)
        {
            return GetRowsInRange(startTime, endTime, TimeSpan.FromDays(0));
        }

        /// <summary>
        /// Applies the same thinning as the DataItem overload, but yields the source table rows.
        /// </summary>
        public IEnumerable<GenericTableRow> GetRowsInRange(DateTime startTime, DateTime endTime, TimeSpan minimumDistance)
        {
            DateTime prevTime = DateTime.MinValue;
            foreach (TimeDependentDataSetNode.DataItem dataItem in root.GetDataItemsInRange(startTime, endTime))
            {
                TimeSpan diff = dataItem.Date - prevTime;
                if (diff >= minimumDistance)
                {
                    prevTime = dataItem.Date;
                    yield return dataItem.Row;
                }
            }
        }

        public GenericTableRow GetClosestLeftRow(DateTime date)
        {
            // A null item means nothing was found, and it is passed on as a null row.
            TimeDependentDataSetNode.DataItem dataItem = root.GetClosestLeftItem(date);
            if (dataItem == null)
                return null;
            else
                return dataItem.Row;
        }

        public ComponentArt.Win.DataVisualization.Data.StatisticsTimeRangeItem[] GetStatisticsInRange(DateTime startTime, DateTime endTime)
        {
            // Returns the root's result unchanged.
            return root.GetStatisticsInRange(startTime, endTime);
        }
    }
}
