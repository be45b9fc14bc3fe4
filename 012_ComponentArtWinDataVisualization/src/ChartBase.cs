/*
 * Implements the shared base of the chart controls. It holds the dependency properties users set,
 * turns raw mouse input into hover, selection, popup and enter/leave events, and drives a
 * deferred, level-based rebuild of series, axes, legend and visuals. Property changes call one of
 * the Invalidate methods, which queue a single dispatcher callback. DoScheduledUpdate then runs
 * the deepest pending level, optionally preprocessing data on a BackgroundWorker before data
 * points are built and FinishUpdatingChartVisual renders. Mouse events are coalesced the same way
 * through ScheduleMouseHandler. The template must be applied and the control loaded before a
 * rebuild does any work, and drill navigation goes through a TransitionManager created after the
 * first render with data.
 */
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Input;
using ComponentArt.Win.DataVisualization.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ComponentArt.Win.DataVisualization.Charting
{
  public class ChartBase : Control, IAnimationProvider, IDrillable, IThemable, IPalettizable, IDisposable
  {
    /// <summary>
    /// Anchor for Shift-click range selection in HandleCLickonDataPoint. It holds the last clicked
    /// point, or null after a Ctrl-click deselected it or after a click on nothing.
    /// </summary>
    private DataPoint lastSelectedPoint;
    /// <summary>
    /// Sentinel meaning "InnerMargins not set": every side is double.MaxValue. ActualInnerMargins
    /// and GetInnerMarginsCorrectedForLegendSize compare against it and then fall back to margins
    /// derived from the current size.
    /// </summary>
    internal static Thickness defaultInnerMargins = new Thickness(double.MaxValue);
    protected Animator animator;
    internal DataTemplate highlightTemplate;
    /// <summary>
    /// Set once OnApplyTemplate has found the template parts. UpdateSeriesAndChartVisual does
    /// nothing until both this and chartLoaded are true, and rendering in FinishUpdatingChartVisual
    /// also requires it.
    /// </summary>
    protected bool templateLoaded;
    protected bool chartLoaded;
    protected bool innerGridSized;
    /// <summary>
    /// True once LayoutRoot has reported a valid size. ProcessLegend returns without measuring
    /// legends until then, because layoutRootSize is the available size it measures against.
    /// </summary>
    protected bool layoutRootSized;
    /// <summary>
    /// Result of the last ChartAreasManager.SizeAxisAnnotations call. Both the first full build and
    /// a coordinate-range update render only when this is true.
    /// </summary>
    protected bool xyAreaResized;
    /// <summary>
    /// Cleared at the start of every full rebuild and set right after RootSeries.CreateDataPoints.
    /// It gates legend population, annotation resizing on size changes, the LayoutCompleted state
    /// and the rendering block.
    /// </summary>
    protected bool dataPointsCreated;
    /// <summary>
    /// True while PreprocessDataSource runs on the background worker. During that time
    /// ScheduleUpdate stores requests in delayedUpdateLevel instead of dispatching, and
    /// FinishUpdatingChartVisual returns at once.
    /// </summary>
    private bool backgroundWorkerActive;
    protected bool animationInProgress;
    internal bool drillDownInProgress;
    /// <summary>
    /// The data point and series the pointer was last found over. MouseAtPosition compares a new
    /// hit test against these to raise leave and enter pairs; both are reset on a full rebuild and
    /// on mouse leave.
    /// </summary>
    protected DataPoint activeDataPoint;
    protected Series activeSeries;
    /// <summary>
    /// One-shot request to animate after the next render. It is set from AnimationOnLoad, and by
    /// data source changes when AnimateOnDataSourceChange is on; FinishUpdatingChartVisual consumes
    /// it.
    /// </summary>
    private bool toAnimateAfterVisualUpdate;
    protected ResourceDictionary defaultDataTemplates;
    protected AxisAnnotationSchemeCollection axisAnnotationList;
    /// <summary>
    /// UI-thread context captured just before the background worker starts and cleared in its
    /// completion handler, so other chart code can post back to the UI thread while preprocessing
    /// runs.
    /// </summary>
    internal SynchronizationContext SynchronizationContext;
    /// <summary>
    /// Deepest update level queued for the pending dispatcher callback. None means no callback is
    /// queued, so the next ScheduleUpdate must queue one.
    /// </summary>
    private ChartBase.ChartUpdateLevel updateLevel;
    /// <summary>
    /// Highest level requested while the background worker was active, together with its reason. It
    /// is replayed through ScheduleUpdate once the worker completes.
    /// </summary>
    private ChartBase.ChartUpdateLevel delayedUpdateLevel;
    /// <summary>
    /// objectModelNode is the chart's own node, to which RootSeries and axes attach.
    /// rootObjectModelNode is its parent and stores the BuildState that ChartState reads and
    /// writes.
    /// </summary>
    private ObjectModelNode objectModelNode;
    private ObjectModelNode rootObjectModelNode;
    /// <summary>
    /// Created lazily in AfterUpdatingChartVisual on the first render that has a data source. Once
    /// it exists, InternalDataSource hands new data to it instead of straight to the root series,
    /// and drill calls need it.
    /// </summary>
    private TransitionManager transitionManager;
    private string updateReason = "";
    private string delayedUpdateReason = "";
    private ChartManipulationManager manipulationManager;
    /// <summary>
    /// Whether the last control-level mouse event was inside the coordinate rectangle. OnMouseLeave
    /// schedules a leave only when this is set, so a leave outside the plot area produces no chart
    /// leave.
    /// </summary>
    private bool mouseInMainChartArea;
    private bool isDisposed;
    /// <summary>
    /// Static counter from which each chart takes its objectId on its first LayoutUpdated; objectId
    /// stays 0 until then.
    /// </summary>
    private static int objectCount;
    private int objectId;
    /// <summary>
    /// Binding of InternalVisibility to this control's own Visibility. It lets the chart react to
    /// visibility changes through a property-changed callback.
    /// </summary>
    private Binding internalVisibilityBinding;
    internal static readonly DependencyProperty InternalVisibilityProperty;
    public static readonly DependencyProperty SeriesShapeProperty;
    public static readonly DependencyProperty SeriesValueProperty;
    public static readonly DependencyProperty XPathProperty;
    public static readonly DependencyProperty RelativeDonutInnerCircleRadiusProperty;
    public static readonly DependencyProperty RelativeDonutOuterCircleRadiusProperty;
    public static readonly DependencyProperty DataSourceProperty;
    private object internalDataSource;
    /// <summary>
    /// Copies inDrillDown whenever a data source is assigned. FinishUpdatingChartVisual skips the
    /// post-render animation for data set during a drill.
    /// </summary>
    private bool dataSourceWasSetByDrillDown;
    public static readonly DependencyProperty DataSourcePreprocessingProgressProperty;
    public static readonly DependencyProperty InnerMarginsProperty;
    public static readonly DependencyProperty InitialRelativeInnerMarginsProperty;
    public static readonly DependencyProperty LegendDockProperty;
    public static readonly DependencyProperty LegendProperty;
    public static readonly DependencyProperty LegendVisibleProperty;
    public static readonly DependencyProperty GlareCoverVisibleProperty;
    /// <summary>
    /// The glare overlay instance added to RootSeries.Overlays. It is kept so that turning
    /// GlareCoverVisible off removes the same object.
    /// </summary>
    private Overlay glareOverlay;
    public static readonly DependencyProperty LegendItemCollectionProperty;
    public static readonly DependencyProperty SelectionVisualHintProperty;
    public static readonly DependencyProperty PaletteProperty;
    public static readonly DependencyProperty EffectivePaletteProperty;
    public static readonly DependencyProperty AppearanceProperty;
    public static readonly DependencyProperty DataPointSubsamplingEnabledProperty;
    public static readonly DependencyProperty TimeContextProperty;
    private bool is3D;
    public static readonly DependencyProperty EnableShadowsProperty;
    /// <summary>
    /// True while a HandleMouse dispatcher callback is pending, so a burst of mouse events produces
    /// only one callback that uses the latest position.
    /// </summary>
    private bool isMouseHandlingScheduled;
    internal BackgroundWorker backgroundWorker;
    /// <summary>
    /// An element shown inside InnerGrid; the next render that gets past the data point check
    /// removes it.
    /// </summary>
    private UIElement exceptionMessageElement;
    internal TextBlock InfoText;
    internal Grid LayoutRoot;
    internal Grid MeasuringGrid;
    private ChartAnimator defaultAnimator;
    /// <summary>
    /// Animate called between BeginUpdate and EndUpdate is recorded here with its duration, and
    /// EndUpdate replays it after invalidating the chart.
    /// </summary>
    private bool animationWaitingForEndUpdate;
    private TimeSpan animationWaitingForEndUpdateDuration;
    public static readonly DependencyProperty EnableAnimationProperty;
    public static readonly DependencyProperty AnimationOnLoadProperty;
    public static readonly DependencyProperty AnimateOnDataSourceChangeProperty;
    public static readonly DependencyProperty AnimationDurationProperty;
    private string nameCache;
    /// <summary>
    /// Process-wide cache of loaded embedded resources keyed by resource name. Every chart shares
    /// these instances, and access is serialized with a lock on the dictionary.
    /// </summary>
    private static Dictionary<string, object> resourceDictionaries;
    public static readonly DependencyProperty EnableDataPointPopupProperty;
    /// <summary>
    /// Set by BeginDrillDown and copied into dataSourceWasSetByDrillDown whenever the data source
    /// is assigned.
    /// </summary>
    private bool inDrillDown;
    public static readonly DependencyProperty DrillDownTransitionDurationProperty;
    public static readonly DependencyProperty DrillBackTransitionDurationProperty;
    public static readonly DependencyProperty ThemeProperty;
    public static readonly DependencyProperty EffectiveThemeProperty;
    public static readonly DependencyProperty ThemeVariantProperty;
    public static readonly DependencyProperty EffectiveThemeVariantProperty;
    /// <summary>
    /// Space the docked legends take on each side, as measured in ProcessLegend.
    /// ChartControlSizeCorrectedForLegendSize subtracts it from the control size.
    /// </summary>
    protected Thickness legendMargins = new Thickness(0.0);
    internal Thickness CoordinateSystemFrameThickness = new Thickness(0.0);
    /// <summary>
    /// One drop shadow effect object held by the chart, configured once here with fixed direction,
    /// opacity, blur and depth.
    /// </summary>
    internal Effect ShadowEffect = (Effect) new DropShadowEffect()
    {
      Direction = 345.0,
      Opacity = 0.4,
      BlurRadius = 5.0,
      ShadowDepth = 3.0
    };
    /// <summary>
    /// Last valid LayoutRoot size, used as the available size when the four legend panels are
    /// measured.
    /// </summary>
    protected Size layoutRootSize = Size.Empty;
    protected bool enableShadows = true;
    /// <summary>
    /// Starts true and is recomputed from RootSeries after every data-point build.
    /// ActualHighlightDataPointOnHover ANDs it with HighlightDataPointOnHover, so hover
    /// highlighting switches off when no series needs it.
    /// </summary>
    private bool anySeriesNeedsDataPointHighlighting = true;
    internal AnimationManager AnimationManager = new AnimationManager();
    /// <summary>
    /// Latest pointer position and action waiting for HandleMouse. MouseInactive means nothing is
    /// pending.
    /// </summary>
    protected Point mousePosition = new Point(0.0, 0.0);
    private ChartBase.MouseActionKind mouseActionKind = ChartBase.MouseActionKind.MouseInactive;
    /// <summary>
    /// Current drill level. Assigning a new state compares its Depth with this one to decide
    /// whether to drill down, drill up or do nothing.
    /// </summary>
    private DrillDownState drillDownState = new DrillDownState()
    {
      Depth = 0,
      Target = null
    };

    /// <summary>
    /// Raised on the UI thread from the background worker's progress reports, before
    /// DataSourcePreprocessingProgress is updated.
    /// </summary>
    [Description("Occurs when data source is analyzed in preparation for rendering.")]
    public event EventHandler<ProgressChangedEventArgs> DataSourcePreprocessingProgressChanged;

    [Description("Occurs when animation performed by a drill event has completed.")]
    public event EventHandler DrillAnimationCompleted;

    /// <summary>
    /// The constructor subscribes the chart itself to this event and its leave counterpart to turn
    /// DynamicHighlighted on and off, so hover highlighting depends on these events being raised.
    /// </summary>
    [Description("Occurs when the cursor is over a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseEnterDataPoint;

    [Description("Occurs when the cursor has left the boundaries of a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseLeaveDataPoint;

    [Description("Occurs when the cursor is over a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseEnterSeries;

    [Description("Occurs when the cursor has left the boundaries of a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseLeaveSeries;

    [Description("Occurs when the cursor is over the coordinate space.")]
    public event EventHandler<CoordinateSystemPointEventArgs> MouseHoverOverCoordinateSystem;

    [Description("Occurs when the cursor has left the boundaries of the coordinate space.")]
    public event EventHandler<EventArgs> MouseLeaveCoordinateSystem;

    /// <summary>
    /// Raised from MouseButtonDown only when the position maps to non-null X and Y values.
    /// </summary>
    [Description("Occurs when the left mouse button is pressed over the coordinate space.")]
    public event EventHandler<CoordinateSystemPointEventArgs> MouseLeftButtonDownOnCoordinateSystem;

    [Description("Occurs when the left mouse button is pressed over a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseLeftButtonDownOnDataPoint;

    [Description("Occurs when the left mouse button is pressed over a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseLeftButtonDownOnSeries;

    [Description("Occurs when the left mouse button is released over the coordinate space.")]
    public event EventHandler<CoordinateSystemPointEventArgs> MouseLeftButtonUpOnCoordinateSystem;

    [Description("Occurs when the left mouse button is released over a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseLeftButtonUpOnDataPoint;

    [Description("Occurs when the left mouse button is released over a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseLeftButtonUpOnSeries;

    [Description("Occurs when the right mouse button is pressed over the coordinate space.")]
    public event EventHandler<CoordinateSystemPointEventArgs> MouseRightButtonDownOnCoordinateSystem;

    [Description("Occurs when the right mouse button is pressed over a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseRightButtonDownOnDataPoint;

    [Description("Occurs when the right mouse button is pressed over a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseRightButtonDownOnSeries;

    [Description("Occurs when the right mouse button is released over the coordinate space.")]
    public event EventHandler<CoordinateSystemPointEventArgs> MouseRightButtonUpOnCoordinateSystem;

    [Description("Occurs when the right mouse button is released over a data point.")]
    public event EventHandler<SelectedDataPointEventArgs> MouseRightButtonUpOnDataPoint;

    [Description("Occurs when the right mouse button is released over a series.")]
    public event EventHandler<SelectedSeriesEventArgs> MouseRightButtonUpOnSeries;

    /// <summary>
    /// Raised after RootSeries.CreateDataPoints and before the X range is updated and rendering
    /// begins, so handlers see data points that are not yet drawn.
    /// </summary>
    [Description("Occurs when the data structure (hierarchy of series and data-points) has been created.")]
    public event EventHandler<EventArgs> DataStructureCreated;

    /// <summary>
    /// Raised from AfterUpdatingChartVisual after CustomDrawing, once the chart areas have been
    /// rendered.
    /// </summary>
    [Description("Occurs when the entire chart has been visually updated.")]
    public event EventHandler<EventArgs> ChartVisualUpdated;

    [Description("Occurs when the control is ready for custom drawing.")]
    public event EventHandler<EventArgs> CustomDrawing;

    [Description("Occurs when the animation period has completed.")]
    public event EventHandler<EventArgs> AnimationCompleted;

    /// <summary>
    /// Raised from HandleDataPointSelectionChanged with a default (0,0) position, because selection
    /// may change without a pointer position.
    /// </summary>
    [Description("Occurs when the selected state of a data point has changed.")]
    public event EventHandler<SelectedDataPointEventArgs> DataPointSelectionChanged;

    [Description("Occurs when the selected state of a series has changed.")]
    public event EventHandler<SelectedSeriesEventArgs> SeriesSelectionChanged;

    /// <summary>
    /// Registers every dependency property with its default and a static change callback. Each
    /// callback casts the sender to ChartBase and either invalidates the chart at a suitable level
    /// or forwards the value to the root series, the palette or the coordinate mapping.
    /// </summary>
    static ChartBase()
    {
      ChartBase.objectCount = 0;
      ChartBase.InternalVisibilityProperty = DependencyProperty.Register("InternalVisibility", typeof (Visibility), typeof (ChartBase), new PropertyMetadata((object) Visibility.Visible, new PropertyChangedCallback(ChartBase.OnInternalVisibilityChanged)));
      ChartBase.SeriesShapeProperty = DependencyProperty.Register("SeriesShape", typeof (string), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnSeriesShapeChanged)));
      // The property registered as "SeriesValue" is exposed through the SeriesPath CLR wrapper.
      ChartBase.SeriesValueProperty = DependencyProperty.Register("SeriesValue", typeof (string), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnSeriesValueChanged)));
      ChartBase.XPathProperty = DependencyProperty.Register("XPath", typeof (string), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnXPathChanged)));
      ChartBase.RelativeDonutInnerCircleRadiusProperty = DependencyProperty.Register("RelativeDonutInnerCircleRadius", typeof (double), typeof (ChartBase), new PropertyMetadata((object) 0.25, new PropertyChangedCallback(ChartBase.OnRelativeDonutInnerCircleRadiusChanged)));
      ChartBase.RelativeDonutOuterCircleRadiusProperty = DependencyProperty.Register("RelativeDonutOuterCircleRadius", typeof (double), typeof (ChartBase), new PropertyMetadata((object) 0.9, new PropertyChangedCallback(ChartBase.OnRelativeDonutOuterCircleRadiusChanged)));
      ChartBase.DataSourceProperty = DependencyProperty.Register("DataSource", typeof (object), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnDataSourceChanged)));
      ChartBase.DataSourcePreprocessingProgressProperty = DependencyProperty.Register("DataSourcePreprocessingProgress", typeof (int), typeof (ChartBase), new PropertyMetadata((object) 0, new PropertyChangedCallback(ChartBase.OnDataSourcePreprocessingProgressChanged)));
      // The default is the defaultInnerMargins sentinel, which stands for "derive margins from the
      // control size".
      ChartBase.InnerMarginsProperty = DependencyProperty.Register("InnerMargins", typeof (Thickness), typeof (ChartBase), new PropertyMetadata((object) ChartBase.defaultInnerMargins, new PropertyChangedCallback(ChartBase.OnInnerMarginsChanged)));
      ChartBase.InitialRelativeInnerMarginsProperty = DependencyProperty.Register("InitialRelativeInnerMargins", typeof (Thickness), typeof (ChartBase), new PropertyMetadata((object) new Thickness(0.1), new PropertyChangedCallback(ChartBase.OnInitialRelativeInnerMarginsChanged)));
      ChartBase.LegendDockProperty = DependencyProperty.Register("LegendDock", typeof (Dock), typeof (ChartBase), new PropertyMetadata((object) Dock.Right, new PropertyChangedCallback(ChartBase.OnLegendDockChanged)));
      ChartBase.LegendProperty = DependencyProperty.Register("Legend", typeof (Legend), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnLegendChanged)));
      ChartBase.LegendVisibleProperty = DependencyProperty.Register("LegendVisible", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) false, new PropertyChangedCallback(ChartBase.OnLegendVisibleChanged)));
      ChartBase.GlareCoverVisibleProperty = DependencyProperty.Register("GlareCoverVisible", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) false, new PropertyChangedCallback(ChartBase.OnGlareCoverVisibleChanged)));
      ChartBase.LegendItemCollectionProperty = DependencyProperty.Register("LegendItemCollection", typeof (LegendItemCollection), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnLegendItemCollectionChanged)));
      ChartBase.SelectionVisualHintProperty = DependencyProperty.Register("SelectionVisualHint", typeof (SelectionVisualHint), typeof (ChartBase), new PropertyMetadata((object) SelectionVisualHint.DashedLine, new PropertyChangedCallback(ChartBase.OnSelectionVisualHintChanged)));
      ChartBase.PaletteProperty = DependencyProperty.Register("Palette", typeof (Palette), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnPaletteChanged)));
      ChartBase.EffectivePaletteProperty = DependencyProperty.Register("EffectivePalette", typeof (Palette), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnEffectivePaletteChanged)));
      ChartBase.AppearanceProperty = DependencyProperty.Register("Appearance", typeof (ChartAppearance), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnAppearanceChanged)));
      ChartBase.DataPointSubsamplingEnabledProperty = DependencyProperty.Register("DataPointSubsamplingEnabled", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) true, new PropertyChangedCallback(ChartBase.OnDataPointSubsamplingEnabledChanged)));
      ChartBase.TimeContextProperty = DependencyProperty.Register("TimeContext", typeof (TimeContext), typeof (ChartBase), new PropertyMetadata((object) new TimeContext(), new PropertyChangedCallback(ChartBase.OnTimeContextChanged)));
      ChartBase.EnableShadowsProperty = DependencyProperty.Register("EnableShadows", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) true, new PropertyChangedCallback(ChartBase.OnEnableShadowsChanged)));
      ChartBase.EnableAnimationProperty = DependencyProperty.Register("EnableAnimation", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) true, new PropertyChangedCallback(ChartBase.OnEnableAnimationChanged)));
      ChartBase.AnimationOnLoadProperty = DependencyProperty.Register("AnimationOnLoad", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) true, new PropertyChangedCallback(ChartBase.OnAnimationOnLoadChanged)));
      ChartBase.AnimateOnDataSourceChangeProperty = DependencyProperty.Register("AnimateOnDataSourceChange", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) false, new PropertyChangedCallback(ChartBase.OnAnimateOnDataSourceChangeChanged)));
      ChartBase.AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof (TimeSpan), typeof (ChartBase), new PropertyMetadata((object) TimeSpan.FromSeconds(1.0), new PropertyChangedCallback(ChartBase.OnAnimationDurationChanged)));
      // The resource cache is created here in the static constructor, before any instance can call
      // LoadFromEmbededResources.
      ChartBase.resourceDictionaries = new Dictionary<string, object>();
      ChartBase.EnableDataPointPopupProperty = DependencyProperty.Register("EnableDataPointPopup", typeof (bool), typeof (ChartBase), new PropertyMetadata((object) true, new PropertyChangedCallback(ChartBase.OnEnableDataPointPopupChanged)));
      ChartBase.DrillDownTransitionDurationProperty = DependencyProperty.Register("DrillDownTransitionDuration", typeof (TimeSpan), typeof (ChartBase), new PropertyMetadata((object) TimeSpan.FromSeconds(1.0), new PropertyChangedCallback(ChartBase.OnDrillDownTransitionDurationChanged)));
      ChartBase.DrillBackTransitionDurationProperty = DependencyProperty.Register("DrillBackTransitionDuration", typeof (TimeSpan), typeof (ChartBase), new PropertyMetadata((object) TimeSpan.FromSeconds(1.0), new PropertyChangedCallback(ChartBase.OnDrillBackTransitionDurationChanged)));
      ChartBase.ThemeProperty = DependencyProperty.Register("Theme", typeof (string), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnThemeChanged)));
      ChartBase.EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof (string), typeof (ChartBase), new PropertyMetadata((object) null, new PropertyChangedCallback(ChartBase.OnEffectiveThemeChanged)));
      ChartBase.ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof (ThemeVariant), typeof (ChartBase), new PropertyMetadata((object) default (ThemeVariant), new PropertyChangedCallback(ChartBase.OnThemeVariantChanged)));
      ChartBase.EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof (ThemeVariant), typeof (ChartBase), new PropertyMetadata((object) default (ThemeVariant), new PropertyChangedCallback(ChartBase.OnEffectiveThemeVariantChanged)));
      // Overrides the default style key so the control is themed with the style keyed on
      // ChartBase.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (ChartBase), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (ChartBase)));
    }

    /// <summary>
    /// Wires the object graph in an order that matters. ChartAreasManager must exist before
    /// RootSeries, XAxis or CoordinatesMapping are touched, because those properties delegate to
    /// it. The root series is then attached to this chart, the legend is created hidden, size, load
    /// and layout handlers are hooked, and the chart subscribes to its own hover events for
    /// highlighting. No rebuild happens here: chartLoaded and templateLoaded are both still false.
    /// </summary>
    public ChartBase()
    {
      this.UseLayoutRounding = true;
      this.MinHeight = 10.0;
      this.MinWidth = 10.0;
      // Data preprocessing runs on a background worker unless a user turns this off.
      this.ProcessDataSourceInBackgroundThread = true;
      this.AnimationManager.AnimationEnabled = this.EnableAnimation;
      Grid grid = new Grid();
      this.AreaMembersContainer = grid;
      this.ChartAreasManager = new ChartAreasManager(this);
      this.rootObjectModelNode = new ObjectModelNode((object) this);
      this.objectModelNode = new ObjectModelNode((object) this);
      this.rootObjectModelNode.AddPropertyChild(this.objectModelNode, (string) null);
      this.ChartState = BuildState.Loading;
      // Loaded through the shared static cache, so all charts share one dictionary instance.
      this.defaultDataTemplates = ChartBase.GetDefaultDataTemplates();
      this.axisAnnotationList = this.GetAxisAnnotationList();
      this.ChartPalette = new ChartPalette();
      this.ChartPalette.PropertyChanged += new PropertyChangedEventHandler(this.ChartPalette_PropertyChanged);
      // The root series needs its owner, chart and fixed Id "Root" before the axes and object
      // model nodes are linked to it below.
      this.RootSeries.Owner = (object) this;
      this.RootSeries.InternalySetChart = this;
      this.RootSeries.Id = "Root";
      this.RootSeries.EnableDataPointPopup = this.EnableDataPointPopup;
      this.RelativeDonutInnerCircleRadius = 0.25;
      this.ActualHighlightXCoordinateOnHover = false;
      this.HighlightDataPointOnHover = true;
      this.InnerGridSize = Size.Empty;
      this.InternalSeriesPath = this.SeriesPath;
      this.DataPointSubsamplingEnabledShadow = this.DataPointSubsamplingEnabled;
      this.InternalIs3D = false;
      // The legend starts collapsed, matching the LegendVisible default of false.
      this.Legend = new Legend();
      this.Legend.Margin = new Thickness(5.0);
      this.Legend.Visibility = Visibility.Collapsed;
      this.ObjectModelNode.AddPropertyChild(this.RootSeries.ObjectModelNode, "RootSeries");
      this.ObjectModelNode.AddPropertyChild(this.XAxis.ObjectModelNode, "XAxis");
      this.SizeChanged += new SizeChangedEventHandler(this.Chart_SizeChanged);
      this.Loaded += new RoutedEventHandler(this.Chart_Loaded);
      this.LayoutUpdated += new EventHandler(this.Chart_LayoutUpdated);
      this.MouseEnterDataPoint += new EventHandler<SelectedDataPointEventArgs>(this.Chart_MouseEnterDataPoint);
      this.MouseLeaveDataPoint += new EventHandler<SelectedDataPointEventArgs>(this.Chart_MouseLeaveDataPoint);
      // The selection collection is kept in sync with each point's Selected flag by the
      // collection-changed handler.
      this.SelectedDataPoints = new ObservableCollection<DataPoint>();
      this.SelectedDataPoints.CollectionChanged += new NotifyCollectionChangedEventHandler(this.SelectedDataPoints_CollectionChanged);
      // With AnimationOnLoad on, the first successful render starts an animation.
      this.toAnimateAfterVisualUpdate = this.AnimationOnLoad;
      // Binds InternalVisibility so that becoming visible can trigger the deferred size handling.
      this.SetupInternalVisibility();
    }

    /// <summary>
    /// The finalizer path only marks the chart disposed; handlers and resources are released only
    /// through Dispose().
    /// </summary>
    ~ChartBase() => this.Dispose(false);

    /// <summary>
    /// Finds the named template parts and hooks their size events, puts AreaMembersContainer into
    /// LayoutRoot, and gives ChartAreasManager its four stacks and spacers. Parts are fetched with
    /// "as", so a missing part becomes null. LayoutRoot, TopLeftCorner and InnerGrid are used at
    /// once, and the stacks too for pie charts, so the template must supply them. Finally it sets
    /// templateLoaded and requests a full rebuild.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // Records Name here; Name may only be set once the template is applied.
      this.nameCache = this.Name;
      this.TraceEnter("Applying Template");
      base.OnApplyTemplate();
      Licensing.VerifyLicense((FrameworkElement) this);
      this.InfoText = this.GetTemplateChild("InfoText") as TextBlock;
      this.LayoutRoot = this.GetTemplateChild("LayoutRoot") as Grid;
      this.LayoutRoot.SizeChanged += new SizeChangedEventHandler(this.LayoutRoot_SizeChanged);
      this.LayoutRoot.UseLayoutRounding = true;
      // The area container is created in the constructor and only enters the visual tree here.
      this.LayoutRoot.Children.Add((UIElement) this.AreaMembersContainer);
      this.ChartPopup = this.GetTemplateChild("ChartPopup") as DashboardPopup;
      this.PopupParent = this.GetTemplateChild("PopupParent") as Grid;
      this.TopLeftCorner = this.GetTemplateChild("TopLeftCorner") as Rectangle;
      this.TopLeftCorner.SizeChanged += new SizeChangedEventHandler(this.TopLeftCorner_SizeChanged);
      this.MeasuringGrid = this.GetTemplateChild("MeasuringGrid") as Grid;
      this.InnerGrid = this.GetTemplateChild("InnerGrid") as Grid;
      this.InnerGrid.UseLayoutRounding = true;
      this.InnerGrid.SizeChanged += new SizeChangedEventHandler(this.InnerGrid_SizeChanged);
      // Creates the ChartManipulationManager for this chart.
      this.SetInteractionEvents();
      this.CoordinatesMapping.IsHorizontal = this.IsHorizontal;
      this.CoordinatesMapping.Is3D = this.InternalIs3D;
      this.ChartAreasManager.TopStack = this.GetTemplateChild("TopStack") as StackPanel;
      this.ChartAreasManager.BottomStack = this.GetTemplateChild("BottomStack") as StackPanel;
      this.ChartAreasManager.LeftStack = this.GetTemplateChild("LeftStack") as StackPanel;
      this.ChartAreasManager.RightStack = this.GetTemplateChild("RightStack") as StackPanel;
      this.ChartAreasManager.TopSpacer = this.GetTemplateChild("TopSpacer") as Rectangle;
      this.ChartAreasManager.LeftSpacer = this.GetTemplateChild("LeftSpacer") as Rectangle;
      this.ChartAreasManager.BottomSpacer = this.GetTemplateChild("BottomSpacer") as Rectangle;
      this.ChartAreasManager.RightSpacer = this.GetTemplateChild("RightSpacer") as Rectangle;
      // Pie charts have no axes, so the side stacks stretch to fill the whole side instead of
      // sizing to axis content.
      if (this is PieChart)
      {
        this.ChartAreasManager.TopStack.HorizontalAlignment = HorizontalAlignment.Stretch;
        this.ChartAreasManager.BottomStack.HorizontalAlignment = HorizontalAlignment.Stretch;
        this.ChartAreasManager.LeftStack.VerticalAlignment = VerticalAlignment.Stretch;
        this.ChartAreasManager.RightStack.VerticalAlignment = VerticalAlignment.Stretch;
      }
      this.templateLoaded = true;
      this.InvalidateSeriesAndChartVisual("OnApplyTemplate()");
      this.TraceExit("Applying Template");
    }

    internal Size TopLeftCornerSize { get; private set; }

    /// <summary>
    /// The top-left corner's size is the offset at which the axis areas start, so each change is
    /// passed to ChartAreasManager.
    /// </summary>
    private void TopLeftCorner_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.TopLeftCornerSize = e.NewSize;
      this.ChartAreasManager.UpdateAxisAreasOffset(e.NewSize.Width, e.NewSize.Height);
    }

    public new event MouseEventHandler MouseEnter;

    public new event MouseEventHandler MouseLeave;

    public new event MouseButtonEventHandler MouseLeftButtonDown;

    public new event MouseButtonEventHandler MouseLeftButtonUp;

    public new event MouseEventHandler MouseMove;

    public new event MouseButtonEventHandler MouseRightButtonDown;

    public new event MouseButtonEventHandler MouseRightButtonUp;

    private void SetInteractionEvents()
    {
      this.manipulationManager = new ChartManipulationManager(this);
    }

    private void ManipulationManager_PointerEntered(object sender, PointerEventArgs e)
    {
    }

    private void ManipulationManager_PointerMoved(object sender, PointerEventArgs e)
    {
    }

    private void ManipulationManager_PointerExited(object sender, PointerEventArgs e)
    {
    }

    /// <summary>
    /// Left and right button handlers convert the position to CenterCanvas coordinates and share
    /// MouseButtonDown and MouseButtonUp. The right-button ones mark the event handled so it stops
    /// routing further up.
    /// </summary>
    private void Chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.MouseButtonDown(sender, e.GetPosition((IInputElement) this.CenterCanvas), true);
    }

    private void Chart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.MouseButtonUp(sender, e.GetPosition((IInputElement) this.CenterCanvas), true);
    }

    private void Chart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.MouseButtonDown(sender, e.GetPosition((IInputElement) this.CenterCanvas), false);
      e.Handled = true;
    }

    private void Chart_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.MouseButtonUp(sender, e.GetPosition((IInputElement) this.CenterCanvas), false);
      e.Handled = true;
    }

    /// <summary>
    /// These adapters convert routed mouse arguments into points and call the internal Point-based
    /// overloads below, which other chart classes can also call with a point directly.
    /// </summary>
    private void InnerGrid_MouseEnter(object sender, MouseEventArgs e) => this.InnerGrid_MouseEnter(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseMove(object sender, MouseEventArgs e) => this.InnerGrid_MouseMove(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseLeave(object sender, MouseEventArgs e) => this.InnerGrid_MouseLeave(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => this.InnerGrid_MouseLeftButtonDown(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => this.InnerGrid_MouseLeftButtonUp(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e) => this.InnerGrid_MouseRightButtonDown(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    private void InnerGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e) => this.InnerGrid_MouseRightButtonUp(sender, e.GetPosition((IInputElement) this.CenterCanvas));

    /// <summary>
    /// A chart enter is scheduled only if the pointer comes in inside the coordinate rectangle.
    /// Entering over an axis or legend is handled later by OnMouseMove, once the pointer reaches
    /// the plot area.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      if (!this.IsMouseInMainChartArea(e))
        return;
      this.mouseInMainChartArea = true;
      this.ScheduleMouseHandler(e.GetPosition((IInputElement) this.CenterCanvas), ChartBase.MouseActionKind.MouseEnter);
    }

    /// <summary>
    /// A leave is scheduled only when the pointer had been marked inside the plot area, so enter
    /// and leave stay paired.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      if (!this.mouseInMainChartArea)
        return;
      this.mouseInMainChartArea = false;
      this.ScheduleMouseHandler(e.GetPosition((IInputElement) this.CenterCanvas), ChartBase.MouseActionKind.MouseLeave);
    }

    /// <summary>
    /// Moves that start on a ResizableScrollBar are ignored, so dragging a scrollbar does not hover
    /// data. A move from inside to outside the rectangle schedules a leave; a move inside marks the
    /// flag and schedules a move.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (e.OriginalSource is ResizableScrollBar)
        return;
      bool inMainChartArea = this.IsMouseInMainChartArea(e);
      if (this.mouseInMainChartArea && !inMainChartArea)
      {
        this.mouseInMainChartArea = false;
        this.ScheduleMouseHandler(e.GetPosition((IInputElement) this.CenterCanvas), ChartBase.MouseActionKind.MouseLeave);
      }
      else if (inMainChartArea)
      {
        this.mouseInMainChartArea = true;
        this.ScheduleMouseHandler(e.GetPosition((IInputElement) this.CenterCanvas), ChartBase.MouseActionKind.MouseMove);
      }
    }

    /// <summary>
    /// Inclusive bounds against the mapping size. For example, with width 400, X of 0 and X of 400
    /// count as inside, while X of -0.5 or 400.5 do not.
    /// </summary>
    private bool IsMouseInMainChartArea(MouseEventArgs e)
    {
      Point position = e.GetPosition((IInputElement) this.CenterCanvas);
      return 0.0 <= position.X && position.X <= this.CoordinatesMapping.Width && 0.0 <= position.Y && position.Y <= this.CoordinatesMapping.Height;
    }

    /// <summary>
    /// Handles a button press in CenterCanvas coordinates. It updates the X-range highlight, raises
    /// the coordinate-system event, hit-tests for the series and point under the pointer, applies
    /// click selection (left button only), then raises the series event and the data-point event.
    /// Selection happens before the events, so handlers already see the new Selected state.
    /// </summary>
    internal void MouseButtonDown(object sender, Point position, bool left)
    {
      // While the left button is held, the press is ignored unless some subscriber or feature
      // would use it; see ToHandleMouseMovements.
      if (!this.ToHandleMouseMovements())
        return;
      DataPoint activeDataPoint = null;
      Series activeSeries = null;
      this.HandleCoordinateHighlight(position);
      object xCoordinate = this.CoordinatesMapping.XCoordinate(position);
      object yCoordinate = this.CoordinatesMapping.YCoordinate(position);
      if (xCoordinate != null && yCoordinate != null)
      {
        if (left && this.MouseLeftButtonDownOnCoordinateSystem != null)
          this.MouseLeftButtonDownOnCoordinateSystem((object) this, new CoordinateSystemPointEventArgs(xCoordinate, yCoordinate, position));
        else if (!left && this.MouseRightButtonDownOnCoordinateSystem != null)
          this.MouseRightButtonDownOnCoordinateSystem((object) this, new CoordinateSystemPointEventArgs(xCoordinate, yCoordinate, position));
      }
      this.RootSeries.GetActiveObjects(position, ref activeSeries, ref activeDataPoint);
      // Point and series selection are each enabled per series via its Actual... flags and apply
      // only to the left button. A click on empty space changes no selection here.
      if (activeDataPoint != null && left)
      {
        if (activeDataPoint.Series.ActualEnableDataPointSelectionOnMouseClick)
          this.HandleCLickonDataPoint(activeDataPoint);
        if (activeDataPoint.Series.ActualEnableSeriesSelectionOnMouseClick)
          this.HandleCLickonSeries(activeDataPoint);
      }
      if (activeSeries != null)
      {
        if (left && this.MouseLeftButtonDownOnSeries != null)
          this.MouseLeftButtonDownOnSeries((object) this, new SelectedSeriesEventArgs(activeSeries, position));
        else if (!left && this.MouseRightButtonDownOnSeries != null)
          this.MouseRightButtonDownOnSeries((object) this, new SelectedSeriesEventArgs(activeSeries, position));
      }
      if (activeDataPoint == null)
        return;
      if (left && this.MouseLeftButtonDownOnDataPoint != null)
        this.MouseLeftButtonDownOnDataPoint((object) this, new SelectedDataPointEventArgs(activeDataPoint, position));
      else
      {
        if (left || this.MouseRightButtonDownOnDataPoint == null)
          return;
        this.MouseRightButtonDownOnDataPoint((object) this, new SelectedDataPointEventArgs(activeDataPoint, position));
      }
    }

    /// <summary>
    /// Handles a button release. It stores the X value under the pointer in SelectedXCoordinate,
    /// even when that value is null. Events then fire in the order coordinate system, data point,
    /// series, which is not the order used on press.
    /// </summary>
    internal void MouseButtonUp(object sender, Point position, bool left)
    {
      if (!this.ToHandleMouseMovements())
        return;
      DataPoint dataPoint = null;
      Series series = null;
      this.SelectedXCoordinate = this.CoordinatesMapping.XCoordinate(position);
      object coordinate = this.CoordinatesMapping.YCoordinate(position);
      if (this.SelectedXCoordinate != null && coordinate != null)
      {
        if (left && this.MouseLeftButtonUpOnCoordinateSystem != null)
          this.MouseLeftButtonUpOnCoordinateSystem((object) this, new CoordinateSystemPointEventArgs(this.SelectedXCoordinate, coordinate, position));
        if (!left && this.MouseRightButtonUpOnCoordinateSystem != null)
          this.MouseRightButtonUpOnCoordinateSystem((object) this, new CoordinateSystemPointEventArgs(this.SelectedXCoordinate, coordinate, position));
      }
      this.RootSeries.GetActiveObjects(position, ref series, ref dataPoint);
      if (dataPoint != null)
      {
        if (left && this.MouseLeftButtonUpOnDataPoint != null)
          this.MouseLeftButtonUpOnDataPoint((object) this, new SelectedDataPointEventArgs(dataPoint, position));
        else if (!left && this.MouseRightButtonUpOnDataPoint != null)
          this.MouseRightButtonUpOnDataPoint((object) this, new SelectedDataPointEventArgs(dataPoint, position));
      }
      if (series == null)
        return;
      if (left && this.MouseLeftButtonUpOnSeries != null)
        this.MouseLeftButtonUpOnSeries((object) this, new SelectedSeriesEventArgs(series, position));
      else
      {
        if (left || this.MouseRightButtonUpOnSeries == null)
          return;
        this.MouseRightButtonUpOnSeries((object) this, new SelectedSeriesEventArgs(series, position));
      }
    }

    /// <summary>
    /// Forwards the enter to the main chart area, shows any prepared popup and schedules a hover
    /// enter at this point.
    /// </summary>
    internal void InnerGrid_MouseEnter(object sender, Point position)
    {
      this.ChartAreasManager.MainChartArea.OnMouseEnter(position);
      this.ShowPopup();
      this.ScheduleMouseHandler(position, ChartBase.MouseActionKind.MouseEnter);
    }

    /// <summary>
    /// Moves outside the coordinate rectangle are dropped, so the main area and hover logic only
    /// ever see positions inside the plot.
    /// </summary>
    internal void InnerGrid_MouseMove(object sender, Point position)
    {
      if (!this.MousePositionInsideMainChartArea(position))
        return;
      this.ChartAreasManager.MainChartArea.OnMouseMove(position);
      this.ScheduleMouseHandler(position, ChartBase.MouseActionKind.MouseMove);
    }

    internal void InnerGrid_MouseLeave(object sender, Point position)
    {
      this.HidePopup();
      this.ChartAreasManager.MainChartArea.OnMouseLeave(position);
      this.ScheduleMouseHandler(position, ChartBase.MouseActionKind.MouseLeave);
    }

    /// <summary>
    /// Capturing the mouse ensures the matching button-up reaches InnerGrid even if the button is
    /// released outside it. LeftMouseButtonDown makes ShowPopup hide rather than show while the
    /// button is held.
    /// </summary>
    internal void InnerGrid_MouseLeftButtonDown(object sender, Point position)
    {
      this.LeftMouseButtonDown = true;
      this.HidePopup();
      this.InnerGrid.CaptureMouse();
      this.HidePopup();
      this.ChartAreasManager.MainChartArea.OnMouseLeftButtonDown(position);
    }

    /// <summary>
    /// Releases the capture and clears the pressed flag before showing the popup, so ShowPopup
    /// takes its normal path.
    /// </summary>
    internal void InnerGrid_MouseLeftButtonUp(object sender, Point position)
    {
      this.LeftMouseButtonDown = false;
      this.InnerGrid.ReleaseMouseCapture();
      this.ShowPopup();
      this.ChartAreasManager.MainChartArea.OnMouseLeftButtonUp(position);
    }

    /// <summary>
    /// A right press hides the popup immediately instead of through its normal hide.
    /// </summary>
    internal void InnerGrid_MouseRightButtonDown(object sender, Point position)
    {
      if (this.ChartPopup != null)
        this.ChartPopup.HideNow();
      this.ChartAreasManager.MainChartArea.OnMouseRightButtonDown(position);
    }

    internal void InnerGrid_MouseRightButtonUp(object sender, Point position)
    {
      this.ShowPopup();
      this.ChartAreasManager.MainChartArea.OnMouseRightButtonUp(position);
    }

    /// <summary>
    /// Palette property changes need only a visual refresh, not a data rebuild.
    /// </summary>
    private void ChartPalette_PropertyChanged(object sender, PropertyChangedEventArgs e) => this.InvalidateChartVisual("Palette changed");

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    /// <summary>
    /// isDisposed is set before the isDisposing check, so a second Dispose or a later finalizer
    /// does nothing. On an explicit dispose the code unhooks the size, selection and layout
    /// handlers, disposes the palette and detaches the series data sources.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
      if (this.isDisposed)
        return;
      this.isDisposed = true;
      if (!isDisposing)
        return;
      if (this.LayoutRoot != null)
        this.LayoutRoot.SizeChanged -= new SizeChangedEventHandler(this.LayoutRoot_SizeChanged);
      this.SizeChanged -= new SizeChangedEventHandler(this.Chart_SizeChanged);
      if (this.InnerGrid != null)
        this.InnerGrid.SizeChanged -= new SizeChangedEventHandler(this.InnerGrid_SizeChanged);
      if (this.SelectedDataPoints != null)
        this.SelectedDataPoints.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.SelectedDataPoints_CollectionChanged);
      if (this.ChartPalette != null)
        this.ChartPalette.Dispose();
      this.RootSeries.DetachDataSources();
      this.LayoutUpdated -= new EventHandler(this.Chart_LayoutUpdated);
    }

    internal ObjectModelNode ObjectModelNode => this.objectModelNode;

    private void Chart_SizeChanged(object sender, SizeChangedEventArgs e) => this.HandleNewControlSize(e.NewSize);

    /// <summary>
    /// Works only with a positive size and an applied template that has a MainGrid. MainGrid gets
    /// the size minus Padding, clamped at zero. For example, 500x300 with padding 10 on each side
    /// gives 480x280. A full rebuild is requested, and the control clips to its own bounds. A size
    /// of exactly 0x0 hides the popup instead.
    /// </summary>
    private void HandleNewControlSize(Size newSize)
    {
      if (newSize.Width > 0.0 && newSize.Height > 0.0)
      {
        if (!(this.GetTemplateChild("MainGrid") is Grid templateChild))
          return;
        double width = Math.Max(0.0, newSize.Width - this.Padding.Left - this.Padding.Right);
        double height = Math.Max(0.0, newSize.Height - this.Padding.Top - this.Padding.Bottom);
        templateChild.Width = width;
        templateChild.Height = height;
        this.ChartControlSize = new Size(width, height);
        this.InvalidateSeriesAndChartVisual(string.Format("Chart_SizeChanged: ({0:N0},{1:N0})", (object) newSize.Width, (object) newSize.Height));
        this.Clip = (Geometry) new RectangleGeometry()
        {
          Rect = new Rect(0.0, 0.0, newSize.Width, newSize.Height)
        };
      }
      if (!(newSize.Width == 0.0 & newSize.Height == 0.0) || this.ChartPopup == null)
        return;
      this.ChartPopup.Hide();
    }

    /// <summary>
    /// LayoutUpdated fires for every layout pass. After data points exist, each pass sets
    /// ChartState to LayoutCompleted and allows the animation manager to animate again;
    /// FinishUpdatingChartVisual turns that permission off while it rebuilds.
    /// </summary>
    private void Chart_LayoutUpdated(object sender, EventArgs e)
    {
      if (this.objectId == 0)
        this.objectId = ++ChartBase.objectCount;
      if (!this.dataPointsCreated)
        return;
      this.ChartState = BuildState.LayoutCompleted;
      this.AnimationManager.CanAnimate = true;
    }

    internal ChartAreasManager ChartAreasManager { get; set; }

    internal StackPanel LeftLegendsPanel => this.ChartAreasManager.LeftLegendsPanel;

    internal StackPanel RightLegendsPanel => this.ChartAreasManager.RightLegendsPanel;

    internal StackPanel TopLegendsPanel => this.ChartAreasManager.TopLegendsPanel;

    internal StackPanel BottomLegendsPanel => this.ChartAreasManager.BottomLegendsPanel;

    internal Grid PopupParent { get; set; }

    /// <summary>
    /// Binding InternalVisibility to this control's own Visibility lets OnInternalVisibilityChanged
    /// observe visibility changes.
    /// </summary>
    private void SetupInternalVisibility()
    {
      this.internalVisibilityBinding = new Binding()
      {
        Path = new PropertyPath("Visibility", new object[0])
      };
      this.internalVisibilityBinding.Source = (object) this;
      this.SetBinding(ChartBase.InternalVisibilityProperty, (BindingBase) this.internalVisibilityBinding);
    }

    internal Visibility InternalVisibility
    {
      get => (Visibility) this.GetValue(ChartBase.InternalVisibilityProperty);
      set => this.SetValue(ChartBase.InternalVisibilityProperty, (object) value);
    }

    private static void OnInternalVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) => ((ChartBase) o).HandleVisibilityChange((Visibility) e.NewValue == Visibility.Visible);

    /// <summary>
    /// Updates skip charts that are not Visible, so when the chart becomes visible the current size
    /// is replayed, which queues a full rebuild. Becoming hidden needs no work here.
    /// </summary>
    private void HandleVisibilityChange(bool visible)
    {
      if (!visible)
        return;
      this.HandleNewControlSize(new Size(this.ActualWidth, this.ActualHeight));
    }

    /// <summary>
    /// Runs once: the handler unsubscribes itself. Setting chartLoaded satisfies one of the two
    /// preconditions of UpdateSeriesAndChartVisual. Theme and effective palette are resolved only
    /// now, when the chart is in the tree.
    /// </summary>
    private void Chart_Loaded(object sender, RoutedEventArgs e)
    {
      this.Loaded -= new RoutedEventHandler(this.Chart_Loaded);
      this.nameCache = this.Name;
      this.TraceEnter("Loading");
      this.chartLoaded = true;
      this.toAnimateAfterVisualUpdate = this.AnimationOnLoad;
      this.InvalidateSeriesAndChartVisual("Loading");
      Theming.UpdateTheme((IThemable) this);
      ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette((IPalettizable) this);
      this.TraceExit("Loading");
    }

    /// <summary>
    /// Only valid sizes are recorded. layoutRootSized and layoutRootSize then let ProcessLegend
    /// measure the legend panels.
    /// </summary>
    private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!Utils.IsValidActualSize((FrameworkElement) this.LayoutRoot))
        return;
      this.TraceEnter("LayoutRoot_SizeChanged = " + (object) e.NewSize);
      this.layoutRootSize = e.NewSize;
      this.layoutRootSized = true;
      this.TraceExit("LayoutRoot_SizeChanged");
    }

    /// <summary>
    /// Once InnerGrid reports a valid size larger than 2 in both directions, the handler
    /// unsubscribes itself, so it acts at most once. If the size differs from InnerGridSize, the
    /// coordinate mapping is resized with axis annotations refreshed, and a visual update is
    /// requested.
    /// </summary>
    private void InnerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      string reason = "InnerGrid_SizeChanged = " + (object) e.PreviousSize + " --> " + (object) e.NewSize;
      this.TraceEnter(reason);
      this.innerGridSized = false;
      if (Utils.IsValidActualSize((FrameworkElement) this.InnerGrid))
      {
        Size newSize = e.NewSize;
        if (newSize.Width > 2.0)
        {
          newSize = e.NewSize;
          if (newSize.Height > 2.0)
          {
            this.InnerGrid.SizeChanged -= new SizeChangedEventHandler(this.InnerGrid_SizeChanged);
            if (this.InnerGridSize != e.NewSize)
            {
              this.HandleCoordinateSystemSize(e.NewSize, true);
              this.InvalidateChartVisual(reason);
            }
          }
        }
      }
      this.TraceExit(reason);
    }

    internal void HandleCoordinateSystemSize(Size coordinateSystemSize) => this.HandleCoordinateSystemSize(coordinateSystemSize, false);

    /// <summary>
    /// Copies the new size into InnerGridSize and the coordinate mapping; pie charts also copy
    /// their start and end angles first. Axis annotations are resized only when asked and data
    /// points already exist. For XY charts, InnerGrid is clipped 100 units longer along one axis.
    /// For example, 400x300 in vertical orientation clips to 400x400, and in horizontal orientation
    /// to 500x300.
    /// </summary>
    private void HandleCoordinateSystemSize(
      Size coordinateSystemSize,
      bool refreshAxisAnnotations)
    {
      this.Trace("Invoked HandleCoordinateSystemSize(" + (object) coordinateSystemSize + ")");
      this.InnerGridSize = coordinateSystemSize;
      if (this is PieChart)
      {
        this.CoordinatesMapping.PieAngleBegin = (this as PieChart).StartingAngle;
        this.CoordinatesMapping.PieAngleEnd = (this as PieChart).EndingAngle;
      }
      this.CoordinatesMapping.Width = coordinateSystemSize.Width;
      this.CoordinatesMapping.Height = coordinateSystemSize.Height;
      if (refreshAxisAnnotations && this.dataPointsCreated)
        this.xyAreaResized = this.ChartAreasManager.SizeAxisAnnotations();
      if (!(this is XYChart))
        return;
      RectangleGeometry rectangleGeometry = new RectangleGeometry();
      rectangleGeometry.Rect = !this.IsHorizontal ? new Rect(0.0, 0.0, coordinateSystemSize.Width, coordinateSystemSize.Height + 100.0) : new Rect(0.0, 0.0, coordinateSystemSize.Width + 100.0, coordinateSystemSize.Height);
      if (this.InnerGrid == null)
        return;
      this.InnerGrid.Clip = (Geometry) rectangleGeometry;
    }

    /// <summary>
    /// SeriesShape selects templates by key in GetSeriesShapeInfo, so a change needs only a visual
    /// refresh.
    /// </summary>
    public string SeriesShape
    {
      get => (string) this.GetValue(ChartBase.SeriesShapeProperty);
      set => this.SetValue(ChartBase.SeriesShapeProperty, (object) value);
    }

    private static void OnSeriesShapeChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).InvalidateChartVisual("SeriesShape changed");
    }

    /// <summary>
    /// A series path change redefines which series exist, so it requests a full rebuild.
    /// </summary>
    public string SeriesPath
    {
      get => (string) this.GetValue(ChartBase.SeriesValueProperty);
      set => this.SetValue(ChartBase.SeriesValueProperty, (object) value);
    }

    private static void OnSeriesValueChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).InvalidateSeriesAndChartVisual("SeriesValue changed");
    }

    public string XPath
    {
      get => (string) this.GetValue(ChartBase.XPathProperty);
      set => this.SetValue(ChartBase.XPathProperty, (object) value);
    }

    /// <summary>
    /// The X path is pushed to the root series before the rebuild is queued, so the rebuild reads
    /// the new path.
    /// </summary>
    private static void OnXPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.RootSeries.XPath = (string) e.NewValue;
      chartBase.InvalidateSeriesAndChartVisual("OnXPathChanged");
    }

    internal double RelativeDonutInnerCircleRadius
    {
      get => (double) this.GetValue(ChartBase.RelativeDonutInnerCircleRadiusProperty);
      set => this.SetValue(ChartBase.RelativeDonutInnerCircleRadiusProperty, (object) value);
    }

    private static void OnRelativeDonutInnerCircleRadiusChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    internal double RelativeDonutOuterCircleRadius
    {
      get => (double) this.GetValue(ChartBase.RelativeDonutOuterCircleRadiusProperty);
      set => this.SetValue(ChartBase.RelativeDonutOuterCircleRadiusProperty, (object) value);
    }

    /// <summary>
    /// The outer donut radius is a fraction of the available radius; it goes straight to the
    /// coordinate mapping without invalidating the chart.
    /// </summary>
    private static void OnRelativeDonutOuterCircleRadiusChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.CoordinatesMapping.RelativeOuterCircleRadius = (double) e.NewValue;
    }

    public object DataSource
    {
      get => this.GetValue(ChartBase.DataSourceProperty);
      set => this.SetValue(ChartBase.DataSourceProperty, value);
    }

    /// <summary>
    /// Every assignment goes through InternalDataSource, which picks the route to the root series.
    /// The chart is then flagged to animate if data source changes should animate.
    /// </summary>
    private static void OnDataSourceChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.InternalDataSource = e.NewValue;
      chartBase.NotifyDataSourceChanged();
    }

    /// <summary>
    /// Only sets the one-shot animation flag; the rebuild that uses it is triggered elsewhere.
    /// </summary>
    internal void NotifyDataSourceChanged()
    {
      if (!this.AnimateOnDataSourceChange)
        return;
      this.toAnimateAfterVisualUpdate = true;
    }

    /// <summary>
    /// Short text describing a data source for trace messages. For example, a List&lt;int&gt;
    /// holding 5 items gives "{List`1[5]}", a non-collection object gives "{TypeName}", and null
    /// gives "{null}".
    /// </summary>
    internal static string ToString(object dataSource)
    {
      if (dataSource == null)
        return "{null}";
      string str = "{" + dataSource.GetType().Name;
      return dataSource is ICollection ? str + "[" + (object) ((ICollection) dataSource).Count + "]}" : str + "}";
    }

    internal string InternalSeriesPath { get; private set; }

    /// <summary>
    /// Once the transition manager exists, new data goes through it, so drill navigation can
    /// animate between old and new data; before that it goes straight to the root series. Either
    /// way, dataSourceWasSetByDrillDown records whether a drill is in progress.
    /// </summary>
    internal object InternalDataSource
    {
      get => this.internalDataSource;
      set
      {
        this.internalDataSource = value;
        this.dataSourceWasSetByDrillDown = this.inDrillDown;
        if (this.transitionManager != null)
          this.transitionManager.DataSource = this.internalDataSource;
        else
          this.SetDataSource(this.internalDataSource);
      }
    }

    /// <summary>
    /// Stores the data and hands it to the root series via DataSourceShadow. The setter of
    /// InternalDataSource is not involved, so this does not loop back through the transition
    /// manager.
    /// </summary>
    internal void SetDataSource(object newDataSource)
    {
      this.internalDataSource = newDataSource;
      this.dataSourceWasSetByDrillDown = this.inDrillDown;
      this.RootSeries.DataSourceShadow = newDataSource;
    }

    /// <summary>
    /// Mirrored from the background worker's percentage reports, 0 to 100.
    /// </summary>
    public int DataSourcePreprocessingProgress
    {
      get => (int) this.GetValue(ChartBase.DataSourcePreprocessingProgressProperty);
      set => this.SetValue(ChartBase.DataSourcePreprocessingProgressProperty, (object) value);
    }

    private static void OnDataSourcePreprocessingProgressChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    /// <summary>
    /// Absolute margins around the plot area. Left at the sentinel default, they are derived from
    /// InitialRelativeInnerMargins and the control size.
    /// </summary>
    public Thickness InnerMargins
    {
      get => (Thickness) this.GetValue(ChartBase.InnerMarginsProperty);
      set => this.SetValue(ChartBase.InnerMarginsProperty, (object) value);
    }

    private static void OnInnerMarginsChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).InvalidateSeriesAndChartVisual("InnerMargins changed");
    }

    /// <summary>
    /// Fractions of the control size used for margins when InnerMargins is unset; the default is
    /// 0.1 on each side. Subclasses can override the per-side Fraction properties below.
    /// </summary>
    public Thickness InitialRelativeInnerMargins
    {
      get => (Thickness) this.GetValue(ChartBase.InitialRelativeInnerMarginsProperty);
      set => this.SetValue(ChartBase.InitialRelativeInnerMarginsProperty, (object) value);
    }

    private static void OnInitialRelativeInnerMarginsChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).InvalidateSeriesAndChartVisual("InitialRelativeInnerMargins changed");
    }

    public Dock LegendDock
    {
      get => (Dock) this.GetValue(ChartBase.LegendDockProperty);
      set => this.SetValue(ChartBase.LegendDockProperty, (object) value);
    }

    private static void OnLegendDockChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).InvalidateChartVisual("LegendDock changed");
    }

    public Legend Legend
    {
      get => (Legend) this.GetValue(ChartBase.LegendProperty);
      set => this.SetValue(ChartBase.LegendProperty, (object) value);
    }

    private static void OnLegendChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    public bool LegendVisible
    {
      get => (bool) this.GetValue(ChartBase.LegendVisibleProperty);
      set => this.SetValue(ChartBase.LegendVisibleProperty, (object) value);
    }

    /// <summary>
    /// Sets the legend element's visibility directly as well as invalidating the chart.
    /// ProcessLegend also treats a legend whose own Visibility is Visible as shown.
    /// </summary>
    private static void OnLegendVisibleChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.Legend.Visibility = (bool) e.NewValue ? Visibility.Visible : Visibility.Collapsed;
      chartBase.InvalidateChartVisual("Legend visibility changed");
    }

    public bool GlareCoverVisible
    {
      get => (bool) this.GetValue(ChartBase.GlareCoverVisibleProperty);
      set => this.SetValue(ChartBase.GlareCoverVisibleProperty, (object) value);
    }

    /// <summary>
    /// Pie charts never get the glare overlay; only the visual refresh happens for them. For other
    /// charts the overlay is built from the name "Glare" through OverlayTypeConverter and added to
    /// the root series' overlays. Turning it off removes the stored instance.
    /// </summary>
    private static void OnGlareCoverVisibleChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      if (!(chartBase is PieChart))
      {
        if ((bool) e.NewValue)
        {
          chartBase.glareOverlay = new OverlayTypeConverter().ConvertFrom((object) "Glare") as Overlay;
          if (chartBase.glareOverlay != null)
            chartBase.RootSeries.Overlays.Add(chartBase.glareOverlay);
        }
        else
          chartBase.RootSeries.Overlays.Remove(chartBase.glareOverlay);
      }
      chartBase.InvalidateChartVisual("Glare Visibility Changed");
    }

    public LegendItemCollection LegendItemCollection
    {
      get => (LegendItemCollection) this.GetValue(ChartBase.LegendItemCollectionProperty);
      set => this.SetValue(ChartBase.LegendItemCollectionProperty, (object) value);
    }

    private static void OnLegendItemCollectionChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    public CompositeSeries SeriesHierarchyRoot => this.RootSeries;

    public ChartPalette ChartPalette { get; internal set; }

    public SelectionVisualHint SelectionVisualHint
    {
      get => (SelectionVisualHint) this.GetValue(ChartBase.SelectionVisualHintProperty);
      set => this.SetValue(ChartBase.SelectionVisualHintProperty, (object) value);
    }

    private static void OnSelectionVisualHintChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      (o as ChartBase).RootSeries.SelectionVisualHint = (SelectionVisualHint) e.NewValue;
    }

    public Palette Palette
    {
      get => (Palette) this.GetValue(ChartBase.PaletteProperty);
      set => this.SetValue(ChartBase.PaletteProperty, (object) value);
    }

    /// <summary>
    /// Setting Palette does not touch ChartPalette; only a change of EffectivePalette, handled
    /// below, reaches it.
    /// </summary>
    private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) => ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette((IPalettizable) (o as ChartBase));

    public Palette EffectivePalette
    {
      get => (Palette) this.GetValue(ChartBase.EffectivePaletteProperty);
      set => this.SetValue(ChartBase.EffectivePaletteProperty, (object) value);
    }

    /// <summary>
    /// Pushes the palette used for data points into ChartPalette, rebuilds legend items (only when
    /// data points exist and a legend is shown) so swatches match, and requests a visual refresh.
    /// </summary>
    private static void OnEffectivePaletteChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.ChartPalette.DataPointsPalette = (Palette) e.NewValue;
      chartBase.PopulateLegend();
      chartBase.InvalidateChartVisual("Effective palette changed");
    }

    public ChartAppearance Appearance
    {
      get => (ChartAppearance) this.GetValue(ChartBase.AppearanceProperty);
      set => this.SetValue(ChartBase.AppearanceProperty, (object) value);
    }

    private static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.ChartPalette.Appearance = (ChartAppearance) e.NewValue;
      chartBase.InvalidateChartVisual("Appearance changed");
    }

    public bool DataPointSubsamplingEnabled
    {
      get => (bool) this.GetValue(ChartBase.DataPointSubsamplingEnabledProperty);
      set => this.SetValue(ChartBase.DataPointSubsamplingEnabledProperty, (object) value);
    }

    /// <summary>
    /// Only the shadow copy read by other chart code is updated; no rebuild is queued, so the
    /// setting takes effect on the next update.
    /// </summary>
    private static void OnDataPointSubsamplingEnabledChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ((ChartBase) o).DataPointSubsamplingEnabledShadow = (bool) e.NewValue;
    }

    internal bool DataPointSubsamplingEnabledShadow { get; set; }

    public TimeContext TimeContext
    {
      get => (TimeContext) this.GetValue(ChartBase.TimeContextProperty);
      set => this.SetValue(ChartBase.TimeContextProperty, (object) value);
    }

    private static void OnTimeContextChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    public ObservableCollection<AnimationTiming> SeriesAnimationTimings => this.RootSeries.SubSeriesAnimationTimings;

    public CustomDrawingCanvas CustomDrawingCanvas => this.RootSeries.CustomDrawingCanvas;

    public SeriesCollection DataSeries
    {
      get => this.RootSeries.SubSeries;
      set => this.RootSeries.SubSeries = value;
    }

    public OverlayCollection Overlays
    {
      get => this.RootSeries.Overlays;
      set => this.RootSeries.Overlays = value;
    }

    /// <summary>
    /// A plain property with no change notification: changing it affects only later hover events.
    /// </summary>
    public bool HighlightDataPointOnHover { get; set; }

    /// <summary>
    /// Hover highlighting needs both the user setting and at least one series that needs point
    /// highlighting, as last computed after a data build.
    /// </summary>
    private bool ActualHighlightDataPointOnHover => this.HighlightDataPointOnHover && this.anySeriesNeedsDataPointHighlighting;

    public bool EnableDataPointSelectionOnMouseClick
    {
      get => this.RootSeries.EnableDataPointSelectionOnMouseClick;
      set => this.RootSeries.EnableDataPointSelectionOnMouseClick = value;
    }

    public bool EnableSeriesSelectionOnMouseClick
    {
      get => this.RootSeries.EnableSeriesSelectionOnMouseClick;
      set => this.RootSeries.EnableSeriesSelectionOnMouseClick = value;
    }

    public ObservableCollection<DataPoint> SelectedDataPoints { get; private set; }

    public object SelectedXCoordinate { get; private set; }

    public bool ProcessDataSourceInBackgroundThread { get; set; }

    public bool WaitingForEndUpdate { get; private set; }

    /// <summary>
    /// Between BeginUpdate and EndUpdate, FinishUpdatingChartVisual returns without rendering and
    /// Animate is deferred. The calls are not counted: one EndUpdate ends any number of BeginUpdate
    /// calls, and EndUpdate without BeginUpdate does nothing.
    /// </summary>
    public void BeginUpdate() => this.WaitingForEndUpdate = true;

    public void EndUpdate()
    {
      if (!this.WaitingForEndUpdate)
        return;
      this.WaitingForEndUpdate = false;
      // Invalidation happens before the deferred animation is queued, so the animation runs
      // against the rebuilt chart.
      this.InvalidateSeriesAndChartVisual("EndUpdate Invoked");
      if (!this.animationWaitingForEndUpdate)
        return;
      this.animationWaitingForEndUpdate = false;
      this.Animate(this.animationWaitingForEndUpdateDuration);
    }

    internal virtual bool ActualHighlightXCoordinateOnHover { get; set; }

    internal bool IsHorizontal => this.ChartAreasManager.IsHorizontal;

    /// <summary>
    /// Looked up once from the default data templates under "HighlightRectangle", then kept.
    /// </summary>
    internal DataTemplate ActualHighlightTemplate
    {
      get
      {
        if (this.highlightTemplate == null)
          this.highlightTemplate = this.DefaultDataTemplates[(object) "HighlightRectangle"] as DataTemplate;
        return this.highlightTemplate;
      }
    }

    /// <summary>
    /// The setter also records Name and keeps the coordinate mapping's 3D flag in step before
    /// requesting a visual refresh.
    /// </summary>
    internal bool InternalIs3D
    {
      get => this.is3D;
      set
      {
        this.nameCache = this.Name;
        this.is3D = value;
        this.CoordinatesMapping.Is3D = this.is3D;
        this.InvalidateChartVisual("OnIs3DChanged");
      }
    }

    /// <summary>
    /// Builds a fresh item collection from the series tree into the LegendItemCollection property.
    /// PopulateLegend fills the Legend element's own LegendItems separately.
    /// </summary>
    private void CreateLegendItems(Legend legend)
    {
      LegendItemCollection itemCollection = new LegendItemCollection();
      this.RootSeries.PopulateLegendItemCollection(itemCollection, legend);
      this.LegendItemCollection = itemCollection;
    }

    /// <summary>
    /// The build phase lives on the root object model node, so ChartState reads and writes that
    /// node.
    /// </summary>
    internal BuildState ChartState
    {
      get => this.rootObjectModelNode.BuildState;
      set => this.rootObjectModelNode.BuildState = value;
    }

    internal Size ChartControlSize { get; private set; }

    /// <summary>
    /// Control size minus legend margins, clamped at zero. For example, 600x400 with a 120-wide
    /// right legend and no other legends gives 480x400.
    /// </summary>
    internal Size ChartControlSizeCorrectedForLegendSize => new Size(Math.Max(0.0, this.ChartControlSize.Width - this.legendMargins.Left - this.legendMargins.Right), Math.Max(0.0, this.ChartControlSize.Height - this.legendMargins.Bottom - this.legendMargins.Top));

    internal RootSeries RootSeries => this.ChartAreasManager.RootSeries;

    internal Canvas HighlightCanvas => this.RootSeries.HighlightCanvas;

    public bool EnableShadows
    {
      get => (bool) this.GetValue(ChartBase.EnableShadowsProperty);
      set => this.SetValue(ChartBase.EnableShadowsProperty, (object) value);
    }

    private static void OnEnableShadowsChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.RootSeries.EnableShadows = (bool) e.NewValue;
      chartBase.InvalidateChartVisual("EnableShadows");
    }

    /// <summary>
    /// Keeps each point's Selected flag in step with the collection. Added items become selected.
    /// Removed items are deselected unless they are also being added back; for a plain Remove
    /// NewItems is null, so every removed point is deselected. Reset, Replace and Move change no
    /// flags. Setting Selected can call back into HandleDataPointSelectionChanged, whose Contains
    /// checks stop the loop.
    /// </summary>
    private void SelectedDataPoints_CollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (DataPoint newItem in (IEnumerable) e.NewItems)
          newItem.Selected = true;
      }
      else
      {
        if (e.Action != NotifyCollectionChangedAction.Remove)
          return;
        foreach (DataPoint oldItem in (IEnumerable) e.OldItems)
        {
          if (e.NewItems == null || !e.NewItems.Contains((object) oldItem))
            oldItem.Selected = false;
        }
      }
    }

    /// <summary>
    /// Hover highlighting is skipped for radar charts and when highlighting is off; otherwise the
    /// point's dynamic highlight is cleared on leave and set on enter below.
    /// </summary>
    private void Chart_MouseLeaveDataPoint(object sender, SelectedDataPointEventArgs e)
    {
      if (!this.ActualHighlightDataPointOnHover || e.DataPointContext.DataPoint == null || this is RadarChart)
        return;
      e.DataPointContext.DataPoint.DynamicHighlighted = false;
    }

    private void Chart_MouseEnterDataPoint(object sender, SelectedDataPointEventArgs e)
    {
      if (!this.ActualHighlightDataPointOnHover || e.DataPointContext.DataPoint == null || this is RadarChart)
        return;
      e.DataPointContext.DataPoint.DynamicHighlighted = true;
    }

    internal bool LeftMouseButtonDown { get; private set; }

    private bool MousePositionInsideMainChartArea(Point position) => 0.0 <= position.X && position.X <= this.CoordinatesMapping.Width && 0.0 <= position.Y && position.Y <= this.CoordinatesMapping.Height;

    /// <summary>
    /// Coalesces mouse events into one dispatcher callback. The latest position always wins. A
    /// pending leave can be replaced only by an enter, so leave then move is handled as a leave,
    /// while leave then enter is handled as an enter. Only the first event of a burst queues the
    /// callback.
    /// </summary>
    private void ScheduleMouseHandler(Point position, ChartBase.MouseActionKind mouseActionKind)
    {
      this.mousePosition = position;
      if (mouseActionKind == ChartBase.MouseActionKind.MouseEnter || this.mouseActionKind != ChartBase.MouseActionKind.MouseLeave)
        this.mouseActionKind = mouseActionKind;
      if (this.isMouseHandlingScheduled)
        return;
      this.isMouseHandlingScheduled = true;
      this.Dispatcher.BeginInvoke((Delegate) new Action(() => this.HandleMouse()), new object[0]);
    }

    /// <summary>
    /// The flag is cleared before handling, so events raised during handling can queue a new
    /// callback. The kind is reset afterwards, so the next burst starts fresh.
    /// </summary>
    private void HandleMouse()
    {
      this.isMouseHandlingScheduled = false;
      switch (this.mouseActionKind)
      {
        case ChartBase.MouseActionKind.MouseEnter:
          this.HandleMouseEnter(this.mousePosition);
          break;
        case ChartBase.MouseActionKind.MouseMove:
          this.HandleMouseMove(this.mousePosition);
          break;
        case ChartBase.MouseActionKind.MouseLeave:
          this.HandleMouseLeave(this.mousePosition);
          break;
        case ChartBase.MouseActionKind.MouseInactive:
          break;
      }
      this.mouseActionKind = ChartBase.MouseActionKind.MouseInactive;
    }

    private void HandleMouseEnter(Point position)
    {
      if (!this.ToHandleMouseMovements())
        return;
      try
      {
        this.MouseAtPosition(position);
      }
      catch (Exception ex)
      {
        Exception exception = ex.InnerException;
      }
    }

    /// <summary>
    /// Clears the X-range highlight by passing null bounds, raises leave events for the remembered
    /// point and series, forgets both, and hides all popups before reporting that the pointer left
    /// the coordinate system.
    /// </summary>
    private void HandleMouseLeave(Point position)
    {
      try
      {
        if (this.ActualHighlightXCoordinateOnHover && !(this is RadarChart))
          this.RootSeries.HighlightXYChartRange(this.XAxis.AxisMapping, (object) null, (object) null);
        if (this.activeDataPoint != null && this.MouseLeaveDataPoint != null)
          this.MouseLeaveDataPoint((object) this, new SelectedDataPointEventArgs(this.activeDataPoint, position));
        if (this.activeSeries != null && this.MouseLeaveSeries != null)
          this.MouseLeaveSeries((object) this, new SelectedSeriesEventArgs(this.activeSeries, position));
        this.activeDataPoint = null;
        this.activeSeries = null;
        this.HideAllPopupsNow();
        if (this.MouseLeaveCoordinateSystem != null)
          this.MouseLeaveCoordinateSystem((object) this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        Exception exception = ex.InnerException;
      }
    }

    /// <summary>
    /// Unlike button handling, the hover event passes the X and Y values even when either is null.
    /// The point and series hit test then runs through MouseAtPosition.
    /// </summary>
    private void HandleMouseMove(Point position)
    {
      if (!this.ToHandleMouseMovements())
        return;
      try
      {
        if (0.0 <= position.X && position.X <= this.CoordinatesMapping.Width && 0.0 <= position.Y && position.Y <= this.CoordinatesMapping.Height)
        {
          this.HandleCoordinateHighlight(position);
          object xCoordinate = this.CoordinatesMapping.XCoordinate(position);
          object yCoordinate = this.CoordinatesMapping.YCoordinate(position);
          if (this.MouseHoverOverCoordinateSystem != null)
            this.MouseHoverOverCoordinateSystem((object) this, new CoordinateSystemPointEventArgs(xCoordinate, yCoordinate, position));
          this.MouseAtPosition(position);
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// With the left button up this is always true. While it is held, mouse work continues only if
    /// a button or selection event has subscribers, popups or click selection are enabled, hover
    /// highlighting is active, or point enter/leave events have subscribers.
    /// </summary>
    private bool ToHandleMouseMovements() => !this.LeftMouseButtonDown || this.MouseLeftButtonDownOnCoordinateSystem != null || this.MouseLeftButtonDownOnDataPoint != null || this.MouseLeftButtonDownOnSeries != null || this.MouseLeftButtonUpOnCoordinateSystem != null || this.MouseLeftButtonUpOnDataPoint != null || this.MouseLeftButtonUpOnSeries != null || this.DataPointSelectionChanged != null || this.SeriesSelectionChanged != null || this.EnableDataPointPopup || this.EnableDataPointSelectionOnMouseClick || this.EnableSeriesSelectionOnMouseClick || this.ActualHighlightDataPointOnHover || this.MouseEnterDataPoint != null || this.MouseLeaveDataPoint != null;

    /// <summary>
    /// Hit-tests strictly inside CenterCanvas, excluding the edges; otherwise both results stay
    /// null. Leave events fire first (point, then series) and only if a series was active. The new
    /// objects are then stored, and enter events fire as series, then point. Finally the popup is
    /// drawn for the hovered point at the pointer position converted to PopupParent coordinates, or
    /// hidden when no point is under the pointer.
    /// </summary>
    private void MouseAtPosition(Point position)
    {
      DataPoint dataPoint = null;
      Series series = null;
      if (!this.ToHandleMouseMovements())
        return;
      if (0.0 < position.X && position.X < this.CenterCanvas.Width && 0.0 < position.Y && position.Y < this.CenterCanvas.Height)
        this.RootSeries.GetActiveObjects(position, ref series, ref dataPoint);
      bool pointChanged = dataPoint != this.activeDataPoint;
      bool seriesChanged = series != this.activeSeries;
      if (this.activeSeries != null)
      {
        if (pointChanged && this.activeDataPoint != null && this.MouseLeaveDataPoint != null)
          this.MouseLeaveDataPoint((object) this, new SelectedDataPointEventArgs(this.activeDataPoint, position));
        if (seriesChanged && this.MouseLeaveSeries != null)
          this.MouseLeaveSeries((object) this, new SelectedSeriesEventArgs(this.activeSeries, position));
      }
      this.activeDataPoint = dataPoint;
      this.activeSeries = series;
      if (seriesChanged && this.activeSeries != null && this.MouseEnterSeries != null)
        this.MouseEnterSeries((object) this, new SelectedSeriesEventArgs(this.activeSeries, position));
      if (pointChanged && this.activeDataPoint != null && this.MouseEnterDataPoint != null)
        this.MouseEnterDataPoint((object) this, new SelectedDataPointEventArgs(this.activeDataPoint, position));
      if (this.EnableDataPointPopup && this.activeDataPoint != null)
      {
        Point point = this.CenterCanvas.TransformToVisual((System.Windows.Media.Visual) this.PopupParent).Transform(position);
        this.RenderDataPointPopup(this.activeDataPoint, point);
      }
      else
      {
        if (!this.EnableDataPointPopup || this.activeDataPoint != null)
          return;
        this.HideDataPointPopup();
      }
    }

    /// <summary>
    /// Clearing Tag along with hiding marks the popup as not bound to any point.
    /// </summary>
    private void HideDataPointPopup()
    {
      if (this.ChartPopup == null)
        return;
      this.ChartPopup.Hide();
      this.ChartPopup.Tag = null;
    }

    /// <summary>
    /// Hides the main popup and every DashboardPopup child of InnerGrid, which is where CreatePopup
    /// places extra popups.
    /// </summary>
    internal void HideAllPopupsNow()
    {
      int hiddenCount = 0;
      if (this.ChartPopup != null)
        this.ChartPopup.HideNow();
      if (this.InnerGrid == null)
        return;
      foreach (UIElement child in this.InnerGrid.Children)
      {
        if (child is DashboardPopup)
        {
          (child as DashboardPopup).HideNow();
          ++hiddenCount;
        }
      }
    }

    /// <summary>
    /// Highlights the X value under the pointer. A vertical chart checks the Y mapping at the
    /// pointer's Y and reads X data from the pointer's X. A horizontal chart swaps the axes: it
    /// checks Y at the pointer's X and reads X data from the pointer's Y. A NaN logical Y means the
    /// pointer is outside the range, and the null bounds then clear the highlight.
    /// </summary>
    private void HandleCoordinateHighlight(Point position)
    {
      if (this is RadarChart || this.CenterCanvas == null || !this.ActualHighlightXCoordinateOnHover)
        return;
      object xValue = null;
      if (this.IsHorizontal)
        xValue = !double.IsNaN(this.CoordinatesMapping.YAxisMapping.Device2Logical(position.X)) ? this.CoordinatesMapping.XAxisMapping.Device2Data(position.Y) : (object) null;
      else if (!double.IsNaN(this.CoordinatesMapping.YAxisMapping.Device2Logical(position.Y)))
        xValue = this.CoordinatesMapping.XAxisMapping.Device2Data(position.X);
      this.RootSeries.HighlightXYChartRange(this.XAxis.AxisMapping, xValue, xValue);
    }

    /// <summary>
    /// Called when a point's Selected flag changes. It adds or removes the point from
    /// SelectedDataPoints, guarded by Contains so the collection handler's own Selected writes do
    /// not add duplicates, then raises DataPointSelectionChanged.
    /// </summary>
    internal void HandleDataPointSelectionChanged(DataPoint dataPoint)
    {
      if (dataPoint.Selected)
      {
        if (!this.SelectedDataPoints.Contains(dataPoint))
          this.SelectedDataPoints.Add(dataPoint);
      }
      else if (this.SelectedDataPoints.Contains(dataPoint))
        this.SelectedDataPoints.Remove(dataPoint);
      if (this.DataPointSelectionChanged == null)
        return;
      this.DataPointSelectionChanged((object) this, new SelectedDataPointEventArgs(dataPoint, new Point()));
    }

    internal void HandleSeriesSelectionChanged(Series series, MouseEventArgs e)
    {
      if (this.SeriesSelectionChanged == null)
        return;
      this.SeriesSelectionChanged((object) this, new SelectedSeriesEventArgs(series, new Point()));
    }

    /// <summary>
    /// Modifiers are compared for equality, so Ctrl+Shift counts as neither and falls through to
    /// plain selection. Ctrl toggles the point; a point that ends up deselected clears the anchor.
    /// Shift with an anchor in the same series selects the inclusive index range between them. A
    /// plain click clears that series' selection and selects the point. Other series keep their
    /// selection.
    /// </summary>
    private void HandleCLickonDataPoint(DataPoint dataPoint)
    {
      bool controlPressed = Keyboard.Modifiers == ModifierKeys.Control;
      bool shiftPressed = Keyboard.Modifiers == ModifierKeys.Shift;
      if (dataPoint == null)
      {
        this.RootSeries.SelectAllPoints(false);
        this.lastSelectedPoint = null;
      }
      else if (controlPressed)
      {
        bool state = !dataPoint.Selected;
        dataPoint.Selected = state;
        this.Trace("Ctrl pressed - " + (state ? "select " : "unselect ") + dataPoint.X.ToString());
        if (!dataPoint.Selected)
          dataPoint = null;
      }
      else if (shiftPressed && this.lastSelectedPoint != null && dataPoint.Series == this.lastSelectedPoint.Series)
      {
        int index1 = dataPoint.Index;
        int index2 = this.lastSelectedPoint.Index;
        // Inclusive range by Index into the series' points. For example, anchor 7 and click 3
        // select points 3 to 7; points outside the range keep their state, and the clicked point
        // becomes the new anchor.
        for (int index3 = Math.Min(index1, index2); index3 <= Math.Max(index1, index2); ++index3)
          dataPoint.Series.DataPoints[index3].Selected = true;
        this.Trace("Shift pressed - interval " + index1.ToString() + " - " + index2.ToString());
      }
      else
      {
        dataPoint.Series.SelectAllPoints(false);
        dataPoint.Selected = true;
        this.Trace("Standard DataPoint Selection: " + dataPoint.X.ToString());
      }
      this.lastSelectedPoint = dataPoint;
    }

    /// <summary>
    /// Ctrl toggles the clicked point's series. A plain click deselects every series and selects
    /// this one. A null point clears all series selection and the point anchor.
    /// </summary>
    private void HandleCLickonSeries(DataPoint dataPoint)
    {
      if (dataPoint == null)
      {
        this.RootSeries.SelectAllSeries(false);
        this.lastSelectedPoint = null;
      }
      else if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        Series series = dataPoint.Series;
        bool state = !series.Selected;
        series.Selected = state;
      }
      else
      {
        this.RootSeries.SelectAllSeries(false);
        dataPoint.Series.Selected = true;
      }
    }

    internal ChartKind ChartKind { get; set; }

    public Axis XAxis
    {
      get => this.ChartAreasManager.XAxis;
      set => this.ChartAreasManager.XAxis = value;
    }

    public Axis YAxis
    {
      get => this.ChartAreasManager.YAxis;
      set => this.ChartAreasManager.YAxis = value;
    }

    /// <summary>
    /// Unset margins become 10% of the inner grid's size on each side. For example, 500x300 gives
    /// left and right 50, top and bottom 30.
    /// </summary>
    internal Thickness ActualInnerMargins
    {
      get
      {
        if (!(this.InnerMargins == ChartBase.defaultInnerMargins))
          return this.InnerMargins;
        Size size = Utils.MeaningFulSize((FrameworkElement) this.InnerGrid);
        return new Thickness(0.1 * size.Width, 0.1 * size.Height, 0.1 * size.Width, 0.1 * size.Height);
      }
    }

    internal virtual double LeftMarginFraction => this.InitialRelativeInnerMargins.Left;

    internal virtual double TopMarginFraction => this.InitialRelativeInnerMargins.Top;

    internal virtual double RightMarginFraction => this.InitialRelativeInnerMargins.Right;

    internal virtual double BottomMarginFraction => this.InitialRelativeInnerMargins.Bottom;

    /// <summary>
    /// Starts from explicit InnerMargins or from the side fractions times the control size. It
    /// subtracts the legend panel on the same side, clamps at zero and rounds. For example, width
    /// 600 with right fraction 0.1 gives 60; a 45-wide right legend leaves 15, and an 80-wide one
    /// leaves 0.
    /// </summary>
    internal Thickness GetInnerMarginsCorrectedForLegendSize()
    {
      Size size = this.ChartControlSize;
      double rightLegendWidth = this.LegendPanelSize(this.RightLegendsPanel).Width;
      double leftLegendWidth = this.LegendPanelSize(this.LeftLegendsPanel).Width;
      double topLegendHeight = this.LegendPanelSize(this.TopLegendsPanel).Height;
      double bottomLegendHeight = this.LegendPanelSize(this.BottomLegendsPanel).Height;
      Thickness thickness = !(this.InnerMargins != ChartBase.defaultInnerMargins) ? new Thickness(this.LeftMarginFraction * size.Width, this.TopMarginFraction * size.Height, this.RightMarginFraction * size.Width, this.BottomMarginFraction * size.Height) : this.InnerMargins;
      double top = thickness.Top;
      double left = thickness.Left;
      double right = thickness.Right;
      double bottom = thickness.Bottom;
      double rightWithoutLegend = Math.Max(0.0, right - rightLegendWidth);
      double leftWithoutLegend = Math.Max(0.0, left - leftLegendWidth);
      double topWithoutLegend = Math.Max(0.0, top - topLegendHeight);
      double bottomWithoutLegend = Math.Max(0.0, bottom - bottomLegendHeight);
      double roundedRight = Math.Round(rightWithoutLegend);
      double roundedLeft = Math.Round(leftWithoutLegend);
      double roundedTop = Math.Round(topWithoutLegend);
      double roundedBottom = Math.Round(bottomWithoutLegend);
      return new Thickness(roundedLeft, roundedTop, roundedRight, roundedBottom);
    }

    /// <summary>
    /// Returns zero size if reading the panel's desired size throws, for instance when the panel is
    /// null because the template has not been applied.
    /// </summary>
    private Size LegendPanelSize(Panel panel)
    {
      try
      {
        return panel.DesiredSize;
      }
      catch
      {
        return new Size(0.0, 0.0);
      }
    }

    /// <summary>
    /// Pie charts have no Y axis. If the series tree needs a shared Y axis and none exists, one is
    /// created and registered in the object model. Otherwise the first axis that is not the X axis
    /// becomes YAxis, or YAxis stays null when there is none.
    /// </summary>
    private void MakeSureThereIsGlobalYAxis()
    {
      if (this is PieChart)
        return;
      if (this.RootSeries.NeedsGlobalYAxis())
      {
        if (this.YAxis == null)
        {
          this.Trace("Created global y-axis");
          this.YAxis = new Axis();
          this.YAxis.IsSecondaryYAxis = false;
          this.ObjectModelNode.AddPropertyChild(this.YAxis.ObjectModelNode, "YAxis");
        }
      }
      else
      {
        this.YAxis = null;
        foreach (Axis axis in this.ChartAreasManager.AllAxes)
        {
          if (axis != this.XAxis)
          {
            this.YAxis = axis;
            this.Trace("Global y-axis taken from series");
            break;
          }
        }
      }
    }

    /// <summary>
    /// Resetting the pending level to None makes the following invalidation queue a new dispatcher
    /// callback even if one is already waiting.
    /// </summary>
    internal void HandleRedefinedDataSource()
    {
      this.updateLevel = ChartBase.ChartUpdateLevel.None;
      this.InvalidateSeriesAndChartVisual("RedefinedDataSource");
    }

    internal void InvalidateSeriesAndChartVisual(string reason) => this.ScheduleUpdate(ChartBase.ChartUpdateLevel.SeriesAndChartVisual, reason);

    internal void InvalidateCoordinateRanges(string reason) => this.ScheduleUpdate(ChartBase.ChartUpdateLevel.AfterCoordinateRangesChanged, reason);

    internal void InvalidateChartVisual(string reason) => this.ScheduleUpdate(ChartBase.ChartUpdateLevel.ChartVisual, reason);

    /// <summary>
    /// Levels are ordered None &lt; ChartVisual &lt; AfterCoordinateRangesChanged &lt;
    /// SeriesAndChartVisual, and a request only ever raises the pending level. For example,
    /// ChartVisual pending and then SeriesAndChartVisual requested leaves one callback that does
    /// the full rebuild. While the background worker runs, requests go to the delayed slot and are
    /// replayed when it finishes.
    /// </summary>
    private void ScheduleUpdate(ChartBase.ChartUpdateLevel level, string reason)
    {
      // Marks the chart as building for the animation manager; FinishUpdatingChartVisual clears
      // this on every path it reaches.
      this.AnimationManager.ChartInBuildingMode = true;
      if (this.backgroundWorkerActive)
      {
        if (level <= this.delayedUpdateLevel)
          return;
        this.Trace("~~~ " + (object) level + " invalidated(" + reason + ") - upgrade update from " + (object) this.updateLevel + " to " + (object) level);
        this.delayedUpdateLevel = level;
        this.delayedUpdateReason = reason;
      }
      else
      {
        this.HideAllPopupsNow();
        if (this.updateLevel == ChartBase.ChartUpdateLevel.None)
        {
          this.updateLevel = level;
          this.Trace("### " + (object) level + " invalidated(" + reason + ") - update scheduled ");
          this.updateReason = reason;
          this.Dispatcher.BeginInvoke((Delegate) new Action(() => this.DoScheduledUpdate()), new object[0]);
        }
        else if (level > this.updateLevel)
        {
          this.Trace("~~~ " + (object) level + " invalidated(" + reason + ") - upgrade update from " + (object) this.updateLevel + " to " + (object) level);
          this.updateLevel = level;
          this.updateReason = reason;
        }
        else
          this.Trace("~~~ " + (object) level + " invalidated(" + reason + ") - update already scheduled for " + (object) this.updateLevel);
      }
    }

    /// <summary>
    /// Replays at most one delayed request (the deepest one recorded) and clears the slot. This
    /// runs after the worker flag has dropped, so the request is queued normally.
    /// </summary>
    private void ProcessDelayedUpdateScheduling()
    {
      if (this.delayedUpdateLevel != ChartBase.ChartUpdateLevel.None)
        this.ScheduleUpdate(this.delayedUpdateLevel, this.delayedUpdateReason);
      this.delayedUpdateLevel = ChartBase.ChartUpdateLevel.None;
      this.delayedUpdateReason = "";
    }

    /// <summary>
    /// If a worker started after this callback was queued, the pending level is handed back to
    /// ScheduleUpdate, which parks it in the delayed slot. Otherwise the single pending level runs.
    /// Exceptions end the update after tracing, and the level is reset in both cases so the next
    /// invalidation queues a fresh callback.
    /// </summary>
    internal void DoScheduledUpdate()
    {
      if (this.backgroundWorkerActive)
      {
        this.ScheduleUpdate(this.updateLevel, this.updateReason);
      }
      else
      {
        try
        {
          if (this.updateLevel != ChartBase.ChartUpdateLevel.None)
            this.TraceEnter("### Update" + (object) this.updateLevel + "(" + this.updateReason + ") - invoked ");
          switch (this.updateLevel)
          {
            case ChartBase.ChartUpdateLevel.ChartVisual:
              this.UpdateChartVisual(this.updateReason);
              break;
            case ChartBase.ChartUpdateLevel.AfterCoordinateRangesChanged:
              this.UpdateAfterCoordinateRangesChanged(this.updateReason);
              break;
            case ChartBase.ChartUpdateLevel.SeriesAndChartVisual:
              this.UpdateSeriesAndChartVisual(this.updateReason);
              break;
          }
          if (this.updateLevel != ChartBase.ChartUpdateLevel.None)
            this.TraceExit("### Update" + (object) this.updateLevel + "(" + this.updateReason + ") - end ");
        }
        catch (Exception ex)
        {
          this.TraceExit("### Update failed due to exception: " + ex.Message);
        }
        this.updateLevel = ChartBase.ChartUpdateLevel.None;
        this.updateReason = "";
      }
    }

    /// <summary>
    /// Full rebuild. It needs the control loaded, the template applied, a data source on every
    /// series and an X axis; otherwise it returns and waits for a later invalidation. It resets
    /// hover state, rebuilds axes and group series, then preprocesses data either on a
    /// BackgroundWorker or synchronously, before the second part builds points and renders.
    /// </summary>
    internal void UpdateSeriesAndChartVisual(string reason)
    {
      if (!this.chartLoaded || !this.templateLoaded || !this.RootSeries.EachSeriesHasDataSource() || this.XAxis == null)
      {
        this.Trace("UpdateSeriesAndChartVisual(" + reason + ") - nothing to do");
      }
      else
      {
        this.TraceEnter("UpdateSeriesAndChartVisual(" + reason + ")");
        this.CoordinatesMapping.PieRadiusReduction = 0.0;
        this.activeDataPoint = null;
        this.activeSeries = null;
        this.ChartState = BuildState.CreatingDataTree;
        this.RootSeries.RestoreDynamicParents();
        this.dataPointsCreated = false;
        this.MakeSureThereIsGlobalYAxis();
        foreach (Axis allAxis in this.ChartAreasManager.AllAxes)
          allAxis.Initialize();
        this.ChartAreasManager.AllAxes.CombineSameNameAxes();
        this.RootSeries.CreateGroupSeries();
        if (this.ProcessDataSourceInBackgroundThread)
        {
          // The worker is created while the UI context is current, so its progress and completion
          // handlers come back on the UI thread, where the second part must run.
          this.SynchronizationContext = SynchronizationContext.Current;
          this.backgroundWorker = new BackgroundWorker();
          this.backgroundWorker.DoWork += new DoWorkEventHandler(this.BackgroundWorkerDoWork);
          this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorkerRunWorkerCompleted);
          this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
          this.backgroundWorker.WorkerReportsProgress = true;
          this.Trace(">>>>>>>>>>>>>>>>> Going Background >>>>>>>>>>>>>>>>>>>>>>>");
          this.backgroundWorkerActive = true;
          this.backgroundWorker.RunWorkerAsync();
        }
        else
        {
          this.RootSeries.PreprocessDataSource();
          this.UpdateSeriesAndChartVisualSecondPart();
        }
      }
    }

    public RunWorkerCompletedEventHandler backgroundWorker_RunWorkerCompleted { get; set; }

    private void backgroundWorker_ProgressChanged(
      object sender,
      ProgressChangedEventArgs e)
    {
      if (this.DataSourcePreprocessingProgressChanged != null)
        this.DataSourcePreprocessingProgressChanged((object) this, e);
      this.DataSourcePreprocessingProgress = e.ProgressPercentage;
    }

    /// <summary>
    /// Runs on a worker thread: only data source preprocessing happens off the UI thread.
    /// </summary>
    private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
    {
      this.TraceEnter("Background Work");
      this.RootSeries.PreprocessDataSource();
      this.TraceExit("Background Work");
    }

    /// <summary>
    /// The worker flag is cleared before the second part so FinishUpdatingChartVisual is no longer
    /// blocked. Delayed requests are replayed only after the chart has been built from the current
    /// data.
    /// </summary>
    private void BackgroundWorkerRunWorkerCompleted(
      object sender,
      RunWorkerCompletedEventArgs e)
    {
      this.SynchronizationContext = null;
      this.backgroundWorkerActive = false;
      if (e.Error == null)
        this.UpdateSeriesAndChartVisualSecondPart();
      else
        this.CreateExceptionTraceInControl(e.Error);
      this.ProcessDelayedUpdateScheduling();
    }

    /// <summary>
    /// Runs on the UI thread after preprocessing. It initializes areas, builds data points, raises
    /// DataStructureCreated, settles the X range, prepares the object model and sizes axis
    /// annotations. It renders only when annotation sizing succeeded, and finally recomputes
    /// whether any series needs hover highlighting.
    /// </summary>
    private void UpdateSeriesAndChartVisualSecondPart()
    {
      this.ChartAreasManager.InitializeChartAreas();
      this.ObjectModelNode.Remove(this.ChartState);
      // When all X values are equal, the X dimension's min equals its max. Registering the XY
      // chart's explicit range start and end, when set, gives the axis a non-zero span.
      if (this is XYChart && this.XAxis.AxisMapping.Dimension != null && object.Equals(this.XAxis.AxisMapping.Dimension.MinValue, this.XAxis.AxisMapping.Dimension.MaxValue))
      {
        if ((this as XYChart).XRangeStart != null)
          this.XAxis.AxisMapping.Dimension.RegisterValue((this as XYChart).XRangeStart);
        if ((this as XYChart).XRangeEnd != null)
          this.XAxis.AxisMapping.Dimension.RegisterValue((this as XYChart).XRangeEnd);
      }
      this.ProcessAfterDataSource();
      this.RootSeries.CreateDataPoints();
      this.dataPointsCreated = true;
      if (this.DataStructureCreated != null)
        this.DataStructureCreated((object) this, EventArgs.Empty);
      this.ChartAreasManager.UpdateXStart();
      this.ChartAreasManager.UpdateXEnd();
      this.PrepareObjectModelForRendering();
      this.xyAreaResized = this.ChartAreasManager.SizeAxisAnnotations();
      if (this.xyAreaResized)
        this.FinishUpdatingChartVisual("UpdateDataPointsAndVisual()");
      this.anySeriesNeedsDataPointHighlighting = this.RootSeries.NeedsDataPointHighlighting();
      this.TraceExit("UpdateSeriesAndChartVisual");
    }

    /// <summary>
    /// Used when only the visible coordinate range changed: data points are recreated from already
    /// preprocessed data, without axis reinitialization or background work, and rendering happens
    /// only if axis annotations were sized earlier.
    /// </summary>
    internal void UpdateAfterCoordinateRangesChanged(string reason)
    {
      XYChart xyChart = this as XYChart;
      string str = "";
      if (xyChart != null)
        str = string.Format(": {0} -- {1}", xyChart.ActualXRangeStart, xyChart.ActualXRangeEnd);
      this.TraceEnter("UpdateAfterXRangeChanged(" + reason + ")" + str);
      this.RootSeries.CreateDataPoints();
      this.PrepareObjectModelForRendering();
      if (this.xyAreaResized)
        this.FinishUpdatingChartVisual("UpdateAfterXRangeChanged(" + reason + ")");
      this.TraceExit("UpdateAfterXRangeChanged");
    }

    /// <summary>
    /// Charts that are not Visible skip the work entirely; HandleVisibilityChange queues a rebuild
    /// once they become visible.
    /// </summary>
    internal void UpdateChartVisual(string reason)
    {
      if (this.Visibility != Visibility.Visible)
        return;
      this.PrepareObjectModelForRendering();
      this.FinishUpdatingChartVisual(reason);
    }

    /// <summary>
    /// Renders unless the chart is hidden, between BeginUpdate and EndUpdate, or preprocessing.
    /// Legends are built and measured before area sizes are set, so legend space is known. Drawing
    /// also needs the template, an inner grid above 2x2 and sized annotations. The one-shot
    /// animation is consumed afterwards, except for renders requested for animation and data set by
    /// a drill. Errors reset building mode and go to CreateExceptionTraceInControl.
    /// </summary>
    internal void FinishUpdatingChartVisual(string reason)
    {
      if (this.Visibility != Visibility.Visible || this.WaitingForEndUpdate || this.backgroundWorkerActive)
        return;
      try
      {
        this.TraceEnter("FinishUpdatingChartVisual(" + reason + ")");
        if (this.xyAreaResized)
          this.ChartAreasManager.SizeAxisAnnotations();
        if (this.dataPointsCreated)
        {
          if (this is XYChart)
            (this as XYChart).UpdateActualLogicalXRange();
          // Animation is held off while the chart rebuilds; the next LayoutUpdated after points
          // exist allows it again.
          this.AnimationManager.CanAnimate = false;
          this.CreateLegendItems(this.Legend);
          this.ProcessLegend();
          this.ChartAreasManager.InitializeAreasSizes();
          if (this.exceptionMessageElement != null)
          {
            this.InnerGrid.Children.Remove(this.exceptionMessageElement);
            this.exceptionMessageElement = null;
          }
          if (this.templateLoaded && this.InnerGridValidSize && this.xyAreaResized)
          {
            this.ChartState = BuildState.CreatingVisualTree;
            this.RootSeries.UpdateVisibleYRange();
            this.HideAllPopupsNow();
            this.CoordinatesMapping.Is3D = this.InternalIs3D;
            if (this is PieChart)
              this.CoordinatesMapping.PreparePieDounutParameters(this);
            if (this is XYChart)
              (this as XYChart).UpdateActualXRange();
            this.ChartAreasManager.RenderChartAreas();
            this.AfterUpdatingChartVisual();
            if (reason != "Animation" && !this.dataSourceWasSetByDrillDown && this.toAnimateAfterVisualUpdate)
            {
              this.toAnimateAfterVisualUpdate = false;
              this.AnimationManager.ChartInBuildingMode = false;
              this.AnimationManager.ProcessChartAnimation(this);
            }
          }
        }
        // Building mode is cleared on every path, whether or not rendering happened, so the
        // animation manager is not left blocked.
        this.AnimationManager.ChartInBuildingMode = false;
        this.TraceExit("FinishUpdatingChartVisual");
      }
      catch (Exception ex)
      {
        this.AnimationManager.ChartInBuildingMode = false;
        this.CreateExceptionTraceInControl(ex);
      }
    }

    private void StartAnimation() => this.AnimationManager.ProcessChartAnimation(this);

    internal void UpdateLegend()
    {
      this.CreateLegendItems(this.Legend);
      this.ProcessLegend();
    }

    /// <summary>
    /// Creates the transition manager on the first render that has a data source, copying the drill
    /// durations. It then raises CustomDrawing and ChartVisualUpdated, in that order, with the
    /// build state set to CustomDrawing. Exceptions from handlers go to
    /// CreateExceptionTraceInControl.
    /// </summary>
    internal void AfterUpdatingChartVisual()
    {
      try
      {
        if (this.transitionManager == null && this.InternalDataSource != null)
        {
          this.transitionManager = new TransitionManager(this);
          this.transitionManager.DrillDownTransitionDuration = this.DrillDownTransitionDuration;
          this.transitionManager.DrillBackTransitionDuration = this.DrillBackTransitionDuration;
          this.transitionManager.TransitionCompleted += new EventHandler(this.transitionManager_TransitionCompleted);
        }
        this.ChartState = BuildState.CustomDrawing;
        if (this.CustomDrawing != null)
          this.CustomDrawing((object) this, EventArgs.Empty);
        if (this.ChartVisualUpdated == null)
          return;
        this.ChartVisualUpdated((object) this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        this.CreateExceptionTraceInControl(ex);
      }
    }

    /// <summary>
    /// Subclass hook that runs after preprocessing and before data points are created; the base
    /// does nothing.
    /// </summary>
    internal virtual void ProcessAfterDataSource()
    {
    }

    /// <summary>
    /// Resets computed min/max values, composes series and handles missing points before choosing
    /// the Y axis. The Y mapping is then taken from YAxis, so a usable axis must exist at this
    /// point.
    /// </summary>
    private void PrepareObjectModelForRendering()
    {
      this.TraceEnter(nameof (PrepareObjectModelForRendering));
      this.ChartAreasManager.CoordinatesMapping.InitializeComputedMinMaxValues();
      this.RootSeries.ProcessSeriesComposition();
      this.RootSeries.ProcessMissingPoints();
      this.ChartState = BuildState.DataTreeCreated;
      this.ChartAreasManager.FindValidYAxis();
      this.MakeSureThereIsGlobalYAxis();
      this.CoordinatesMapping.YAxisMapping = this.YAxis.AxisMapping;
      this.TraceExit(nameof (PrepareObjectModelForRendering));
    }

    /// <summary>
    /// Computes legendMargins from the measured legend panels. A legend counts as shown if
    /// LegendVisible is set or its own Visibility is Visible. It returns early, keeping the old
    /// margins, when LayoutRoot has no size yet. A shown legend is detached and reattached at its
    /// dock so dock changes apply. A hidden one is detached and its margins become zero.
    /// </summary>
    private void ProcessLegend()
    {
      double leftLegendWidth = 0.0;
      double topLegendHeight = 0.0;
      double rightLegendWidth = 0.0;
      double bottomLegendHeight = 0.0;
      if (this.Legend != null)
      {
        bool visible = this.LegendVisible || this.Legend != null && this.Legend.Visibility == Visibility.Visible;
        bool isShown = this.Legend.Parent != null;
        // The palette's colour count must match the series tree before legend items pick their
        // colours.
        this.ChartPalette.NumberOfColors = this.RootSeries.GetNumberOfColors();
        if (visible)
        {
          if (!this.layoutRootSized)
            return;
          if (this.Legend.Parent != null)
            Utils.Detach((FrameworkElement) this.Legend);
          this.PopulateLegend();
          if (this.Legend.LegendItems.Count > 0)
          {
            this.AttachLegend();
            Size availableSize = this.layoutRootSize;
            this.LeftLegendsPanel.Measure(availableSize);
            this.TopLegendsPanel.Measure(availableSize);
            this.RightLegendsPanel.Measure(availableSize);
            this.BottomLegendsPanel.Measure(availableSize);
            leftLegendWidth = this.LeftLegendsPanel.DesiredSize.Width;
            topLegendHeight = this.TopLegendsPanel.DesiredSize.Height;
            rightLegendWidth = this.RightLegendsPanel.DesiredSize.Width;
            bottomLegendHeight = this.BottomLegendsPanel.DesiredSize.Height;
          }
        }
        else if (isShown)
          Utils.Detach((FrameworkElement) this.Legend);
      }
      this.legendMargins = new Thickness(leftLegendWidth, topLegendHeight, rightLegendWidth, bottomLegendHeight);
    }

    /// <summary>
    /// Fills the Legend element's items only when data points exist and a legend is shown;
    /// otherwise it leaves the items unchanged.
    /// </summary>
    private void PopulateLegend()
    {
      if (!this.dataPointsCreated || !this.LegendVisible && (this.Legend == null || this.Legend.Visibility != Visibility.Visible))
        return;
      this.ChartPalette.NumberOfColors = this.RootSeries.GetNumberOfColors();
      LegendItemCollection itemCollection = new LegendItemCollection();
      this.RootSeries.PopulateLegendItemCollection(itemCollection, this.Legend);
      this.Legend.LegendItems = itemCollection;
    }

    /// <summary>
    /// Left and right legends are centred vertically. Top and bottom legends are forced to a single
    /// horizontal row and centred. A missing panel leaves the legend unattached but still
    /// configured.
    /// </summary>
    private void AttachLegend()
    {
      switch (this.LegendDock)
      {
        case Dock.Left:
          if (this.LeftLegendsPanel != null)
            this.LeftLegendsPanel.Children.Add((UIElement) this.Legend);
          this.Legend.VerticalAlignment = VerticalAlignment.Center;
          break;
        case Dock.Right:
          if (this.RightLegendsPanel != null)
          {
            this.RightLegendsPanel.Children.Add((UIElement) this.Legend);
            this.RightLegendsPanel.VerticalAlignment = VerticalAlignment.Stretch;
          }
          this.Legend.VerticalAlignment = VerticalAlignment.Center;
          break;
        case Dock.Top:
          this.Legend.HorizontalAlignment = HorizontalAlignment.Center;
          this.Legend.NumberOfRows = 1;
          this.Legend.Orientation = Common.LegendItemOrientation.Horizontal;
          if (this.TopLegendsPanel == null)
            break;
          this.TopLegendsPanel.Children.Add((UIElement) this.Legend);
          break;
        case Dock.Bottom:
          this.Legend.HorizontalAlignment = HorizontalAlignment.Center;
          this.Legend.NumberOfRows = 1;
          this.Legend.Orientation = Common.LegendItemOrientation.Horizontal;
          if (this.BottomLegendsPanel == null)
            break;
          this.BottomLegendsPanel.Children.Add((UIElement) this.Legend);
          break;
      }
    }

    internal Size InnerGridSize { get; set; }

    /// <summary>
    /// The inner grid counts as usable only above 2 units in both directions, matching the
    /// threshold in InnerGrid_SizeChanged.
    /// </summary>
    private bool InnerGridValidSize
    {
      get
      {
        Size innerGridSize = this.InnerGridSize;
        if (innerGridSize.Width > 2.0)
        {
          innerGridSize = this.InnerGridSize;
          return innerGridSize.Height > 2.0;
        }
        return false;
      }
    }

    private void CreateExceptionTraceInControl(Exception ex)
    {
    }

    private void transitionManager_TransitionCompleted(object sender, EventArgs e)
    {
      if (this.DrillAnimationCompleted == null)
        return;
      this.DrillAnimationCompleted((object) this, EventArgs.Empty);
    }

    internal void UpdateDefaultPalette()
    {
      int numberOfColors = this.RootSeries.GetNumberOfColors();
      this.ChartPalette.NumberOfColors = numberOfColors;
    }

    /// <summary>
    /// Measures an element with unlimited space. An element with no parent is added to
    /// MeasuringGrid for the measurement and removed afterwards. Size.Empty comes back when it has
    /// no parent and there is no measuring grid.
    /// </summary>
    internal Size Measure(FrameworkElement FE)
    {
      Size size = Size.Empty;
      if (FE.Parent != null)
      {
        FE.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        size = FE.DesiredSize;
      }
      else if (this.MeasuringGrid != null)
      {
        this.MeasuringGrid.Children.Add((UIElement) FE);
        FE.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        size = FE.DesiredSize;
        this.MeasuringGrid.Children.Remove((UIElement) FE);
      }
      return size;
    }

    /// <summary>
    /// The counter passed by reference accumulates through the series tree walk, giving the series'
    /// position in traversal order.
    /// </summary>
    internal int SeriesIndex(Series s)
    {
      int seriesCount = 0;
      return this.RootSeries.SeriesIndex(ref seriesCount, s);
    }

    internal static void Dump(string title, FrameworkElement fe, int depth)
    {
      string indent = "";
      for (int index = 0; index < depth; ++index)
        indent += "  ";
      string leftTop = "";
      double left = (double) fe.GetValue(Canvas.LeftProperty);
      double top = (double) fe.GetValue(Canvas.TopProperty);
      if (!double.IsNaN(left) || !double.IsNaN(top))
        leftTop = " Left=" + (object) left + " Top=" + (object) top;
      string prefix = fe is TextBlock ? "(" + fe.GetType().Name + " \"" + (fe as TextBlock).Text + "\" " : "(" + fe.GetType().Name + " ";
      string message = prefix + fe.GetHashCode().ToString("X") + ") AW=" + (object) fe.ActualWidth + " AH=" + (object) fe.ActualHeight + " W=" + (object) fe.Width + " H=" + (object) fe.Height + " DS=" + fe.DesiredSize.ToString() + leftTop;
      if (!(fe is Panel panel))
        return;
      for (int index = 0; index < panel.Children.Count; ++index)
      {
        if (panel.Children[index] is FrameworkElement child)
          ChartBase.Dump((string) null, child, depth + 1);
      }
    }

    internal Grid AreaMembersContainer { get; set; }

    internal Grid InnerGrid { get; set; }

    internal Rectangle TopLeftCorner { get; private set; }

    internal Canvas DataPointAnnotationCanvas => this.RootSeries.DataPointAnnotationCanvas;

    internal Canvas CenterCanvas => this.RootSeries.CenterCanvas;

    internal Canvas ShadowCanvas => this.RootSeries.ShadowCanvas;

    internal ChartCoordinatesMapping CoordinatesMapping
    {
      get => this.ChartAreasManager.CoordinatesMapping;
      set => this.ChartAreasManager.CoordinatesMapping = value;
    }

    internal DashboardPopup ChartPopup { get; set; }

    /// <summary>
    /// Normally already set by the constructor from the shared cache; this fallback loads a copy
    /// directly, outside that cache.
    /// </summary>
    internal ResourceDictionary DefaultDataTemplates
    {
      get
      {
        if (this.defaultDataTemplates == null)
          this.defaultDataTemplates = Utils.LoadFromEmbededResources(typeof (ChartBase), "Chart.DefaultDataTemplates.xaml") as ResourceDictionary;
        return this.defaultDataTemplates;
      }
    }

    internal AxisAnnotationSchemeCollection AxisAnnotationList => this.axisAnnotationList;

    public Animator Animator { get; set; }

    /// <summary>
    /// Created lazily. DefaultAnimator returns null until the root series has a visual, so this can
    /// return null and try again on a later call.
    /// </summary>
    public Animator ActualAnimator
    {
      get
      {
        if (this.Animator == null)
          this.Animator = this.DefaultAnimator();
        return this.Animator;
      }
    }

    /// <summary>
    /// Builds a chart-level animator that drives the root series' animator with the current
    /// AnimationDuration.
    /// </summary>
    internal virtual Animator DefaultAnimator()
    {
      if (this.RootSeries.ChartVisual == null)
        return null;
      this.defaultAnimator = new ChartAnimator();
      this.defaultAnimator.Chart = this;
      this.defaultAnimator.SeriesAnimator = this.RootSeries.ActualAnimator;
      this.defaultAnimator.SeriesAnimationDuration = this.AnimationDuration;
      return (Animator) this.defaultAnimator;
    }

    /// <summary>
    /// Between BeginUpdate and EndUpdate only the latest requested duration is remembered;
    /// otherwise an animator is appended to the animation manager at once.
    /// </summary>
    public void Animate(TimeSpan duration)
    {
      if (this.WaitingForEndUpdate)
      {
        this.animationWaitingForEndUpdate = true;
        this.animationWaitingForEndUpdateDuration = duration;
      }
      else
        this.AnimationManager.AppendAnimator(this, duration);
    }

    public void Animate() => this.Animate(this.AnimationDuration);

    public bool EnableAnimation
    {
      get => (bool) this.GetValue(ChartBase.EnableAnimationProperty);
      set => this.SetValue(ChartBase.EnableAnimationProperty, (object) value);
    }

    private static void OnEnableAnimationChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      if (chartBase.AnimationManager == null)
        return;
      chartBase.AnimationManager.AnimationEnabled = (bool) e.NewValue;
    }

    public bool AnimationOnLoad
    {
      get => (bool) this.GetValue(ChartBase.AnimationOnLoadProperty);
      set => this.SetValue(ChartBase.AnimationOnLoadProperty, (object) value);
    }

    /// <summary>
    /// Turning this on or off also changes whether the next render animates.
    /// </summary>
    private static void OnAnimationOnLoadChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.toAnimateAfterVisualUpdate = (bool) e.NewValue;
    }

    public bool AnimateOnDataSourceChange
    {
      get => (bool) this.GetValue(ChartBase.AnimateOnDataSourceChangeProperty);
      set => this.SetValue(ChartBase.AnimateOnDataSourceChangeProperty, (object) value);
    }

    private static void OnAnimateOnDataSourceChangeChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    public TimeSpan AnimationDuration
    {
      get => (TimeSpan) this.GetValue(ChartBase.AnimationDurationProperty);
      set => this.SetValue(ChartBase.AnimationDurationProperty, (object) value);
    }

    private static void OnAnimationDurationChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
    }

    internal void HandleAnimationOnLoadCompleted()
    {
      if (this.AnimationCompleted == null)
        return;
      this.AnimationCompleted((object) this, EventArgs.Empty);
    }

    internal void Trace(string message)
    {
    }

    internal void TraceEnter(string message)
    {
    }

    internal void TraceExit(string message)
    {
    }

    internal static ResourceDictionary GetDefaultDataTemplates() => ChartBase.LoadFromEmbededResources("Chart.DefaultDataTemplates.xaml") as ResourceDictionary;

    internal static ResourceDictionary GetMarkerStyles() => ChartBase.LoadFromEmbededResources("Markers.xaml") as ResourceDictionary;

    /// <summary>
    /// Reads the "Values" entry of the axis annotation templates directly, outside the shared
    /// resource cache.
    /// </summary>
    internal AxisAnnotationSchemeCollection GetAxisAnnotationList() => (Utils.LoadFromEmbededResources(typeof (ChartBase), "AxisAnnotationTemplates.xaml") as ResourceDictionary)[(object) "Values"] as AxisAnnotationSchemeCollection;

    /// <summary>
    /// Loads an embedded resource once per process and returns the same instance to every caller.
    /// The lock allows callers on different threads, and a null load result is cached as well.
    /// </summary>
    internal static object LoadFromEmbededResources(string resourceName)
    {
      lock (ChartBase.resourceDictionaries)
      {
        object o = null;
        if (ChartBase.resourceDictionaries.TryGetValue(resourceName, out o))
          return o;
        object embededResources = Utils.LoadFromEmbededResources(typeof (ChartBase), resourceName);
        ChartBase.resourceDictionaries.Add(resourceName, embededResources);
        return embededResources;
      }
    }

    public bool EnableDataPointPopup
    {
      get => (bool) this.GetValue(ChartBase.EnableDataPointPopupProperty);
      set => this.SetValue(ChartBase.EnableDataPointPopupProperty, (object) value);
    }

    /// <summary>
    /// Forwarded to the root series, which holds the setting that series popups use.
    /// </summary>
    private static void OnEnableDataPointPopupChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.RootSeries.EnableDataPointPopup = (bool) e.NewValue;
    }

    /// <summary>
    /// While the left button is held the popup is hidden at once. Otherwise it is shown only if it
    /// has a value or index, the chart is not a radar chart and popups are enabled. It is
    /// positioned at the data point popup's point inside PopupParent when there is one, and
    /// relative to the chart otherwise.
    /// </summary>
    internal void ShowPopup()
    {
      if (this.ChartPopup == null)
        return;
      if (this.LeftMouseButtonDown)
      {
        this.ChartPopup.HideNow();
      }
      else
      {
        if (this.ChartPopup.Value == null && this.ChartPopup.Index == null || this is RadarChart || !this.EnableDataPointPopup)
          return;
        if (this.DataPointPopup != null)
        {
          this.DataPointPopup.UpdateContext();
          this.ChartPopup.Show((FrameworkElement) this.PopupParent, new Point?(this.DataPointPopup.DataPointPosition()));
        }
        else
          this.ChartPopup.Show((FrameworkElement) this);
      }
    }

    internal void HidePopup()
    {
      if (this.ChartPopup == null)
        return;
      this.ChartPopup.Hide();
    }

    /// <summary>
    /// New popups go into InnerGrid so HideAllPopupsNow can find and hide them.
    /// </summary>
    internal DashboardPopup CreatePopup()
    {
      DashboardPopup popup = new DashboardPopup();
      this.InnerGrid.Children.Add((UIElement) popup);
      return popup;
    }

    public DataPointPopup DataPointPopup
    {
      get => this.RootSeries.DataPointPopup;
      set => this.RootSeries.DataPointPopup = value;
    }

    /// <summary>
    /// The hovered series' effective popup becomes the chart's current popup, so ShowPopup later
    /// positions that one.
    /// </summary>
    private void RenderDataPointPopup(DataPoint activeDataPoint, Point position)
    {
      if (!this.EnableDataPointPopup || activeDataPoint == null)
        return;
      DataPointPopup actualDataPointPopup = activeDataPoint.Series.ActualDataPointPopup;
      this.DataPointPopup = actualDataPointPopup;
      actualDataPointPopup.CreateVisual(activeDataPoint, position);
    }

    /// <summary>
    /// Collapsed and Hidden both compare above Visible, so either hides the popup before the
    /// visibility changes.
    /// </summary>
    public new Visibility Visibility
    {
      get => base.Visibility;
      set
      {
        if (this.ChartPopup != null && value > Visibility.Visible)
          this.ChartPopup.Hide();
        base.Visibility = value;
      }
    }

    /// <summary>
    /// Needs the transition manager, which exists only after a render that had a data source.
    /// inDrillDown is set first so the data source the drill assigns is recorded as drill-set.
    /// </summary>
    public void BeginDrillDown(object drillTarget)
    {
      this.inDrillDown = true;
      this.transitionManager.BeginDrillDown(drillTarget);
    }

    public void BeginDrillUp() => this.transitionManager.BeginDrillUp();

    public void BeginDrillUp(int numberOfStepsBack) => this.transitionManager.BeginDrillUp(numberOfStepsBack);

    public void CancelDrill()
    {
    }

    /// <summary>
    /// Compares depths to pick the transition. For example, depth 1 to 3 drills down once toward
    /// the new target, 3 to 1 drills up 2 steps, and an equal depth only stores the state.
    /// </summary>
    public DrillDownState DrillDownState
    {
      get => this.drillDownState;
      set
      {
        DrillDownState drillDownState = this.drillDownState;
        this.drillDownState = value;
        if (this.drillDownState.Depth > drillDownState.Depth)
          this.BeginDrillDown(value.Target);
        else
        {
          if (this.drillDownState.Depth >= drillDownState.Depth)
            return;
          this.BeginDrillUp(drillDownState.Depth - this.drillDownState.Depth);
        }
      }
    }

    public TimeSpan DrillDownTransitionDuration
    {
      get => (TimeSpan) this.GetValue(ChartBase.DrillDownTransitionDurationProperty);
      set => this.SetValue(ChartBase.DrillDownTransitionDurationProperty, (object) value);
    }

    /// <summary>
    /// Durations are forwarded only if the transition manager exists; otherwise
    /// AfterUpdatingChartVisual copies the current values when it creates the manager.
    /// </summary>
    private static void OnDrillDownTransitionDurationChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      if (chartBase.transitionManager == null)
        return;
      chartBase.transitionManager.DrillDownTransitionDuration = (TimeSpan) e.NewValue;
    }

    public TimeSpan DrillBackTransitionDuration
    {
      get => (TimeSpan) this.GetValue(ChartBase.DrillBackTransitionDurationProperty);
      set => this.SetValue(ChartBase.DrillBackTransitionDurationProperty, (object) value);
    }

    private static void OnDrillBackTransitionDurationChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      if (chartBase.transitionManager == null)
        return;
      chartBase.transitionManager.DrillBackTransitionDuration = (TimeSpan) e.NewValue;
    }

    public string Theme
    {
      get => (string) this.GetValue(ChartBase.ThemeProperty);
      set => this.SetValue(ChartBase.ThemeProperty, (object) value);
    }

    /// <summary>
    /// Theme and ThemeVariant changes both go through Theming.UpdateTheme.
    /// </summary>
    private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) => Theming.UpdateTheme((IThemable) (o as ChartBase));

    public string EffectiveTheme
    {
      get => (string) this.GetValue(ChartBase.EffectiveThemeProperty);
      set => this.SetValue(ChartBase.EffectiveThemeProperty, (object) value);
    }

    private static void OnEffectiveThemeChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.OnEffectiveThemeChanged((string) e.OldValue, (string) e.NewValue);
    }

    private void OnEffectiveThemeChanged(string oldValue, string newValue)
    {
    }

    public ThemeVariant ThemeVariant
    {
      get => (ThemeVariant) this.GetValue(ChartBase.ThemeVariantProperty);
      set => this.SetValue(ChartBase.ThemeVariantProperty, (object) value);
    }

    private static void OnThemeVariantChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      Theming.UpdateTheme((IThemable) (o as ChartBase));
    }

    public ThemeVariant EffectiveThemeVariant
    {
      get => (ThemeVariant) this.GetValue(ChartBase.EffectiveThemeVariantProperty);
      set => this.SetValue(ChartBase.EffectiveThemeVariantProperty, (object) value);
    }

    private static void OnEffectiveThemeVariantChanged(
      DependencyObject o,
      DependencyPropertyChangedEventArgs e)
    {
      ChartBase chartBase = (ChartBase) o;
      chartBase.OnEffectiveThemeVariantChanged((ThemeVariant) e.OldValue, (ThemeVariant) e.NewValue);
    }

    private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
    {
    }

    internal DataTemplate GetSeriesShapeTemplate(string seriesType) => this.GetSeriesShapeInfo(seriesType) as DataTemplate;

    /// <summary>
    /// Looks up a template keyed "SeriesShape.&lt;shape&gt;.&lt;type&gt;". For example, shape
    /// "Rounded" and type "Bar" give "SeriesShape.Rounded.Bar". An empty shape or a failed lookup
    /// returns null.
    /// </summary>
    internal object GetSeriesShapeInfo(string seriesType)
    {
      if (string.IsNullOrEmpty(this.SeriesShape))
        return null;
      try
      {
        return this.DefaultDataTemplates[(object) ("SeriesShape." + this.SeriesShape + "." + seriesType)];
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Pending mouse action for HandleMouse; MouseInactive means nothing is pending.
    /// </summary>
    private enum MouseActionKind
    {
      MouseEnter,
      MouseMove,
      MouseLeave,
      MouseInactive,
    }

    /// <summary>
    /// Declaration order is the depth order ScheduleUpdate compares with: each later level includes
    /// the work of the earlier ones.
    /// </summary>
    private enum ChartUpdateLevel
    {
      None,
      ChartVisual,
      AfterCoordinateRangesChanged,
      SeriesAndChartVisual,
    }
  }
}
