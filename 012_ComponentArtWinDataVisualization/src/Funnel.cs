/*
 * Draws a funnel chart inside a Grid of five canvases. Segment shapes go on the central canvas,
 * and labels and background are rendered onto the side and background canvases by a
 * FunellLabelsAndBackground helper. Segments come from four built-in sample values or from
 * DataSource, where each item becomes a FunnelSegment that is linked to the next and bound through
 * ValuePath, LabelPath, ColorPath and InnerColorPath. Almost every property change goes through
 * QueueUpdateVisual, which merges bursts of changes into one dispatcher call of UpdateVisual. That
 * call syncs the shared FunnelGeometry, fetches palette colors, sizes each segment by its share of
 * the total, renders labels and rebuilds the legend. Nothing is drawn until Loaded has fired and a
 * positive size has been recorded.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    #region Funnel Class

    /// <summary>
    /// A Grid-based chart control. All segments share one FunnelGeometry instance, so a change to
    /// that object's ratios affects every segment at the next render.
    /// </summary>
    public class Funnel : Grid, IControl, IDisposable, IThemable, IPalettizable
    {
        // Local members
        private DataTemplate centerLabelsTemplate;
        /// <summary>
        /// Cached fallback templates, filled lazily from the embedded default templates when no
        /// user template is set.
        /// </summary>
        private DataTemplate leftLabelsTemplate;
        private DataTemplate rightLabelsTemplate;
        /// <summary>
        /// Cached default brushes from DefaultValues(), used only while the matching dependency
        /// property has no value of its own.
        /// </summary>
        private Brush leftStripesBrush;
        private Brush leftSegmentLinesBrush;
        private Brush rightStripesBrush;
        private Brush rightSegmentLinesBrush;
        /// <summary>
        /// Binding that mirrors this control's own Visibility into InternalVisibility, so that
        /// becoming visible can trigger a redraw.
        /// </summary>
        private Binding internalVisibilityBinding;
        /// <summary>
        /// Palette colors sized to the current segment count. GetSegmentColors refills this on
        /// every UpdateVisual, and it is set to null when the effective palette changes.
        /// </summary>
        private Color[] segmentColors;
        /// <summary>
        /// The last resolved data source. It can differ from the DataSource property, because
        /// CreateSegmentsFromDataSource replaces it with a provider's Data or an IListSource's
        /// list.
        /// </summary>
        private object dataSource;
        /// <summary>
        /// Kept so HandleDataSource can detach this exact handler from the previous collection
        /// before attaching to a new one.
        /// </summary>
        private NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler;
        /// <summary>
        /// True between QueueUpdateVisual posting a dispatcher call and UpdateVisual running. While
        /// it is true, further queue requests are dropped, so many property changes cost one
        /// redraw.
        /// </summary>
        private bool isVisualUpdateQueued;
        /// <summary>
        /// Created on the first UpdateVisual and then reused for every later label and background
        /// render.
        /// </summary>
        private FunellLabelsAndBackground funellLabelsAndBackground;
        /// <summary>
        /// Lazily loaded dictionary of default brushes. See DefaultValues().
        /// </summary>
        internal ResourceDictionary defaultValues;
        /// <summary>
        /// Built by the ActualAnimator getter and replayed by DoAnimation. DoAnimation does nothing
        /// while this is null.
        /// </summary>
        private CompositeAnimator actualAnimator;
        private bool animationScheduled;

        // Constructor
        public Funnel()
        {
            // Builds the columns and canvases before anything else, because later steps such as
            // test segment creation and rendering rely on Canvas and its siblings existing.
            InitializeStructure();
            // The percentage properties are stored as fractions in the geometry. For example, the
            // default neck radius of 25 becomes 0.25, and the default gap of 1 becomes 0.01.
            // Because default values never raise the changed callbacks, they must be copied here
            // explicitly.
            Geometry = new FunnelGeometry();
            Geometry.RelativeNeckHeight = RelativeNeckHeight * 0.01;
            Geometry.RelativeNeckRadius = RelativeNeckRadius * 0.01;
            Geometry.RelativeSegmentGap = RelativeSegmentGap * 0.01;

            // Setup the size-monitoring logic
            Size = Size.Empty;
            // Empty size and IsLoaded false keep RenderFunnel a no-op until both Funnel_Loaded and
            // a usable SizeChanged (or a visibility change) have occurred.
            IsLoaded = false;
            SizeChanged += new SizeChangedEventHandler(Funnel_SizeChanged);
            Loaded += new RoutedEventHandler(Funnel_Loaded);
            SetupInternalVisibility();

            // Create test segments
            #region Create Test Segments
            CreateTestSegments();
            #endregion
        }

        /// <summary>
        /// Dispose performs no cleanup.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs once. The handler removes itself first, so a later Loaded event, such as after
        /// re-parenting, does not repeat theme and palette resolution.
        /// </summary>
        private void Funnel_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Funnel_Loaded;
            // Palette and theme are resolved before IsLoaded is set and the first render runs, so
            // that first render already uses the effective palette.
            ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette(this);
            Theming.UpdateTheme(this);
            IsLoaded = true;
            UpdateVisual();
            Licensing.VerifyLicense(this);
        }
        
        /// <summary>
        /// Records the new size and rebuilds the visual tree. Equal sizes are ignored, and so are
        /// empty, NaN, zero or negative sizes, so Size keeps the last usable value while the
        /// control is collapsed or not yet measured.
        /// </summary>
        private void Funnel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize == e.PreviousSize)
                return;
            Size s = e.NewSize;
            if (s.IsEmpty || double.IsNaN(s.Width) || double.IsNaN(s.Height) || s.Width <= 0 || s.Height <= 0)
                return;
            Size = s;
            // Recreates the columns and canvases, then redraws immediately rather than through the
            // queue, so the new layout appears in the same pass as the resize.
            InitializeStructure();
            UpdateVisual();
        }
        /// <summary>
        /// Provides four sample segments with values 450, 190, 60 and 20 (a total of 720), linked
        /// through Next, so the control has something to draw until a data source replaces
        /// Segments.
        /// </summary>
        private void CreateTestSegments()
        {
            Segments = new FunnelSegments();
            Segments.Add(new FunnelSegment() { Value = 450, Label = "Step 1", Geometry = Geometry, SideColor = Colors.Blue, Funnel = this });
            Segments.Add(new FunnelSegment() { Value = 190, Label = "Step 2", Geometry = Geometry, SideColor = Colors.Green, Funnel = this });
            Segments.Add(new FunnelSegment() { Value = 60, Label = "Step 3", Geometry = Geometry, SideColor = Colors.Orange, Funnel = this });
            Segments.Add(new FunnelSegment() { Value = 20, Label = "Step 4", Geometry = Geometry, SideColor = Colors.Red, Funnel = this });
            // Each segment points to the one after it, and the last segment's Next stays null. The
            // loop runs Count - 1 times, so a single segment would get no link.
            for (int i = 0; i < Segments.Count - 1; i++)
                Segments[i].Next = Segments[i + 1];
        }
        /// <summary>
        /// Builds three columns: the outer two size to their content (Auto) and the middle one
        /// takes the remaining width. It then creates five fresh canvases. Children.Clear drops the
        /// previous canvases, so anything drawn on them disappears until the next render.
        /// </summary>
        private void InitializeStructure()
        {
            Column0 = new ColumnDefinition();
            Column1 = new ColumnDefinition();
            Column2 = new ColumnDefinition();
            ColumnDefinitions.Clear();
            ColumnDefinitions.Add(Column0);
            ColumnDefinitions.Add(Column1);
            ColumnDefinitions.Add(Column2);
            Column0.Width = GridLength.Auto;
            Column2.Width = GridLength.Auto;

            BackgroundCanvas = new Canvas();
            Canvas = new Canvas();
            LeftCanvas = new Canvas();
            CenterCanvas = new Canvas();
            RightCanvas = new Canvas();
            // Add order sets the z-order: BackgroundCanvas is added first and so draws beneath the
            // segment canvas and label canvases.
            Children.Clear();
            Children.Add(BackgroundCanvas);
            Children.Add(Canvas);
            Children.Add(LeftCanvas);
            Children.Add(CenterCanvas);
            Children.Add(RightCanvas);
            // Canvas and CenterCanvas share the middle column, so center labels overlay the funnel
            // shapes. BackgroundCanvas is given no column and therefore sits in column 0.
            LeftCanvas.SetValue(Grid.ColumnProperty, 0);
            Canvas.SetValue(Grid.ColumnProperty, 1);
            CenterCanvas.SetValue(Grid.ColumnProperty, 1);
            RightCanvas.SetValue(Grid.ColumnProperty, 2);
        }
        #region "Required Dependency Properties"
        /// <summary>
        /// User-chosen palette. On change, the effective palette is recomputed, and that in turn
        /// drives EffectivePalette and a redraw.
        /// </summary>
        public Palette Palette { get { return (Palette)GetValue(PaletteProperty); } set { SetValue(PaletteProperty, value); } }
        public static readonly DependencyProperty PaletteProperty = 
            DependencyProperty.Register("Palette", typeof(Palette), typeof(Funnel),
            new PropertyMetadata(null, OnPaletteChanged));
        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
        {
            Funnel c = (Funnel)o;
            ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette(c);
            c.QueueUpdateVisual();
        }
        public Palette EffectivePalette { get { return (Palette)GetValue(EffectivePaletteProperty); } set { SetValue(EffectivePaletteProperty, value); } }
        public static readonly DependencyProperty EffectivePaletteProperty = 
            DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(Funnel),
            new PropertyMetadata(null, OnEffectivePaletteChanged));
        /// <summary>
        /// Clears the cached segment colors so the next UpdateVisual reads them again from the new
        /// palette.
        /// </summary>
        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
		{ 
            Funnel c = (Funnel)o;
            c.InternalPalette = (Palette)e.NewValue;
            c.segmentColors = null;
            c.QueueUpdateVisual();
        }
        /// <summary>
        /// Any change to the appearance object only queues a redraw.
        /// </summary>
        public ChartAppearance Appearance { get { return (ChartAppearance)GetValue(AppearanceProperty); } set { SetValue(AppearanceProperty, value); } }
        public static readonly DependencyProperty AppearanceProperty = 
            DependencyProperty.Register("Appearance", typeof(ChartAppearance), typeof(Funnel),
            new PropertyMetadata(new ChartAppearance(), OnAppearanceChanged));
        private static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
		{
            Funnel c = (Funnel)o;
            c.QueueUpdateVisual();
        }
        /// <summary>
        /// Setting Theme or ThemeVariant hands resolution to Theming.UpdateTheme. These handlers do
        /// not redraw by themselves.
        /// </summary>
        public string Theme { get { return (string)GetValue(ThemeProperty); } set { SetValue(ThemeProperty, value); } }
        public static readonly DependencyProperty ThemeProperty = 
            DependencyProperty.Register("Theme", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnThemeChanged));
        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
		{ 
            Funnel c = (Funnel)o;
            Theming.UpdateTheme(c);
        }
        public string EffectiveTheme { get { return (string)GetValue(EffectiveThemeProperty); } set { SetValue(EffectiveThemeProperty, value); } }
        public static readonly DependencyProperty EffectiveThemeProperty = 
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnEffectiveThemeChanged));
        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel c = (Funnel)o;
            c.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnEffectiveThemeChanged(string oldValue, string newValue) { }
        public ThemeVariant ThemeVariant { get { return (ThemeVariant)GetValue(ThemeVariantProperty); } set { SetValue(ThemeVariantProperty, value); } }
        public static readonly DependencyProperty ThemeVariantProperty = 
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(Funnel),
            new PropertyMetadata((ThemeVariant)0, OnThemeVariantChanged));
        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) 
		{ 
            Funnel c = (Funnel)o;
            Theming.UpdateTheme(c);
        }
        public ThemeVariant EffectiveThemeVariant { get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); } set { SetValue(EffectiveThemeVariantProperty, value); } }
        public static readonly DependencyProperty EffectiveThemeVariantProperty = 
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(Funnel),
            new PropertyMetadata((ThemeVariant)0, OnEffectiveThemeVariantChanged));
        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel c = (Funnel)o;
            c.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue) { }
        #endregion

        #region "Data Properties"

        /// <summary>
        /// Accepts any object. HandleDataSource later accepts INotifyCollectionChanged,
        /// DataSourceProvider, IListSource or plain IEnumerable sources.
        /// </summary>
        public object DataSource { get { return GetValue(DataSourceProperty); } set { SetValue(DataSourceProperty, value); } }
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(Funnel),
            new PropertyMetadata(null, OnDataSourceChanged));
        private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel funnel = (Funnel)o;
            if (e.OldValue is DataSourceProvider)
                (e.OldValue as DataSourceProvider).DataChanged -= funnel.DataSource_DataChanged;
            funnel.HandleDataSource();
        }

        /// <summary>
        /// Changing any of the path properties rebuilds all segments from the already stored data
        /// source. If DataSource has not been set yet, the rebuild returns at once.
        /// </summary>
        public string ValuePath { get { return (string)GetValue(ValuePathProperty); } set { SetValue(ValuePathProperty, value); } }
        public static readonly DependencyProperty ValuePathProperty =
            DependencyProperty.Register("ValuePath", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnValuePathChanged));
        private static void OnValuePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel funnel = (Funnel)o;
            funnel.CreateSegmentsFromDataSource();
        }
        public string LabelPath { get { return (string)GetValue(LabelPathProperty); } set { SetValue(LabelPathProperty, value); } }
        public static readonly DependencyProperty LabelPathProperty =
            DependencyProperty.Register("LabelPath", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnLabelPathChanged));
        private static void OnLabelPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel funnel = (Funnel)o;
            funnel.CreateSegmentsFromDataSource();
        }

        public string ColorPath { get { return (string)GetValue(ColorPathProperty); } set { SetValue(ColorPathProperty, value); } }
        public static readonly DependencyProperty ColorPathProperty =
            DependencyProperty.Register("ColorPath", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnColorPathChanged));
        private static void OnColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel funnel = (Funnel)o;
            funnel.CreateSegmentsFromDataSource();
        }

        public string InnerColorPath { get { return (string)GetValue(InnerColorPathProperty); } set { SetValue(InnerColorPathProperty, value); } }
        public static readonly DependencyProperty InnerColorPathProperty =
            DependencyProperty.Register("InnerColorPath", typeof(string), typeof(Funnel),
            new PropertyMetadata(null, OnInnerColorPathChanged));
        private static void OnInnerColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel funnel = (Funnel)o;
            funnel.CreateSegmentsFromDataSource();
        }
        #endregion

        #region "Geometry Properties"

        /// <summary>
        /// Given in percent. For example, 40 becomes a geometry ratio of 0.4.
        /// </summary>
        public double RelativeNeckRadius { get { return (double)GetValue(RelativeNeckRadiusProperty); } set { SetValue(RelativeNeckRadiusProperty, value); } }
        public static readonly DependencyProperty RelativeNeckRadiusProperty =
            DependencyProperty.Register("RelativeNeckRadius", typeof(double), typeof(Funnel),
            new PropertyMetadata(25.0, OnRelativeNeckRadiusChanged));
        private static void OnRelativeNeckRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.Geometry.RelativeNeckRadius = (double)e.NewValue / 100;
            f.QueueUpdateVisual();
        }

        public double RelativeNeckHeight { get { return (double)GetValue(RelativeNeckHeightProperty); } set { SetValue(RelativeNeckHeightProperty, value); } }
        public static readonly DependencyProperty RelativeNeckHeightProperty =
            DependencyProperty.Register("RelativeNeckHeight", typeof(double), typeof(Funnel),
            new PropertyMetadata(25.0, OnRelativeNeckHeightChanged));
        private static void OnRelativeNeckHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.Geometry.RelativeNeckHeight = (double)e.NewValue / 100;
            f.QueueUpdateVisual();
        }

        /// <summary>
        /// The gap is a percentage of the funnel body height. With the default 1.0 the geometry
        /// ratio is 0.01, and RenderFunnel splits each gap half above and half below an inner
        /// segment boundary.
        /// </summary>
        public double RelativeSegmentGap { get { return (double)GetValue(RelativeSegmentGapProperty); } set { SetValue(RelativeSegmentGapProperty, value); } }
        public static readonly DependencyProperty RelativeSegmentGapProperty =
            DependencyProperty.Register("RelativeSegmentGap", typeof(double), typeof(Funnel),
            new PropertyMetadata(1.0, OnRelativeSegmentGapChanged));
        private static void OnRelativeSegmentGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.Geometry.RelativeSegmentGap = (double)e.NewValue / 100;
            f.QueueUpdateVisual();
        }

        /// <summary>
        /// Only queues a redraw. This value is not copied into the geometry here.
        /// </summary>
        public double BackgroundAreasSeparatorHeight { get { return (double)GetValue(BackgroundAreasSeparatorHeightProperty); } set { SetValue(BackgroundAreasSeparatorHeightProperty, value); } }
        public static readonly DependencyProperty BackgroundAreasSeparatorHeightProperty =
            DependencyProperty.Register("BackgroundAreasSeparatorHeight", typeof(double), typeof(Funnel),
            new PropertyMetadata(3.0, OnBackgroundAreasSeparatorHeightChanged));
        private static void OnBackgroundAreasSeparatorHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        /// <summary>
        /// A 3D funnel uses a radius ratio of 0.2 and a flat one uses 0. UpdateVisual also
        /// reapplies this mapping on every redraw, because the default value never raises this
        /// callback.
        /// </summary>
        public bool Is3D { get { return (bool)GetValue(Is3DProperty); } set { SetValue(Is3DProperty, value); } }
        public static readonly DependencyProperty Is3DProperty =
            DependencyProperty.Register("Is3D", typeof(bool), typeof(Funnel),
            new PropertyMetadata(true, OnIs3DChanged));
        private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.Geometry.RadiusRatio = (bool)e.NewValue ? 0.2 : 0.0;
            f.QueueUpdateVisual();
        }

        public bool HasReflection { get { return (bool)GetValue(HasReflectionProperty); } set { SetValue(HasReflectionProperty, value); } }
        public static readonly DependencyProperty HasReflectionProperty =
            DependencyProperty.Register("HasReflection", typeof(bool), typeof(Funnel),
            new PropertyMetadata(true, OnHasReflectionChanged));
        private static void OnHasReflectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.Geometry.HasReflection = (bool)e.NewValue;
            f.QueueUpdateVisual();
        }

        #endregion

        #region "Appearance Properties"

        public bool ShowCenterLabels { get { return (bool)GetValue(ShowCenterLabelsProperty); } set { SetValue(ShowCenterLabelsProperty, value); } }
        public static readonly DependencyProperty ShowCenterLabelsProperty =
            DependencyProperty.Register("ShowCenterLabels", typeof(bool), typeof(Funnel),
            new PropertyMetadata(true, OnShowCenterLabelsChanged));
        private static void OnShowCenterLabelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowLeftLabels { get { return (bool)GetValue(ShowLeftLabelsProperty); } set { SetValue(ShowLeftLabelsProperty, value); } }
        public static readonly DependencyProperty ShowLeftLabelsProperty =
            DependencyProperty.Register("ShowLeftLabels", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowLeftLabelsChanged));

        private static void OnShowLeftLabelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowRightLabels { get { return (bool)GetValue(ShowRightLebelsProperty); } set { SetValue(ShowRightLebelsProperty, value); } }
        public static readonly DependencyProperty ShowRightLebelsProperty =
            DependencyProperty.Register("ShowRightLabels", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowRightLebelsChanged));
        private static void OnShowRightLebelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowLeftStripes { get { return (bool)GetValue(ShowLeftStripesProperty); } set { SetValue(ShowLeftStripesProperty, value); } }
        public static readonly DependencyProperty ShowLeftStripesProperty =
            DependencyProperty.Register("ShowLeftStripes", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowLeftStripesChanged));
        private static void OnShowLeftStripesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowRightStripes { get { return (bool)GetValue(ShowRightStripesProperty); } set { SetValue(ShowRightStripesProperty, value); } }
        public static readonly DependencyProperty ShowRightStripesProperty =
            DependencyProperty.Register("ShowRightStripes", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowRightStripesChanged));
        private static void OnShowRightStripesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowLeftSegmentLines { get { return (bool)GetValue(ShowLeftSegmentLinesProperty); } set { SetValue(ShowLeftSegmentLinesProperty, value); } }
        public static readonly DependencyProperty ShowLeftSegmentLinesProperty =
            DependencyProperty.Register("ShowLeftSegmentLines", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowLeftSegmentLinesChanged));
        /// <summary>
        /// Unlike the other switches, this one redraws synchronously instead of queueing a
        /// dispatcher update.
        /// </summary>
        private static void OnShowLeftSegmentLinesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.UpdateVisual();
        }

        public bool ShowRightSegmentLines { get { return (bool)GetValue(ShowRightSegmentLinesProperty); } set { SetValue(ShowRightSegmentLinesProperty, value); } }
        public static readonly DependencyProperty ShowRightSegmentLinesProperty =
            DependencyProperty.Register("ShowRightSegmentLines", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowRightSegmentLinesChanged));
        private static void OnShowRightSegmentLinesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public bool ShowPromotionPercentages { get { return (bool)GetValue(ShowPromotionPercentagesProperty); } set { SetValue(ShowPromotionPercentagesProperty, value); } }
        public static readonly DependencyProperty ShowPromotionPercentagesProperty =
            DependencyProperty.Register("ShowPromotionPercentages", typeof(bool), typeof(Funnel),
            new PropertyMetadata(false, OnShowPromotionPercentagesChanged));
        private static void OnShowPromotionPercentagesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }
        #endregion

        #region "Stripes Appearance Properties"
        /// <summary>
        /// Left and right stripe and segment-line brushes queue a redraw on change. The
        /// ShiftGradient and UseSegmentColor properties do not queue one.
        /// </summary>
        public Brush LeftStripesBrush { get { return (Brush)GetValue(LeftStripesBrushProperty); } set { SetValue(LeftStripesBrushProperty, value); } }
        public static readonly DependencyProperty LeftStripesBrushProperty =
            DependencyProperty.Register("LeftStripesBrush", typeof(Brush), typeof(Funnel), 
            new PropertyMetadata(null, OnLeftStripesBrushChanged));
        private static void OnLeftStripesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; f.QueueUpdateVisual(); }

        public ColorShiftGradient LeftStripesShiftGradient { get { return (ColorShiftGradient)GetValue(LeftStripesShiftGradientProperty); } set { SetValue(LeftStripesShiftGradientProperty, value); } }
        public static readonly DependencyProperty LeftStripesShiftGradientProperty =
            DependencyProperty.Register("LeftStripesShiftGradient", typeof(ColorShiftGradient), typeof(Funnel), new PropertyMetadata(null, OnLeftStripesShiftGradientChanged));
        private static void OnLeftStripesShiftGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; }

        public bool LeftStripesUseSegmentColor { get { return (bool)GetValue(LeftStripesUseSegmentColorProperty); } set { SetValue(LeftStripesUseSegmentColorProperty, value); } }
        public static readonly DependencyProperty LeftStripesUseSegmentColorProperty =
            DependencyProperty.Register("LeftStripesUseSegmentColor", typeof(bool), typeof(Funnel), 
            new PropertyMetadata(false, OnLeftStripesUseSegmentColorChanged));
        private static void OnLeftStripesUseSegmentColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; }

        public Brush RightStripesBrush { get { return (Brush)GetValue(RightStripesBrushProperty); } set { SetValue(RightStripesBrushProperty, value); } }
        public static readonly DependencyProperty RightStripesBrushProperty =
            DependencyProperty.Register("RightStripesBrush", typeof(Brush), typeof(Funnel), 
            new PropertyMetadata(null, OnRightStripesBrushChanged));
        private static void OnRightStripesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; f.QueueUpdateVisual(); }

        public ColorShiftGradient RightStripesShiftGradient { get { return (ColorShiftGradient)GetValue(RightStripesShiftGradientProperty); } set { SetValue(RightStripesShiftGradientProperty, value); } }
        public static readonly DependencyProperty RightStripesShiftGradientProperty =
            DependencyProperty.Register("RightStripesShiftGradient", typeof(ColorShiftGradient), typeof(Funnel), new PropertyMetadata(null, OnRightStripesShiftGradientChanged));
        private static void OnRightStripesShiftGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; }

        public Brush LeftSegmentLinesBrush { get { return (Brush)GetValue(LeftSegmentLinesBrushProperty); } set { SetValue(LeftSegmentLinesBrushProperty, value); } }
        public static readonly DependencyProperty LeftSegmentLinesBrushProperty =
            DependencyProperty.Register("LeftSegmentLinesBrush", typeof(Brush), typeof(Funnel), 
            new PropertyMetadata(null, OnLeftSegmentLinesBrushChanged));
        private static void OnLeftSegmentLinesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; f.QueueUpdateVisual(); }

        public Brush RightSegmentLinesBrush { get { return (Brush)GetValue(RightSegmentLinesBrushProperty); } set { SetValue(RightSegmentLinesBrushProperty, value); } }
        public static readonly DependencyProperty RightSegmentLinesBrushProperty =
            DependencyProperty.Register("RightSegmentLinesBrush", typeof(Brush), typeof(Funnel), 
            new PropertyMetadata(null, OnRightSegmentLinesBrushChanged));
        private static void OnRightSegmentLinesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; f.QueueUpdateVisual(); }

        public bool RightStripesUseSegmentColor { get { return (bool)GetValue(RightStripesUseSegmentColorProperty); } set { SetValue(RightStripesUseSegmentColorProperty, value); } }
        public static readonly DependencyProperty RightStripesUseSegmentColorProperty =
            DependencyProperty.Register("RightStripesUseSegmentColor", typeof(bool), typeof(Funnel), 
            new PropertyMetadata(false, OnRightStripesUseSegmentColorChanged));
        private static void OnRightStripesUseSegmentColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { Funnel f = (Funnel)o; }
        #endregion


        #region "Data Templates"

        /// <summary>
        /// A user template overrides the built-in default. See ActualCenterLabelsTemplate and its
        /// siblings for the fallback.
        /// </summary>
        public DataTemplate CenterLabelsTemplate { get { return (DataTemplate)GetValue(CenterLabelsTemplateProperty); } set { SetValue(CenterLabelsTemplateProperty, value); } }
        public static readonly DependencyProperty CenterLabelsTemplateProperty =
            DependencyProperty.Register("CenterLabelsTemplate", typeof(DataTemplate), typeof(Funnel), new PropertyMetadata(null, OnCenterLabelsTemplateChanged));
        private static void OnCenterLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public DataTemplate LeftLabelsTemplate { get { return (DataTemplate)GetValue(LeftLabelsTemplateProperty); } set { SetValue(LeftLabelsTemplateProperty, value); } }
        public static readonly DependencyProperty LeftLabelsTemplateProperty =
            DependencyProperty.Register("LeftLabelsTemplate", typeof(DataTemplate), typeof(Funnel), new PropertyMetadata(null, OnLeftLabelsTemplateChanged));
        private static void OnLeftLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }

        public DataTemplate RightLabelsTemplate { get { return (DataTemplate)GetValue(RightLabelsTemplateProperty); } set { SetValue(RightLabelsTemplateProperty, value); } }
        public static readonly DependencyProperty RightLabelsTemplateProperty =
            DependencyProperty.Register("RightLabelsTemplate", typeof(DataTemplate), typeof(Funnel), new PropertyMetadata(null, OnRightLabelsTemplateChanged));
        private static void OnRightLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            f.QueueUpdateVisual();
        }
        #endregion

        #region Popup Template Properties

        public DataTemplate PopupIndexTemplate { get { return (DataTemplate)GetValue(PopupIndexTemplateProperty); } set { SetValue(PopupIndexTemplateProperty, value); } }
        public static readonly DependencyProperty PopupIndexTemplateProperty =
            DependencyProperty.Register("PopupIndexTemplate", typeof(DataTemplate), typeof(Funnel), new PropertyMetadata(null, OnPopupIndexTemplateChanged));
        private static void OnPopupIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        public DataTemplate PopupValueTemplate { get { return (DataTemplate)GetValue(PopupValueTemplateProperty); } set { SetValue(PopupValueTemplateProperty, value); } }
        public static readonly DependencyProperty PopupValueTemplateProperty =
            DependencyProperty.Register("PopupValueTemplate", typeof(DataTemplate), typeof(Funnel), new PropertyMetadata(null, OnPopupValueTemplateChanged));
        private static void OnPopupValueTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        #endregion

        #region "Legend Item Properties"

        /// <summary>
        /// Replaced wholesale with a new collection on every UpdateVisual by CreateLegendItems, so
        /// anything bound to it sees a new instance after each redraw.
        /// </summary>
        public LegendItemCollection LegendItemCollection { get { return (LegendItemCollection)GetValue(LegendItemCollectionProperty); } set { SetValue(LegendItemCollectionProperty, value); } }
        public static readonly DependencyProperty LegendItemCollectionProperty =
            DependencyProperty.Register("LegendItemCollection", typeof(LegendItemCollection), typeof(Funnel), new PropertyMetadata(null, OnLegendItemCollectionChanged));
        private static void OnLegendItemCollectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        #endregion

        #region "Animation Properties"

        /// <summary>
        /// The CLR name EnableAnimation is backed by the field EnableANimationProperty, while the
        /// registered name is EnableAnimation.
        /// </summary>
        public bool EnableAnimation { get { return (bool)GetValue(EnableANimationProperty); } set { SetValue(EnableANimationProperty, value); } }
        public static readonly DependencyProperty EnableANimationProperty =
            DependencyProperty.Register("EnableAnimation", typeof(bool), typeof(Funnel), new PropertyMetadata(true, OnEnableAnimationChanged));
        private static void OnEnableAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        /// <summary>
        /// Exposed as object but registered as TimeSpan, with a default of 1 second. WPF rejects a
        /// SetValue whose value is not a TimeSpan, and DoAnimation casts the value back to
        /// TimeSpan.
        /// </summary>
        public object AnimationDuration { get { return (TimeSpan)GetValue(AnimationDurationProperty); } set { SetValue(AnimationDurationProperty, value); } }
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(TimeSpan), typeof(Funnel), new PropertyMetadata(TimeSpan.FromSeconds(1), OnAnimationDurationChanged));

        private static void OnAnimationDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        /// <summary>
        /// The fraction of each segment's animation that overlaps the next one. ActualAnimator
        /// clamps it to the range 0 to 1, and the default is 0.85.
        /// </summary>
        public double SegmentAnimationOverlap { get { return (double)GetValue(SegmentAnimationOverlapProperty); } set { SetValue(SegmentAnimationOverlapProperty, value); } }
        public static readonly DependencyProperty SegmentAnimationOverlapProperty =
            DependencyProperty.Register("SegmentAnimationOverlap", typeof(double), typeof(Funnel), new PropertyMetadata(0.85, OnSegmentAnimationOverlapChanged));

        private static void OnSegmentAnimationOverlapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
        }

        /// <summary>
        /// Replays the animator most recently built by ActualAnimator. Nothing plays if none has
        /// been built.
        /// </summary>
        public void Animate()
        {
            ScheduleAnimation();
        }

        #endregion

        /// <summary>
        /// Column0 and Column2 are Auto-sized for the side labels, and Column1 holds the funnel.
        /// </summary>
        internal ColumnDefinition Column0 { get; private set; }
        internal ColumnDefinition Column1 { get; private set; }
        internal ColumnDefinition Column2 { get; private set; }
        
        /// <summary>
        /// Replaced on every InitializeStructure call, so references to these canvases must not be
        /// held across a resize.
        /// </summary>
        internal Canvas Canvas { get; private set; }
        internal Canvas CenterCanvas { get; private set; }
        internal Canvas LeftCanvas { get; private set; }
        internal Canvas RightCanvas { get; private set; }
        internal Canvas BackgroundCanvas { get; private set; }
        
        /// <summary>
        /// Replaced as a whole by CreateSegmentsFromDataSource rather than edited in place. Index 0
        /// is laid out at relative height 0.
        /// </summary>
        internal FunnelSegments Segments { get; set; }
        internal FunnelGeometry Geometry { get; private set; }
        /// <summary>
        /// Subtracted from the control width to get the width available to the funnel geometry.
        /// </summary>
        internal double LeftAnnotationsWidth { get; set; }
        internal double RightAnnotationsWidth { get; set; }
        /// <summary>
        /// Last usable control size. It stays Size.Empty until a valid SizeChanged or a change to
        /// Visible sets it.
        /// </summary>
        internal Size Size { get; set; }
        internal bool IsLoaded { get; set; }

        /// <summary>
        /// Binds InternalVisibility to this control's Visibility so that a visibility change raises
        /// OnInternalVisibilityChanged.
        /// </summary>
        private void SetupInternalVisibility()
        {
            internalVisibilityBinding = new Binding() { Path = new PropertyPath("Visibility") };
            internalVisibilityBinding.Source = this;
            SetBinding(InternalVisibilityProperty, internalVisibilityBinding);
        }
        internal Visibility InternalVisibility { get { return (Visibility)GetValue(InternalVisibilityProperty); } set { SetValue(InternalVisibilityProperty, value); } }
        internal static readonly DependencyProperty InternalVisibilityProperty =
            DependencyProperty.Register("InternalVisibility", typeof(Visibility), typeof(Funnel),
            new PropertyMetadata(Visibility.Visible, OnInternalVisibilityChanged));
        /// <summary>
        /// When the control becomes visible, it takes its current actual size and queues a redraw.
        /// This is needed because Funnel_SizeChanged ignores the zero sizes seen while collapsed,
        /// so Size could otherwise be stale.
        /// </summary>
        private static void OnInternalVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Funnel f = (Funnel)o;
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                f.Size = new Size(f.ActualWidth, f.ActualHeight);
                f.QueueUpdateVisual();
            }
        }

        /// <summary>
        /// Returns the user template if one is set. Otherwise it loads "CenterAnnotation" from the
        /// default templates dictionary on first use and caches it in the field.
        /// GetDefaultDataTemplates loads a new dictionary on each call, so this cache avoids
        /// reloading it.
        /// </summary>
        internal DataTemplate ActualCenterLabelsTemplate
        {
            get
            {
                if (CenterLabelsTemplate != null)
                    return CenterLabelsTemplate;
                if (centerLabelsTemplate == null)
                {
                    ResourceDictionary d = Funnel.GetDefaultDataTemplates();
                    centerLabelsTemplate = d["CenterAnnotation"] as DataTemplate;
                }
                return centerLabelsTemplate;
            }
        }
        internal DataTemplate ActualLeftLabelsTemplate
        {
            get
            {
                if (LeftLabelsTemplate != null)
                    return LeftLabelsTemplate;
                if (leftLabelsTemplate == null)
                {
                    ResourceDictionary d = Funnel.GetDefaultDataTemplates();
                    leftLabelsTemplate = d["LeftAnnotation"] as DataTemplate;
                }
                return leftLabelsTemplate;
            }
        }
        internal DataTemplate ActualRightLabelsTemplate
        {
            get
            {
                if (RightLabelsTemplate != null)
                    return RightLabelsTemplate;
                if (rightLabelsTemplate == null)
                {
                    ResourceDictionary d = Funnel.GetDefaultDataTemplates();
                    rightLabelsTemplate = d["RightAnnotation"] as DataTemplate;
                }
                return rightLabelsTemplate;
            }
        }
        
        /// <summary>
        /// Set from the new effective palette whenever EffectivePalette changes.
        /// </summary>
        internal Palette InternalPalette { get; set; }
        /// <summary>
        /// Fetches exactly Segments.Count colors from the effective palette. If no palette has been
        /// resolved, it falls back to Palette.GetPalette(null). It must run before anything calls
        /// ActualSegmentColor, which UpdateVisual guarantees by calling it before RenderFunnel.
        /// </summary>
        internal void GetSegmentColors()
        {
            Palette p = EffectivePalette;
            if (p == null)
                p = ComponentArt.Win.DataVisualization.Palette.GetPalette(null);
            segmentColors = p.GetColors("Charting", "DataPoints", Segments.Count);
        }

        /// <summary>
        /// Wraps around the color array. For example, with 3 colors, segment 4 gets color 4 % 3 =
        /// 1. It relies on segmentColors having been filled by GetSegmentColors.
        /// </summary>
        internal Color ActualSegmentColor(int iSegment)
        {
            return segmentColors[iSegment % segmentColors.Length];
        }

        /// <summary>
        /// Uses the user brush only when Utils.IsSet reports that the property has been set.
        /// Otherwise it loads "LeftSegmentLinesBrush" from DefaultValues() once and caches it.
        /// </summary>
        internal Brush ActualLeftSegmentLinesBrush 
        { 
            get 
            {
                if (Utils.IsSet(LeftSegmentLinesBrushProperty, this))
                    return LeftSegmentLinesBrush;
                if (leftSegmentLinesBrush == null)
                    leftSegmentLinesBrush = DefaultValues()["LeftSegmentLinesBrush"] as Brush;
                return leftSegmentLinesBrush;
            }
        }
        /// <summary>
        /// Same rule as the left brush, using the "RightSegmentLinesBrush" default.
        /// </summary>
        internal Brush ActualRightSegmentLinesBrush { get { 
            if (Utils.IsSet(RightSegmentLinesBrushProperty, this))
                return RightSegmentLinesBrush;
            if (rightSegmentLinesBrush == null) 
                rightSegmentLinesBrush = DefaultValues()["RightSegmentLinesBrush"] as Brush; 
            return rightSegmentLinesBrush; 
        } }

        /// <summary>
        /// Switches collection-change tracking from the old source to the new one, then rebuilds
        /// the segments. Detaching first means an old collection's changes no longer trigger
        /// redraws of this funnel.
        /// </summary>
        private void HandleDataSource()
        {
            if (dataSource != null && dataSource is INotifyCollectionChanged)
                (dataSource as INotifyCollectionChanged).CollectionChanged -= notifyCollectionChangedEventHandler;
            dataSource = DataSource;
            if (dataSource is INotifyCollectionChanged)
            {
                notifyCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Funnel_CollectionChanged);
                (dataSource as INotifyCollectionChanged).CollectionChanged += notifyCollectionChangedEventHandler;
            }
            CreateSegmentsFromDataSource();
        }

        /// <summary>
        /// Turns each item of the stored data source into a FunnelSegment, in enumeration order. It
        /// builds a new list, and only once the loop finishes does it replace Segments and queue a
        /// redraw, so rendering never sees a half-built list.
        /// </summary>
        private void CreateSegmentsFromDataSource()
        {
            if (dataSource == null)
                return;
            // A DataSourceProvider is unwrapped to its Data, and DataChanged is subscribed so that
            // the funnel redraws when the provider's data arrives asynchronously. Changes to an
            // observable Data collection are tracked as for a collection set as DataSource.
            if (dataSource is DataSourceProvider)
            {
                // We subscribe to the Data Changed to know when the data asynchronously becomes ready
                DataSourceProvider p = dataSource as DataSourceProvider;
                dataSource = p.Data;
                p.DataChanged -= new EventHandler(DataSource_DataChanged);
                p.DataChanged += new EventHandler(DataSource_DataChanged);
                if (dataSource == null)
                    return;
                if (dataSource is INotifyCollectionChanged)
                {
                    notifyCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Funnel_CollectionChanged);
                    (dataSource as INotifyCollectionChanged).CollectionChanged += notifyCollectionChangedEventHandler;
                }
            }
            // An IListSource, such as a DataTable, is unwrapped to its list before it is
            // enumerated.
            if (dataSource is IListSource)
                dataSource = (dataSource as IListSource).GetList();
            IEnumerable enumerable = dataSource as IEnumerable;
            if (enumerable == null)
            {
                // A source that is not enumerable is reported through Utils.ExceptionHandler, and
                // the existing Segments are left as they were.
                Utils.ExceptionHandler(this, new NotSupportedException("The object type '" + dataSource.GetType().Name + "' cannot be used as funnel data source"));
                return;
            }
            
            FunnelSegments segments = new FunnelSegments();
            IEnumerator enumerator = enumerable.GetEnumerator();
            FunnelSegment previousSegment = null;
            int paletteIndex = 0;
            while (enumerator.MoveNext())
            {
                FunnelSegment s = new FunnelSegment()
                {
                    Geometry = Geometry,
                    Funnel = this
                };
                segments.Add(s);

                // Value and Label always come through data links. Colors come from a data link
                // when a color path is set. Otherwise each segment gets its item position as a
                // palette index, so item 0 uses palette color 0 for both its side and its top.
                s.DataLinks.RegisterLink("Value", ValuePath);
                if (string.IsNullOrEmpty(ColorPath))
                    s.SideColorPaletteIndex = paletteIndex;
                else
                    s.DataLinks.RegisterLink("SideColor", ColorPath);
                if (string.IsNullOrEmpty(InnerColorPath))
                    s.TopColorPaletteIndex = paletteIndex;
                else
                    s.DataLinks.RegisterLink("TopColor", InnerColorPath);
                s.DataLinks.RegisterLink("Label", LabelPath);

                // Assigning the item as the segment's DataSource comes after the links are
                // registered. Each segment is chained through Next to the one after it, which
                // mirrors CreateTestSegments.
                s.DataSource = enumerator.Current;
                if (previousSegment != null)
                    previousSegment.Next = s;
                previousSegment = s;

                paletteIndex++;
            }

            Segments = segments;
            QueueUpdateVisual();
        }

        /// <summary>
        /// Rebuilds the legend from scratch with one solid, borderless item per segment. Each item
        /// takes its symbol color from ActualSideColor and its label from Label, in segment order.
        /// </summary>
        private void CreateLegendItems()
        {
            LegendItemCollection c = new LegendItemCollection();
            foreach (FunnelSegment s in Segments)
            {
                LegendItem i = new LegendItem
                {
                    BorderThickness = new Thickness(0),
                    ItemSymbolColor = s.ActualSideColor,
                    Data = s.Label,
                    ItemSymbolFillType = LegendItemFillType.Full
                };
                c.Add(i);
            }
            LegendItemCollection = c;
        }
        private void DataSource_DataChanged(object sender, EventArgs e)
        {
            HandleDataSource();
        }
        /// <summary>
        /// Rebuilds the segment list from the stored data source when the collection changes.
        /// </summary>
        private void Funnel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateSegmentsFromDataSource();
        }

        /// <summary>
        /// Merges repeated requests into one UpdateVisual posted to the dispatcher. If ten
        /// properties change in one pass, only the first call posts, and the flag stays set until
        /// UpdateVisual runs and clears it.
        /// </summary>
        internal void QueueUpdateVisual()
        {
            if (isVisualUpdateQueued)
                return;
            if (Dispatcher == null)
                return;
            isVisualUpdateQueued = true;
            Dispatcher.BeginInvoke(new Action(delegate { UpdateVisual(); }));
        }

        /// <summary>
        /// Clears the queued flag first, so that changes made during this pass can queue a fresh
        /// update. It returns early with no segments. It copies the reflection and 3D flags into
        /// the geometry, loads colors, draws segments, then labels and background, and finally the
        /// legend.
        /// </summary>
        internal void UpdateVisual()
        {
            isVisualUpdateQueued = false;
            if (Segments == null || Segments.Count == 0)
                return;

            Geometry.HasReflection = HasReflection;
            Geometry.RadiusRatio = Is3D ? 0.2 : 0;
            GetSegmentColors();
            RenderFunnel();
            if (funellLabelsAndBackground == null)
                funellLabelsAndBackground = new FunellLabelsAndBackground(this);
            funellLabelsAndBackground.Render();
            CreateLegendItems();
        }

        /// <summary>
        /// Lays out and draws the segments. It returns early until the control is loaded and sized,
        /// which also makes the early UpdateVisual calls during construction harmless.
        /// </summary>
        internal void RenderFunnel()
        {
            if (Size.IsEmpty || !IsLoaded || Segments == null || Segments.Count == 0)
                return;

            // Layout funnel segments
            Geometry.Width = Size.Width - LeftAnnotationsWidth - RightAnnotationsWidth;
            Geometry.Height = Size.Height;
            Geometry.PrepareCoordinates();
            Canvas.Children.Clear();
            Canvas.Width = Size.Width;
            Canvas.Height = Size.Height;

            // Calculate total value
            double total = 0;
            for (int i = 0; i < Segments.Count; i++)
                total += Segments[i].Value;

            // Calculate the heights of the top and bottom of each segment, based on the ration between the segment's value and the total value
            double gap = (Geometry.FunnelH1 - Geometry.FunnelH0) * Geometry.RelativeSegmentGap;
            double relativeHeight = 0;
            for (int i = 0; i < Segments.Count; i++)
            {
                Segments[i].H0 = Geometry.H(relativeHeight) + (i > 0 ? gap * 0.5 : 0);
                double nextRelativeHeight = relativeHeight + (total != 0 ? Segments[i].Value / total : 1.0 / Segments.Count);
                Segments[i].H1 = Geometry.H(nextRelativeHeight) - (i < Segments.Count - 1 ? gap * 0.5 : 0);
                Segments[i].H1 = Math.Max(Segments[i].H0, Segments[i].H1);
                relativeHeight = nextRelativeHeight;
            }

            // Render each segment, and add it to the canvas
            for (int i = Segments.Count - 1; i >= 0; i--)
            {
                Segments[i].Render();
                if (Segments[i].Visual.Parent == null)
                    Canvas.Children.Add(Segments[i].Visual);
            }

            // Every full render replays the animation.
            ScheduleAnimation();
        }

        private void ComputeRelativeHeights()
        {
            // Calculate total value
            double total = 0;
            for (int i = 0; i < Segments.Count; i++)
            {
                double iv = Segments[i].Value;
                total += iv;
            }
            // Calculat relative heights based on the ration between the segment's value and the total value
            double totalHeight = 1 - (Segments.Count - 1) * Geometry.RelativeSegmentGap;
            double relativeHeight = 0;
            for (int i = 0; i < Segments.Count; i++)
            {
                Segments[i].H0 = relativeHeight;
                double iv = Segments[i].Value;
                Segments[i].H1 = relativeHeight + totalHeight * Segments[i].Value / total;
                relativeHeight = Segments[i].H1 + Geometry.RelativeSegmentGap;
            }
        }
        /// <summary>
        /// Loads the default brush dictionary from embedded resources on first use and reuses it
        /// afterwards.
        /// </summary>
        internal ResourceDictionary DefaultValues()
        {
            if (defaultValues == null)
                defaultValues = Utils.LoadFromEmbededResources(typeof(Funnel), "Funnel.DefaultValues.xaml") as ResourceDictionary;
            return defaultValues;
        }
        /// <summary>
        /// Not cached here: each call loads a new dictionary, so callers store what they take from
        /// it.
        /// </summary>
        internal static ResourceDictionary GetDefaultDataTemplates()
        {
            return Utils.LoadFromEmbededResources(typeof(Funnel), "Funnel.DefaultDataTemplates.xaml") as ResourceDictionary;
        }

        /// <summary>
        /// Builds a new animator on every access and keeps it for DoAnimation. Segment durations
        /// are chosen so the staggered run spans 1000 ms. With 4 segments and an overlap of 0.85,
        /// each lasts 1000 / (4 - 3 * 0.85) ≈ 689.7 ms and starts (1 - 0.85) * 689.7 ≈ 103.4 ms
        /// after the previous one, and 3 * 103.4 + 689.7 ≈ 1000. An overlap of 1 runs all segments
        /// together for 1000 ms, while 0 gives each 1000 / n ms in sequence.
        /// </summary>
        internal ComponentArt.Win.DataVisualization.Utils.Animator ActualAnimator
        {
            get
            {
                actualAnimator = new CompositeAnimator();
                double ol = Math.Min(1, Math.Max(0, SegmentAnimationOverlap));

                CompositeAnimator sessionAnimator = new CompositeAnimator();
                double duration = 1000.0 / (Segments.Count - (Segments.Count - 1) * ol);
                // Segments are appended from the last index to the first, so the animation order
                // is the reverse of the list order.
                for (int i = 0; i < Segments.Count; i++)
                {
                    int iSegment = Segments.Count - i - 1;
                    Animator a = Segments[iSegment].ActualAnimator;
                    a.Duration = duration;
                    sessionAnimator.AppendWithDelay(a, (1 - ol) * duration);
                }
                sessionAnimator.Duration = 1000;

                actualAnimator.Add(sessionAnimator);
                // The background fades in over 500 ms with no delay, the left labels over 500 ms
                // after a 500 ms delay, and the right labels over 500 ms with no delay.
                FadeInAnimator backgroundAnimator = new FadeInAnimator { TargetObject = BackgroundCanvas, Duration = 500 };
                actualAnimator.AppendWithDelay(backgroundAnimator, 0);
                FadeInAnimator leftTextAnimator = new FadeInAnimator { TargetObject = LeftCanvas, Duration = 500 };
                actualAnimator.AppendWithDelay(leftTextAnimator, 500);
                FadeInAnimator rightTextAnimator = new FadeInAnimator { TargetObject = RightCanvas, Duration = 500 };
                actualAnimator.AppendWithDelay(rightTextAnimator, 0);
                return actualAnimator;
            }
        }
        private void ScheduleAnimation()
        {
            DoAnimation();
        }
        /// <summary>
        /// Plays the last built animator for the AnimationDuration TimeSpan. Nothing plays while
        /// actualAnimator is still null.
        /// </summary>
        private void DoAnimation()
        {
            if (actualAnimator != null)
                actualAnimator.Animate((TimeSpan)AnimationDuration);
            animationScheduled = false;
        }
    }
    #endregion
}
