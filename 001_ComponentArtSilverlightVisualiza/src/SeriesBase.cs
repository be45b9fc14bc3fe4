using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.Visualization.Charting
    {
    public abstract class SeriesBase : DependencyObject, IAnimationProvider
        {
        #region "internal parts"

        ObjectModelNode objectModelNode;
        protected Axis yAxis;
        Style defaultMarkerStyle;

        public SeriesBase()
            {
            objectModelNode = new ObjectModelNode(this);
            // The ChartKind metadata default is Block, so Auto must be set locally. That makes a
            // new series inherit its kind through ActualChartKind instead of forcing Block.
            ChartKind = ChartKind.Auto;
            // 0 and 1 give the full X slot to a single merge group until merging assigns other
            // values.
            MergeX0 = 0;
            MergeX1 = 1;
            // PaddingProperty has no default in its metadata, so the constructor supplies the
            // 2-unit margin used by Z0 and Z1.
            Padding = new Thickness(2);
            LineKind = LineKind.Auto;
            Overlays = new OverlayCollection();
            MarkerStyle = null;
            // Built once per instance and used only as the last fallback of ActualMarkerStyle.
            defaultMarkerStyle = (Style)new MarkerStyleConverter().ConvertFrom("Circle");
            EnableAnimation = true;
            }

        internal ObjectModelNode ObjectModelNode
            {
            get { return objectModelNode; }
            }

        internal ChartVisual ChartVisual
            {
            get { return objectModelNode.Visual; }
            set { ObjectModelNode.Visual = value; }
            }

        /// <summary>
        /// Id is a (possibly auto-generated) name for the Series.
        /// </summary>
        public string Id
            {
            get
                {
                // A null, empty or whitespace-only id yields a generated name, e.g. "Series2" for
                // the third sub series. The root gets "Series0".
                if (id == null || id.Trim() == "")
                    {
                    return "Series" + this.Index;
                    }
                return id;
                }
            set { id = value; }
            }
        string id;


        public string SeriesValue
            {
            get
                {

                string series = (string)GetValue(SeriesValueProperty);
                return series;
                }
            set
                {
                SetValue(SeriesValueProperty, value);
                }
            }
        public static readonly DependencyProperty SeriesValueProperty =
            DependencyProperty.Register("SeriesValue", typeof(string), typeof(SeriesBase),
            new PropertyMetadata("", OnSeriesValueChanged));

        static void OnSeriesValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase d = (SeriesBase)o;
            }

        // Cache DataTable derived from $connected datasource (DataSource property)
        object dataSource;
        internal object DataSource
            {
            get { return dataSource; }
            // ProcessDataSource runs on every assignment, including null and the same object
            // again.
            set
                {
                dataSource = value;
                ProcessDataSource();
                }
            }

        internal virtual void ProcessDataSource()
            {
            }

        // These flags control disabling/enabling update of the visual
        bool holdVisualUpdate;
        protected bool holdingVisualUpdate;

        /// <summary>
        /// Releasing the hold (true to false) runs one UpdateVisual, but only if
        /// holdingVisualUpdate records an update asked for while held. Assigning the current value
        /// again does nothing.
        /// </summary>
        internal bool HoldVisualUpdate
            {
            get { return holdVisualUpdate; }
            set
                {
                if (holdVisualUpdate != value)
                    {
                    holdVisualUpdate = value;
                    if (!holdVisualUpdate)
                        {
                        if (holdingVisualUpdate) UpdateVisual();
                        }
                    }
                }
            }

        /// <summary>
        /// True if this series or any owning series is selected.
        /// </summary>
        internal bool SelectedActual
            {
            get
                {
                if (Selected) return true;
                return OwningSeries != null && OwningSeries.SelectedActual;
                }
            }

        /// <summary>
        /// A sub series' inner radius is its own outer radius less one band step, so neighbouring
        /// rings touch with no gap. At the root, only Doughnut and Doughnut2D get a hole, sized as
        /// a fraction of R1 (RelativeDoughnutInnerCircleRadius). Every other kind returns 0, a full
        /// pie. R0 and R1 call each other up the owner chain, so both need OwningChart to be
        /// reachable.
        /// </summary>
        internal double DoughnutR0
            {
            get
                {
                if (OwningSeries == null)
                    {
                    if (ActualChartKind == ChartKind.Doughnut || ActualChartKind == ChartKind.Doughnut2D)
                        {
                        return DoughnutR1 * OwningChart.RelativeDoughnutInnerCircleRadius;
                        }
                    return 0;
                    }
                double parentInnerRadius = OwningSeries.DoughnutR0;
                double parentOuterRadius = OwningSeries.DoughnutR1;
                int index = Index;
                double step = (parentOuterRadius - parentInnerRadius) / OwningSeries.SubSeries.Count;
                double innerRadius = DoughnutR1 - step;
                return innerRadius;
                }
            }
        /// <summary>
        /// For a sub series, the owning series' ring band is split evenly among its SubSeries, and
        /// the sub series at Index 0 gets the outermost ring. Example: parent R0 = 20, R1 = 100,
        /// four sub series: step = 20, so index 0 spans 80..100, index 1 spans 60..80, and index 3
        /// spans 20..40. For the root series, the outer radius is half the smaller pie dimension,
        /// scaled by RelativeDoughnutOuterCircleRadius, minus room for the largest slice shift.
        /// Example: 400 x 300 at 0.9 with a shift of 10 gives 150 * 0.9 - 10 = 125.
        /// </summary>
        internal double DoughnutR1
            {
            get
                {
                if (OwningSeries == null)
                    {
                    CoordinateSystem c = OwningChart.Coordinates;
                    double w = c.PieChartWidth, h = c.PieChartHeight;
                    return Math.Min(w, h) * 0.5 * OwningChart.RelativeDoughnutOuterCircleRadius - GetShiftSpace(OwningChart.AllowMaximumPieShift);
                    }
                double parentInnerRadius = OwningSeries.DoughnutR0;
                double parentOuterRadius = OwningSeries.DoughnutR1;
                int index = Index;
                double step = (parentOuterRadius - parentInnerRadius) / OwningSeries.SubSeries.Count;
                double result = parentOuterRadius - index * step;
                return result;
                }
            }

        /// <summary>
        /// Returns the largest of the incoming value and every DataPoint.Shift in this subtree. The
        /// root passes AllowMaximumPieShift, so the result is never below it. Shifts of 5, 12 and 8
        /// with an allowance of 10 give 12. Anything that is not a CompositeSeries is taken to be a
        /// Series here.
        /// </summary>
        double GetShiftSpace(double shiftSpace)
            {
            CompositeSeries composite = this as CompositeSeries;
            if (composite != null)
                {
                foreach (SeriesBase child in composite.SubSeries)
                    {
                    shiftSpace = child.GetShiftSpace(shiftSpace);
                    }
                }
            else
                {
                Series series = this as Series;
                foreach (DataPoint dataPoint in series.DataPoints)
                    {
                    shiftSpace = Math.Max(shiftSpace, dataPoint.Shift);
                    }
                }
            return shiftSpace;
            }


        /// <summary>
        /// The is the index in the Owner SeriesCollection.
        /// </summary>
        internal int Index
            {
            get
                {
                if (OwningSeries == null) return 0;
                return OwningSeries.SubSeries.IndexOf(this);
                }
            }

        /// <summary>
        /// ActualValueFormattingString takes into account the identity if the ValueFormattingString
        /// property is redefined for the given Series and it takes into account the setting for the Series
        /// higher up in the Series hierarchy for the series which are embedded.
        /// </summary>
        internal string ActualValueFormattingString
            {
            get
                {
                // A value set on this series (per Utils.IsSet) wins even if it equals the default.
                // Otherwise the nearest owning series decides, and the root uses its own value.
                if (Utils.IsSet(ValueFormattingStringProperty, this) || OwningSeries == null)
                    {
                    return ValueFormattingString;
                    }
                return OwningSeries.ActualValueFormattingString;
                }
            }

        /// <summary>
        /// ActualEnableDataPointPopup takes into account the identity if the EnableDataPointPopup
        /// property is redefined for the given Series and it takes into account the setting for the Series
        /// higher up in the Series hierarchy for the series which are embedded.
        /// </summary>
        internal bool ActualEnableDataPointPopup
            {
            get
                {
                // After EnableDataPointPopup has changed on this series, its own value wins.
                // Before that, the nearest owning series decides. The root always uses its own
                // value.
                if (popupVisibilitySet || OwningSeries == null)
                    {
                    return EnableDataPointPopup;
                    }
                return OwningSeries.ActualEnableDataPointPopup;
                }
            }

        /// <summary>
        /// ActualMissingPointHandler takes into account the setting of MissingPointHandler
        /// for this series and the series which own this series - continues looking up the series
        /// in the Series ownership hierarchy until it finds one defined.
        /// </summary>
        internal MissingPointHandler ActualMissingPointHandler
            {
            // The first non-null handler up the owner chain, or null if no series sets one.
            get
                {
                if (this.MissingPointHandler != null)
                    {
                    return this.MissingPointHandler;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMissingPointHandler;
                    }
                return null;
                }
            }

        /// <summary>
        /// Z0 is a geometrical distance from the front (or left) of Mapping to contutinue left with
        /// the current series.
        /// </summary>
        internal virtual double Z0
            {
            // Sub series share the root's depth range. The root reserves Padding.Bottom at the
            // front, e.g. 2 with the constructor padding.
            get
                {
                if (OwningSeries != null)
                    {
                    return OwningSeries.Z0;
                    }
                return Padding.Bottom;
                }
            }

        /// <summary>
        /// The root reserves Padding.Top at the back. With depth 100 and padding 2, the usable
        /// range is 2..98.
        /// </summary>
        internal virtual double Z1
            {
            get
                {
                if (OwningSeries != null)
                    {
                    return OwningSeries.Z1;
                    }
                return CoordinateSystem.Mapping.ActualDepth - Padding.Top;
                }
            }

        /// <summary>
        /// CoordinateSystem gets the coordinate system applicable for the series. to have the 
        /// same Mapping as the owner chart.
        /// </summary>
        internal CoordinateSystem CoordinateSystem
            {
            // Switches the chart's Coordinates to this series' Y axis before returning it. Read it
            // again for each series instead of keeping it across series.
            get
                {
                CoordinateSystem c = OwningChart.Coordinates;
                c.UseYAxis(YAxis);
                return c;
                }
            }

        /// <summary>
        /// ActualSeriesBorderBrush traverses the ownership chain for series until it finds 
        /// the first series which has a non-null SeriesBorderStroke value and return this value.
        /// If no series define the values than the value from the ownet chart is returned.
        /// </summary>
        internal Brush ActualSeriesBorderBrush
            {
            // The first non-null Stroke up the owner chain wins; otherwise the chart's
            // SeriesStroke.
            get
                {
                if (this.Stroke != null)
                    {
                    return this.Stroke;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualSeriesBorderBrush;
                    }
                return OwningChart.SeriesStroke;
                }
            }

        /// <summary>
        /// Only NaN counts as unset here. The registered default is 0.0, so a series defers to its
        /// owner or the chart only when StrokeThickness is NaN.
        /// </summary>
        internal double ActualSeriesBorderThickness
            {
            get
                {
                if (!double.IsNaN(this.StrokeThickness))
                    {
                    return this.StrokeThickness;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualSeriesBorderThickness;
                    }
                return OwningChart.SeriesStrokeThickness;
                }
            }

        /// <summary>
        /// Built root first: the root starts a new collection, and each level down appends its own
        /// Overlays. The result lists ancestors' overlays before this series' own. A new collection
        /// is built on every read.
        /// </summary>
        internal OverlayCollection ActualOverlays
            {
            get
                {
                OverlayCollection result;
                if (OwningSeries != null)
                    {
                    result = OwningSeries.ActualOverlays;
                    }
                else
                    {
                    result = new OverlayCollection();
                    }
                if (this.Overlays != null)
                    {
                    for (int i = 0; i < Overlays.Count; ++i)
                        {
                        result.Add(Overlays[i]);
                        }
                    }
                return result;
                }
            }

        /// <summary>
        /// Tests the resolved kind, so Auto series are classified by what they inherit.
        /// </summary>
        internal bool IsBarKind
            {
            get
                {
                return ActualChartKind == ComponentArt.Silverlight.Visualization.Charting.ChartKind.Block
                    || ActualChartKind == ComponentArt.Silverlight.Visualization.Charting.ChartKind.Cylinder
                    || ActualChartKind == ComponentArt.Silverlight.Visualization.Charting.ChartKind.Rectangle
                    || ActualChartKind == ComponentArt.Silverlight.Visualization.Charting.ChartKind.RoundedBlock;
                }
            }

        internal bool IsPieKind
            {
            get
                {
                return ActualChartKind == ChartKind.Pie || ActualChartKind == ChartKind.Doughnut ||
                  ActualChartKind == ChartKind.Pie2D || ActualChartKind == ChartKind.Doughnut2D;
                }
            }

        internal bool IsFinancialKind
            {
            get
                {
                return ActualChartKind == ChartKind.OpenHighLowClose || ActualChartKind == ChartKind.Candlestick;
                }
            }

        internal bool IsAreaKind
            {
            get
                {
                return ActualChartKind == ChartKind.Area || ActualChartKind == ChartKind.Area2D;
                }
            }

        internal bool IsLineKind
            {
            get
                {
                return ActualChartKind == ChartKind.Line;
                }
            }

        // Helper property for quick access to XAxis. Convention - the XAxis is
        // always the Owner chart XAxis.
        internal Axis XAxis
            {
            get { return OwningChart.XAxis; }
            }

        /// <summary>
        /// YAxis property stores/sets the series specific YAxis. If this value is set (i.e. if not null value)
        /// than the Series uses have the Chart.YAxis or Chart.SecondaryYAxis for scaling; it has its own
        /// YAxis which can be used for scaling.
        /// </summary>
        public Axis YAxis
            {
            // An own axis is re-attached to the current OwningChart on every read. Otherwise the
            // axis comes from the nearest owning series with one, or finally the chart's YAxis.
            get
                {
                if (yAxis != null)
                    {
                    yAxis.Chart = OwningChart;
                    return yAxis;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.YAxis;
                    }
                return OwningChart.YAxis;
                }
            set { yAxis = value; }
            }

        /// <summary>
        /// Only the axis assigned to this series, without inheritance; null if none.
        /// </summary>
        internal Axis OwnYAxis
            {
            get { return yAxis; }
            }

        /// <summary>
        /// Adds this series' own Y axis only; inherited axes are not added here.
        /// </summary>
        internal virtual void PopulateYAxisCollection(AxisCollection collection)
            {
            if (yAxis != null) collection.Add(yAxis);
            }

        // coordinate range and axis autoscaling

        /// <summary>
        /// ActualXTargetMinimum returns the absolute minimum value for the X axis.
        /// It takes into account whether there is an overriding XAxis for the series
        /// or this is inueriting from chart level axis.
        /// </summary>
        internal double ActualXTargetMinimum
            {
            // Converts the chart X axis' logical minimum into target coordinates; XAxis is always
            // the chart's.
            get { return XAxis.Logical2Target(XAxis.LogicalMinValue); }
            }

        /// <summary>
        /// ActualXTargetMinimum returns the absolute maximum value for the X axis.
        /// It takes into account whether there is an overriding XAxis for the series
        /// or this is inueriting from chart level axis.
        /// </summary>
        internal double ActualXTargetMaximum
            {
            get { return XAxis.Logical2Target(XAxis.LogicalMaxValue); }
            }

        /// <summary>
        /// Uses YAxis, so an own or inherited series axis takes part.
        /// </summary>
        internal double ActualYTargetMinimum
            {
            get { return YAxis.Logical2Target(YAxis.LogicalMinValue); }
            }

        internal double ActualYTargetMaximum
            {
            get { return YAxis.Logical2Target(YAxis.LogicalMaxValue); }
            }


        /// <summary>
        /// ActualMapping searches for series which has non-null Mapping. Traverses the ownership
        /// ladder until it finds the series with non-null Mapping. Otherwise it returns null.
        /// </summary>
        internal Mapping ActualMapping
            {
            // Walks up to the first series whose Mapping is non-null. Mapping always comes from
            // OwningChart, so the walk ends at this series unless the chart has no Mapping, in
            // which case the result is null.
            get
                {
                SeriesBase series = this;
                while (series != null && series.Mapping == null)
                    {
                    series = series.OwningSeries;
                    }
                if (series != null)
                    {
                    return series.Mapping;
                    }
                return null;
                }
            }


        /// <summary>
        /// ActualDataPointAnnotationTemplate finds the data point template defined for the given
        /// series or any owning series up in the ownership hierarchy. If not found, then defaults to the
        /// one defined at the chart level. If not defind anywhere - it returns a default hard-coded value.
        /// at the beginning.
        /// </summary>
        internal DataTemplate ActualDataPointAnnotationTemplate
            {
            // This series, then the owning series chain, then the chart's "DataPointAnnotation"
            // template. The as cast gives null if that entry is missing or is not a DataTemplate.
            get
                {
                if (DataPointAnnotationTemplate != null)
                    {
                    return DataPointAnnotationTemplate;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualDataPointAnnotationTemplate;
                    }
                return OwningChart.DefaultDataTemplates["DataPointAnnotation"] as DataTemplate;
                }
            }

        internal double ActualPieThickness
            {
            get
                {
                // A locally set thickness wins, then the owning series. At the root the default is
                // 15% of the smaller pie dimension, e.g. 0.15 * 300 = 45 for a 400 x 300 pie.
                if (Utils.IsSet(PieThicknessProperty, this))
                    {
                    return PieThickness;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualPieThickness;
                    }
                CoordinateSystem c = OwningChart.Coordinates;
                return 0.15 * Math.Min(c.PieChartWidth, c.PieChartHeight);
                }
            }

        /// <summary>
        /// ActualChartKind - the real graph associated with the series.
        /// </summary>
        internal ChartKind ActualChartKind
            {
            // Auto defers to the owning series, then to the chart. If the chart is also Auto,
            // defaultChartKind (Block) applies. Any other value is used as is.
            get
                {
                if (ChartKind == ChartKind.Auto)
                    {
                    if (OwningSeries != null)
                        {
                        return OwningSeries.ActualChartKind;
                        }
                    ChartKind result = OwningChart.ChartKind;
                    if (result == ChartKind.Auto)
                        {
                        result = defaultChartKind;
                        }
                    return result;
                    }
                return ChartKind;
                }
            }

        internal LineKind ActualLineKind
            {
            // Auto defers up the owner chain; if every level is Auto, the result is Polygon.
            get
                {
                if (LineKind != LineKind.Auto)
                    {
                    return LineKind;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualLineKind;
                    }
                return LineKind.Polygon;
                }
            }

        /// <summary>
        /// Only a null Label falls back to Id; an empty Label is returned as it is.
        /// </summary>
        internal string ActualLabel
            {
            get
                {
                if (Label != null) return Label;
                return Id;
                }
            }

        /// <summary>
        /// Owner is the object which contains the given series - a SeriesCollection or ChartSeries.
        /// </summary>
        internal object Owner
            {
            get;
            set;
            }

        /// <summary>
        /// Null for the root series, whose Owner is the chart or a collection rather than a
        /// CompositeSeries.
        /// </summary>
        internal CompositeSeries OwningSeries
            {
            get { return Owner as CompositeSeries; }
            }

        /// <summary>
        /// Walks up Owner until it reaches a Chart. Every intermediate owner must be a SeriesBase,
        /// or the cast fails. Returns null when the chain ends without a Chart, for example for a
        /// series not yet added anywhere.
        /// </summary>
        internal Chart OwningChart
            {
            get
                {
                object obj = Owner;
                while (obj != null && !(obj is Chart))
                    {
                    obj = ((SeriesBase)obj).Owner;
                    }
                return obj as Chart;
                }
            }

        string xName;
        /// <summary>
        /// This value is currently used to define XValue in cases when we the
        /// X value is not calculated from the order of points (as with line or area charts).
        /// </summary>
        public string XValue
            {
            get { return xName; }
            set { xName = value; }
            }

        Binding xValueBinding;
        Binding defaultXValueBinding;

        /// <summary>
        /// XValueBinding is binding defined for the X range. This value over-writes the
        /// XValue value for charts where the X value is not defined by the series.
        /// This value is assumed to be an unchanging value.
        /// </summary>
        public Binding XValueBinding
            {
            // Resolution order: an explicitly assigned binding, then a binding built from the
            // XValue path (cached after it is first built), then the owning series, then the
            // chart. Inherited bindings are not cached and are looked up on each read. Returns
            // null if none of these applies.
            get
                {
                if (xValueBinding == null)
                    {
                    if (defaultXValueBinding == null)
                        {
                        if (this.XValue != null && this.XValue != string.Empty)
                            {
                            defaultXValueBinding = new Binding(this.XValue);
                            }
                        else
                            {
                            if (OwningSeries != null)
                                {
                                return OwningSeries.XValueBinding;
                                }
                            else if (OwningChart != null)
                                {
                                return OwningChart.XValueBinding;
                                }
                            }
                        }
                    return defaultXValueBinding;
                    }
                return xValueBinding;
                }
            set
                {
                // Assigning a binding drops the cached XValue-based binding, so it is rebuilt if
                // the explicit binding is later set back to null.
                xValueBinding = value;
                defaultXValueBinding = null;
                }
            }

        internal Mapping Mapping
            {
            get { return OwningChart.Mapping; }
            }

        /// <summary>
        /// Returns null only when every series in the chain explicitly holds null, because the
        /// property default is the "Cross" style.
        /// </summary>
        internal Style ActualMissingPointMarkerStyle
            {
            get
                {
                if (MissingPointMarkerStyle != null)
                    {
                    return MissingPointMarkerStyle;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMissingPointMarkerStyle;
                    }
                return null;
                }
            }
        // Internal methods

        internal abstract void PopulateLegendItemCollection(LegendItemCollection itemCollection);

        double maximumZValue = 0;
        internal double MaximumZValue
            {
            get { return maximumZValue; }
            set { maximumZValue = value; }
            }

        internal abstract void CreateDataPoints();

        internal abstract void RegisterXValues();
        internal abstract void RegisterYValues();

        internal abstract void ProcessMissingPoints();

        internal abstract ChartCategory GetChartCategory();
        internal abstract void BuildVisual();

        /// <summary>
        /// The element stored under "Main" in this series' visual, or null before a visual exists
        /// or if that part is not a FrameworkElement.
        /// </summary>
        internal FrameworkElement MainVisual
            {
            get
                {
                if (ObjectModelNode != null && ObjectModelNode.Visual != null)
                    {
                    return ObjectModelNode.Visual["Main"] as FrameworkElement;
                    }
                return null;
                }
            }

        #region Building Visual

        /// <summary>
        /// Returns true only after rebuilding the whole pie/doughnut visual through the root
        /// series' builder. Otherwise it returns false and builds nothing.
        /// </summary>
        bool UpdatePieDoughnutVisual()
            {
            if (OwningChart.RootSeries.Builder is CompositePieDoughnutVisualBuilder)
                {
                (OwningChart.RootSeries.Builder as CompositePieDoughnutVisualBuilder).BuildVisual();
                return true;
                }
            return false;
            }

        #endregion Building Visual

        /// <summary>
        /// Traverse the series chain collecting all overlays for use while rendering the series.
        /// </summary>
        internal OverlayCollection GetAllOverlays()
            {
            OverlayCollection collection = new OverlayCollection();
            for (int i = 0; i < this.Overlays.Count; ++i)
                {
                collection.Add(this.Overlays[i]);
                }
            if (this.OwningSeries != null)
                {
                OverlayCollection c = this.OwningSeries.GetAllOverlays();
                for (int i = 0; i < c.Count; ++i)
                    {
                    collection.Add(c[i]);
                    }
                }
            return collection;
            }

        internal abstract void UpdateVisual();

        internal abstract void PopulateBarDataPointCollection(Collection<DataPoint> collection);

        internal abstract void PopulateMainVisualNonBars(Canvas canvas);

        internal abstract void GetValueRangeInVisiblePoints(Axis valueAxis, ref double minValue, ref double maxValue);

        /// <summary>
        /// This value is used for computing merging and overlap. The first number is the
        /// X displacement for the merge group, the second is the width.
        /// </summary>
        internal double MergeX0 { get; set; }
        internal double MergeX1 { get; set; }

        /// <summary>
        /// This function is used to avoid overlaps between the bars (like the alignment of the candles'
        /// whiskers with the candles themselves).
        /// </summary>
        internal abstract int NumberOfSeriesSharingXRange();

        internal abstract void HandleMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e);

        internal abstract void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint);
        #endregion "internal parts"

        #region "public parts"

        /// <summary>
        /// DataPointAnimation specifies the way the data points are shown (if the given chart has single series, or the 
        /// way the given series collection is being displayed.
        /// </summary>
        public DataPointAnimationKind DataPointAnimation
            {
            get
                {
                return (DataPointAnimationKind)GetValue(DataPointAnimationProperty);
                }
            set
                {
                SetValue(DataPointAnimationProperty, value);
                }
            }
        public static readonly DependencyProperty DataPointAnimationProperty =
            DependencyProperty.Register("DataPointAnimation", typeof(DataPointAnimationKind),
                                        typeof(SeriesBase),
                                        new PropertyMetadata(DataPointAnimationKind.Default, OnDataPointAnimationChanged));

        static void OnDataPointAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase d = (SeriesBase)o;
            }

        /// <summary>
        /// Default defers to the owning series. The root returns Default itself when it does not
        /// set a kind.
        /// </summary>
        internal DataPointAnimationKind ActualDataPointAnimation
            {
            get
                {
                if (DataPointAnimation == DataPointAnimationKind.Default && OwningSeries != null)
                    {
                    return OwningSeries.ActualDataPointAnimation;
                    }
                return DataPointAnimation;
                }
            }

        public Animator Animator
            {
            get { return (Animator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
            }

        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(Animator), typeof(SeriesBase), new PropertyMetadata(OnAnimatorChanged));

        /// <summary>
        /// The animator targets MainVisual as it is at assignment time. If the visual is not built
        /// yet, TargetObject is null.
        /// </summary>
        static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            Animator anim = e.NewValue as Animator;
            if (anim != null)
                {
                anim.TargetObject = series.MainVisual;
                }
            }

        public bool EnableAnimation { get; set; }

        /// <summary>
        /// An assigned Animator wins; otherwise a default from the derived class is created on each
        /// read.
        /// </summary>
        public virtual Animator ActualAnimator
            {
            get
                {
                if (Animator != null) return Animator;
                return DefaultAnimator();
                }
            }

        public abstract Animator DefaultAnimator();
        /// <summary>
        /// Does nothing when animation is disabled or when no animator resolves (DefaultAnimator
        /// may return null).
        /// </summary>
        public void Animate(TimeSpan duration)
            {
            if (!EnableAnimation) return;
            Animator anim = ActualAnimator;
            if (anim != null) anim.Animate(duration);
            }

        /// <summary>
        /// A locally set MarkerVisible wins, even when false. Otherwise, a non-null MarkerStyle on
        /// this series alone makes markers visible. After that the owning series decides, and the
        /// root defaults to false.
        /// </summary>
        internal bool ActualMarkerVisible
            {
            get
                {
                if (Utils.IsSet(MarkerVisibleProperty, this))
                    {
                    return MarkerVisible;
                    }
                if (MarkerStyle != null) return true;
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerVisible;
                    }
                return false;
                }
            }

        internal double ActualMarkerSize
            {
            // A locally set size wins, then the owning series; the root falls back to the default
            // of 11.
            get
                {
                if (Utils.IsSet(MarkerSizeProperty, this))
                    {
                    return MarkerSize;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerSize;
                    }
                return MarkerSize;
                }
            }

        /// <summary>
        /// MarkerStyle, then the owning series, then the per-instance "Circle" style.
        /// </summary>
        internal Style ActualMarkerStyle
            {
            get
                {
                if (MarkerStyle != null)
                    {
                    return MarkerStyle;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerStyle;
                    }
                return defaultMarkerStyle;
                }
            }

        /// <summary>
        /// The registered default of MarkerStrokeThickness is 0. When nothing in the chain sets it,
        /// 1 is used.
        /// </summary>
        internal double ActualMarkerStrokeThickness
            {
            get
                {
                if (Utils.IsSet(MarkerStrokeThicknessProperty, this))
                    {
                    return MarkerStrokeThickness;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerStrokeThickness;
                    }
                return 1;
                }
            }

        internal virtual Brush DefaultMarkerFill
            {
            get { return null; }
            }

        /// <summary>
        /// MarkerStroke, then the owning series, then Marker.DefaultMarkerStroke.
        /// </summary>
        internal virtual Brush ActualMarkerStroke
            {
            get
                {
                if (MarkerStroke != null)
                    {
                    return MarkerStroke;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerStroke;
                    }
                return Marker.DefaultMarkerStroke;
                }
            }

        /// <summary>
        /// Returns null when no series in the chain sets MarkerFill.
        /// </summary>
        internal virtual Brush ActualMarkerFill
            {
            get
                {
                if (MarkerFill != null)
                    {
                    return MarkerFill;
                    }
                if (OwningSeries != null)
                    {
                    return OwningSeries.ActualMarkerFill;
                    }
                return null;
                }
            }

        public static readonly DependencyProperty MissingPointHandlerProperty =
            DependencyProperty.Register("MissingPointHandler", typeof(MissingPointHandler), typeof(SeriesBase),
            new PropertyMetadata(OnMissingPointHandlerChanged));

        /// <summary>
        /// The value of MissingPointHandler specifies the delegate which gets called every time the series
        /// point does not have the proper value and application code cannot predetermine the proper value.
        /// </summary>
        public MissingPointHandler MissingPointHandler
            {
            get { return (MissingPointHandler)GetValue(MissingPointHandlerProperty); }
            set { SetValue(MissingPointHandlerProperty, value); }
            }
        static void OnMissingPointHandlerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MissingPointChartKindProperty =
            DependencyProperty.Register("MissingPointChartKind", typeof(ChartKind), typeof(SeriesBase),
            new PropertyMetadata(ChartKind.Marker, OnMissingPointChartKindChanged));

        /// <summary>
        /// MissingPointChartKind specifies how the data point has to be displayed when the value is missing.
        /// It also specifies the chart kind for a data point when the value for the data point is missing.
        /// The Default value of MissingPointChartKind is ChartKind.Marker
        /// </summary>
        public ChartKind MissingPointChartKind
            {
            get { return (ChartKind)GetValue(MissingPointChartKindProperty); }
            set { SetValue(MissingPointChartKindProperty, value); }
            }
        static void OnMissingPointChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        /// <summary>
        /// The default "Cross" style is created once, in static metadata, and is shared by every
        /// series that does not set its own.
        /// </summary>
        public static readonly DependencyProperty MissingPointMarkerStyleProperty =
            DependencyProperty.Register("MissingPointMarkerStyle", typeof(Style), typeof(SeriesBase),
            new PropertyMetadata(new MarkerStyleConverter().ConvertFrom("Cross") as Style, OnMissingPointMarkerStyleChanged));

        /// <summary>
        /// MissingPointMarkerStyle can be set at the chart level and at the series level - it is then inherited
        /// by all child series.
        /// </summary>
        [TypeConverter(typeof(MarkerStyleConverter))]
        public Style MissingPointMarkerStyle
            {
            get { return (Style)GetValue(MissingPointMarkerStyleProperty); }
            set { SetValue(MissingPointMarkerStyleProperty, value); }
            }
        static void OnMissingPointMarkerStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof(Thickness), typeof(SeriesBase),
            new PropertyMetadata(OnPaddingChanged));

        /// <summary>
        /// Padding varies for every type of series displayed in the control. The value of padding is in data
        /// coordinate system. So if one sets the padding of 5, the 3D graph will have a margin of 5 in all the
        /// three directions.
        /// </summary>
        public Thickness Padding
            {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
            }
        static void OnPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty RelativePointSpaceProperty =
            DependencyProperty.Register("RelativePointSpace", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(0.2, OnRelativePointSpaceChanged));

        /// <summary>
        /// Default value is set as 0.2.
        /// RelativePointSpace indicates the percentage of space unoccupied at the back end of the bar chart. It
        /// varies from 0% to 100%.
        /// </summary>
        public double RelativePointSpace
            {
            get { return (double)GetValue(RelativePointSpaceProperty); }
            set { SetValue(RelativePointSpaceProperty, value); }
            }
        static void OnRelativePointSpaceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(SeriesBase),
            new PropertyMetadata(OnFillChanged));

        /// <summary>
        /// A Fill with which all the DataPoints of the series will be rendered.
        /// </summary>
        public Brush Fill
            {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
            }
        static void OnFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }


        public ChartKind ChartKind
            {
            get { return (ChartKind)GetValue(ChartKindProperty); }
            set { SetValue(ChartKindProperty, value); }
            }
        static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            if (series.OwningChart != null)
                {
                // Logs the change and then the ChartKind of the whole series tree from the root.
                series.OwningChart.Trace(series.Id + ".ChartKind = " + e.NewValue.ToString() + ", OldValue = " + e.OldValue);
                DumpSeries(series.OwningChart.RootSeries, "  ");
                }
            // Changing the kind only rebuilds data points once the chart has reached
            // VisualInitialized. Before that, the normal build picks up the new kind. The rebuild
            // is chart-wide, not limited to this series.
            if (series.OwningChart != null && series.OwningChart.ChartState >= ChartState.VisualInitialized)
                {
                series.OwningChart.CreateDataPoints();
                }
            }

        static void DumpSeries(SeriesBase s, string indent)
            {
            Chart chart = s.OwningChart;
            chart.Trace(indent + s.Id + ".ChartKind = " + s.ChartKind);

            CompositeSeries composite = s as CompositeSeries;
            if (composite != null)
                {
                foreach (SeriesBase child in composite.SubSeries)
                    {
                    DumpSeries(child, indent + "  ");
                    }
                }
            }


        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(SeriesBase),
            new PropertyMetadata(OnLineKindChanged));

        public LineKind LineKind
            {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
            }
        static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            // Only this series' visual is refreshed, and only once it belongs to a chart.
            if (series.OwningChart != null)
                {
                series.UpdateVisual();
                }
            }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(SeriesBase),
            new PropertyMetadata(OnLabelChanged));

        public string Label
            {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
            }
        static void OnLabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty DataPointAnnotationTemplateProperty =
            DependencyProperty.Register("DataPointAnnotationTemplate", typeof(DataTemplate), typeof(SeriesBase),
            new PropertyMetadata(OnDataPointAnnotationTemplateChanged));

        public DataTemplate DataPointAnnotationTemplate
            {
            get { return (DataTemplate)GetValue(DataPointAnnotationTemplateProperty); }
            set { SetValue(DataPointAnnotationTemplateProperty, value); }
            }
        static void OnDataPointAnnotationTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty DataPointRectangleTemplateProperty =
            DependencyProperty.Register("DataPointRectangleTemplate", typeof(DataTemplate), typeof(SeriesBase),
            new PropertyMetadata(OnDataPointRectangleTemplateChanged));

        public DataTemplate DataPointRectangleTemplate
            {
            get { return (DataTemplate)GetValue(DataPointRectangleTemplateProperty); }
            set { SetValue(DataPointRectangleTemplateProperty, value); }
            }
        static void OnDataPointRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        internal DataTemplate ActualDataPointRectangleTemplate
            {
            // Unlike the annotation template, owning series are skipped: this series' template is
            // used, otherwise the chart's "DataPointRectangle" entry.
            get
                {
                if (DataPointRectangleTemplate != null) return DataPointRectangleTemplate;
                return OwningChart.DefaultDataTemplates["DataPointRectangle"] as DataTemplate;
                }
            }

        public static readonly DependencyProperty TextureProperty =
            DependencyProperty.Register("Texture", typeof(TextureKind), typeof(SeriesBase),
            new PropertyMetadata(TextureKind.None, OnTextureChanged));

        /// <summary>
        /// Setting the texture to a value different from None will mean that there will be a new
        /// Overlay appended to the chart. The overlay is taken from the list of overlays and
        /// it is by default set to a Shine Overlay. Overlays can be individually defined in Chart and
        /// CompositeSeries.
        /// </summary>
        public TextureKind Texture
            {
            get { return (TextureKind)GetValue(TextureProperty); }
            set { SetValue(TextureProperty, value); }
            }
        /// <summary>
        /// Each change appends the converted overlay to Overlays. Overlays added by earlier Texture
        /// values stay in the collection. A converter result that is not an Overlay adds nothing.
        /// </summary>
        static void OnTextureChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            OverlayTypeConverter c = new OverlayTypeConverter();
            Overlay overlay = c.ConvertFrom(e.NewValue) as Overlay;
            if (overlay != null)
                {
                series.Overlays.Add(overlay);
                }
            }
        public OverlayCollection Overlays
            {
            get;
            set;
            }

        public static readonly DependencyProperty MarkerStyleProperty =
            DependencyProperty.Register("MarkerStyle", typeof(Style), typeof(SeriesBase),
            new PropertyMetadata(OnMarkerStyleChanged));

        /// <summary>
        /// If the MarkerStyle is set to a value different than the default style -the marker is making it's first
        /// appearance on the chart if it has not been shown before and setting it to null removes the marker similar
        /// to it being invisible. And also setting the markerStyle to element that is derived from type style that is
        /// defined from Chart.ThemeResource.MarkerStyles.
        /// </summary>
        [TypeConverter(typeof(MarkerStyleConverter))]
        public Style MarkerStyle
            {
            get { return (Style)GetValue(MarkerStyleProperty); }
            set { SetValue(MarkerStyleProperty, value); }
            }
        static void OnMarkerStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MarkerSizeProperty =
            DependencyProperty.Register("MarkerSize", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(11d, OnMarkerSizeChanged));

        /// <summary>
        /// MarkerSize gives the value of the size a marker should be drawn. For type = ChartKind.Square, the value 
        /// specified is the width and height of each marker in screen coordinates. For type = ChartKind.Triangle 
        /// and ChartKind.Diamond, the value specified is the distance from the center to the edges of the markers in
        /// screen coordinates. For type = ChartKind.Circle Width and Height are considered to be equal and the
        /// value specified is the radius of each marker in screen coordinates. For type = ChartKind.Cross, the
        /// value specified is the distance from the center to the edges of the markers in screen coordinates.
        /// </summary>
        public double MarkerSize
            {
            get { return (double)GetValue(MarkerSizeProperty); }
            set { SetValue(MarkerSizeProperty, value); }
            }
        static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MarkerStrokeProperty =
            DependencyProperty.Register("MarkerStroke", typeof(Brush), typeof(SeriesBase),
            new PropertyMetadata(OnMarkerStrokeChanged));

        /// <summary>
        /// MarkerStroke is a property that is used to get/set the color of the Marker object. 
        /// </summary>
        public Brush MarkerStroke
            {
            get { return (Brush)GetValue(MarkerStrokeProperty); }
            set { SetValue(MarkerStrokeProperty, value); }
            }
        static void OnMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MarkerStrokeThicknessProperty =
            DependencyProperty.Register("MarkerStrokeThickness", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(OnMarkerStrokeThicknessChanged));

        /// <summary>
        /// MarkerStrokeThickness is a property that is used to get/set the value of StrokeThickness of the Marker object. 
        /// </summary>
        public double MarkerStrokeThickness
            {
            get { return (double)GetValue(MarkerStrokeThicknessProperty); }
            set { SetValue(MarkerStrokeThicknessProperty, value); }
            }
        static void OnMarkerStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MarkerFillProperty =
            DependencyProperty.Register("MarkerFill", typeof(Brush), typeof(SeriesBase),
            new PropertyMetadata(OnMarkerFillChanged));

        /// <summary>
        /// MarkerFill is a property that is used to get/set the color of the fill of marker object. 
        /// </summary>
        public Brush MarkerFill
            {
            get { return (Brush)GetValue(MarkerFillProperty); }
            set { SetValue(MarkerFillProperty, value); }
            }
        static void OnMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            // Marker settings are resolved through owning series, so a change can affect sub
            // series too; the whole chart visual is refreshed.
            if (series.OwningChart != null)
                {
                series.OwningChart.UpdateVisual();
                }
            }

        public static readonly DependencyProperty MarkerVisibleProperty =
            DependencyProperty.Register("MarkerVisible", typeof(bool), typeof(SeriesBase),
            new PropertyMetadata(false, OnMarkerVisibleChanged));

        /// <summary>
        /// MarkerVisible specifies whether and the points of the given series Collection need to be displayed with
        /// markers or not. The Default value is false.
        /// </summary>
        public bool MarkerVisible
            {
            get { return (bool)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
            }
        static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            // As with MarkerFill, the whole chart is refreshed, because ActualMarkerVisible is
            // inherited by sub series.
            if (series.OwningChart != null)
                {
                series.OwningChart.UpdateVisual();
                }
            }

        public static readonly DependencyProperty ScalingTypeProperty =
            DependencyProperty.Register("ScalingType", typeof(ComponentArt.Silverlight.Visualization.Charting.ScalingType), typeof(SeriesBase),
            new PropertyMetadata(ComponentArt.Silverlight.Visualization.Charting.ScalingType.ScaleByArea, OnScalingTypeChanged));

        /// <summary>
        /// ScalingType specifies how the bubbles will be scaled when they are displayed smaller than 
        /// their maximum bubble size. There are 3 ScalingTypes, ScaleByArea by default.
        /// </summary>
        public ScalingType ScalingType
            {
            get { return (ScalingType)GetValue(ScalingTypeProperty); }
            set { SetValue(ScalingTypeProperty, value); }
            }
        static void OnScalingTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty MaximumBubbleSizeProperty =
            DependencyProperty.Register("MaximumBubbleSize", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(7500.0, OnMaximumBubbleSizeChanged));

        /// <summary>
        /// MaximumBubbleSize specifies the maximum area a bubble in the Bubble Series can have. 
        /// </summary>
        public double MaximumBubbleSize
            {
            get
                {
                // When not set locally and a Mapping exists, the maximum is derived from the
                // mapping size according to ScalingType. For a 500 x 300 mapping: ScaleByArea
                // gives 500 * 300 / 25 = 6000, ScaleByWidth gives 100, and ScaleByHeight gives 60.
                // Any other ScalingType falls through to the stored value (7500 by default).
                if (ReadLocalValue(MaximumBubbleSizeProperty) == DependencyProperty.UnsetValue && Mapping != null)
                    {
                    if (ScalingType == ScalingType.ScaleByArea)
                        {
                        return Mapping.Width * Mapping.Height / 25;
                        }
                    if (ScalingType == ScalingType.ScaleByWidth)
                        {
                        return Mapping.Width / 5;
                        }
                    if (ScalingType == ScalingType.ScaleByHeight)
                        {
                        return Mapping.Height / 5;
                        }
                    }
                return (double)GetValue(MaximumBubbleSizeProperty);
                }
            set { SetValue(MaximumBubbleSizeProperty, value); }
            }
        static void OnMaximumBubbleSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty BubbleSizingFactorProperty =
            DependencyProperty.Register("BubbleSizingFactor", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(1.0, OnBubbleSizingFactorChanged));

        /// <summary>
        /// Specifies the factor with which to scale down from the maximum bubble size that one specifies
        /// using <see cref="Series.MaximumBubbleSize">MaximumBubbleSize</see> property of the Series.
        /// </summary>
        public double BubbleSizingFactor
            {
            get
                {
                // When not set locally, the factor maps the largest Z value onto
                // MaximumBubbleSize. Example: 6000 / 120 = 50. The 1E-7 floor keeps a
                // MaximumZValue of 0 (or a negative one) from dividing by zero, at the cost of a
                // very large factor.
                if (ReadLocalValue(BubbleSizingFactorProperty) == DependencyProperty.UnsetValue)
                    {
                    return MaximumBubbleSize / Math.Max(MaximumZValue, 1E-7);
                    }
                return (double)GetValue(BubbleSizingFactorProperty);
                }
            set { SetValue(BubbleSizingFactorProperty, value); }
            }
        static void OnBubbleSizingFactorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(SeriesBase),
            new PropertyMetadata(OnStrokeChanged));

        /// <summary>
        /// A Stroke with which to make the boundary of the DataPoints associated with the series.
        /// </summary>
        public Brush Stroke
            {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
            }
        static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(0.0, OnStrokeThicknessChanged));

        /// <summary>
        /// StrokeThickness specifies how BorderThick the Series border should be when it is rendered.
        /// This does not apply to markers , use MarkerthicknessInstead
        /// </summary>
        public double StrokeThickness
            {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
            }
        static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        /// <summary>
        /// True only when StrokeThickness has been set on this series (per Utils.IsSet).
        /// </summary>
        internal bool StrokeThicknessKnown
            {
            get
                {
                return Utils.IsSet(StrokeThicknessProperty, this);
                }
            }

        public static readonly DependencyProperty EnableDataPointPopupProperty =
            DependencyProperty.Register("EnableDataPointPopup", typeof(bool), typeof(SeriesBase),
            new PropertyMetadata(OnEnableDataPointPopupChanged));

        /// <summary>
        /// PropertyChangedCallback fires only when the value actually changes. So
        /// popupVisibilitySet becomes true on the first real change and never resets afterwards.
        /// </summary>
        static void OnEnableDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            series.popupVisibilitySet = true;
            }
        bool popupVisibilitySet = false;

        /// <summary>
        /// DataPointPopup defines the series-level properties for showing popup for data points in the series.
        /// By specifying the EnableDataPopup property, we can enable the popup, show popup annotation for the
        /// popup, and use popup text which is specified in a different place in the object model (for example
        /// might be the value of $mydata.description); or optional delegate which  is used to format the text
        /// for the given popup.
        /// </summary>
        public bool EnableDataPointPopup
            {
            get { return (bool)GetValue(EnableDataPointPopupProperty); }
            set { SetValue(EnableDataPointPopupProperty, value); }
            }

        public static readonly DependencyProperty DataPointPopupProperty =
            DependencyProperty.Register("DataPointPopup", typeof(DataPointPopup), typeof(SeriesBase),
            new PropertyMetadata(OnDataPointPopupChanged));

        /// <summary>
        /// DataPointPopup defines the series-level properties for showing popup for data points in the series.
        /// By specifying the EnableDataPopup property, we can enable the popup, show popup annotation for the
        /// popup, and use popup text which is specified in a different place in the object model (for example
        /// might be the value of $mydata.description); or optional delegate which  is used to format the text
        /// for the given popup.
        /// </summary>
        public DataPointPopup DataPointPopup
            {
            get { return (DataPointPopup)GetValue(DataPointPopupProperty); }
            set { SetValue(DataPointPopupProperty, value); }
            }
        static void OnDataPointPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty ValueFormattingStringProperty =
            DependencyProperty.Register("ValueFormattingString", typeof(string), typeof(SeriesBase),
            new PropertyMetadata(OnValueFormattingStringChanged));

        /// <summary>
        /// ValueFormattingString specifies the string format to apply to the values of the data
        /// points when they are displayed on the graph.
        /// </summary>
        public string ValueFormattingString
            {
            get { return (string)GetValue(ValueFormattingStringProperty); }
            set { SetValue(ValueFormattingStringProperty, value); }
            }
        static void OnValueFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty PieThicknessProperty =
           DependencyProperty.Register("PieThickness", typeof(double), typeof(SeriesBase),
            new PropertyMetadata(OnPieThicknessChanged));


        public double PieThickness
            {
            get { return (double)GetValue(PieThicknessProperty); }
            set { SetValue(PieThicknessProperty, value); }
            }
        static void OnPieThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(SeriesBase),
            new PropertyMetadata(false, OnSelectedChanged));

        /// <summary>
        /// Selected property becomes true when the series is either set as Selected property or when the 
        /// mouse is clicked once on the given series (if the EnableSelection property is set to true).
        /// if the series has its own color palette specified, otherwise it is ignored.
        /// </summary>
        public bool Selected
            {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
            }
        static void OnSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            // Only this series' visual is refreshed, and only once it belongs to a chart.
            if (series.OwningChart != null)
                {
                series.UpdateVisual();
                }
            }

        public readonly static DependencyProperty SelectionVisualHintProperty =
            DependencyProperty.Register("SelectionVisualHint", typeof(SelectionVisualHint), typeof(SeriesBase),
            new PropertyMetadata(SelectionVisualHint.DashedLine, OnSelectionVisualHintChanged));

        public SelectionVisualHint SelectionVisualHint
            {
            get { return (SelectionVisualHint)GetValue(SelectionVisualHintProperty); }
            set { SetValue(SelectionVisualHintProperty, value); }
            }

        static void OnSelectionVisualHintChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
            SeriesBase series = (SeriesBase)o;
            // Only this series' visual is refreshed, and only once it belongs to a chart.
            if (series.OwningChart != null)
                {
                series.UpdateVisual();
                }
            }

        /// <summary>
        /// A value set on this series wins; otherwise the owning series decides, and the root uses
        /// its own value (DashedLine by default).
        /// </summary>
        internal SelectionVisualHint ActualSelectionVisualHint
            {
            get
                {
                if (Utils.IsSet(SelectionVisualHintProperty, this) || OwningSeries == null)
                    {
                    return SelectionVisualHint;
                    }
                else
                    {
                    return OwningSeries.ActualSelectionVisualHint;
                    }
                }
            }
        /// <summary>
        /// Determines if a datapoin in the series becomes Selected when user clicks on the Mouse.
        /// </summary>
        public bool EnableDataPointSelectionOnMouseClick
            {
            get;
            set;
            }

        /// <summary>
        /// Determines if a series becomes Selected when user clicks on the Mouse.
        /// In case this value is true and <see cref="Series.EnableDataPointSelectionOnMouseClick">EnableDataPointSelectionOnMouseClick</see>
        /// is also true, then series contained data point are also selected,
        /// </summary>
        public bool EnableSeriesSelectionOnMouseClick
            {
            get;
            set;
            }

        /// <summary>
        /// A true anywhere up the owner chain enables it; a false on a sub series cannot turn off
        /// an owner's true.
        /// </summary>
        internal bool ActualEnableDataPointSelectionOnMouseClick
            {
            get
                {
                if (this.EnableDataPointSelectionOnMouseClick)
                    return true;
                if (this.OwningSeries == null)
                    return false;
                return this.OwningSeries.ActualEnableDataPointSelectionOnMouseClick;
                }
            }

        /// <summary>
        /// A true anywhere up the owner chain enables it; a false on a sub series cannot turn off
        /// an owner's true.
        /// </summary>
        internal bool ActualEnableSeriesSelectionOnMouseClick
            {
            get
                {
                if (this.EnableSeriesSelectionOnMouseClick)
                    return true;
                if (this.OwningSeries == null)
                    return false;
                return this.OwningSeries.ActualEnableSeriesSelectionOnMouseClick;
                }
            }

        public virtual void SelectAllPoints(bool select)
            {
            }

        /// <summary>
        /// Basically the Default of ChartKind is Block which means that the default graph that will be drawn will
        /// series in the control.
        /// </summary>
        protected static ChartKind defaultChartKind = ChartKind.Block;

        public static readonly DependencyProperty ChartKindProperty =
            DependencyProperty.Register("ChartKind", typeof(ChartKind), typeof(SeriesBase),
            new PropertyMetadata(defaultChartKind, OnChartKindChanged));

        #endregion "public parts"
        }
    }
