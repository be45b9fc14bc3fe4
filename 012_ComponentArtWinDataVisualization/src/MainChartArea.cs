/*
 * A grid that holds the plot area's members, builds their visuals in member order and forwards
 * mouse input to them. CreateVisual is the main path. It checks AvailableSize, sizes the grid,
 * refreshes axis lengths on the shared CoordinatesMapping, inserts default frame and grid line
 * members when needed, then has each visible member build and adds its Visual as a child.
 * QueueCreateVisual merges repeated rebuild requests into one dispatcher call. MembersAdd and
 * MembersInsert assign the chart to a member before storing it. Series are kept under RootSeries,
 * and Remove drops RootSeries from Members once its last series is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Diagnostics;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Child elements declared in XAML go into Members, not Grid.Children. Children is rebuilt from
    /// the members' visuals on every CreateVisual.
    /// </summary>
    [ContentProperty("Members")]
    internal class MainChartArea : Grid, IDisposable
    {
        /// <summary>
        /// The order here is the build order. Because Children is cleared first, it is also the
        /// order in which visuals are added, so later members draw above earlier ones.
        /// </summary>
        internal Collection<MainChartAreaMember> Members { get; private set; }

        public MainChartArea(ChartAreasManager chartAreasManager)
            : base()
        {
            this.ChartAreasManager = chartAreasManager;
            Members = new Collection<MainChartAreaMember>();
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Default grid lines start on. DefaultCoordinateSystemFrameVisible keeps the bool
            // default of false, so no default frame is added unless it is turned on.
            DefaultGridLinesVisible = true;
            DefaultStripesVisible = true;
        }

        public void Dispose()
        { 
        }

        internal void MembersClear()
        {
            Members.Clear();
        }
        /// <summary>
        /// The chart is assigned before the member joins the list, so the member is already tied to
        /// the chart when it is first built.
        /// </summary>
        internal void MembersAdd(MainChartAreaMember member)
        {
            member.InternalySetChart = this.ChartAreasManager.Chart;
            Members.Add(member);
        }
        internal void MembersInsert(int index, MainChartAreaMember member)
        {
            member.InternalySetChart = this.ChartAreasManager.Chart;
            Members.Insert(index, member);
        }

        /// <summary>
        /// Detaches any area member. A series is disposed if it is disposable and is taken out of
        /// RootSeries.SubSeries, and RootSeries itself leaves Members once that list is empty.
        /// Other members are removed directly. Objects that are not area members are ignored.
        /// </summary>
        internal void Remove(object obj)
        {
            var areaMember = obj as MainChartAreaMember;

            if (areaMember != null)
            {
                areaMember.DetachAreaMember();

                var series = obj as SeriesBase;
                if (series != null)
                {
                    if (obj is IDisposable)
                        (obj as IDisposable).Dispose();

                    RootSeries.SubSeries.Remove(series);

                    if (RootSeries.SubSeries.Count == 0)
                        Members.Remove(RootSeries);
                }
                else
                {
                    Members.Remove(areaMember);
                }
            }
        }

        internal ChartAreasManager ChartAreasManager { get; private set; }

        internal RootSeries RootSeries { get; set; }

        internal Size AvailableSize { get; set; }

        internal bool DefaultStripesVisible { get; set; }

        internal bool DefaultGridLinesVisible { get; set; }

        internal bool DefaultCoordinateSystemFrameVisible { get; set; }

        #region Mouse...

        /// <summary>
        /// Every member receives the position in list order, whether or not it is visible.
        /// </summary>
        internal void OnMouseEnter(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseEnter(position);
        }

        internal void OnMouseLeave(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseLeave(position);
        }

        internal void OnMouseMove(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseMove(position);
        }

        internal void OnMouseLeftButtonDown(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseLeftButtonDown(position);
        }

        internal void OnMouseLeftButtonUp(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseLeftButtonUp(position);
        }

        internal void OnMouseRightButtonDown(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseRightButtonDown(position);
        }

        internal void OnMouseRightButtonUp(Point position)
        {
            foreach (var member in this.Members)
                member.OnMouseRightButtonUp(position);
        }

        #endregion Mouse...

        public ChartCoordinatesMapping CoordinatesMapping { get; set; }

        #region CreateVisual

        /// <summary>
        /// Set while a rebuild is pending on the dispatcher, so any further queue requests before
        /// it runs add nothing.
        /// </summary>
        bool isVisualCreationQueued;

        internal void QueueCreateVisual()
        {
            if (isVisualCreationQueued)
                return;

            isVisualCreationQueued = true;
            // BeginInvoke runs the rebuild later on the UI thread, after the current work, so
            // several changes lead to one rebuild.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.CreateVisual();
            }));
        }

        internal void CreateVisual()
        {
            // Cleared first, so a direct call also resets the flag, and a later QueueCreateVisual
            // schedules a new rebuild.
            isVisualCreationQueued = false;

            // Nothing is built without RootSeries or with an empty or NaN size. A size is rejected
            // only when both sides are ≤ 0, so a width of 0 with a height of 300 still goes on.
            if (RootSeries == null || AvailableSize.IsEmpty || (AvailableSize.Width <= 0 && AvailableSize.Height <= 0)
                || Double.IsNaN(AvailableSize.Width) || Double.IsNaN(AvailableSize.Height))
                return;

            Children.Clear();

            this.UseLayoutRounding = true;
            this.Width = AvailableSize.Width;
            this.Height = AvailableSize.Height;

            // Axis lengths are refreshed for the new size before any member maps coordinates
            // through CoordinatesMapping.
            CoordinatesMapping.AdjustAxisLengths();

            if (RootSeries.HasDataPoints())
            {
                this.RootSeries.OwningChart.TraceEnter("Creating MainChartArea Visual");
                // Default members are inserted before the loop so they are built in this same
                // pass.
                CreateDefaultContents();

                foreach (MainChartAreaMember member in Members)
                {
                    if (member.Visible)
                    {
                        RootSeries.OwningChart.Trace(member.GetType().Name + ".CreateVisual");
                        if (member.Visible)
                        {
                            member.CreateVisual(ChartAreasManager);
                        }
                        // The check is needed because the child collection does not accept an
                        // element that is already in it.
                        if (!this.Children.Contains(member.Visual))
                            this.Children.Add(member.Visual);

                    }
                    else if (this.Children.Contains(member.Visual))
                    {
                        this.Children.Remove(member.Visual);
                    }
                }
                this.RootSeries.OwningChart.TraceExit("Creating MainChartArea Visual");
            }
            else
            {
                // There are no data points but a data source is assigned. A large, centred, light
                // gray text block takes the plot's place until data arrives.
                if (RootSeries != null && RootSeries.AssignedDataSource)
                {
                    TextBlock progressText = new TextBlock();
                    progressText.Foreground = new SolidColorBrush(Colors.LightGray);
                    progressText.FontSize = 24;
                    progressText.FontWeight = FontWeights.Bold;
                    progressText.Text = "";
                    progressText.HorizontalAlignment = HorizontalAlignment.Center;
                    progressText.VerticalAlignment = VerticalAlignment.Center;
                    this.Children.Add(progressText);
                }
            }
        }

        /// <summary>
        /// When the default frame is on, the chart's frame thickness becomes a 2-unit bottom line
        /// only. It is copied to the mapping, and axis lengths are recomputed to allow for that
        /// line.
        /// </summary>
        internal void PrepareCoordinateFrame()
        {
            if (DefaultCoordinateSystemFrameVisible)
            {
                this.ChartAreasManager.Chart.CoordinateSystemFrameThickness = new Thickness(0.0, 0.0, 0.0, 2.0);
                CoordinatesMapping.CoordinateSystemFrameThickness = this.ChartAreasManager.Chart.CoordinateSystemFrameThickness;
                CoordinatesMapping.AdjustAxisLengths();
            }
        }

        /// <summary>
        /// Only visible members count. A default frame is added when no visible frame exists.
        /// Default Y grid lines are added only when no visible lines or stripes exist for an axis
        /// other than "XAxis". Pie charts get neither. Both defaults are inserted at index 0, so
        /// the grid lines end up before the frame and are drawn under it.
        /// </summary>
        private void CreateDefaultContents()
        {
            bool coordinateSystemFrameXExists = false;
            bool coordinateIsMainChartAreaMemberLinesYExists = false;
            bool coordinateStripesYExists = false;
            foreach (var member in Members)
            {
                if (member.Visible)
                {
                    if (member is CoordinateSystemFrame)
                    {
                        coordinateSystemFrameXExists = true;
                    }

                    if (member is CoordinateLines && (member as CoordinateLines).AxisId != "XAxis")
                    {
                        coordinateIsMainChartAreaMemberLinesYExists = true;
                    }

                    if (member is CoordinateStripes && (member as CoordinateStripes).AxisId != "XAxis")
                    {
                        coordinateStripesYExists = true;
                    }
                }
            }

            if (!(ChartAreasManager.Chart is PieChart))
            {
                if (DefaultCoordinateSystemFrameVisible)
                {
                    if (!coordinateSystemFrameXExists)
                    {
                        CoordinateSystemFrame coordinateSystemFrame = new CoordinateSystemFrame();
                        coordinateSystemFrame.CreateVisual(ChartAreasManager);
                        MembersInsert(0, coordinateSystemFrame);
                    }
                }

                if (DefaultGridLinesVisible)
                {
                    if (!coordinateIsMainChartAreaMemberLinesYExists && !coordinateStripesYExists)
                    {
                        CoordinateLines coordinateLinesZ = new CoordinateLines();
                        coordinateLinesZ.AxisId = "YAxis";
                        MembersInsert(0, coordinateLinesZ);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds at once, unlike QueueCreateVisual, which defers the rebuild to the dispatcher.
        /// </summary>
        internal void UpdateVisual()
        {
            CreateVisual();
        }

        #endregion CreateVisual
    }
}
