/*
 * Base for chart series that form a tree of leaf Series and CompositeSeries nodes. Settings left
 * unset on a series, such as chart kind, axes, markers, strokes, formats, selection and the data
 * cache, resolve by walking up through OwningSeries to the root and then to the chart. Assigning a
 * data source removes the handlers from the old source, adds them to the new one, and copies the
 * items into a private list. Collection or provider change events re-assign the source the same
 * way and mark the binding invalid. The preprocessing methods then set up the axis dimensions, a
 * value cache and the Y ranges from that list, while property callbacks ask the owning chart to
 * rebuild or redraw. Derived series supply data points, visuals, hit testing and default animators
 * through the abstract members.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Data;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using ComponentArt.Win.DataVisualization.Common;
using System.Windows.Markup;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Charting
{
  /// <summary>
  /// Abstract series.
  /// </summary>
  public abstract class SeriesBase: MainChartAreaMember, IAnimationProvider
  {
    /// <summary>
    /// Created in the constructor with this series as its owner. It carries the chart visual that
    /// ChartVisual and MainVisual read, and DetachAreaMember detaches that visual.
    /// </summary>
    internal ObjectModelNode objectModelNode;

    private string id;

    /// <summary>
    /// Holds the source exactly as assigned, which may be a provider or a list source. The
    /// enumerable snapshot that preprocessing reads is kept separately in dataList.
    /// </summary>
    protected object dataSource;

    /// <summary>
    /// Set only by Animate, to whatever ActualAnimator returns at that moment.
    /// </summary>
    private Animator activeAnimator;

    /// <summary>
    /// Sets instance values that override the registered defaults. ChartKind becomes Auto (the
    /// registered default is Block), so the kind is inherited until it is set. Padding becomes 2 on
    /// every side, which feeds Z0 and Z1. LineKindInternal becomes Auto, so ActualLineKind
    /// inherits. InternalSeriesPath is seeded from SeriesPath here and kept in step afterwards by
    /// OnSeriesPathChanged.
    /// </summary>
    public SeriesBase()
    {
      objectModelNode = new ObjectModelNode(this);
      this.ChartKind = ChartKind.Auto;
      MergeX0 = 0;
      MergeX1 = 1;
      Padding = new Thickness(2);
      LineKindInternal = LineKind.Auto;
      this.Overlays = new OverlayCollection();
      EnableAnimation = true;
      InternalSeriesPath = SeriesPath;
    }

    internal abstract bool AssignedDataSource { get; }

    internal abstract void FinishDataSourcePreprocessing();

    /// <summary>
    /// Called once for each element of dataList, in list order, by PreprocessDataSourceItems.
    /// </summary>
    internal abstract void PreprocessInputItem(object item);

    internal abstract void ComputeYRangesAndAssignToAxisMappings(out object minY, out object maxY, out object minYVisible, out object maxYVisible);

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

    internal abstract void GetActiveObjects(System.Windows.Point position, ref Series activeSeries, ref DataPoint activePoint);

    /// <summary>
    /// ActualAnimator falls back to this when no Animator has been assigned.
    /// </summary>
    public abstract Animator DefaultAnimator();

    internal abstract double PopulateCrossSectionAtXCoordinate(SeriesCrossSectionContext dict, object xCoordinate);

    internal ObjectModelNode ObjectModelNode
    {
      get { return objectModelNode; }
    }

    /// <summary>
    /// Chart visual.
    /// </summary>
    internal ChartVisual ChartVisual
    {
      // Both accessors reach the same node: the getter through the field and the setter through
      // the ObjectModelNode property.
      get { return objectModelNode.Visual; }
      set { this.ObjectModelNode.Visual = value; }
    }

    /// <summary>
    /// When no id is set, or the id is only whitespace, a name is built from the position among
    /// siblings. A root series reads "Series0" and the third child of a composite reads "Series2".
    /// A series missing from its owner's SubSeries gets Index -1 and so "Series-1".
    /// </summary>
    public override string Id
    {
      get
      {
        if (base.Id == null || base.Id.Trim() == "")
        {
          return "Series" + this.Index.ToString();
        }

        return base.Id;
      }
      set
      {
        base.Id = value;
      }
    }

    /// <summary>
    /// Converts a series into a list of simple (x, y) series.
    /// </summary>
    /// <param name="collection">Collection of (x, y) series.</param>
    internal void AddSimpleSeriesToCollection(System.Collections.ObjectModel.Collection<Series> collection)
    {
      // Flattens the tree depth first. A leaf Series adds itself; anything else is treated as a
      // CompositeSeries whose children are visited in SubSeries order, so leaves are collected in
      // nesting order.
      Series s = this as Series;

      if (s != null)
      {
        collection.Add(s);
      }
      else
      {
        CompositeSeries cs = this as CompositeSeries;
        foreach (SeriesBase sub in cs.SubSeries)
        {
          sub.AddSimpleSeriesToCollection(collection);
        }
      }
    }

    /// <summary>
    /// Gets or sets the data source with which the series is bound.
    /// </summary>
    public object DataSource
    {
      set { this.SetValue(DataSourceProperty, value); }
      get { return this.GetValue(DataSourceProperty); }
    }


    /// <summary>
    /// Runs when the DataSource dependency property changes. It hands the new value to
    /// SetDataSource, which re-binds the handlers and rebuilds the item list, and then notifies the
    /// owning chart.
    /// </summary>
    private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
      c.SetDataSource(e.NewValue);
      if (c.OwningChart != null) {
        c.OwningChart.NotifyDataSourceChanged();
      }
    }

    /// <summary>
    /// Also reached through DataSourceShadow, which leaves the dependency property untouched, so
    /// the change handlers can re-run this without raising OnDataSourceChanged. The old source is
    /// detached before the field is overwritten, so its handlers come off the right object.
    /// PrepareDataSourceForDirectAccess must run last because it reads the updated field.
    /// </summary>
    private void SetDataSource(object value) {
      // Built before any state changes and passed to the chart as the reason for invalidation.
      string message = String.Format("{0}", "Series '" + Id + "' assigned DataSource = " + (value == null ? "null" : value.GetType().Name + ((value is System.Collections.IList) ? "[" + (value as System.Collections.IList).Count + "]" : "")));
      // Set even when value is null, so a series that was given null still counts as having
      // assigned its own source.
      AssignedOwnDataSource = true;
      DetachDataSource(dataSource);
      dataSource = value;
      AttachDataSource(dataSource);
      PrepareDataSourceForDirectAccess();
      if (OwningChart != null) {
        OwningChart.NotifyDataSourceChanged();
        OwningChart.InvalidateSeriesAndChartVisual(message);
      }
    }

    /// <summary>
    /// Writes go straight to SetDataSource and reads return the stored field, bypassing the
    /// DataSource dependency property. The change handlers use this to re-assign the sender after a
    /// collection or provider change.
    /// </summary>
    public object DataSourceShadow {
      set {SetDataSource(value);}
      get {return dataSource;}
    }

    internal bool AssignedOwnDataSource {get; private set;}

    /// <summary>
    /// Turns the stored source into dataList. Null clears the list, provider and list-source
    /// wrappers are unwrapped, and any enumerable is copied. A non-enumerable source leaves
    /// dataList null and is reported through Utils.ExceptionHandler.
    /// </summary>
    private void PrepareDataSourceForDirectAccess() {
      object newDataSource = this.dataSource;
      if (newDataSource == null) {
        this.dataList = null;
        return;
      }

      newDataSource = this.ProcessPlatformSpecificDataSources(newDataSource);
      this.dataList = this.ConvertDataSourceToIList(newDataSource);

      if (this.dataList == null) {
        Utils.ExceptionHandler(this, new Exception("Data source type '" + this.dataSource.GetType().FullName + "' is not allowed."));
      }
    }

    /// <summary>
    /// A DataSourceProvider is replaced by its current Data, which may still be null while loading.
    /// The DataChanged subscription lets the series re-assign itself when the data arrives. An
    /// IListSource, including one produced by the provider, is unwrapped through GetList.
    /// </summary>
    private object ProcessPlatformSpecificDataSources(object newDataSource) {
      if (newDataSource is System.Windows.Data.DataSourceProvider) {
        System.Windows.Data.DataSourceProvider dsp = newDataSource as System.Windows.Data.DataSourceProvider;
        newDataSource = dsp.Data;
        // subscribe to be informed when the data has been loaded
        dsp.DataChanged -= new System.EventHandler(IDataSourceProvider_DataChanged);
        dsp.DataChanged += new System.EventHandler(IDataSourceProvider_DataChanged);
      }
      if (newDataSource is System.ComponentModel.IListSource) {
        newDataSource = (newDataSource as System.ComponentModel.IListSource).GetList();
      }
      return newDataSource;
    }

    /// <summary>
    /// Copies every item into a new Collection&lt;object&gt;, so dataList is a snapshot: later
    /// edits to the source are seen only after the source is re-assigned, as the change handlers
    /// do. An empty enumerable gives an empty list; only a non-enumerable gives null.
    /// </summary>
    private System.Collections.IList ConvertDataSourceToIList(object newDataSource) {
      Collection<object> list = new Collection<object>();
      IEnumerable enumerableData = newDataSource as IEnumerable;
      if (enumerableData == null) {
        return null;
      }
      else {
        foreach (object item in enumerableData)
        {
          list.Add(item);
        }
      }
      return list;
    }

    /// <summary>
    /// Detaches a data source.
    /// </summary>
    /// <param name="dataSource">The data source.</param>
    private void DetachDataSource(object dataSource)
    {
      // remove from collection changed event
      if (dataSource != null)
      {
        // Removes the same handlers that AttachDataSource adds; a null source is ignored.
        if (dataSource is INotifyCollectionChanged)
        {
          (dataSource as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(DataSourceCollectionChanged);
        }

        if (dataSource is DataSourceProvider || dataSource.GetType().IsSubclassOf(typeof(DataSourceProvider)))
        {
          (dataSource as DataSourceProvider).DataChanged -= new EventHandler(IDataSourceProvider_DataChanged);
        }
      }
    }

    /// <summary>
    /// Attaches the data source "collection changed" event handler.
    /// </summary>
    /// <param name="dataSource">Data source.</param>
    private void AttachDataSource(object dataSource)
    {

      if (dataSource != null)
      {

        // Collection-change and provider data-change notifications both end in a re-assignment of
        // the source, so a bound list that grows or shrinks is copied into dataList again.
        if (dataSource is INotifyCollectionChanged)
        {
          (dataSource as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(DataSourceCollectionChanged);
        }

        if (dataSource is DataSourceProvider || dataSource.GetType().IsSubclassOf(typeof(DataSourceProvider)))
        {
          (dataSource as DataSourceProvider).DataChanged += new EventHandler(IDataSourceProvider_DataChanged);
        }
      }
    }

    /// <summary>
    /// Data source has changed.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguemnts.</param>
    private void DataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Marks the binding stale first. The sender is the collection that raised the event, so it
      // becomes the stored source and goes through detach, attach and copy again.
      InvalidateBinding(); // Binding need to finish whole process again
      DataSourceShadow = sender;
    }

    /// <summary>
    /// Same as the collection handler, but the sender is the provider itself, so the stored source
    /// becomes the provider and its Data is unwrapped again.
    /// </summary>
    private void IDataSourceProvider_DataChanged(object sender, EventArgs e)
    {
      InvalidateBinding(); // Binding need to finish whole process again
      DataSourceShadow = sender;
    }

    /// <summary>
    /// Detaches the data source.
    /// </summary>
    internal virtual void DetachDataSources()
    {
      // Releases only this series' handlers; the method is virtual so derived types can cover
      // more.
      DetachDataSource(this.dataSource);
    }

    /// <summary>
    /// Produced by PrepareDataSourceForDirectAccess. It is null when there is no source or the
    /// source is not enumerable, and it is read by preprocessing, HasDataSource and
    /// EachSeriesHasDataSource.
    /// </summary>
    private System.Collections.IList dataList;
    /// <summary>
    /// Returns true if the series has data source.
    /// </summary>
    internal bool HasDataSource
    {
      // A non-empty XPath counts as a data source even when no list has been assigned.
      get { return !string.IsNullOrEmpty(this.XPath) || this.dataList != null; }
    }

    /// <summary>
    /// Series cache for the values read from its datasource.
    /// </summary>
    internal DataSourceCache DataSourceCasche { get; set; }

    /// <summary>
    /// Gets the effective cache for the values read from the data source.
    /// </summary>
    internal DataSourceCache ActualDataSourceCasche
    {
      get
      {
        // Uses this series' own cache when present, otherwise walks up the owners. Children
        // without their own source therefore read the nearest ancestor's cache, and the result is
        // null when no series on the path has one.
        if (this.DataSourceCasche != null)
        {
          return this.DataSourceCasche;
        }

        if (this.OwningSeries != null)
        {
          return this.OwningSeries.ActualDataSourceCasche;
        }

        return null;
      }
    }

    /// <summary>
    /// Initialize dimensions and prepare the fields needed for the purpose of preprocessing the items.
    /// </summary>
    internal virtual void InitializeDataSourcePreprocessing()
    {
      CultureInfo culture;
      // Takes the culture from the chart's Language. Any exception, for example when Chart is not
      // set, falls back to Utils.GetCulture(null).
      try
      {
        culture = Utils.GetCulture(this.Chart.Language);
      }
      catch
      {
        culture = Utils.GetCulture(null);
      }

      // Only the root series initializes the X and Y dimensions. A child initializes only the Y
      // mapping of an axis it owns, so children that share the chart's axes do not reinitialize
      // them.
      if (OwningSeries == null)
      {
        this.XAxisMapping.InitializeDimension(culture);
        this.YAxisMapping.InitializeDimension(culture);
      }
      else if (OwnYAxis != null)
      {
        this.OwnYAxis.AxisMapping.InitializeDimension(culture);
      }

      if (this.DataSourceShadow != null)
      {
        if (this.dataList != null)
        {
          // The X dimension is inferred from the data only when there is at least one item. An
          // empty list leaves the dimension as initialized above.
          if (dataList.Count > 0)
          {
            this.XAxisMapping.CultureInfo = culture;
            // A failure to read the chart's TimeContext is swallowed, and the mapping keeps
            // whatever TimeContext it had.
            try
            {
              this.XAxisMapping.TimeContext = this.Chart.TimeContext;
            }
            catch
            { }
            this.XAxisMapping.InitializeDimension(this.dataList, this.ActualXPath, this.DataSourceShadow);
          }
        }

        // A cache is created whenever a source is stored, even if dataList is null or empty. It is
        // built from the X dimension, the list, the effective XPath and the chart's subsampling
        // setting.
        this.DataSourceCasche = new DataSourceCache(this.XAxisMapping.Dimension, this.dataList, this.ActualXPath, this.Chart.DataPointSubsamplingEnabledShadow);
        // The cache uses the culture that Utils.GetCulture gives for null, not the chart-language
        // culture given to the X mapping above.
        this.DataSourceCasche.CultureInfo = Utils.GetCulture(null);
        
      }
      else
      {
        // With no cache of its own, ActualDataSourceCasche falls back to the owners.
        this.DataSourceCasche = null;
      }
    }

    /// <summary>
    /// Preprocess all data source items.
    /// </summary>
    internal virtual void PreprocessDataSourceItems()
    {
      BackgroundWorker worker = null;
      // Only the root series reports progress to the chart's background worker, so the progress
      // reflects the root's own list.
      if (OwningSeries == null) worker = OwningChart.backgroundWorker;
      if (this.dataList != null)
      {
        int total = this.dataList.Count;
        OwningChart.Trace("      Series '" + Id + "' PreprocessDataSourceItems - start");
        int count = 0;

        foreach (var item in this.dataList)
        {
          this.PreprocessInputItem(item);

          count++;
          // Progress is reported only at exact multiples of 5 percent. With 40 items, item 2 gives
          // 200/40 = 5 exactly and is reported, while item 3 gives 300/40 = 7 after truncation and
          // is not. With 7 items only item 7 reaches an exact 100. The total > 0 test also guards
          // the division.
          if (worker != null && total > 0) {
            int progress = count * 100 / total;
            if (progress % 5 == 0 && progress * total == count * 100) {
              worker.ReportProgress(progress);
            }
          }
        }
        OwningChart.Trace("      Series '" + Id + "' PreprocessDataSourceItems - end, nItems = " + count);
      }
    }

    /// <summary>
    /// Try to set Y ranges for the corresponding Y axis if possible.
    /// </summary>
    internal bool TryToSetCurrentYRanges(double minY, double maxY, double minYVisible, double maxYVisible)
    {
      // The root uses the chart's Y axis, and a child uses only an axis of its own. A child
      // without one gets false and nothing is registered.
      AxisCoordinatesMapping yAxisMapping = null;
      if (OwningSeries == null)
      {
        yAxisMapping = Chart.YAxis.AxisMapping;
      }
      else
      {
        if (OwnYAxis != null)
        {
          yAxisMapping = OwnYAxis.AxisMapping;
        }
      }
      if (yAxisMapping == null) return false;
      // A pair whose minimum exceeds its maximum is skipped. The full pair is registered with
      // false after InitializeRegisteredValues(false); the visible pair is registered with true
      // and without that call.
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
    /// Flag that determines if the data points need high light mode support or not
    /// </summary>
    /// <returns>Returns true if data points need high light mode support</returns>
    internal virtual bool NeedsDataPointHighlighting()
    {
      // Defaults to true; derived series may override it to opt out.
      return true;
    }

    #region YAxisId
    /// <summary>
    /// Gets or sets id for the Y axis to which this series refers.
    /// When set to null the value of this series is measured using the default Y axis.
    /// </summary>
    public string YAxisId
    {
      get { return (string)this.GetValue(YAxisIdProperty); }
      set { this.SetValue(YAxisIdProperty, value); }
    }

    /// <summary>
    /// A change triggers nothing here. The id is read when AddIndependentYAxis runs.
    /// </summary>
    private static void OnYAxisIdChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
    }
    #endregion YAxisId

    #region SeriesPath
    /// <summary>
    /// Series path.
    /// </summary>
    public string SeriesPath
    {
      set { this.SetValue(SeriesPathProperty, value); }
      get { return (string)this.GetValue(SeriesPathProperty); }
    }

    /// <summary>
    /// Copies the new path into InternalSeriesPath, which internal code reads, and then asks the
    /// chart to rebuild the series and its visual.
    /// </summary>
    private static void OnSeriesPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
      c.InternalSeriesPath = (string) e.NewValue;
      if (c.OwningChart != null) c.OwningChart.InvalidateSeriesAndChartVisual("OnSeriesPathChanged");
    }

    /// <summary>
    /// Gets or sets the series path.
    /// </summary>
    internal string InternalSeriesPath { set; get;}
    #endregion

    /// <summary>
    /// XPath for Color
    /// </summary>
    public string ColorPath
    {
      set { this.SetValue(ColorPathProperty, value); }
      get { return (string)this.GetValue(ColorPathProperty); }
    }


    /// <summary>
    /// Color and label paths change how items are read, so a change invalidates the series and the
    /// chart visual instead of only redrawing.
    /// </summary>
    private static void OnColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
      if (c.OwningChart != null) c.OwningChart.InvalidateSeriesAndChartVisual("OnColorPathChanged");
    }

    /// <summary>
    /// Gets or sets XPath for Label
    /// </summary>
    public string LabelPath
    {
      set { this.SetValue(LabelPathProperty, value); }
      get { return (string)this.GetValue(LabelPathProperty); }
    }


    private static void OnLabelPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      if (c.OwningChart != null) c.OwningChart.InvalidateSeriesAndChartVisual("OnLabelPathChanged");
    }

    /// <summary>
    /// Gets or sets the MissingPointHandler.
    /// </summary>
    public MissingPointHandler MissingPointHandler
    {
      set { this.SetValue(MissingPointHandlerProperty, value); }
      get { return (MissingPointHandler)this.GetValue(MissingPointHandlerProperty); }
    }


    /// <summary>
    /// A change has no immediate effect; ActualMissingPointHandler reads the value when it is
    /// needed.
    /// </summary>
    private static void OnMissingPointHandlerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
    }

    /// <summary>
    /// Gets or sets the ChartKind used to display missing points.
    /// </summary>
    public ChartKind MissingPointChartKind
    {
      get { return (ChartKind)GetValue(MissingPointChartKindProperty); }
      set { SetValue(MissingPointChartKindProperty, value); }
    }


    private static void OnMissingPointChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
    }

    /// <summary>
    /// Gets or sets the marker used to display missing data points.
    /// </summary>
    [TypeConverter(typeof(ComponentArt.Win.DataVisualization.Common.MarkerTypeConverter))]
    public Marker MissingDataPointMarker
    {
      get { return (Marker)GetValue(MissingDataPointMarkerProperty); }
      set { SetValue(MissingDataPointMarkerProperty, value); }
    }


    private static void OnMissingDataPointMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
    }

    #region Padding

    public Thickness Padding
    {
      set { this.SetValue(PaddingProperty, value); }
      get { return (Thickness)this.GetValue(PaddingProperty);}
    }

    /// <summary>
    /// Padding changes do not redraw on their own; the value is read later through Z0 and Z1.
    /// </summary>
    private static void OnPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
    }

    #endregion

    #region RelativePointSpace

    /// <summary>
    /// Gets or sets the relative space that a point takes between the margin with the adjacent points. 
    /// The value should be between [0.0, 0.5). If the PointsRelativeSpace is nonzero, 
    /// then the space between points is the data point padding plus the point margin. adjacent points.
    /// </summary>
    public double RelativePointSpace
    {
      get { return (double)GetValue(RelativePointSpaceProperty); }
      set { SetValue(RelativePointSpaceProperty, value); }
    }


    /// <summary>
    /// Spacing only affects drawing, so a change calls UpdateChartVisual rather than invalidating
    /// the data. The OwningChart check skips the redraw for a series that is not yet in a chart.
    /// </summary>
    private static void OnRelativePointSpaceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      if (c.OwningChart != null) c.UpdateChartVisual();
    }

    #endregion RelativePointSpace

    #region BarRelativeBegin
        /// <summary>
        /// Gets or sets the begin of the bar in its 3D. This is relative to the size of the bar.
        /// </summary>
        public double BarRelativeBegin
        {
            get { return (double)this.GetValue(BarRelativeBeginProperty); }
            set { this.SetValue(BarRelativeBeginProperty, value); }
        }

    /// <summary>
    /// Like RelativePointSpace, a change only triggers a redraw; the registered default of this
    /// property is NaN.
    /// </summary>
    private static void OnBarRelativeBeginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
      if (c.OwningChart != null) c.UpdateChartVisual();
    }
    #endregion

    #region BarRelativeEnd
        /// <summary>
        /// Gets or sets the end of the bar in its 3D. This is relative to the size of the bar.
        /// </summary>
        public double BarRelativeEnd
        {
            get { return (double)this.GetValue(BarRelativeEndProperty); }
            set { this.SetValue(BarRelativeEndProperty, value); }
        }


    private static void OnBarRelativeEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase) o;
      if (c.OwningChart != null) c.UpdateChartVisual();
    }
    #endregion

    #region Color
        /// <summary>
        /// Color used to paint the series.
        /// </summary>
        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }


    /// <summary>
    /// IsColorSet records that a colour was assigned to this series. The visual is then redrawn and
    /// the chart legend updated, with the legend update skipped when there is no chart.
    /// </summary>
    static private void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      c.IsColorSet = true;
      c.UpdateVisual();
      if (c.Chart != null) c.Chart.UpdateLegend();
    }
    #endregion

    /// <summary>
    /// The chart kind. User can specify the kind of series to define a customized chart.
    /// </summary>
    internal ChartKind ChartKind
    {
      get { return (ChartKind)GetValue(ChartKindProperty); }
      set { SetValue(ChartKindProperty, value); }
    }

    private static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Traces the stored ChartKind of this series and of every nested sub-series, indenting two
    /// more spaces per level.
    /// </summary>
    private static void DumpSeries(SeriesBase s, string indent)
    {
      s.OwningChart.Trace(indent + s.Id + ".ChartKind = " + s.ChartKind);
      CompositeSeries cs = s as CompositeSeries;
      if (cs != null)
      {
        foreach (SeriesBase sub in cs.SubSeries)
        {
          DumpSeries(sub, indent + "  ");
        }
      }
    }

    /// <summary>
    /// The line kind. User can specify the kind of line to be used to connect data points.
    /// </summary>
    internal LineKind LineKindInternal
    {
      set { this.SetValue(LineKindInternalProperty, value); }
      get { return (LineKind)this.GetValue(LineKindInternalProperty); }
    }


    /// <summary>
    /// Redraws at once, without the OwningChart check that the other redraw callbacks make.
    /// </summary>
    private static void OnLineKindInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      c.UpdateChartVisual();
    }

    /// <summary>
    /// Set true by OnColorChanged; nothing in this class resets it.
    /// </summary>
    internal bool IsColorSet { get; set; }

    #region Label
    /// <summary>
    /// Label.
    /// </summary>
    public string Label
    {
      get { return (string)this.GetValue(LabelProperty); }
      set { this.SetValue(LabelProperty, value); }
    }


    private static void OnLabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }
    #endregion

    /// <summary>
    /// Data point annotations.
    /// </summary>
    public DataPointAnnotationCollection DataPointAnnotations
    {
      get { return this.dataPointAnnotations; }
    }
    /// <summary>
    /// Created once per series and never replaced, since the property has no setter.
    /// </summary>
    private DataPointAnnotationCollection dataPointAnnotations = new DataPointAnnotationCollection();

    /// <summary>
    /// Display popup information for data points (true/false).
    /// </summary>
    public bool ShowPointAnnotations
    {
      get { return (bool)this.GetValue(ShowPointAnnotationsProperty); }
      set { this.SetValue(ShowPointAnnotationsProperty, value); }
    }


    /// <summary>
    /// Turning annotations on or off rebuilds the series and the chart visual.
    /// </summary>
    private static void OnShowPointAnnotationsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      if (c.OwningChart != null) c.OwningChart.InvalidateSeriesAndChartVisual("ShowPointAnnotations invoked");
    }

    #region Texture
    public TextureKind Texture
    {
      set { SetValue(TextureProperty, value); }
      get { return (TextureKind)GetValue(TextureProperty); }
    }

    private static void OnTextureChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      // Converts the texture kind to an overlay and makes it the only overlay. Overlays added
      // directly to Overlays are cleared whenever Texture changes, and a kind that converts to no
      // overlay leaves the collection empty.
      Overlay overlay = new OverlayTypeConverter().ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, e.NewValue) as Overlay;
      c.Overlays.Clear();
      if (overlay != null)
      {
        c.Overlays.Add(overlay);
      }
      c.UpdateVisual();
    }

    /// <summary>
    /// Holds this series' own overlays only; ActualOverlays and GetAllOverlays combine them with
    /// the owners' overlays.
    /// </summary>
    public OverlayCollection Overlays { get; set; }
    #endregion

    /// <summary>
    /// Make the kind of marker. The user can use it to construct a specific kind of chart with shapes 
    /// at each point location.
    /// </summary>
    [TypeConverter(typeof(ComponentArt.Win.DataVisualization.Common.MarkerTypeConverter))] 
    internal Marker MarkerInternal
    {
      set { this.SetValue(MarkerInternalProperty, value); }
      get { return (Marker)this.GetValue(MarkerInternalProperty); }
    }


    private static void OnMarkerInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Marker size relative.
    /// </summary>
    internal double MarkerSizeInternal
    {
      get { return (double)this.GetValue(MarkerSizeInternalProperty); }
      set { this.SetValue(MarkerSizeInternalProperty, value); }
    }


    private static void OnMarkerSizeInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    internal Brush MarkerStrokeInternal
    {
      get { return (Brush)GetValue(MarkerStrokeInternalProperty); }
      set { SetValue(MarkerStrokeInternalProperty, value); }
    }


    private static void OnMarkerStrokeInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Gets or sets the stroke thickness for the series markers (in points).
    /// </summary>
    internal double MarkerStrokeThicknessInternal
    {
      get { return (double)this.GetValue(MarkerStrokeThicknessInternalProperty); }
      set { this.SetValue(MarkerStrokeThicknessInternalProperty, value); }
    }


    private static void OnMarkerStrokeThicknessInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Gets or sets the fill brush for the series markers.
    /// </summary>
    internal Brush MarkerFillInternal
    {
      get { return (Brush)this.GetValue(MarkerFillInternalProperty); }
      set { this.SetValue(MarkerFillInternalProperty, value); }
    }


    private static void OnMarkerFillInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Gets or sets whether markers are visible for this series.
    /// </summary>
    internal bool? MarkerVisibleInternal
    {
      set { this.SetValue(MarkerVisibleInternalProperty, value); }
      get { return (bool?)this.GetValue(MarkerVisibleInternalProperty); }
    }


    private static void OnMarkerVisibleInternalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Stroke.
    /// </summary>
    public Brush Stroke
    {
      set { SetValue(StrokeProperty, value); }
      get { return (Brush)GetValue(StrokeProperty); }
    }


    private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Stroke thickness.
    /// </summary>
    public double StrokeThickness
    {
      set { SetValue(StrokeThicknessProperty, value); }
      get { return (double)GetValue(StrokeThicknessProperty); }
    }
    internal bool StrokeThicknessKnown
    {
      get
      {
        // Delegates to Utils.IsSet, the same check that decides inheritance in the Actual
        // properties of this class.
        return Utils.IsSet(StrokeThicknessProperty, this);
      }
    }

    private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #region EnableDataPointPopup

    /// <summary>
    /// Enable data points popup.
    /// </summary>
    public bool EnableDataPointPopup
    {
      get { return (bool)this.GetValue(EnableDataPointPopupProperty); }
      set { this.SetValue(EnableDataPointPopupProperty, value); }
    }


    private static void OnEnableDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    #region DataPointPopup

    /// <summary>
    /// Data point popup.
    /// </summary>
    public DataPointPopup DataPointPopup
    {
      get { return (DataPointPopup)this.GetValue(DataPointPopupProperty); }
      set { this.SetValue(DataPointPopupProperty, value); }
    }

    
    private static void OnDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion
    
    #region ValueFormattingString

    /// <summary>
    /// Formating string used to display the value of a data point.
    /// </summary>
    public string ValueFormattingString
    {
      get { return (string)this.GetValue(ValueFormattingStringProperty); }
      set { this.SetValue(ValueFormattingStringProperty, value); }
    }


    private static void OnValueFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    /// <summary>
    /// Marks the series as one belonging to the selected series group. The user can then make bar sections specific
    /// to this series stand out.
    /// </summary>
    public bool Selected
    {
      set { this.SetValue(SelectedProperty, value); }
      get { return (bool)this.GetValue(SelectedProperty); }
    }


    private static void OnSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase c = (SeriesBase)o;
      // Selection changes redraw the visual. SelectedActual makes every descendant of a selected
      // composite count as selected.
      if (c.OwningChart != null) c.UpdateChartVisual();
    }

    internal bool HoldVisualUpdate
    {
      set
      {
        // Setting the same value again does nothing. Releasing the hold calls UpdateChartVisual
        // only when holdingVisualUpdate is true; that flag is protected and is never changed in
        // this class.
        if (holdVisualUpdate != value)
        {
          holdVisualUpdate = value;
          if (!holdVisualUpdate && holdingVisualUpdate)
          {
            UpdateChartVisual();
          }
        }
      }
      get { return holdVisualUpdate; }
    }
    private bool holdVisualUpdate = false;
    protected bool holdingVisualUpdate = false;

    /// <summary>
    /// Determines whether this series belongs to the selected group effectively no matter whether it is consequence of the 
    /// Selected property of this series or the one of its ancestors.
    /// </summary>
    internal bool SelectedActual
    {
      get
      {
        // True when this series or any ancestor has Selected set; the walk stops at the root.
        if (this.Selected) return true;
        return this.OwningSeries != null && this.OwningSeries.SelectedActual;
      }
    }

    internal double DonutR0
    {
      get
      {
        if (OwningSeries == null)
        {
          // For a root donut the hole is a fraction of the outer radius: with PieRadius 100 and
          // RelativeDonutInnerCircleRadius 0.5, it is 50. A root of any other kind, pie included,
          // has no hole.
          if (ActualChartKind == ChartKind.Donut || ActualChartKind == ChartKind.Donut2D)
          {
            return DonutR1*OwningChart.RelativeDonutInnerCircleRadius;
          }

          return 0;
        }
        else
        {
          // A child's ring is one equal slice of its owner's ring. If the owner spans 40 to 100
          // and has 3 visible children, each ring is 20 wide, so the child at visible index 1 has
          // outer radius 80 and inner radius 60.
          double r0 = OwningSeries.DonutR0;
          double r1 = OwningSeries.DonutR1;
          double width = (r1 - r0)/OwningSeriesVisibleCount();
          return this.DonutR1 - width;
        }
      }
    }

    internal double DonutR1
    {
      get
      {
        if (OwningSeries == null)
        {
          // The root's outer radius is the mapping's pie radius. A child's outer radius steps
          // inward by one ring width for each visible sibling before it, so visible index 0 keeps
          // the owner's outer radius.
          return this.CoordinatesMapping.PieRadius;
        }
        else
        {
          double r0 = OwningSeries.DonutR0;
          double r1 = OwningSeries.DonutR1;
          int count = VisibleIndex();
          double width = (r1 - r0)/OwningSeriesVisibleCount();

          return r1 - count*width;
        }
      }
    }

    private int OwningSeriesVisibleCount()
    {
        // Counts the siblings whose Visibility is Visible, this series included; a root returns 0.
        if (OwningSeries != null)
        {
            int count = 0;
            for (int i = 0; i < OwningSeries.SubSeries.Count; i++)
            {
                if (OwningSeries.SubSeries[i].Visibility == Visibility.Visible)
                {
                    count++;
                }
            }
            return count;
        }
        return 0;
    }

    private int VisibleIndex()
    {
        // Counts the visible siblings up to and including this one, then subtracts one. A hidden
        // series gets the index of the last visible sibling before it, or -1 if there is none; a
        // root returns 0.
        if (OwningSeries != null)
        {
            int index = -1;
            for (int i = 0; i < OwningSeries.SubSeries.Count; i++)
            {
                if (OwningSeries.SubSeries[i].Visibility == Visibility.Visible)
                {
                    index++;
                }
                if (OwningSeries.SubSeries[i] == this)
                {
                    return index;
                }
            }
            return index;
        }
        return 0;
    }

    internal double GetShiftSpace(double shiftSpace)
    {
      // Returns the largest DataPoint.Shift of any leaf below this series, or the value passed in
      // if that is larger, so callers seed it with the minimum they want.
      CompositeSeries cs = this as CompositeSeries;
      if (cs != null)
      {
        foreach (SeriesBase sb in cs.SubSeries)
        {
          shiftSpace = sb.GetShiftSpace(shiftSpace);
        }
      }
      else
      {
        Series s = this as Series;
        foreach (DataPoint point in s.DataPoints)
        {
          shiftSpace = Math.Max(shiftSpace, point.Shift);
        }
      }
      return shiftSpace;
    }

    internal DataPointAnnotationCollection GetDefaultAnnotations()
    {
      // Pie charts take annotation templates from the "PieDataPointAnnotations" entry and all
      // other charts from "XYDataPointAnnotations". An entry that is missing or of another type
      // gives null.
      if (this.OwningChart is PieChart)
      {
        return this.OwningChart.DefaultDataTemplates["PieDataPointAnnotations"] as DataPointAnnotationCollection;
      }

      return this.OwningChart.DefaultDataTemplates["XYDataPointAnnotations"] as DataPointAnnotationCollection;
    }

    internal int Index
    {
      get
      {
        // Position within the owner's SubSeries. A root is 0, and a series absent from that list
        // gets -1 from IndexOf.
        if (this.OwningSeries == null) return 0;
        return this.OwningSeries.SubSeries.IndexOf(this);
      }
    }

    internal string ActualValueFormattingString
    {
      // A value set on this series wins, and so does the root's own value. Otherwise the owner's
      // resolved value is used. ActualEnableDataPointPopup follows the same rule.
      get { if (Utils.IsSet(ValueFormattingStringProperty, this) || this.OwningSeries == null) return ValueFormattingString; else return OwningSeries.ActualValueFormattingString; }
    }

    internal bool ActualEnableDataPointPopup
    {
      get { if (Utils.IsSet(EnableDataPointPopupProperty, this) || this.OwningSeries == null) return EnableDataPointPopup; else return OwningSeries.ActualEnableDataPointPopup; }
    }

    internal MissingPointHandler ActualMissingPointHandler
    {
      get
      {
        // When this series has no handler, the owner's own MissingPointHandler is used; the
        // owner's ancestors are not consulted.
        if (this.MissingPointHandler != null) return this.MissingPointHandler;
        if (OwningSeries != null) return OwningSeries.MissingPointHandler;
        return null;
      }
    }

    internal virtual double Z0
    {
      get
      {
        // Every series in a tree shares the root's depth band, which starts at Padding.Bottom (2
        // by default from the constructor).
        if (OwningSeries != null) return OwningSeries.Z0;
        return this.Padding.Bottom;
      }
    }

    internal virtual double Z1
    {
      get
      {
        if (OwningSeries != null) return OwningSeries.Z1;
        // With 3D depth 50 and the default padding of 2, the band runs from 2 to 48. In 2D the end
        // is -Padding.Top, which is -2 by default.
        return (this.CoordinateSystem.Is3D ? this.CoordinateSystem.Depth : 0.0) - this.Padding.Top;
      }
    }

    internal ChartCoordinatesMapping CoordinateSystem
    {
      get
      {
        // Returns the chart's own mapping object after pointing its Y mapping at this series' Y
        // axis. The most recent reader decides which Y axis that object uses, so read it again
        // before using it for another series.
        var cs = this.OwningChart.CoordinatesMapping;
        cs.YAxisMapping = this.ActualYAxis.AxisMapping;
        return cs;
      }
    }

  internal Brush ActualSeriesBorderBrush 
    {
      get  
      { 
        // Resolves the stroke up through the owners; null at the root means no border brush.
        if (Stroke != null) return Stroke; 
        if (OwningSeries != null) return OwningSeries.ActualSeriesBorderBrush;
        return null;
      }
    }    
    
    internal double ActualSeriesBorderThickness
    {
      get
      {
        // Only NaN defers to the owner. Because the registered default is 0.0, an unset stroke
        // thickness resolves to 0 on this series itself.
        if (!double.IsNaN(StrokeThickness)) return StrokeThickness;
        if (OwningSeries != null) return OwningSeries.ActualSeriesBorderThickness;
        return 0;
      }
    }

    internal OverlayCollection ActualOverlays
    {
      get
      {
        OverlayCollection all;
        // Builds a new collection at the root and appends each level's own overlays on the way
        // back down. Ancestors' overlays therefore come first and this series' overlays last.
        if (OwningSeries != null) all = OwningSeries.ActualOverlays;
        else all = new OverlayCollection();
        if (Overlays != null)
        {
          for (int i = 0; i < Overlays.Count; i++)
          {
            all.Add(Overlays[i]);
          }
        }
        return all;
      }
    }

    internal static int GetTotalNumberOfSimpleSeries(CompositeSeries cs)
    {
      // Counts leaf Series at any depth: children [Series, Composite[Series, Series]] give 3.
      int ret = 0;

      foreach (SeriesBase s in cs.SubSeries)
      {
        if (s is Series)
        {
          ret++;

          continue;
        }

        ret += GetTotalNumberOfSimpleSeries(s as CompositeSeries);
      }

      return ret;
    }

    internal static bool IsBar(ChartKind kind)
    {
      // Only the four bar shapes count as bars; Area, Line, Marker and Bubble do not.
      return kind == ChartKind.Block || kind == ChartKind.Cylinder || kind == ChartKind.Rectangle || kind == ChartKind.RoundedBlock;
    }

    internal static bool IsPie(ChartKind kind)
    {
      return kind == ChartKind.Pie || kind == ChartKind.Donut || kind == ChartKind.Pie2D ||  kind == ChartKind.Donut2D;
    }

    internal static bool IsFinancial(ChartKind kind)
    {
      return kind == ChartKind.OpenHighLowClose || kind == ChartKind.Candlestick;
    }

    internal bool IsBarKind
    {
      get { return IsBar(ActualChartKind); }
    }

    internal bool IsPieKind
    {
      get { return IsPie(ActualChartKind); }
    }

    internal bool IsFinancialKind
    {
      get { return IsFinancial(ActualChartKind); }
    }

    internal bool IsAreaKind
    {
      get { return ActualChartKind == ChartKind.Area || ActualChartKind == ChartKind.Area2D; }
    }

    internal bool IsLineKind
    {
      get { return ActualChartKind == ChartKind.Line; }
    }

    internal Axis ActualXAxis
    {
      get 
      {
        // Resolves the X axis up through the owners and sets the owning chart on the axis it
        // returns. At the root with no XAxis it returns null, unlike ActualYAxis, which falls back
        // to the chart's Y axis.
        if (this.XAxis != null) {
          this.XAxis.Chart = this.OwningChart;
          return this.XAxis;
        }
        if (OwningSeries != null) return OwningSeries.ActualXAxis;
        return null; 
      }
    }

    internal Axis ActualYAxis
    {
      get
      {
        if (this.YAxis != null)
        {
          this.YAxis.Chart = this.OwningChart;
          return this.YAxis;
        }
        if (OwningSeries != null) return OwningSeries.ActualYAxis;
        return OwningChart.YAxis;
      }
    }

    internal Axis XAxis { get; set; }

    public Axis YAxis { get; set; }

    internal AxisCoordinatesMapping XAxisMapping
    {
        get
        {
            // Goes through ActualXAxis, so a child without its own axis uses the nearest
            // ancestor's axis mapping; YAxisMapping works the same way for Y.
            return this.ActualXAxis.AxisMapping;
        }
    }

    internal AxisCoordinatesMapping YAxisMapping
    {
        get
        {
            return this.ActualYAxis.AxisMapping;
        }
    }

    internal Axis OwnYAxis
    {
      // Returns only the directly assigned Y axis; it is null when the axis is resolved from an
      // ancestor or the chart.
      get { return YAxis; }
    }

    internal virtual void AddIndependentYAxis(AxisCollection collection)
    {
      // Without a YAxisId nothing happens, and the series keeps the inherited axis. An axis
      // already in the collection with the same id is reused, so series naming one id share one
      // axis. Otherwise a new axis with that id is created and added.
      if (string.IsNullOrEmpty(YAxisId)) return;

      //
      // If there already is an axis with this id return it
      //
      foreach (Axis axis in collection)
      {
         if (axis.Id == YAxisId)
         {
           YAxis = axis;
           return;
         }
       }

      YAxis = new Axis();
      YAxis.Id = YAxisId;
      // Flags the new axis mapping as not an X axis.
      YAxis.AxisMapping.IsXAxis = false;
      collection.Add(YAxis);
    }

    internal double ActualXTargetMinimum
    {
      // These four properties convert the mapping's actual logical bounds to target coordinates
      // through Logical2Target.
      get { return XAxisMapping.Logical2Target(XAxisMapping.ActualLogicalMinValue); }
    }

    internal double ActualXTargetMaximum
    {
      get { return XAxisMapping.Logical2Target(XAxisMapping.ActualLogicalMaxValue); }
    }

    internal double ActualYTargetMinimum
    {
      get { return YAxisMapping.Logical2Target(YAxisMapping.ActualLogicalMinValue); }
    }

    internal double ActualYTargetMaximum
    {
      get { return YAxisMapping.Logical2Target(YAxisMapping.ActualLogicalMaxValue); }
    }

    internal double ActualPieThickness
    {
      get
      {
        // An explicitly set PieChart.PieThickness wins, then the owner's resolved value. The root
        // falls back to 15% of the smaller plot dimension, which is 45 for a 400 by 300 area.
        PieChart owningPieChart = this.OwningChart as PieChart;
        if (owningPieChart != null && Utils.IsSet(PieChart.PieThicknessProperty, owningPieChart))
        {
          return owningPieChart.PieThickness;
        }

        if (this.OwningSeries != null) return this.OwningSeries.ActualPieThickness;

        return 0.15 * Math.Min(
          this.OwningChart.CoordinatesMapping.Width, 
          this.OwningChart.CoordinatesMapping.Height);
      }
    }

    internal void SetChartKind(XYChartKind xyKind)
    {
      // Maps the XY kind onto ChartKind; an unlisted value returns without changing the kind.
      switch (xyKind)
      {
        default: return;
        case XYChartKind.Auto: this.ChartKind = ChartKind.Auto; break;
        case XYChartKind.Block: this.ChartKind = ChartKind.Block; break;
        case XYChartKind.Cylinder: this.ChartKind = ChartKind.Cylinder; break;
        case XYChartKind.RoundedBlock: this.ChartKind = ChartKind.RoundedBlock; break;
        case XYChartKind.Rectangle: this.ChartKind = ChartKind.Rectangle; break;
        case XYChartKind.Area: this.ChartKind = ChartKind.Area; break;
        case XYChartKind.Area2D: this.ChartKind = ChartKind.Area2D; break;
        case XYChartKind.Line: this.ChartKind = ChartKind.Line; break;
        case XYChartKind.Marker: this.ChartKind = ChartKind.Marker; break;
        case XYChartKind.Bubble: this.ChartKind = ChartKind.Bubble; break;
        case XYChartKind.Candlestick: this.ChartKind = ChartKind.Candlestick; break;
        case XYChartKind.OpenHighLowClose: this.ChartKind = ChartKind.OpenHighLowClose; break;
        case XYChartKind.None: this.ChartKind = ChartKind.None; break;
      }
    }

    internal void SetChartKind(PieChartKind pieChartKind)
    {
      switch (pieChartKind)
      {
        default: return;
        case PieChartKind.Pie: this.ChartKind = ChartKind.Pie; break;
        case PieChartKind.Pie2D: this.ChartKind = ChartKind.Pie2D; break;
        case PieChartKind.Donut: this.ChartKind = ChartKind.Donut; break;
        case PieChartKind.Donut2D: this.ChartKind = ChartKind.Donut2D; break;
      }
    }

    internal void SetChartKind(RadarChartKind radarChartKind)
    {
      switch (radarChartKind)
      {
        default: return;
        case RadarChartKind.Auto: this.ChartKind = ChartKind.Auto; break;
        case RadarChartKind.Line: this.ChartKind = ChartKind.Line; break;
        case RadarChartKind.Area: this.ChartKind = ChartKind.Area; break;
        case RadarChartKind.Marker: this.ChartKind = ChartKind.Marker; break;
        // RadarChartKind.None leaves ChartKind unchanged, whereas XYChartKind.None sets
        // ChartKind.None.
        case RadarChartKind.None: break;
      }
    }

    /// <summary>
    /// Serves as the registered default of ChartKindProperty and as the fallback when both the
    /// series tree and the chart say Auto.
    /// </summary>
    internal static ChartKind defaultChartKind = ChartKind.Block;

    internal virtual ChartKind ActualChartKind {
      get
      {
        // Auto defers to the owner and then to the chart; if the chart is also Auto, the result is
        // defaultChartKind. An explicit kind anywhere up the tree ends the search there.
        if (this.ChartKind == ChartKind.Auto) 
        {
          if (this.OwningSeries != null) return OwningSeries.ActualChartKind;
          var owningChartKind = this.OwningChart.ChartKind;
          if (owningChartKind == ChartKind.Auto) owningChartKind = defaultChartKind;
          return owningChartKind;
        }
        return this.ChartKind;
      }
    }

    internal LineKind ActualLineKind {
      get
      {
        // Auto inherits from the owner, and a root still on Auto draws Polygon.
        if (this.LineKindInternal != LineKind.Auto) return this.LineKindInternal;
        if (this.OwningSeries != null) return OwningSeries.ActualLineKind;
        return LineKind.Polygon;
      }
    }

    internal string ActualLabel {
      get
      {
        if (this.Label != null) return this.Label;
        // Falls back to Id, which itself falls back to the generated "Series" name plus the index.
        return this.Id;
      }
    }

    internal override void DetachAreaMember()
    {
      base.DetachAreaMember();
      // Removes this series from its owner's SubSeries before Owner is cleared, because
      // OwningSeries is derived from Owner and would be null afterwards.
      if (this.OwningSeries != null) this.OwningSeries.SubSeries.Remove(this);
      this.ChartVisual.Detach();
      this.Owner = null;
    }

    internal object Owner { get; set; }

    /// <summary>
    /// An Owner that is not a CompositeSeries makes OwningSeries null, and the series then resolves
    /// everything as a root.
    /// </summary>
    internal CompositeSeries OwningSeries { get { return this.Owner as CompositeSeries; } }

    public ChartBase OwningChart { get { return this.Chart; } }

    public override ChartBase Chart
    {
      get
      {
        // A chart set directly wins; otherwise the chart comes from the nearest owner, and it is
        // null when there is neither.
        if (this.InternalySetChart != null) return this.InternalySetChart;

        if (this.OwningSeries != null) return this.OwningSeries.Chart;

        return null;
      }
    }

    /// <summary>
    /// A plain property, not a dependency property, so setting it triggers no invalidation.
    /// </summary>
    public string XPath { get; set; }

    internal string ActualXPath 
    {
      get
      {
        // An empty XPath inherits the owner's resolved path.
        if (string.IsNullOrEmpty(XPath) && OwningSeries != null) return OwningSeries.ActualXPath;
        return XPath;
      }
    }

    internal Marker ActualMissingPointMarker
    {
      get
      {
        // An explicitly set marker wins. A root without one gets a new "Cross" marker on every
        // read, and children otherwise inherit.
        if (Utils.IsSet(MissingDataPointMarkerProperty, this)) return this.MissingDataPointMarker;
        if (OwningSeries == null) return new Marker(defaultMissingDataPointMarkerName);
        return OwningSeries.ActualMissingPointMarker;
      }
    }

    internal double MaximumZValue
    {
      get { return maximumZValue; }
      set { maximumZValue = value; }
    }
    private double maximumZValue;

    internal double LogicalYMinValue { get; set; }

    internal double LogicalYMaxValue { get; set; }

    internal double LogicalYVisibleMinValue { get; set; }

    internal double LogicalYVisibleMaxValue { get; set; }

    #region Animation

    internal FrameworkElement MainVisual
    {
      get
      {
        // Returns the entry registered as "Main" in the node's visual. It is null before a visual
        // exists or when that entry is not a FrameworkElement.
        if (ObjectModelNode != null && ObjectModelNode.Visual != null ) return ObjectModelNode.Visual["Main"] as FrameworkElement;
        return null;
      }
    }

    /// <summary>
    /// Animator.
    /// </summary>
    public override Animator Animator
    {
      get { return (Animator)this.GetValue(AnimatorProperty); }
      set { this.SetValue(AnimatorProperty, value); }
    }

    private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase series = (SeriesBase)o;
      Animator animator = e.NewValue as Animator;
      if (animator != null)
      {
        // Binds the animator to MainVisual as it exists at assignment time. A composite animator
        // is also given this series as its composite, which is null when this series is a leaf.
        animator.TargetObject = series.MainVisual;
        if (animator is CompositeSeriesAnimator) (animator as CompositeSeriesAnimator).Series = series as CompositeSeries;
      }
    }

    /// <summary>
    /// Set by InvalidateBinding; nothing in this class clears it.
    /// </summary>
    internal bool BindingInvalid { get; set; }

    internal virtual void InvalidateBinding() { BindingInvalid = true;}

    internal override void UpdateVisual() { this.UpdateChartVisual(); }
    /// <summary>
    /// Invalidates the root's binding, not just this series', so the whole tree is re-bound when
    /// the chart rebuilds.
    /// </summary>
    internal void UpdateSeriesAndVisual() { if (this.OwningChart != null) { this.OwningChart.RootSeries.InvalidateBinding(); this.OwningChart.InvalidateSeriesAndChartVisual("Series " + Id + ".UpdateSeriesAndVisual() involed"); } }

    private bool UpdatePieDonutVisual()
    {
      // Rebuilds only when the root's builder is a CompositePieDonutVisualBuilder, and reports
      // whether it did.
      if (this.OwningChart.RootSeries.Builder is CompositePieDonutVisualBuilder)
      {
        (this.OwningChart.RootSeries.Builder as CompositePieDonutVisualBuilder).BuildVisual();
        return true;
      }
      return false;  
    }

    internal OverlayCollection GetAllOverlays()
    {
      // Lists this series' overlays first and then the owners' overlays outward to the root, the
      // reverse of the order ActualOverlays produces.
      OverlayCollection all = new OverlayCollection();
      for (int i = 0; i < Overlays.Count; i++)
      {
        all.Add(Overlays[i]);
      }
      if (OwningSeries != null)
      {
        OverlayCollection os = OwningSeries.GetAllOverlays();
        for (int i = 0; i < os.Count; i++)
        {
          all.Add(os[i]);
        }
      }
      return all;
    }

    /// <summary>
    /// The constructor sets MergeX0 to 0 and MergeX1 to 1.
    /// </summary>
    internal double MergeX0 { get; set; }

    internal double MergeX1 { get; set; }

    public override Animator ActualAnimator
    {
      get
      {
        // Falls back to DefaultAnimator from the derived series; if that returns null, Animate
        // queues nothing.
        if (Animator != null) return Animator;
        return DefaultAnimator();
      }
    }

    public override void Animate(TimeSpan duration)
    {
      // When animation is disabled, nothing at all happens. Otherwise activeAnimator is recorded,
      // and the series is queued with the chart's AnimationManager only when there is an animator
      // and a chart.
      if (!EnableAnimation) return;
      this.activeAnimator = this.ActualAnimator;
      if (activeAnimator != null && OwningChart != null) this.OwningChart.AnimationManager.AppendAnimator(this, duration);
    }
    #endregion

    #region Markers

    #region MarkerInternal
    /// <summary>
    /// Identifies the <see cref="MarkerInternal">MarkerInternal</see> dependency property.
    /// </summary>
    public static readonly DependencyProperty MarkerInternalProperty =
        DependencyProperty.Register(
            "MarkerInternal",
            typeof(Marker),
            typeof(SeriesBase),
            new PropertyMetadata(
                (Marker)null,
                new PropertyChangedCallback(OnMarkerInternalChanged)
            ));
    #endregion

    internal virtual bool ActualMarkerVisible
    {
      get
      {
        // An explicit true or false wins, and assigning any marker implies visible. Otherwise the
        // owner decides, and a root with neither setting is false.
        if (MarkerVisibleInternal.HasValue) return MarkerVisibleInternal.Value;
        if (MarkerInternal != null) return true;
        return (OwningSeries != null && OwningSeries.ActualMarkerVisible); 
      }
    }

    internal virtual double ActualMarkerSize
    {
        get 
        {
          // An explicit size wins. If visibility was never set, the size is 7.0 and is not
          // inherited. With visibility set it inherits, and a root then returns
          // MarkerSizeInternal's default of 11.0. A child with visibility set under an unset root
          // therefore gets 7.0.
          if (Utils.IsSet(MarkerSizeInternalProperty, this)) return MarkerSizeInternal;
          if (!MarkerVisibleInternal.HasValue) return 7.0;
          if (OwningSeries != null) return OwningSeries.ActualMarkerSize;
          return MarkerSizeInternal;
        } 
    }

    internal Marker ActualMarker
    {
        get 
        {
            // Not inherited. Without a marker set here, each series creates its own "Circle"
            // default once and keeps it.
            if (Utils.IsSet(MarkerInternalProperty, this) && this.MarkerInternal != null) return this.MarkerInternal;
            if (defaultMarker == null) defaultMarker = new Marker("Circle");
            return defaultMarker;
        }
    }
    private Marker defaultMarker;

    internal virtual double ActualMarkerStrokeThickness
    {
      get
      {
        // An explicit thickness wins, then the owners' value; the root defaults to 1, not the
        // registered 0.0.
        if (Utils.IsSet(MarkerStrokeThicknessInternalProperty, this)) return MarkerStrokeThicknessInternal;
        if (OwningSeries != null) return OwningSeries.ActualMarkerStrokeThickness;
        return 1;
      }
    }

    internal virtual Brush DefaultMarkerFill { get { return null; } }
    internal virtual Brush ActualMarkerStroke
    {
        get
        {
          // Inherited up through the owners. A root without a value returns a new brush of
          // defaultMarkerStrokeColor, a translucent black with alpha 64, on every read.
          if (Utils.IsSet(MarkerStrokeInternalProperty, this)) return MarkerStrokeInternal;
          if (OwningSeries == null) return new SolidColorBrush(defaultMarkerStrokeColor);
          return OwningSeries.ActualMarkerStroke;
        }
      }
    Color defaultMarkerStrokeColor = Color.FromArgb(64, 0, 0, 0);

    internal virtual Brush ActualMarkerFill
    {
        get
        {
          // Not inherited. Without a fill on this series, a new brush of the chart appearance's
          // default marker fill colour is returned.
          if (MarkerFillInternal != null) return MarkerFillInternal;
          return new SolidColorBrush((Color)OwningChart.Appearance.DefaultMarkerFillColor);
        }
    }
    #endregion

    #region Methods
    string defaultMarkerName = "Circle";
    string  defaultMissingDataPointMarkerName = "Cross";

    public virtual void SelectAllPoints(bool select)
    {
    }
    #endregion
    
    #region SelectionVisualHint
    /// <summary>
    /// Identifies the <see cref="SelectionVisualHint">SelectionVisualHint</see> dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectionVisualHintProperty =
        DependencyProperty.Register(
            "SelectionVisualHint",
            typeof(SelectionVisualHint),
            typeof(SeriesBase),
            new PropertyMetadata(
                Charting.SelectionVisualHint.DashedLine,
                new PropertyChangedCallback(OnSelectionVisualHintChanged)
            ));
    public SelectionVisualHint SelectionVisualHint
    {
        get 
        {
          return (SelectionVisualHint)GetValue(SelectionVisualHintProperty);
        } 

        set 
        { 
          SetValue(SelectionVisualHintProperty, value);
        }
    }
    private static void OnSelectionVisualHintChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SeriesBase s = (SeriesBase)o;
      if (s.OwningChart != null) s.UpdateChartVisual();
    }
    #endregion
    internal SelectionVisualHint ActualSelectionVisualHint
    {
      // Same rule as ActualValueFormattingString: a value set here or at the root wins, otherwise
      // the owner's resolved value is used.
      get { if (Utils.IsSet(SelectionVisualHintProperty, this) || this.OwningSeries == null) return this.SelectionVisualHint; else return OwningSeries.ActualSelectionVisualHint; }
    }

    public bool EnableDataPointSelectionOnMouseClick { get; set; }
    public bool EnableSeriesSelectionOnMouseClick { get; set; }

    internal bool ActualEnableDataPointSelectionOnMouseClick
    {
      // A true here wins, but false cannot be told apart from unset. A child therefore cannot turn
      // off click selection that an ancestor turns on; series selection follows the same rule.
      get { if (EnableDataPointSelectionOnMouseClick || this.OwningSeries == null) return EnableDataPointSelectionOnMouseClick; else return OwningSeries.ActualEnableDataPointSelectionOnMouseClick; }
    }

    internal bool ActualEnableSeriesSelectionOnMouseClick
    {
      get { if (EnableSeriesSelectionOnMouseClick || this.OwningSeries == null) return EnableSeriesSelectionOnMouseClick; else return OwningSeries.ActualEnableSeriesSelectionOnMouseClick; }
    }

    #region PopupValueFormat


    /// <summary>
    /// NumberFormat for the value in the popup.
    /// </summary>
    public NumberFormat PopupValueFormat
    {
      get { return (NumberFormat)this.GetValue(PopupValueFormatProperty); }
      set { this.SetValue(PopupValueFormatProperty, value); }
    }

    public static readonly DependencyProperty PopupValueFormatProperty =
        DependencyProperty.Register("PopupValueFormat", typeof (NumberFormat), typeof (SeriesBase), new PropertyMetadata(NumberFormat.General, OnPopupValueFormatChanged));


    private static void OnPopupValueFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    #region NumberFormat

    public NumberFormat NumberFormat {
      set { SetValue(NumberFormatProperty, value); }
      get { return (NumberFormat)GetValue(NumberFormatProperty); }
    }
    public static readonly DependencyProperty NumberFormatProperty =
        DependencyProperty.Register("NumberFormat", typeof (NumberFormat), typeof (SeriesBase), new PropertyMetadata(NumberFormat.General, OnNumberFormatChanged));

    private static void OnNumberFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion
  
    internal bool EachSeriesHasDataSource()
    {
      // Series whose Visible is false count as satisfied, and a series with its own list passes.
      // Otherwise only a composite whose children all pass qualifies, so a leaf without a list
      // fails and a composite with no children passes.
      if (!this.Visible) return true;
      if (this.dataList != null) return true;

      CompositeSeries cs = this as CompositeSeries;
      return cs != null && cs.SubSeries.All(s => s.EachSeriesHasDataSource());
    }

    internal static double MinimumLogicalDataDistanceX(SeriesBase series)
    {
      // Finds the smallest absolute gap between consecutive X values, in input order, after
      // conversion to logical units. For X values 0, 3 and 1 the gaps are 3 and 2, giving 2. A
      // leaf with fewer than two values, and a composite with no children, give double.MaxValue.
      double ret = double.MaxValue;

      if (series is CompositeSeries)
      {
        CompositeSeries cs = series as CompositeSeries;
        foreach (SeriesBase s in cs.SubSeries)
        {
          ret = Math.Min(ret, MinimumLogicalDataDistanceX(s));
        }
      }
      else
      {
        Series s = series as Series;
        Collection<object> xValuesOfInputItems = s.XValuesOfInputItems;
        double last = 0.0;
        for (int i = 0; i < xValuesOfInputItems.Count; i++)
        {
          double data = s.XAxisMapping.Data2Logical(xValuesOfInputItems[i]);

          if (i > 0)
          {
            ret = Math.Min(ret, Math.Abs(data - last));
          }

          last = data;
        }
      }

      return ret;
    }

    #region Dependency properties

    /// <summary>
    /// Its callback routes every change through SetDataSource.
    /// </summary>
    public static readonly DependencyProperty DataSourceProperty =
        DependencyProperty.Register("DataSource", typeof(object), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnDataSourceChanged)));

    public static readonly DependencyProperty YAxisIdProperty =
        DependencyProperty.Register("YAxisId", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnYAxisIdChanged)));

    public static readonly DependencyProperty SeriesPathProperty =
        DependencyProperty.Register("SeriesPath", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnSeriesPathChanged)));

    public static readonly DependencyProperty ColorPathProperty =
        DependencyProperty.Register("ColorPath", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnColorPathChanged)));

    public static readonly DependencyProperty LabelPathProperty =
        DependencyProperty.Register("LabelPath", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnLabelPathChanged)));

    public static readonly DependencyProperty MissingPointHandlerProperty =
        DependencyProperty.Register("MissingPointHandler", typeof(MissingPointHandler), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMissingPointHandlerChanged)));

    /// <summary>
    /// Missing points are drawn with the Marker chart kind unless this is set.
    /// </summary>
    public static readonly DependencyProperty MissingPointChartKindProperty =
        DependencyProperty.Register("MissingPointChartKind", typeof(ChartKind), typeof(SeriesBase), new PropertyMetadata(ChartKind.Marker, new PropertyChangedCallback(OnMissingPointChartKindChanged)));

    public static readonly DependencyProperty MissingDataPointMarkerProperty =
        DependencyProperty.Register("MissingDataPointMarker", typeof(Marker), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMissingDataPointMarkerChanged)));

    public static readonly DependencyProperty PaddingProperty =
        DependencyProperty.Register("Padding", typeof(Thickness), typeof(SeriesBase), new PropertyMetadata(new Thickness(), new PropertyChangedCallback(OnPaddingChanged)));

    /// <summary>
    /// The default spacing of 0.15 lies within the [0.0, 0.5) range given in the property's
    /// summary.
    /// </summary>
    public static readonly DependencyProperty RelativePointSpaceProperty =
        DependencyProperty.Register("RelativePointSpace", typeof(double), typeof(SeriesBase), new PropertyMetadata(0.15, new PropertyChangedCallback(OnRelativePointSpaceChanged)));

    public static readonly DependencyProperty BarRelativeBeginProperty =
        DependencyProperty.Register("BarRelativeBegin", typeof(double), typeof(SeriesBase), new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnBarRelativeBeginChanged)));

    public static readonly DependencyProperty BarRelativeEndProperty =
        DependencyProperty.Register("BarRelativeEnd", typeof(double), typeof(SeriesBase), new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnBarRelativeEndChanged)));

    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(Color), typeof(SeriesBase), new PropertyMetadata(default(Color), new PropertyChangedCallback(OnColorChanged)));

    /// <summary>
    /// The registered default is Block, but the constructor replaces it with Auto on each instance.
    /// </summary>
    public static readonly DependencyProperty ChartKindProperty =
        DependencyProperty.Register("ChartKind", typeof(ChartKind), typeof(SeriesBase), new PropertyMetadata(defaultChartKind, new PropertyChangedCallback(OnChartKindChanged)));

    /// <summary>
    /// The registered default is Polygon; the constructor sets Auto, so ActualLineKind inherits.
    /// </summary>
    public static readonly DependencyProperty LineKindInternalProperty =
        DependencyProperty.Register("LineKindInternal", typeof(LineKind), typeof(SeriesBase), new PropertyMetadata(LineKind.Polygon, new PropertyChangedCallback(OnLineKindInternalChanged)));

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register("Label", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnLabelChanged)));

    public static readonly DependencyProperty ShowPointAnnotationsProperty =
        DependencyProperty.Register("ShowPointAnnotations", typeof(bool), typeof(SeriesBase), new PropertyMetadata(false, new PropertyChangedCallback(OnShowPointAnnotationsChanged)));

    public static readonly DependencyProperty TextureProperty =
        DependencyProperty.Register("Texture", typeof(TextureKind), typeof(SeriesBase), new PropertyMetadata(TextureKind.None, new PropertyChangedCallback(OnTextureChanged)));

    /// <summary>
    /// ActualMarkerSize falls back to this 11.0 default at a root whose marker visibility is set.
    /// </summary>
    public static readonly DependencyProperty MarkerSizeInternalProperty =
        DependencyProperty.Register("MarkerSizeInternal", typeof(double), typeof(SeriesBase), new PropertyMetadata(11.0, new PropertyChangedCallback(OnMarkerSizeInternalChanged)));

    public static readonly DependencyProperty MarkerStrokeInternalProperty =
        DependencyProperty.Register("MarkerStrokeInternal", typeof(Brush), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerStrokeInternalChanged)));

    public static readonly DependencyProperty MarkerStrokeThicknessInternalProperty =
        DependencyProperty.Register("MarkerStrokeThicknessInternal", typeof(double), typeof(SeriesBase), new PropertyMetadata(0.0, new PropertyChangedCallback(OnMarkerStrokeThicknessInternalChanged)));

    public static readonly DependencyProperty MarkerFillInternalProperty =
        DependencyProperty.Register("MarkerFillInternal", typeof(Brush), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerFillInternalChanged)));

    public static readonly DependencyProperty MarkerVisibleInternalProperty =
        DependencyProperty.Register("MarkerVisibleInternal", typeof(bool?), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerVisibleInternalChanged)));

    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register("Stroke", typeof(Brush), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnStrokeChanged)));

    /// <summary>
    /// The 0.0 default is not NaN, so ActualSeriesBorderThickness does not inherit from owners
    /// unless NaN is assigned.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register("StrokeThickness", typeof(double), typeof(SeriesBase), new PropertyMetadata(0.0, new PropertyChangedCallback(OnStrokeThicknessChanged)));

    /// <summary>
    /// Data point popups are enabled by default, and ActualEnableDataPointPopup inherits only when
    /// this is not set.
    /// </summary>
    public static readonly DependencyProperty EnableDataPointPopupProperty =
        DependencyProperty.Register("EnableDataPointPopup", typeof(bool), typeof(SeriesBase), new PropertyMetadata(true, new PropertyChangedCallback(OnEnableDataPointPopupChanged)));

    public static readonly DependencyProperty DataPointPopupProperty =
        DependencyProperty.Register("DataPointPopup", typeof(DataPointPopup), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnDataPointPopupChanged)));

    public static readonly DependencyProperty ValueFormattingStringProperty =
        DependencyProperty.Register("ValueFormattingString", typeof(string), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnValueFormattingStringChanged)));

    public static readonly DependencyProperty SelectedProperty =
        DependencyProperty.Register("Selected", typeof(bool), typeof(SeriesBase), new PropertyMetadata(false, new PropertyChangedCallback(OnSelectedChanged)));

    /// <summary>
    /// Its callback points every new animator at the series' main visual.
    /// </summary>
    public static readonly DependencyProperty AnimatorProperty =
        DependencyProperty.Register("Animator", typeof(Animator), typeof(SeriesBase), new PropertyMetadata(null, new PropertyChangedCallback(OnAnimatorChanged)));

    #endregion
  }
}
