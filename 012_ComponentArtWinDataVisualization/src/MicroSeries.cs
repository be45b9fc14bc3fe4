/*
 * Turns bound data items into a tiny bar-style chart, optionally split into colored child series
 * that sit side by side or stack. Property changes and axis or size changes call Invalidate with a
 * refresh level. Invalidate keeps the strongest pending level and queues HandleRefresh once per
 * cycle. A data-level pass (RefreshDataSource) rebuilds points, reports ranges and then requests a
 * coordinate-level pass. That pass (RefreshCoordinates) assigns palette colors, computes stacking
 * and bar slots, and calls Render. Parent and child series share one XYMapping, the parent's XPath
 * and its data source, and the root drives refresh for the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;


namespace ComponentArt.Win.DataVisualization.Charting
{
    public partial class MicroSeries: ChartCanvas, IHandlesXRangeChange, IHandlesYRangeChange
    {
        /// <summary>
        /// Fallback colors handed to generated child series by GetPaletteColor, which wraps modulo
        /// the length, so an eighth series key reuses the first color.
        /// </summary>
        internal static Color[] paletteColors = new Color[]{Colors.Red, Colors.Green, Colors.Blue, Colors.Orange, Colors.LightGray, Colors.Magenta, Colors.Purple};

#region Fields

        /// <summary>
        /// Fixed part of the bar padding, in the units ActualBarLeftPadding returns; stays 1.0
        /// until BarLeftPadding is set and parsed.
        /// </summary>
        private double fixedLeftPadding = 1.0;
        private double fixedRightPadding = 1.0;

        /// <summary>
        /// SeriesShape supplies the middle part of the template key used by GetSeriesShapeInfo; an
        /// empty value makes the series use its parent's shape.
        /// </summary>
        public static readonly DependencyProperty SeriesShapeProperty =
            DependencyProperty.Register("SeriesShape", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnSeriesShapeChanged));

        public static readonly DependencyProperty XPathProperty =
            DependencyProperty.Register("XPath", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnXPathChanged));

        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnYPathChanged));

        public static readonly DependencyProperty SeriesPathProperty =
            DependencyProperty.Register("SeriesPath", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnSeriesPathChanged));

        public static readonly DependencyProperty ColorPathProperty =
            DependencyProperty.Register("ColorPath", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnColorPathChanged));

        /// <summary>
        /// SideBySide gives each bar child its own slice of the slot in SetupBarXRange; Stacked and
        /// Stacked100 overlay children and run a stacking pass in PrepareCompositionCoordinates.
        /// </summary>
        public static readonly DependencyProperty CompositionKindProperty =
            DependencyProperty.Register("CompositionKind", typeof(CompositionKind), typeof(MicroSeries),
                                        new PropertyMetadata(CompositionKind.SideBySide, OnCompositionKindChanged));

        /// <summary>
        /// ReferenceValue is read only while UseReferenceValue is true; bars then span from this
        /// value to the data value instead of from a computed baseline.
        /// </summary>
        public static readonly DependencyProperty ReferenceValueProperty =
            DependencyProperty.Register("ReferenceValue", typeof(double), typeof(MicroSeries),
                                        new PropertyMetadata(0.0, OnReferenceValueChanged));

        public static readonly DependencyProperty UseReferenceValueProperty =
            DependencyProperty.Register("UseReferenceValue", typeof(bool), typeof(MicroSeries),
                                        new PropertyMetadata(false, OnUseReferenceValueChanged));

        /// <summary>
        /// Color defaults to red, but ActualColor uses it only when Utils.IsSet reports it set on
        /// this instance; otherwise the root-assigned PaletteColor wins.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(object), typeof(MicroSeries),
                                        new PropertyMetadata(ColorExt.FromString("Red"), OnColorChanged));

        /// <summary>
        /// Padding text such as "2+10%" holds a fixed part and a percent of the full bar width;
        /// ParsePaddingString splits it into the two padding fields.
        /// </summary>
        public static readonly DependencyProperty BarLeftPaddingProperty =
            DependencyProperty.Register("BarLeftPadding", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnBarLeftPaddingChanged));

        public static readonly DependencyProperty BarRightPaddingProperty =
            DependencyProperty.Register("BarRightPadding", typeof(string), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnBarRightPaddingChanged));

        /// <summary>
        /// DataSource may be an IList, used directly, or any IEnumerable, copied once into
        /// generatedDataSource; with neither, the parent's shared source is used.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(MicroSeries),
                                        new PropertyMetadata(null, OnDataSourceChanged));

        /// <summary>
        /// When true, the root replaces the Y axis maximum with the largest value among points
        /// whose pixel span is on screen.
        /// </summary>
        public static readonly DependencyProperty UseOnlyVisiblePointsToComputeYRangeProperty =
            DependencyProperty.Register("UseOnlyVisiblePointsToComputeYRange", typeof(bool), typeof(MicroSeries),
                                        new PropertyMetadata(false, OnUseOnlyVisiblePointsToComputeYRangeChanged));

        /// <summary>
        /// Running totals for one logical x interval; positive and negative values are summed apart
        /// so they stack in opposite directions, and Next chains other intervals that land in the
        /// same bucket.
        /// </summary>
        internal class StackValues
        {
            public double XMin;
            public double XMax;
            public double TotalPositive;
            public double TotalNegative;
            public StackValues Next;
        }

        /// <summary>
        /// Bucketed lookup of stack totals over the range xMin to xMax, using nPoints buckets that
        /// each hold a linked list of StackValues.
        /// </summary>
        internal class StackedValuesCashed
        {
            private double xMin;
            private double xMax;
            private int nPoints;
            private StackValues[] values;

            public StackedValuesCashed(double xMin, double xMax, int nPoints)
            {
                this.xMin = xMin;
                this.xMax = xMax;
                this.nPoints = nPoints;
                Initialize();
            }

            private void Initialize()
            {
                values = new StackValues[nPoints];
            }

            /// <summary>
            /// The bucket comes from the interval midpoint: xMin 0, xMax 10, 10 buckets and
            /// interval 3 to 4 give midpoint 3.5 and index 3. The clamp keeps midpoints at or past
            /// the ends inside the array. A zero value creates a node with both totals 0, and when
            /// it matches an existing node it adds 0 to the positive total.
            /// </summary>
            internal void RegisterValue(double xLog0, double xLog1, double val)
            {
                double xLog = 0.5 * (xLog0 + xLog1);
                int ix = (int)((xLog - xMin) / (xMax - xMin) * nPoints);
                ix = Math.Max(0, Math.Min(nPoints - 1, ix));
                StackValues v = values[ix];
                if (v == null)
                {
                    v = new StackValues {XMin = xLog0, XMax = xLog1, TotalNegative = (val < 0 ? val : 0), TotalPositive = (val > 0 ? val : 0)};
                    values[ix] = v;
                    return;
                }
                StackValues vPrev = null;
                while (v != null)
                {
                    // A node matches only when the midpoint lies strictly inside its interval;
                    // when no node in the chain matches, a new node is appended after the last
                    // one.
                    if (v.XMin < xLog && xLog < v.XMax)
                    {
                        if (val < 0)
                            v.TotalNegative += val;
                        else
                            v.TotalPositive += val;
                        return;
                    }
                    vPrev = v;
                    v = v.Next;
                }
                v = new StackValues {XMin = xLog0, XMax = xLog1, TotalNegative = (val < 0 ? val : 0), TotalPositive = (val > 0 ? val : 0)};
                vPrev.Next = v;
            }

            /// <summary>
            /// Returns the totals registered so far for the interval holding the midpoint, or zeros
            /// when none exists. The stacking pass calls this before RegisterValue, so each bar
            /// starts where the earlier series ended.
            /// </summary>
            internal void GetStackedValues(double xLog0, double xLog1, out double valNeg, out double valPos)
            {
                valNeg = 0;
                valPos = 0;
                double xLog = 0.5 * (xLog0 + xLog1);
                int ix = (int)((xLog - xMin) / (xMax - xMin) * nPoints);
                ix = Math.Max(0, Math.Min(nPoints - 1, ix));
                StackValues v = values[ix];
                while (v != null)
                {
                    if (v.XMin < xLog && xLog < v.XMax)
                    {
                        valNeg = v.TotalNegative;
                        valPos = v.TotalPositive;
                        return;
                    }
                    v = v.Next;
                }
            }

            /// <summary>
            /// Every registered interval with its totals, keyed by the interval, for the percent pass.
            /// </summary>
            internal Dictionary<XLogRange, StackValues> GetTotalsByRange()
            {
                Dictionary<XLogRange, StackValues> totals = new Dictionary<XLogRange, StackValues>();
                foreach (StackValues first in values)
                    for (StackValues v = first; v != null; v = v.Next)
                        totals[new XLogRange { XMin = v.XMin, XMax = v.XMax }] = v;
                return totals;
            }
        }

        /// <summary>
        /// The numeric order matters: Invalidate keeps the larger level. A data refresh always
        /// finishes by requesting a coordinate refresh.
        /// </summary>
        internal enum RefreshLevel
        {
            DataRefreshLevel = 2,
            CoordinateRefreshLevel = 1,
            NoRefresh = 0
        };

        /// <summary>
        /// Relative padding is stored as a fraction: "10%" becomes 0.1.
        /// </summary>
        private double relativeLeftPadding;
        private double relativeRightPadding;
        /// <summary>
        /// Set by the parent series to its ActualDataSource; a child with no DataSource of its own
        /// reads its points from here.
        /// </summary>
        private IList sharedDataSource;
        private ResourceDictionary defaultDataTemplates;
        private string sharedXPath;

        /// <summary>
        /// Cached copy of a non-list DataSource; it is cleared when DataSource changes, so the next
        /// read copies the enumerable again.
        /// </summary>
        private Collection<object> generatedDataSource;

        /// <summary>
        /// Children that the last data pass generated from SeriesPath. The next data pass takes
        /// them out of Children, so the series splits its data again instead of turning composite.
        /// </summary>
        private ICollection<MicroSeries> generatedSubSeries;

        /// <summary>
        /// True while a refresh is queued for this series or its parent; it stops HandleRefresh
        /// from being queued twice.
        /// </summary>
        private bool isRefreshScheduled = false;
        private RefreshLevel refreshLevel;

        /// <summary>
        /// Bindings are rebuilt on every data refresh and reused for every item by switching
        /// DataContext.
        /// </summary>
        private PropertyBinding xPB;
        private PropertyBinding yPB;
        private PropertyBinding seriesPB;
        private PropertyBinding colorPB;

        private Color paletteColor;

        /// <summary>
        /// Distinct string x values in first-seen order; a value's index is its logical x position.
        /// </summary>
        private Collection<string> stringXCoordinates;

        /// <summary>
        /// Exact-interval key for the dictionary-based percent pass.
        /// </summary>
        internal struct XLogRange
        {
            public double XMin;
            public double XMax;
        }

        /// <summary>
        /// Stack totals for the current coordinate pass; a new instance is built each time stacking
        /// runs.
        /// </summary>
        private StackedValuesCashed StackState;
#endregion

        /// <summary>
        /// RelativeBarX1 = 1 gives the root the whole category slot from 0 to 1, and SetupBarXRange
        /// narrows it for children.
        /// </summary>
        public MicroSeries()
        {
            SubSeries = new MicroSeriesCollection();
            RelativeBarX1 = 1;
            Loaded += new RoutedEventHandler(MicroSeries_Loaded);
            SizeChanged += new SizeChangedEventHandler(MicroSeries_SizeChanged);
        }

        /// <summary>
        /// A size change triggers a full data refresh, not just a coordinate refresh.
        /// </summary>
        void MicroSeries_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Invalidate(RefreshLevel.DataRefreshLevel);
        }

        /// <summary>
        /// Links child series declared in markup to this one as soon as it loads, so RootSeries and
        /// inherited SeriesShape work before the first data refresh.
        /// </summary>
        void MicroSeries_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (UIElement c in Children)
            {
                if (c is MicroSeries)
                    (c as MicroSeries).ParentSeries = this;
            }
        }

#region Apperance related methods

        // Series Shape determines the form that a series takes, like candlestick

        public string SeriesShape
        {
            get { return (string) GetValue(SeriesShapeProperty); }
            set { SetValue(SeriesShapeProperty, value); }
        }

        /// <summary>
        /// Clearing ActualBrush makes the brush rebuild with the new shape's gradient.
        /// </summary>
        private static void OnSeriesShapeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.ActualBrush = null;
            s.InvalidateXCoordinates();
        }

        public string XPath
        {
            get { return (string)GetValue(XPathProperty); }
            set { SetValue(XPathProperty, value); }
        }

        private static void OnXPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public string SeriesPath
        {
            get { return (string)GetValue(SeriesPathProperty); }
            set { SetValue(SeriesPathProperty, value); }
        }

        private static void OnSeriesPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public string ColorPath
        {
            get { return (string)GetValue(ColorPathProperty); }
            set { SetValue(ColorPathProperty, value); }
        }

        private static void OnColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }

        public CompositionKind CompositionKind
        {
            get { return (CompositionKind)GetValue(CompositionKindProperty); }
            set { SetValue(CompositionKindProperty, value); }
        }

        private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }

        public double ReferenceValue
        {
            get { return (double)GetValue(ReferenceValueProperty); }
            set { SetValue(ReferenceValueProperty, value); }
        }

        private static void OnReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public bool UseReferenceValue
        {
            get { return (bool)GetValue(UseReferenceValueProperty); }
            set { SetValue(UseReferenceValueProperty, value); }
        }

        private static void OnUseReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public object Color
        {
            get 
            {
                object o = GetValue(ColorProperty);
                if (o is string)
                    return ColorExt.FromString((string)o);
                return o;
            }
            set
            {
                if (value is string)
                    SetValue(ColorProperty, ColorExt.FromString((string)value));
                else
                    SetValue(ColorProperty, value);
            }
        }

        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
        }

        public string BarLeftPadding
        {
            get { return (string)GetValue(BarLeftPaddingProperty); }
            set { SetValue(BarLeftPaddingProperty, value); }
        }

        private static void OnBarLeftPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            // The parsed parts go straight into this instance's padding fields through the out
            // parameters.
            s.ParsePaddingString((string)e.NewValue, out s.fixedLeftPadding, out s.relativeLeftPadding);
            s.InvalidateXCoordinates();
        }

        public string BarRightPadding
        {
            get { return (string)GetValue(BarRightPaddingProperty); }
            set { SetValue(BarRightPaddingProperty, value); }
        }

        private static void OnBarRightPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.ParsePaddingString((string)e.NewValue, out s.fixedRightPadding, out s.relativeRightPadding);
            s.InvalidateXCoordinates();
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// The whole tree shares the root's data, so the root is invalidated rather than this
        /// series.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.generatedDataSource = null;
            s.RootSeries.Invalidate(RefreshLevel.DataRefreshLevel);
        }

        public MicroSeriesCollection SubSeries
        {
            get; private set;
        }

        public bool UseOnlyVisiblePointsToComputeYRange
        {
            get { return (bool)GetValue(UseOnlyVisiblePointsToComputeYRangeProperty); }
            set { SetValue(UseOnlyVisiblePointsToComputeYRangeProperty, value); }
        }

        private static void OnUseOnlyVisiblePointsToComputeYRangeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MicroSeries s = (MicroSeries)o;
            s.InvalidateXCoordinates();
        }
#endregion

        /// <summary>
        /// Attaches a child in code and schedules a data refresh. The child is added to Children
        /// too, since PopulateSubSeries rebuilds SubSeries from Children on the next refresh.
        /// </summary>
        public void AddSubSeries(MicroSeries s)
        {
            SubSeries.Add(s);
            if (!Children.Contains(s))
                Children.Add(s);
            s.ParentSeries = this;
            Invalidate(RefreshLevel.DataRefreshLevel);
        }

        /// <summary>
        /// Runs a data pass and a coordinate pass at once, not through the queue.
        /// IsRenderingMetaData makes Render collect child MetaData and makes the root skip the
        /// visible-range Y step. Returns the filled MetaData dictionary.
        /// </summary>
        public object GetJSOutput()
        {
            IsRenderingMetaData = true;
            RefreshDataSource();
            RefreshCoordinates();
            IsRenderingMetaData = false;
            return MetaData;
        }

        internal MicroSeries ParentSeries
        {
            get; set;
        }

        /// <summary>
        /// Falls back one level only, to the parent's own SeriesShape, which may itself be empty.
        /// </summary>
        internal string ActualSeriesShape
        {
            get {
                if (string.IsNullOrEmpty(SeriesShape))
                {
                    return ParentSeries == null ? SeriesShape : ParentSeries.SeriesShape;
                }
                else
                {
                    return SeriesShape;
                }
            }
        }
        /// <summary>
        /// Looks up the key "SeriesShape.&lt;shape&gt;.&lt;seriesType&gt;" in the embedded
        /// templates and walks up parents while SeriesShape is empty. It returns null at the root
        /// or when the lookup throws.
        /// </summary>
        internal object GetSeriesShapeInfo(string seriesType)
        {
            if (string.IsNullOrEmpty(SeriesShape))
            {
                return ParentSeries == null ? null : ParentSeries.GetSeriesShapeInfo(seriesType);
            }
            try
            {
                return DefaultDataTemplates["SeriesShape." + SeriesShape + "." + seriesType];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loaded from embedded resources on first use and cached for this instance.
        /// </summary>
        internal ResourceDictionary DefaultDataTemplates
        {
            get
            {
                if (defaultDataTemplates == null)
                {
                    defaultDataTemplates =
                        Utils.LoadFromEmbededResources(typeof(MicroSeries), "Chart.DefaultDataTemplates.xaml")
                            as ResourceDictionary;
                }
                return defaultDataTemplates;
            }
        }

        /// <summary>
        /// Only the root assigns colors. It collects the leaves depth-first and gives leaf i
        /// primary color i modulo the palette size, so three leaves get colors 0, 1 and 2.
        /// </summary>
        private void SetPaletteColors()
        {
            if (ParentSeries == null )
            {
                Collection<MicroSeries> leaves = new Collection<MicroSeries>();
                CollectLeaves( leaves );

                ChartPalette.NumberOfColors = leaves.Count;
                for (int i = 0; i < leaves.Count; ++i)
                {
                    leaves[i].PaletteColor = ChartPalette.PrimaryColors[i % ChartPalette.PrimaryColors.Count];
                }
            }
        }

        /// <summary>
        /// A series without children is a leaf. Otherwise it recurses in SubSeries order, which
        /// fixes the color order.
        /// </summary>
        private void CollectLeaves( Collection<MicroSeries> leaves )
        {
            if (SubSeries.Count == 0)
            {
                leaves.Add( this );
            }
            else
            {
                foreach( MicroSeries s in SubSeries )
                {
                    s.CollectLeaves( leaves );
                }
            }
        }

        /// <summary>
        /// Walks ParentSeries links up to the series that has no parent.
        /// </summary>
        internal MicroSeries RootSeries
        {
            get { return ParentSeries == null ? this : ParentSeries.RootSeries; }
        }

        /// <summary>
        /// Also runs on size changes. The SizeChanged handler asks for the stronger data level, and
        /// Invalidate keeps that level.
        /// </summary>
        protected override void OnSizeChanged(Size newSize)
        {
            Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }

        internal Color GetPaletteColor(int ix)
        {
            return paletteColors[ix % paletteColors.Length];
        }

        /// <summary>
        /// The parent's XPath reaches the child here. It causes a refresh only when the child has
        /// no XPath of its own, because an own XPath overrides it in ActualXPath.
        /// </summary>
        internal string SharedXPath
        {
            get { return sharedXPath; }
            set
            {
                if (value != sharedXPath)
                {
                    sharedXPath = value;
                    if (string.IsNullOrEmpty(XPath))
                    {
                        Invalidate(RefreshLevel.DataRefreshLevel);
                    }
                }
            }
        }

        internal IList SharedDataSource
        {
            get { return sharedDataSource; }
            set
            {
                sharedDataSource = value;
            }
        }

        /// <summary>
        /// Order of choice: a list DataSource, then the cached copy, then a fresh copy of an
        /// enumerable DataSource, then the parent-shared source, which may be null.
        /// </summary>
        internal IList ActualDataSource
        {
            get
            {
                if (DataSource is IList)
                    return DataSource as IList;
                if (generatedDataSource != null)
                    return generatedDataSource;
                if (DataSource is IEnumerable)
                {
                    generatedDataSource = new Collection<object>();
                    foreach (object o in (DataSource as IEnumerable))
                        generatedDataSource.Add(o);
                    return generatedDataSource;
                }
                return SharedDataSource;
            }
        }

        /// <summary>
        /// The pending level becomes the maximum of the old and new levels. Only the first call in
        /// a cycle queues HandleRefresh. Children are only flagged, so while their flag is set
        /// their own calls merge a level without queuing; the parent's refresh walks into them
        /// instead.
        /// </summary>
        internal void Invalidate(RefreshLevel refreshLevel)
        {
            this.refreshLevel = (RefreshLevel) Math.Max((int)refreshLevel, (int)this.refreshLevel);

            if (!isRefreshScheduled)
            {
                isRefreshScheduled = true;

                if (SubSeries != null)
                {
                    foreach( MicroSeries s in SubSeries )
                        s.NotifyInvalidated(refreshLevel);
                }
                DispatcherQueue.Current.QueueMethod(new DispatcherQueue.QueuedMethod(HandleRefresh));
            }
        }

        /// <summary>
        /// Only sets the flag; the level argument is ignored.
        /// </summary>
        internal void NotifyInvalidated( RefreshLevel refreshLevel )
        {
            isRefreshScheduled = true;
        }

        /// <summary>
        /// The flag and level are reset before the work runs, so the Invalidate call at the end of
        /// RefreshDataSource queues a new coordinate pass. The children's flags are cleared too, as
        /// the work walks into them, so their own later changes queue a refresh again.
        /// OnRefreshCompleted fires only after a coordinate pass, never straight after a data pass.
        /// </summary>
        private void HandleRefresh()
        {
			Trace( "[" + YPath + "] HandleRefresh():  isRefreshScheduled=" + isRefreshScheduled + " refreshLevel=" + refreshLevel );
            if (isRefreshScheduled)
            {
                isRefreshScheduled = false;
                if (SubSeries != null)
                {
                    foreach (MicroSeries s in SubSeries)
                        s.isRefreshScheduled = false;
                }
                RefreshLevel prevRefreshLevel = this.refreshLevel;
                this.refreshLevel = RefreshLevel.NoRefresh;

                switch (prevRefreshLevel)
                {
                    case RefreshLevel.DataRefreshLevel:
                        RefreshDataSource();
                        break;
                    case RefreshLevel.CoordinateRefreshLevel:
                        RefreshCoordinates();
                        if (OnRefreshCompleted != null)
                            OnRefreshCompleted(this, EventArgs.Empty);
                        break;
                    case RefreshLevel.NoRefresh:
                        break;
                }
            }
        }

        protected override void InvalidateXCoordinates()
        {
            Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }

        /// <summary>
        /// The root resets the X and Y ranges first so every child's ReportRange adds to a clean range. A
        /// composite series attaches each child to the visual tree, passes down XPath, mapping and
        /// data source, and refreshes it in the same pass. A leaf needs both X and Y paths,
        /// rebuilds its points and reports its X and Y ranges.
        /// </summary>
        private void RefreshDataSource()
        {
		    Trace( "[" + (Name==null?"":Name+"." ) + (YPath==null?"":YPath) + "]Refresh Data - Start" );
            if (ParentSeries == null)
            {
                YAxisMapping.InitializeYRange();
                XAxisMapping.InitializeDataXCoordinateRange();
            }
            PopulateSubSeries();

            if (SubSeries.Count > 0)
            {
                MetaData["ElementType"] = "CompositeSeries";
                Trace( "Refreshing subseries - start" );
                foreach (MicroSeries s in SubSeries)
                {
                    s.IsRenderingMetaData = IsRenderingMetaData;

                    if( !Children.Contains(s) )
                        Children.Add(s);

                    s.SharedXPath = XPath;
                    s.XYMapping = XYMapping;
                    s.SharedDataSource = ActualDataSource;
                    s.RefreshDataSource();
                }
                Trace( "Refreshing subseries - end" );
            }
            else
            {
                if (string.IsNullOrEmpty(ActualXPath) || string.IsNullOrEmpty(ActualYPath) )
                    return;

                if (TargetCanvas == null)
                    TargetCanvas = new Canvas();
                else
                    TargetCanvas.Children.Clear();

                MetaData = new Dictionary<string, object>();
                CreateDataPoints();

                XAxisMapping.ReportRange(this, XDataMinimum, XDataMaximum, XLogMinimum, XLogMaximum);
                YAxisMapping.ReportRange(this, YDataMinimum, YDataMaximum);
            }

            Invalidate(RefreshLevel.CoordinateRefreshLevel);
		    Trace( "[" + (YPath==null?"":YPath) + "] Refresh Data - End" );
        }

        /// <summary>
        /// SubSeries is rebuilt from the visual Children, after the child series that an earlier
        /// data pass generated from SeriesPath and attached are taken out of them.
        /// </summary>
        protected virtual void PopulateSubSeries()
        {
            SubSeries.Clear();
            if (generatedSubSeries != null)
            {
                foreach (MicroSeries s in generatedSubSeries)
                    Children.Remove(s);
                generatedSubSeries = null;
            }
            foreach (UIElement e in Children)
            {
                MicroSeries s = e as MicroSeries;
                if (s != null)
                {
                    SubSeries.Add(s);
                    s.ParentSeries = this;
                }
            }
        }

        /// <summary>
        /// Order matters: palette colors must exist before points build brushes, stacking must set
        /// Y0 and Y1 before rendering, and bar slots must be set before points measure their x
        /// pixels. Exceptions thrown by Render are caught here, so the closing trace still runs.
        /// </summary>
        private void RefreshCoordinates()
        {
            SetPaletteColors();
            PrepareCompositionCoordinates();
            
            // Compute YMin/YMax based on the visible points only
            if (UseOnlyVisiblePointsToComputeYRange && ParentSeries == null && !IsRenderingMetaData )
                PrepareYRangeForVisiblePointsOnly();

		    Trace( "[" + (YPath==null?"":YPath) + "] Refresh Coordinates - Start (XRange=" + XRangeStart + " -- " + XRangeEnd + ")" );
            try
            {
                Render();
            }
            catch (Exception)
            {}
		    Trace( "[" + (YPath==null?"":YPath) + "] Refresh Coordinates - End" );
        }

        /// <summary>
        /// Stacking applies only to composite series; bar slots are always recomputed.
        /// </summary>
        private void PrepareCompositionCoordinates()
        {
            if (SubSeries.Count > 0)
            {
                if (CompositionKind == CompositionKind.Stacked)
                    ComputeStackedCoordinates();
                else if (CompositionKind == CompositionKind.Stacked100)
                    ComputeStacked100Coordinates();
            }
            SetupBarXRange();
        }

        /// <summary>
        /// Only the maximum is replaced. With no visible points the range keeps its inverted start
        /// values, fails the test, and the axis keeps its current maximum.
        /// </summary>
        private void PrepareYRangeForVisiblePointsOnly()
        {
            double[] yRange = GetVisibleYRange();
            if( yRange[0] < yRange[1] )
                XYMapping.YAxisMapping.Maximum = yRange[1];
        }

        /// <summary>
        /// A point counts as visible when its pixel span overlaps 0 to AxisLength. Composite series
        /// merge their children's ranges, and the range starts inverted so the first point sets
        /// both ends.
        /// </summary>
        private double[] GetVisibleYRange()
        {
            double[] yRange = { double.MaxValue, double.MinValue };
            if (SubSeries.Count > 0)
            {
                for (int i = 0; i < SubSeries.Count; ++i)
                {
                    double[] r = SubSeries[i].GetVisibleYRange();
                    yRange[0] = Math.Min(yRange[0], r[0]);
                    yRange[1] = Math.Max(yRange[1], r[1]);
                }
            }
            else
            {
                foreach (MicroDataPoint dataPoint in DataPoints)
                {
                    double[] xRange = dataPoint.GetXPixelRange();
                    if (xRange[1] > 0 && xRange[0] < XAxisMapping.AxisLength)
                    {
                        yRange[0] = Math.Min(yRange[0], dataPoint.Y0);
                        yRange[1] = Math.Max(yRange[1], dataPoint.Y1);
                    }
                }
            }
            return yRange;
        }

        /// <summary>
        /// Binary search over points ordered by X. It returns the point whose pixel span holds the
        /// offset, or else the first point lying to the right of it. With spans [0,10), [10,20),
        /// [20,30): offset 15 returns 1, and offset 35 returns 3, which equals Count. An empty list
        /// returns 0.
        /// </summary>
        internal int FindFirstVisibleXIndex( IList<MicroDataPoint> dataPoints, double offset = 0 )
        {
            int first = 0;
            int last = dataPoints.Count - 1;
            int mid = 0;
            int ret = 0;
            while( first <= last )
            {
                mid = (first+last) / 2;
                MicroDataPoint dp = dataPoints[mid];
                if( XPixel(dp.X1) > offset )
                {
                    if( XPixel(dp.X0) <= offset )
                        return mid;
                    else
                    {
                        last = mid - 1;
                        ret = mid;
                    }
                }
                else
                {
                    first = mid + 1;
                    ret = first;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stays null when SeriesPath splits the data, because the points then go to the generated
        /// children.
        /// </summary>
        internal Collection<MicroDataPoint> DataPoints
        {
            get;
            private set;
        }

        /// <summary>
        /// Raw x value of the point with the smallest X0; XDataMaximum likewise holds the raw x of
        /// the largest X1.
        /// </summary>
        internal Object XDataMinimum
        {
            get;
            private set;
        }

        internal Object XDataMaximum
        {
            get;
            private set;
        }

        /// <summary>
        /// These start at double.MaxValue and double.MinValue in CreatePointsFromDataSource and
        /// keep those values when the source is empty.
        /// </summary>
        internal double XLogMinimum
        {
            get;
            private set;
        }

        internal double XLogMaximum
        {
            get;
            private set;
        }

        internal double YDataMinimum
        {
            get;
            private set;
        }

        internal double YDataMaximum
        {
            get;
            private set;
        }

        internal Canvas SeriesCanvas
        {
            get { return this; }
        }

#region Data Points creation
        internal void CreateDataPoints()
        {
            SetPropertyBindings();
            CreatePointsFromDataSource(ActualDataSource);
        }

        /// <summary>
        /// Missing or invalid X or Y paths throw. Series and color paths are optional and are
        /// checked later through IsValid.
        /// </summary>
        private void SetPropertyBindings()
        {
            xPB = new PropertyBinding(ActualXPath);
            yPB = new PropertyBinding(ActualYPath);
            seriesPB = new PropertyBinding(ActualSeriesPath);
            colorPB = new PropertyBinding(ActualColorPath);

            if (!xPB.IsValid)
                throw new Exception("XPath = \"" + ActualXPath + "\" is not valid.");
            if (!yPB.IsValid)
                throw new Exception("YPath = \"" + ActualYPath + "\" is not valid.");
        }

        public Color ActualColor
        {
            get { return Utils.IsSet(ColorProperty, this) ? (Color)Color : PaletteColor; }
        }

        internal Brush ActualBrush { get; set; }
        /// <summary>
        /// Setting a palette color drops the cached brush so it is rebuilt with the new color.
        /// </summary>
        internal Color PaletteColor
        {
            get { return paletteColor; }
            set
            {
                paletteColor = value;
                ActualBrush = null;
            }
        }

        /// <summary>
        /// The series' own XPath wins over the one shared from the parent.
        /// </summary>
        string ActualXPath
        {
            get { return !string.IsNullOrEmpty(XPath) ? XPath : SharedXPath; }
        }

        string ActualYPath
        {
            get { return YPath; }
        }

        string ActualSeriesPath
        {
            get { return SeriesPath; }
        }
        string ActualColorPath
        {
            get { return ColorPath; }
        }

        /// <summary>
        /// For each item this reads x and y, where a null x or y throws, then the optional color,
        /// then either moves the point into a per-key child series or keeps it here, and widens the
        /// X and Y extents. After the loop it sets the baseline for bars that don't use a reference
        /// value and installs any generated children.
        /// </summary>
        private void CreatePointsFromDataSource(IList dataSource)
        {
            if (dataSource == null)
                return;

            DataPoints = null;

            if( Name == "TileMChart" )
            {
                DataPoints = null;
            }

            stringXCoordinates = new Collection<string>();

            XLogMinimum = double.MaxValue;
            XLogMaximum = double.MinValue;
            YDataMinimum = double.MaxValue;
            YDataMaximum = double.MinValue;

            Dictionary<string, MicroSeries> subSeries = null;

            foreach (Object o in dataSource)
            {
                MicroDataPoint dp = CreateDataPoint();

                xPB.DataContext = o;
                if (xPB.Value == null)
                    throw new Exception("Cannot get data point x-coordinate from XPath='" + XPath +
                                        "'. Check if the path is correct in MicroSeries type '" + GetType().Name + "'.");

                Object xCoord = xPB.Value;
                {
                    SetDataPointXCoordinates(dp, xCoord);
                }

                yPB.DataContext = o;
                if (yPB.Value == null)
                    throw new Exception("Cannot get data point y-coordinate from YPath='" + YPath +
                                        "'. Check if the path is correct in MicroSeries type '" + GetType().Name + "'.");
                double yCoord = yPB.GetDouble;
                {
                    SetDataPointYCoordinates(dp, yCoord);
                }

                if (colorPB.IsValid)
                {
                    colorPB.DataContext = o;
                    dp.OwnColor = colorPB.GetColor;
                }

                // Each distinct key gets a new child series in first-seen order. Every data pass
                // creates new child instances, and a point's Series is set to the child that holds
                // it.
                if( seriesPB.IsValid )
                {
                    if( subSeries == null )
                        subSeries = new Dictionary<string, MicroSeries>();
                    seriesPB.DataContext = o;
                    string subSeriesName = seriesPB.GetString;
                    MicroSeries mSeries = null;
                    if (!subSeries.TryGetValue(subSeriesName, out mSeries))
                    {
                        mSeries = CreateChildSeries();
                        // Gives the child a local Color in key order, so the first key gets red
                        // and the second green, taken from paletteColors.
                        mSeries.Color = GetPaletteColor(subSeries.Count);
    
                        subSeries.Add(subSeriesName, mSeries);
                    }
                    if (mSeries.DataPoints == null)
                        mSeries.DataPoints = new Collection<MicroDataPoint>();
                    mSeries.DataPoints.Add(dp);
                    dp.Series = mSeries;
                }
                else
                {
                    if (colorPB.IsValid)
                    {
                        colorPB.DataContext = o;
                        dp.OwnColor = colorPB.GetColor;                
                    }

                    if (DataPoints == null)
                        DataPoints = new Collection<MicroDataPoint>();
                    DataPoints.Add(dp);
                }

                // Extents use the logical span of each point. The raw x value goes with the
                // logical minimum or maximum so axes can report both.
                if (dp.X0 < XLogMinimum)
                {
                    XLogMinimum = dp.X0;
                    XDataMinimum = xCoord;
                }
                if (dp.X1 > XLogMaximum)
                {
                    XLogMaximum = dp.X1;
                    XDataMaximum = xCoord;
                }
                YDataMinimum = Math.Min(YDataMinimum, dp.Y0);
                YDataMaximum = Math.Max(YDataMaximum, dp.Y1);
            }

            // A source without items leaves an empty point list, which the render and stacking
            // passes expect, rather than none.
            if (DataPoints == null && subSeries == null)
                DataPoints = new Collection<MicroDataPoint>();

            // When every y is positive, the bars start 10% of the data span below the minimum, but
            // never below 0. For y from 50 to 100 the baseline is 50 - 5 = 45; for y from 5 to
            // 100, 5 - 9.5 is below 0, so the baseline is 0. Only this series' own points get the
            // baseline, not points moved to children.
            if (!UseReferenceValue)
            {
                double yGap = 0;
                if (YDataMinimum > 0)
                {
                    yGap = Math.Max(0.0, YDataMinimum - (YDataMaximum - YDataMinimum) * 0.1);
                    YDataMinimum = yGap;
                }

                if (DataPoints != null)
                {
                    foreach (MicroDataPoint dp in DataPoints)
                        dp.Y0 = yGap;
                }
            }

            // Generated children replace SubSeries and get this series' XPath and mapping, but not
            // a shared data source, because they already hold their points.
            if (subSeries != null)
            {
                generatedSubSeries = subSeries.Values;
                SubSeries.Clear();
                foreach (MicroSeries s in subSeries.Values)
                {
                    if (!Children.Contains(s))
                        Children.Add(s);

                    SubSeries.Add(s);
                    s.SharedXPath = XPath;
                    s.XYMapping = XYMapping;
                }
            }
        }

        public virtual MicroSeries CreateChildSeries()
        {
            return new MicroSeries();
        }

        /// <summary>
        /// String x values become category slots: "b", "a", "b" map to 0, 1, 0 with spans 0 to 1, 1
        /// to 2 and 0 to 1. DateTime points have zero width. Hierarchy nodes with a TimeNode label
        /// and TimeRange values span their start and end. Other types leave X0 and X1 unset.
        /// </summary>
        private void SetDataPointXCoordinates(MicroDataPoint dataPoint, Object xCoord)
        {
            if (xCoord is string)
            {
                double logMin = stringXCoordinates.IndexOf((string)xCoord);
                if (logMin < 0)
                {
                    logMin = stringXCoordinates.Count;
                    stringXCoordinates.Add((string)xCoord);
                }
                dataPoint.X = logMin;
                dataPoint.X0 = logMin;
                dataPoint.X1 = logMin + 1;
            }
            else if (xCoord is DateTime)
            {
                dataPoint.X = xCoord;
                dataPoint.X0 = XAxisMapping.Logical(xCoord);
                dataPoint.X1 = dataPoint.X0;
            }
            else if (xCoord is DataHierarchyNode && (xCoord as DataHierarchyNode).Label is TimeNode )
            {
                dataPoint.X = (xCoord as DataHierarchyNode).Label;
                dataPoint.X0 = XAxisMapping.Logical((xCoord as DataHierarchyNode).XMinimum);
                dataPoint.X1 = XAxisMapping.Logical((xCoord as DataHierarchyNode).XMaximum);
            }
            else if (xCoord is TimeRange)
            {
                dataPoint.X = xCoord;
                dataPoint.X0 = XAxisMapping.Logical((xCoord as TimeRange).Start);
                dataPoint.X1 = XAxisMapping.Logical((xCoord as TimeRange).End);
            }
        }

        /// <summary>
        /// With a reference value, Y0 is always the lower end: with reference 10, y 4 gives 4 to 10
        /// and y 15 gives 10 to 15. Without one, both ends equal y until CreatePointsFromDataSource
        /// lowers Y0 to the baseline.
        /// </summary>
        private void SetDataPointYCoordinates(MicroDataPoint dataPoint, double yCoord)
        {
            if (UseReferenceValue)
            {
                if (yCoord > ReferenceValue)
                {
                    dataPoint.Y0 = ReferenceValue;
                    dataPoint.Y1 = yCoord;
                }
                else
                {
                    dataPoint.Y0 = yCoord;
                    dataPoint.Y1 = ReferenceValue;
                }

                dataPoint.Y = yCoord;
            }
            else
            {
                dataPoint.Y0 = yCoord;
                dataPoint.Y1 = yCoord;
                dataPoint.Y = yCoord;
            }
        }
#endregion

        /// <summary>
        /// Uses the gradient template for the current shape when one exists, and a plain solid
        /// brush otherwise.
        /// </summary>
        internal virtual Brush CreateSeriesBrush(Color color, string seriesType)
        {
            var colorGradient = GetSeriesShapeInfo(seriesType) as LinearColorShiftGradient;
            if (colorGradient != null)
            {
                return colorGradient.GetBrush(color);
            }
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Sum of the fixed left paddings of all ancestors, set by the parent in SetupBarXRange.
        /// </summary>
        internal double LeftBarOffset
        {
            get;
            set;
        }

        internal double RightBarOffset
        {
            get;
            set;
        }

        /// <summary>
        /// RelativeBarX0 and RelativeBarX1 mark the fraction of the category slot this series' bars
        /// occupy, from 0 to 1 for the root.
        /// </summary>
        internal double RelativeBarX0
        {
            get;
            set;
        }

        internal double RelativeBarX1
        {
            get;
            set;
        }

        /// <summary>
        /// With "2+10%" and a full width of 40, the padding is 2 + 40 × 0.1 = 6.
        /// </summary>
        internal double ActualBarLeftPadding(double fullBarWidth)
        {
            return fixedLeftPadding + fullBarWidth * relativeLeftPadding;
        }

        internal double ActualBarRightPadding(double fullBarWidth)
        {
            return fixedRightPadding + fullBarWidth * relativeRightPadding;
        }

        /// <summary>
        /// Splits the text on '+'. A term ending in '%' sets the relative part and any other term
        /// sets the fixed part, so a later term of the same kind overwrites an earlier one. "3+25%"
        /// gives 3 and 0.25. A term that fails to parse stops parsing and keeps what was read so
        /// far.
        /// </summary>
        internal void ParsePaddingString(string padding, out double fixedPart, out double relativePart)
        {
            string[] dims = padding.Split('+');
            fixedPart = 0.0;
            relativePart = 0.0;
            try
            {
                foreach (string s in dims)
                {
                    string str = s.Trim();
                    if (str.EndsWith("%"))
                    {
                        str = str.Substring(0, str.Length - 1);
                        relativePart = double.Parse(str) * 0.01;
                    }
                    else
                        fixedPart = double.Parse(str);
                }
            }
            catch
            {        
            }
        }

        /// <summary>
        /// Divides this series' slot into equal segments among the children that draw bars. Side by
        /// side, with parent 0 to 1 and two bar children, they get 0 to 0.5 and 0.5 to 1, and a
        /// child at 0.5 to 1 splitting again gives 0.5 to 0.75 and 0.75 to 1. In stacked modes x0
        /// never advances, so each child covers one segment from the start of the parent's slot.
        /// Padding is read with width 0, so only the fixed parts add up.
        /// </summary>
        internal virtual void SetupBarXRange()
        {
            if (SubSeries == null || SubSeries.Count == 0)
                return;

            int s = NumberOfBarXSegmentsNeeded();

            if (s == 0)
                return;

            double segWidth = 1.0 / s;
            double x0 = 0;
            foreach (MicroSeries series in SubSeries)
            {
                if (series.NumberOfBarXSegmentsNeeded() > 0)
                {
                    double x1 = x0 + segWidth;
                    series.LeftBarOffset = LeftBarOffset + ActualBarLeftPadding(0);
                    series.RightBarOffset = RightBarOffset + ActualBarRightPadding(0);
                    series.RelativeBarX0 = x0 * RelativeBarX1 + (1.0 - x0) * RelativeBarX0;
                    series.RelativeBarX1 = x1 * RelativeBarX1 + (1.0 - x1) * RelativeBarX0;
                    series.SetupBarXRange();
                    if (CompositionKind == CompositionKind.SideBySide)
                        x0 = x1;
                }
            }
        }

        /// <summary>
        /// A bar leaf needs one segment and a non-bar leaf needs none. A composite counts the
        /// children that need any, and stacked modes return 1.
        /// </summary>
        private int NumberOfBarXSegmentsNeeded()
        {
            if (this is MicroBarSeries && (SubSeries == null || SubSeries.Count == 0))
                return 1;

            int count = 0;
            foreach (MicroSeries series in SubSeries)
            {
                if (series.NumberOfBarXSegmentsNeeded() > 0)
                    count++;
            }

            if (count > 0 && (CompositionKind == CompositionKind.Stacked || CompositionKind == CompositionKind.Stacked100))
                return 1;
            return count;
        }

        /// <summary>
        /// Bucket count comes from the first leaf's point count, and the bucket range comes from
        /// this series' logical X extents.
        /// </summary>
        private void ComputeStackedCoordinates()
        {
            MicroSeries s = this;
            while (s.SubSeries != null && s.SubSeries.Count > 0)
                s = s.SubSeries[0];

            if (s.DataPoints.Count == 0)
                return;

            StackState = new StackedValuesCashed(XLogMinimum, XLogMaximum, s.DataPoints.Count);
            ComputeStackedCoordinates(StackState, false);
        }

        /// <summary>
        /// Visits leaves depth-first. Each bar starts at the totals that earlier leaves left at the
        /// same x, with positive values stacking up and zero or negative values stacking down. A at
        /// 3, B at 2 and C at -1 give A 0 to 3, B 3 to 5 and C 0 to -1. The stacked extents are
        /// reported unless this is a percent pass.
        /// </summary>
        private void ComputeStackedCoordinates( StackedValuesCashed stackState, bool computing100Stacked)
        {
            if (SubSeries.Count > 0)
                foreach (MicroSeries s in SubSeries)
                {
                    s.ComputeStackedCoordinates(stackState, computing100Stacked);
                }
            else if (this is MicroBarSeries)
            {
                double yMin = 0;
                double yMax = 0;
                foreach (MicroDataPoint dataPoint in DataPoints)
                {
                    double valNeg, valPos;
                    stackState.GetStackedValues(dataPoint.X0, dataPoint.X1, out valNeg, out valPos);
                    if (dataPoint.Y > 0)
                    {
                        dataPoint.Y0 = valPos;
                        dataPoint.Y1 = valPos + dataPoint.Y;
                        yMax = Math.Max(yMax, dataPoint.Y1);
                    }
                    else
                    {
                        dataPoint.Y0 = valNeg;
                        dataPoint.Y1 = valNeg + dataPoint.Y;
                        yMin = Math.Min(yMin, dataPoint.Y1);
                    }

                    stackState.RegisterValue(dataPoint.X0, dataPoint.X1, dataPoint.Y);
                }

                if (!computing100Stacked )
                    YAxisMapping.ReportRange(this, yMin, yMax);
            }
        }

        /// <summary>
        /// Runs the absolute stacking pass without reporting its extents, sizing the buckets like
        /// ComputeStackedCoordinates, then scales the bars to percents of the interval totals.
        /// </summary>
        private void ComputeStacked100Coordinates()
        {
            MicroSeries s = this;
            while (s.SubSeries != null && s.SubSeries.Count > 0)
                s = s.SubSeries[0];

            if (s.DataPoints.Count == 0)
                return;

            StackState = new StackedValuesCashed(XLogMinimum, XLogMaximum, s.DataPoints.Count);
            ComputeStackedCoordinates(StackState, true);
            ComputeStacked100Coordinates(StackState.GetTotalsByRange());
        }

        /// <summary>
        /// Scales each bar to a percent of the totals for its exact interval. With a positive total
        /// of 5, a bar from 3 to 5 becomes 60 to 100. With a negative total of -1, a bar from 0 to
        /// -1 becomes 0 to -100. The reported range is fixed at 0 to 100 or -100 to 100.
        /// </summary>
        private void ComputeStacked100Coordinates(Dictionary<XLogRange, StackValues> stackState)
        {
            if (SubSeries.Count > 0)
                foreach (MicroSeries s in SubSeries)
                {
                    s.ComputeStacked100Coordinates(stackState);
                }
            else if (this is MicroBarSeries)
            {
                double yMin = 0;
                double yMax = 0;
                foreach (MicroDataPoint dataPoint in DataPoints)
                {
                    XLogRange r = new XLogRange{ XMin = dataPoint.X0, XMax = dataPoint.X1 };
                    StackValues v;
                    if (stackState.TryGetValue(r, out v))
                    {
                        if (dataPoint.Y > 0)
                        {
                            dataPoint.Y0 = dataPoint.Y0 * 100.0 / v.TotalPositive;
                            dataPoint.Y1 = dataPoint.Y1 * 100.0 / v.TotalPositive;
                            yMax = 100;
                        }
                        else if (dataPoint.Y < 0)
                        {
                            dataPoint.Y0 = -dataPoint.Y0 * 100.0 / v.TotalNegative;
                            dataPoint.Y1 = -dataPoint.Y1 * 100.0 / v.TotalNegative;
                            yMin = -100;
                        }
                    }
                }

                YAxisMapping.ReportRange(this, yMin, yMax);
            }
        }

        internal Canvas TargetCanvas
        {
            get;
            set;
        }

#region Render

        /// <summary>
        /// Each pass starts a new canvas and MetaData. A composite series renders its children and
        /// gathers their MetaData only when rendering metadata. A leaf renders each point, then
        /// removes the previous pass's canvas from its children and adds the current TargetCanvas.
        /// </summary>
        internal virtual void Render()
        {
            Canvas clone = TargetCanvas;
            TargetCanvas = new Canvas();
            MetaData = new Dictionary<string, object>();

            if (SubSeries != null && SubSeries.Count > 0)
            {
                MetaData["ElementType"] = "CompositeSeries";
                List<object> children = new List<object>();
                foreach (MicroSeries series in SubSeries)
                {
                    series.Render();
                    if( IsRenderingMetaData )
                        children.Add(series.MetaData);
                }
                MetaData["Children"] = children;
                return;
            }

            if (DataPoints == null)
                return;


            foreach (MicroDataPoint dp in DataPoints)
            {
                dp.Render();
            }

            SeriesCanvas.Children.Remove(clone);
            SeriesCanvas.Children.Add(TargetCanvas);
        }
#endregion

        /// <summary>
        /// Factory for data points; derived series override it to create their own point types.
        /// </summary>
        internal virtual MicroDataPoint CreateDataPoint()
        {
            return new MicroDataPoint(this);
        }

        /// <summary>
        /// An axis range change only moves pixels, so a coordinate pass is enough and the data is
        /// not read again.
        /// </summary>
        public void HandleXRangeChange(object xDataMinimum, object xDataMaximum, double xLogMinimum, double xLogMaximum)
        {
            Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }

        public void HandleYRangeChange(double yLogMinimum, double yLogMaximum)
        {
            Invalidate(RefreshLevel.CoordinateRefreshLevel);
        }
    }
}
