/*
 * Lays out a chart's drawing surface: the central plot area, the four strips that hold axis label
 * panels, the legend panels and an optional X-axis scrollbar. It also owns the chart's axes and
 * the coordinate mapping they share. InitializeChartAreas must run first to build the panels.
 * SizeAxisAnnotations then sets the margin spacers and sorts Y axes into primary and secondary,
 * and RenderChartAreas creates referenced axes, inserts default label annotations, fills the side
 * panels and runs a measuring loop. That loop widens the left/right and top/bottom strips until
 * the labels fit. The available* fields carry the margin and plot sizes between these steps, and
 * the range setters push X and Y limits into the axis mappings and into any scrollbar members.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Passed to MainChartArea as its context, so the plot area reads axes, mapping and settings
    /// through this manager.
    /// </summary>
    internal class ChartAreasManager : IMainChartAreaMemberContext, IDisposable
    {
        /// <summary>
        /// Built once in the constructor against the shared mapping and the default X and Y axes,
        /// then handed to MainChartArea, so both see the same series root.
        /// </summary>
        RootSeries rootSeries;
        public ChartAreasManager(ChartBase chart)
        {
            this.Chart = chart;
            // AllAxes and CoordinatesMapping are created before anything reads XAxis or YAxis.
            // Those getters scan AllAxes and register mappings with CoordinatesMapping, so reading
            // them any earlier would dereference null.
            this.AllAxes = new AxisCollection();
            this.CoordinatesMapping = new ChartCoordinatesMapping();
            // The first read of XAxis (and of YAxis on the next line) creates the default axis
            // with id "XAxis" at Bottom, or "YAxis" at Left, and adds it to AllAxes. The mapping
            // is therefore wired to exactly those two axis instances.
            this.CoordinatesMapping.XAxisMapping = this.XAxis.AxisMapping;
            this.CoordinatesMapping.YAxisMapping = this.YAxis.AxisMapping;
            this.CoordinatesMapping.IsRadar = this.Chart is RadarChart;
            // The donut radii are copied once here; nothing in this class copies them again later.
            this.CoordinatesMapping.RelativeInnerCircleRadius = this.Chart.RelativeDonutInnerCircleRadius;
            this.CoordinatesMapping.RelativeOuterCircleRadius = this.Chart.RelativeDonutOuterCircleRadius;
            this.rootSeries = new RootSeries(this.CoordinatesMapping, this.XAxis, this.YAxis);
            // Each of the four side collections holds the annotations drawn beside one axis role.
            // All four share one handler, so a new member in any of them can request a redraw.
            this.Y1AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.X2AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.X1AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.Y2AxisAreaMembers = new AxisChartAreaMembers(chart);

            this.Y1AxisAreaMembers.CollectionChanged += AxisAreaMembers_CollectionChanged;
            this.X2AxisAreaMembers.CollectionChanged += AxisAreaMembers_CollectionChanged;
            this.X1AxisAreaMembers.CollectionChanged += AxisAreaMembers_CollectionChanged;
            this.Y2AxisAreaMembers.CollectionChanged += AxisAreaMembers_CollectionChanged;
            // The plot area is created last because its constructor receives this manager as
            // context and may read the mapping and axes set up above.
            this.MainChartArea = new MainChartArea(this);
            this.MainChartArea.RootSeries = this.rootSeries;
        }

        public void Dispose()
        {
            // Detaches exactly the four handlers the constructor attached, one per side
            // collection.
            this.Y1AxisAreaMembers.CollectionChanged -= AxisAreaMembers_CollectionChanged;
            this.X2AxisAreaMembers.CollectionChanged -= AxisAreaMembers_CollectionChanged;
            this.X1AxisAreaMembers.CollectionChanged -= AxisAreaMembers_CollectionChanged;
            this.Y2AxisAreaMembers.CollectionChanged -= AxisAreaMembers_CollectionChanged;            
        }

        /// <summary>
        /// Only additions can trigger a redraw. Remove, Replace, Move and Reset never invalidate
        /// here. Members that SetupDefaultAxisLabels inserts are listed in
        /// insertdDefaultAxisAnnotations before being added, so the render pass's own insertions do
        /// not ask for another render.
        /// </summary>
        void AxisAreaMembers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool needsUpdate = false;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // One new item that is not a default insertion is enough, so the scan stops at the
                // first such item.
                foreach (object changedMember in e.NewItems)
                {
                    if (!this.insertdDefaultAxisAnnotations.Contains(changedMember))
                    {
                        needsUpdate = true;
                        break;
                    }
                }
            }

            if (needsUpdate)
            {
                Chart.InvalidateChartVisual("AxisAreaMembers_CollectionChanged");
            }
        }

        #region Internal properties

        public ChartBase Chart { get; private set; }

        public ChartCoordinatesMapping CoordinatesMapping { get; set; }

        public ChartPalette Palette { get; set; }

        internal RootSeries RootSeries { get { return rootSeries; } }

        /// <summary>
        /// The setter mirrors a changed value into CoordinatesMapping.IsHorizontal. The
        /// side-resolving properties below read the mapping's flag, not this field, so the mapping
        /// must be updated through this setter to stay consistent.
        /// </summary>
        internal bool IsHorizontal
        {
            get { return isHorizontal; }
            set
            {
                if (isHorizontal != value)
                {
                    this.CoordinatesMapping.IsHorizontal = value;
                    isHorizontal = value;
                }
            }
        }

        /// <summary>
        /// The spacers reserve the four margin strips around the plot. Their Width or Height is
        /// rewritten from the margins in SizeAxisAnnotations and InitializeAreasSizes, and grown by
        /// the resize methods.
        /// </summary>
        internal Rectangle TopSpacer { get; set; }
        internal Rectangle BottomSpacer { get; set; }
        internal Rectangle LeftSpacer { get; set; }
        internal Rectangle RightSpacer { get; set; }
        /// <summary>
        /// The side containers must be assigned before InitializeChartAreas runs, because it clears
        /// and refills them with legend panels and axis panels.
        /// </summary>
        internal StackPanel TopStack { get; set; }
        internal StackPanel BottomStack { get; set; }
        internal StackPanel LeftStack { get; set; }
        internal StackPanel RightStack { get; set; }
        /// <summary>
        /// Recreated on every InitializeChartAreas call, so references from an earlier
        /// initialization become stale.
        /// </summary>
        internal StackPanel LeftLegendsPanel { get; private set; }
        internal StackPanel RightLegendsPanel { get; private set; }
        internal StackPanel TopLegendsPanel { get; private set; }
        internal StackPanel BottomLegendsPanel { get; private set; }

        internal MainChartArea MainChartArea { get; set; }
        /// <summary>
        /// Created only for XY and radar charts. For pie and donut charts they stay null, so
        /// callers guard by chart type before touching them.
        /// </summary>
        internal CoordinateAxisStackPanel X1AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel X2AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel Y1AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel Y2AxisStackPanel { get; private set; }

        public AxisChartAreaMembers X1AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers X2AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers Y1AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers Y2AxisAreaMembers { get; private set; }

        #endregion

        #region Public properties accessed by ChartControl

        internal CoordinateAxisStackPanel LeftCoordinateAxis
        {
            // Side resolution for a horizontal chart, where the category axis runs vertically.
            // With IsHorizontal true the left strip is the X1 panel and the bottom strip is the Y1
            // panel; with it false, left is Y1 and bottom is X1.
            get { return this.CoordinatesMapping.IsHorizontal ? this.X1AxisStackPanel : this.Y1AxisStackPanel; }
        }

        internal CoordinateAxisStackPanel RightCoordinateAxis
        {
            get { return this.CoordinatesMapping.IsHorizontal ? this.X2AxisStackPanel : this.Y2AxisStackPanel; }
        }

        internal CoordinateAxisStackPanel BottomCoordinateAxis
        {
            get { return this.CoordinatesMapping.IsHorizontal ? this.Y1AxisStackPanel : this.X1AxisStackPanel; }
        }

        internal CoordinateAxisStackPanel TopCoordinateAxis
        {
            get { return this.CoordinatesMapping.IsHorizontal ? this.Y2AxisStackPanel : this.X2AxisStackPanel; }
        }

        public AxisChartAreaMembers LeftAxisAreaMembers
        {
            get
            {
                // Same side-to-role mapping as the panel properties, applied to the member
                // collections. CreateMissingAndReferencedAxes iterates sides through these
                // properties.
                return this.CoordinatesMapping.IsHorizontal ? this.X1AxisAreaMembers : this.Y1AxisAreaMembers;
            }
        }

        public AxisChartAreaMembers RightAxisAreaMembers
        {
            get
            {
                return this.CoordinatesMapping.IsHorizontal ? this.X2AxisAreaMembers : this.Y2AxisAreaMembers;
            }
        }

        public AxisChartAreaMembers BottomAxisAreaMembers
        {
            get
            {
                return this.CoordinatesMapping.IsHorizontal ? this.Y1AxisAreaMembers : this.X1AxisAreaMembers;
            }
        }

        public AxisChartAreaMembers TopAxisAreaMembers
        {
            get
            {
                return this.CoordinatesMapping.IsHorizontal ? this.Y2AxisAreaMembers : this.X2AxisAreaMembers;
            }
        }

        internal bool DefaultAxisAnnotationsVisible
        {
            // Read only by SetupDefaultAxisLabels, so a change takes effect on the next render and
            // does not remove default labels already inserted.
            get { return defaultAxisAnnotationsVisible; }
            set { defaultAxisAnnotationsVisible = value; }
        }

        internal bool DefaultGridLinesVisible
        {
            get { return defaultGridLinesVisible; }
            set
            {
                // Each of these default flags is also pushed straight into MainChartArea, which
                // must already exist; the constructor guarantees that.
                defaultGridLinesVisible = value;
                this.MainChartArea.DefaultGridLinesVisible = value;
            }
        }

        internal bool DefaultStripesVisible
        {
            get { return defaultStripesVisible; }
            set
            {
                defaultStripesVisible = value;
                this.MainChartArea.DefaultStripesVisible = value;
            }
        }

        internal bool DefaultCoordinateSystemFrameVisible
        {
            get { return defaultCoordinateSystemFrameVisible; }
            set
            {
                defaultCoordinateSystemFrameVisible = value;
                this.MainChartArea.DefaultCoordinateSystemFrameVisible = value;
            }
        }

        internal bool AllowFractionalPointXRange
        {
            get { return allowFractionalPointXRange; }
            set
            {
                allowFractionalPointXRange = value;
                // Forwards to whatever mapping CoordinatesMapping.XAxisMapping holds at the moment
                // of assignment.
                this.CoordinatesMapping.XAxisMapping.AllowFractionalPointRange = value;
            }
        }

        internal AxisCollection AllAxes { get; private set; }
        /// <summary>
        /// Default visibility flags for frame, labels, grid lines and stripes; all start as shown.
        /// </summary>
        bool defaultCoordinateSystemFrameVisible = true;
        bool defaultAxisAnnotationsVisible = true;
        bool defaultGridLinesVisible = true;
        bool defaultStripesVisible = true;

        internal Axis XAxis
        {
            // The getter creates the default X axis on first access, so it never returns null. The
            // setter forces the id "XAxis", clears the secondary-Y flag, keeps Top but turns any
            // other position into Bottom, and merges the axis through AddAxis.
            get
            {
                Axis axis = GetAxis("XAxis");
                if (axis == null)
                {
                    axis = new Axis { Id = "XAxis", Chart = this.Chart, Position = AxisPosition.Bottom };
                    axis.AxisMapping.IsXAxis = true;
                    AddAxis(axis);
                }
                return axis;
            }
            set
            {
                value.Id = "XAxis";
                value.IsSecondaryYAxis = false;
                if (value.Position != AxisPosition.Top)
                {
                    value.Position = AxisPosition.Bottom;
                }
                value.AxisMapping.IsXAxis = true;
                value.Chart = this.Chart;
                AddAxis(value);
            }
        }

        internal Axis YAxis
        {
            get
            {
                // The getter lazily creates the default "YAxis" at Left. The setter ignores null,
                // renames the given axis to "YAxis", rebinds the mapping's Y role to its
                // AxisMapping, then merges it through AddAxis.
                Axis axis = GetAxis("YAxis");
                if (axis == null)
                {
                    axis = new Axis { Id = "YAxis", Chart = this.Chart, Position = AxisPosition.Left };
                    axis.AxisMapping.IsXAxis = false;
                    AddAxis(axis);
                }
                return axis;
            }
            set
            {
                if (value != null)
                {
                    value.Id = "YAxis";
                    this.CoordinatesMapping.YAxisMapping = value.AxisMapping;
                    AddAxis(value);
                }
            }
        }

        /// <summary>
        /// Linear scan by exact, case-sensitive id; the first match wins and a miss returns null.
        /// If AllAxes holds two axes with one id, only the earlier is ever found.
        /// </summary>
        public Axis GetAxis(string axisId)
        {
            for (int i = 0; i < this.AllAxes.Count; i++)
            {
                if (this.AllAxes[i].Id == axisId) return this.AllAxes[i];
            }
            return null;
        }

        /// <summary>
        /// Registers the axis mapping once with CoordinatesMapping. If an axis with the same id
        /// exists, that axis is refreshed from the incoming one. The incoming instance is appended
        /// unless it is that same existing object, so re-adding an axis already in the list changes
        /// only its data.
        /// </summary>
        internal void AddAxis(Axis axis)
        {
            if (!this.CoordinatesMapping.AxisMappingCollection.Contains(axis.AxisMapping))
            {
                this.CoordinatesMapping.AddAxisMapping(axis.AxisMapping);
            }

            Axis currentAxis = GetAxis(axis.Id);
            if (currentAxis != null)
            {
                currentAxis.UpdateFrom(axis);
            }

            if (currentAxis != axis)
            {
                this.AllAxes.Add(axis);
            }
        }

        /// <summary>
        /// Undoes both halves of AddAxis: the axis leaves AllAxes and its mapping leaves the shared
        /// mapping collection.
        /// </summary>
        internal void RemoveAxis(Axis axis)
        {
            this.AllAxes.Remove(axis);
            this.CoordinatesMapping.AxisMappingCollection.Remove(axis.AxisMapping);
        }

        internal void FindValidYAxis()
        {
            // The YAxis getter creates an axis when none exists, so only a missing MinValue lets
            // the search continue.
            if (this.YAxis != null && (this.YAxis.AxisMapping.MinValue != null))
            {
                // yAxis exists and has a defined min value
                return;
            }

            Axis xAxis = this.XAxis;
            // There is no break, so every non-X axis with a MinValue is passed in order to the
            // YAxis setter. Each one is renamed "YAxis" and merged through AddAxis.
            int axisCount = this.AllAxes.Count;
            for (int i = 0; i < axisCount; i++)
            {
                if ((this.AllAxes[i] != xAxis) && (this.AllAxes[i].AxisMapping.MinValue != null))
                {
                    this.YAxis = this.AllAxes[i];
                }
            }
        }

        /// <summary>
        /// Read by SetCoordinatesPaddingPercentage: Left and Right go to horizontal mappings,
        /// Bottom and Top to vertical ones.
        /// </summary>
        internal Thickness CoordinatesPaddingPercentage { get; set; }

        internal object XRangeStart
        {
            get
            {
                return this.xRangeStart;
            }
            set
            {
                // When the value changes, it is written to the root series and to the X mapping's
                // limit and visible limit. Y limits are recomputed when the Y axis ranges over
                // visible points only. UpdateXStart then moves the scrollbar thumbs to match.
                if (value != this.xRangeStart)
                {
                    this.xRangeStart = value;
                    this.Chart.RootSeries.XRangeStart = this.xRangeStart;
                    this.XAxis.AxisMapping.MinValue = this.xRangeStart;
                    this.XAxis.AxisMapping.VisibleMinValue = this.xRangeStart;
                    if (this.YAxis.AxisMapping.UseOnlyVisiblePointsToComputeRange)
                    {
                        this.CoordinatesMapping.InitializeComputedMinMaxValues();
                    }
                    UpdateXStart();
                }
            }
        }

        internal object XRangeEnd
        {
            get
            {
                return this.xRangeEnd;
            }
            set
            {
                if (value != this.xRangeEnd)
                {
                    this.xRangeEnd = value;
                    // A DateTime end with a zero time of day is pulled back one tick, so the end
                    // of a day-aligned range is the last tick of the previous day. A range over
                    // whole days therefore excludes points stamped at the following midnight.
                    if (this.xRangeEnd is DateTime)
                    {
                        DateTime xRangeEndDateTime = (DateTime)this.xRangeEnd;
                        if (xRangeEndDateTime.TimeOfDay.Ticks == 0)
                        {
                            this.xRangeEnd = ((DateTime)this.xRangeEnd).AddTicks(-1);
                        }
                    }
                    this.Chart.RootSeries.XRangeEnd = this.xRangeEnd;
                    this.XAxis.AxisMapping.MaxValue = this.xRangeEnd;
                    this.XAxis.AxisMapping.VisibleMaxValue = this.xRangeEnd;
                    if (this.YAxis.AxisMapping.UseOnlyVisiblePointsToComputeRange)
                    {
                        this.CoordinatesMapping.InitializeComputedMinMaxValues();
                    }
                    UpdateXEnd();
                }
            }
        }

        /// <summary>
        /// Re-applies the stored start to the mapping and to scrollbars added since it was set.
        /// </summary>
        internal void UpdateXStart()
        {
            UpdateXStart(XRangeStart);
        }

        internal void UpdateXEnd()
        {
            UpdateXEnd(XRangeEnd);
        }

        #endregion

        bool allowFractionalPointXRange;
        object xRangeStart, xRangeEnd;

        #region Render

        /// <summary>
        /// Layout state shared by the compute, set, resize and InitializeAreasSizes steps: the four
        /// margin sizes, the plot size and the legend-corrected total. After every recompute,
        /// center width equals total width minus left and right; for example 500 - 40 - 20 gives
        /// 440.
        /// </summary>
        double availableLeft, availableRight, availableTop, availableBottom;
        double availableCenterWidth, availableCenterHeight;
        double availableTotalWidth, availableTotalHeight;
        /// <summary>
        /// V1 and V2 are the panels in the left and right strips, and H1 and H2 those in the bottom
        /// and top strips. They are reassigned by orientation, and they stay null until the first
        /// XY or radar initialization, which UpdateAxisAreasOffset checks.
        /// </summary>
        CoordinateAxisStackPanel V1, V2, H1, H2;

        internal void UpdateXStart(object xRangeStart)
        {
            // Only the mapping's MinValue is touched here, not VisibleMinValue. Members that are
            // not AxisScrollBar in either X collection are skipped.
            this.XAxis.AxisMapping.MinValue = xRangeStart;
            foreach (AxisChartAreaMember annotation in this.X1AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMinValue = xRangeStart;
                }
            }
            foreach (AxisChartAreaMember annotation in this.X2AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMinValue = xRangeStart;
                }
            }
        }

        internal void SetYRange(object yRangeStart, object yRangeEnd)
        {
            // Scrollbars on both Y sides receive both limits. Afterwards only the default YAxis
            // mapping takes the range; secondary Y axes keep theirs.
            foreach (AxisChartAreaMember annotation in this.Y1AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMinValue = yRangeStart;
                    (annotation as AxisScrollBar).RangeMaxValue = yRangeEnd;
                }
            }
            foreach (AxisChartAreaMember annotation in this.Y2AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMinValue = yRangeStart;
                    (annotation as AxisScrollBar).RangeMaxValue = yRangeEnd;
                }
            }

            YAxis.AxisMapping.MinValue = yRangeStart;
            YAxis.AxisMapping.MaxValue = yRangeEnd;
        }

        internal void UpdateXEnd(object xRangeEnd)
        {
            // Mirrors UpdateXStart for the upper limit: X mapping MaxValue first, then every
            // AxisScrollBar on either X side.
            this.XAxis.AxisMapping.MaxValue = xRangeEnd;
            foreach (AxisChartAreaMember annotation in this.X1AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMaxValue = xRangeEnd;
                }
            }
            foreach (AxisChartAreaMember annotation in this.X2AxisAreaMembers)
            {
                if (annotation is AxisScrollBar)
                {
                    (annotation as AxisScrollBar).RangeMaxValue = xRangeEnd;
                }
            }
        }

        CoordinateAxisStackPanel[] Panels()
        {
            // Returns the panels in bottom, top, left, right order, each resolved through the
            // current orientation.
            return new CoordinateAxisStackPanel[] { this.BottomCoordinateAxis, this.TopCoordinateAxis, this.LeftCoordinateAxis, this.RightCoordinateAxis };
        }

        internal void InitializeChartAreas()
        {
            // Held false while panels are rebuilt, so a RenderChartAreas call in between returns
            // without drawing.
            initialized = false;

            // Each legend panel stacks its entries across the strip and is aligned toward the
            // plot: left legends align right, top legends align bottom, and so on.
            this.RootSeries.AddIndependentYAxis(AllAxes);
            LeftLegendsPanel = CreateStackPanel(Orientation.Horizontal, System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Center);
            RightLegendsPanel = CreateStackPanel(Orientation.Horizontal, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center);
            TopLegendsPanel = CreateStackPanel(Orientation.Vertical, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Bottom);
            BottomLegendsPanel = CreateStackPanel(Orientation.Vertical, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Top);

            LeftStack.Children.Clear();
            RightStack.Children.Clear();
            TopStack.Children.Clear();
            BottomStack.Children.Clear();

            // Axis panels exist only for XY and radar charts, and fresh ones are created on each
            // initialization. V1, V2, H1 and H2 are chosen by the same orientation rule used in
            // XYChartAreasUpdateVisual.
            if ((this.Chart is XYChart) || (this.Chart is RadarChart))
            {
                X1AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                X2AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                Y1AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                Y2AxisStackPanel = new CoordinateAxisStackPanel(Chart);

                if (CoordinatesMapping.IsHorizontal)
                {
                    V1 = X1AxisStackPanel;
                    V2 = X2AxisStackPanel;
                    H1 = Y1AxisStackPanel;
                    H2 = Y2AxisStackPanel;
                }
                else
                {
                    V1 = Y1AxisStackPanel;
                    V2 = Y2AxisStackPanel;
                    H1 = X1AxisStackPanel;
                    H2 = X2AxisStackPanel;
                }

                // The plot area is added only when it is missing. It is detached first because a
                // WPF element can have just one parent, and adding it to a second parent throws.
                if (!Chart.InnerGrid.Children.Contains(this.MainChartArea))
                {
                    Utils.Detach(this.MainChartArea);
                    Chart.InnerGrid.Children.Add(this.MainChartArea); // Always render main chart area
                }

                // The scrollbar is built at most once, and only when HorizontalScrollBarVisibility
                // is Visible; on later passes the one the Clear above took out goes back in.
                if (this.xAxisScrollBarImpl == null && IsHorizontalScrollBarVisible)
                {
                    CreateHorizontalScrollBar();
                }
                else if (this.xAxisScrollBarImpl != null && IsHorizontalScrollBarVisible)
                    BottomStack.Children.Add(this.xAxisScrollBarImpl);

                TopStack.Children.Add(TopLegendsPanel);
                BottomStack.Children.Add(BottomLegendsPanel);
                LeftStack.Children.Add(LeftLegendsPanel);
                RightStack.Children.Add(RightLegendsPanel);
            }
            else
            {
                //for Pie and Donut
                Utils.Detach(this.MainChartArea);
                // No axis panels are created on this path, so the X1/X2/Y1/Y2 panels and V1, V2,
                // H1, H2 keep whatever they held before.
                Chart.InnerGrid.Children.Add(this.MainChartArea);

                TopStack.Children.Add(TopLegendsPanel);
                BottomStack.Children.Add(BottomLegendsPanel);
                LeftStack.Children.Add(LeftLegendsPanel);
                RightStack.Children.Add(RightLegendsPanel);
            }

            // Shifts the side members past a top-left corner element so labels start beside it
            // rather than under it.
            if (Chart != null && Chart.TopLeftCorner != null)
            {
                UpdateAxisAreasOffset(Chart.TopLeftCornerSize.Width, Chart.TopLeftCornerSize.Height);
            }

            initialized = true;
        }

        private StackPanel CreateStackPanel(Orientation orientation, System.Windows.HorizontalAlignment horizontalAlignment, System.Windows.VerticalAlignment verticalAlignment)
        {
            return new StackPanel { Orientation = orientation, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment };
        }

        internal void InitializeAreasSizes()
        {
            // Does nothing until the spacers are assigned. needsInitialRendering is set so the
            // next fitting loop renders the horizontal strips at least once before it may stop.
            if (LeftSpacer != null)
            {
                this.ComputeInitialAvailableSizeOfChartAreas();
                this.needsInitialRendering = true;
                this.Chart.Trace(string.Format("InitializeAreasSizes: H:{0:N0},{1:N0},{2:N0} V:{3:N0},{4:N0},{5:N0} --> H:{6:N0},{7:N0},{8:N0} V:{9:N0},{10:N0},{11:N0}", LeftSpacer.Width, Chart.InnerGrid.Width, RightSpacer.Width, BottomSpacer.Height, Chart.InnerGrid.Height, TopSpacer.Height, availableLeft, availableCenterWidth, availableRight, availableBottom, availableCenterHeight, availableTop));
                this.LeftSpacer.Width = availableLeft;
                this.RightSpacer.Width = availableRight;
                this.TopSpacer.Height = availableTop;
                this.BottomSpacer.Height = availableBottom;
                this.CoordinatesMapping.InitializePieCoordinates();
                // Negative plot sizes, possible when margins exceed the control, are clamped to
                // zero before being reported to the chart.
                Chart.HandleCoordinateSystemSize(SafeSize(availableCenterWidth, availableCenterHeight));
            }
        }

        internal bool SizeAxisAnnotations()
        {
            // A control of one pixel or less in either dimension has not been laid out yet; false
            // tells the caller nothing was sized.
            if ((this.Chart.ChartControlSize.Width <= 1) || (this.Chart.ChartControlSize.Height <= 1))
            {
                return false;
            }

            this.Chart.TraceEnter("SizeAxisAnnotations");

            Thickness innerMarginsAdjustedForLegendSize = Chart.GetInnerMarginsCorrectedForLegendSize();
            // With default inner margins the spacers only grow, so label widths measured in
            // earlier passes survive. For example, a right spacer already 60 wide stays 60 when
            // the margin asks for 20. With custom margins the spacers take the margins exactly.
            if (IsResizingAxisAreasToFitAnnotationRequired)
            {
                this.RightSpacer.Width = Math.Max(this.RightSpacer.Width, innerMarginsAdjustedForLegendSize.Right);
                this.TopSpacer.Height = Math.Max(this.TopSpacer.Height, innerMarginsAdjustedForLegendSize.Top);
                this.BottomSpacer.Height = Math.Max(this.BottomSpacer.Height, innerMarginsAdjustedForLegendSize.Bottom);
                this.LeftSpacer.Width = Math.Max(this.LeftSpacer.Width, innerMarginsAdjustedForLegendSize.Left);
            }
            else
            {
                this.RightSpacer.Width = innerMarginsAdjustedForLegendSize.Right;
                this.TopSpacer.Height = innerMarginsAdjustedForLegendSize.Top;
                this.BottomSpacer.Height = innerMarginsAdjustedForLegendSize.Bottom;
                this.LeftSpacer.Width = innerMarginsAdjustedForLegendSize.Left;
            }
            if ((this.Chart is XYChart) || (this.Chart is RadarChart))
            {
                this.RootSeries.XAxis = this.XAxis;
                this.RootSeries.YAxis = this.YAxis;

                // Both panels of a role share its default axis; X1 and X2 both fall back to XAxis.
                X1AxisStackPanel.SetDefaultAxis(this.XAxis);
                X2AxisStackPanel.SetDefaultAxis(this.XAxis);
                Y1AxisStackPanel.SetDefaultAxis(this.YAxis);
                Y2AxisStackPanel.SetDefaultAxis(this.YAxis);

                // The first Y axis in AllAxes order becomes primary and every later Y axis becomes
                // secondary, pointing back to it. With axes XAxis, YAxis, A, the axis YAxis is
                // primary and A is secondary with PrimaryYAxis set to YAxis.
                Axis primaryYAxis = null;
                foreach (Axis axis in this.AllAxes)
                {
                    this.AdjustAxisPosition(axis);

                    if (axis.AxisMapping.IsYAxis)
                    {
                        if (primaryYAxis == null)
                        {
                            axis.IsSecondaryYAxis = false;
                            primaryYAxis = axis;
                        }
                        else
                        {
                            axis.IsSecondaryYAxis = true;
                            axis.PrimaryYAxis = primaryYAxis;
                        }
                    }
                }

                // Each side strip spans the whole control along its edge; plot-length sizing
                // happens later in SetAxisStackPanelsLenghts.
                LeftCoordinateAxis.Height = Chart.ChartControlSize.Height;
                RightCoordinateAxis.Height = Chart.ChartControlSize.Height;
                TopCoordinateAxis.Width = Chart.ChartControlSize.Width;
                BottomCoordinateAxis.Width = Chart.ChartControlSize.Width;
            }

            this.Chart.TraceExit("SizeAxisAnnotations");
            return true;
        }

        private void AdjustAxisPosition(Axis axis)
        {
            // Keeps each axis on a side that fits its role. In a horizontal chart the X axis stays
            // Right or is moved Left, and every other axis stays Top or is moved Bottom. In a
            // vertical chart the X axis stays Top or becomes Bottom, and others stay Right or
            // become Left. The comparison is against Chart.XAxis.
            if (Chart.IsHorizontal)
            {
                if (axis == this.Chart.XAxis)
                {
                    if (axis.Position != AxisPosition.Right)
                    {
                        axis.Position = AxisPosition.Left;
                    }
                }
                else if (axis.Position != AxisPosition.Top)
                {
                    axis.Position = AxisPosition.Bottom;
                }
            }
            else if (axis == this.Chart.XAxis)
            {
                if (axis.Position != AxisPosition.Top)
                {
                    axis.Position = AxisPosition.Bottom;
                }
            }
            else if (axis.Position != AxisPosition.Right)
            {
                axis.Position = AxisPosition.Left;
            }
        }

        private Axis GetAxis(AxisPosition position)
        {
            // Maps a side to the chart's default axis for it: a horizontal chart puts Y at bottom
            // and top and X at left and right, and a vertical chart does the reverse.
            if (Chart.IsHorizontal)
            {
                switch (position)
                {
                    case AxisPosition.Bottom: return Chart.YAxis;
                    case AxisPosition.Left: return Chart.XAxis;
                    case AxisPosition.Top: return Chart.YAxis;
                    default: return Chart.XAxis;
                }
            }
            switch (position)
            {
                case AxisPosition.Bottom: return Chart.XAxis;
                case AxisPosition.Left: return Chart.YAxis;
                case AxisPosition.Top: return Chart.XAxis;
                default: return Chart.YAxis;
            }
        }

        internal void RenderChartAreas()
        {
            // Skips drawing until InitializeChartAreas has finished and the X mapping exists.
            if (!this.initialized || this.CoordinatesMapping == null || this.CoordinatesMapping.XAxisMapping == null)
            {
                return;
            }

            this.Chart.TraceEnter("RenderChartAreas");

            foreach (Axis axis in AllAxes)
            {
                axis.Chart = this.Chart;
            }
            // Referenced axes must exist before default labels are set up, and labels must be
            // inserted before the panels are populated. Otherwise the panels would be built
            // without them.
            this.CreateMissingAndReferencedAxes();

            this.SetupDefaultAxisLabels();

            this.PopulateAxisStackPanels();

            CoordinatesMapping.AdjustAxisLengths(AllAxes);

            // Panel lengths are set after AdjustAxisLengths, so they use the plot size the mapping
            // just settled on.
            SetAxisStackPanelsLenghts();
            ChartAreasUpdateVisual();

            this.Chart.TraceExit("RenderChartAreas");
        }

        private void CreateMissingAndReferencedAxes()
        {
            this.CreateMissingAndReferencedAxes(AxisPosition.Left, this.LeftAxisAreaMembers);
            this.CreateMissingAndReferencedAxes(AxisPosition.Right, this.RightAxisAreaMembers);
            this.CreateMissingAndReferencedAxes(AxisPosition.Top, this.TopAxisAreaMembers);
            this.CreateMissingAndReferencedAxes(AxisPosition.Bottom, this.BottomAxisAreaMembers);
        }

        private void CreateMissingAndReferencedAxes(AxisPosition position, AxisChartAreaMembers members)
        {
            // A member naming an unknown axis id gets a new axis on that member's side. The axis
            // is appended to AllAxes directly rather than through AddAxis.
            foreach (AxisChartAreaMember member in members)
            {
                if (!string.IsNullOrEmpty(member.AxisId))
                {
                    Axis axis = this.GetAxis(member.AxisId);
                    if (axis == null)
                    {
                        Axis newAxis = new Axis();
                        newAxis.Id = member.AxisId;
                        newAxis.Position = position;
                        // The new axis is an X axis when the chart orientation matches a side
                        // strip. For example, in a vertical chart a Right member yields false ==
                        // true, which is false, so it becomes a Y axis; in a horizontal chart it
                        // becomes an X axis.
                        newAxis.AxisMapping.IsXAxis = this.CoordinatesMapping.IsHorizontal == (position == AxisPosition.Left || position == AxisPosition.Right);
                        this.AllAxes.Add(newAxis);
                    }
                }
            }
        }

        /// <summary>
        /// Records the annotations that the latest SetupDefaultAxisLabels call inserted. It is
        /// cleared at the start of each call and read by the CollectionChanged handler.
        /// </summary>
        private System.Collections.ObjectModel.Collection<object> insertdDefaultAxisAnnotations = new System.Collections.ObjectModel.Collection<object>();

        /// <summary>
        /// Height in device-independent units used for both scrollbar objects and reported by
        /// HorizontalScrollBarHeight when the scrollbar is visible.
        /// </summary>
        double declaredSBHeight = 24;

        private void SetupDefaultAxisLabels()
        {
            this.insertdDefaultAxisAnnotations.Clear();
            if (this.DefaultAxisAnnotationsVisible)
            {
                // An X label is inserted only when neither X side has members, so any
                // user-supplied X member suppresses it.
                if ((this.X1AxisAreaMembers.Count == 0) && (this.X2AxisAreaMembers.Count == 0))
                {
                    AxisCoordinates xCoordinates = new AxisCoordinates { AxisId = this.XAxis.Id, Visible = this.DefaultAxisAnnotationsVisible };
                    this.insertdDefaultAxisAnnotations.Add(xCoordinates);
                    this.X1AxisAreaMembers.Add(xCoordinates);
                }
                // With no right-side members, every axis other than the two defaults gets a label
                // on Y2 unless Y1 already labels it. Y1 is checked before its own default is added
                // below.
                if (this.Y2AxisAreaMembers.Count == 0)
                {
                    foreach (Axis axis in this.AllAxes)
                    {
                        if ((axis.Id != "XAxis") && (axis.Id != "YAxis"))
                        {
                            // Stays true when no Y1 coordinates member refers to this axis,
                            // meaning a label still has to be added.
                            bool found = true;
                            for (int i = 0; i < this.Y1AxisAreaMembers.Count; i++)
                            {
                                AxisCoordinates annotationCoordinates = this.Y1AxisAreaMembers[i] as AxisCoordinates;
                                if ((annotationCoordinates != null) && (annotationCoordinates.AxisId == axis.Id))
                                {
                                    found = false;
                                    break;
                                }
                            }
                            if (found)
                            {
                                // From the second added label on, an AxisLine is inserted first to
                                // separate the labels. With extra axes A and B and empty sides, Y2
                                // becomes coordinates for A, a line, then coordinates for B.
                                if (this.Y2AxisAreaMembers.Count > 0)
                                {
                                    AxisLine spacer = new AxisLine { AxisId = axis.Id };
                                    this.Y2AxisAreaMembers.Add(spacer);
                                }
                                AxisCoordinates ac_X2 = new AxisCoordinates { AxisId = axis.Id, Visible = this.DefaultAxisAnnotationsVisible };
                                this.insertdDefaultAxisAnnotations.Add(ac_X2);
                                this.Y2AxisAreaMembers.Add(ac_X2);
                            }
                        }
                    }
                }
                // The default YAxis label goes on Y1 only when Y1 is empty and Y2 does not already
                // show "YAxis".
                if (this.Y1AxisAreaMembers.Count == 0)
                {
                    bool found = true;
                    for (int i = 0; i < this.Y2AxisAreaMembers.Count; i++)
                    {
                        AxisCoordinates annotationCoordinates = this.Y2AxisAreaMembers[i] as AxisCoordinates;
                        if ((annotationCoordinates != null) && (annotationCoordinates.AxisId == "YAxis"))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        AxisCoordinates ac_X1 = new AxisCoordinates { AxisId = this.YAxis.Id, Visible = this.DefaultAxisAnnotationsVisible };
                        this.insertdDefaultAxisAnnotations.Add(ac_X1);
                        this.Y1AxisAreaMembers.Add(ac_X1);
                    }
                }
            }
        }

        private void PopulateAxisStackPanels()
        {
            // Only XY charts get label panels placed into strips; radar charts keep theirs
            // unplaced. In a horizontal chart the X panels take left and right and the Y panels
            // take bottom and top.
            if (this.Chart is XYChart)
            {
                if (IsHorizontal)
                {
                    X1AxisStackPanel.PopulateAndTakePosition(LeftStack, AxisPosition.Left, this.X1AxisAreaMembers);
                    Y1AxisStackPanel.PopulateAndTakePosition(BottomStack, AxisPosition.Bottom, this.Y1AxisAreaMembers);
                    X2AxisStackPanel.PopulateAndTakePosition(RightStack, AxisPosition.Right, this.X2AxisAreaMembers);
                    Y2AxisStackPanel.PopulateAndTakePosition(TopStack, AxisPosition.Top, this.Y2AxisAreaMembers);
                }
                else
                {
                    X1AxisStackPanel.PopulateAndTakePosition(BottomStack, AxisPosition.Bottom, this.X1AxisAreaMembers);
                    Y1AxisStackPanel.PopulateAndTakePosition(LeftStack, AxisPosition.Left, this.Y1AxisAreaMembers);
                    X2AxisStackPanel.PopulateAndTakePosition(TopStack, AxisPosition.Top, this.X2AxisAreaMembers);
                    Y2AxisStackPanel.PopulateAndTakePosition(RightStack, AxisPosition.Right, this.Y2AxisAreaMembers);
                }

                // Aligning the strips to the start edge lets the member offsets from
                // UpdateAxisAreasOffset measure from a fixed origin.
                TopStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                BottomStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                LeftStack.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                RightStack.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }
        }

        private void SetAxisStackPanelsLenghts()
        {
            if (this.Chart is XYChart)
            {
                // Every panel receives both plot dimensions, taken from the mapping as settled by
                // AdjustAxisLengths.
                X1AxisStackPanel.SetLength(CoordinatesMapping.Width, CoordinatesMapping.Height);
                Y1AxisStackPanel.SetLength(CoordinatesMapping.Width, CoordinatesMapping.Height);
                X2AxisStackPanel.SetLength(CoordinatesMapping.Width, CoordinatesMapping.Height);
                Y2AxisStackPanel.SetLength(CoordinatesMapping.Width, CoordinatesMapping.Height);
            }
        }

        private void ChartAreasUpdateVisual()
        {
            this.Chart.TraceEnter("ChartAreasUpdateVisual");
            this.MainChartArea.CoordinatesMapping = this.CoordinatesMapping;
            this.MainChartArea.PrepareCoordinateFrame();

            // The gate reads the sizes left by the previous computation; while they are zero, as
            // before any computation, nothing is laid out. InitializeAreasSizes then restarts from
            // the margins, so each render refits rather than reusing grown strips.
            if ((this.availableCenterWidth > 0) && (this.availableCenterHeight > 0))
            {
                InitializeAreasSizes();
                if ((this.Chart is XYChart))
                {
                    XYChartAreasUpdateVisual();
                }
                else
                {
                    // Radar charts compute their Y range without strip fitting. Pie and donut
                    // charts only size the plot from the margins.
                    if (this.Chart is RadarChart)
                    {
                        AdjustYAxisRange();
                    }
                    ComputeInitialAvailableSizeOfChartAreas();
                    this.MainChartArea.AvailableSize = SafeSize(availableCenterWidth, availableCenterHeight);
                    Chart.HandleCoordinateSystemSize(this.MainChartArea.AvailableSize);
                    this.MainChartArea.UpdateVisual();
                }
            }
            this.Chart.TraceExit("ChartAreasUpdateVisual");
        }

        private bool IsResizingAxisAreasToFitAnnotationRequired
        {
            // Thickness compares field by field. Only untouched default margins enable
            // auto-growing strips; any custom margins are kept, and oversize panels are shifted
            // outward instead.
            get { return this.Chart.InnerMargins == ChartBase.defaultInnerMargins; }
        }

        private void XYChartAreasUpdateVisual()
        {
            this.Chart.TraceEnter("UpdateAreasInRightSequence");

            // Padding and the Y range are set before measuring, because they change label texts
            // and therefore the strip sizes.
            this.SetCoordinatesPaddingPercentage();

            this.AdjustYAxisRange();

            if (this.CoordinatesMapping.IsHorizontal)
            {
                V1 = X1AxisStackPanel;
                V2 = X2AxisStackPanel;
                H1 = Y1AxisStackPanel;
                H2 = Y2AxisStackPanel;
            }
            else
            {
                V1 = Y1AxisStackPanel;
                V2 = Y2AxisStackPanel;
                H1 = X1AxisStackPanel;
                H2 = X2AxisStackPanel;
            }

            ComputeInitialAvailableSizeOfChartAreas();
            SetInitialAvailableSizeOfChartAreas();

            // Widening the left or right strip shortens the horizontal axis and changes the bottom
            // and top labels. Growing those strips shortens the vertical axis, so the loop
            // alternates. For example, left 30 against Y labels of 45 grows to 45; bottom 20
            // against X labels of 25 grows to 25; the next pass grows nothing and exits.
            bool boundrariesChanged = true;
            int iteration = 0;
            while (boundrariesChanged)
            {
                boundrariesChanged = false;

                V1.UpdateVisual();
                V2.UpdateVisual();

                boundrariesChanged = ResizeBasedOnActualSizeOfVerticalAreas();

                // The first iteration always continues to the horizontal strips. Later ones may
                // stop right after the vertical pass once initial rendering is done.
                if (!boundrariesChanged && (iteration > 0) && !needsInitialRendering)
                {
                    break;
                }

                // The chart and the axis lengths learn the current plot width before the
                // horizontal panels render, so those panels lay their labels along it.
                this.Chart.HandleCoordinateSystemSize(SafeSize(availableCenterWidth, availableCenterHeight));
                this.CoordinatesMapping.AdjustAxisLengths();

                H1.UpdateVisual();
                H2.UpdateVisual();

                this.needsInitialRendering = false;

                boundrariesChanged = ResizeBasedOnActualSizeOfHorizontalAreas();

                if (!boundrariesChanged)
                {
                    break;
                }
                iteration++;
            }
            // The plot area and the inner grid take the settled plot size only when both
            // dimensions are positive.
            if (this.availableCenterWidth > 0 && this.availableCenterHeight > 0)
            {
                this.MainChartArea.AvailableSize = new Size(availableCenterWidth, availableCenterHeight);
                Chart.HandleCoordinateSystemSize(this.MainChartArea.AvailableSize);
                this.CoordinatesMapping.AdjustAxisLengths(this.AllAxes);

                this.MainChartArea.UpdateVisual();
                Chart.InnerGrid.Width = this.MainChartArea.AvailableSize.Width;
                Chart.InnerGrid.Height = this.MainChartArea.AvailableSize.Height;
            }
            this.Chart.TraceExit("UpdateAreasInRightSequence");
        }

        private void ComputeInitialAvailableSizeOfChartAreas()
        {
            // Starts from the legend-corrected margins and size. For example, a 600×400 total with
            // margins left 40, right 20, top 10, bottom 30 gives a 540×360 plot.
            Thickness innerMarginsAdjustedForLegendSize = Chart.GetInnerMarginsCorrectedForLegendSize();

            availableLeft = innerMarginsAdjustedForLegendSize.Left;
            availableRight = innerMarginsAdjustedForLegendSize.Right;
            availableTop = innerMarginsAdjustedForLegendSize.Top;
            availableBottom = innerMarginsAdjustedForLegendSize.Bottom;
            availableTotalWidth = Chart.ChartControlSizeCorrectedForLegendSize.Width;
            availableTotalHeight = Chart.ChartControlSizeCorrectedForLegendSize.Height;

            availableCenterWidth = availableTotalWidth - availableLeft - availableRight;
            availableCenterHeight = availableTotalHeight - availableTop - availableBottom;

            this.Chart.Trace(string.Format("ComputeInitialAvailableSizeOfChartAreas: (H:{0:N0},{1:N0},{2:N0} V:{3:N0},{4:N0},{5:N0})", availableLeft, availableCenterWidth, availableRight, availableBottom, availableCenterHeight, availableTop));
        }

        private void SetInitialAvailableSizeOfChartAreas()
        {
            // Left and right panels get their strip width by the plot height; bottom and top
            // panels get the plot width by their strip height.
            V1.AvailableSize = SafeSize(availableLeft, availableCenterHeight);
            V2.AvailableSize = SafeSize(availableRight, availableCenterHeight);
            H1.AvailableSize = SafeSize(availableCenterWidth, availableBottom);
            H2.AvailableSize = SafeSize(availableCenterWidth, availableTop);
        }

        private Size SafeSize(double w, double h)
        {
            // System.Windows.Size throws on negative dimensions, so negatives become zero; a plot
            // width of -15 becomes 0.
            return new Size(Math.Max(0, w), Math.Max(0, h));
        }

        private bool ResizeBasedOnActualSizeOfVerticalAreas()
        {
            double left = V1.ActualSize.Width;
            double right = V2.ActualSize.Width;
            double initialWidth = availableCenterWidth;
            bool boundrariesChanged = false;
            // A left panel measured wider than its strip is handled by mode. In auto mode the
            // strip, spacer and panel size grow to the measured width. Otherwise the panel gets a
            // negative left margin, for example 30 - 45 = -15, so it overflows outward instead of
            // over the plot.
            if (left > availableLeft)
            {
                if (this.IsResizingAxisAreasToFitAnnotationRequired)
                {
                    availableLeft = left;
                    if ((availableLeft >= 0) && (availableCenterHeight > 0))
                    {
                        V1.AvailableSize = new Size(availableLeft, availableCenterHeight);
                        LeftSpacer.Width = availableLeft;
                        boundrariesChanged = true;
                    }
                }
                else
                {
                    V1.Margin = new Thickness(availableLeft - left, 0, 0, 0);
                }
            }
            // Same rule for the right strip, with the overflow going into the right margin.
            if (right > availableRight)
            {
                if (this.IsResizingAxisAreasToFitAnnotationRequired)
                {
                    availableRight = right;
                    if ((availableRight >= 0) && (availableCenterHeight > 0))
                    {
                        V2.AvailableSize = new Size(availableRight, availableCenterHeight);
                        RightSpacer.Width = availableRight;
                        boundrariesChanged = true;
                    }
                }
                else
                {
                    V2.Margin = new Thickness(0, 0, availableRight - right, 0);
                }
            }
            // Growth counts only if the plot keeps a positive size. When the plot would collapse,
            // false is returned so the loop stops, though the enlarged margins remain.
            if (boundrariesChanged)
            {
                availableCenterWidth = availableTotalWidth - availableLeft - availableRight;
                if (availableCenterWidth > 0 && availableCenterHeight > 0)
                {
                    this.Chart.HandleCoordinateSystemSize(new Size(availableCenterWidth, availableCenterHeight));
                    CoordinatesMapping.AdjustAxisLengths(this.AllAxes);
                }
                else
                {
                    boundrariesChanged = false;
                }
            }
            this.Chart.Trace(string.Format("ResizeBasedOnActualSizeOfVerticalAreas: Left {0:N0}, Width {3:N0} -> {1:N0}, Right {2:N0},  XTargetLength={4:N0}, YTargetLength={5:N0}", availableLeft, availableCenterWidth, availableRight, initialWidth, CoordinatesMapping.XAxisMapping.TargetLength, CoordinatesMapping.YAxisMapping.TargetLength));
            return boundrariesChanged;
        }

        private bool ResizeBasedOnActualSizeOfHorizontalAreas()
        {
            double bottom = H1.ActualSize.Height;
            double top = H2.ActualSize.Height;
            bool boundrariesChanged = false;
            // Measured heights are compared against the reserved top and bottom strips using the
            // same grow-or-shift rule as the vertical strips; a top strip of 20 with labels of 28
            // gets a top margin of -8 when not growing.
            if (top > availableTop)
            {
                if (this.IsResizingAxisAreasToFitAnnotationRequired)
                {
                    availableTop = top;
                    if ((availableCenterWidth > 0) && (availableTop >= 0))
                    {
                        H2.AvailableSize = new Size(availableCenterWidth, availableTop);
                        TopSpacer.Height = availableTop;
                        boundrariesChanged = true;
                    }
                }
                else
                {
                    H2.Margin = new Thickness(0, availableTop - top, 0, 0);
                }
            }
            if (bottom > availableBottom)
            {
                if (this.IsResizingAxisAreasToFitAnnotationRequired)
                {
                    availableBottom = bottom;

                    if ((availableCenterWidth > 0) && (availableBottom >= 0))
                    {
                        H1.AvailableSize = new Size(availableCenterWidth, availableBottom);
                        BottomSpacer.Height = availableBottom;
                        boundrariesChanged = true;
                    }
                }
                else
                {
                    H1.Margin = new Thickness(0, 0, 0, availableBottom - bottom);
                }
            }
            // The plot height is recomputed from the grown strips, and the axes are resized only
            // while the plot stays positive. Otherwise false ends the fitting loop.
            if (boundrariesChanged)
            {
                availableCenterHeight = availableTotalHeight - availableTop - availableBottom;
                if (availableCenterWidth > 0 && availableCenterHeight > 0)
                {
                    Chart.HandleCoordinateSystemSize(new Size(availableCenterWidth, availableCenterHeight));
                    CoordinatesMapping.AdjustAxisLengths(this.AllAxes);
                }
                else
                {
                    boundrariesChanged = false;
                }
            }
            this.Chart.Trace(string.Format("ResizeBasedOnActualSizeOfHorizontalAreas: Bottom {0:N0}, Height {1:N0}, Top {2:N0}", availableBottom, availableCenterHeight, availableTop));
            return boundrariesChanged;
        }

        internal void UpdateAxisAreasOffset(double xOffset, double yOffset)
        {
            // Returns silently before the axis panels have ever been assigned. Vertical strips
            // shift their members down by yOffset and horizontal strips shift them right by
            // xOffset, so a 50×30 corner moves bottom and top labels 50 right and side labels 30
            // down.
            if (V1 == null)
            {
                return;
            }
            V1.MembersXOffset = 0;
            V1.MembersYOffset = yOffset;
            V2.MembersXOffset = 0;
            V2.MembersYOffset = yOffset;
            H1.MembersXOffset = xOffset;
            H1.MembersYOffset = 0;
            H2.MembersXOffset = xOffset;
            H2.MembersYOffset = 0;
        }

        private void AdjustYAxisRange()
        {
            if ((this.Chart is XYChart) || (this.Chart is RadarChart))
            {
                // Without data points, the axes keep their current ranges.
                if (this.RootSeries.HasDataPoints())
                {
                    System.Collections.ObjectModel.Collection<Axis> adjustedAxes = new System.Collections.ObjectModel.Collection<Axis>();
                    // Panels first apply ranges that their annotations define and report those
                    // axes, which the loops below leave alone.
                    foreach (CoordinateAxisStackPanel panel in new CoordinateAxisStackPanel[] { Y1AxisStackPanel, Y2AxisStackPanel })
                    {
                        panel.AdjustYAxisRangeUsingAnnotationValues(adjustedAxes);
                    }
                    // Remaining primary Y axes take their range from their default labels, using
                    // the first label value as minimum and the last as maximum, which assumes
                    // ascending coordinates.
                    foreach (Axis axis in this.AllAxes)
                    {
                        if (axis.AxisMapping.IsYAxis && !adjustedAxes.Contains(axis) && !axis.IsSecondaryYAxis)
                        {
                            axis.AxisMapping.ComputedMaxValue = null;
                            axis.AxisMapping.ComputedMinValue = null;
                            axis.Chart = this.Chart;
                            AxisAnnotation axisAnnotation = axis.GetDefaultAxisAnnotation();
                            if (axisAnnotation != null)
                            {
                                Coordinates coordinates = axisAnnotation.ActualLabelCoordinates;
                                System.Collections.ObjectModel.Collection<Coordinate> coordinateValues = coordinates.GetCoordinateValues();
                                if (coordinateValues.Count > 0)
                                {
                                    axis.AxisMapping.ComputedMaxValue = coordinateValues[coordinateValues.Count - 1].Value;
                                    axis.AxisMapping.ComputedMinValue = coordinateValues[0].Value;
                                }
                            }
                        }
                    }
                    // Runs after the primary loop, because each secondary axis copies its
                    // primary's label count so both axes have the same number of gridlines. For
                    // example, five primary labels make the secondary numeric coordinates produce
                    // five values, whose first and last become its range.
                    foreach (Axis axis in this.AllAxes)
                    {
                        if (axis.AxisMapping.IsYAxis && (axis.AxisMapping.Dimension != null) && !adjustedAxes.Contains(axis) && axis.IsSecondaryYAxis)
                        {
                            axis.AxisMapping.ComputedMaxValue = null;
                            axis.AxisMapping.ComputedMinValue = null;
                            axis.Chart = this.Chart;
                            AxisAnnotation primaryAxisAnnotation = axis.PrimaryYAxis.GetDefaultAxisAnnotation();
                            if (primaryAxisAnnotation != null)
                            {
                                Coordinates primaryCoordinates = primaryAxisAnnotation.ActualLabelCoordinates;
                                System.Collections.ObjectModel.Collection<Coordinate> primaryCoordinateValues = primaryCoordinates.GetCoordinateValues();
                                int numberOfPoints = primaryCoordinateValues.Count;
                                if (numberOfPoints > 0)
                                {
                                    NumericCoordinates newCoordinates = axis.GetDefaultAxisAnnotation().LabelCoordinates as NumericCoordinates;
                                    if (newCoordinates != null)
                                    {
                                        newCoordinates.NumberOfPoints = numberOfPoints;
                                        primaryCoordinateValues = newCoordinates.GetCoordinateValues();
                                        axis.AxisMapping.ComputedMaxValue = primaryCoordinateValues[primaryCoordinateValues.Count - 1].Value;
                                        axis.AxisMapping.ComputedMinValue = primaryCoordinateValues[0].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void SetCoordinatesPaddingPercentage()
        {
            Thickness paddingPercentage = this.CoordinatesPaddingPercentage;
            // Padding follows the mapping's orientation, not the axis role. With padding (5, 10,
            // 5, 0), horizontal mappings get 5 at both ends and vertical mappings get 0 at the
            // minimum and 10 at the maximum.
            foreach (Axis axis in this.AllAxes)
            {
                AxisCoordinatesMapping axisMapping = axis.AxisMapping;
                if (axisMapping.IsHorizontal)
                {
                    axisMapping.MaxValuePaddingPercent = paddingPercentage.Right;
                    axisMapping.MinValuePaddingPercent = paddingPercentage.Left;
                }
                else
                {
                    axisMapping.MaxValuePaddingPercent = paddingPercentage.Top;
                    axisMapping.MinValuePaddingPercent = paddingPercentage.Bottom;
                }
            }
        }

        internal ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        /// <summary>
        /// Only Visible counts, so Auto and Hidden both report a height of zero.
        /// </summary>
        internal bool IsHorizontalScrollBarVisible { get { return this.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible; } }
        internal double HorizontalScrollBarHeight
        {
            get
            {
                if (!IsHorizontalScrollBarVisible) return 0;
                return this.declaredSBHeight;
            }
        }
        /// <summary>
        /// False while InitializeChartAreas rebuilds panels; RenderChartAreas checks it before
        /// drawing.
        /// </summary>
        bool initialized;
        bool isHorizontal;

        private void CreateHorizontalScrollBar()
        {
            // Goes through the XAxisScrollBar setter, which builds the visual scrollbar and places
            // it in the bottom strip.
            this.XAxisScrollBar = new AxisScrollBar()
            {
                AxisId = "XAxis",
                Height = this.declaredSBHeight,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };
        }

        AxisScrollBar xAxisScrollBar;

        internal AxisScrollBar XAxisScrollBar
        {
            get { return this.xAxisScrollBar; }
            // The first non-null value creates the visual scrollbar, bound to that value's AxisId,
            // adds it to BottomStack and starts tracking the side strip widths. Later assignments
            // replace only the stored descriptor.
            set
            {
                this.xAxisScrollBar = value;
                if ((value != null) && (this.xAxisScrollBarImpl == null))
                {
                    this.xAxisScrollBarImpl = new XAxisScrollBar() { AxisName = value.AxisId, Chart = Chart as XYChart, Height = this.declaredSBHeight, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                    this.LeftStack.SizeChanged += new SizeChangedEventHandler(LeftStack_SizeChanged);
                    this.RightStack.SizeChanged += new SizeChangedEventHandler(RightStack_SizeChanged);
                    this.BottomStack.Children.Add(this.xAxisScrollBarImpl);
                }
            }
        }

        void RightStack_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.xAxisScrollBarImpl != null)
            {
                // Keeps the scrollbar's right edge in line with the plot by setting its right
                // margin to the right strip's new width.
                this.xAxisScrollBarImpl.Margin = new Thickness(this.xAxisScrollBarImpl.Margin.Left, this.xAxisScrollBarImpl.Margin.Top, e.NewSize.Width, this.xAxisScrollBarImpl.Margin.Bottom);
            }
        }

        void LeftStack_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.xAxisScrollBarImpl != null)
            {
                // Starts the scrollbar where the plot starts: a left strip 60 wide gives a left
                // margin of 60.
                this.xAxisScrollBarImpl.Margin = new Thickness(e.NewSize.Width, this.xAxisScrollBarImpl.Margin.Top, this.xAxisScrollBarImpl.Margin.Right, this.xAxisScrollBarImpl.Margin.Bottom);
            }
        }
        /// <summary>
        /// Set once by the XAxisScrollBar setter and never cleared by this class, so it also guards
        /// against creating a second scrollbar.
        /// </summary>
        internal XAxisScrollBar xAxisScrollBarImpl;
        /// <summary>
        /// True at start and after each InitializeAreasSizes call; the fitting loop clears it once
        /// the horizontal strips have rendered.
        /// </summary>
        bool needsInitialRendering = true;
        #endregion
    }
}
