/*
 * Connects chart-area members to their axis and to the chart's visual container.
 * AxisChartAreaMember resolves its axis by id through the chart's ChartAreasManager, so it finds
 * an Axis only after a chart has been assigned. AxisChartAreaMembers is an observable list that
 * mirrors each insert, removal and clear into the chart's AreaMembersContainer. It assigns the
 * chart on insert and detaches members when they leave.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Defines a <see cref="ChartAreaMember"/> that is relative to an <see cref="Axis"/>
    /// </summary>
    public abstract class AxisChartAreaMember : ChartAreaMember
    {
        private string axisId;
        /// <summary>
        /// Gets or sets the  <see cref="CoordinateAxisStackPanel"/> container for this <see cref="AxisChartAreaMember"/>
        /// </summary>
        public CoordinateAxisStackPanel AxisStackPanel { get; internal set; }
        /// <summary>
        /// Gets or sets the axis Id
        /// </summary>
        public string AxisId
        {
            get 
            {
                // An explicit id takes priority. Without one, the member follows the default axis
                // of its stack panel, and it returns null if neither is available.
                if(!string.IsNullOrEmpty(this.axisId))
                    return this.axisId;
                if (this.AxisStackPanel != null)
                    return this.AxisStackPanel.DefaultAxis.Id;
                return null; 
            }
            set
            {
                this.axisId = value;
            }
        }
        internal Axis Axis
        {
            get
            {
                // Returns null until both an id and a chart are present. The chart is set by
                // AxisChartAreaMembers.InsertItem.
                if (!string.IsNullOrEmpty(this.AxisId) && this.Chart != null)
                    return this.Chart.ChartAreasManager.GetAxis(this.AxisId);
                return null;
            }
        }
        internal AxisCoordinatesMapping AxisMapping
        {
            get
            {
                if (this.Axis != null)
                    return this.Axis.AxisMapping;
                return null;
            }
        }
    }
    /// <summary>
    /// Defines a list that holds <see cref="AxisChartAreaMember"/> items that belong to a <see cref="ChartArea"/>
    /// </summary>
    public class AxisChartAreaMembers : ObservableCollection<AxisChartAreaMember>
    {
        private ChartBase chart;
        internal AxisChartAreaMembers(ChartBase chart) { this.chart = chart; }
        
        protected override void InsertItem(int index, AxisChartAreaMember item)
        {
            base.InsertItem(index, item);
            item.InternalySetChart = this.chart;
            // The item is detached from any former parent before being added, because a WPF
            // element can belong to only one panel's Children at a time.
            Utils.Detach(item);
            this.chart.AreaMembersContainer.Children.Add(item);
        }
        protected override void RemoveItem(int index)
        {
            // The item is read before base.RemoveItem, because after removal the index no longer
            // refers to it.
            var m = this[index];
            base.RemoveItem(index);
            m.DetachAreaMember();            
            Utils.Detach(m);
            this.chart.AreaMembersContainer.Children.Remove(m);
        }
        protected override void ClearItems()
        {
            // Takes a snapshot because base.ClearItems empties the collection, and the members
            // still need to be detached and removed from the container afterwards.
            var items = new List<AxisChartAreaMember>(this);
            base.ClearItems();
            foreach (var m in items)
            {
                m.DetachAreaMember();
                Utils.Detach(m);
                this.chart.AreaMembersContainer.Children.Remove(m);
            }
        }
    }
}
