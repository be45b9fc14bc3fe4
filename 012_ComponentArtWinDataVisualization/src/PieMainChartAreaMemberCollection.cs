/*
 * Collection behind PieChartMainArea that keeps the chart's main area and visual tree in step with
 * its items. Each insert, removal or clear rebuilds the main area's member list from scratch
 * through PopulateMainChartArea. Insert, remove and clear also update the chart's
 * AreaMembersContainer: series use their own AddToVisualTree and RemoveFromVisualTree, and other
 * members are added or removed as direct children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Definition of main chart area elements that will be rendered in the PieChart
    /// </summary>
    public class PieMainChartAreaMemberCollection : Collection<IPieMainChartAreaMember>
    {

        PieChart chart;
        internal PieMainChartAreaMemberCollection(PieChart chart)
        {
            this.chart = chart;
        }

        MainChartArea MainChartArea
        {
            get { return (chart.ChartAreasManager.MainChartArea); }
        }

        protected override void InsertItem(int index, IPieMainChartAreaMember item)
        {
            // The base insert comes first so the rebuild already includes the new item.
            base.InsertItem(index, item);
            PopulateMainChartArea();
            if (item is SeriesBase)
                (item as SeriesBase).AddToVisualTree(chart.AreaMembersContainer);
            else
            {
                chart.AreaMembersContainer.Children.Add((item as MainChartAreaMember));
            }
        }

        protected override void RemoveItem(int index)
        {
            // The item is taken before removal because the index no longer refers to it
            // afterwards.
            MainChartAreaMember c = this[index] as MainChartAreaMember;
            base.RemoveItem(index);
            PopulateMainChartArea();

            RemoveFromAreaMembersContainer(c);
        }

        private void RemoveFromAreaMembersContainer(MainChartAreaMember c)
        {
            if (c is SeriesBase)
                (c as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
            
            else
            {
                Utils.Detach(c);
                chart.AreaMembersContainer.Children.Remove(c);
            }
        }

        protected override void ClearItems()
        {
            // The rebuild runs on the emptied collection and leaves the area with no members.
            List<IPieMainChartAreaMember> items = new List<IPieMainChartAreaMember>(this);
            base.ClearItems();
            PopulateMainChartArea();

            foreach (IPieMainChartAreaMember v in items)
                RemoveFromAreaMembersContainer(v as MainChartAreaMember);
        }

        void PopulateMainChartArea()
        {
            MainChartArea.MembersClear();
            MainChartArea.RootSeries.SubSeries.Clear();

            // The root series is added once, at the position of the first series, and every series
            // becomes its sub-series. Example: items [series A, member M, series B] give members
            // [RootSeries, M] and sub-series [A, B].
            bool firstTime = false;

            foreach (var v in this)
            {
                if (v is SeriesBase)
                {
                    if (!firstTime) 
                        MainChartArea.MembersAdd(MainChartArea.RootSeries);
                    firstTime = true;

                    MainChartArea.RootSeries.SubSeries.Add((v as SeriesBase));
                }
                else
                {
                    MainChartArea.MembersAdd(v as MainChartAreaMember);
                   
                }
            }

            // Every rebuild ends by invalidating both the series and the chart visual.
            MainChartArea.ChartAreasManager.Chart.InvalidateSeriesAndChartVisual("PieMainChartArea populated");
        }
    }
}
