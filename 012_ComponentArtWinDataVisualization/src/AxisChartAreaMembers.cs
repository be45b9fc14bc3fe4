/*
 * Keeps a chart's axis-bound area members in step with its AreaMembersContainer. Inserting an item
 * attaches it to the chart and adds it to the container; removing one detaches it and takes it out
 * again.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Collection of ChartAreaMeasurable. The collection is hosted by ChartBase
    /// </summary>
    public class AxisChartAreaMembers : ObservableCollection<AxisChartAreaMember>
    {
        private ChartBase chart;

        internal AxisChartAreaMembers(ChartBase chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, AxisChartAreaMember item)
        {
            base.InsertItem(index, item);
            // The chart is set on the item before the item joins AreaMembersContainer.
            item.InternalySetChart = chart;
            Utils.Detach(item);
            chart.AreaMembersContainer.Children.Add(item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before base.RemoveItem, because its index no longer refers to it
            // afterwards.
            AxisChartAreaMember item = this[index];
            base.RemoveItem(index);
            item.DetachAreaMember();
            Utils.Detach(item);
            chart.AreaMembersContainer.Children.Remove(item);
        }

        protected override void ClearItems()
        {
            List<AxisChartAreaMember> items = new List<AxisChartAreaMember>(this);
            base.ClearItems();
            foreach (AxisChartAreaMember item in items)
            {
                item.DetachAreaMember();
                Utils.Detach(item);
                chart.AreaMembersContainer.Children.Remove(item);
            }
        }
    }
}
