/*
 * Implements the base WPF chart control, which turns a bound data source into rendered chart
 * areas, legends, popups and mouse-driven highlighting and selection. Property-changed callbacks
 * and the size and visibility handlers all go through ScheduleUpdate. It merges their requests
 * into one dispatcher callback at the widest ChartUpdateLevel, and DoScheduledUpdate then runs a
 * full rebuild, a data-point rebuild or a plain redraw. A full rebuild can preprocess the data
 * source on a BackgroundWorker; requests made during that run are parked and replayed when the
 * worker completes. Rendering needs the template applied, the Loaded event seen and a usable
 * InnerGrid size, so the handlers for those set flags and invalidate again. Mouse input is
 * coalesced through the dispatcher, hit-tested against RootSeries and turned into enter, leave,
 * button, selection and popup behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// ChartBase is the base class for all charts in the framework
    /// </summary>
    public class ChartBase : Control, IAnimationProvider, IDrillable, IThemable, IPalettizable
    {
        #region Animation

        /// <summary>
        /// Raised from backgroundWorker_ProgressChanged with the worker's own arguments, just
        /// before DataSourcePreprocessingProgress takes the new percentage. It therefore fires only
        /// while preprocessing runs on the background worker.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> DataSourcePreprocessingProgressChanged;
        /// <summary>
        /// Raised from transitionManager_TransitionCompleted, so it can fire only after
        /// AfterUpdatingChartVisual has created the transition manager.
        /// </summary>
        public event EventHandler DrillAnimationCompleted;

        #endregion

        #region Private Fields

        /// <summary>
        /// Sentinel meaning automatic margins. It is the InnerMarginsProperty default, and
        /// ActualInnerMargins and GetInnerMarginsCorrectedForLegendSize compare InnerMargins
        /// against it by value, so a user value of double.MaxValue on all four sides is also read
        /// as automatic.
        /// </summary>
        internal static Thickness defaultInnerMargins = new Thickness(double.MaxValue);
        /// <summary>
        /// Desired sizes of the four legend panels as measured by ProcessLegend: left width, top
        /// height, right width and bottom height. ChartControlSizeCorrectedForLegendSize subtracts
        /// them from the control size. It stays zero until a legend with items has been attached.
        /// </summary>
        protected Thickness legendMargins = new Thickness(0);
        internal Effect ShadowEffect = new DropShadowEffect { Direction = 345, Opacity = .4, BlurRadius = 5, ShadowDepth = 3 };
        /// <summary>
        /// Anchor for Shift-click range selection in HandleCLickonDataPoint. It becomes null when a
        /// Ctrl-click unselects the point, so the next Shift-click falls back to plain selection.
        /// </summary>
        DataPoint lastSelectedPoint;
        /// <summary>
        /// Size.Empty until LayoutRoot reports a valid size. ProcessLegend uses it as the measure
        /// constraint for the legend panels, which is why it waits for layoutRootSized.
        /// </summary>
        protected Size layoutRootSize = Size.Empty;
        protected Animator animator;
        internal DataTemplate highlightTemplate;
        /// <summary>
        /// Set by OnApplyTemplate. Together with chartLoaded it must be true before
        /// UpdateSeriesAndChartVisual does any work, and FinishUpdatingChartVisual also requires it
        /// before rendering.
        /// </summary>
        protected bool templateLoaded = false;
        /// <summary>
        /// Set by Chart_Loaded. A full rebuild that runs before the control is loaded does nothing,
        /// which is why Chart_Loaded schedules another one.
        /// </summary>
        protected bool chartLoaded = false;
        protected bool innerGridSized = false;
        protected bool layoutRootSized = false;
        /// <summary>
        /// Result of the last ChartAreasManager.SizeAxisAnnotations call. While it is false,
        /// UpdateSeriesAndChartVisualSecondPart and UpdateAfterCoordinateRangesChanged skip
        /// FinishUpdatingChartVisual, and FinishUpdatingChartVisual itself renders nothing.
        /// </summary>
        protected bool xyAreaResized = false;
        /// <summary>
        /// Cleared at the start of a full rebuild and set once RootSeries.CreateDataPoints has run.
        /// It gates the LayoutCompleted state, axis annotation sizing on resize, legend population
        /// and the main body of FinishUpdatingChartVisual.
        /// </summary>
        protected bool dataPointsCreated = false;
        protected bool enableShadows = true;
        protected bool animationInProgress = false;
        /// <summary>
        /// True from RunWorkerAsync until BackgroundWorkerRunWorkerCompleted. While it is set,
        /// ScheduleUpdate only records requests in delayedUpdateLevel and FinishUpdatingChartVisual
        /// returns at once, so nothing renders from a half-built model.
        /// </summary>
        bool backgroundWorkerActive = false;
        /// <summary>
        /// Captured from the UI thread just before the worker starts and cleared when it completes,
        /// so it is non-null only during background preprocessing.
        /// </summary>
        internal SynchronizationContext SynchronizationContext = null;
        /// <summary>
        /// Receives the animation flags that the build pipeline toggles. ChartInBuildingMode is set
        /// by every ScheduleUpdate and cleared when a build ends or fails. CanAnimate is cleared
        /// before rendering and set again by Chart_LayoutUpdated.
        /// </summary>
        internal AnimationManager AnimationManager = new AnimationManager();
        /// <summary>
        /// Level of the update already queued on the dispatcher, or None when nothing is queued.
        /// ScheduleUpdate queues a new callback only while it is None.
        /// </summary>
        ChartUpdateLevel updateLevel = ChartUpdateLevel.None;
        /// <summary>
        /// Highest level requested while the background worker was active.
        /// ProcessDelayedUpdateScheduling replays it once the worker completes.
        /// </summary>
        ChartUpdateLevel delayedUpdateLevel = ChartUpdateLevel.None;

        // All situations that start an update schedule it over the dispatcher in order
        // to give all changes a chance to batch up into a single invalidation
        enum ChartUpdateLevel
        {
            /// <summary>
            /// Values are compared with &gt; in ScheduleUpdate, so the numerically larger level
            /// wins and covers the work of the smaller ones. A new level must be numbered by how
            /// much it rebuilds.
            /// </summary>
            SeriesAndChartVisual = 3,           // all series invalidated and their data sources rescanned, followed by a mapping change an a redraw
            AfterCoordinateRangesChanged = 2,   // everything from dimension changes onward
            ChartVisual = 1,                    // just like a window redraw, all models unchanged. e.g. visibility or size changes
            None = 0,                           // zero is the value if invalidation is off
        }

        /// <summary>
        /// Reason text for updateLevel and delayedUpdateLevel; it follows whichever request raised
        /// the level. It is passed on to the update methods, and FinishUpdatingChartVisual treats
        /// the reason "Animation" specially.
        /// </summary>
        string updateReason = "";
        string delayedUpdateReason = "";
        /// <summary>
        /// Point and series that were under the mouse at the last hit test. MouseAtPosition
        /// compares against them to raise enter and leave events, HandleMouseLeave reports and
        /// clears them, and UpdateSeriesAndChartVisual clears them before the data points are
        /// rebuilt.
        /// </summary>
        protected DataPoint activeDataPoint = null;
        protected Series activeSeries = null;
        protected Point mousePosition = new Point(0, 0);
        /// <summary>
        /// Starts true so hover highlighting works before the first build.
        /// UpdateSeriesAndChartVisualSecondPart recomputes it from
        /// RootSeries.NeedsDataPointHighlighting.
        /// </summary>
        private bool anySeriesNeedsDataPointHighlighting = true;

        /// <summary>
        /// Loaded in the constructor through the static resource cache. The DefaultDataTemplates
        /// getter reloads it only if it is null.
        /// </summary>
        protected ResourceDictionary defaultDataTemplates;
        protected AxisAnnotationSchemeCollection axisAnnotationList;

        /// <summary>
        /// Top node of the object model tree. ChartState is stored on it, and objectModelNode hangs
        /// below it as the node that the series and axes register under.
        /// </summary>
        ObjectModelNode rootObjectModelNode;
        TransitionManager transitionManager;
        /// <summary>
        /// Latest mouse arguments waiting for HandleMouse. Each new event overwrites them, so only
        /// the newest one is processed.
        /// </summary>
        MouseEventArgs mouseEventArgs;
        /// <summary>
        /// True while a HandleMouse call is queued on the dispatcher, so a burst of mouse events
        /// queues only one callback.
        /// </summary>
        bool isMouseHandlingScheduled;
        internal BackgroundWorker backgroundWorker;
        /// <summary>
        /// Element shown in InnerGrid for a failed build. FinishUpdatingChartVisual removes it on
        /// the next build that has data points.
        /// </summary>
        UIElement exceptionMessageElement;
        internal TextBlock InfoText;
        internal Grid LayoutRoot;
        internal Grid MeasuringGrid;

        /// <summary>
        /// The enter and leave events are raised by MouseAtPosition when the hit-tested object
        /// changes, and by HandleMouseLeave for the last active objects. The constructor subscribes
        /// the chart's own highlight handlers to the data-point pair.
        /// </summary>
        public event EventHandler<SelectedDataPointEventArgs> MouseEnterDataPoint;
        public event EventHandler<SelectedDataPointEventArgs> MouseLeaveDataPoint;
        public event EventHandler<SelectedSeriesEventArgs> MouseEnterSeries;
        public event EventHandler<SelectedSeriesEventArgs> MouseLeaveSeries;
        public event EventHandler<CoordinateSystemPointEventArgs> MouseHoverOverCoordinateSystem;

        /// <summary>
        /// The button events come from MouseButtonDown and MouseButtonUp. The coordinate-system
        /// variants are raised only when both mapped coordinates are non-null. Subscribing to any
        /// left-button event also keeps ToHandleMouseMovements true while the left button is down.
        /// </summary>
        public event EventHandler<CoordinateSystemPointEventArgs> MouseLeftButtonDownOnCoordinateSystem;
        public event EventHandler<SelectedDataPointEventArgs> MouseLeftButtonDownOnDataPoint;
        public event EventHandler<SelectedSeriesEventArgs> MouseLeftButtonDownOnSeries;

        public event EventHandler<CoordinateSystemPointEventArgs> MouseLeftButtonUpOnCoordinateSystem;
        public event EventHandler<SelectedDataPointEventArgs> MouseLeftButtonUpOnDataPoint;
        public event EventHandler<SelectedSeriesEventArgs> MouseLeftButtonUpOnSeries;

        public event EventHandler<CoordinateSystemPointEventArgs> MouseRightButtonDownOnCoordinateSystem;
        public event EventHandler<SelectedDataPointEventArgs> MouseRightButtonDownOnDataPoint;
        public event EventHandler<SelectedSeriesEventArgs> MouseRightButtonDownOnSeries;

        public event EventHandler<CoordinateSystemPointEventArgs> MouseRightButtonUpOnCoordinateSystem;
        public event EventHandler<SelectedDataPointEventArgs> MouseRightButtonUpOnDataPoint;
        public event EventHandler<SelectedSeriesEventArgs> MouseRightButtonUpOnSeries;

        /// <summary>
        /// DataStructureCreated fires right after the data points are built, before layout and
        /// rendering. CustomDrawing fires after the chart areas are rendered, with ChartState set
        /// to CustomDrawing.
        /// </summary>
        public event EventHandler<EventArgs> DataStructureCreated;
        public event EventHandler<EventArgs> CustomDrawing;
        /// <summary>
        /// AnimationCompleted is raised from HandleAnimationOnLoadCompleted. The two selection
        /// events are raised from HandleDataPointSelectionChanged and HandleSeriesSelectionChanged.
        /// </summary>
        public event EventHandler<EventArgs> AnimationCompleted;
        public event EventHandler<SelectedDataPointEventArgs> DataPointSelectionChanged;
        public event EventHandler<SelectedSeriesEventArgs> SeriesSelectionChanged;

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Makes the style keyed by ChartBase the default style. Its template must provide the
        /// named parts that OnApplyTemplate reads; LayoutRoot, TopLeftCorner and InnerGrid are used
        /// without a null check.
        /// </summary>
        static ChartBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChartBase), new FrameworkPropertyMetadata(typeof(ChartBase)));
        }

        /// <summary>
        /// Order matters here. AreaMembersContainer and ChartAreasManager come first because
        /// RootSeries, XAxis, CoordinatesMapping and IsHorizontal all forward to ChartAreasManager.
        /// The object model nodes must exist before ChartState is assigned, since ChartState is
        /// stored on rootObjectModelNode.
        /// </summary>
        public ChartBase()
        {
            // The following hint causes control content to be positioned on 
            // integers rather than fractional values.
            UseLayoutRounding = true;
            MinHeight = 10;
            MinWidth = 10;

            // Full rebuilds preprocess the data source on a BackgroundWorker by default; set this
            // to false to run preprocessing inline on the UI thread.
            ProcessDataSourceInBackgroundThread = true;

            // The EnableAnimation callback runs only when the value changes, so its default of
            // true is copied here by hand.
            AnimationManager.AnimationEnabled = EnableAnimation;
                        
            AreaMembersContainer = new Grid();
            ChartAreasManager = new ChartAreasManager(this);

            rootObjectModelNode = new ObjectModelNode(this);
            objectModelNode = new ObjectModelNode(this);
            // The chart's own node is registered under the root with a null name; series and axes
            // are later added beneath it by name.
            rootObjectModelNode.AddPropertyChild(objectModelNode, null);

            ChartState = BuildState.Loading;

            // Comes from the static cache in LoadFromEmbededResources, so every chart holds the
            // same dictionary instance.
            defaultDataTemplates = GetDefaultDataTemplates();

            axisAnnotationList = GetAxisAnnotationList();

            ChartPalette = new ChartPalette();
            // Any palette property change only schedules a redraw at the ChartVisual level; data
            // sources are not rescanned.
            ChartPalette.PropertyChanged += new PropertyChangedEventHandler(ChartPalette_PropertyChanged);

            // RootSeries is the series group owned by ChartAreasManager. It gets the chart as
            // owner and "Root" as id before any data source reaches it.
            RootSeries.Owner = this;
            RootSeries.InternalySetChart = this;
            RootSeries.Id = "Root";
            // Seeds the root series with the EnableDataPointPopup default, which the property's
            // changed callback would never push.
            RootSeries.EnableDataPointPopup = EnableDataPointPopup;
            RelativeDonutInnerCircleRadius = .25;
            ActualHighlightXCoordinateOnHover = false;
            HighlightDataPointOnHover = true;

            // Size.Empty has negative-infinite width and height, so InnerGridValidSize stays false
            // and nothing renders until InnerGrid_SizeChanged stores a real size.
            InnerGridSize = Size.Empty;
            // Snapshot of SeriesPath at construction. Later SeriesPath changes only schedule a
            // rebuild and do not update this value.
            InternalSeriesPath = SeriesPath;
            // Seeds the thread-safe copy with the property's default of true, since the changed
            // callback runs only on changes.
            DataPointSubsamplingEnabledShadow = DataPointSubsamplingEnabled;
            // The InternalIs3D setter also schedules a ChartVisual update, so a redraw is already
            // queued when construction ends. Invalidations made before that redraw runs only raise
            // its level.
            InternalIs3D = false;

            SizeChanged += new SizeChangedEventHandler(Chart_SizeChanged);
            Loaded += new RoutedEventHandler(Chart_Loaded);

            MouseLeftButtonDown += new MouseButtonEventHandler(Chart_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(Chart_MouseLeftButtonUp);
            MouseRightButtonDown += new MouseButtonEventHandler(Chart_MouseRightButtonDown);
            MouseRightButtonUp += new MouseButtonEventHandler(Chart_MouseRightButtonUp);

            MouseEnterDataPoint += new EventHandler<SelectedDataPointEventArgs>(Chart_MouseEnterDataPoint);
            MouseLeaveDataPoint += new EventHandler<SelectedDataPointEventArgs>(Chart_MouseLeaveDataPoint);
            // LayoutUpdated marks the build as complete once data points exist; see
            // Chart_LayoutUpdated.
            LayoutUpdated += Chart_LayoutUpdated;
            // The legend exists from the start but is collapsed. LegendVisible switches its
            // visibility, and ProcessLegend attaches it to a panel.
            Legend = new Legend();
            Legend.Margin = new Thickness(5);
            Legend.Visibility = Visibility.Collapsed;

            ObjectModelNode.AddPropertyChild(RootSeries.ObjectModelNode, "RootSeries");
            ObjectModelNode.AddPropertyChild(XAxis.ObjectModelNode, "XAxis");
            // Adding or removing points here sets their Selected flag through
            // SelectedDataPoints_CollectionChanged. HandleDataPointSelectionChanged keeps the
            // collection matching the flags.
            SelectedDataPoints = new ObservableCollection<DataPoint>();
            SelectedDataPoints.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedDataPoints_CollectionChanged);

            // Binds InternalVisibility to this control's Visibility so that becoming visible runs
            // the size handling again.
            SetupInternalVisibility();
        }

        void ChartPalette_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateChartVisual("Palette changed");
        }

        /// <summary>
        /// Detaches the size, collection-changed and LayoutUpdated handlers, disposes the palette
        /// and detaches RootSeries from its data sources. Removing a newly created delegate works
        /// because delegates compare equal when they share target and method.
        /// </summary>
        public void Dispose()
        {
            if (LayoutRoot != null)
            {
                LayoutRoot.SizeChanged -= new SizeChangedEventHandler(LayoutRoot_SizeChanged);
            }
            SizeChanged -= new SizeChangedEventHandler(Chart_SizeChanged);

            if (InnerGrid != null)
            {
                InnerGrid.SizeChanged -= new SizeChangedEventHandler(InnerGrid_SizeChanged);
            }

            if (SelectedDataPoints != null)
            {
                SelectedDataPoints.CollectionChanged -= new NotifyCollectionChangedEventHandler(SelectedDataPoints_CollectionChanged);
            }

            if (ChartPalette != null)
            {
                ChartPalette.Dispose();
            }

            RootSeries.DetachDataSources();

            LayoutUpdated -= Chart_LayoutUpdated;
        }

        ObjectModelNode objectModelNode;
        internal ObjectModelNode ObjectModelNode
        {
            get { return objectModelNode; }
        }

        #endregion

        #region Size

        void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            HandleNewControlSize(e.NewSize);
        }

        /// <summary>
        /// Takes the padding off the reported size and clamps at zero: a 400x300 control with
        /// padding 10 on every side gives a 380x280 MainGrid and ChartControlSize. Both dimensions
        /// must be positive for anything to happen; a full rebuild is then scheduled and the
        /// control is clipped to its unpadded bounds.
        /// </summary>
        void HandleNewControlSize(Size newSize)
        {
            if (newSize.Width > 0 && newSize.Height > 0)
            {
                // MainGrid is a template part, so it is null until the template is applied;
                // ChartControlSize is still recorded in that case.
                Grid mainGrid = GetTemplateChild("MainGrid") as Grid;
                double realWidth = System.Math.Max(0, newSize.Width - Padding.Left - Padding.Right);
                double realHeight = System.Math.Max(0, newSize.Height - Padding.Top - Padding.Bottom);
                if (mainGrid != null)
                {
                    mainGrid.Width = realWidth;
                    mainGrid.Height = realHeight;
                }
                ChartControlSize = new Size(
                    realWidth,
                    realHeight);
                // A resize schedules the widest level, so data sources are rescanned as well as
                // redrawn.
                InvalidateSeriesAndChartVisual(String.Format("Chart_SizeChanged: ({0:N0},{1:N0})", newSize.Width, newSize.Height));
                Clip = new RectangleGeometry() { Rect = new Rect(0, 0, newSize.Width, newSize.Height) };
            }

            // When the size is reset to 0 hide the popup.
            if (newSize.Width == 0 && newSize.Height == 0)
            {
                if (ChartPopup != null)
                {
                    ChartPopup.Hide();
                }
            }
        }


        /// <summary>
        /// Responds to the LayoutUpdated event which comes at the very end off all the layout passes
        /// after all the measure/arrange code has settled down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Chart_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs after every layout pass. Once data points exist, it marks the build
            // LayoutCompleted and allows animation again, undoing the CanAnimate = false set in
            // FinishUpdatingChartVisual.
            if (dataPointsCreated)
            {
                ChartState = BuildState.LayoutCompleted;
                AnimationManager.CanAnimate = true;
            }
        }

        public override void OnApplyTemplate()
        {
            // Reads the template parts and wires their events. InfoText, ChartPopup, PopupParent,
            // MeasuringGrid and the stacks may be missing, but LayoutRoot, TopLeftCorner and
            // InnerGrid are dereferenced directly.
            TraceEnter("Applying Template");
            base.OnApplyTemplate();
            Licensing.VerifyLicense(this);

            InfoText = this.GetTemplateChild("InfoText") as TextBlock;

            LayoutRoot = this.GetTemplateChild("LayoutRoot") as Grid;
            LayoutRoot.SizeChanged += new SizeChangedEventHandler(LayoutRoot_SizeChanged);
            LayoutRoot.UseLayoutRounding = true;
            // AreaMembersContainer, created in the constructor, now joins the visual tree under
            // LayoutRoot.
            LayoutRoot.Children.Add(AreaMembersContainer);

            ChartPopup = this.GetTemplateChild("ChartPopup") as DashboardPopup;
            PopupParent = this.GetTemplateChild("PopupParent") as Grid;
            TopLeftCorner = this.GetTemplateChild("TopLeftCorner") as Rectangle;
            TopLeftCorner.SizeChanged += new SizeChangedEventHandler(TopLeftCorner_SizeChanged);
            MeasuringGrid = this.GetTemplateChild("MeasuringGrid") as Grid;
            InnerGrid = this.GetTemplateChild("InnerGrid") as Grid;
            InnerGrid.UseLayoutRounding = true;
            // InnerGrid's size defines the coordinate system; its SizeChanged handler feeds
            // CoordinatesMapping.
            InnerGrid.SizeChanged += new SizeChangedEventHandler(InnerGrid_SizeChanged);
            InnerGrid.MouseEnter += new MouseEventHandler(InnerGrid_MouseEnter);
            InnerGrid.MouseLeave += new MouseEventHandler(InnerGrid_MouseLeave);
            // These InnerGrid mouse handlers drive hover, popups and the main chart area
            // notifications. The button handlers on the control itself drive clicks and selection.
            InnerGrid.MouseMove += new MouseEventHandler(InnerGrid_MouseMove);
            InnerGrid.MouseLeftButtonDown += new MouseButtonEventHandler(InnerGrid_MouseLeftButtonDown);
            InnerGrid.MouseLeftButtonUp += new MouseButtonEventHandler(InnerGrid_MouseLeftButtonUp);
            InnerGrid.MouseRightButtonDown += new MouseButtonEventHandler(InnerGrid_MouseRightButtonDown);
            InnerGrid.MouseRightButtonUp += new MouseButtonEventHandler(InnerGrid_MouseRightButtonUp);

            // Pushes orientation and the 3D flag into the mapping now that the template parts
            // exist; IsHorizontal itself comes from ChartAreasManager.
            CoordinatesMapping.IsHorizontal = IsHorizontal;
            CoordinatesMapping.Is3D = InternalIs3D;

            ChartAreasManager.TopStack = this.GetTemplateChild("TopStack") as StackPanel;
            ChartAreasManager.BottomStack = this.GetTemplateChild("BottomStack") as StackPanel;
            ChartAreasManager.LeftStack = this.GetTemplateChild("LeftStack") as StackPanel;
            ChartAreasManager.RightStack = this.GetTemplateChild("RightStack") as StackPanel;

            ChartAreasManager.TopSpacer = this.GetTemplateChild("TopSpacer") as Rectangle;
            ChartAreasManager.LeftSpacer = this.GetTemplateChild("LeftSpacer") as Rectangle;
            ChartAreasManager.BottomSpacer = this.GetTemplateChild("BottomSpacer") as Rectangle;
            ChartAreasManager.RightSpacer = this.GetTemplateChild("RightSpacer") as Rectangle;

            // For pie charts, the legend stacks stretch along their whole side instead of keeping
            // the template's alignment.
            if (this is PieChart)
            {
                ChartAreasManager.TopStack.HorizontalAlignment = HorizontalAlignment.Stretch;
                ChartAreasManager.BottomStack.HorizontalAlignment = HorizontalAlignment.Stretch;
                ChartAreasManager.LeftStack.VerticalAlignment = VerticalAlignment.Stretch;
                ChartAreasManager.RightStack.VerticalAlignment = VerticalAlignment.Stretch;
            }

            // UpdateSeriesAndChartVisual returns early until both this flag and chartLoaded are
            // set, so whichever of OnApplyTemplate and Chart_Loaded comes second triggers the
            // first real build.
            templateLoaded = true;

            // We might already have everything except the template in place
            InvalidateSeriesAndChartVisual("OnApplyTemplate()");

            TraceExit("Applying Template");
        }

        internal Size TopLeftCornerSize { get; private set; }
        /// <summary>
        /// TopLeftCorner's size is kept in TopLeftCornerSize and becomes the axis areas' offset
        /// through ChartAreasManager.UpdateAxisAreasOffset.
        /// </summary>
        void TopLeftCorner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TopLeftCornerSize = e.NewSize;
            ChartAreasManager.UpdateAxisAreasOffset(e.NewSize.Width, e.NewSize.Height);
        }

        internal ChartAreasManager ChartAreasManager { get; set; }

        internal StackPanel LeftLegendsPanel
        {
            get { return ChartAreasManager.LeftLegendsPanel; }
        }

        internal StackPanel RightLegendsPanel
        {
            get { return ChartAreasManager.RightLegendsPanel; }
        }

        internal StackPanel TopLegendsPanel
        {
            get { return ChartAreasManager.TopLegendsPanel; }
        }

        internal StackPanel BottomLegendsPanel
        {
            get { return ChartAreasManager.BottomLegendsPanel; }
        }

        internal Grid PopupParent { get; set; }

        #endregion

        #region Visibility

        // We bind to the CLR visibility property internally to get notified of visibility changes

        Binding internalVisibilityBinding;
        /// <summary>
        /// The callback fires for Visibility changes made by any route, including styles or the
        /// base property. The new Visibility property's setter does not see those changes.
        /// </summary>
        internal static readonly DependencyProperty InternalVisibilityProperty = DependencyProperty.Register("InternalVisibility", typeof(Visibility), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnInternalVisibilityChanged)));

        void SetupInternalVisibility()
        {
            internalVisibilityBinding = new Binding("Visibility");
            internalVisibilityBinding.Source = this;
            SetBinding(InternalVisibilityProperty, internalVisibilityBinding);
        }

        internal Visibility InternalVisibility
        {
            get { return (Visibility)GetValue(InternalVisibilityProperty); }
            set { SetValue(InternalVisibilityProperty, value); }
        }

        static void OnInternalVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.HandleVisibilityChange((Visibility)e.NewValue == Visibility.Visible);
        }

        /// <summary>
        /// Only becoming visible matters. While the control is hidden, UpdateChartVisual and
        /// FinishUpdatingChartVisual skip their work. Showing it replays size handling with the
        /// current actual size, which schedules a full rebuild when both dimensions are positive.
        /// </summary>
        void HandleVisibilityChange(bool visible)
        {
            if (visible)
            {
                HandleNewControlSize(new Size(ActualWidth, ActualHeight));
            }
        }

        #endregion

        #region Loading

        void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(Chart_Loaded); // In case we are attached and deattached		

            TraceEnter("Loading");
            // chartLoaded never goes back to false, so unloading and re-attaching does not block
            // later rebuilds.
            chartLoaded = true;
            InvalidateSeriesAndChartVisual("Loading");
            TraceExit("Loading");

            // Theme and effective palette are resolved after the first rebuild has been scheduled.
            // Any redraw that the palette update requests merges into that pending rebuild.
            Theming.UpdateTheme(this);
            Palette.UpdateEffectivePalette(this);

            nameCache = Name;
        }

        #endregion

        #region Measuring

        // Called when LayoutRoot size changes.

        void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // LayoutRoot's size is recorded only when Utils.IsValidActualSize accepts it.
            // layoutRootSized then lets ProcessLegend measure legends against that size.
            if (Utils.IsValidActualSize(LayoutRoot))
            {

                TraceEnter("LayoutRoot_SizeChanged = " + e.NewSize);
                layoutRootSize = e.NewSize;
                layoutRootSized = true;
                TraceExit("LayoutRoot_SizeChanged");
            }
        }

        // Called when InnerGrid size changes. This is the inner chart area size.

        void InnerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new size is applied only when both dimensions exceed 2 and it differs from the
            // stored InnerGridSize: 2x500 is ignored, and a repeated 300x200 does nothing. An
            // accepted size updates the mapping and schedules a redraw only, without rescanning
            // data.
            string message = "InnerGrid_SizeChanged = " + e.PreviousSize + " --> " + e.NewSize;
            TraceEnter(message);

            innerGridSized = false;
            if (Utils.IsValidActualSize(InnerGrid))
            {
                if (e.NewSize.Width > 2)
                    if (e.NewSize.Height > 2) // Stop Divide-by-zero
                        if (InnerGridSize != e.NewSize)
                        {
                            HandleCoordinateSystemSize(e.NewSize);

                            InvalidateChartVisual(message);
                        }
            }

            TraceExit(message);
        }

        /// <summary>
        /// Stores the coordinate-system size in InnerGridSize and in the mapping; axis annotations
        /// are resized only once data points exist. For XY charts the clip extends 100 pixels past
        /// the end of the value axis. A vertical 300x200 area is clipped to 300x300, and a
        /// horizontal one to 400x200.
        /// </summary>
        internal void HandleCoordinateSystemSize(Size coordinateSystemSize)
        {
            InnerGridSize = coordinateSystemSize;
            CoordinatesMapping.Width = coordinateSystemSize.Width;
            CoordinatesMapping.Height = coordinateSystemSize.Height;

            if (dataPointsCreated)
            {
                // This result decides whether FinishUpdatingChartVisual may render.
                xyAreaResized = ChartAreasManager.SizeAxisAnnotations();
            }

            if (this is XYChart)
            {
                RectangleGeometry clip = new RectangleGeometry();
                if (IsHorizontal)
                {
                    clip.Rect = new Rect(0, 0, coordinateSystemSize.Width + 100, coordinateSystemSize.Height); // Add extra space to prevent glare clipping
                }
                else
                {
                    clip.Rect = new Rect(0, 0, coordinateSystemSize.Width, coordinateSystemSize.Height + 100);
                }

                if (InnerGrid != null)
                {
                    InnerGrid.Clip = clip;
                }
            }
        }

        #endregion

        #region Series path

        // The XPath used to select the data sequences to display

        public string SeriesPath
        {
            // Registered under the name "SeriesValue". Any change schedules a full rebuild, but
            // InternalSeriesPath keeps its constructor value.
            get { return (string)GetValue(SeriesValueProperty); }
            set { SetValue(SeriesValueProperty, value); }
        }
        public static readonly DependencyProperty SeriesValueProperty = DependencyProperty.Register("SeriesValue", typeof(string), typeof(ChartBase), new PropertyMetadata(null, new PropertyChangedCallback(OnSeriesValueChanged)));

        static void OnSeriesValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.InvalidateSeriesAndChartVisual("SeriesValue changed");
        }

        #endregion

        #region XPath

        // The path to an element containing the data sequences to display

        public string XPath
        {
            // Forwarded to RootSeries.XPath before the full rebuild is scheduled, so the rebuild
            // sees the new path.
            get { return (string)GetValue(XPathProperty); }
            set { SetValue(XPathProperty, value); }
        }
        public static readonly DependencyProperty XPathProperty = DependencyProperty.Register("XPath", typeof(string), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnXPathChanged)));

        static void OnXPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.RootSeries.XPath = (string)e.NewValue;
            chart.InvalidateSeriesAndChartVisual("OnXPathChanged");
        }

        #endregion

        #region Donut hole

        // Radius of hole as a proportion of the total radius. outside radius determined by other factors

        internal double RelativeDonutInnerCircleRadius
        {
            // A value of .25 makes the hole's radius a quarter of the total radius. Changing it
            // schedules no update.
            get { return (double)GetValue(RelativeDonutInnerCircleRadiusProperty); }
            set { SetValue(RelativeDonutInnerCircleRadiusProperty, value); }
        }
        public static readonly DependencyProperty RelativeDonutInnerCircleRadiusProperty = DependencyProperty.Register("RelativeDonutInnerCircleRadius", typeof(double), typeof(ChartBase), new PropertyMetadata(.25, new PropertyChangedCallback(OnRelativeDonutInnerCircleRadiusChanged)));

        static void OnRelativeDonutInnerCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Do nothing - there is no need to re-render
        }

        // Radius of outer circle as a proportion of the total radius.

        internal double RelativeDonutOuterCircleRadius
        {
            // Pushed into CoordinatesMapping.RelativeOuterCircleRadius only on change, without
            // scheduling a redraw. The callback never runs for the .9 default, so that default is
            // never pushed.
            get { return (double)GetValue(RelativeDonutOuterCircleRadiusProperty); }
            set { SetValue(RelativeDonutOuterCircleRadiusProperty, value); }
        }
        public static readonly DependencyProperty RelativeDonutOuterCircleRadiusProperty = DependencyProperty.Register("RelativeDonutOuterCircleRadius", typeof(double), typeof(ChartBase), new PropertyMetadata(.9, new PropertyChangedCallback(OnRelativeDonutOuterCircleRadiusChanged)));

        static void OnRelativeDonutOuterCircleRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.CoordinatesMapping.RelativeOuterCircleRadius = (double)e.NewValue;
        }

        #endregion

        #region Data Source

        // The main data source, this is where you bind data
        public object DataSource
        {
            // Setting this routes the value through InternalDataSource. When
            // AnimateOnDataSourceChange is set and the value is non-null, an animation of
            // AnimationDuration is appended as well.
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnDataSourceChanged)));

        static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.InternalDataSource = e.NewValue;

            // Animate on Data Source changes if the property has been set.
            if ((chart.AnimateOnDataSourceChange) && (chart.InternalDataSource != null))
            {
                chart.AnimationManager.AppendAnimator(chart, chart.AnimationDuration);
            }
        }

        // Generate a string from a data source, for display in TraceOut
        internal static string ToString(object dataSource)
        {
            // Builds a short label from the type name plus, for collections, the count. An int[5]
            // gives "{Int32[][5]}", a string gives "{String}" and null gives "{null}".
            if (dataSource == null)
                return "{null}";
            string result = "{" + dataSource.GetType().Name;
            if (dataSource is ICollection)
            {
                result += "[" + (dataSource as ICollection).Count + "]}";
            }
            else
                result += "}";
            return result;
        }

        internal String InternalSeriesPath { get; private set; }

        internal object InternalDataSource
        {
            // Once transitionManager exists, new data sources go through it so drill transitions
            // can run. It is created after the first render with a non-null source; before that,
            // SetDataSource hands the value straight to RootSeries.
            get { return internalDataSource; }
            set
            {
                internalDataSource = value;
                if (transitionManager != null)
                {
                    transitionManager.DataSource = internalDataSource;
                }
                else
                {
                    SetDataSource(internalDataSource);
                }
            }
        }

        internal void SetDataSource(object newDataSource)
        {
            // Writes the backing field directly, so calling this does not go back through the
            // transition manager.
            internalDataSource = newDataSource;
            RootSeries.DataSource = newDataSource;
        }

        object internalDataSource;

        // Number from 1 to 100 indicating how many data points have been processed for building the object model. Use this as a binding target for progress indicator

        public int DataSourcePreprocessingProgress
        {
            // Updated on the UI thread from the worker's progress reports; the changed callback
            // does nothing else.
            get { return (int)GetValue(DataSourcePreprocessingProgressProperty); }
            set { SetValue(DataSourcePreprocessingProgressProperty, value); }
        }
        public static readonly DependencyProperty DataSourcePreprocessingProgressProperty = DependencyProperty.Register("DataSourcePreprocessingProgress", typeof(int), typeof(ChartBase), new PropertyMetadata(0, new PropertyChangedCallback(OnDataSourcePreprocessingProgressChanged)));

        static void OnDataSourcePreprocessingProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        #endregion

        #region Margins

        // Leave value unset for auto-margins
        public Thickness InnerMargins
        {
            // Left at the sentinel default, the margins are computed as fractions of the size; any
            // other value is used as given. Each change schedules a full rebuild.
            get { return (Thickness)GetValue(InnerMarginsProperty); }
            set { SetValue(InnerMarginsProperty, value); }
        }
        public static readonly DependencyProperty InnerMarginsProperty = DependencyProperty.Register("InnerMargins", typeof(Thickness), typeof(ChartBase), new PropertyMetadata(defaultInnerMargins, new PropertyChangedCallback(OnInnerMarginsChanged)));

        static void OnInnerMarginsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;

            chart.InvalidateSeriesAndChartVisual("InnerMargins changed");
        }
		
        #endregion
		
        #region LegendDock

        public Dock LegendDock
        {
            // Selects the panel that AttachLegend places the legend in; Top and Bottom also force
            // a single horizontal row. Changes only redraw.
            get { return (Dock)GetValue(LegendDockProperty); }
            set { SetValue(LegendDockProperty, value); }
        }
        public static readonly DependencyProperty LegendDockProperty = DependencyProperty.Register("LegendDock", typeof(Dock), typeof(ChartBase), new PropertyMetadata(Dock.Right, new PropertyChangedCallback(OnLegendDockChanged)));

        static void OnLegendDockChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.InvalidateChartVisual("LegendDock changed");
        }

        #endregion

        #region Legend

        public Legend Legend
        {
            // Replacing the legend schedules nothing by itself; the new instance is used at the
            // next redraw.
            get { return (Legend)GetValue(LegendProperty); }
            set { SetValue(LegendProperty, value); }
        }
        public static readonly DependencyProperty LegendProperty = DependencyProperty.Register("Legend", typeof(Legend), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnLegendChanged)));

        static void OnLegendChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        #endregion

        #region LegendVisible

        public bool LegendVisible
        {
            // Setting this also sets Legend.Visibility. ProcessLegend treats the legend as visible
            // when either is on, so setting Legend.Visibility directly has the same effect.
            get { return (bool)GetValue(LegendVisibleProperty); }
            set { SetValue(LegendVisibleProperty, value); }
        }
        public static readonly DependencyProperty LegendVisibleProperty = DependencyProperty.Register("LegendVisible", typeof(bool), typeof(ChartBase), new PropertyMetadata(false, new PropertyChangedCallback(OnLegendVisibleChanged)));

        static void OnLegendVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;

            chart.Legend.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
            chart.InvalidateChartVisual("Legend visibility changed");
        }

        #endregion

        #region GlareCoverVisible

        public bool GlareCoverVisible
        {
            get { return (bool)GetValue(GlareCoverVisibleProperty); }
            set { SetValue(GlareCoverVisibleProperty, value); }
        }
        public static readonly DependencyProperty GlareCoverVisibleProperty = DependencyProperty.Register("GlareCoverVisible", typeof(bool), typeof(ChartBase), new PropertyMetadata((bool)false, new PropertyChangedCallback(OnGlareCoverVisibleChanged)));

        static void OnGlareCoverVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            if (!(chart is PieChart))
            {
                // Pie charts ignore this except for the redraw. Turning it on creates a fresh
                // "Glare" overlay through OverlayTypeConverter and adds it to RootSeries.Overlays;
                // turning it off removes the instance created last. Callbacks run only on real
                // changes, so on and off always alternate.
                if ((bool)e.NewValue)
                {
                    // Create it on demand
                    chart.glareOverlay = new OverlayTypeConverter().ConvertFrom("Glare") as Overlay;
                    if (chart.glareOverlay != null)
                    {
                        chart.RootSeries.Overlays.Add(chart.glareOverlay);
                    }
                }
                else
                {
                    chart.RootSeries.Overlays.Remove(chart.glareOverlay);
                }
            }
            chart.InvalidateChartVisual("Glare Visibility Changed");
        }

        Overlay glareOverlay;

        #endregion

        #region LegendItemCollectionProperty

        public LegendItemCollection LegendItemCollection
        {
            // CreateLegendItems rebuilds it as a new collection on every FinishUpdatingChartVisual
            // that has data points.
            get { return (LegendItemCollection)GetValue(LegendItemCollectionProperty); }
            set { SetValue(LegendItemCollectionProperty, value); }
        }
        public static readonly DependencyProperty LegendItemCollectionProperty = DependencyProperty.Register("LegendItemCollection", typeof(LegendItemCollection), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnLegendItemCollectionChanged)));

        static void OnLegendItemCollectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        #endregion

        #region RootSeries
        public CompositeSeries SeriesHierarchyRoot
        {
            // Public view of the internal RootSeries owned by ChartAreasManager.
            get { return RootSeries; }
        }
        #endregion

        #region ChartPalette
        /// <summary>
        /// Created in the constructor. Its PropertyChanged event triggers a redraw, and Dispose
        /// disposes it.
        /// </summary>
        public ChartPalette ChartPalette { get; internal set; }
        #endregion

        #region SelectionVisualHint

        public SelectionVisualHint SelectionVisualHint
        {
            get { return (SelectionVisualHint)GetValue(SelectionVisualHintProperty); }

            set { SetValue(SelectionVisualHintProperty, value); }
        }
        public static readonly DependencyProperty SelectionVisualHintProperty = DependencyProperty.Register("SelectionVisualHint", typeof(SelectionVisualHint), typeof(ChartBase), new PropertyMetadata(SelectionVisualHint.DashedLine, new PropertyChangedCallback(OnSelectionVisualHintChanged)));

        static void OnSelectionVisualHintChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Forwarded to RootSeries only on change; this callback never pushes the DashedLine
            // default.
            chart.RootSeries.SelectionVisualHint = (SelectionVisualHint)e.NewValue;
        }

        #endregion SelectionVisualHint

        #region Palette
        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }
        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register("Palette", typeof(Palette), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnPaletteChanged)));

        static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Recomputes the effective palette through Palette.UpdateEffectivePalette, which
            // Chart_Loaded also calls.
            ChartBase chart = (ChartBase)o;
            Palette.UpdateEffectivePalette(chart);
        }
        #endregion

        #region EffectivePalette
        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }
        public static readonly DependencyProperty EffectivePaletteProperty = DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(ChartBase), new PropertyMetadata(new PropertyChangedCallback(OnEffectivePaletteChanged)));

        static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // The effective palette becomes the data-point palette. If data points exist the
            // legend is rebuilt at once, and a redraw is scheduled.
            chart.ChartPalette.DataPointsPalette = (Palette)e.NewValue;
            chart.PopulateLegend();
            chart.InvalidateChartVisual("Effective palette changed");
        }
        #endregion

        #region Appearance

        public ChartAppearance Appearance
        {
            get { return (ChartAppearance)GetValue(AppearanceProperty); }

            set { SetValue(AppearanceProperty, value); }
        }

        public static readonly DependencyProperty AppearanceProperty =
            DependencyProperty.Register("Appearance",
                typeof(ChartAppearance),
                typeof(ChartBase),
                new PropertyMetadata(new PropertyChangedCallback(OnAppearanceChanged)));

        static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Passed into ChartPalette, then a redraw is scheduled. Any redraw that the palette's
            // own PropertyChanged requests merges into the same pending update.
            chart.ChartPalette.Appearance = (ChartAppearance)e.NewValue;
            chart.InvalidateChartVisual("Appearance changed");
        }
        #endregion Appearance

        #region DataPointSubsamplingEnabled

        public bool DataPointSubsamplingEnabled
        {
            get { return (bool)GetValue(DataPointSubsamplingEnabledProperty); }
            set { SetValue(DataPointSubsamplingEnabledProperty, value); }
        }
        public static readonly DependencyProperty DataPointSubsamplingEnabledProperty = DependencyProperty.Register("DataPointSubsamplingEnabled", typeof(bool), typeof(ChartBase), new PropertyMetadata(true, new PropertyChangedCallback(OnDataPointSubsamplingEnabledChanged)));

        static void OnDataPointSubsamplingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            chart.DataPointSubsamplingEnabledShadow = (bool)e.NewValue;
        }

        // This is a shadow property caches the value of DataPointSubsamplingEnabled safely on another thread
        // The main thread can't touch the DP on the background thread

        internal bool DataPointSubsamplingEnabledShadow { get; set; }
        #endregion Data Point Sub-sampling

        #region Series Animation
        public ObservableCollection<AnimationTiming> SeriesAnimationTimings
        {
            get { return RootSeries.SubSeriesAnimationTimings; }
        }
        #endregion Series Animation

        #region Custom Drawing
        public CustomDrawingCanvas CustomDrawingCanvas
        {
            get { return RootSeries.CustomDrawingCanvas; }
        }
        #endregion

        #region Root Series
        public SeriesCollection DataSeries
        {
            // DataSeries and Overlays are RootSeries' own collections; setting them replaces the
            // root's collections.
            get { return RootSeries.SubSeries; } set { RootSeries.SubSeries = value; }
        }
        public OverlayCollection Overlays
        {
            get { return RootSeries.Overlays; }
            set { RootSeries.Overlays = value; }
        }

        /// <summary>
        /// Combined with anySeriesNeedsDataPointHighlighting in ActualHighlightDataPointOnHover, so
        /// hover highlighting runs only when this is on and some series needs it.
        /// </summary>
        public bool HighlightDataPointOnHover { get; set; }
        private bool ActualHighlightDataPointOnHover { get { return (HighlightDataPointOnHover && anySeriesNeedsDataPointHighlighting); } }

        public bool EnableDataPointSelectionOnMouseClick
        {
            // These chart-wide switches are stored on RootSeries. Clicks consult each series'
            // ActualEnable values instead.
            get { return RootSeries.EnableDataPointSelectionOnMouseClick; }
            set { RootSeries.EnableDataPointSelectionOnMouseClick = value; }
        }

        public bool EnableSeriesSelectionOnMouseClick
        {
            get { return RootSeries.EnableSeriesSelectionOnMouseClick; }
            set { RootSeries.EnableSeriesSelectionOnMouseClick = value; }
        }

        /// <summary>
        /// The private setter keeps the instance fixed after construction, so the CollectionChanged
        /// subscription stays attached to the live collection.
        /// </summary>
        public ObservableCollection<DataPoint> SelectedDataPoints { get; private set; }
        #endregion Root Series

        #region Data Source

        /// <summary>
        /// Read at the start of each full rebuild, so a change applies from the next rebuild on.
        /// </summary>
        public bool ProcessDataSourceInBackgroundThread { get; set; }
        public bool WaitingForEndUpdate { get; private set; }
        /// <summary>
        /// Suspends rendering: while the flag is set, FinishUpdatingChartVisual returns early and
        /// Animate defers its animation. Calls do not nest; one EndUpdate ends any number of
        /// BeginUpdate calls.
        /// </summary>
        public void BeginUpdate()
        {
            WaitingForEndUpdate = true;
        }

        public void EndUpdate()
        {
            // Does nothing without a preceding BeginUpdate. Otherwise it schedules a full rebuild
            // and then runs any deferred animation with the last duration passed to Animate.
            if (WaitingForEndUpdate)
            {
                WaitingForEndUpdate = false;
                InvalidateSeriesAndChartVisual("EndUpdate Invoked");
                // If animation was scheduled, do it now.
                if(animationWaitingForEndUpdate)
                {
                    animationWaitingForEndUpdate = false;
                    Animate(animationWaitingForEndUpdateDuration);
                }
            }
        }

        public RunWorkerCompletedEventHandler backgroundWorker_RunWorkerCompleted { get; set; }

        #endregion

        #region Axis Properties

        /// <summary>
        /// Off by default, set in the constructor. When on, HandleCoordinateHighlight highlights
        /// the x value under the mouse and HandleMouseLeave resets it. Subclasses may override it.
        /// </summary>
        virtual internal bool ActualHighlightXCoordinateOnHover { get; set; }

        internal bool IsHorizontal
        {
            get
            {
                // Orientation lives on ChartAreasManager; OnApplyTemplate copies it into
                // CoordinatesMapping.
                return ChartAreasManager.IsHorizontal;
            }
        }

        #endregion

        #region Data Point highlighting

        internal DataTemplate ActualHighlightTemplate
        {
            get
            {
                // Resolved from the "HighlightRectangle" resource and kept. If the dictionary has
                // no such template it stays null, and the lookup repeats on the next read.
                if (highlightTemplate == null)
                {
                    highlightTemplate = DefaultDataTemplates["HighlightRectangle"] as DataTemplate;
                }
                return highlightTemplate;
            }
        }

        #endregion

        #region Colors and labels

        void CreateLegendItems(Legend legend)
        {
            // A new collection is built from the series tree on each call and assigned, so
            // bindings to LegendItemCollection see a property change every time.
            LegendItemCollection lic = new LegendItemCollection();
            RootSeries.PopulateLegendItemCollection(lic, legend);
            LegendItemCollection = lic;
        }

        internal BuildState ChartState
        {
            // The build state is held on rootObjectModelNode, so it can be used only after the
            // constructor has created that node.
            get { return rootObjectModelNode.BuildState; }
            set { rootObjectModelNode.BuildState = value; }
        }

        bool is3D;
        internal bool InternalIs3D
        {
            get { return is3D; }
            // Every set pushes the flag into the mapping and schedules a redraw, even when the
            // value is unchanged. FinishUpdatingChartVisual copies the flag into the mapping again
            // before rendering.
            set { is3D = value; CoordinatesMapping.Is3D = is3D; InvalidateChartVisual("OnIs3DChanged"); }
        }

        /// <summary>
        /// Set by HandleNewControlSize to the control size minus Padding.
        /// </summary>
        internal Size ChartControlSize { get; private set; }

        internal Size ChartControlSizeCorrectedForLegendSize
        {
            // Subtracts the measured legend margins and clamps at zero. A 400x300 size with a
            // 120-pixel right legend and nothing else gives 280x300; a legend wider than the chart
            // gives width 0.
            get { return new Size(Math.Max(0, ChartControlSize.Width - legendMargins.Left - legendMargins.Right), Math.Max(0, ChartControlSize.Height - legendMargins.Bottom - legendMargins.Top)); }
        }

        /// <summary>
        /// Root of Series Hierarchy.
        /// </summary>
        internal SeriesGroup RootSeries
        {
            get { return ChartAreasManager.RootSeries; }
        }

        internal Canvas HighlightCanvas
        {
            get { return RootSeries.HighlightCanvas; }
        }

        #endregion

        #region Shadows

        public bool EnableShadows
        {
            get { return (bool)GetValue(EnableShadowsProperty); }
            set { SetValue(EnableShadowsProperty, value); }
        }
        public static readonly DependencyProperty EnableShadowsProperty = DependencyProperty.Register("EnableShadows", typeof(bool), typeof(ChartBase), new PropertyMetadata(true, new PropertyChangedCallback(OnEnableShadowsChanged)));

        static void OnEnableShadowsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Forwarded to RootSeries, then redrawn; this callback never pushes the default of
            // true.
            chart.RootSeries.EnableShadows = (bool)e.NewValue;
            chart.InvalidateChartVisual("EnableShadows");
        }

        #endregion

        #region Event Handlers

        private void SelectedDataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps each point's Selected flag in line with membership. Added points are marked
            // selected; removed points are unmarked unless they also appear among the new items.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DataPoint dp in e.NewItems)
                {
                    dp.Selected = true;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DataPoint dp in e.OldItems)
                {
                    if ((e.NewItems == null) || !(e.NewItems.Contains(dp)))
                    {
                        dp.Selected = false;
                    }
                }
            }
        }

        bool leftMouseButtonDown = false;
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
        }

        /// <summary>
        /// The constructor subscribes this handler and the enter handler to the chart's own
        /// MouseLeaveDataPoint and MouseEnterDataPoint. They toggle DynamicHighlighted when
        /// ActualHighlightDataPointOnHover holds, and because they are subscribed, both events
        /// always have a listener.
        /// </summary>
        private void Chart_MouseLeaveDataPoint(object sender, SelectedDataPointEventArgs e)
        {
            if ((ActualHighlightDataPointOnHover) && (e.DataPointContext.DataPoint != null) && !(this is RadarChart))
            {
                e.DataPointContext.DataPoint.DynamicHighlighted = false;
            }
        }

        /// <summary>
        /// Responder for the MouseEnterDataPoint.  
        /// Highlights the DataPoint that is tagged as DataPoint.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chart_MouseEnterDataPoint(object sender, SelectedDataPointEventArgs e)
        {
            //The Radar Chart has its own logic for mouse over animation on axis lines therefore in this scenario this event should not be registered
            if ((ActualHighlightDataPointOnHover) && (e.DataPointContext.DataPoint != null) && !(this is RadarChart))
            {
                e.DataPointContext.DataPoint.DynamicHighlighted = true;
            }
        }

        private void Chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Left-button presses and releases on the control go to the shared handlers with left
            // set to true.
            MouseButtonDown(sender, e, true);
        }

        private void Chart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseButtonUp(sender, e, true);
        }

        private void Chart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-button events are also marked handled, so they stop bubbling past the chart.
            MouseButtonDown(sender, e, false);
            e.Handled = true;
        }

        private void Chart_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseButtonUp(sender, e, false);
            e.Handled = true;
        }

        /// <summary>
        /// Positions are relative to CenterCanvas. The hit test writes into locals that hide the
        /// activeDataPoint and activeSeries fields, so a click does not disturb hover tracking. The
        /// order is x highlight, coordinate-system event, selection for left clicks, series event,
        /// then data-point event, so handlers already see the new selection.
        /// </summary>
        private void MouseButtonDown(object sender, MouseButtonEventArgs e, bool left)
        {
            if (!ToHandleMouseMovements())
            {
                return;
            }
            Point mousePoint = e.GetPosition(CenterCanvas);
            DataPoint activeDataPoint = null;
            Series activeSeries = null;
            HandleCoordinateHighlight(e);
            object xValue = CoordinatesMapping.XCoordinate(mousePoint);
            object yValue = CoordinatesMapping.YCoordinate(mousePoint);
            // The coordinate-system event fires only when both mapped values are non-null.
            if(xValue != null && yValue != null)
            {
                if (left && MouseLeftButtonDownOnCoordinateSystem != null)
                {
                    MouseLeftButtonDownOnCoordinateSystem(this, new CoordinateSystemPointEventArgs(xValue, yValue, mousePoint));
                }
                else if(!left && MouseRightButtonDownOnCoordinateSystem != null)
                {
                    MouseRightButtonDownOnCoordinateSystem(this, new CoordinateSystemPointEventArgs(xValue, yValue, mousePoint));
                }
            }
            // Hit test against the whole series tree; either result may be null.
            RootSeries.GetActiveObjects(mousePoint, ref activeSeries, ref activeDataPoint);
            if (activeDataPoint != null)
            {
                if (left)
                {
                    // Selection follows the clicked point's series settings, not the chart-wide
                    // property, and point selection is handled before series selection.
                    if (activeDataPoint.Series.ActualEnableDataPointSelectionOnMouseClick)
                    {
                        HandleCLickonDataPoint(activeDataPoint);
                    }
                    if (activeDataPoint.Series.ActualEnableSeriesSelectionOnMouseClick)
                    {
                        HandleCLickonSeries(activeDataPoint);
                    }
                }
            }
            if (activeSeries != null)
            {
                if (left && MouseLeftButtonDownOnSeries != null)
                {
                    MouseLeftButtonDownOnSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                } else if (!left && MouseRightButtonDownOnSeries != null) {
                    MouseRightButtonDownOnSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                }
            }
            if (activeDataPoint != null)
            {
                if (left && MouseLeftButtonDownOnDataPoint != null)
                {
                    MouseLeftButtonDownOnDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }
                else if (!left && MouseRightButtonDownOnDataPoint != null)
                {
                    MouseRightButtonDownOnDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }
            }
        }

        /// <summary>
        /// Works like MouseButtonDown but with no x highlighting and no selection, and the
        /// data-point event is raised before the series event.
        /// </summary>
        private void MouseButtonUp(object sender, MouseButtonEventArgs e, bool left)
        {
            if (!ToHandleMouseMovements())
            {
                return;
            }
            Point mousePoint = e.GetPosition(CenterCanvas);
            DataPoint activeDataPoint = null;
            Series activeSeries = null;
            object xValue = CoordinatesMapping.XCoordinate(mousePoint);
            object yValue = CoordinatesMapping.YCoordinate(mousePoint);
            if (xValue != null && yValue != null)
            {
                if (left && MouseLeftButtonUpOnCoordinateSystem != null)
                {
                    MouseLeftButtonUpOnCoordinateSystem(this, new CoordinateSystemPointEventArgs(xValue, yValue, mousePoint));
                }
                if(!left && MouseRightButtonUpOnCoordinateSystem != null)
                {
                    MouseRightButtonUpOnCoordinateSystem(this, new CoordinateSystemPointEventArgs(xValue, yValue, mousePoint));
                }
            }
            RootSeries.GetActiveObjects(mousePoint, ref activeSeries, ref activeDataPoint);
            if (activeDataPoint != null)
            {
                if (left && MouseLeftButtonUpOnDataPoint != null)
                {
                    MouseLeftButtonUpOnDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }
                else if (!left && MouseRightButtonUpOnDataPoint != null)
                {
                    MouseRightButtonUpOnDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }
            }
            if (activeSeries != null)
            {
                if (left && MouseLeftButtonUpOnSeries != null)
                {
                    MouseLeftButtonUpOnSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                }
                else if (!left && MouseRightButtonUpOnSeries != null)
                {
                    MouseRightButtonUpOnSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                }
            }
        }

        /// <summary>
        /// Set only by the InnerGrid left-button handlers; ShowPopup and ToHandleMouseMovements
        /// read it.
        /// </summary>
        internal bool LeftMouseButtonDown
        {
            get
            {
                return leftMouseButtonDown;
            }

            private set
            {
                leftMouseButtonDown = value;
            }
        }

        private void InnerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The main chart area is told first and the popup is shown again; the chart's own hit
            // testing waits for the dispatcher.
            ChartAreasManager.MainChartArea.OnMouseEnter(e.GetPosition(InnerGrid));
            ShowPopup();


            ScheduleMouseHandler(e,MouseActionKind.MouseEnter);
        }

        /// <summary>
        /// Responses to the event which is fired when the mouse moves within the inner grid
        /// In order to prevent UI from being frozen down for long period of time the animation will run first if applicable.
        /// </summary>
        private void InnerGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Positions are relative to InnerGrid. Moves outside the mapped area reach neither the
            // main chart area nor the scheduler.
            Point mousePosition = e.GetPosition(InnerGrid);

            if (MousePositionInsideMainChartArea(mousePosition))
            {
                ChartAreasManager.MainChartArea.OnMouseMove(e.GetPosition(InnerGrid));
                ScheduleMouseHandler(e, MouseActionKind.MouseMove);
            }
        }

        private void InnerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the popup, notifies the area and queues the leave, so HandleMouseLeave raises
            // leave events for the last active objects.
            HidePopup();
            ChartAreasManager.MainChartArea.OnMouseLeave(e.GetPosition(InnerGrid));

            ScheduleMouseHandler(e, MouseActionKind.MouseLeave);
        }

        private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is set first so ShowPopup and ToHandleMouseMovements see the drag.
            // Capturing the mouse makes the matching button-up arrive at InnerGrid even if the
            // button is released outside it.
            LeftMouseButtonDown = true;
            HidePopup();
            InnerGrid.CaptureMouse();
            HidePopup();
            ChartAreasManager.MainChartArea.OnMouseLeftButtonDown(e.GetPosition(InnerGrid));
        }

        /// <summary>
        /// Event handler for mouse left button up for chart.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InnerGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drag flag is cleared and capture released before ShowPopup, which would
            // otherwise hide the popup at once.
            LeftMouseButtonDown = false;
            InnerGrid.ReleaseMouseCapture();
            ShowPopup();
            ChartAreasManager.MainChartArea.OnMouseLeftButtonUp(e.GetPosition(InnerGrid));
        }

        private void InnerGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(ChartPopup != null)
            {
                // A right-button press hides the popup immediately instead of through Hide.
                ChartPopup.HideNow();
            }
            ChartAreasManager.MainChartArea.OnMouseRightButtonDown(e.GetPosition(InnerGrid));
        }

        private void InnerGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowPopup();
            ChartAreasManager.MainChartArea.OnMouseRightButtonUp(e.GetPosition(InnerGrid));
        }

        #endregion

        #region Event handles helper
        /// <summary>
        /// Test whether or not the location of mouse is inside a valid main chart area
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool MousePositionInsideMainChartArea(Point position)
        {
            // The bounds are inclusive: with a 300-wide mapping, X = 0 and X = 300 are inside and
            // 300.5 is not.
            return 0 <= position.X && position.X <= CoordinatesMapping.Width && 0 <= position.Y && position.Y <= CoordinatesMapping.Height;
        }

        /// <summary>
        /// schedule the mouse handler to run later over the dispatcher to allow the main thread (UI thread) to complete the animation
        /// before sending the mouse event information.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="mouseActionKind"></param>
        private void ScheduleMouseHandler(MouseEventArgs e, MouseActionKind mouseActionKind)
        {
            // Coalesces mouse events: each call stores the latest arguments and kind, but only the
            // first one queues HandleMouse. If a move and then a leave arrive before it runs, only
            // the leave is handled. An enter overtaken by a move is handled as a move, and its
            // MouseAtPosition raises the enter events anyway.
            this.mouseEventArgs = e;
            this.mouseActionKind = mouseActionKind;
            if (isMouseHandlingScheduled)
            {
                return;
            }

            isMouseHandlingScheduled = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                HandleMouse();
            }));
        }

        /// <summary>
        /// Dispatch the mouse events based on the mouse action kind
        /// </summary>
        private void HandleMouse()
        {
            // The flag is cleared first, so events arriving from here on queue a new call; the
            // kind is reset to MouseInactive afterwards.
            isMouseHandlingScheduled = false;
            switch (mouseActionKind)
            {
                case MouseActionKind.MouseEnter:
                    HandleMouseEnter(mouseEventArgs);
                    break;
                case MouseActionKind.MouseLeave:
                    HandleMouseLeave(mouseEventArgs);
                    break;
                case MouseActionKind.MouseMove:
                    HandleMouseMove(mouseEventArgs);
                    break;
                case MouseActionKind.MouseInactive:
                default:
                    break;
            }
            
            this.mouseActionKind = MouseActionKind.MouseInactive;
        }

        private void HandleMouseEnter(MouseEventArgs e)
        {
            // base.OnMouseEnter is called even when movement is not handled. Exceptions from hit
            // testing are caught and ignored.
            base.OnMouseEnter(e);
            if (!ToHandleMouseMovements())
            {
                return;
            }
            try
            {
                MouseAtPosition(e.GetPosition(CenterCanvas), e);
            }
            catch (Exception ex)
            {
                ex.GetType();
            }
        }

        private void HandleMouseLeave(MouseEventArgs e)
        {
            try
            {
                // Passing null as both ends of the x range resets the highlight. Leave events then
                // report the last active objects, and those are cleared so the next hit starts
                // fresh.
                if (ActualHighlightXCoordinateOnHover && !(this is RadarChart))
                {
                    RootSeries.HighlightXYChartRange(XAxis.AxisMapping, null, null);
                }
                //Provide an event that represent the last active point is left
                if (activeDataPoint != null && MouseLeaveDataPoint != null)
                {
                    MouseLeaveDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }

                //Provide an event that represent the last active series is left
                if (activeSeries != null && this.MouseLeaveSeries != null)
                {
                    MouseLeaveSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                }

                activeDataPoint = null;
                activeSeries = null;
                if (EnableDataPointPopup)// If mouse leaves hide popup
                {
                    HideDataPointPopup();
                }
            }
            catch (Exception ex)
            {
                ex.GetType();
            }
        }

        private void HandleMouseMove(MouseEventArgs e)
        {
            if (!ToHandleMouseMovements())
            {
                return;
            }
            // Moves that start on a ResizableScrollBar are ignored, so dragging a scroll bar does
            // not hover or highlight points.
            if (e.OriginalSource is ComponentArt.Win.DataVisualization.Common.ResizableScrollBar)
            {
                return;
            }

            try
            {
                Point mousePoint = e.GetPosition(CenterCanvas);
                // The position relative to CenterCanvas is checked inclusively against the mapping
                // size. Inside it, the x highlight updates, the hover event reports the mapped x
                // and y (either may be null), and hit testing runs.
                if (0 <= mousePoint.X && mousePoint.X <= CoordinatesMapping.Width && 0 <= mousePoint.Y && mousePoint.Y <= CoordinatesMapping.Height)
                {
                    HandleCoordinateHighlight(e);

                    // Report mouse hover over the coordinate system
                    object x = CoordinatesMapping.XCoordinate(mousePoint);
                    object y = CoordinatesMapping.YCoordinate(mousePoint);
                    if (MouseHoverOverCoordinateSystem != null)
                    {
                        MouseHoverOverCoordinateSystem(this, new CoordinateSystemPointEventArgs(x, y, mousePoint));
                    }

                    MouseAtPosition(mousePoint, e);
                }
            }
            catch (Exception ex)
            {
                ex.GetType();
            }

        }
        
        /// <summary>
        /// Determine whether to handle the mouse events
        /// </summary>
        /// <returns></returns>
        private bool ToHandleMouseMovements()
        {
            // With no left-button drag the result is true. During a drag it checks the
            // subscriptions and settings that use mouse data. Since the constructor subscribes
            // MouseEnterDataPoint and MouseLeaveDataPoint, those two terms are non-null and the
            // result is true then too.
            return !LeftMouseButtonDown || MouseLeftButtonDownOnCoordinateSystem != null ||
                    MouseLeftButtonDownOnDataPoint != null || MouseLeftButtonDownOnSeries != null ||
                    MouseLeftButtonUpOnCoordinateSystem != null || MouseLeftButtonUpOnDataPoint != null ||
                    MouseLeftButtonUpOnSeries != null || DataPointSelectionChanged != null || SeriesSelectionChanged != null ||
                    EnableDataPointPopup || EnableDataPointSelectionOnMouseClick || EnableSeriesSelectionOnMouseClick || ActualHighlightDataPointOnHover
                    || MouseEnterDataPoint != null || MouseLeaveDataPoint != null;
        }

        /// <summary>
        /// This method uses Mouse position to figure out which ChartPoint is closest and 
        /// shows tooltip as well as tracks the last selected point and series for mouse leave events.
        /// </summary>
        /// <param name="position">The mouse position for which picking should happen.</param>
        /// <param name="e"></param>
        private void MouseAtPosition(Point position, MouseEventArgs e)
        {
            // Hit testing runs only strictly inside CenterCanvas; if its Width or Height is unset
            // (NaN), every comparison fails and nothing is hit. Leave events for the old objects
            // come first, then the fields are updated, then enter events follow. Moving from point
            // A to point B in the same series raises leave A and enter B, with no series events.
            if (!ToHandleMouseMovements())
            {
                return;
            }
            DataPoint p = null;
            Series s = null;

            if (0 < position.X && position.X < CenterCanvas.Width && 0 < position.Y && position.Y < CenterCanvas.Height)
            {
                RootSeries.GetActiveObjects(position, ref s, ref p);
            }

            bool pointChanged = p != activeDataPoint;
            bool seriesChanged = s != activeSeries;

            if (activeSeries != null) //No point to send an event if there isn't even an active series
            {
                if (pointChanged && activeDataPoint != null && MouseLeaveDataPoint != null)
                {
                    MouseLeaveDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
                }
                if (seriesChanged && MouseLeaveSeries != null)
                {
                    MouseLeaveSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
                }
            }
            activeDataPoint = p;
            activeSeries = s;
            if (seriesChanged && activeSeries != null && MouseEnterSeries != null)
            {
                MouseEnterSeries(this, new SelectedSeriesEventArgs(activeSeries, e));
            }
            if (pointChanged && activeDataPoint != null && MouseEnterDataPoint != null)
            {
                MouseEnterDataPoint(this, new SelectedDataPointEventArgs(activeDataPoint, e));
            }

            // With popups enabled, a hit shows the popup at the mouse position converted from
            // CenterCanvas to PopupParent coordinates, and a miss hides it.
            if (EnableDataPointPopup)
            {
                if ((p != null))
                {
                    GeneralTransform transformFromHere = CenterCanvas.TransformToVisual(PopupParent);
                    Point posOnParent = transformFromHere.Transform(position);

                    RenderDataPointPopup(p, posOnParent);
                }
                else
                {
                    HideDataPointPopup();
                }
            }
        }

        /// <summary>
        /// Hides the DataPointPopup.
        /// </summary>
        private void HideDataPointPopup()
        {
            if(ChartPopup != null)
            {
                ChartPopup.Hide();
                ChartPopup.Tag = null;
            }
        }

        /// <summary>
        /// Hide all the popups currently shown on the chart immediately:
        /// the chart popup and every popup within the InnerGrid.
        /// </summary>
        internal void HideAllPopupsNow()
        {
            // Immediately hides the chart popup and every DashboardPopup child of InnerGrid, which
            // is where CreatePopup puts popups.
            int index = 0;
            if (ChartPopup != null)
            {
                ChartPopup.HideNow();
            }
            foreach (UIElement subElement in InnerGrid.Children)
            {
                if (subElement is DashboardPopup)
                {
                    (subElement as DashboardPopup).HideNow();
                    index++;
                }
            }
        }

        private void HandleCoordinateHighlight(MouseEventArgs e)
        {
            // Skipped for radar charts, for charts without a CenterCanvas, and when
            // ActualHighlightXCoordinateOnHover is off. On horizontal charts the value axis runs
            // along device X, so the mouse X is checked against the Y mapping and the mouse Y
            // becomes the x value. A NaN logical value gives null, and the same value is passed as
            // both range ends.
            if (this is RadarChart)
            {
                return;
            }

            if (CenterCanvas == null || !ActualHighlightXCoordinateOnHover)
                return;
            Point mousePoint = e.GetPosition(CenterCanvas);
            Object xValue = null;
            if (IsHorizontal)
            {
                double temPoint = CoordinatesMapping.YAxisMapping.Device2Logical(mousePoint.X);
                if (double.IsNaN(temPoint))
                {
                    xValue = null;
                }
                else
                {
                    xValue = CoordinatesMapping.XAxisMapping.Device2Data(mousePoint.Y);
                }
            }
            else
            {
                double temPoint = CoordinatesMapping.YAxisMapping.Device2Logical(mousePoint.Y);
                if (double.IsNaN(temPoint))
                {
                    xValue = null;
                }
                else
                {
                    xValue = CoordinatesMapping.XAxisMapping.Device2Data(mousePoint.X);
                }
            }
            RootSeries.HighlightXYChartRange(XAxis.AxisMapping, xValue, xValue);
        }

        internal void HandleDataPointSelectionChanged(DataPoint dataPoint, MouseEventArgs e)
        {
            // The Contains checks keep each point in SelectedDataPoints at most once. Adding a
            // point makes SelectedDataPoints_CollectionChanged set Selected to true on a point
            // that is already selected. The event fires on every call, whether the collection
            // changed or not.
            if (dataPoint.Selected)
            {
                if (!SelectedDataPoints.Contains(dataPoint))
                {
                    SelectedDataPoints.Add(dataPoint);
                }
            }
            else
            {
                if (SelectedDataPoints.Contains(dataPoint))
                {
                    SelectedDataPoints.Remove(dataPoint);
                }
            }

            if (DataPointSelectionChanged != null)
            {
                DataPointSelectionChanged(this, new SelectedDataPointEventArgs(dataPoint, e));
            }
        }

        internal void HandleSeriesSelectionChanged(Series series, MouseEventArgs e)
        {
            if (SeriesSelectionChanged != null)
            {
                SeriesSelectionChanged(this, new SelectedSeriesEventArgs(series, e));
            }
        }

        /// <summary>
        /// Handles a click on a data point:
        /// ctrl = toggle the selection of the given point
        /// shift = select the range from the last selected point in the same series
        /// otherwise = select only the given point in its series
        /// </summary>
        /// <param name="dataPoint"></param>
        private void HandleCLickonDataPoint(DataPoint dataPoint)
        {
            // The modifier checks use equality, so Ctrl+Shift matches neither branch and acts as a
            // plain click. A Shift range is inclusive over the series' DataPoints indexes: with
            // anchor 2, clicking 5 selects 2, 3, 4 and 5 and leaves other selected points as they
            // are. Shift with no anchor, or an anchor in another series, falls through to plain
            // selection.
            if (dataPoint == null)
            {
                RootSeries.SelectAllPoints(false);
                lastSelectedPoint = null;
                return;
            }
            bool controlPressed = (Keyboard.Modifiers == ModifierKeys.Control);
            bool shiftPressed = (Keyboard.Modifiers == ModifierKeys.Shift);
            if (controlPressed) // Toggle
            {
                bool state = !dataPoint.Selected;
                dataPoint.Selected = state;
                Trace("Ctrl pressed - " + (state ? "select " : "unselect ") + dataPoint.X.ToString());

                // After a Ctrl-click unselects the point the anchor becomes null, so a following
                // Shift-click selects only its own point.
                if (!dataPoint.Selected)
                    dataPoint = null;
            }
            else if (shiftPressed && lastSelectedPoint != null && dataPoint.Series == lastSelectedPoint.Series)
            {
                int a = dataPoint.Index;
                int b = lastSelectedPoint.Index;
                for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
                {
                    dataPoint.Series.DataPoints[i].Selected = true;
                }
                Trace("Shift pressed - interval " + a.ToString() + " - " + b.ToString());
            }
            else // De-select all others
            {
                dataPoint.Series.SelectAllPoints(false);
                dataPoint.Selected = true;
                Trace("Standard DataPoint Selection: " + dataPoint.X.ToString());
            }
            lastSelectedPoint = dataPoint;
        }

        private void HandleCLickonSeries(DataPoint dataPoint)
        {
            if (dataPoint == null)
            {
                RootSeries.SelectAllSeries(false);
                lastSelectedPoint = null;
                return;
            }
            // Ctrl toggles only this series; a plain click unselects every series under RootSeries
            // and selects this one. As with points, the modifier check is exact.
            bool controlPressed = (Keyboard.Modifiers == ModifierKeys.Control);
            Series s = dataPoint.Series;
            if (controlPressed) // Toggle
            {
                bool state = !s.Selected;
                s.Selected = state;
            }
            else // De-select all others
            {
                RootSeries.SelectAllSeries(false);
                s.Selected = true;
            }
        }
        #endregion

        #region Chart kind

        internal ChartKind ChartKind { get; set; }
        #endregion

        #region Axis Properties

        public Axis XAxis
        {
            // XAxis and YAxis live on ChartAreasManager; MakeSureThereIsGlobalYAxis may replace
            // YAxis during builds.
            get
            {
                return ChartAreasManager.XAxis;
            }
            set
            {
                ChartAreasManager.XAxis = value;
            }
        }
        public Axis YAxis
        {
            get
            {
                return ChartAreasManager.YAxis;
            }
            set
            {
                ChartAreasManager.YAxis = value;
            }
        }
        internal Thickness ActualInnerMargins
        {
            get
            {
                // Automatic margins are 10% of InnerGrid's meaningful size on each side, so a
                // 500x300 grid gives 50, 30, 50, 30. The overridable margin fractions are not used
                // here.
                if (InnerMargins == defaultInnerMargins)
                {
                    Size innerGridSize = Utils.MeaningFulSize(InnerGrid);
                    return new Thickness(.1 * innerGridSize.Width, .1 * innerGridSize.Height, .1 * innerGridSize.Width, .1 * innerGridSize.Height);
                }
                return InnerMargins;
            }
        }

        /// <summary>
        /// Fractions of ChartControlSize used for automatic margins in
        /// GetInnerMarginsCorrectedForLegendSize; subclasses override them to reshape the default
        /// plot area.
        /// </summary>
        virtual internal double LeftMarginFraction
        {
            get
            {
                return .1;
            }
        }

        virtual internal double TopMarginFraction
        {
            get
            {
                return .1;
            }
        }

        virtual internal double RightMarginFraction
        {
            get
            {
                return .1;
            }
        }

        virtual internal double BottomMarginFraction
        {
            get
            {
                return .1;
            }
        }

        internal Thickness GetInnerMarginsCorrectedForLegendSize()
        {
            // Automatic margins come from ChartControlSize and the fractions; then each side loses
            // the legend docked there, clamped at zero and rounded. A 400x300 control gives 40,
            // 30, 40, 30. A 60-pixel right legend makes the right side max(0, 40 - 60) = 0, and a
            // 12.4-pixel top legend leaves round(17.6) = 18 on top.
            Size size = ChartControlSize;
            double rightLegendWidth, leftLegendWidth, topLegendHeight, bottomLegendHeight;

            rightLegendWidth = LegendPanelSize(RightLegendsPanel).Width;
            leftLegendWidth = LegendPanelSize(LeftLegendsPanel).Width;
            topLegendHeight = LegendPanelSize(TopLegendsPanel).Height;
            bottomLegendHeight = LegendPanelSize(BottomLegendsPanel).Height;

            Thickness innerMargins;
            if (InnerMargins != defaultInnerMargins)
            {
                innerMargins = InnerMargins;
            }
            else
            {
                innerMargins = new Thickness(LeftMarginFraction * size.Width, TopMarginFraction * size.Height,
                    RightMarginFraction * size.Width, BottomMarginFraction * size.Height);
            }
            // Adjust for Legend size
            double top = innerMargins.Top;
            double left = innerMargins.Left;
            double right = innerMargins.Right;
            double bottom = innerMargins.Bottom;
            right = Math.Max(0, right - rightLegendWidth);
            left = Math.Max(0, left - leftLegendWidth);
            top = Math.Max(0, top - topLegendHeight);
            bottom = Math.Max(0, bottom - bottomLegendHeight);

            right = Math.Round(right);
            left = Math.Round(left);
            top = Math.Round(top);
            bottom = Math.Round(bottom);
            return new Thickness(left, top, right, bottom);
        }

        private Size LegendPanelSize(Panel panel)
        {
            // Any exception while reading the panel, such as a missing panel, counts as an empty
            // size.
            try
            {
                return panel.DesiredSize;
            }
            catch
            {
                return new Size(0, 0);
            }
        }

        #endregion

        #region ScheduleUpdate

        void MakeSureThereIsGlobalYAxis()
        {
            // Pie charts keep whatever YAxis they have. When the series need a global axis, one is
            // created only if none exists, and it is registered under "YAxis". Otherwise YAxis
            // becomes the first axis in AllAxes that is not XAxis, or null when there is none.
            if (this is PieChart) return; // Pie chart is special

            if (RootSeries.NeedsGlobalYAxis())
            {
                if (YAxis == null)
                {
                    Trace("Created global y-axis");
                    YAxis = new Axis();
                    YAxis.IsSecondaryYAxis = false;
                    ObjectModelNode.AddPropertyChild(YAxis.ObjectModelNode, "YAxis");
                }
            }
            else
            {
                YAxis = null;
                AxisCollection axes = ChartAreasManager.AllAxes;
                foreach (Axis a in axes)
                {
                    if (a != XAxis)
                    {
                        YAxis = a;
                        Trace("Global y-axis taken from series");
                        break;
                    }
                }
            }
        }

        internal void InvalidateSeriesAndChartVisual(string reason)
        {
            // Widest level: rescans every series' data source, rebuilds the data points and
            // redraws.
            ScheduleUpdate(ChartUpdateLevel.SeriesAndChartVisual, reason);
        }

        /// <summary>
        /// Rebuilds the data points and redraws without rescanning data sources.
        /// </summary>
        internal void InvalidateCoordinateRanges(string reason) { ScheduleUpdate(ChartUpdateLevel.AfterCoordinateRangesChanged, reason); }

        internal void InvalidateChartVisual(string reason)
        {
            // Redraw only: the object model is prepared again, but the existing data points are
            // kept.
            ScheduleUpdate(ChartUpdateLevel.ChartVisual, reason);
        }

        private void ScheduleUpdate(ChartUpdateLevel level, string reason)
        {
            // Marks the chart as building on every request, even ones that are merged or parked.
            // While the background worker runs, requests only raise delayedUpdateLevel and its
            // reason. Otherwise the first request queues DoScheduledUpdate, and later ones before
            // it runs only raise updateLevel. ChartVisual("Palette changed") followed by
            // SeriesAndChartVisual("Loading") runs one full rebuild reported as "Loading"; the
            // reverse order keeps the full rebuild with its first reason.
            AnimationManager.ChartInBuildingMode = true;
            if (backgroundWorkerActive)
            {
                if (level > delayedUpdateLevel)
                {
                    Trace("~~~ " + level + " invalidated(" + reason + ") - upgrade update from " + updateLevel + " to " + level);
                    delayedUpdateLevel = level;
                    delayedUpdateReason = reason;
                }
                return;
            }

            // The data-point popup is hidden on every request that is not parked.
            HideDataPointPopup();

            if (updateLevel == ChartUpdateLevel.None)
            {
                updateLevel = level;
                Trace("### " + level + " invalidated(" + reason + ")" + " - update scheduled ");

                // The reason  we have to even set this is because we are using a batch update scheme. That is, if we are invalidated
                // multiple times we don't want to update multiple times. So we schedule ourselves as on update to happen later
                // using the Dispatcher. But if multiple invalidations with different reasons happen between the scheduling and the
                // actual update, we want the "worst" reason to be shown to indicate the level of rebuild that is being done.
                updateReason = reason;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DoScheduledUpdate();
                }));
            }
            else
            {
                if (level > updateLevel)
                {
                    Trace("~~~ " + level + " invalidated(" + reason + ") - upgrade update from " + updateLevel + " to " + level);
                    updateLevel = level;
                    updateReason = reason;
                }
                else
                {
                    Trace("~~~ " + level + " invalidated(" + reason + ") - update already scheduled for " + updateLevel);
                }
            }
        }

        private void ProcessDelayedUpdateScheduling()
        {
            // Replays the parked request through ScheduleUpdate and clears it. Callers clear
            // backgroundWorkerActive first; otherwise the request would be parked again.
            if (delayedUpdateLevel != ChartUpdateLevel.None)
            {
                ScheduleUpdate(delayedUpdateLevel, delayedUpdateReason);
            }
            delayedUpdateLevel = ChartUpdateLevel.None;
            delayedUpdateReason = "";
        }

        internal void DoScheduledUpdate()
        {
            // If the worker is still running, the pending level is handed back to ScheduleUpdate,
            // which parks it as a delayed request; updateLevel is left as it is.
            if (backgroundWorkerActive)
            {
                ScheduleUpdate(updateLevel, updateReason);
                return;
            }

            if (updateLevel != ChartUpdateLevel.None)
                TraceEnter("### Update" + updateLevel + "(" + updateReason + ")" + " - invoked ");
            // Invalidations made while one of these runs see a non-None updateLevel. They only
            // raise it, and are then cleared below instead of queueing another pass.
            switch (updateLevel)
            {
                case ChartUpdateLevel.SeriesAndChartVisual:
                    UpdateSeriesAndChartVisual(updateReason);
                    break;
                case ChartUpdateLevel.AfterCoordinateRangesChanged:
                    UpdateAfterCoordinateRangesChanged(updateReason);
                    break;
                case ChartUpdateLevel.ChartVisual:
                    UpdateChartVisual(updateReason);
                    break;
            }
            if (updateLevel != ChartUpdateLevel.None)
                TraceExit("### Update" + updateLevel + "(" + updateReason + ")" + " - end ");

            updateLevel = ChartUpdateLevel.None;
            updateReason = "";
        }

        #endregion

        #region Internal Flowchart

        internal void UpdateSeriesAndChartVisual(string reason)
        {
            // Does nothing until the template is applied, the control is loaded, every series has
            // a data source and an x axis exists. Otherwise it drops hover state and rebuilds the
            // axes. It then preprocesses the data source either on a new BackgroundWorker or
            // inline, followed by the second part.
            if ((!chartLoaded) || (!templateLoaded) || (!RootSeries.EachSeriesHasDataSource()) || (XAxis == null))
            {
                Trace("UpdateSeriesAndChartVisual(" + reason + ") - nothing to do");
                return;
            }

            TraceEnter("UpdateSeriesAndChartVisual(" + reason + ")");
            CoordinatesMapping.PieRadiusReduction = 0;
            activeDataPoint = null;
            activeSeries = null;

            ChartState = BuildState.CreatingDataTree;
            RootSeries.RestoreDynamicParents(); // Choose the correct parent in case SubSeries are in SubSeries
            // Cleared here so the layout, legend and rendering paths wait for the new data points.
            this.dataPointsCreated = false;

            MakeSureThereIsGlobalYAxis();

            AxisCollection axes = ChartAreasManager.AllAxes;
            // Each axis is reset before axes with the same name are merged, so the merged axes
            // start from fresh state.
            foreach (Axis axis in axes)
            {
                axis.Initialize();
            }
            axes.CombineSameNameAxes();

            if (ProcessDataSourceInBackgroundThread)
            {
                // BackgroundWorker raises ProgressChanged and RunWorkerCompleted through the
                // synchronization context current at RunWorkerAsync. On the UI thread, those
                // handlers may therefore touch the control. A new worker is created for each
                // rebuild.
                SynchronizationContext = SynchronizationContext.Current;
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorkerDoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerRunWorkerCompleted);
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;

                backgroundWorker.WorkerReportsProgress = true;
                Trace(">>>>>>>>>>>>>>>>> Going Background >>>>>>>>>>>>>>>>>>>>>>>");
                // Set before starting the worker, so requests made from now on are parked.
                backgroundWorkerActive = true;
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                RootSeries.PreprocessDataSource();
                UpdateSeriesAndChartVisualSecondPart();
            }

        }

        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (DataSourcePreprocessingProgressChanged != null)
            {
                DataSourcePreprocessingProgressChanged(this, e);
            }
            // Runs on the UI thread, so the dependency property can be set here.
            DataSourcePreprocessingProgress = e.ProgressPercentage;
        }

        void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            this.TraceEnter("Background Work");
            // Runs on a thread-pool thread, where preprocessing must not read dependency
            // properties; values such as DataPointSubsamplingEnabledShadow are kept as plain
            // copies for this.
            RootSeries.PreprocessDataSource();
            this.TraceExit("Background Work");
        }

        void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the worker state first so ProcessDelayedUpdateScheduling can queue requests
            // normally. On error, building mode ends, the exception goes to
            // CreateExceptionTraceInControl and the second part is skipped, so dataPointsCreated
            // stays false.
            this.SynchronizationContext = null;
            this.backgroundWorkerActive = false;
            if (e.Error != null)
            {
                this.AnimationManager.ChartInBuildingMode = false;
                CreateExceptionTraceInControl(e.Error);
                this.ProcessDelayedUpdateScheduling();
                return;
            }
            Trace("<<<<<<<<<<<<<<<<< Returning from Background <<<<<<<<<<<<<<");
            this.UpdateSeriesAndChartVisualSecondPart();
            // If a redraw was scheduled while background activated, do it now
            this.ProcessDelayedUpdateScheduling();
        }

        private void UpdateSeriesAndChartVisualSecondPart()
        {
            // Runs on the UI thread after preprocessing. Chart areas are initialized before any
            // range or data point work.
            ChartAreasManager.InitializeChartAreas();

            ObjectModelNode.Remove(ChartState);

            // Range start and end if range scheme is used
            if ((this is XYChart) && XAxis.AxisMapping.Dimension != null && object.Equals(XAxis.AxisMapping.Dimension.MinValue, XAxis.AxisMapping.Dimension.MaxValue))
            {
                // When the x dimension's minimum equals its maximum, the XYChart's XRangeStart and
                // XRangeEnd, if set, are registered with it. For example, with all points at x = 5
                // and a range of 0 to 10, both 0 and 10 are registered.
                if ((this as XYChart).XRangeStart != null)
                    XAxis.AxisMapping.Dimension.RegisterValue((this as XYChart).XRangeStart);
                if ((this as XYChart).XRangeEnd != null)
                    XAxis.AxisMapping.Dimension.RegisterValue((this as XYChart).XRangeEnd);
            }

            // Subclass hook, called before any data points exist.
            ProcessAfterDataSource();
            RootSeries.CreateDataPoints();
            // Set right after creation, so DataStructureCreated handlers and the later steps see
            // the new data points.
            dataPointsCreated = true;
            if (DataStructureCreated != null)
                DataStructureCreated(this, EventArgs.Empty);

            // X start and end are updated once data points exist, then the model is prepared and
            // the axis annotations sized. Rendering happens only if that sizing succeeds.
            ChartAreasManager.UpdateXStart();
            ChartAreasManager.UpdateXEnd();

            PrepareObjectModelForRendering();

            xyAreaResized = ChartAreasManager.SizeAxisAnnotations();
            if (xyAreaResized)
            {
                FinishUpdatingChartVisual("UpdateDataPointsAndVisual()");
            }
            // Recomputed last, from the new data points.
            anySeriesNeedsDataPointHighlighting = RootSeries.NeedsDataPointHighlighting();
            TraceExit("UpdateSeriesAndChartVisual");
        }

        internal void UpdateAfterCoordinateRangesChanged(string reason)
        {
            // Rebuilds the data points and prepares the model without rescanning data sources or
            // resetting axes. It renders only if an earlier build sized the axis annotations; the
            // message shows the XY chart's actual x range.
            XYChart c = this as XYChart;

            string message = "";
            if (c != null) message = String.Format(": {0} -- {1}", c.ActualXRangeStart, c.ActualXRangeEnd);

            TraceEnter("UpdateAfterXRangeChanged(" + reason + ")" + message);
            RootSeries.CreateDataPoints();
            PrepareObjectModelForRendering();

            if (xyAreaResized)
                FinishUpdatingChartVisual("UpdateAfterXRangeChanged(" + reason + ")");

            TraceExit("UpdateAfterXRangeChanged");
        }

        internal void UpdateChartVisual(string reason)
        {
            // Skips everything while the control is not visible; HandleVisibilityChange schedules
            // a full rebuild when it becomes visible again.
            if (base.Visibility == Visibility.Visible)
            {
                PrepareObjectModelForRendering();
                FinishUpdatingChartVisual(reason);
            }
        }

        internal void FinishUpdatingChartVisual(string reason)
        {
            // Returns early when the control is hidden, inside BeginUpdate, or while the worker
            // runs; EndUpdate and the worker's completion can both lead back here.
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            if (WaitingForEndUpdate || backgroundWorkerActive)
            {
                return;
            }
            try
            {
                TraceEnter("FinishUpdatingChartVisual(" + reason + ")");
                if (xyAreaResized)
                {
                    ChartAreasManager.SizeAxisAnnotations();
                }
                if (dataPointsCreated)
                {
                    if (this is XYChart)
                    {
                        (this as XYChart).UpdateActualLogicalXRange();
                    }

                    // Animation stays blocked from here until Chart_LayoutUpdated allows it after
                    // layout settles.
                    AnimationManager.CanAnimate = false;
                    // Legend items and the legend are rebuilt on every finish, and the area sizes
                    // are then initialized.
                    CreateLegendItems(Legend);
                    ProcessLegend();
                    ChartAreasManager.InitializeAreasSizes();
                    if (exceptionMessageElement != null)
                    {
                        InnerGrid.Children.Remove(exceptionMessageElement);
                        exceptionMessageElement = null;
                    }

                    // Rendering also needs the template, an InnerGrid larger than 2x2 and sized
                    // axis annotations; without them, this pass only updates the legend and the
                    // sizes.
                    if (templateLoaded && InnerGridValidSize && xyAreaResized)
                    {
                        ChartState = BuildState.CreatingVisualTree;
                        RootSeries.UpdateVisibleYRange();

                        HideDataPointPopup(); // Make sure we do not leave loose popup.
                        CoordinatesMapping.Is3D = InternalIs3D;

                        if (this is PieChart)
                        {
                            CoordinatesMapping.PreparePieDounutParameters(this);
                        }

                        ChartAreasManager.RenderChartAreas();

                        AfterUpdatingChartVisual();

                        // A redraw requested with the reason "Animation" renders without starting
                        // chart animation again.
                        if (reason != "Animation")
                        {
                            AnimationManager.ChartInBuildingMode = false;
                            AnimationManager.ProcessChartAnimation(this);
                        }
                    }
                }
                // ChartInBuildingMode is cleared on every path, including the catch below.
                this.AnimationManager.ChartInBuildingMode = false;
                TraceExit("FinishUpdatingChartVisual");
            }
            catch (Exception ex)
            {
                this.AnimationManager.ChartInBuildingMode = false;
                CreateExceptionTraceInControl(ex);
            }
        }

        internal void UpdateLegend()
        {
            CreateLegendItems(Legend);
            ProcessLegend();
        }

        internal void AfterUpdatingChartVisual()
        {
            try
            {
                // The transition manager is created once, after the first render with a non-null
                // data source; from then on, InternalDataSource routes new data through it. The
                // durations are copied now, and later changes arrive through their property
                // callbacks.
                if (transitionManager == null && InternalDataSource != null)
                {
                    transitionManager = new TransitionManager(this);
                    transitionManager.DrillDownTransitionDuration = DrillDownTransitionDuration;
                    transitionManager.DrillBackTransitionDuration = DrillBackTransitionDuration;
                    transitionManager.TransitionCompleted += new EventHandler(transitionManager_TransitionCompleted);
                }
                ChartState = BuildState.CustomDrawing;
                if (CustomDrawing != null)
                {
                    CustomDrawing(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                CreateExceptionTraceInControl(ex);
            }
        }

        /// <summary>
        /// Hook for subclasses, called on the UI thread after preprocessing and before data points
        /// are created; the base does nothing.
        /// </summary>
        internal virtual void ProcessAfterDataSource() { }

        private void PrepareObjectModelForRendering()
        {
            TraceEnter("PrepareObjectModelForRendering");
            // Computed min and max values are reset before composition and missing points are
            // processed; then a y axis is chosen and bound to the mapping. YAxis is dereferenced
            // right after MakeSureThereIsGlobalYAxis.
            ChartAreasManager.CoordinatesMapping.InitializeComputedMinMaxValues();

            RootSeries.ProcessSeriesComposition();
            RootSeries.ProcessMissingPoints();

            ChartState = BuildState.DataTreeCreated;

            ChartAreasManager.FindValidYAxis();

            MakeSureThereIsGlobalYAxis();
            CoordinatesMapping.YAxisMapping = YAxis.AxisMapping;
            TraceExit("PrepareObjectModelForRendering");
        }

        private void ProcessLegend()
        {
            if (Legend == null)
            {
                return;
            }

            // The legend counts as visible if LegendVisible is set or its own Visibility is
            // Visible. It is detached first because an element can have only one parent and the
            // dock may have changed. It is attached only if it has items; the four panels are then
            // measured against the LayoutRoot size, and their desired sizes become legendMargins.
            bool visible = (LegendVisible || (Legend != null && Legend.Visibility == Visibility.Visible));
            bool isShown = (Legend.Parent != null);
            if (visible)
            {
                if (!layoutRootSized)
                {
                    return; // Not ready yet (needs a LegendVisible change)
                }
                if (Legend.Parent != null)
                {
                    Utils.Detach(Legend);
                }
                PopulateLegend();
                if (Legend.LegendItems.Count > 0)
                {

                    AttachLegend();
                    Size layoutRootSizeTemp = layoutRootSize;

                    LeftLegendsPanel.Measure(layoutRootSizeTemp);
                    TopLegendsPanel.Measure(layoutRootSizeTemp);
                    RightLegendsPanel.Measure(layoutRootSizeTemp);
                    BottomLegendsPanel.Measure(layoutRootSizeTemp);

                    legendMargins = new Thickness(
                        LeftLegendsPanel.DesiredSize.Width,
                        TopLegendsPanel.DesiredSize.Height,
                        RightLegendsPanel.DesiredSize.Width,
                        BottomLegendsPanel.DesiredSize.Height);
                }
            }
            else if (isShown)
            {
                Utils.Detach(Legend);
            }
        }

        private void PopulateLegend()
        {
            // Runs only after data points exist and while the legend is visible. The palette gets
            // one color per simple series, and the legend receives a fresh item collection.
            if (this.dataPointsCreated)
            {
                if (LegendVisible || (Legend != null && Legend.Visibility == Visibility.Visible))
                {
                    ChartPalette.NumberOfColors = SeriesBase.GetTotalNumberOfSimpleSeries(RootSeries);
                    LegendItemCollection lic = new LegendItemCollection();
                    RootSeries.PopulateLegendItemCollection(lic, Legend);
                    Legend.LegendItems = lic;
                }
            }
        }

        private void AttachLegend()
        {
            // Left and Right keep the legend vertically centered; Top and Bottom center it
            // horizontally in one horizontal row. A missing panel leaves the legend unattached,
            // and other Dock values do nothing.
            switch (this.LegendDock)
            {
                case Dock.Left:
                    {
                        if (LeftLegendsPanel != null)
                        {
                            LeftLegendsPanel.Children.Add(Legend);
                        }
                        Legend.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    }
                    break;
                case Dock.Right:
                    {
                        if (RightLegendsPanel != null)
                        {
                            RightLegendsPanel.Children.Add(Legend);
                            RightLegendsPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        }
                        Legend.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    }
                    break;
                case Dock.Top:
                    {
                        Legend.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        Legend.NumberOfRows = 1;
                        Legend.Orientation = ComponentArt.Win.DataVisualization.Common.LegendItemOrientation.Horizontal;
                        if (TopLegendsPanel != null)
                        {
                            TopLegendsPanel.Children.Add(Legend);
                        }
                    }
                    break;
                case Dock.Bottom:
                    {
                        Legend.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        Legend.NumberOfRows = 1;
                        Legend.Orientation = ComponentArt.Win.DataVisualization.Common.LegendItemOrientation.Horizontal;
                        if (BottomLegendsPanel != null)
                        {
                            BottomLegendsPanel.Children.Add(Legend);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        internal Size InnerGridSize { get; set; }

        bool InnerGridValidSize
        {
            get
            {
                // Size.Empty has negative-infinite dimensions, so it counts as invalid; both sides
                // must exceed 2.
                Size size = InnerGridSize;
                return size.Width > 2 && InnerGridSize.Height > 2;
            }
        }

        private void CreateExceptionTraceInControl(Exception ex)
        {

        }

        void transitionManager_TransitionCompleted(object sender, EventArgs e)
        {
            if (DrillAnimationCompleted != null)
            {
                DrillAnimationCompleted(this, EventArgs.Empty);
            }
        }

        internal void UpdateDefaultPalette()
        {
            this.ChartPalette.NumberOfColors = RootSeries.GetNumberOfColors();
        }

        internal Size Measure(FrameworkElement FE)
        {
            // Measures with unlimited space. An element with no parent is briefly added to
            // MeasuringGrid for the measure and then removed again. With neither a parent nor
            // MeasuringGrid, the result is Size.Empty.
            Size size = Size.Empty;
            if (FE.Parent != null)
            {
                FE.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                size = FE.DesiredSize;
            }
            else if (MeasuringGrid != null)
            {
                MeasuringGrid.Children.Add(FE);
                FE.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                size = FE.DesiredSize;
                MeasuringGrid.Children.Remove(FE);
            }
            return size;
        }

        internal int SeriesIndex(Series s)
        {
            // The counter starts at zero and is passed by reference through the walk of the series
            // tree.
            int seriesCount = 0;
            return RootSeries.SeriesIndex(ref seriesCount, s);
        }
        #endregion


        #region Visual Tree Helper

        internal static void Dump(string title, FrameworkElement fe, int depth)
        {
            string indent = "";
            for (int i = 0; i < depth; i++)
            {
                indent += "  ";
            }
            string leftTop = "";
            // Unset Canvas.Left and Canvas.Top read as NaN, so the position text is added only
            // when one of them is set. Children are walked depth-first, with two spaces of indent
            // per level.
            double left = (double)fe.GetValue(Canvas.LeftProperty);
            double top = (double)fe.GetValue(Canvas.TopProperty);
            if (!Double.IsNaN(left) || !Double.IsNaN(top))
                leftTop = " Left=" + left + " Top=" + top;
            string message;
            if (fe is TextBlock)
                message = "(" + fe.GetType().Name + " \"" + (fe as TextBlock).Text + "\" ";
            else
                message = "(" + fe.GetType().Name + " ";
            message += fe.GetHashCode().ToString("X") + ") AW=" + fe.ActualWidth + " AH=" + fe.ActualHeight + " W=" + fe.Width + " H=" + fe.Height + " DS=" + fe.DesiredSize.ToString() + leftTop;

            Panel panel = fe as Panel;
            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    UIElement fe2 = panel.Children[i];
                    FrameworkElement fe3 = fe2 as FrameworkElement;
                    if (fe3 != null)
                    {
                        ChartBase.Dump(null, fe3, depth + 1);
                    }
                }
            }
        }

        internal Grid AreaMembersContainer { get; set; }

        internal Grid InnerGrid { get; set; }

        internal Rectangle TopLeftCorner { get; private set; }

        internal Canvas DataPointAnnotationCanvas
        {
            get { return RootSeries.DataPointAnnotationCanvas; }
        }

        internal Canvas CenterCanvas
        {
            get { return RootSeries.CenterCanvas; }
        }

        internal Canvas ShadowCanvas
        {
            get { return RootSeries.ShadowCanvas; }
        }

        internal ChartCoordinatesMapping CoordinatesMapping
        {
            get { return ChartAreasManager.CoordinatesMapping; }
            set
            {
                ChartAreasManager.CoordinatesMapping = value;
            }
        }

        internal DashboardPopup ChartPopup { get; set; }
        #endregion

        #region Template Assignments

        internal ResourceDictionary DefaultDataTemplates
        {
            get
            {
                // Loads directly through Utils, bypassing the static cache, and only when the
                // constructor's copy is null.
                if (defaultDataTemplates == null)
                {
                    defaultDataTemplates = Utils.LoadFromEmbededResources("Chart.DefaultDataTemplates.xaml") as ResourceDictionary;
                }
                return defaultDataTemplates;
            }
        }

        internal AxisAnnotationSchemeCollection AxisAnnotationList
        {
            get
            {
                return axisAnnotationList;
            }
        }

        #endregion

        #region Animator

        public Animator Animator { get; set; } // Publicly settable, the internal animator returns user settings if defined, default otherwise

        /// <summary>
        /// A user-set Animator wins. Otherwise DefaultAnimator builds a new ChartAnimator on every
        /// read, or returns null while RootSeries has no ChartVisual.
        /// </summary>
        public Animator ActualAnimator
        {
            get
            {
                if (Animator != null)
                    return Animator;
                return DefaultAnimator();
            }
        }

        internal virtual Animator DefaultAnimator()
        {
            if (RootSeries.ChartVisual == null)
                return null;
            defaultAnimator = new ChartAnimator();
            defaultAnimator.Chart = this;
            defaultAnimator.SeriesAnimator = RootSeries.ActualAnimator;
            defaultAnimator.SeriesAnimationDuration = this.AnimationDuration;
            return defaultAnimator;
        }

        public void Animate(TimeSpan duration)
        {
            // During BeginUpdate the request is remembered and EndUpdate runs it; only the last
            // duration is kept.
            if (WaitingForEndUpdate)
            {
                animationWaitingForEndUpdate = true;
                animationWaitingForEndUpdateDuration = duration;
            }
            else 
            {
                AnimationManager.AppendAnimator(this, duration);
            }
        }
        public void Animate()
        {
            Animate(AnimationDuration);
        }
        ChartAnimator defaultAnimator;
        bool animationWaitingForEndUpdate = false;
        TimeSpan animationWaitingForEndUpdateDuration;

        #endregion
        #region Animation Properties

        public bool EnableAnimation
        {
            get
            {
                return (bool)GetValue(EnableAnimationProperty);
            }

            set
            {
                SetValue(EnableAnimationProperty, value);
            }
        }

        public static readonly DependencyProperty EnableAnimationProperty =
            DependencyProperty.Register("EnableAnimation", typeof(bool), typeof(ChartBase),
            new PropertyMetadata(true, new PropertyChangedCallback(OnEnableAnimationChanged)));

        static void OnEnableAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // The constructor also copies the value, since this callback runs only on changes.
            if(chart.AnimationManager != null)
            {
                chart.AnimationManager.AnimationEnabled = (bool)e.NewValue;
            }
        }


        public bool AnimationOnLoad
        {
            get
            {
                return (bool)GetValue(AnimationOnLoadProperty);
            }

            set
            {
                SetValue(AnimationOnLoadProperty, value);
            }
        }

        public static readonly DependencyProperty AnimationOnLoadProperty =
            DependencyProperty.Register("AnimationOnLoad", typeof(bool), typeof(ChartBase),
            new PropertyMetadata(true, new PropertyChangedCallback(OnAnimationOnLoadChanged)));

        static void OnAnimationOnLoadChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        public bool AnimateOnDataSourceChange
        {
            get
            {
                return (bool)GetValue(AnimateOnDataSourceChangeProperty);
            }

            set
            {
                SetValue(AnimateOnDataSourceChangeProperty, value);
            }
        }

        public static readonly DependencyProperty AnimateOnDataSourceChangeProperty =
            DependencyProperty.Register("AnimateOnDataSourceChange", typeof(bool), typeof(ChartBase),
            new PropertyMetadata(false, new PropertyChangedCallback(OnAnimateOnDataSourceChangeChanged)));

        static void OnAnimateOnDataSourceChangeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        /// <summary>
        /// Used by Animate(), by the data source change animation and for the default animator's
        /// series duration; defaults to one second.
        /// </summary>
        public TimeSpan AnimationDuration
        {
            get
            {
                return (TimeSpan)GetValue(AnimationDurationProperty);
            }

            set
            {
                SetValue(AnimationDurationProperty, value);
            }
        }

        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(TimeSpan), typeof(ChartBase),
            new PropertyMetadata(TimeSpan.FromSeconds(1), new PropertyChangedCallback(OnAnimationDurationChanged)));

        static void OnAnimationDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
        }

        internal void HandleAnimationOnLoadCompleted()
        {
            if (AnimationCompleted != null)
            {
                AnimationCompleted(this, EventArgs.Empty);
            }
        }

        #endregion Animation Properties

        #region Debug

        int tracingDepth = 0; // debug only
        string nameCache = null;
        internal void Trace(string message)
        {
        }

        internal void TraceEnter(string message)
        {
        }

        internal void TraceExit(string message)
        {
        }
        #endregion

        #region Resource Acquisition

        internal static ResourceDictionary GetDefaultDataTemplates()
        {
            // Goes through the static cache, so every chart shares one dictionary per resource
            // name; GetMarkerStyles below works the same way.
            return LoadFromEmbededResources("Chart.DefaultDataTemplates.xaml") as ResourceDictionary;
        }

        internal static ResourceDictionary GetMarkerStyles()
        {
            return LoadFromEmbededResources("Markers.xaml") as ResourceDictionary;
        }

        internal AxisAnnotationSchemeCollection GetAxisAnnotationList()
        {
            ResourceDictionary resourceDictionaryRefrenceHolder = Utils.LoadFromEmbededResources("AxisAnnotationTemplates.xaml") as ResourceDictionary;

            // The collection is read from the "Values" key; this dictionary is loaded without the
            // static cache.
            return resourceDictionaryRefrenceHolder["Values"] as AxisAnnotationSchemeCollection;
        }

        static Dictionary<string, Object> resourceDictionaries = new Dictionary<string, Object>();
        /// <summary>
        /// Process-wide cache whose lookup and insert happen under one lock, so Add never meets a
        /// duplicate key. The first result for a name is stored and returned to every later caller
        /// without reloading.
        /// </summary>
        internal static Object LoadFromEmbededResources(string resourceName)
        {
            lock (resourceDictionaries)
            {
                Object rd;
                if (resourceDictionaries.TryGetValue(resourceName, out rd))
                    return rd;

                rd = Utils.LoadFromEmbededResources(resourceName);

                resourceDictionaries.Add(resourceName, rd);
                return rd;
            }
        }

        #endregion

        #region Control Popups

        /// <summary>
        /// Determines if a popup is displayed when the control is moused over.
        /// </summary>
        public bool EnableDataPointPopup
        {
            get
            {
                return (bool)GetValue(EnableDataPointPopupProperty);
            }

            set
            {
                SetValue(EnableDataPointPopupProperty, value);
            }
        }

        public static readonly DependencyProperty EnableDataPointPopupProperty =
            DependencyProperty.Register("EnableDataPointPopup", typeof(bool), typeof(ChartBase),
            new PropertyMetadata(true, new PropertyChangedCallback(OnEnableDataPointPopupChanged)));

        static void OnEnableDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Forwarded to RootSeries; the constructor pushes the default once.
            chart.RootSeries.EnableDataPointPopup = (bool)e.NewValue;
        }

        internal void ShowPopup()
        {
            // During a left-button drag the popup is hidden at once. Otherwise it is shown only
            // when it already has a Value or Index, only on non-radar charts and only with popups
            // enabled. It appears at the DataPointPopup's position within PopupParent when one
            // exists, else relative to the chart.
            if (ChartPopup != null)
            {
                if (LeftMouseButtonDown)
                {
                    ChartPopup.HideNow();
                    return;
                }
                if (ChartPopup.Value != null || ChartPopup.Index != null)
                {
                    if (!(this is RadarChart) && EnableDataPointPopup)
                    {
                        if (DataPointPopup != null)
                        {
                            DataPointPopup.UpdateContext();
                            ChartPopup.Show(PopupParent, DataPointPopup.DataPointPosition());
                        }
                        else
                        {
                            ChartPopup.Show(this);
                        }
                    }
                }
            }
        }

        internal void HidePopup()
        {
            if (ChartPopup != null)
            {
                ChartPopup.Hide();
            }
        }

        internal DashboardPopup CreatePopup()
        {
            DashboardPopup popup = new DashboardPopup();
            // Popups created here are InnerGrid children, which is where HideAllPopupsNow looks
            // for them.
            InnerGrid.Children.Add(popup);
            return popup;
        }

        public DataPointPopup DataPointPopup
        {
            get
            {
                return RootSeries.DataPointPopup;
            }

            set
            {
                RootSeries.DataPointPopup = value;
            }
        }

        private void RenderDataPointPopup(DataPoint activeDataPoint, Point position)
        {
            if (!EnableDataPointPopup || activeDataPoint == null)
            {
                return;
            }

            // The series' effective popup becomes the chart-wide DataPointPopup, which ShowPopup
            // later uses. Its visual is built for the point at a position already in PopupParent
            // coordinates.
            DataPointPopup dataPointPopup = activeDataPoint.Series.ActualDataPointPopup;
            DataPointPopup = dataPointPopup;
            dataPointPopup.CreateVisual(activeDataPoint, position);
        }
        #endregion

        #region Visibility

        public new Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }

            set
            {
                // Hides the popup when the control stops being visible; the base setter then
                // reaches InternalVisibility through the binding.
                if ((ChartPopup != null) && (value != Visibility.Visible))
                {
                    ChartPopup.Hide();
                }
                base.Visibility = value;
            }
        }

        #endregion

        #region Drill

        public void BeginDrillDown(object drillTarget)
        {
            // Requires the transition manager, which AfterUpdatingChartVisual creates after the
            // first render with a non-null data source; the same holds for both BeginDrillUp
            // overloads.
            transitionManager.BeginDrillDown(drillTarget);
        }

        public void BeginDrillUp()
        {
            transitionManager.BeginDrillUp();
        }

        public void BeginDrillUp(int numberOfStepsBack)
        {
            transitionManager.BeginDrillUp(numberOfStepsBack);
        }

        public void CancelDrill()
        {
        }

        /// <summary>
        /// Starts at depth 0 with no target.
        /// </summary>
        DrillDownState drillDownState = new DrillDownState { Depth = 0, Target = null };

        public DrillDownState DrillDownState
        {
            get { return drillDownState; }
            set
            {
                // Only the depth difference decides what happens. A deeper state drills down to
                // the new target, and a shallower one drills up by the difference: going from 3 to
                // 1 goes back two steps. The same depth just stores the value, and the field is
                // always replaced before drilling starts.
                DrillDownState oldDrillDownState = drillDownState;
                drillDownState = value;
                if (drillDownState.Depth > oldDrillDownState.Depth)
                {
                    BeginDrillDown(value.Target);
                }
                else if (drillDownState.Depth < oldDrillDownState.Depth)
                {
                    BeginDrillUp(oldDrillDownState.Depth - drillDownState.Depth);
                }
            }
        }

        /// <summary>
        /// Gets or sets the amount of time it takes to drill down to a new level.
        /// </summary>
        public TimeSpan DrillDownTransitionDuration
        {
            get
            {
                return (TimeSpan)GetValue(DrillDownTransitionDurationProperty);
            }

            set
            {
                SetValue(DrillDownTransitionDurationProperty, value);
            }
        }

        public static readonly DependencyProperty DrillDownTransitionDurationProperty =
            DependencyProperty.Register("DrillDownTransitionDuration", typeof(TimeSpan), typeof(ChartBase),
            new PropertyMetadata(TimeSpan.FromSeconds(1), new PropertyChangedCallback(OnDrillDownTransitionDurationChanged)));

        static void OnDrillDownTransitionDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Applies at once to an existing transition manager; otherwise the value is copied
            // when the manager is created.
            if (chart.transitionManager != null)
            {
                chart.transitionManager.DrillDownTransitionDuration = (TimeSpan)e.NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the amount of time it takes to drill up to a higher level.
        /// </summary>
        public TimeSpan DrillBackTransitionDuration
        {
            get
            {
                return (TimeSpan)GetValue(DrillBackTransitionDurationProperty);
            }

            set
            {
                SetValue(DrillBackTransitionDurationProperty, value);
            }
        }

        public static readonly DependencyProperty DrillBackTransitionDurationProperty =
            DependencyProperty.Register("DrillBackTransitionDuration", typeof(TimeSpan), typeof(ChartBase),
            new PropertyMetadata(TimeSpan.FromSeconds(1), new PropertyChangedCallback(OnDrillBackTransitionDurationChanged)));

        static void OnDrillBackTransitionDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Same rule as the drill-down duration: applied now if the manager exists, otherwise
            // copied at its creation.
            if (chart.transitionManager != null)
            {
                chart.transitionManager.DrillBackTransitionDuration = (TimeSpan)e.NewValue;
            }
        }
        #endregion
        #region Themes
        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(ChartBase), new PropertyMetadata(OnThemeChanged));
        static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            // Theme and ThemeVariant both rerun Theming.UpdateTheme, as Chart_Loaded does.
            Theming.UpdateTheme(chart);
        }

        public ThemeVariant? ThemeVariant
        {
            get { return (ThemeVariant?)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant?), typeof(ChartBase), new PropertyMetadata(OnThemeVariantChanged));
        static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ChartBase chart = (ChartBase)o;
            Theming.UpdateTheme(chart);
        }
        #endregion

        /// <summary>
        /// the state of the Mouse Action
        /// MouseEnter the mouse just enter the chart or InnerGrid Control 
        /// MouseMove, the mouse move within a chart or InnerGrid Control
        /// MouseLeave, the mouse just left the chart or InnerGrid Control
        /// </summary>
        private enum MouseActionKind
        {
            /// <summary>
            /// Kind of mouse event waiting for HandleMouse. MouseInactive means nothing is pending,
            /// and HandleMouse does nothing for it.
            /// </summary>
            MouseEnter,
            MouseMove,
            MouseLeave,
            MouseInactive
        };

        /// <summary>
        /// Written by ScheduleMouseHandler and reset by HandleMouse after each dispatch.
        /// </summary>
        private MouseActionKind mouseActionKind = MouseActionKind.MouseInactive;

    }
}
