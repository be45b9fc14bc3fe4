/*
 * Lays out an axis-based chart: it sets the width of the four spacers around the plot, sizes the
 * axis stack panels on each side, and gives the remaining centre rectangle to the main chart area.
 * The manager keeps the chart's axes in AllAxes, registers each axis mapping with one shared
 * ChartCoordinatesMapping, and holds four member collections whose axis annotations and scroll
 * bars go into the stack panels. InitializeChartAreas must run before RenderChartAreas;
 * RenderChartAreas then creates referenced axes, inserts default annotations, fills and lengthens
 * the panels, and runs the measure-and-resize loop. That loop repeatedly widens the left/right and
 * top/bottom areas to the measured size of the axis panels, shrinking the centre until nothing
 * grows. The available* fields carry these sizes between the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Manager class that deals with the layout an positioning
    /// of X and Y and main chart area for all charts.
    /// </summary>
    internal class ChartAreasManager : IMainChartAreaMemberContext, IDisposable
    {
        #region Properties and Fields

        /// <summary>
        /// Top-level series group built in the constructor from the initial X and Y axes; it is
        /// exposed as RootSeries and handed to MainChartArea.
        /// </summary>
        SeriesGroup rootSeries;
        /// <summary>
        /// Backing field for IsHorizontal; its setter keeps it in step with
        /// CoordinatesMapping.IsHorizontal, which the Left/Right/Top/Bottom properties read.
        /// </summary>
        bool isHorizontal;

        #region V1 etc.

        /// <summary>
        /// Vertical axis panel on the lower/left.
        /// </summary>
        CoordinateAxisStackPanel V1;

        /// <summary>
        /// Vertical axis panel on the upper/right
        /// </summary>
        CoordinateAxisStackPanel V2;

        /// <summary>
        /// Horizontal axis panel on the lower/left
        /// </summary>
        CoordinateAxisStackPanel H1;

        /// <summary>
        /// Horizonatl axis panel on the upper/right.
        /// </summary>
        CoordinateAxisStackPanel H2;

        #endregion

        #region Whether we are in a meaningful state

        /// <summary>
        /// Whether charting control has been loaded.
        /// </summary>
        bool initialized;

        /// <summary>
        /// Whether to indicate fractional points on x axis,
        /// in addition to integer point indexes.
        /// </summary>
        bool allowFractionalPointXRange;
        #endregion


        #region X range sizes

        /// <summary>
        /// Last values passed to the XRangeStart and XRangeEnd setters; null until set. The
        /// parameterless UpdateXStart/UpdateXEnd push these again.
        /// </summary>
        object xRangeStart;
        object xRangeEnd;

        #endregion


        #region Available size of areas - left, center, right, bottom, center, top

        /// <summary>
        /// The amount of space that is available on the left of the 
        /// exact center part of the chart.
        /// </summary>
        double availableLeft;

        /// <summary>
        /// The amount of space that is available on the right of 
        /// the exact center part of the chart.
        /// </summary>
        double availableRight;

        /// <summary>
        /// The amount of space that is available on the top of 
        /// the exact center part of the chart.
        /// </summary>
        double availableTop;

        /// <summary>
        /// The amount of space that is available on the bottom of 
        /// the exact center part of the chart.
        /// </summary>
        double availableBottom;

        /// <summary>
        /// The amount of space that is available in the exact 
        /// center part of the chart.
        /// </summary>
        double availableCenterWidth;

        /// <summary>
        /// The amount of space that is available in the exact 
        /// center part of the chart.
        /// </summary>
        double availableCenterHeight;

        /// <summary>
        /// The total amount of space that is available in the 
        /// exact center part of the chart and the coordinate axes.
        /// </summary>
        double availableTotalWidth;

        /// <summary>
        /// The total amount of space that is available in the 
        /// exact center part of the chart and the coordinate axes.
        /// </summary>
        double availableTotalHeight;

        #endregion

        /// <summary>
        /// Defaults for the decorations shown when the user defines none; all start visible. Three
        /// of the setters also forward the value to MainChartArea.
        /// </summary>
        bool defaultCoordinateSystemFrameVisible = true;
        bool defaultAxisAnnotationsVisible = true;
        bool defaultGridLinesVisible = true;
        bool defaultStripesVisible = true;
        /// <summary>
        /// Annotations that SetupDefaultAxisLabels inserted itself.
        /// AxisAreaMembers_CollectionChanged checks this list so that these insertions do not
        /// invalidate the chart; the list is cleared at the start of each SetupDefaultAxisLabels
        /// call.
        /// </summary>
        Collection<object> insertdDefaultAxisAnnotations = new Collection<object>();


        #endregion


        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartAreasManager"/> class.
        /// </summary>
        public ChartAreasManager(ChartBase chart)
        {
            // Remember the chart
            Chart = chart;

            // Begin with a new list of all axes
            AllAxes = new AxisCollection();

            // Create mapping between the coordinate system on the chart to
            // the screen.
            CoordinatesMapping = new ChartCoordinatesMapping();
            // Reading XAxis and YAxis creates the default axes through AddAxis, which needs
            // AllAxes and CoordinatesMapping, so both must already exist at this point.
            CoordinatesMapping.XAxisMapping = XAxis.AxisMapping;
            CoordinatesMapping.YAxisMapping = YAxis.AxisMapping;
            // Radar charts use the circular mapping; the donut radii are read from the chart once,
            // here, and are not refreshed later by this class.
            CoordinatesMapping.IsRadar = this.Chart is RadarChart;
            CoordinatesMapping.RelativeInnerCircleRadius = this.Chart.RelativeDonutInnerCircleRadius;
            CoordinatesMapping.RelativeOuterCircleRadius = this.Chart.RelativeDonutOuterCircleRadius;

            // Create root series group that contains all of the series
            rootSeries = new SeriesGroup(
                CoordinatesMapping, 
                XAxis,
                YAxis);

            // All four member collections share one handler, so a user-added member on any side
            // triggers a redraw; Dispose removes the same four subscriptions.
            this.Y1AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.X2AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.X1AxisAreaMembers = new AxisChartAreaMembers(chart);
            this.Y2AxisAreaMembers = new AxisChartAreaMembers(chart);

            this.Y1AxisAreaMembers.CollectionChanged += this.AxisAreaMembers_CollectionChanged;
            this.X2AxisAreaMembers.CollectionChanged += this.AxisAreaMembers_CollectionChanged;
            this.X1AxisAreaMembers.CollectionChanged += this.AxisAreaMembers_CollectionChanged;
            this.Y2AxisAreaMembers.CollectionChanged += this.AxisAreaMembers_CollectionChanged;

            // Initialize the main chart area for this instance.
            MainChartArea = new MainChartArea(this);
            // MainChartArea is created after the axes and series group, so the
            // DefaultGridLinesVisible, DefaultStripesVisible and
            // DefaultCoordinateSystemFrameVisible setters, which write to it, depend on the
            // constructor having finished.
            MainChartArea.RootSeries = rootSeries;
        }

        #endregion


        /// <summary>
        /// Undoes the four CollectionChanged subscriptions made in the constructor, so the member
        /// collections no longer keep this manager reachable through their event.
        /// </summary>
        public void Dispose()
        {
            this.Y1AxisAreaMembers.CollectionChanged -= this.AxisAreaMembers_CollectionChanged;
            this.X2AxisAreaMembers.CollectionChanged -= this.AxisAreaMembers_CollectionChanged;
            this.X1AxisAreaMembers.CollectionChanged -= this.AxisAreaMembers_CollectionChanged;
            this.Y2AxisAreaMembers.CollectionChanged -= this.AxisAreaMembers_CollectionChanged;
        }

        /// <summary>
        /// Redraws the chart only when an Add brings at least one item that SetupDefaultAxisLabels
        /// did not insert. Removes, replaces, moves and resets never invalidate here.
        /// </summary>
        private void AxisAreaMembers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool invalidate = false;
            // A single user item among the new items is enough; the loop stops at the first one.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object o in e.NewItems)
                {
                    // Items SetupDefaultAxisLabels added are in insertdDefaultAxisAnnotations and
                    // are skipped, so rendering that inserts default annotations does not request
                    // another render.
                    if (!this.insertdDefaultAxisAnnotations.Contains(o))
                    {
                        invalidate = true;
                        break;
                    }
                }
            }
            if (invalidate)
            {
                Chart.InvalidateChartVisual("AxisAreaMembers_CollectionChanged");
            }
        }

        #region Externally visible properties

        /// <summary>
        /// Gets the chart this instance uses to do its layout.
        /// </summary>
        public ChartBase Chart { get; private set; }

        /// <summary>
        /// Gets or sets the coordinates mapping this instance is using.
        /// </summary>
        public ChartCoordinatesMapping CoordinatesMapping { get; set; }

        /// <summary>
        /// Gets or sets the palette this instance is using.
        /// </summary>
        public ChartPalette Palette { get; set; }

        /// <summary>
        /// Gets the root series group this instance is using.
        /// </summary>
        internal SeriesGroup RootSeries { get { return rootSeries; } }

        #endregion


        #region IsHorizontal

        /// <summary>
        /// Gets or sets whether this instance lays out the chart horizontally.
        /// </summary>
        /// <value><c>true</c> if horizontal; otherwise, <c>false</c>.</value>
        internal bool IsHorizontal
        {
            get { return isHorizontal; }
            set
            {
                // Only a real change reaches the mapping; setting the same value again does
                // nothing.
                if (isHorizontal != value)
                {
                    CoordinatesMapping.IsHorizontal = value;
                    isHorizontal = value;
                }
            }
        }

        #endregion

        #region Containers

        #region Spacers

        /// <summary>
        /// Rectangles that reserve the margin space on each side of the inner grid; they are
        /// assigned from outside and must be set before InitializeAreasSizes or SizeAxisAnnotations
        /// changes their Width or Height.
        /// </summary>
        internal Rectangle TopSpacer { get; set; }
        internal Rectangle BottomSpacer { get; set; }
        internal Rectangle LeftSpacer { get; set; }
        internal Rectangle RightSpacer { get; set; }

        #endregion

        #region Stack panels

        /// <summary>
        /// Outer side containers that hold the legend and axis panels. InitializeChartAreas clears
        /// them, so they must be assigned before it runs.
        /// </summary>
        internal StackPanel TopStack { get; set;}
        internal StackPanel BottomStack { get; set;}
        internal StackPanel LeftStack { get; set; }
        internal StackPanel RightStack { get; set; }

        /// <summary>
        /// Rebuilt on every InitializeChartAreas call and added as the first child of the matching
        /// side stack.
        /// </summary>
        internal StackPanel LeftLegendsPanel { get; private set; }
        internal StackPanel RightLegendsPanel { get; private set; }
        internal StackPanel TopLegendsPanel { get; private set; }
        internal StackPanel BottomLegendsPanel { get; private set; }

        #endregion

        internal MainChartArea MainChartArea { get; set; }

        /// <summary>
        /// Created in InitializeChartAreas only for XY and radar charts; for other chart types they
        /// stay null.
        /// </summary>
        internal CoordinateAxisStackPanel X1AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel X2AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel Y1AxisStackPanel { get; private set; }
        internal CoordinateAxisStackPanel Y2AxisStackPanel { get; private set; }

        // Derived properties.

        public AxisChartAreaMembers X1AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers X2AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers Y1AxisAreaMembers { get; private set; }
        public AxisChartAreaMembers Y2AxisAreaMembers { get; private set; }

        /// <summary>
        /// These map the X1/X2/Y1/Y2 roles to screen sides. In a vertical chart Y1 is left and X1
        /// is bottom; when CoordinatesMapping.IsHorizontal is true the roles swap, so X1 is left
        /// and Y1 is bottom. The area-member properties below follow the same rule.
        /// </summary>
        internal CoordinateAxisStackPanel LeftCoordinateAxis { get { return (!CoordinatesMapping.IsHorizontal) ? Y1AxisStackPanel : X1AxisStackPanel; } }
        internal CoordinateAxisStackPanel RightCoordinateAxis { get { return (!CoordinatesMapping.IsHorizontal) ? Y2AxisStackPanel : X2AxisStackPanel; } }
        internal CoordinateAxisStackPanel BottomCoordinateAxis { get { return (!CoordinatesMapping.IsHorizontal) ? X1AxisStackPanel : Y1AxisStackPanel; } }
        internal CoordinateAxisStackPanel TopCoordinateAxis { get { return (!CoordinatesMapping.IsHorizontal) ? X2AxisStackPanel : Y2AxisStackPanel; } }


        // Axis area members by their position:

        public AxisChartAreaMembers LeftAxisAreaMembers { get { return !CoordinatesMapping.IsHorizontal ? Y1AxisAreaMembers : X1AxisAreaMembers; } }
        public AxisChartAreaMembers RightAxisAreaMembers { get { return !CoordinatesMapping.IsHorizontal ? Y2AxisAreaMembers : X2AxisAreaMembers; } }
        public AxisChartAreaMembers BottomAxisAreaMembers { get { return !CoordinatesMapping.IsHorizontal ? X1AxisAreaMembers : Y1AxisAreaMembers; } }
        public AxisChartAreaMembers TopAxisAreaMembers { get { return !CoordinatesMapping.IsHorizontal ? X2AxisAreaMembers : Y2AxisAreaMembers; } }


        /// <summary>
        /// Read only by SetupDefaultAxisLabels; unlike the three setters below, it does not push
        /// the value to MainChartArea.
        /// </summary>
        internal bool DefaultAxisAnnotationsVisible
        {
            get { return defaultAxisAnnotationsVisible; }
            set { defaultAxisAnnotationsVisible = value;  }
        }

        internal bool DefaultGridLinesVisible
        {
            get { return defaultGridLinesVisible; }
            set 
            { 
                defaultGridLinesVisible = value;
                MainChartArea.DefaultGridLinesVisible = value;
            }
        }

        internal bool DefaultStripesVisible
        {
            get { return defaultStripesVisible; }
            set 
            { 
                defaultStripesVisible = value;
                MainChartArea.DefaultStripesVisible = value;
            }
        }

        internal bool DefaultCoordinateSystemFrameVisible
        {
            get { return defaultCoordinateSystemFrameVisible; }
            set 
            { 
                defaultCoordinateSystemFrameVisible = value;
                MainChartArea.DefaultCoordinateSystemFrameVisible = value;
            }
        }
        
        /// <summary>
        /// Stored here and copied into the current X axis mapping; an X mapping installed later
        /// does not receive it from this setter.
        /// </summary>
        internal bool AllowFractionalPointXRange
        {
            get { return allowFractionalPointXRange; }
            set 
            { 
                allowFractionalPointXRange = value;
                CoordinatesMapping.XAxisMapping.AllowFractionalPointRange = value;
            }
        }

        internal AxisCollection AllAxes { get; private set; }

        /// <summary>
        /// Returns the axis with Id "XAxis", creating and registering a bottom X axis when none is
        /// in AllAxes, so the getter never returns null.
        /// </summary>
        internal Axis XAxis
        {
            get
            {
                Axis axis = GetAxis("XAxis");
                if (axis == null)
                {
                    axis = new Axis
                    {
                        Id = "XAxis",
                        Chart = Chart,
                        Position = AxisPosition.Bottom
                    };
                    axis.AxisMapping.IsXAxis = true;
                    AddAxis(axis);
                }
                return axis;
            }
            // The assigned axis is renamed to "XAxis" and forced to Bottom unless it asks for Top;
            // Left and Right both become Bottom. When an XAxis already exists, AddAxis copies the
            // settings into that existing instance instead of adding value.
            set
            {
                value.Id = "XAxis";
                value.IsSecondaryYAxis = false;
                if (value.Position != AxisPosition.Top)
                {
                    value.Position = AxisPosition.Bottom;
                }
                value.AxisMapping.IsXAxis = true;
                value.Chart = Chart;
                AddAxis(value);
            }
        }

        /// <summary>
        /// Returns the axis with Id "YAxis", creating and registering a left-side Y axis when none
        /// exists yet.
        /// </summary>
        internal Axis YAxis
        {
            get
            {
                Axis axis = GetAxis("YAxis");
                if (axis == null)
                {
                    axis = new Axis
                    {
                        Id = "YAxis",
                        Chart = Chart,
                        Position = AxisPosition.Left
                    };
                    axis.AxisMapping.IsXAxis = false;
                    AddAxis(axis);
                }
                return axis;
            }
            // A null value is ignored. The axis is renamed to "YAxis" and its mapping becomes
            // CoordinatesMapping.YAxisMapping before AddAxis decides whether value itself or an
            // existing YAxis stays in AllAxes.
            set
            {
                if (value != null)
                {
                    value.Id = "YAxis";
                    CoordinatesMapping.YAxisMapping = value.AxisMapping;
                    AddAxis(value);
                }
            }
        }

        /// <summary>
        /// Linear search with ordinal string equality; returns the first axis with the Id, or null
        /// when none matches.
        /// </summary>
        public Axis GetAxis(String axisId)
        {
            for (int i = 0; i < this.AllAxes.Count; i++)
            {
                if (this.AllAxes[i].Id == axisId)
                {
                    return this.AllAxes[i];
                }
            }
            return null;
        }

        internal void AddAxis(Axis axis)
        {
            // The mapping is registered before the Id check, so it enters AxisMappingCollection
            // even when the axis itself is merged into an existing one.
            if (!CoordinatesMapping.AxisMappingCollection.Contains(axis.AxisMapping))
            {
                CoordinatesMapping.AddAxisMapping(axis.AxisMapping);
            }

            // When an axis with this Id already exists, its settings are copied into it. The new
            // instance is added only if no axis with this Id exists yet, and GetAxis returns the
            // first one.
            Axis a = GetAxis(axis.Id);
            if (a != null)
            {
                a.UpdateFrom(axis);
            }

            if (a == null)
            {
                AllAxes.Add(axis);
            }
        }

        /// <summary>
        /// Removes both the axis and its mapping, reversing what AddAxis registers.
        /// </summary>
        internal void RemoveAxis(Axis axis)
        {
            this.AllAxes.Remove(axis);
            CoordinatesMapping.AxisMappingCollection.Remove(axis.AxisMapping);
        }

        /// <summary>
        /// Keeps YAxis when its mapping already has a MinValue. Otherwise it scans the other non-X
        /// axes and assigns each one with a MinValue through the YAxis setter, so the last such
        /// axis in AllAxes is the one left in place.
        /// </summary>
        internal void FindValidYAxis()
        {
            if (this.YAxis != null && this.YAxis.AxisMapping.MinValue != null)
            {
                return;
            }

            Axis xAxis = this.XAxis;
            for (int i = 0; i < this.AllAxes.Count; i++)
            {
                if (this.AllAxes[i] != xAxis && this.AllAxes[i].AxisMapping.MinValue != null)
                {
                    this.YAxis = this.AllAxes[i];
                }
            }
        }

        /// <summary>
        /// Pushes a new X start to the root series, to the X mapping's MinValue and
        /// VisibleMinValue, and to the X scroll bars. The Y range is recomputed only when the Y
        /// axis derives its range from visible points, because narrowing X changes which points are
        /// visible.
        /// </summary>
        internal object XRangeStart
        {
            get { return xRangeStart; }
            set
            {
                // This is a reference comparison on object, so a boxed number equal in value to
                // the stored one still counts as a change.
                if (value != xRangeStart)
                {
                    xRangeStart = value;
                    Chart.RootSeries.XRangeStart = xRangeStart;
                    XAxis.AxisMapping.MinValue = xRangeStart;
                    XAxis.AxisMapping.VisibleMinValue = xRangeStart;
                    if (this.YAxis.AxisMapping.UseOnlyVisiblePointsToComputeRange)
                    {
                        CoordinatesMapping.InitializeComputedMinMaxValues();
                    }

                    // UpdateXStart sets MinValue again and carries the new start into every
                    // AxisScrollBar on both X sides.
                    UpdateXStart();
                }
            }
        }

        /// <summary>
        /// Mirrors XRangeStart for the end of the range: MaxValue, VisibleMaxValue and the scroll
        /// bars' RangeMaxValue.
        /// </summary>
        internal object XRangeEnd
        {
            get { return xRangeEnd; }
            set
            {
                if (value != xRangeEnd)
                {
                    xRangeEnd = value;
                    Chart.RootSeries.XRangeEnd = xRangeEnd;
                    XAxis.AxisMapping.MaxValue = xRangeEnd;
                    XAxis.AxisMapping.VisibleMaxValue = xRangeEnd;
                    if (this.YAxis.AxisMapping.UseOnlyVisiblePointsToComputeRange)
                    {
                        CoordinatesMapping.InitializeComputedMinMaxValues();
                    }

                    UpdateXEnd();
                }
            }
        }

        #endregion



        /// <summary>
        /// Reapplies the stored start; when XRangeStart was never set, this passes null.
        /// </summary>
        internal void UpdateXStart()
        {
            this.UpdateXStart(this.XRangeStart);
        }

        internal void UpdateXEnd()
        {
            this.UpdateXEnd(this.XRangeEnd);
        }

        /// <summary>
        /// Sets only MinValue, not VisibleMinValue, and updates scroll bars in X1 and X2; members
        /// of other types and the Y sides are left alone.
        /// </summary>
        internal void UpdateXStart(object xRangeStart)
        {
            XAxis.AxisMapping.MinValue = xRangeStart;

            foreach (AxisChartAreaMember member in this.X1AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMinValue = xRangeStart;
                }
            }
            foreach (AxisChartAreaMember member in this.X2AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMinValue = xRangeStart;
                }
            }
        }

        /// <summary>
        /// Gives the same range to every AxisScrollBar on both Y sides and then to the primary
        /// YAxis mapping; secondary Y axes keep their own ranges.
        /// </summary>
        internal void SetYRange(object yRangeStart, object yRangeEnd)
        {
            foreach (AxisChartAreaMember member in this.Y1AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMinValue = yRangeStart;
                    (member as AxisScrollBar).RangeMaxValue = yRangeEnd;
                }
            }
            foreach (AxisChartAreaMember member in this.Y2AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMinValue = yRangeStart;
                    (member as AxisScrollBar).RangeMaxValue = yRangeEnd;
                }
            }
            YAxis.AxisMapping.MinValue = yRangeStart;
            YAxis.AxisMapping.MaxValue = yRangeEnd;
        }

        /// <summary>
        /// Counterpart of UpdateXStart(object) for the maximum value.
        /// </summary>
        internal void UpdateXEnd(object xRangeEnd)
        {
            XAxis.AxisMapping.MaxValue = xRangeEnd;

            foreach (AxisChartAreaMember member in this.X1AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMaxValue = xRangeEnd;
                }
            }
            foreach (AxisChartAreaMember member in this.X2AxisAreaMembers)
            {
                if (member is AxisScrollBar)
                {
                    (member as AxisScrollBar).RangeMaxValue = xRangeEnd;
                }
            }
        }


        /// <summary>
        /// Returns the four axis panels in bottom, top, left, right order, resolved through the
        /// current orientation.
        /// </summary>
        CoordinateAxisStackPanel[] Panels()
        {
            return new CoordinateAxisStackPanel[] { BottomCoordinateAxis, TopCoordinateAxis, LeftCoordinateAxis, RightCoordinateAxis };
        }

        #region Initialization, Layout

        /// <summary>
        /// Rebuilds the visual tree around the main area: new legend panels, cleared side stacks
        /// and, for XY and radar charts, four new axis panels. The flag stays false while this
        /// runs, so RenderChartAreas does nothing until initialization has completed.
        /// </summary>
        internal void InitializeChartAreas()
        {
            initialized = false;

            // Inform the root series about the y axes it 
            // should be adding:
            RootSeries.AddIndependentYAxis(AllAxes);

            // Legend panels align toward the plot: the left panel is right-aligned, the right
            // panel left-aligned, the top panel bottom-aligned and the bottom panel top-aligned.
            LeftLegendsPanel = CreateStackPanel(Orientation.Horizontal, HorizontalAlignment.Right, VerticalAlignment.Center);
            RightLegendsPanel = CreateStackPanel(Orientation.Horizontal, HorizontalAlignment.Left, VerticalAlignment.Center);
            TopLegendsPanel = CreateStackPanel(Orientation.Vertical, HorizontalAlignment.Center, VerticalAlignment.Bottom);
            BottomLegendsPanel = CreateStackPanel(Orientation.Vertical, HorizontalAlignment.Center, VerticalAlignment.Top);

            LeftStack.Children.Clear();
            RightStack.Children.Clear();
            TopStack.Children.Clear();
            BottomStack.Children.Clear();

            // Only XY and radar charts get axis panels and V1/V2/H1/H2; both branches then place
            // the main area and legends the same way.
            if (Chart is XYChart || Chart is RadarChart)
            {
                X1AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                X2AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                Y1AxisStackPanel = new CoordinateAxisStackPanel(Chart);
                Y2AxisStackPanel = new CoordinateAxisStackPanel(Chart);

                // V1/V2 are the panels that sit left/right and H1/H2 those that sit bottom/top; in
                // a horizontal chart the X panels stand vertically.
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

                // MainChartArea is detached from any current parent first, because an element can
                // have only one parent and adding it to InnerGrid while it is still attached
                // elsewhere would fail.
                Utils.Detach(MainChartArea);
                Chart.InnerGrid.Children.Add(MainChartArea);

                TopStack.Children.Add(TopLegendsPanel);
                BottomStack.Children.Add(BottomLegendsPanel);
                LeftStack.Children.Add(LeftLegendsPanel);
                RightStack.Children.Add(RightLegendsPanel);
            }
            else
            {
                Utils.Detach(MainChartArea);
                Chart.InnerGrid.Children.Add(MainChartArea);

                TopStack.Children.Add(TopLegendsPanel);
                BottomStack.Children.Add(BottomLegendsPanel);
                LeftStack.Children.Add(LeftLegendsPanel);
                RightStack.Children.Add(RightLegendsPanel);

            }

            // Applies the corner offset only when the chart has a top-left corner element; the
            // offset is a no-op for charts whose V1 is null.
            if (Chart != null && Chart.TopLeftCorner != null)
            {
                UpdateAxisAreasOffset(
                    Chart.TopLeftCornerSize.Width,
                    Chart.TopLeftCornerSize.Height);
            }

            initialized = true;
        }

        /// <summary>
        /// Creates one legend panel with the given stacking direction and alignment.
        /// </summary>
        private StackPanel CreateStackPanel(Orientation orientation, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            return new StackPanel()
            {
                Orientation = orientation,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment
            };
        }

        /// <summary>
        /// Does nothing until the spacers have been assigned; LeftSpacer stands in for all four. It
        /// recomputes the margins and centre, sizes the spacers, and reports the centre, clamped to
        /// non-negative, as the coordinate system size.
        /// </summary>
        internal void InitializeAreasSizes()
        {
            if (LeftSpacer != null)
            {
                ComputeInitialAvailableSizeOfChartAreas();

                Chart.Trace(String.Format(
                    "InitializeAreasSizes: H:{0:N0},{1:N0},{2:N0} V:{3:N0},{4:N0},{5:N0} --> H:{6:N0},{7:N0},{8:N0} V:{9:N0},{10:N0},{11:N0}",
                    LeftSpacer.Width, Chart.InnerGrid.Width, RightSpacer.Width,
                    BottomSpacer.Height, Chart.InnerGrid.Height, TopSpacer.Height,
                    availableLeft, availableCenterWidth, availableRight,
                    availableBottom, availableCenterHeight, availableTop));

                // With default inner margins on an XY chart the spacers are zeroed, so the axis
                // panels measured later decide the side widths; otherwise the spacers take the
                // margin values.
                if (this.IsResizingAxisAreasToFitAnnotationRequired && Chart is XYChart)
                {
                    LeftSpacer.Width = 0.0;
                    RightSpacer.Width = 0.0;
                    TopSpacer.Height = 0.0;
                    BottomSpacer.Height = 0.0;

                }
                else
                {
                    LeftSpacer.Width = availableLeft;
                    RightSpacer.Width = availableRight;
                    TopSpacer.Height = availableTop;
                    BottomSpacer.Height = availableBottom;
                }

                Chart.HandleCoordinateSystemSize(SafeSize(availableCenterWidth, availableCenterHeight));
            }
        }

        /// <summary>
        /// Returns false without doing anything while the control is 1 pixel or smaller in either
        /// direction, which includes 0×0 before the first layout. Otherwise it sizes the spacers,
        /// binds default axes to the panels, sides and primary/secondary roles, and returns true.
        /// </summary>
        internal bool SizeAxisAnnotations()
        {
            if (this.Chart.ChartControlSize.Width <= 1 || this.Chart.ChartControlSize.Height <= 1)
                return false;

            Chart.TraceEnter("SizeAxisAnnotations");

            Thickness margin = Chart.GetInnerMarginsCorrectedForLegendSize();

            // With default margins a spacer only grows: a left spacer already 60 wide with a
            // margin of 40 stays at 60. With user margins every spacer is reset to 0.
            if (this.IsResizingAxisAreasToFitAnnotationRequired)
            {
                // in the absense of settings for axis with and margins
                // set it to suitable defaults.
                RightSpacer.Width = Math.Max(RightSpacer.Width, margin.Right);
                TopSpacer.Height = Math.Max(TopSpacer.Height, margin.Top);
                BottomSpacer.Height = Math.Max(BottomSpacer.Height, margin.Bottom);
                LeftSpacer.Width = Math.Max(LeftSpacer.Width, margin.Left);
            }
            else
            {
                LeftSpacer.Width = 0.0;
                RightSpacer.Width = 0.0;
                TopSpacer.Height = 0.0;
                BottomSpacer.Height = 0.0;
            }

            // The axis panels used here exist only for XY and radar charts, and
            // InitializeChartAreas must have created them.
            if (Chart is XYChart || Chart is RadarChart)
            {
                RootSeries.XAxis = XAxis;
                RootSeries.YAxis = YAxis;

                X1AxisStackPanel.SetDefaultAxis(XAxis);
                X2AxisStackPanel.SetDefaultAxis(XAxis);
                Y1AxisStackPanel.SetDefaultAxis(YAxis);
                Y2AxisStackPanel.SetDefaultAxis(YAxis);

                // The first Y axis in AllAxes becomes primary and every later one secondary,
                // pointing back to it. For AllAxes = [XAxis, YAxis, A], YAxis is primary and A is
                // secondary with PrimaryYAxis = YAxis.
                Axis primaryYAxis = null;
                foreach (Axis axis in this.AllAxes)
                {
                    AdjustAxisPosition(axis);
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

                // The side panels start at the full control length; SetAxisStackPanelsLenghts
                // later trims them to the coordinate system size.
                LeftCoordinateAxis.Height = Chart.ChartControlSize.Height;
                RightCoordinateAxis.Height = Chart.ChartControlSize.Height;
                TopCoordinateAxis.Width = Chart.ChartControlSize.Width;
                BottomCoordinateAxis.Width = Chart.ChartControlSize.Width;
            }

            Chart.TraceExit("SizeAxisAnnotations");

            return true;
        }

        /// <summary>
        /// Snaps an axis to a legal side for the chart orientation while keeping an explicit
        /// opposite side. In a vertical chart the X axis stays Top or else becomes Bottom, and
        /// every other axis stays Right or else becomes Left. A horizontal chart turns this by 90
        /// degrees.
        /// </summary>
        private void AdjustAxisPosition(Axis axis)
        {
            // This reads Chart.IsHorizontal and Chart.XAxis rather than this manager's own
            // properties.
            if (Chart.IsHorizontal)
            {
                if (axis == Chart.XAxis)
                {
                    if (axis.Position != AxisPosition.Right)
                    {
                        axis.Position = AxisPosition.Left;
                    }
                }
                else
                {
                    if (axis.Position != AxisPosition.Top)
                    {
                        axis.Position = AxisPosition.Bottom;
                    }
                }
            }
            else
            {
                if (axis == Chart.XAxis)
                {
                    if (axis.Position != AxisPosition.Top)
                    {
                        axis.Position = AxisPosition.Bottom;
                    }
                }
                else
                {
                    if (axis.Position != AxisPosition.Right)
                    {
                        axis.Position = AxisPosition.Left;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a screen side to the chart's X or Y axis. In a vertical chart Bottom and Top give
        /// XAxis and the rest give YAxis; in a horizontal chart the answers swap.
        /// </summary>
        private Axis GetAxis(AxisPosition position)
        {
            if (Chart.IsHorizontal)
            {
                switch (position)
                {
                    case AxisPosition.Bottom:
                        return Chart.YAxis;
                    case AxisPosition.Left:
                        return Chart.XAxis;
                    case AxisPosition.Top:
                        return Chart.YAxis;
                    default:
                        return Chart.XAxis;
                }
            }
            else
            {
                switch (position)
                {
                    case AxisPosition.Bottom:
                        return Chart.XAxis;
                    case AxisPosition.Left:
                        return Chart.YAxis;
                    case AxisPosition.Top:
                        return Chart.XAxis;
                    default:
                        return Chart.YAxis;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the full layout in a fixed order. Referenced axes must exist before default labels
        /// are chosen, the panels must be filled before their lengths are set, and axis lengths
        /// must be adjusted before the final measure-and-resize pass.
        /// </summary>
        internal void RenderChartAreas()
        {
            // Returns early before InitializeChartAreas has completed or while no X mapping is
            // present.
            if (!this.initialized || CoordinatesMapping == null || CoordinatesMapping.XAxisMapping == null)
            {
                return;
            }
            Chart.TraceEnter("RenderChartAreas");

            // Inform axes about the chart:
            foreach (Axis axis in AllAxes)
            {
                // Each axis is pointed at this chart before any later step reads it.
                axis.Chart = Chart;
            }

            // Axes referenced by Id in the member collections are created first, so
            // SetupDefaultAxisLabels below sees them in AllAxes.
            CreateMissingAndReferencedAxes();

            SetupDefaultAxisLabels();

            // Does nothing for radar or other non-XY charts.
            PopulateAxisStackPanels();

            CoordinatesMapping.AdjustAxisLengths(AllAxes);

            SetAxisStackPanelsLenghts();

            ChartAreasUpdateVisual();

            Chart.TraceExit("RenderChartAreas");
        }

        /// <summary>
        /// Runs for each side with that side's member collection, so a created axis gets the side
        /// on which it was referenced.
        /// </summary>
        private void CreateMissingAndReferencedAxes()
        {
            CreateMissingAndReferencedAxes(AxisPosition.Left, LeftAxisAreaMembers);
            CreateMissingAndReferencedAxes(AxisPosition.Right, RightAxisAreaMembers);
            CreateMissingAndReferencedAxes(AxisPosition.Top, TopAxisAreaMembers);
            CreateMissingAndReferencedAxes(AxisPosition.Bottom, BottomAxisAreaMembers);
        }

        /// <summary>
        /// Each member naming an AxisId that no axis has yet gets a new axis at this position.
        /// Members with an empty or null AxisId and Ids that already exist are skipped, so an Id
        /// referenced twice creates only one axis.
        /// </summary>
        private void CreateMissingAndReferencedAxes(AxisPosition position, AxisChartAreaMembers members)
        {
            foreach (AxisChartAreaMember member in members)
            {
                if (!string.IsNullOrEmpty(member.AxisId))
                {
                    Axis axis = GetAxis(member.AxisId);
                    if (axis == null)
                    {
                        axis = new Axis();
                        axis.Id = member.AxisId;
                        axis.Position = position;
                        // An axis counts as X when it lies along the category direction. Vertical
                        // chart, Left: false == true gives false, so a Y axis. Horizontal chart,
                        // Left: true == true gives true, so an X axis.
                        axis.AxisMapping.IsXAxis = (CoordinatesMapping.IsHorizontal == (position == AxisPosition.Left || position == AxisPosition.Right));
                        // Added straight to AllAxes rather than through AddAxis, so its mapping is
                        // not put into AxisMappingCollection here.
                        AllAxes.Add(axis);
                    }
                }
            }
        }

        /// <summary>
        /// Fills empty sides with default annotations: X labels on X1, independent Y axes on Y2,
        /// and the main Y labels on Y1. Sides the user already populated are left alone. Because
        /// inserted defaults remain in the collections, a later call finds those sides non-empty
        /// and adds nothing again.
        /// </summary>
        private void SetupDefaultAxisLabels()
        {
            // Only this call's insertions are tracked, so the change handler ignores just the
            // defaults added below.
            insertdDefaultAxisAnnotations.Clear();

            if (DefaultAxisAnnotationsVisible)
            {
                // X labels are added only when neither X side has any member; one user member on
                // X2 suppresses them.
                if (this.X1AxisAreaMembers.Count == 0 && this.X2AxisAreaMembers.Count == 0)
                {
                    AxisCoordinates xCoordinates = new AxisCoordinates();
                    xCoordinates.AxisId = XAxis.Id;
                    xCoordinates.Visible = DefaultAxisAnnotationsVisible;
                    this.insertdDefaultAxisAnnotations.Add(xCoordinates);
                    this.X1AxisAreaMembers.Add(xCoordinates);
                }
                
                // Y2 is filled only when empty. Every axis other than XAxis and YAxis that has no
                // AxisCoordinates on Y1 gets labels on Y2.
                if (this.Y2AxisAreaMembers.Count == 0)
                {
                    // Find independent YAxis definitions

                    foreach (Axis axis in AllAxes)
                    {
                        // All but the primary axes
                        if (axis.Id != "XAxis" && axis.Id != "YAxis")
                        {
                            // An axis that the user already labels on Y1 is not repeated on Y2.
                            bool independentYAxis = true;
                            for (int i = 0; i < this.Y1AxisAreaMembers.Count; i++)
                            {
                                AxisCoordinates axisCoordinates = this.Y1AxisAreaMembers[i] as AxisCoordinates;
                                if (axisCoordinates != null && axisCoordinates.AxisId == axis.Id)
                                {
                                    independentYAxis = false;
                                    break;
                                }
                            }

                            if (independentYAxis)
                            {
                                // A separator line goes before each Y2 entry after the first. With
                                // independent axes A and B, Y2 becomes [labels A, line B, labels
                                // B]; the line is not added to the tracking list.
                                if (this.Y2AxisAreaMembers.Count > 0)
                                {
                                    // Add separator line
                                    AxisLine separator = new AxisLine { AxisId = axis.Id };
                                    this.Y2AxisAreaMembers.Add(separator);
                                }
                                AxisCoordinates axisCoordinates = new AxisCoordinates();
                                axisCoordinates.AxisId = axis.Id;
                                axisCoordinates.Visible = DefaultAxisAnnotationsVisible;
                                this.insertdDefaultAxisAnnotations.Add(axisCoordinates);
                                this.Y2AxisAreaMembers.Add(axisCoordinates);
                            }
                            
                        }
                    }
                }

                // Y1 is filled only when empty, and it is skipped when the main YAxis is already
                // labelled on Y2, so YAxis never gets labels on both sides.
                if (this.Y1AxisAreaMembers.Count == 0)
                {
                    bool axisNotAlreadyPresentAtYAxisOnTheLeft = true;
                    for (int i = 0; i < this.Y2AxisAreaMembers.Count; i++)
                    {
                        AxisCoordinates axisCoordinates = this.Y2AxisAreaMembers[i] as AxisCoordinates;
                        if (axisCoordinates != null && axisCoordinates.AxisId == "YAxis")
                        {
                            axisNotAlreadyPresentAtYAxisOnTheLeft = false;
                            break;
                        }
                    }

                    if (axisNotAlreadyPresentAtYAxisOnTheLeft)
                    {
                        AxisCoordinates yCoordinates = new AxisCoordinates();
                        yCoordinates.AxisId = YAxis.Id;
                        yCoordinates.Visible = DefaultAxisAnnotationsVisible;
                        this.insertdDefaultAxisAnnotations.Add(yCoordinates);
                        this.Y1AxisAreaMembers.Add(yCoordinates);
                    }
                }
            }
        }



        /// <summary>
        /// Gives each XY panel its side stack, position and members. In a horizontal chart X1 goes
        /// left and Y1 goes bottom; otherwise X1 goes bottom and Y1 goes left, with X2 and Y2
        /// opposite.
        /// </summary>
        private void PopulateAxisStackPanels()
        {
            if (Chart is XYChart)
            {
                // This uses the manager's IsHorizontal, whose setter also updates
                // CoordinatesMapping.IsHorizontal.
                if (IsHorizontal)
                {
                    X1AxisStackPanel.PopulateAndTakePosition(LeftStack, AxisPosition.Left,
                        X1AxisAreaMembers);
                    Y1AxisStackPanel.PopulateAndTakePosition(BottomStack, AxisPosition.Bottom,
                        Y1AxisAreaMembers);
                    X2AxisStackPanel.PopulateAndTakePosition(RightStack, AxisPosition.Right,
                        X2AxisAreaMembers);
                    Y2AxisStackPanel.PopulateAndTakePosition(TopStack, AxisPosition.Top,
                        Y2AxisAreaMembers);
                }
                else
                {
                    X1AxisStackPanel.PopulateAndTakePosition(BottomStack, AxisPosition.Bottom,
                        X1AxisAreaMembers);
                    Y1AxisStackPanel.PopulateAndTakePosition(LeftStack, AxisPosition.Left,
                        Y1AxisAreaMembers);
                    X2AxisStackPanel.PopulateAndTakePosition(TopStack, AxisPosition.Top,
                        X2AxisAreaMembers);
                    Y2AxisStackPanel.PopulateAndTakePosition(RightStack, AxisPosition.Right,
                        Y2AxisAreaMembers);
                }
            }
        }

        /// <summary>
        /// Each XY panel receives both the width and the height of the coordinate system; non-XY
        /// charts are skipped.
        /// </summary>
        private void SetAxisStackPanelsLenghts()
        {
            if (Chart is XYChart)
            {
                X1AxisStackPanel.SetLength(
                    CoordinatesMapping.Width,
                    CoordinatesMapping.Height);
                Y1AxisStackPanel.SetLength(
                    CoordinatesMapping.Width,
                    CoordinatesMapping.Height);
                X2AxisStackPanel.SetLength(
                    CoordinatesMapping.Width,
                    CoordinatesMapping.Height);
                Y2AxisStackPanel.SetLength(
                    CoordinatesMapping.Width,
                    CoordinatesMapping.Height);
            }
        }

        /// <summary>
        /// Lays out the areas only when the centre is positive in both directions. The centre comes
        /// from an earlier ComputeInitialAvailableSizeOfChartAreas, so while both fields still hold
        /// their initial zero nothing is laid out.
        /// </summary>
        private void ChartAreasUpdateVisual()
        {
            Chart.TraceEnter("ChartAreasUpdateVisual");

            MainChartArea.CoordinatesMapping = CoordinatesMapping;

            if (availableCenterWidth > 0 && availableCenterHeight > 0)
            {
                InitializeAreasSizes();

                if (Chart is XYChart)
                {
                    XYChartAreasUpdateVisual();
                }
                else
                {
                    // Radar charts get the Y range from their default labels; other non-XY charts
                    // skip this and size the main area directly.
                    if (Chart is RadarChart)
                    {
                        AdjustYAxisRange();
                    }

                    // Recomputed here because InitializeAreasSizes may have changed the margin
                    // values; the clamped centre goes to the main area.
                    ComputeInitialAvailableSizeOfChartAreas();
                    MainChartArea.AvailableSize = SafeSize(availableCenterWidth, availableCenterHeight);
                    Chart.HandleCoordinateSystemSize(MainChartArea.AvailableSize);
                    MainChartArea.UpdateVisual();
                }
            }

            Chart.TraceExit("ChartAreasUpdateVisual");
        }

        /// <summary>
        /// True only when the chart's InnerMargins equals the default (value comparison on
        /// Thickness). In that case the side areas grow to fit the axis annotations, while user-set
        /// margins fix the side sizes.
        /// </summary>
        private bool IsResizingAxisAreasToFitAnnotationRequired
        {
            get
            {
                return Chart.InnerMargins == ChartBase.defaultInnerMargins;
            }
        }

        /// <summary>
        /// XY layout: fix the Y ranges, start the sides at the margins, then measure and grow the
        /// sides until they fit the axis panels. The final centre size goes to the main area and
        /// the inner grid.
        /// </summary>
        private void XYChartAreasUpdateVisual()
        {
            Chart.TraceEnter("UpdateAreasInRightSequence");
            AdjustYAxisRange();

            // Coarse layout strategy:
            // ----------------------
            // Prepare size of the areas using alternate strategies:
            // min/max or multiple label strategy.
            // Use to set minimum horizontal/vertical bounds of areas.
            // Figure out center coordinate system area available size.
            // Compute data point layout using coordinate system.
            // Re-size areas based on actual size and positioning of axis adorners.
            // Reduced computed center coordinate system area available size.
            // 

            // First set up proper references for V1, H1, V2, H2
            // For horizontal, its X1, Y1, X2 y2
            // For vertical its Y1, X1 etc.
            if (CoordinatesMapping.IsHorizontal)
            {
                // Reassigned on each pass so a change of orientation since InitializeChartAreas
                // takes effect.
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

            // Calculate initial available area for chart areas.
            ComputeInitialAvailableSizeOfChartAreas();

            // Set available size of chart areas based on initial meassurements
            SetInitialAvailableSizeOfChartAreas();

            // Adjust minimum size of areas without performing layout on data points
            // However, the data point layout will be performed once the coordinate system
            // size is given
            bool performMeasureAndResizeAgain = true;
            // Each pass measures the vertical panels, grows left/right if needed, then does the
            // same for top/bottom, and repeats while either step grew a side. For example, with
            // availableLeft 40 and V1 measuring 55, availableLeft becomes 55, the centre narrows
            // by 15, the axes are re-lengthened and both sides are measured again.
            while (performMeasureAndResizeAgain)
            {
                performMeasureAndResizeAgain = false;
                V1.UpdateVisual();
                V2.UpdateVisual();
                // Horizontal panels are measured after the vertical resize, so they see the
                // narrowed centre width.
                performMeasureAndResizeAgain |= ResizeBasedOnActualSizeOfVerticalAreas();
                H1.UpdateVisual();
                H2.UpdateVisual();
                performMeasureAndResizeAgain |= ResizeBasedOnActualSizeOfHorizontalAreas();
            }

            // And update data point layout
            if (availableCenterWidth > 0 && availableCenterHeight > 0)
            {
                // The final centre size goes unclamped to the main area; the guard above ensures
                // it is positive.
                MainChartArea.AvailableSize = new Size(availableCenterWidth, availableCenterHeight);

                // At this point we have figured out, how much area is available
                // for the coordinate system.
                Chart.HandleCoordinateSystemSize(MainChartArea.AvailableSize);
                // Lengths are adjusted again after the coordinate system size is handled, before
                // the data points are laid out.
                CoordinatesMapping.AdjustAxisLengths(AllAxes);

                MainChartArea.UpdateVisual();

                // From the available area (as given by the main stack panel of the XYChart)
                // compare to what we actually need - adjust available size for legend
                // These two should give the same available area.
                Chart.InnerGrid.Width = MainChartArea.AvailableSize.Width;
                // The inner grid is made exactly as large as the centre the main area was given.
                Chart.InnerGrid.Height = MainChartArea.AvailableSize.Height;
            }

            Chart.TraceExit("UpdateAreasInRightSequence");
        }

        /// <summary>
        /// Starts each side at its margin, already corrected for the legend, and gives the rest to
        /// the centre. With a total width of 600, left 50 and right 30, the centre width is 520.
        /// The result can be negative; consumers clamp it with SafeSize or test for a positive
        /// value.
        /// </summary>
        private void ComputeInitialAvailableSizeOfChartAreas()
        {
            Thickness margin = Chart.GetInnerMarginsCorrectedForLegendSize();

            // Set preliminary sizes of chart areas
            availableLeft = margin.Left;
            // Top and bottom mirror left and right for the height.
            availableRight = margin.Right;
            availableTop = margin.Top;
            availableBottom = margin.Bottom;
            availableTotalWidth = Chart.ChartControlSizeCorrectedForLegendSize.Width;
            availableTotalHeight = Chart.ChartControlSizeCorrectedForLegendSize.Height;
            availableCenterWidth = availableTotalWidth - availableLeft - availableRight;
            availableCenterHeight = availableTotalHeight - availableTop - availableBottom;

            Chart.Trace(String.Format("ComputeInitialAvailableSizeOfChartAreas: (H:{0:N0},{1:N0},{2:N0} V:{3:N0},{4:N0},{5:N0})",
                availableLeft, availableCenterWidth, availableRight,
                availableBottom, availableCenterHeight, availableTop));

        }

        /// <summary>
        /// Vertical panels get their side width and the centre height, and horizontal panels get
        /// the centre width and their side height (H1 bottom, H2 top), with negative values clamped
        /// to zero.
        /// </summary>
        private void SetInitialAvailableSizeOfChartAreas()
        {
            V1.AvailableSize = SafeSize(availableLeft, availableCenterHeight);
            V2.AvailableSize = SafeSize(availableRight, availableCenterHeight);
            H1.AvailableSize = SafeSize(availableCenterWidth, availableBottom);
            H2.AvailableSize = SafeSize(availableCenterWidth, availableTop);
        }

        /// <summary>
        /// Clamps each dimension at zero: (-10, 200) becomes (0, 200).
        /// </summary>
        private Size SafeSize(double w, double h)
        {
            return new Size(Math.Max(0, w), Math.Max(0, h));
        }

        /// <summary>
        /// Grows the left or right area to its panel's measured width in auto-resize mode;
        /// otherwise it pads the panel so it sits against the centre. Returns true only when a side
        /// grew and the new centre is still positive, which tells the caller to measure again.
        /// </summary>
        private bool ResizeBasedOnActualSizeOfVerticalAreas()
        {
            double v1Width = V1.ActualSize.Width;
            double v2Width = V2.ActualSize.Width;

            bool suggestPerformingLayout = false;

            // Only growth happens here; a panel narrower than its area never shrinks the area.
            if (v1Width > availableLeft && this.IsResizingAxisAreasToFitAnnotationRequired)
            {
                availableLeft = v1Width;
                if (availableLeft >= 0 && availableCenterHeight > 0)
                {
                    V1.AvailableSize = new Size(availableLeft, availableCenterHeight);
                    suggestPerformingLayout = true;
                }
            }
            else
            {
                // The spare width becomes an outer margin that pushes the panel toward the centre:
                // with 50 available and 35 used, the left margin is 15. A panel wider than its
                // area in fixed-margin mode gets a negative margin.
                V1.Margin = new Thickness(availableLeft - v1Width, 0, 0, 0);
            }

            if (v2Width > availableRight && this.IsResizingAxisAreasToFitAnnotationRequired)
            {
                availableRight = v2Width;
                if (availableRight >= 0 && availableCenterHeight > 0)
                {
                    V2.AvailableSize = new Size(availableRight, availableCenterHeight);
                    suggestPerformingLayout = true;
                }
            }
            else
            {
                V2.Margin = new Thickness(0, 0, availableRight - v2Width, 0);
            }

            // The centre width is recomputed only when a side grew with a positive centre height,
            // and the axes are re-lengthened to it.
            if (suggestPerformingLayout)
            {
                availableCenterWidth = availableTotalWidth - availableLeft - availableRight;
                if (availableCenterWidth > 0 && availableCenterHeight > 0)
                {
                    Chart.HandleCoordinateSystemSize(new Size(availableCenterWidth, availableCenterHeight));
                    CoordinatesMapping.AdjustAxisLengths(AllAxes);
                }
                else
                {
                    // A centre that has collapsed to zero or less stops the caller's loop instead
                    // of asking for another pass.
                    suggestPerformingLayout = false;
                }
            }

            Chart.Trace(String.Format("ResizeBasedOnActualSizeOfVerticalAreas: H {0:N0},{1:N0},{2:N0}",
                availableLeft, availableCenterWidth, availableRight));
            Chart.Trace(">>>> Left  Margin: " + V1.Margin);
            Chart.Trace(">>>> Right Margin: " + V2.Margin);

            return suggestPerformingLayout;
        }

        /// <summary>
        /// Same procedure as the vertical resize, for the top (H2) and bottom (H1) heights,
        /// recomputing the centre height when either side grows.
        /// </summary>
        private bool ResizeBasedOnActualSizeOfHorizontalAreas()
        {
            double h1Height = H1.ActualSize.Height;
            double h2Height = H2.ActualSize.Height;

            bool suggestPerformingLayout = false;

            // The top is checked before the bottom, but both are evaluated on every call.
            if (h2Height > availableTop && this.IsResizingAxisAreasToFitAnnotationRequired)
            {
                availableTop = h2Height;
                if (availableCenterWidth > 0 && availableTop >= 0)
                {
                    H2.AvailableSize = new Size(availableCenterWidth, availableTop);
                    suggestPerformingLayout = true;
                }
            }
            else
            {
                // Spare height becomes a top margin on H2 and, below, a bottom margin on H1,
                // moving each panel against the centre.
                H2.Margin = new Thickness(0, availableTop - h2Height, 0, 0);
            }

            if (h1Height > availableBottom && this.IsResizingAxisAreasToFitAnnotationRequired)
            {
                availableBottom = h1Height;
                if (availableCenterWidth > 0 && availableBottom >= 0)
                {
                    H1.AvailableSize = new Size(availableCenterWidth, availableBottom);
                    suggestPerformingLayout = true;
                }
            }
            else
            {
                H1.Margin = new Thickness(0, 0, 0, availableBottom - h1Height);
            }

            if (suggestPerformingLayout)
            {
                availableCenterHeight = availableTotalHeight - availableTop - availableBottom;
                if (availableCenterWidth > 0 && availableCenterHeight > 0)
                {
                    Chart.HandleCoordinateSystemSize(new Size(availableCenterWidth, availableCenterHeight));
                    CoordinatesMapping.AdjustAxisLengths(AllAxes);
                }
                else
                {
                    suggestPerformingLayout = false;
                }
            }

            Chart.Trace(String.Format("ResizeBasedOnActualSizeOfHorizontalAreas: H {0:N0},{1:N0},{2:N0}",
                availableBottom,availableCenterHeight,availableTop));
            Chart.Trace(">>>> Bottom  Margin: " + H1.Margin);
            Chart.Trace(">>>> Top     Margin: " + H2.Margin);

            return suggestPerformingLayout;
        }

        /// <summary>
        /// Shifts the members of the vertical panels down by yOffset and those of the horizontal
        /// panels right by xOffset, so the axis labels line up with the plot next to a top-left
        /// corner element.
        /// </summary>
        internal void UpdateAxisAreasOffset(double xOffset, double yOffset)
        {
            // V1 is assigned together with the other three panels in InitializeChartAreas, so
            // checking it alone guards all four; before that the call does nothing.
            if (V1 != null)
            {
                V1.MembersXOffset = 0;
                V1.MembersYOffset = yOffset;

                V2.MembersXOffset = 0;
                V2.MembersYOffset = yOffset;

                H1.MembersXOffset = xOffset;
                H1.MembersYOffset = 0;

                H2.MembersXOffset = xOffset;
                H2.MembersYOffset = 0;
            }
        }

        /// <summary>
        /// Sets each Y axis's computed range from the first and last value of its default label
        /// coordinates. This runs only for XY and radar charts that have data points; otherwise the
        /// existing ranges stay.
        /// </summary>
        private void AdjustYAxisRange()
        {
            if (Chart is XYChart || Chart is RadarChart)
            {
                if (RootSeries.HasDataPoints())
                {
                    Collection<Axis> annotationAxes = new Collection<Axis>();

                    // Each Y stack panel gets the shared list; any axis the panels place in it is
                    // excluded from both loops below.
                    foreach (CoordinateAxisStackPanel axisStackPanels in new CoordinateAxisStackPanel[] { this.Y1AxisStackPanel, this.Y2AxisStackPanel })
                    {
                        axisStackPanels.AdjustYAxisRangeUsingAnnotationValues(annotationAxes);
                    }


                    // Primary Y axes come first, so each primary's range is set before any
                    // secondary reads its primary's labels.
                    foreach (Axis axis in AllAxes)
                    {
                        if (axis.AxisMapping.IsYAxis && !annotationAxes.Contains(axis) && !axis.IsSecondaryYAxis)
                        {
                            axis.AxisMapping.ComputedMaxValue = null;
                            axis.AxisMapping.ComputedMinValue = null;
                            axis.Chart = Chart;
                            AxisAnnotation axisAnnotation = axis.GetDefaultAxisAnnotation();
                            // The computed range is cleared first, so an axis without a default
                            // annotation or labels keeps null values. With labels 0, 20, …, 100
                            // the range becomes 0 to 100.
                            if (axisAnnotation != null)
                            {
                                Coordinates labelCoordinates = axisAnnotation.ActualLabelCoordinates;
                                IList<Coordinate> coordinates = labelCoordinates.GetCoordinateValues();
                                if (coordinates.Count > 0)
                                {
                                    axis.AxisMapping.ComputedMaxValue = coordinates[coordinates.Count - 1].Value;
                                    axis.AxisMapping.ComputedMinValue = coordinates[0].Value;
                                }
                            }
                        }
                    }

                    // Secondary Y axes with a dimension follow their primary's label count instead
                    // of their own.
                    foreach (Axis axis in AllAxes)
                    {
                        if (axis.AxisMapping.IsYAxis && axis.AxisMapping.Dimension != null && !annotationAxes.Contains(axis) && axis.IsSecondaryYAxis)
                        {
                            axis.AxisMapping.ComputedMaxValue = null;
                            axis.AxisMapping.ComputedMinValue = null;
                            axis.Chart = Chart;

                            AxisAnnotation parentAnnotation = axis.PrimaryYAxis.GetDefaultAxisAnnotation();
                            if (parentAnnotation != null)
                            {
                                Coordinates labelCoordinates = parentAnnotation.ActualLabelCoordinates;
                                IList<Coordinate> coordinates = labelCoordinates.GetCoordinateValues();
                                int count = coordinates.Count;
                                if (count > 0)
                                {
                                    // The secondary's numeric labels are forced to the same count
                                    // as the primary's. With 6 primary labels the secondary gets 6
                                    // values, and its first and last become its range, so the two
                                    // axes have the same number of label positions.
                                    NumericCoordinates defaultCoordinates = axis.GetDefaultAxisAnnotation().LabelCoordinates as NumericCoordinates;
                                    if (defaultCoordinates != null)
                                    {
                                        defaultCoordinates.NumberOfPoints = count;
                                        coordinates = defaultCoordinates.GetCoordinateValues();
                                        axis.AxisMapping.ComputedMaxValue = coordinates[coordinates.Count - 1].Value;
                                        axis.AxisMapping.ComputedMinValue = coordinates[0].Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region ApplyPaddingPercentages

        /// <summary>
        /// Copies padding percentages from a Thickness to every axis mapping. Horizontal mappings
        /// take Left for the minimum and Right for the maximum; vertical ones take Bottom and Top.
        /// Thickness(5, 10, 5, 0) gives a vertical axis 0% minimum padding and 10% maximum padding.
        /// </summary>
        internal void SetCoordinatesPaddingPercentage(Thickness thickness)
        {
            foreach (var axis in AllAxes)
            {
                var axisMapping = axis.AxisMapping;
                // The choice depends on each mapping's own orientation, not on the chart's, so in
                // a horizontal chart the X mappings use Top and Bottom.
                if (axisMapping.IsHorizontal)
                {
                    axisMapping.MaxValuePaddingPercent = thickness.Right;
                    axisMapping.MinValuePaddingPercent = thickness.Left;
                }
                else
                {
                    axisMapping.MaxValuePaddingPercent = thickness.Top;
                    axisMapping.MinValuePaddingPercent = thickness.Bottom;
                }
            }
        }

        #endregion

    }
}
