/*
 * Keeps the shared state and behaviour of a chart series: its data source, its styling and marker
 * settings as dependency properties, and its place in a tree of nested series. Assigning
 * DataSource unhooks the old source, hooks change events on the new one, unwraps provider and
 * list-source objects, copies the items into a private list, and then asks the owning chart to
 * rebuild. InitializeDataSourcePreprocessing resets axis dimensions and builds a data-source cache
 * before PreprocessDataSourceItems hands each copied item to the subclass. The abstract members
 * are the steps a concrete series supplies, such as creating points, computing ranges and building
 * visuals. Most Actual* properties resolve a value from this series, then its parent composite,
 * then the chart or a fixed default, so children inherit what they do not set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Abstract base for both single series and composite series: the abstract members below are
    /// the per-kind steps (preprocessing, range computation, visual building, hit testing) that
    /// subclasses supply, while this class keeps data-source handling, style properties and the
    /// parent-to-child fallback of settings. Code here treats every SeriesBase that is not a Series
    /// as a CompositeSeries whose SubSeries form the tree.
    /// </summary>
    public abstract class SeriesBase : MainChartAreaMember, IAnimationProvider
    {
        /// <summary>
        /// Created in the constructor with this series as its argument, so it is non-null for the
        /// life of the object; the series' ChartVisual is stored as the node's Visual.
        /// </summary>
        internal ObjectModelNode objectModelNode;

        internal ObjectModelNode ObjectModelNode
        {
            get { return objectModelNode; }
        }

        /// <summary>
        /// Both accessors reach the same node; the getter yields null when the node has no visual
        /// or its visual is not a ChartVisual.
        /// </summary>
        internal ChartVisual ChartVisual
        {
            get { return objectModelNode.Visual as ChartVisual; }
            set { ObjectModelNode.Visual = value; }
        }

        /// <summary>
        /// Fallback kind used by ActualChartKind when both the series tree and the chart say Auto,
        /// and also the registered default of ChartKindProperty. Static initializers run in textual
        /// order, so this field has to stay declared above ChartKindProperty or the metadata would
        /// read the enum's zero value instead.
        /// </summary>
        internal static ChartKind defaultChartKind = ChartKind.Block;

        internal abstract bool AssignedDataSource { get; }

        internal abstract void FinishDataSourcePreprocessing();

        /// <summary>
        /// Called once for every item of the copied data list, in list order, by
        /// PreprocessDataSourceItems.
        /// </summary>
        internal abstract void PreprocessInputItem(Object item);

        internal abstract void ComputeYRangesAndAssignToAxisMappings(out Object minY, out Object maxY, out Object minYVisible, out Object maxYVisible);

        internal abstract void PopulateLegendItemCollection(LegendItemCollection itemCollection, Legend legend);

        internal abstract bool HasDataPoints();

        internal abstract void AddToVisualTree(Grid container);

        internal abstract void RemoveFromVisualTree(Grid container);

        internal abstract double DataPointAnnotationsX0 { get; set; }
        internal abstract double DataPointAnnotationsX1 { get; set; }
        internal abstract double DataPointAnnotationsY0 { get; set; }
        internal abstract double DataPointAnnotationsY1 { get; set; }

        internal abstract void CreateDataPoints();

        internal abstract void ProcessMissingPoints();

        internal abstract ChartCategory GetChartCategory();

        internal abstract void ComputeLogicalYRanges();

        internal abstract void BuildChartVisual();

        internal abstract void UpdateChartVisual();

        internal abstract void PopulateBarDataPointCollection(Collection<DataPoint> collection);

        internal abstract void PopulateMainVisualNonBars(Canvas canvas);

        internal abstract int NumberOfSeriesSharingXRange();

        internal abstract void HandleMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e);

        internal abstract void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint);

        /// <summary>
        /// Used by ActualAnimator whenever no Animator has been assigned.
        /// </summary>
        public abstract Animator DefaultAnimator();

        internal abstract void PopulateCrossSectionAtXCoordinate(SeriesCrossSectionContext dict, object xCoordinate);

        /// <summary>
        /// Padding starts at 2 on every side, which Z0 and Z1 of a root series read. ChartKind is
        /// set to Auto even though its registered default is defaultChartKind, so a new series
        /// takes its kind from its parent or chart. InternalSeriesPath is copied from SeriesPath
        /// last because OnSeriesPathChanged runs only on a change; without this line the registered
        /// default "" would never reach it and it would stay null.
        /// </summary>
        public SeriesBase()
        {
            objectModelNode = new ObjectModelNode(this);
            ChartKind = ChartKind.Auto;
            MergeX0 = 0;
            MergeX1 = 1;
            Padding = new Thickness(2);
            LineKindInternal = LineKind.Auto;
            Overlays = new OverlayCollection();
            EnableAnimation = true;
            InternalSeriesPath = SeriesPath;
        }

        /// <summary>
        /// An Id that is null, empty or only whitespace is replaced by "Series" plus the position
        /// in the parent's SubSeries. For example, the third child reads "Series2", and any series
        /// without a parent reads "Series0". The setter stores the raw value, so the fallback is
        /// recomputed on every read and follows the series if it moves.
        /// </summary>
        public override string Id
        {
            get
            {
                if (base.Id == null || base.Id.Trim() == "")
                    return "Series" + Index.ToString();
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// Flattens the tree depth first into collection, appending leaf Series in SubSeries order.
        /// For a root whose children are A and a composite holding B and C, the result is A, B, C.
        /// Anything that is not a Series is taken to be a CompositeSeries and recursed into.
        /// </summary>
        internal void AddSimpleSeriesToCollection(Collection<Series> collection)
        {
            Series ss = this as Series;
            if (ss != null)
                collection.Add(ss);
            else
            {
                CompositeSeries cs = this as CompositeSeries;
                foreach (SeriesBase sb in cs.SubSeries)
                    sb.AddSimpleSeriesToCollection(collection);        
            }
        }

        /// <summary>
        /// dataSource is the object exactly as assigned. dataList is a separate snapshot of its
        /// items made by PrepareDataSourceForDirectAccess, and it is what preprocessing and
        /// EachSeriesHasDataSource read.
        /// </summary>
        Object dataSource;
        IList dataList;

        public object DataSource
        {
            get
            {
                return dataSource;
            }
            // Every assignment, including reassigning the same object, unhooks events from the
            // previous source before hooking the new one, so handlers do not stay on a replaced
            // source. It then takes a fresh snapshot and asks the owning chart, if any, to
            // rebuild. The change handlers below rely on this by assigning the sender back to
            // DataSource.
            set
            {
                // Builds a trace message such as "Series 'Series0' assigned DataSource =
                // List`1[3]" for a three-item generic list; the bracketed count appears only for
                // IList values.
                string traceRef = String.Format("{0}", "Series '" + this.Id + "' assigned DataSource = " +
                    (value == null ? "null" : 
                    value.GetType().Name + (value is IList ? "[" + (value as IList).Count + "]" : "")));
                AssignedOwnDataSource = true;
                // Detaching has to use the old field value, before it is overwritten on the next
                // line.
                DetachDataSource(dataSource);
                dataSource = value;
                AttachDataSource(dataSource);

                // The snapshot is taken after attaching, so that for a DataSourceProvider the
                // remove-then-add during unwrapping replaces the handler AttachDataSource just
                // added instead of doubling it.
                PrepareDataSourceForDirectAccess();

                // Only a series attached to a chart triggers a rebuild; a detached series just
                // keeps the new snapshot.
                if (OwningChart != null)
                    OwningChart.InvalidateSeriesAndChartVisual(traceRef);
            }
        }

        /// <summary>
        /// Set to true by the DataSource setter on any assignment, including null; nothing in this
        /// class sets it back to false.
        /// </summary>
        internal Boolean AssignedOwnDataSource
        {
            get;
            private set;
        }

        /// <summary>
        /// A null source clears the snapshot and returns. Otherwise the source is unwrapped and
        /// then copied into a new list. If the result is not enumerable, the snapshot stays null
        /// and the exception passed to Utils.ExceptionHandler names the type as originally
        /// assigned, not the unwrapped one.
        /// </summary>
        private void PrepareDataSourceForDirectAccess()
        {
            Object newDataSource = dataSource;
            if (newDataSource == null)
            {
                dataList = null;
                return;
            }
            
            newDataSource = ProcessPlatformSpecificDataSources(newDataSource);
            
            dataList = ConvertDataSourceToIList(newDataSource);

            if (dataList == null)
            {
                Utils.ExceptionHandler(this, new Exception("Data source type '" + dataSource.GetType().FullName + "' is not allowed."));
            }
        }

        /// <summary>
        /// A DataSourceProvider is replaced by its Data, and an IListSource by the list from
        /// GetList. The two checks run one after the other, so a provider whose Data is an
        /// IListSource, such as a DataTable, is unwrapped twice down to its list. The
        /// remove-then-add on DataChanged leaves exactly one subscription, even though
        /// AttachDataSource subscribed the same handler just before. When the provider's Data is
        /// null, the method returns null.
        /// </summary>
        private object ProcessPlatformSpecificDataSources(Object newDataSource)
        {
            if (newDataSource is DataSourceProvider)
            {
                DataSourceProvider dsp = newDataSource as DataSourceProvider;
                newDataSource = dsp.Data;
                dsp.DataChanged -= new EventHandler(IDataSourceProvider_DataChanged);
                dsp.DataChanged += new EventHandler(IDataSourceProvider_DataChanged);
            }
            if (newDataSource is IListSource)
            {
                newDataSource = (newDataSource as IListSource).GetList();
            }
            
            return newDataSource;
        }

        /// <summary>
        /// Copies every item into a new Collection&lt;object&gt;, so later edits to the source are
        /// not seen until DataSource is assigned again, which the change handlers do. A
        /// non-enumerable source yields null; an empty one yields an empty list.
        /// </summary>
        private IList ConvertDataSourceToIList(Object newDataSource)
        {
            Collection<Object> newList = new Collection<object>();
            IEnumerable itemList = newDataSource as IEnumerable;
            if (itemList == null)
                return null;

            foreach (Object item in itemList)
                newList.Add(item);

            return (System.Collections.IList)newList;
        }

        /// <summary>
        /// The parameter is the previous source passed in by the setter. It removes the same two
        /// handlers that AttachDataSource adds, testing the object as assigned rather than the
        /// unwrapped list.
        /// </summary>
        private void DetachDataSource(Object dataSource)
        {
            if (dataSource != null)
            {
                if (dataSource is System.Collections.Specialized.INotifyCollectionChanged)
                {
                    (dataSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= DataSourceCollectionChanged;
                }
                if (dataSource is System.Windows.Data.DataSourceProvider || dataSource.GetType().IsSubclassOf(typeof(System.Windows.Data.DataSourceProvider)))
                {
                    (dataSource as System.Windows.Data.DataSourceProvider).DataChanged -= new EventHandler(IDataSourceProvider_DataChanged);
                }
            }
        }

        /// <summary>
        /// Subscribes on the object as assigned: a collection that raises CollectionChanged, or a
        /// DataSourceProvider. For a provider, only its DataChanged event is watched, not
        /// collection changes inside its Data.
        /// </summary>
        private void AttachDataSource(Object dataSource)
        {
            if (dataSource != null)
            {
                if (dataSource is System.Collections.Specialized.INotifyCollectionChanged)
                {
                    (dataSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += DataSourceCollectionChanged;
                }
                if (dataSource is System.Windows.Data.DataSourceProvider ||
                    dataSource.GetType().IsSubclassOf(typeof(System.Windows.Data.DataSourceProvider)))
                {
                    (dataSource as System.Windows.Data.DataSourceProvider).DataChanged += new EventHandler(IDataSourceProvider_DataChanged);
                }
            }
        }

        /// <summary>
        /// The event arguments are ignored. Any add, remove or reset leads to a full new snapshot
        /// by assigning the sender back to DataSource, after the binding is flagged invalid.
        /// </summary>
        private void DataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateBinding();
            DataSource = sender;
        }

        /// <summary>
        /// Here the sender is the provider, so reassigning it makes the setter read the provider's
        /// current Data.
        /// </summary>
        private void IDataSourceProvider_DataChanged(object sender, EventArgs e)
        {
            InvalidateBinding();
            DataSource = sender;
        }

        /// <summary>
        /// Virtual so a subclass can also release its children's sources; this base version unhooks
        /// only this series' own source.
        /// </summary>
        internal virtual void DetachDataSources()
        {
            DetachDataSource(dataSource);
        }

        /// <summary>
        /// True whenever XPath is non-empty; it looks neither at DataSource nor at an ancestor's
        /// XPath.
        /// </summary>
        internal Boolean HasDataSource
        {
            get
            {
                return !String.IsNullOrEmpty(XPath);
            }
        }

        internal DataSourceCache DataSourceCasche { get; set; }

        /// <summary>
        /// Returns this series' cache, else the nearest ancestor's, else null, so a child without
        /// its own DataSource shares its parent's cache.
        /// </summary>
        internal DataSourceCache ActualDataSourceCasche
        {
            get
            {
                if (DataSourceCasche != null)
                    return DataSourceCasche;
                else if (OwningSeries != null)
                    return OwningSeries.ActualDataSourceCasche;
                return null;
            }
        }

        /// <summary>
        /// A root series resets both the X and Y axis dimensions; a child resets only its own Y
        /// axis if it has one, leaving the shared axes to the root. A cache is built only when this
        /// series has its own DataSource, and a non-empty snapshot first seeds the X dimension from
        /// the items using ActualXPath, which may come from an ancestor. A series without a source
        /// gets a null cache and falls back through ActualDataSourceCasche. OwningChart must be set
        /// whenever DataSource is non-null.
        /// </summary>
        internal virtual void InitializeDataSourcePreprocessing()
        {
            if (OwningSeries == null)
            {
                XAxisMapping.InitializeDimension();
                YAxisMapping.InitializeDimension();
            }
            else
                if (OwnYAxis != null)
                    OwnYAxis.AxisMapping.InitializeDimension();
            if (DataSource != null)
            {
                if (dataList != null && dataList.Count > 0)
                    XAxisMapping.InitializeDimension(dataList, ActualXPath);
                // The cache is given the X dimension after it has been seeded, together with the
                // snapshot, the resolved path and the chart's subsampling switch.
                DataSourceCasche = new DataSourceCache(XAxisMapping.Dimension, dataList, ActualXPath, OwningChart.DataPointSubsamplingEnabledShadow);
            }
            else
                DataSourceCasche = null;            
        }

        /// <summary>
        /// Only a root series reports progress, through the chart's background worker; children
        /// pass no worker. For each item, pr is the integer percentage, and a report goes out only
        /// when pr is a multiple of 5 and the division was exact. With 40 items, item 2 gives
        /// 200/40 = 5 exactly and reports 5, while item 3 gives 7 and reports nothing. With 7
        /// items, only item 7 divides evenly, so the sole report is 100.
        /// </summary>
        internal virtual void PreprocessDataSourceItems()
        {
            BackgroundWorker bgw = null;
            if (OwningSeries == null)
                bgw = OwningChart.backgroundWorker;
            if (dataList != null)
            {
                int count = dataList.Count;
                OwningChart.Trace("      Series '" + Id + "' PreprocessDataSourceItems - start");
                int i = 0;
                foreach (Object item in dataList)
                {
                    PreprocessInputItem(item);
                    i++;
                    if (bgw != null && count > 0)
                    {
                        Int32 pr = i*100/count;
                        if (pr % 5 == 0 && pr*count == i*100)
                            bgw.ReportProgress(pr);
                    }
                }
                OwningChart.Trace("      Series '" + Id + "' PreprocessDataSourceItems - end, nItems = " + i);
            }
        }

        /// <summary>
        /// Chooses the Y mapping to write into: a root series always uses the chart's YAxis, even
        /// when it has its own, and a child uses only its own Y axis, returning false when it has
        /// none. The full range resets the registered values and is registered only when minY &lt;=
        /// maxY. The visible range is added without a reset only when minYVisible &lt;=
        /// maxYVisible, and a NaN fails either comparison. For (0, 10, NaN, NaN), the mapping is
        /// reset to 0 and 10, nothing visible is registered, and the result is true.
        /// </summary>
        internal Boolean TryToSetCurrentYRanges(Double minY, Double maxY, Double minYVisible, Double maxYVisible)
        {
            AxisCoordinatesMapping yAxisMapping = null;
            if (OwningSeries == null)
                yAxisMapping = Chart.YAxis.AxisMapping;
            else
                if (OwnYAxis != null)
                    yAxisMapping = OwnYAxis.AxisMapping;
            if (yAxisMapping == null)
                return false;
            if (minY <= maxY)
            {
                yAxisMapping.InitializeRegisteredValues(false);
                yAxisMapping.RegisterValue(minY, false);
                yAxisMapping.RegisterValue(maxY, false);
            }
            if (minYVisible <= maxYVisible)
            {
                yAxisMapping.RegisterValue(minYVisible, true);
                yAxisMapping.RegisterValue(maxYVisible, true);
            }
            return true;
        }

        /// <summary>
        /// Virtual; the base answer is true for every series.
        /// </summary>
        internal virtual Boolean NeedsDataPointHighlighting()
        {
            return true;
        }

        public string YAxisId
        {
            get
            {
                return (String)GetValue(YAxisIdProperty);
            }
            set
            {
                SetValue(YAxisIdProperty, value);
            }
        }

        /// <summary>
        /// Read by AddIndependentYAxis to find or create the Y axis this series is mapped against.
        /// </summary>
        public static readonly DependencyProperty YAxisIdProperty =
            DependencyProperty.Register("YAxisId", typeof(String), typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnYAxisIdChanged)));

        private static void OnYAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = o as SeriesBase;
        }

        public string SeriesPath
        {
            get { return (string)GetValue(SeriesPathProperty); }
            set { SetValue(SeriesPathProperty, value); }
        }

        /// <summary>
        /// The registered default is the empty string, which the constructor copies into
        /// InternalSeriesPath.
        /// </summary>
        public static readonly DependencyProperty SeriesPathProperty =
            DependencyProperty.Register("SeriesPath", typeof(String), typeof(SeriesBase), 
                new PropertyMetadata("",new PropertyChangedCallback(OnSeriesPathChanged)));

        /// <summary>
        /// Plain mirror of SeriesPath, written only by the constructor and by OnSeriesPathChanged.
        /// </summary>
        internal String InternalSeriesPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Updates the mirror first, then asks the chart to rebuild series and visual; a detached
        /// series just keeps the new path.
        /// </summary>
        private static void OnSeriesPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = o as SeriesBase;
            series.InternalSeriesPath = (String)e.NewValue;
            if (series.OwningChart != null)
                series.OwningChart.InvalidateSeriesAndChartVisual("OnSeriesPathChanged");
        }

        public string ColorPath
        {
            get { return (string)GetValue(ColorPathProperty); }
            set { SetValue(ColorPathProperty, value); }
        }

        public static readonly DependencyProperty ColorPathProperty =
            DependencyProperty.Register("ColorPath", typeof(String), typeof(SeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnColorPathChanged)));

        /// <summary>
        /// Path changes like this one request a full rebuild of series and visual, whereas layout
        /// settings such as RelativePointSpace only call UpdateChartVisual.
        /// </summary>
        private static void OnColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = o as SeriesBase;
            if (series.OwningChart != null)
                series.OwningChart.InvalidateSeriesAndChartVisual("OnColorPathChanged");
        }

        public string LabelPath
        {
            get { return (string)GetValue(LabelPathProperty); }
            set { SetValue(LabelPathProperty, value); }
        }

        public static readonly DependencyProperty LabelPathProperty =
            DependencyProperty.Register("LabelPath", typeof(String), typeof(SeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnLabelPathChanged)));

        private static void OnLabelPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = o as SeriesBase;
            if (series.OwningChart != null)
                series.OwningChart.InvalidateSeriesAndChartVisual("OnLabelPathChanged");
        }

        public MissingPointHandler MissingPointHandler
        {
            get { return (MissingPointHandler)GetValue(MissingPointHandlerProperty); }
            set { SetValue(MissingPointHandlerProperty, value); }
        }

        public static readonly DependencyProperty MissingPointHandlerProperty =
            DependencyProperty.Register("MissingPointHandler", typeof(MissingPointHandler), typeof(SeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMissingPointHandlerChanged)));

        private static void OnMissingPointHandlerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public ChartKind MissingPointChartKind
        {
            get { return (ChartKind)GetValue(MissingPointChartKindProperty); }
            set { SetValue(MissingPointChartKindProperty, value); }
        }

        public static readonly DependencyProperty MissingPointChartKindProperty =
            DependencyProperty.Register("MissingPointChartKind", typeof(ChartKind), typeof(SeriesBase), new PropertyMetadata(ChartKind.Marker, new PropertyChangedCallback(OnMissingPointChartKindChanged)));

        private static void OnMissingPointChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        /// <summary>
        /// Marker names handed to the Marker constructor: the first by ActualMarker when no marker
        /// is set, the second by ActualMissingPointMarker at a root series.
        /// </summary>
        string defaultMarkerName = "Circle";
        string defaultMissingDataPointMarkerName = "Cross";

        [TypeConverter(typeof(MarkerTypeConverter))]
        public Marker MissingDataPointMarker
        {
            get { return (Marker)GetValue(MissingDataPointMarkerProperty); }
            set { SetValue(MissingDataPointMarkerProperty, value); }
        }

        /// <summary>
        /// The registered default is null; ActualMissingPointMarker falls back to the parent or a
        /// Cross marker while this property is unset.
        /// </summary>
        public static readonly DependencyProperty MissingDataPointMarkerProperty =
            DependencyProperty.Register("MissingDataPointMarker", typeof(Marker), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMissingDataPointMarkerChanged)));

        private static void OnMissingDataPointMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// The constructor sets 2 on every side; for a root series, Z0 reads Bottom and Z1
        /// subtracts Top.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(SeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnPaddingChanged)));

        private static void OnPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public double RelativePointSpace
        {
            get { return (double)GetValue(RelativePointSpaceProperty); }
            set { SetValue(RelativePointSpaceProperty, value); }
        }

        /// <summary>
        /// Default 0.15; a change redraws through UpdateChartVisual only while the series belongs
        /// to a chart.
        /// </summary>
        public static readonly DependencyProperty RelativePointSpaceProperty =
            DependencyProperty.Register("RelativePointSpace", typeof(double), typeof(SeriesBase), new PropertyMetadata(0.15, new PropertyChangedCallback(OnRelativePointSpaceChanged)));

        private static void OnRelativePointSpaceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.UpdateChartVisual();
        }

        public double BarRelativeBegin
        {
            get { return (double)GetValue(BarRelativeBeginProperty); }
            set { SetValue(BarRelativeBeginProperty, value); }
        }

        /// <summary>
        /// Both bar bounds default to NaN, and a change to either redraws only while the series
        /// belongs to a chart.
        /// </summary>
        public static readonly DependencyProperty BarRelativeBeginProperty =
            DependencyProperty.Register("BarRelativeBegin", typeof(double), typeof(SeriesBase), new PropertyMetadata(Double.NaN, new PropertyChangedCallback(OnBarRelativeBeginChanged)));

        private static void OnBarRelativeBeginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.UpdateChartVisual();
        }

        public double BarRelativeEnd
        {
            get { return (double)GetValue(BarRelativeEndProperty); }
            set { SetValue(BarRelativeEndProperty, value); }
        }

        public static readonly DependencyProperty BarRelativeEndProperty =
            DependencyProperty.Register("BarRelativeEnd", typeof(double), typeof(SeriesBase), new PropertyMetadata(Double.NaN, new PropertyChangedCallback(OnBarRelativeEndChanged)));

        private static void OnBarRelativeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.UpdateChartVisual();
        }

        /// <summary>
        /// Alpha 64 of 255 makes this black about 25 percent opaque; ActualMarkerStroke wraps it in
        /// a new brush for a root series with no marker stroke set.
        /// </summary>
        Color defaultMarkerStrokeColor = Color.FromArgb(64, 0, 0, 0);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
            "Color",
            typeof(Color),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnColorChanged))
            );

        /// <summary>
        /// Set by OnColorChanged, which the property system calls only when the value really
        /// changes, so assigning the zero default Color to a fresh series leaves this false.
        /// Nothing here sets it back to false.
        /// </summary>
        internal Boolean IsColorSet
        {
            get;
            set;
        }

        /// <summary>
        /// Marks the color as explicit and redraws through UpdateVisual; the legend is refreshed
        /// only when the series has a chart.
        /// </summary>
        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            s.IsColorSet = true;
            s.UpdateVisual();
            if (s.Chart != null)
                s.Chart.UpdateLegend();
        }

        /// <summary>
        /// The kind requested for this series itself. Auto, which the constructor sets, defers to
        /// the parent or chart through ActualChartKind.
        /// </summary>
        internal ChartKind ChartKind
        {
            get { return (ChartKind)GetValue(ChartKindProperty); }
            set { SetValue(ChartKindProperty, value); }
        }

        public static readonly DependencyProperty ChartKindProperty =
            DependencyProperty.Register("ChartKind", typeof(ChartKind), typeof(SeriesBase),
            new PropertyMetadata(defaultChartKind, new PropertyChangedCallback(OnChartKindChanged)
            ));

        private static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        /// <summary>
        /// Writes each series' requested ChartKind to the chart trace, indenting two more spaces
        /// per nesting level; every series it visits needs an OwningChart.
        /// </summary>
        private static void DumpSeries(SeriesBase s, string indent)
        {
            s.OwningChart.Trace(indent + s.Id + ".ChartKind = " + s.ChartKind);
            CompositeSeries cs = s as CompositeSeries;
            if (cs != null)
                foreach (SeriesBase ss in cs.SubSeries)
                    DumpSeries(ss, indent + "  ");
        }

        /// <summary>
        /// Set to Auto by the constructor; ActualLineKind resolves Auto through ancestors and ends
        /// at Polygon.
        /// </summary>
        internal LineKind LineKindInternal
        {
            get { return (LineKind)GetValue(LineKindInternalProperty); }
            set { SetValue(LineKindInternalProperty, value); }
        }

        public static readonly DependencyProperty LineKindInternalProperty =
            DependencyProperty.Register(
            "LineKindInternal",
            typeof(LineKind),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnLineKindInternalChanged))
            );

        private static void OnLineKindInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            s.UpdateChartVisual();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnLabelChanged))
            );

        private static void OnLabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public DataPointAnnotationCollection DataPointAnnotations
        {
            get
            {
                return dataPointAnnotations;
            }
        }

        /// <summary>
        /// Each series owns its own annotation collection, created with the object.
        /// DataPointAnnotations has no setter, so callers fill this collection rather than replace
        /// it.
        /// </summary>
        DataPointAnnotationCollection dataPointAnnotations = new DataPointAnnotationCollection();

        public bool ShowPointAnnotations
        {
            get { return (bool)GetValue(ShowPointAnnotationsProperty); }
            set { SetValue(ShowPointAnnotationsProperty, value); }
        }

        public static readonly DependencyProperty ShowPointAnnotationsProperty =
            DependencyProperty.Register("ShowPointAnnotations", typeof(bool), typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnShowPointAnnotationsChanged)));

        private static void OnShowPointAnnotationsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.OwningChart.InvalidateSeriesAndChartVisual("ShowPointAnnotations invoked");
        }

        public TextureKind Texture
        {
            get { return (TextureKind)GetValue(TextureProperty); }
            set { SetValue(TextureProperty, value); }
        }

        public static readonly DependencyProperty TextureProperty =
            DependencyProperty.Register("Texture", typeof(TextureKind), typeof(SeriesBase), new PropertyMetadata(TextureKind.None,
            new PropertyChangedCallback(OnTextureChanged)));

        /// <summary>
        /// Converts the new TextureKind to an Overlay and makes it the only overlay. Overlays is
        /// cleared first, which also drops overlays added to it directly, and it stays empty if the
        /// conversion gives null.
        /// </summary>
        private static void OnTextureChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            OverlayTypeConverter converter = new OverlayTypeConverter();
            Overlay ov = converter.ConvertFrom(e.NewValue) as Overlay;
            s.Overlays.Clear();
            if (ov != null)
                s.Overlays.Add(ov);
            s.UpdateVisual();
        }

        /// <summary>
        /// Created empty by the constructor; the public setter can replace it, and Texture changes
        /// clear and refill it.
        /// </summary>
        public OverlayCollection Overlays
        {
            get;
            set;
        }

        [TypeConverter(typeof(MarkerTypeConverter))]
        internal Marker MarkerInternal
        {
            get { return (Marker)GetValue(MarkerInternalProperty); }
            set { SetValue(MarkerInternalProperty, value); }
        }

        public static readonly DependencyProperty MarkerInternalProperty =
            DependencyProperty.Register(
            "MarkerInternal",
            typeof(Marker),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerInternalChanged))
            );

        private static void OnMarkerInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        /// <summary>
        /// The registered default is 11. ActualMarkerSize reaches it only at a root where
        /// MarkerVisibleInternal has been given a value and no size was set.
        /// </summary>
        internal double MarkerSizeInternal
        {
            get { return (double)GetValue(MarkerSizeInternalProperty); }
            set { SetValue(MarkerSizeInternalProperty, value); }
        }

        public static readonly DependencyProperty MarkerSizeInternalProperty =
            DependencyProperty.Register(
            "MarkerSizeInternal",
            typeof(double),
            typeof(SeriesBase),
            new PropertyMetadata(11d, new PropertyChangedCallback(OnMarkerSizeInternalChanged))
            );

        private static void OnMarkerSizeInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        internal Brush MarkerStrokeInternal
        {
            get { return (Brush)GetValue(MarkerStrokeInternalProperty); }
            set { SetValue(MarkerStrokeInternalProperty, value); }
        }

        public static readonly DependencyProperty MarkerStrokeInternalProperty =
            DependencyProperty.Register(
            "MarkerStrokeInternal",
            typeof(Brush),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeInternalChanged))
            );

        private static void OnMarkerStrokeInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        internal double MarkerStrokeThicknessInternal
        {
            get { return (double)GetValue(MarkerStrokeThicknessInternalProperty); }
            set { SetValue(MarkerStrokeThicknessInternalProperty, value); }
        }

        public static readonly DependencyProperty MarkerStrokeThicknessInternalProperty =
            DependencyProperty.Register(
            "MarkerStrokeThicknessInternal",
            typeof(double),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeThicknessInternalChanged))
            );

        private static void OnMarkerStrokeThicknessInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        internal Brush MarkerFillInternal
        {
            get { return (Brush)GetValue(MarkerFillInternalProperty); }
            set { SetValue(MarkerFillInternalProperty, value); }
        }

        public static readonly DependencyProperty MarkerFillInternalProperty =
            DependencyProperty.Register(
            "MarkerFillInternal",
            typeof(Brush),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnMarkerFillInternalChanged))
            );

        private static void OnMarkerFillInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        internal bool? MarkerVisibleInternal
        {
            get { return (bool?)GetValue(MarkerVisibleInternalProperty); }
            set { SetValue(MarkerVisibleInternalProperty, value); }
        }

        /// <summary>
        /// Null means marker visibility was not decided on this series; ActualMarkerVisible and
        /// ActualMarkerSize both branch on that null.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibleInternalProperty =
            DependencyProperty.Register(
            "MarkerVisibleInternal",
            typeof(bool?),
            typeof(SeriesBase),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerVisibleInternalChanged))
            );

        private static void OnMarkerVisibleInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase p = o as SeriesBase;
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(
            "Stroke",
            typeof(Brush),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnStrokeChanged))
            );

        private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public Double StrokeThickness
        {
            get { return (Double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Tells whether StrokeThickness was set on this series, which its registered default of 0
        /// cannot reveal by value alone.
        /// </summary>
        internal Boolean StrokeThicknessKnown
        {
            get { return Utils.IsSet(StrokeThicknessProperty, this); }
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(
            "StrokeThickness",
            typeof(Double),
            typeof(SeriesBase),
            new PropertyMetadata(0d, new PropertyChangedCallback(OnStrokeThicknessChanged))
            );

        private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public Boolean EnableDataPointPopup
        {
            get { return (Boolean)GetValue(EnableDataPointPopupProperty); }
            set { SetValue(EnableDataPointPopupProperty, value); }
        }

        public static readonly DependencyProperty EnableDataPointPopupProperty =
            DependencyProperty.Register(
            "EnableDataPointPopup",
            typeof(Boolean),
            typeof(SeriesBase),
            new PropertyMetadata(true, new PropertyChangedCallback(OnEnableDataPointPopupChanged))
            );

        private static void OnEnableDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public DataPointPopup DataPointPopup
        {
            get { return (DataPointPopup)GetValue(DataPointPopupProperty); }
            set { SetValue(DataPointPopupProperty, value); }
        }

        public static readonly DependencyProperty DataPointPopupProperty =
            DependencyProperty.Register(
            "DataPointPopup",
            typeof(DataPointPopup),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnDataPointPopupChanged))
            );

        private static void OnDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public string ValueFormattingString
        {
            get { return (string)GetValue(ValueFormattingStringProperty); }
            set { SetValue(ValueFormattingStringProperty, value); }
        }

        public static readonly DependencyProperty ValueFormattingStringProperty =
            DependencyProperty.Register(
            "ValueFormattingString",
            typeof(string),
            typeof(SeriesBase),
            new PropertyMetadata(new PropertyChangedCallback(OnValueFormattingStringChanged))
            );

        private static void OnValueFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register(
            "Selected",
            typeof(bool),
            typeof(SeriesBase),
            new PropertyMetadata(false, new PropertyChangedCallback(OnSelectedChanged))
            );

        private static void OnSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.UpdateChartVisual();
        }

        Boolean holdVisualUpdate;

        /// <summary>
        /// Read by HoldVisualUpdate when the hold is lifted, and a true value there triggers
        /// UpdateChartVisual; it is protected, so subclasses set it.
        /// </summary>
        protected Boolean holdingVisualUpdate;

        /// <summary>
        /// The setter acts only on an actual change. Releasing the hold (true to false) redraws at
        /// once if holdingVisualUpdate is true; setting the same value twice does nothing, and
        /// holdingVisualUpdate is left as it is.
        /// </summary>
        internal Boolean HoldVisualUpdate
        {
            get
            {
                return holdVisualUpdate;
            }
            set
            {
                if (holdVisualUpdate != value)
                {
                    holdVisualUpdate = value;
                    if (!holdVisualUpdate && holdingVisualUpdate)
                        UpdateChartVisual();
                }
            }
        }

        /// <summary>
        /// True if this series or any ancestor has Selected set, so selecting a composite marks
        /// every descendant.
        /// </summary>
        internal bool SelectedActual
        {
            get
            {
                if (Selected)
                    return true;
                if (OwningSeries != null)
                    return OwningSeries.SelectedActual;
                return false;
            }
        }

        /// <summary>
        /// For a root, the inner radius is a fraction of DonutR1 for the donut kinds and 0 for
        /// every other kind. A child's ring is one equal slice of its parent's band, so its inner
        /// edge is its outer edge minus the slice width. With a parent band from 40 to 100 and
        /// three visible children, the slice is 20, giving rings 100-80, 80-60 and 60-40 from the
        /// outside in.
        /// </summary>
        internal double DonutR0
        {
            get
            {
                if (OwningSeries == null)
                    if (ActualChartKind == ChartKind.Donut || ActualChartKind == ChartKind.Donut2D)
                        return DonutR1 * OwningChart.RelativeDonutInnerCircleRadius;
                    else
                        return 0;
                double outerR0 = OwningSeries.DonutR0;
                double outerR1 = OwningSeries.DonutR1;
                double correction = (outerR1 - outerR0)/OwningSeriesVisibleCount();
                return DonutR1 - correction;
            }
        }

        /// <summary>
        /// A root's outer radius is the pie radius of the coordinate mapping. A child's outer edge
        /// steps inward from the parent's outer edge by its visible index times the slice width,
        /// (outerR1 - outerR0) divided by the number of visible siblings.
        /// </summary>
        internal double DonutR1
        {
            get
            {
                if (OwningSeries == null)
                    return CoordinatesMapping.PieRadius;
                double outerR0 = OwningSeries.DonutR0;
                double outerR1 = OwningSeries.DonutR1;
                int index = VisibleIndex();
                double correction = (outerR1 - outerR0)/OwningSeriesVisibleCount();
                return outerR1 - (index * correction);
            }
        }

        /// <summary>
        /// Counts the parent's visible children, this series included when visible; a root returns
        /// 0.
        /// </summary>
        private Int32 OwningSeriesVisibleCount()
        {
            if (OwningSeries != null)
            {
                int n = 0;
                for (int i = 0; i < OwningSeries.SubSeries.Count; i++)
                    if (OwningSeries.SubSeries[i].Visibility == System.Windows.Visibility.Visible)
                        n++;
                return n;
            }
            return 0;
        }

        /// <summary>
        /// Zero-based position of this series among its visible siblings; a root returns 0. A
        /// hidden child gets the index of the last visible sibling before it, or -1 when there is
        /// none, so it shares that sibling's ring. If the series is not in SubSeries, the count of
        /// visible siblings minus one comes back.
        /// </summary>
        private Int32 VisibleIndex()
        {
            if (OwningSeries != null)
            {
                int n = -1;
                for (int i = 0; i < OwningSeries.SubSeries.Count; i++)
                {
                    if (OwningSeries.SubSeries[i].Visibility == System.Windows.Visibility.Visible)
                        n++;
                    if (OwningSeries.SubSeries[i] == this)
                        return n;
                }
                return n;
            }
            return 0;
        }

        /// <summary>
        /// Returns the larger of the seed and the Shift of every data point in every leaf of this
        /// subtree, with composites threading the running maximum through their children. For a
        /// seed of 0 and points shifted 0, 3 and 1, the result is 3.
        /// </summary>
        internal Double GetShiftSpace(Double shiftSpace)
        {
            CompositeSeries cs = this as CompositeSeries;
            if (cs != null)
            {
                foreach (SeriesBase s in cs.SubSeries)
                    shiftSpace = s.GetShiftSpace(shiftSpace);
            }
            else
            {
                Series ss = this as Series;
                foreach (DataPoint point in ss.DataPoints)
                    shiftSpace = Math.Max(shiftSpace, point.Shift);
            }
            return shiftSpace;
        }

        /// <summary>
        /// Picks the default annotation set from the chart's DefaultDataTemplates by chart type: a
        /// PieChart uses the pie entry and every other chart the XY entry. The result is null if
        /// the entry is missing or has another type.
        /// </summary>
        internal DataPointAnnotationCollection GetDefaultAnnotations()
        {
            if (this.OwningChart is PieChart)
                return OwningChart.DefaultDataTemplates["PieDataPointAnnotations"] as DataPointAnnotationCollection;
            else
                return OwningChart.DefaultDataTemplates["XYDataPointAnnotations"] as DataPointAnnotationCollection;
        }

        /// <summary>
        /// Position in the parent's SubSeries, 0 for a root, and -1 from IndexOf when the parent
        /// does not list this series.
        /// </summary>
        internal Int32 Index
        {
            get
            {
                if (OwningSeries == null)
                    return 0;
                return OwningSeries.SubSeries.IndexOf(this);
            }
        }

        /// <summary>
        /// A value set on this series, or any value at a root, wins; otherwise the parent's
        /// resolved value is used, so a format set on a composite reaches every child that has
        /// none.
        /// </summary>
        internal string ActualValueFormattingString
        {
            get
            {
                if (Utils.IsSet(ValueFormattingStringProperty, this) || OwningSeries == null)
                    return this.ValueFormattingString;
                else
                    return OwningSeries.ActualValueFormattingString;
            }
        }

        /// <summary>
        /// Same resolution as the formatting string: a local or root value wins, otherwise the
        /// parent's resolved value. The registered default of true therefore applies only at the
        /// root.
        /// </summary>
        internal bool ActualEnableDataPointPopup
        {
            get
            {
                if (Utils.IsSet(EnableDataPointPopupProperty, this) || OwningSeries == null)
                    return this.EnableDataPointPopup;
                else
                    return OwningSeries.ActualEnableDataPointPopup;
            }
        }

        /// <summary>
        /// Looks one level up only: it returns the parent's own MissingPointHandler, not the
        /// parent's resolved value, so a grandparent's handler is not reached.
        /// </summary>
        internal MissingPointHandler ActualMissingPointHandler
        {
            get
            {
                if (this.MissingPointHandler != null)
                    return this.MissingPointHandler;
                if (OwningSeries != null)
                    return OwningSeries.MissingPointHandler;
                return null;
            }
        }

        /// <summary>
        /// Every descendant uses the root's depth range. With the constructor padding of 2 on a 3D
        /// mapping of depth 50, Z0 is 2 and Z1 is 48; in 2D, Z1 is -2.
        /// </summary>
        internal virtual double Z0
        {
            get
            {
                if (OwningSeries != null)
                    return OwningSeries.Z0;
                return this.Padding.Bottom;
            }
        }

        internal virtual double Z1
        {
            get
            {
                if (OwningSeries != null)
                    return OwningSeries.Z1;
                return (this.CoordinateSystem.Is3D ? CoordinateSystem.Depth : 0) - this.Padding.Top;
            }
        }

        /// <summary>
        /// Returns the chart's shared mapping after pointing its YAxisMapping at this series' Y
        /// axis, so the Y side of that mapping reflects whichever series read this property last;
        /// read it right before use.
        /// </summary>
        internal ChartCoordinatesMapping CoordinateSystem
        {
            get
            {
                ChartCoordinatesMapping cc = OwningChart.CoordinatesMapping;
                cc.YAxisMapping = ActualYAxis.AxisMapping;
                return cc;
            }
        }

        /// <summary>
        /// Own Stroke, else the nearest ancestor that has one, else null.
        /// </summary>
        internal Brush ActualSeriesBorderBrush
        {
            get
            {
                if (this.Stroke != null)
                    return this.Stroke;
                if (OwningSeries != null)
                    return OwningSeries.ActualSeriesBorderBrush;
                return null;
            }
        }

        /// <summary>
        /// With the registered default of 0, this returns the series' own value unless
        /// StrokeThickness has been set to NaN, which defers to the parent; a root set to NaN gives
        /// 0.
        /// </summary>
        internal Double ActualSeriesBorderThickness
        {
            get
            {
                if (!Double.IsNaN(this.StrokeThickness))
                    return this.StrokeThickness;
                if (OwningSeries != null)
                    return OwningSeries.ActualSeriesBorderThickness;
                return 0;
            }
        }

        /// <summary>
        /// Builds a fresh collection on every read, with ancestors' overlays first and this series'
        /// last. For a root with overlay A and a child with B, the child gets A, B. No Overlays
        /// collection is modified.
        /// </summary>
        internal OverlayCollection ActualOverlays
        {
            get
            {
                OverlayCollection oc = OwningSeries != null ? OwningSeries.ActualOverlays : new OverlayCollection();
                if (Overlays != null)
                    for (int i = 0; i < Overlays.Count; i++)
                        oc.Add(Overlays[i]);
                return oc;
            }
        }

        /// <summary>
        /// Counts leaf Series under cs at any depth, not counting cs itself. A composite holding
        /// one Series and a composite with two Series gives 3.
        /// </summary>
        internal static Int32 GetTotalNumberOfSimpleSeries(CompositeSeries cs)
        {
            Int32 i = 0;
            foreach (SeriesBase seriesBase in cs.SubSeries)
                if (seriesBase is Series)
                    i++;
                else
                    i += GetTotalNumberOfSimpleSeries(seriesBase as CompositeSeries);
            return i;
        }

        internal static Boolean IsBar(ChartKind kind)
        {
            return kind == ChartKind.Block ||
                    kind == ChartKind.Cylinder ||
                    kind == ChartKind.Rectangle ||
                    kind == ChartKind.RoundedBlock;
        }

        internal static Boolean IsPie(ChartKind kind)
        {
            return kind == ChartKind.Pie ||
                   kind == ChartKind.Donut ||
                   kind == ChartKind.Pie2D ||
                   kind == ChartKind.Donut2D;
        }

        internal static Boolean IsFinancial(ChartKind kind)
        {
            return kind == ChartKind.OpenHighLowClose ||
                kind == ChartKind.Candlestick;
        }

        /// <summary>
        /// These tests use the resolved kind, so a series left at Auto is classified by its
        /// parent's or the chart's kind.
        /// </summary>
        internal Boolean IsBarKind
        {
            get
            {
                return IsBar(ActualChartKind);
            }
        }

        internal Boolean IsPieKind
        {
            get
            {
                return IsPie(ActualChartKind);
            }
        }

        internal Boolean IsFinancialKind
        {
            get
            {
                return IsFinancial(ActualChartKind);
            }
        }

        internal Boolean IsAreaKind
        {
            get
            {
                return ActualChartKind == ChartKind.Area ||
                    ActualChartKind == ChartKind.Area2D;
            }
        }

        internal Boolean IsLineKind
        {
            get
            {
                return ActualChartKind == ChartKind.Line;
            }
        }

        /// <summary>
        /// Auto is resolved upward: the nearest ancestor with a concrete kind wins, and at the root
        /// the chart's kind is used unless it is also Auto, in which case defaultChartKind (Block)
        /// applies. A series with an explicit kind ignores its parent.
        /// </summary>
        internal virtual ChartKind ActualChartKind
        {
            get
            {
                if (this.ChartKind == ChartKind.Auto)
                    if (this.OwningSeries != null)
                        return this.OwningSeries.ActualChartKind;
                    else
                        return (this.OwningChart.ChartKind != ChartKind.Auto ? this.OwningChart.ChartKind : defaultChartKind);
                else
                    return this.ChartKind;
            }
        }

        /// <summary>
        /// Auto defers to the parent's resolved kind; a root left at Auto ends at Polygon.
        /// </summary>
        internal LineKind ActualLineKind
        {
            get
            {
                if (this.LineKindInternal != LineKind.Auto)
                    return this.LineKindInternal;
                if (this.OwningSeries != null)
                    return this.OwningSeries.ActualLineKind;
                return LineKind.Polygon;
            }
        }        

        /// <summary>
        /// Own axis first, stamped with this chart on every read, else the parent's resolved axis;
        /// a root without its own X axis returns null.
        /// </summary>
        internal Axis ActualXAxis
        {
            get
            {
                if (XAxis != null)
                {
                    XAxis.Chart = OwningChart;
                    return XAxis;
                }
                else if (OwningSeries != null)
                    return OwningSeries.ActualXAxis;
                return null;
            }
        }

        /// <summary>
        /// Same lookup as ActualXAxis, except that a root without its own Y axis falls back to the
        /// chart's YAxis.
        /// </summary>
        internal Axis ActualYAxis
        {
            get
            {
                if (YAxis != null)
                {
                    YAxis.Chart = OwningChart;
                    return YAxis;
                }
                else if (OwningSeries != null)
                    return OwningSeries.ActualYAxis;
                return OwningChart.YAxis;
            }
        }

        /// <summary>
        /// XAxis has no public setter; YAxis is public and is also assigned by AddIndependentYAxis.
        /// </summary>
        internal Axis XAxis { get; set; }

        public Axis YAxis { get; set; }

        internal AxisCoordinatesMapping XAxisMapping
        {
            get { return ActualXAxis.AxisMapping; }
        }

        internal AxisCoordinatesMapping YAxisMapping
        {
            get { return ActualYAxis.AxisMapping; }
        }

        internal Axis OwnYAxis
        {
            get { return YAxis; }
        }

        /// <summary>
        /// An empty YAxisId leaves YAxis unchanged. Otherwise the first axis in collection with the
        /// same Id is reused, so series naming the same id share one axis. If none matches, a new
        /// axis with that id is marked as a Y axis and added, so later series can find it.
        /// </summary>
        internal virtual void AddIndependentYAxis(AxisCollection collection)
        {
            if (String.IsNullOrEmpty(YAxisId))
                return;
            foreach (Axis ay in collection)
                if (ay.Id == YAxisId)
                {
                    YAxis = ay;
                    return;
                }
            YAxis = new Axis();
            YAxis.Id = YAxisId;
            YAxis.AxisMapping.IsXAxis = false;
            collection.Add(YAxis);
        }

        /// <summary>
        /// Converts the mapping's actual logical minimum and maximum into target coordinates; the Y
        /// versions below use this series' resolved Y axis.
        /// </summary>
        internal Double ActualXTargetMinimum
        {
            get { return XAxisMapping.Logical2Target(XAxisMapping.ActualLogicalMinValue); }
        }

        internal Double ActualXTargetMaximum
        {
            get { return XAxisMapping.Logical2Target(XAxisMapping.ActualLogicalMaxValue); }
        }

        internal Double ActualYTargetMinimum
        {
            get { return YAxisMapping.Logical2Target(YAxisMapping.ActualLogicalMinValue); }
        }

        internal Double ActualYTargetMaximum
        {
            get { return YAxisMapping.Logical2Target(YAxisMapping.ActualLogicalMaxValue); }
        }

        /// <summary>
        /// An explicitly set PieThickness on a PieChart wins, and since that check runs at every
        /// level, it applies to the whole tree. Otherwise the parent's value is used, and at a root
        /// 15 percent of the smaller plot side, for example 45 for a 400 by 300 mapping.
        /// </summary>
        internal double ActualPieThickness
        {
            get
            {
                PieChart pieChart = OwningChart as PieChart;
                if (pieChart != null)
                    if (Utils.IsSet(PieChart.PieThicknessProperty, pieChart))
                        return pieChart.PieThickness;
                if (OwningSeries != null)
                    return OwningSeries.ActualPieThickness;
                return 0.15 * Math.Min(OwningChart.CoordinatesMapping.Width, OwningChart.CoordinatesMapping.Height);
            }
        }


        /// <summary>
        /// Maps each XY kind to the ChartKind of the same name; a value not listed leaves ChartKind
        /// unchanged.
        /// </summary>
        internal void SetChartKind(XYChartKind xyKind)
        {
            switch (xyKind)
            {
                case XYChartKind.Auto:
                    ChartKind = ChartKind.Auto;
                    break;
                case XYChartKind.Block:
                    ChartKind = ChartKind.Block;
                    break;
                case XYChartKind.Cylinder:
                    ChartKind = ChartKind.Cylinder;
                    break;
                case XYChartKind.RoundedBlock:
                    ChartKind = ChartKind.RoundedBlock;
                    break;
                case XYChartKind.Rectangle:
                    ChartKind = ChartKind.Rectangle;
                    break;
                case XYChartKind.Area:
                    ChartKind = ChartKind.Area;
                    break;
                case XYChartKind.Area2D:
                    ChartKind = ChartKind.Area2D;
                    break;
                case XYChartKind.Line:
                    ChartKind = ChartKind.Line;
                    break;
                case XYChartKind.Marker:
                    ChartKind = ChartKind.Marker;
                    break;
                case XYChartKind.Bubble:
                    ChartKind = ChartKind.Bubble;
                    break;
                case XYChartKind.Candlestick:
                    ChartKind = ChartKind.Candlestick;
                    break;
                case XYChartKind.OpenHighLowClose:
                    ChartKind = ChartKind.OpenHighLowClose;
                    break;
                case XYChartKind.None:
                    ChartKind = ChartKind.None;
                    break;
            }
        }

        /// <summary>
        /// Only the four pie kinds are mapped, with no Auto case, so any other value leaves
        /// ChartKind as it is.
        /// </summary>
        internal void SetChartKind(PieChartKind pieChartKind)
        {
            switch (pieChartKind)
            {
                case PieChartKind.Pie:
                    ChartKind = ChartKind.Pie;
                    break;
                case PieChartKind.Pie2D:
                    ChartKind = ChartKind.Pie2D;
                    break;
                case PieChartKind.Donut:
                    ChartKind = ChartKind.Donut;
                    break;
                case PieChartKind.Donut2D:
                    ChartKind = ChartKind.Donut2D;
                    break;
            }
        }

        /// <summary>
        /// Radar kinds cover Auto, Line, Marker and Area; other values leave ChartKind unchanged.
        /// </summary>
        internal void SetChartKind(RadarChartKind radarChartKind)
        {
            switch (radarChartKind)
            {
                case RadarChartKind.Auto:
                    ChartKind = ChartKind.Auto;
                    break;
                case RadarChartKind.Line:
                    ChartKind = ChartKind.Line;
                    break;
                case RadarChartKind.Marker:
                    ChartKind = ChartKind.Marker;
                    break;
                case RadarChartKind.Area:
                    ChartKind = ChartKind.Area;
                    break;
            }
        }

        /// <summary>
        /// Falls back to Id, not to the parent's label, so an unlabelled series shows its own Id or
        /// the generated "SeriesN" name.
        /// </summary>
        internal String ActualLabel
        {
            get
            {
                if (Label != null)
                    return Label;
                else
                    return Id;
            }
        }

        /// <summary>
        /// The base detach runs first, then the series leaves its parent's SubSeries while Owner
        /// still points there, and only then is its visual detached and Owner cleared. Afterwards
        /// Chart comes only from a directly set chart, since the parent link is gone.
        /// </summary>
        internal override void DetachAreaMember()
        {
            base.DetachAreaMember();
            if (OwningSeries != null)
                OwningSeries.SubSeries.Remove(this);
            ChartVisual.Detach();
            Owner = null;
        }

        /// <summary>
        /// Whatever holds this series; only a CompositeSeries owner makes it a child, and any other
        /// owner leaves OwningSeries null so the series acts as a root.
        /// </summary>
        internal Object Owner
        {
            get;
            set;
        }

        internal  CompositeSeries OwningSeries 
        { 
            get { return Owner as CompositeSeries; }
        }

        public ChartBase OwningChart
        {
            get
            {
                return Chart;
            }
        }

        /// <summary>
        /// A chart assigned directly wins; otherwise the chart comes from the parent chain, and a
        /// series with neither has no chart.
        /// </summary>
        public override ChartBase Chart
        {
            get
            {
                if (InternalySetChart != null)
                    return InternalySetChart;
                if (OwningSeries != null)
                    return OwningSeries.Chart;
                return null;
            }
        }

        public string XPath
        {
            get;
            set;
        }

        /// <summary>
        /// An empty XPath defers to the nearest ancestor's resolved path; a root returns its own
        /// value, which may be null or empty.
        /// </summary>
        internal String ActualXPath
        {
            get
            {
                if (String.IsNullOrEmpty(XPath) && OwningSeries != null)
                    return OwningSeries.ActualXPath;
                return XPath;
            }
        }

        /// <summary>
        /// A marker set on this series wins. Otherwise a root creates a new Cross marker on each
        /// read, and a child asks its parent.
        /// </summary>
        internal Marker ActualMissingPointMarker
        {
            get
            {
                if (Utils.IsSet(MissingDataPointMarkerProperty, this)) 
                    return MissingDataPointMarker;
                if (OwningSeries == null)
                    return new Marker(defaultMissingDataPointMarkerName);
                return OwningSeries.ActualMissingPointMarker;
            }
        }

        double maximumZValue;

        internal double MaximumZValue
        {
            get
            {
                return maximumZValue;
            }
            set
            {
                maximumZValue = value;
            }
        }

        internal double LogicalYMinValue { get; set; }

        internal double LogicalYMaxValue { get; set; }

        internal double LogicalYVisibleMinValue { get; set; }

        internal double LogicalYVisibleMaxValue { get; set; }

        /// <summary>
        /// The element stored under "Main" in this series' chart visual, or null when there is no
        /// visual or that entry is not a FrameworkElement; OnAnimatorChanged uses it as the
        /// animation target.
        /// </summary>
        internal FrameworkElement MainVisual
        {
            get
            {
                ChartVisual chartVisual = ObjectModelNode == null ? null : ObjectModelNode.Visual as ChartVisual;
                if (chartVisual == null)
                    return null;
                return chartVisual["Main"] as FrameworkElement;
            }
        }

        /// <summary>
        /// Raised by InvalidateBinding, including from the data-source change handlers; nothing in
        /// this class lowers it.
        /// </summary>
        private Boolean bindingInvalid;

        internal Boolean BindingInvalid
        {
            get { return bindingInvalid; }
            set
            {
                bindingInvalid = value;
            }
        }

        /// <summary>
        /// Virtual so a subclass can extend it; the base only raises the flag.
        /// </summary>
        internal virtual void InvalidateBinding()
        {
            BindingInvalid = true;
        }

        internal override void UpdateVisual()
        {
            UpdateChartVisual();
        }

        /// <summary>
        /// For changes that affect data as well as drawing: it flags the chart's root series
        /// binding as invalid and requests a full rebuild. A series without a chart does nothing.
        /// </summary>
        internal void UpdateSeriesAndVisual()
        {
            if (OwningChart != null)
            {
                OwningChart.RootSeries.InvalidateBinding();
                OwningChart.InvalidateSeriesAndChartVisual("Series " + Id + ".UpdateSeriesAndVisual() involed");
            }
        }

        /// <summary>
        /// Rebuilds only when the root series uses a CompositePieDonutVisualBuilder, and reports
        /// whether it did.
        /// </summary>
        private bool UpdatePieDonutVisual()
        {
            if (OwningChart.RootSeries.Builder is CompositePieDonutVisualBuilder)
            {
                (OwningChart.RootSeries.Builder as CompositePieDonutVisualBuilder).BuildVisual();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Own overlays first, then the parent's full list, which is the reverse of ActualOverlays'
        /// order. For a root with A and a child with B, the child gets B, A.
        /// </summary>
        internal OverlayCollection GetAllOverlays()
        {
            OverlayCollection all = new OverlayCollection();
            for (int i = 0; i < Overlays.Count; i++)
                all.Add(this.Overlays[i]);
            if (OwningSeries != null)
            {
                OverlayCollection ownOverlays = OwningSeries.GetAllOverlays();
                for (int i = 0; i < ownOverlays.Count; i++)
                    all.Add(ownOverlays[i]);
            }
            return all;
        }

        internal Double MergeX0 { get; set; }

        internal Double MergeX1 { get; set; }

        public Animator Animator
        {
            get { return (Animator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(Animator), typeof(SeriesBase), 
            new PropertyMetadata(new PropertyChangedCallback(OnAnimatorChanged)));

        /// <summary>
        /// Points a newly assigned animator at the current MainVisual, which is null before the
        /// series has a visual. A CompositeSeriesAnimator is also given this series, which is null
        /// unless this is a CompositeSeries. Clearing Animator changes nothing here.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = o as SeriesBase;
            Animator newAnimator = e.NewValue as Animator;
            if (newAnimator != null) 
            {
                newAnimator.TargetObject = series.MainVisual;
                if (newAnimator is CompositeSeriesAnimator)
                    (newAnimator as CompositeSeriesAnimator).Series = series as CompositeSeries;
            }
        }

        /// <summary>
        /// The assigned Animator wins, else the subclass's DefaultAnimator.
        /// </summary>
        public override Animator ActualAnimator
        {
            get
            {
                if (Animator != null)
                    return Animator;
                return DefaultAnimator();
            }
        }

        /// <summary>
        /// Holds the animator resolved by the last Animate call made while EnableAnimation was on.
        /// </summary>
        internal Animator activeAnimator;

        /// <summary>
        /// Does nothing when animation is off. Otherwise it records the resolved animator and
        /// queues this series with the chart's animation manager for the given duration, but only
        /// if an animator exists and the series has a chart.
        /// </summary>
        public override void Animate(TimeSpan duration)
        {
            if (!EnableAnimation)
                return;
            activeAnimator = ActualAnimator;
            if (activeAnimator != null && OwningChart != null)
                OwningChart.AnimationManager.AppendAnimator(this, duration);
        }

        /// <summary>
        /// Explicit visibility wins, and a set marker alone turns markers on. Otherwise the parent
        /// decides, and a root defaults to hidden.
        /// </summary>
        internal virtual bool ActualMarkerVisible
        {
            get
            {
                bool? localMarkerVisible = MarkerVisibleInternal;
                if (localMarkerVisible != null)
                    return MarkerVisibleInternal.Value;
                if (MarkerInternal != null)
                    return true;
                if (OwningSeries != null)
                    return OwningSeries.ActualMarkerVisible;                
                return false;
            }
        }

        /// <summary>
        /// A locally set size wins. Otherwise, if visibility was never given, the size is 7; if it
        /// was given, the parent's value is used, and at a root the registered 11. So a root with
        /// nothing set gets 7, while a root with MarkerVisibleInternal = true and no size gets 11.
        /// </summary>
        internal virtual double ActualMarkerSize
        {
            get
            {
                if (Utils.IsSet(MarkerSizeInternalProperty, this))
                    return MarkerSizeInternal;
                if (MarkerVisibleInternal == null)
                    return 7;
                if (OwningSeries != null)
                    return OwningSeries.ActualMarkerSize;
                return MarkerSizeInternal;                
            }
        }

        Marker defaultMarker;

        /// <summary>
        /// Does not look at ancestors: with no marker set, this series gets its own Circle marker,
        /// created once and then reused.
        /// </summary>
        internal Marker ActualMarker
        {
            get
            {
                if (Utils.IsSet(MarkerInternalProperty, this))
                    return MarkerInternal;                
                if (defaultMarker == null)
                    defaultMarker = new Marker(defaultMarkerName);
                return defaultMarker;
            }
        }

        /// <summary>
        /// Local value, then the parent's resolved value, then 1 at a root.
        /// </summary>
        internal virtual double ActualMarkerStrokeThickness
        {
            get
            {
                if (Utils.IsSet(MarkerStrokeThicknessInternalProperty, this))
                    return MarkerStrokeThicknessInternal;                
                if (OwningSeries != null)
                    return OwningSeries.ActualMarkerStrokeThickness;
                return 1;
            }
        }

        internal virtual Brush DefaultMarkerFill
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// Local stroke, else at a root a new brush of the faint default color on each read, else
        /// the parent's resolved stroke.
        /// </summary>
        internal virtual Brush ActualMarkerStroke
        {
            get
            {
                if (Utils.IsSet(MarkerStrokeInternalProperty, this))
                    return MarkerStrokeInternal;
                if (OwningSeries == null)
                    return new SolidColorBrush(defaultMarkerStrokeColor);
                return OwningSeries.ActualMarkerStroke;
            }
        }

        /// <summary>
        /// No ancestor lookup: without a local fill, a new brush of the chart appearance's default
        /// marker color is made on each read, so OwningChart must be set.
        /// </summary>
        internal virtual Brush ActualMarkerFill
        {
            get
            {
                if (MarkerFillInternal != null)
                    return MarkerFillInternal;
                return new SolidColorBrush(OwningChart.Appearance.DefaultMarkerFillColor);
            }
        }

        /// <summary>
        /// The base version does nothing; subclasses override it.
        /// </summary>
        public virtual void SelectAllPoints(Boolean select)
        {
        
        }

        public SelectionVisualHint SelectionVisualHint
        {
            get { return (SelectionVisualHint)GetValue(SelectionVisualHintProperty); }
            set { SetValue(SelectionVisualHintProperty, value); }
        }

        public static readonly DependencyProperty SelectionVisualHintProperty =
            DependencyProperty.Register("SelectionVisualHint", typeof(SelectionVisualHint), typeof(SeriesBase), new PropertyMetadata(SelectionVisualHint.DashedLine, new PropertyChangedCallback(OnSelectionVisualHintChanged)));

        private static void OnSelectionVisualHintChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase s = o as SeriesBase;
            if (s.OwningChart != null)
                s.UpdateChartVisual();
        }

        /// <summary>
        /// A local or root value wins, otherwise the parent's resolved hint; the registered default
        /// is DashedLine.
        /// </summary>
        internal SelectionVisualHint ActualSelectionVisualHint
        {
            get
            {
                if (Utils.IsSet(SelectionVisualHintProperty, this) || OwningSeries == null)
                    return this.SelectionVisualHint;
                else
                    return OwningSeries.ActualSelectionVisualHint;
            }
        }

        /// <summary>
        /// Plain CLR properties, false by default, so unlike the dependency properties above they
        /// cannot be targets of data binding or styles.
        /// </summary>
        public Boolean EnableDataPointSelectionOnMouseClick
        {
            get;
            set;
        }

        public Boolean EnableSeriesSelectionOnMouseClick
        {
            get;
            set;
        }

        /// <summary>
        /// Only true settles the answer: true here returns true, but false defers to the parent, so
        /// a child cannot switch off selection its parent enables. A root returns its own value.
        /// </summary>
        internal Boolean ActualEnableDataPointSelectionOnMouseClick
        {
            get
            {
                if (EnableDataPointSelectionOnMouseClick || OwningSeries == null)
                    return EnableDataPointSelectionOnMouseClick;
                return OwningSeries.ActualEnableDataPointSelectionOnMouseClick;
            }
        }
        
        internal Boolean ActualEnableSeriesSelectionOnMouseClick
        {
            get
            {
                if (EnableSeriesSelectionOnMouseClick || OwningSeries == null)
                    return EnableSeriesSelectionOnMouseClick;
                return OwningSeries.ActualEnableSeriesSelectionOnMouseClick;
            }
        }        

        /// <summary>
        /// Hidden series count as satisfied, and a series with its own snapshot passes. A composite
        /// without one passes when every child passes, and a leaf with no snapshot fails. A
        /// composite with its own snapshot passes without its children being checked.
        /// </summary>
        internal Boolean EachSeriesHasDataSource()
        {
            if (!this.Visible)
                return true;
            if (dataList != null)
                return true;
            CompositeSeries cs = this as CompositeSeries;
            if (cs != null)
            {
                foreach (SeriesBase child in cs.SubSeries)
                    if (!child.EachSeriesHasDataSource())
                        return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Smallest absolute gap between neighbouring X values, taken in input order after mapping
        /// them to logical coordinates. For logical values 1, 4, 6, the gaps are 3 and 2, so the
        /// result is 2. Unsorted input is compared neighbour to neighbour as given. A series with
        /// fewer than two values gives Double.MaxValue, and a composite takes the minimum over its
        /// children.
        /// </summary>
        internal static Double MinimumLogicalDataDistanceX(SeriesBase series)
        {
            Double result = Double.MaxValue;
            if (series is CompositeSeries)
            {
                CompositeSeries cs = series as CompositeSeries;
                foreach (SeriesBase ss in cs.SubSeries)
                    result = Math.Min(result, MinimumLogicalDataDistanceX(ss));
            }
            else
            {
                Series s = series as Series;
                Collection<Object> values = s.XValuesOfInputItems;
                double logicalValueBefore = 0;
                for (Int32 i = 0; i < values.Count; i++)
                {
                    var logicalValue = s.XAxisMapping.Data2Logical(values[i]);
                    if (i > 0)
                        result = Math.Min(result, Math.Abs(logicalValue - logicalValueBefore));
                    logicalValueBefore = logicalValue;
                }
            }
            return result;
        }

    }
}
