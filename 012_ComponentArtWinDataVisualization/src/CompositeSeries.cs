/*
 * Groups several series under one node and drives them as a unit. Every chart pass is passed down
 * recursively to SubSeries, which may themselves be composites: data preprocessing, Y range
 * computation, visual building, hit testing, legend population and selection. Stacking is computed
 * in ProcessSeriesComposition, which chains data points that share an x slot into per-slot
 * positive and negative stacks and records running totals in each series' minYValues and
 * maxYValues. Palette indices and colour counts come from walking the subseries tree depth-first,
 * honouring ContinuousPalette at each level. Data preprocessing must run
 * InitializeDataSourcePreprocessing, then PreprocessDataSourceItems, then
 * FinishDataSourcePreprocessing. RestoreDynamicParents later puts dynamic parents back in place of
 * the children generated from them.
 */
using System;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Charting {
    /**
     * A CompositeSeries is a container for composing other Series objects together.
     * @ingroup ChartCoreSeries
     */
    [System.Windows.Markup.ContentProperty("SubSeries")]
    public class CompositeSeries : SeriesBase, IXYMainChartAreaMember, ComponentArt.Win.DataVisualization.CalcEngine.IPropertyProvider {

        /// <summary>
        /// Cached copy of SubSeries in which simple series are reordered by kind.
        /// SeriesInRenderingOrder builds it lazily, and SubSeries_CollectionChanged resets it to
        /// null on every change.
        /// </summary>
        private SeriesBase[] seriesInRenderingOrder;
        /// <summary>
        /// Handed out by MainVisual, as the two canvases below are by ShadowVisual and
        /// AnnotationVisual.
        /// </summary>
        private System.Windows.Controls.Canvas mainCanvas;

        private System.Windows.Controls.Canvas shadowCanvas;

        private System.Windows.Controls.Canvas annotationCanvas;

        /**
         * Initializes a new instance of the CompositeSeries class.
         * @param none
         */
        public CompositeSeries() {
            // The handler is attached here so that every series added later gets this composite as
            // Owner and has its object-model node linked under SubSeries.
            SubSeries = new SeriesCollection();
            SubSeries.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SubSeries_CollectionChanged);
            RelativePointSpace = 0.05;
            subSeriesAnimationTimings = new System.Collections.ObjectModel.ObservableCollection<AnimationTiming>();
            // Seeds the internal kind from the dependency property's default value, because
            // OnCompositionKindChanged runs only when the value actually changes.
            InternalCompositionKind = this.CompositionKind;
        }

        /// <summary>
        /// Copy of CompositionKind that only OnCompositionKindChanged writes; until the property is
        /// first changed it holds default(CompositionKind).
        /// </summary>
        internal CompositionKind ShadowCompositionKind {
            get;
            private set;
        }

        /// <summary>
        /// Field mirror of ContinuousPalette, kept in step by OnContinuousPaletteChanged;
        /// PaletteIndex and GetNumberOfColors read this field, not the dependency property. Both
        /// start as true.
        /// </summary>
        internal bool ContinuousPaletteShadow = true;

        #region ContinuousPalette

        /**
         * @defgroup ChartCoreSeries	ComponentArt.Win.DataVisualization.Charting.CompositeSeries
         * Contains the class that allows a specified series to compose distinct series together.
         * <br>CompositeSeries are specifically useful in grouped or stacked charts where legending information could become unclear depending on how each values are represented.
         * @remarks
         * <p>Lets group Series together</p>
         * 
         * The CompositeSeries element allows to build composite charts from simple series in the following sense:
         * multiple Series can be combined as SubSeries in a CompositeSeries.
         * 
         * 
         * Can have nested CompositeSeries elements.
         * 
         * Recursive logic. Recursion carries through all the chart logic including, obviously, Visual building, point picking,
         * data computations and tooltip descriptors.
         * 
         * By default (inherited from Series) CompositeSeries are not visible (Expect possible characteristics like Lines, Interior and Bars, etc, as being null)
         * until subseries are added.
         * **/

        /// <summary>
        /// Identifies the ContinuousPalette dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ContinuousPaletteProperty =
            System.Windows.DependencyProperty.Register("ContinuousPalette", typeof(bool), typeof(CompositeSeries),
                new System.Windows.PropertyMetadata(true, OnContinuousPaletteChanged));

        /// <summary>
        /// This property defines the behavior of coloring of sub-series inside the Composite series.
        /// Normally, when the ContinuousPalette property is set to "true" - each Sub-series receives
        /// a unique color, regardless of whether this Sub-series is a simple one or a result of a
        /// another composition.
        /// In the "false" situation - colors of all sub-compositions can start from the same palette
        /// entry.
        /// </summary>
        public bool ContinuousPalette {
            get { return (bool)GetValue(ContinuousPaletteProperty); }
            set { SetValue(ContinuousPaletteProperty, value); }
        }
        /**
         * The ContinuousPalette property determines whether Subseries composing a given CompositeSeries should share a common continuous color palette or whether each Subseries should revert to a brand new color palette of its own.
        */
        private static void OnContinuousPaletteChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e) {
            CompositeSeries obj = (CompositeSeries) o;
            // Only the mirror field is updated here; no palette refresh or visual invalidation is
            // triggered.
            obj.ContinuousPaletteShadow = (bool) e.NewValue;

        }
        #endregion
        #region CompositionKind

        /// <summary>
        /// Identifies the CompositionKind dependency property.
        /// </summary>
        /// <remarks> 
        /// <p2>CompositionKindProperty can be set to the following values:</p2>
        ///	- <b>CompositionKind.Stacked</b>: Each Subseries is stacked on top of the previous Subseries.
        ///	- <b>CompositionKind.Stacked100</b>: Actual values of each subseries are converted to a percentage of the running total at all ordinal data points, such that the sum of all Subseries equals 100%, and drawn as if the chart is stacked.
        ///	- <b>CompositionKind.OverLap</b>: Each Subseries is drawn at the same origin, active only if the CompositeSeries is of two Subseries.
        ///	- <b>CompositionKind.SideBySide</b>: Each Subseries is drawn side by side.
        ///	
        /// </remarks>
        public static readonly System.Windows.DependencyProperty CompositionKindProperty =
            System.Windows.DependencyProperty.Register("CompositionKind", typeof(CompositionKind), typeof(CompositeSeries),
                new System.Windows.PropertyMetadata(CompositionKind.SideBySide, OnCompositionKindChanged));

        /**
         * GETTER & SETTER
         * @return A structure that represents the display method used by a CompositeSeries.
        * @param The value assigned to a CompositeSeries that determines the display method.
         * **/
        /// <summary>
        /// Gets or sets CompositeSeries.CompositionKind.
        /// </summary>
        /// <returns>Returns the value of CompositeSeries.CompositionKind.</returns>		
        /// <param name="value">The value of CompositeSeries.CompositionKind to set.</param>
        /// <br>Supported CompositionKind values are SideBySide, Stacked, Stacked100, Pyramid, Funnel.</br>
        public CompositionKind CompositionKind {
            get { return (CompositionKind)GetValue(CompositionKindProperty); }
            set { SetValue(CompositionKindProperty, value); }
        }

        private static void OnCompositionKindChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e) {
            CompositeSeries obj = (CompositeSeries)o;
            // Stacking reads InternalCompositionKind, while Y ranges and legend order read
            // CompositionKind itself, so both copies are updated together here.
            obj.InternalCompositionKind = (CompositionKind)e.NewValue;
            obj.ShadowCompositionKind = (CompositionKind)e.NewValue;

            // A redraw is requested only when the series is already attached to a chart.
            if (obj.OwningChart != null)
                obj.OwningChart.InvalidateSeriesAndChartVisual("OnCompositionKindChanged");
        }
        #endregion

        #region SubSeries

        /**
         * SeriesName GETTER & SETTER
         * @return string Returns the name of a series.
         * **/
        /// <summary>
        /// Gets or sets the name of the series.
        /// </summary>
        /// <value>string of the series Name</value>
        public string SeriesName {
            get;
            set;
        }

        /**
         * SubSeries GETTER & SETTER
         * @return SeriesCollection The collection of the composed series.
         * @param SeriesCollection A collection containing series.
         * **/
        /// <summary>
        /// Gets or sets the collection of series composed by this CompositeSeries.
        /// </summary>
        public SeriesCollection SubSeries {
            get;
            set;
        }
        #endregion
        #region SubSeriesAnimationTimings

        private System.Collections.ObjectModel.ObservableCollection<AnimationTiming> subSeriesAnimationTimings;

        /// <summary>
        /// Gets the collection of animation timings of the sub-series.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AnimationTiming> SubSeriesAnimationTimings {
            get {
                return subSeriesAnimationTimings;
            }
        }
        CompositeSeriesAnimator impliedAnimator;

        #endregion

        #region ActualAnimator

        public override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator() {
            // Builds an animator bound to this composite and has it populate itself from the
            // subseries before it is returned.
            CompositeSeriesAnimator animator = new CompositeSeriesAnimator() { Series = this };
            animator.PopulateCompositeAnimator();
            return animator;
        }

        public override void Animate(TimeSpan duration) {
            // Rebinds the current composite animator to this series before the base animation
            // runs; an animator of any other type passes through unchanged.
            CompositeSeriesAnimator animator = (ActualAnimator as CompositeSeriesAnimator);
            if (animator != null)
                animator.Series = this;
            base.Animate(duration);
        }
        #endregion
        #region Context
        /// <value>
        /// IMainChartAreaMemberContext;
        /// </value>
        public override IMainChartAreaMemberContext Context {
            get {
                return base.Context;
            }
            set {
                // Every direct subseries receives the same context, and nested composites pass it
                // further down through this same setter.
                base.Context = value;
                foreach (SeriesBase series in SubSeries)
                    series.Context = Context;
            }
        }
        internal override void AddToVisualTree(System.Windows.Controls.Grid container) {
            // An invisible composite adds nothing, and an invisible subseries adds neither itself
            // nor its descendants.
            if (Visible) {
                container.Children.Add(this);
                foreach (SeriesBase series in SubSeries)
                    if (series.Visible)
                        series.AddToVisualTree(container);
            }
        }
        internal override void RemoveFromVisualTree(System.Windows.Controls.Grid container) {
            // Unlike adding, removal walks every subseries whatever its Visible value, so series
            // hidden after being added are still taken out.
            Utils.Detach(this);
            container.Children.Remove(this);
            foreach (SeriesBase series in SubSeries)
                series.RemoveFromVisualTree(container);

        }
        /// <summary>
        /// Kind used by ProcessSeriesComposition; it is set from CompositionKind at construction
        /// and on every change.
        /// </summary>
        internal CompositionKind InternalCompositionKind { get; set; }

        /// <summary>
        /// Follows the first child down through nested composites; for example
        /// Composite[Composite[A, B], C] yields A. Returns null when that first-child chain ends in
        /// an empty composite, even if later children exist.
        /// </summary>
        internal static Series GetFirstSeries(SeriesBase seriesBase) {
            Series s = seriesBase as Series;
            if (s != null)
                return s;

            CompositeSeries cs = seriesBase as CompositeSeries;
            if (cs.SubSeries.Count > 0)
                return GetFirstSeries(cs.SubSeries[0]);

            return null;
        }
        internal override void DetachDataSources() {
            base.DetachDataSources();
            foreach (SeriesBase series in SubSeries)
                series.DetachDataSources();
        }

        /// <summary>
        /// True as soon as any descendant needs highlighting; the walk stops at the first one.
        /// </summary>
        internal override bool NeedsDataPointHighlighting() {
            foreach (SeriesBase series in SubSeries)
                if (series.NeedsDataPointHighlighting())
                    return true;
            return false;
        }

        /// <summary>
        /// Sums what the member subseries contribute at the x coordinate. A simple series counts
        /// when ActualIsCrossSectionMember is true, whatever its Visible value; a nested composite
        /// counts only when visible. The total is recorded under this composite's Id only when Id
        /// is non-empty, and it is returned so that an owning composite adds it to its own total.
        /// </summary>
        internal override double PopulateCrossSectionAtXCoordinate(SeriesCrossSectionContext dict, object xCoordinate) {
            double total = 0;
            foreach (SeriesBase series in SubSeries) {
                bool isMember = series.Visible;
                if (series is Series)
                    isMember = (series as Series).ActualIsCrossSectionMember;
                if (isMember)
                    total += series.PopulateCrossSectionAtXCoordinate(dict, xCoordinate);
            }
            if (!string.IsNullOrEmpty(Id))
                dict.Totals.Add(Id, total);
            return total;
        }
        
        #endregion
        #region Pie specific
        internal System.Windows.Point PieCenter {
            get;
            set;
        }
        #endregion
        #region Series mutation methods

        /// <summary>
        /// Owner is not set here; SubSeries_CollectionChanged assigns it when the Add raises the
        /// collection event.
        /// </summary>
        internal virtual void AddDynamicChild(Series child) {
            SubSeries.Add(child);
        }

        internal virtual void RemoveDynamicChild(Series child) {
            // Owner is cleared explicitly because the collection handler reacts only to additions,
            // not removals.
            child.Owner = null;
            SubSeries.Remove(child);
        }
        #endregion
        #region Y axis and axis mapping

        /// <summary>
        /// The composite's own independent axis is added first, then each subseries' axes,
        /// recursively.
        /// </summary>
        internal override void AddIndependentYAxis(AxisCollection collection) {
            base.AddIndependentYAxis(collection);
            foreach (SeriesBase series in SubSeries)
                series.AddIndependentYAxis(collection);
        }

        internal override void InvalidateBinding() {
            // Marks this composite and, recursively, every descendant as needing rebinding.
            BindingInvalid = true;
            foreach (SeriesBase series in SubSeries)
                series.InvalidateBinding();
        }
        #endregion
        #region Composition algorithmic methods for preprocessing data source items
        /// <summary>
        /// Flattens the tree depth-first into its leaf series in SubSeries order; for example [A,
        /// Composite[B, C], D] gives A, B, C, D.
        /// </summary>
        internal System.Collections.ObjectModel.Collection<Series> GetSimpleSubSeries() {
            System.Collections.ObjectModel.Collection<Series> collection = new System.Collections.ObjectModel.Collection<Series>();

            PopulateSimpleSubSeriesCollection(collection);
            return collection;
        }
        private void PopulateSimpleSubSeriesCollection(System.Collections.ObjectModel.Collection<Series> collection) {
            foreach (SeriesBase series in SubSeries) {
                CompositeSeries subComposition = series as CompositeSeries;
                if (subComposition != null)
                    subComposition.PopulateSimpleSubSeriesCollection(collection);
                else
                    collection.Add(series as Series);
            }
        }
        /// <summary>
        /// Requires OwningChart, since every phase is traced through it. The three phases run in
        /// this order, and each one covers the whole subtree before the next begins.
        /// </summary>
        internal void PreprocessDataSource() {
            OwningChart.Trace("Composite series " + Id + " begins ");

            InitializeDataSourcePreprocessing();
            OwningChart.Trace("   InitializeDataSourcePreprocessing completed");
            PreprocessDataSourceItems();
            OwningChart.Trace("   PreprocessDataSourceItems completed");
            FinishDataSourcePreprocessing();
            OwningChart.Trace("   FinishDataSourcePreprocessing completed");

        }

        /// <summary>
        /// The base implementation only forwards to nested composites; derived composites hook
        /// their own grouping into this virtual method.
        /// </summary>
        internal virtual void CreateGroupSeries() {
            foreach (SeriesBase series in SubSeries) {
                CompositeSeries cs = series as CompositeSeries;
                if (cs != null)
                    cs.CreateGroupSeries();
            }
        }
        internal override void InitializeDataSourcePreprocessing() {
            base.InitializeDataSourcePreprocessing();
            // SubSeries is copied first because the loop below adds and removes members, and that
            // would invalidate enumeration of the live collection.
            SeriesCollection myOriginalSubSeries = new SeriesCollection();
            foreach (SeriesBase series in SubSeries)
                myOriginalSubSeries.Add(series);
            foreach (SeriesBase series in myOriginalSubSeries) {
                Series s = series as Series;
                // A dynamic child is replaced by its DynamicParent, and the parent is appended
                // once at the end even when several of its children are present. For example [A,
                // c1, c2] with parent P becomes [A, P].
                if (s != null && s.DynamicParent != null) {
                    if (!SubSeries.Contains(s.DynamicParent))
                        SubSeries.Add(s.DynamicParent);
                    SubSeries.Remove(s);
                }
            }
            // Indexed loop over the rebuilt collection, so that parents brought in above are
            // initialized as well.
            for (int i = 0; i < SubSeries.Count; i++)
                SubSeries[i].InitializeDataSourcePreprocessing();
        }
        internal override void PreprocessDataSourceItems() {
            base.PreprocessDataSourceItems();
            foreach (SeriesBase s in SubSeries)
                s.PreprocessDataSourceItems();
        }
        internal override void PreprocessInputItem(object item) {
            // An invisible composite passes nothing on, and only visible subseries are considered
            // below.
            if (!VisibleShadowProperty) return;

            SeriesCollection myOriginalSubSeries = new SeriesCollection();
            foreach (SeriesBase series in SubSeries)
                if (series.VisibleShadowProperty)
                    myOriginalSubSeries.Add(series);

            // Subseries with their own data source and dynamic children are skipped; every other
            // visible subseries receives the same item.
            foreach (SeriesBase s in myOriginalSubSeries)
                if (!s.HasDataSource)
                    if (!(s is Series && (s as Series).DynamicParent != null))
                        s.PreprocessInputItem(item);
        }
        internal override void FinishDataSourcePreprocessing() {
            // The composite's own cache scan is finished before any subseries finishes.
            if (DataSourceCasche != null)
                DataSourceCasche.FinishDataSourceScan();
            // Iterates a snapshot, so the loop is not invalidated if SubSeries changes while
            // subseries finish.
            SeriesCollection myOriginalSubSeries = new SeriesCollection();
            foreach (SeriesBase series in SubSeries)
                myOriginalSubSeries.Add(series);
            foreach (SeriesBase s in myOriginalSubSeries)
                s.FinishDataSourcePreprocessing();
        }
        /// <summary>
        /// Rebuilds SubSeries so that each dynamic child is replaced by its DynamicParent at the
        /// position of the first such child, with duplicates dropped. For example [A, c1, B, c2]
        /// with parent P becomes [A, P, B]. Nested composites are processed first, the children are
        /// detached through RemoveDynamicChild, and every simple series placed back has its
        /// DataPoints cleared.
        /// </summary>
        internal void RestoreDynamicParents() {
            System.Collections.ObjectModel.Collection<SeriesBase> processedSubSeries = new System.Collections.ObjectModel.Collection<SeriesBase>();
            System.Collections.ObjectModel.Collection<Series> removedSeries = new System.Collections.ObjectModel.Collection<Series>();
            for (int i = 0; i < SubSeries.Count; i++) {
                if (SubSeries[i] is CompositeSeries) {
                    (SubSeries[i] as CompositeSeries).RestoreDynamicParents();
                    processedSubSeries.Add(SubSeries[i]);
                }
                else {
                    Series s = SubSeries[i] as Series;
                    Series s1 = s.DynamicParent;
                    if (s1 == null)
                        processedSubSeries.Add(s);
                    else {
                        if (!processedSubSeries.Contains(s1))
                            processedSubSeries.Add(s1);
                        removedSeries.Add(s);
                    }
                }
            }
            foreach (Series child in removedSeries)
                RemoveDynamicChild(child);
            // Clearing and re-adding raise collection events, so each series is owned again by
            // this composite and the cached rendering order is dropped.
            SubSeries.Clear();
            for (int i = 0; i < processedSubSeries.Count; i++) {
                if (processedSubSeries[i] is Series)
                    (processedSubSeries[i] as Series).DataPoints.Clear();
                SubSeries.Add(processedSubSeries[i]);
            }
        }
        #endregion
        #region Y range
        internal override void ComputeYRangesAndAssignToAxisMappings(
                            out object minY, out object maxY, out object minYVisible, out object maxYVisible) {
              // All outputs stay null unless the composite is visible and its X mapping has a
              // dimension.
              minY = null;
            maxY = null;
            minYVisible = null;
            maxYVisible = null;
            if (Visible && XAxisMapping.Dimension != null) {
                XYChart chart = Chart as XYChart;
                if (chart != null)
                    XAxisMapping.Data2Logical(chart.ActualXRangeStart, 0);
                if (chart != null)
                    XAxisMapping.Data2Logical(chart.ActualXRangeEnd, 0);
                // Bounds start inverted so the first reported value wins. If no visible subseries
                // reports anything, min stays above max and the matching outputs remain null.
                double finalMinY = double.MaxValue;
                double finalMaxY = double.MinValue;
                double finalMinYVisible = double.MaxValue;
                double finalMaxYVisible = double.MinValue;
                foreach (SeriesBase series in SubSeries) {
                    if (series.Visible) {
                        object minYSeries;
                        object maxYSeries;
                        object minYSeriesVisible;
                        object maxYSeriesVisible;
                        series.ComputeYRangesAndAssignToAxisMappings(
                            out minYSeries, out maxYSeries, out minYSeriesVisible, out maxYSeriesVisible);
                        if (minYSeries != null)
                            finalMinY = Math.Min(finalMinY, Convert.ToDouble(minYSeries));
                        if (maxYSeries != null)
                            finalMaxY = Math.Max(finalMaxY, Convert.ToDouble(maxYSeries));
                        if (minYSeriesVisible != null)
                            finalMinYVisible = Math.Min(finalMinYVisible, Convert.ToDouble(minYSeriesVisible));
                        if (maxYSeriesVisible != null)
                            finalMaxYVisible = Math.Max(finalMaxYVisible, Convert.ToDouble(maxYSeriesVisible));
                    }
                }
                // Stacked100 always spans 0 to 100, whatever the subseries report.
                if (CompositionKind == CompositionKind.Stacked100) {
                    finalMinY = 0;
                    finalMaxY = 100;
                    finalMinYVisible = 0;
                    finalMaxYVisible = 100;
                }
                // The out values are filled only when TryToSetCurrentYRanges returns false, and
                // each pair only when its min does not exceed its max.
                if (!TryToSetCurrentYRanges(finalMinY, finalMaxY, finalMinYVisible, finalMaxYVisible)) {
                    if (finalMinY <= finalMaxY) {
                        minY = finalMinY;
                        maxY = finalMaxY;
                    }
                    if (finalMinYVisible <= finalMaxYVisible) {
                        minYVisible = finalMinYVisible;
                        maxYVisible = finalMaxYVisible;
                    }
                }
            }
        }
        #endregion
        #region "Stacked series algorithm"
        /// <summary>
        /// For each x slot, the point most recently stacked on the negative side (and on the
        /// positive side, below). Each new point links to the previous top through
        /// StackingDataPoint, forming a chain back down to the first series stacked.
        /// </summary>
        private DataPoint[] negTops;
        private DataPoint[] posTops;
        /// <summary>
        /// Maps an x slot key of the form "logicalMin:logicalMax" to a slot number, assigned in
        /// order of first appearance across the visible series.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> xRanges;
        /// <summary>
        /// True when each point's index equals its slot number, so the slot can be taken from the
        /// index without building a key.
        /// </summary>
        private bool canUseAccessByIndex;
        /// <summary>
        /// Nested composites stack their own members first. Here only the direct simple subseries
        /// that are visible take part, so a nested composite is never stacked onto its siblings.
        /// </summary>
        internal void ProcessSeriesComposition() {
            ResetStackingData();
            foreach (SeriesBase series in SubSeries) {
                if (series is CompositeSeries)
                    (series as CompositeSeries).ProcessSeriesComposition();
            }


            System.Collections.ObjectModel.Collection<Series> visibleSeries = new System.Collections.ObjectModel.Collection<Series>();
            for (int i = 0; i < SubSeries.Count; i++) {
                Series s = SubSeries[i] as Series;
                if (s != null && s.Visible)
                    visibleSeries.Add(s);
            }

            // Nothing to stack when no direct simple subseries is visible; the old links were
            // already cleared by ResetStackingData.
            if (visibleSeries.Count == 0)
                return;

            // For SideBySide and the other kinds, only the nested processing and the cleared links
            // remain.
            if (InternalCompositionKind == CompositionKind.Stacked || InternalCompositionKind == CompositionKind.Stacked100) {
                PrepareSeriesForStacking(visibleSeries);
                foreach (Series s in visibleSeries) {
                    int count = s.DataPoints.Count;
                    // The lists are replaced only when they are missing or too short, so a longer
                    // list from an earlier pass keeps its extra entries.
                    if (s.minYValues == null || s.minYValues.Count < count)
                        s.minYValues =
                            new System.Collections.ObjectModel.Collection<double>(new double[count].ToList<double>());
                    if (s.maxYValues == null || s.maxYValues.Count < count)
                        s.maxYValues =
                            new System.Collections.ObjectModel.Collection<double>(new double[count].ToList<double>());
                    for (int i = 0; i < count; i++) {
                        DataPoint point = s.DataPoints[i];
                        // Points without a Y value take no part and leave both lists untouched at
                        // this index.
                        if (point.Y == null)
                            continue;
                        double d = Convert.ToDouble(point.Y);
                        // A zero value goes to the positive stack. Each point writes only the list
                        // for its own sign, and the other list keeps what it held.
                        if (d < 0) {
                            // Stacked100 keeps this raw negative value; plain Stacked overwrites
                            // it below with the running sum.
                            s.minYValues[i] = d;
                            int previous = FindPreviousStackedDataPoint(point, i);
                            if (previous >= 0) {
                                // Links the point onto the slot's negative stack and makes it the
                                // new top.
                                point.StackingDataPoint = negTops[previous];
                                negTops[previous] = point;
                                if (InternalCompositionKind == CompositionKind.Stacked100) {
                                    // Points every member of the negative chain at this newest
                                    // point, as on the positive side.
                                    PoropagateTopOfTheStackPoint(point);
                                }
                                else {
                                    // Running total of the whole negative chain, this point
                                    // included. For example A = -2 and then B = -3 at one slot
                                    // give B a minYValues entry of -5, while A keeps -2.
                                    s.minYValues[i] = 0;
                                    for (DataPoint p = point; p != null; p = p.StackingDataPoint) {
                                        var v = Convert.ToDouble(p.Y);
                                        if (v < 0)
                                            s.minYValues[i] += v;
                                    }
                                }
                            }
                        }
                        else {
                            int previous = FindPreviousStackedDataPoint(point, i);
                            // For example A = 3, B = 2 and C = 4 at one slot give totals of 3, 5
                            // and 9. C's StackingDataPoint is B, and B's is A.
                            s.maxYValues[i] = d;
                            if (previous >= 0) {
                                point.StackingDataPoint = posTops[previous];
                                posTops[previous] = point;
                                if (InternalCompositionKind == CompositionKind.Stacked100) {
                                    // Points every member of the positive chain at this newest
                                    // point, so the top is always the last series stacked so far,
                                    // and each later series rewrites the whole chain.
                                    PoropagateTopOfTheStackPoint(point);
                                } else {
                                    s.maxYValues[i] = 0;
                                    for (DataPoint p = point; p != null; p = p.StackingDataPoint) {
                                        var v = Convert.ToDouble(p.Y);
                                        if (v > 0)
                                            s.maxYValues[i] += v;
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Creates the data points of each visible series and numbers every distinct x slot.
        /// canUseAccessByIndex stays true only if the i-th point of every series falls in slot i.
        /// For example, A at x1, x2 and B at x1, x2 keep it true; B with only x2 sets it false,
        /// because its point 0 falls in slot 1.
        /// </summary>
        void PrepareSeriesForStacking(System.Collections.ObjectModel.Collection<Series> visibleSeries) {
            xRanges = new System.Collections.Generic.Dictionary<string, int>();
            canUseAccessByIndex = true;
            foreach (Series s in visibleSeries) {
                s.CreateDataPoints();
                int count = s.DataPoints.Count;
                for (int i = 0; i < count; i++) {
                    double[] xr = XRange(s.DataPoints[i].X);
                    // Slots are matched by the text of both logical bounds, so two x values share
                    // a slot only when both bounds format identically.
                    string key = xr[0].ToString() + ":" + xr[1].ToString();
                    int value;
                    if (!xRanges.TryGetValue(key, out value)) {
                        value = xRanges.Count;
                        xRanges.Add(key, value);
                    }
                    if (value != i)
                        canUseAccessByIndex = false;
                }
            }
            // Fresh arrays on each pass, so every slot starts with no top.
            negTops = new DataPoint[xRanges.Count];
            posTops = new DataPoint[xRanges.Count];
        }
        /// <summary>
        /// Returns the slot number of the point's x range, not a point. When slots line up with
        /// indices, the point's own index is used directly. A point whose key
        /// PrepareSeriesForStacking did not register raises an exception.
        /// </summary>
        private int FindPreviousStackedDataPoint(DataPoint point, int pointIndex) {
            if (canUseAccessByIndex)
                return pointIndex;

            double[] xr = XRange(point.X);
            string key = xr[0].ToString() + ":" + xr[1].ToString();
            int value;
            if (xRanges.TryGetValue(key, out value))
                return value;

            throw new Exception("Unexpected exception in 'FindPreviousStackedDataPoint()'.");
        }
        /// <summary>
        /// Logical extent of an x value on the X dimension, returned as [min, max].
        /// </summary>
        private double[] XRange(object x) {
            return new double[] {
                XAxisMapping.Dimension.LogicalMin(x), 
                XAxisMapping.Dimension.LogicalMax(x) };
        }
        private bool Overlapping(double[] range1, double[] range2) {
            return Math.Max(range1[0], range2[0]) < Math.Min(range1[1], range2[1]);
        }
        /// <summary>
        /// Walks down from dataPoint through the StackingDataPoint links and points each member's
        /// TopOfDataPointStack at dataPoint.
        /// </summary>
        private void PoropagateTopOfTheStackPoint(DataPoint dataPoint) {
            for (DataPoint p = dataPoint; p != null; p = p.StackingDataPoint)
                p.TopOfDataPointStack = dataPoint;
        }
        /// <summary>
        /// Clears the stacking links on every point of the direct simple subseries. A nested
        /// composite is reset recursively only when it has more than one subseries; otherwise it is
        /// left alone.
        /// </summary>
        internal void ResetStackingData() {
            foreach (SeriesBase series in SubSeries) {
                if (series is CompositeSeries) {
                    CompositeSeries subComposition = series as CompositeSeries;
                    if (subComposition.SubSeries.Count > 1)
                        subComposition.ResetStackingData();
                    continue;
                }
                Series s = series as Series;
                int count = s.DataPoints.Count;
                for (int i = 0; i < count; i++) {
                    DataPoint dp = s.DataPoints[i];
                    dp.StackingDataPoint = null;
                    dp.TopOfDataPointStack = null;
                }
            }
        }
        #endregion
        #region Missing Points
        internal override void ProcessMissingPoints(){
            foreach (SeriesBase series in SubSeries)
                series.ProcessMissingPoints();
        }
        #endregion
        #region DataPointAnnotations
        /// <summary>
        /// The four annotation extents are the union of the subseries extents; with no subseries
        /// they stay at double.MaxValue or double.MinValue. Their setters discard the value.
        /// </summary>
        internal override double DataPointAnnotationsX0 {
            get {
                double result = double.MaxValue;
                foreach (SeriesBase series in SubSeries)
                    result = Math.Min(result, series.DataPointAnnotationsX0);
                return result;
            }
            set { }
        }
        internal override double DataPointAnnotationsX1 {
            get {
                double result = double.MinValue;
                foreach (SeriesBase series in SubSeries)
                    result = Math.Max(result, series.DataPointAnnotationsX1);
                return result;
            }
            set { }
        }
        internal override double DataPointAnnotationsY0 {
            get {
                double result = double.MaxValue;
                foreach (SeriesBase series in SubSeries)
                    result = Math.Min(result, series.DataPointAnnotationsY0);
                return result;
            }
            set { }
        }
        internal override double DataPointAnnotationsY1 {
            get {
                double result = double.MinValue;
                foreach (SeriesBase series in SubSeries)
                    result = Math.Max(result, series.DataPointAnnotationsY1);
                return result;
            }
            set { }
        }
        #endregion

        #region Logical Y Range
        /// <summary>
        /// Includes invisible subseries as well; with no subseries the minima stay double.MaxValue
        /// and the maxima double.MinValue.
        /// </summary>
        internal override void ComputeLogicalYRanges() {
            LogicalYMinValue = double.MaxValue;
            LogicalYMaxValue = double.MinValue;
            LogicalYVisibleMinValue = double.MaxValue;
            LogicalYVisibleMaxValue = double.MinValue;
            foreach (SeriesBase series in SubSeries) {
                series.ComputeLogicalYRanges();
                LogicalYMinValue = Math.Min(LogicalYMinValue, series.LogicalYMinValue);
                LogicalYMaxValue = Math.Max(LogicalYMaxValue, series.LogicalYMaxValue);
                LogicalYVisibleMinValue = Math.Min(LogicalYVisibleMinValue, series.LogicalYVisibleMinValue);
                LogicalYVisibleMaxValue = Math.Max(LogicalYVisibleMaxValue, series.LogicalYVisibleMaxValue);
            }
        }
        #endregion

        internal override void CreateDataPoints() {
            foreach (SeriesBase s in SubSeries)
                s.CreateDataPoints();
        }

        #region Visual Tree
        #region Composite Series Visual Builder
        internal CompositeSeriesVisualBuilder Builder {
            // A builder is looked up on every access rather than stored.
            get { return CompositeSeriesVisualBuilder.GetBuilder(this); }
        }
        /// <summary>
        /// When palettes are continuous and an owner exists, the index is delegated upward so
        /// numbering runs across the whole tree. For root [A, Sub[C, D], B], D gets 2 and B gets 3.
        /// If Sub has ContinuousPalette false, numbering restarts within Sub, so C gets 0 and D
        /// gets 1. A series not in the subtree gets -1.
        /// </summary>
        internal int PaletteIndex(Series s) {
            if (!ContinuousPaletteShadow || OwningSeries == null) {
                int offset = 0;
                return SeriesIndex(ref offset, s);
            }
            return OwningSeries.PaletteIndex(s);
        }

        internal override void BuildChartVisual() {
            // With no subseries no visual is built, and ObjectModelNode.Visual is left as it was.
            if (SubSeries.Count > 0)
                ObjectModelNode.Visual = Builder.BuildVisual();
        }
        internal override void UpdateChartVisual() {
            // While updates are held, the request is remembered through holdingVisualUpdate and
            // nothing is rebuilt.
            if (HoldVisualUpdate) {
                holdingVisualUpdate = true;
                return;
            }
            holdingVisualUpdate = false;

            // Replaces the elements of the existing visual in place, so BuildChartVisual must have
            // created that visual before.
            if (SubSeries != null && SubSeries.Count > 0)
                ObjectModelNode.Visual.ReplaceElements(Builder.BuildVisual());

        }
        #endregion
        internal override bool AssignedDataSource {
            get {
                // True if this composite or any descendant has a data source assigned.
                if (AssignedOwnDataSource)
                    return true;
                foreach (SeriesBase series in SubSeries)
                    if (series.AssignedDataSource)
                        return true;
                return false;
            }
        }

        internal System.Windows.FrameworkElement MainVisual { get { return mainCanvas; } }
        internal System.Windows.FrameworkElement ShadowVisual { get { return shadowCanvas; } }
        internal System.Windows.FrameworkElement AnnotationVisual { get { return annotationCanvas; } }

        #region Main visual
        /// <summary>
        /// Lazily built order used by GetActiveObjects to hit-test the series drawn last first.
        /// </summary>
        SeriesBase[] SeriesInRenderingOrder {
            get {
                if (seriesInRenderingOrder == null)
                    ComputeRenderingOrder();
                return seriesInRenderingOrder;
            }
        }

        /// <summary>
        /// Sorts each run of simple series that lies between composites by kind, by swapping;
        /// composites never move. For example [Line, Area, Comp, Bar, Area] becomes [Area, Line,
        /// Comp, Area, Bar].
        /// </summary>
        void ComputeRenderingOrder() {
            int n = SubSeries.Count;
            seriesInRenderingOrder = new SeriesBase[n];
            for (int i = 0; i < n; i++)
                seriesInRenderingOrder[i] = SubSeries[i];
            for (int i = 0; i < n - 1; i++) {
                if (SubSeries[i] is CompositeSeries)
                    continue;
                for (int j = i + 1; j < n; j++) {
                    if (SubSeries[j] is CompositeSeries)
                        break;
                    if (RenderingOrder(seriesInRenderingOrder[i] as Series) > RenderingOrder(seriesInRenderingOrder[j] as Series)) {
                        SeriesBase s = seriesInRenderingOrder[i];
                        seriesInRenderingOrder[i] = seriesInRenderingOrder[j];
                        seriesInRenderingOrder[j] = s;
                    }
                }
            }
        }
        /// <summary>
        /// Lower values are drawn earlier: areas, then bars, then lines, then all other kinds.
        /// </summary>
        int RenderingOrder(Series s) {
            if (s.IsAreaKind)
                return 1;
            if (s.IsBarKind) 
                return 2;
            if (s.IsLineKind)
                return 3;
            return 4;
        }

        internal void PopulateMainVisual(System.Windows.Controls.Canvas mainCanvas) {

            if (!Visible)
                return;


            // Pie charts skip the XY layering entirely.
            if (OwningChart is PieChart) {
                System.Windows.FrameworkElement visualPanel =
                    ObjectModelNode.Visual["Main"] as System.Windows.FrameworkElement;
                // A prebuilt Main panel replaces the per-series population; without one, only the
                // non-bar path runs.
                if (visualPanel != null) {
                    mainCanvas.Children.Add(visualPanel);
                    return;
                }

                PopulateMainVisualNonBars(mainCanvas);
                return;
            }


            // The chart's RenderSeriesInSpecifiedOrder switch chooses between plain SubSeries
            // order and the layered order.
            if (ToRenderSeriesInSpecifiedOrder) {
                PopulateXYSeriesVisualInSpecifiedOrder(mainCanvas);
                return;
            }

            PopulateXYSeriesVisualSmart(mainCanvas);
        }

        internal bool ToRenderSeriesInSpecifiedOrder {
            get { return Chart != null && Chart is XYChart && (Chart as XYChart).RenderSeriesInSpecifiedOrder; }
        }

        void PopulateXYSeriesVisualInSpecifiedOrder(System.Windows.Controls.Canvas mainCanvas) {
            for (int i = 0; i < SubSeries.Count; i++)
                if (SubSeries[i].Visible) {
                    Series s = SubSeries[i] as Series;
                    // Walls are added only for Area, not Area2D, and only for direct subseries, in
                    // a pass that runs before any main visual so that they sit underneath.
                    if (s != null && s.ActualChartKind == ChartKind.Area) {
                        System.Windows.FrameworkElement wallVisual =
                                s.ObjectModelNode.Visual["AreaWall"] as System.Windows.FrameworkElement;
                        if (wallVisual != null)
                            mainCanvas.Children.Add(wallVisual);
                    }
                }
            for (int i = 0; i < SubSeries.Count; i++)
                if (SubSeries[i].Visible) {
                    Series s = SubSeries[i] as Series;
                    // Anything that is not a simple series is treated as a nested composite. It
                    // runs both passes itself, so its walls are added after the main visuals of
                    // the subseries before it.
                    if (s != null) {
                        if (s.ActualChartKind == ChartKind.Area || s.ActualChartKind == ChartKind.Area2D) {
                            System.Windows.FrameworkElement mainVisual =
                                    s.ObjectModelNode.Visual["Main"] as System.Windows.FrameworkElement;
                            if (mainVisual != null)
                                mainCanvas.Children.Add(mainVisual);
                        }
                        else
                            s.PopulateMainVisualInSpecifiedOrder(mainCanvas);
                    }
                    else
                        (SubSeries[i] as CompositeSeries).PopulateXYSeriesVisualInSpecifiedOrder(mainCanvas);
                }
        }
        void PopulateXYSeriesVisualSmart(System.Windows.Controls.Canvas mainCanvas) {
            //1. let area series populate wall areas and intermediate area objects
            PopulateAreas(mainCanvas, true);
            //2. populate Y=0 area object
            PopulateAreas(mainCanvas, false);
            //3. populate bars - their visual regions are sorted accordingly to their distance
            //from the view point. O visual regions first, then small Z's and so on.
            System.Collections.ObjectModel.Collection<DataPoint> barPoints = new System.Collections.ObjectModel.Collection<DataPoint>();
            // Bar points are gathered from the whole subtree so they are depth-sorted together
            // rather than per series.
            PopulateBarDataPointCollection(barPoints);
            SortBarsAndPopulateMainVisual(mainCanvas, barPoints);
            //4. populate non-bar series (line kind, marker kind and pseudo-volume kind)
            PopulateMainVisualNonBars(mainCanvas);
        }
        /// <summary>
        /// Called once with addingWals true to add the AreaWall parts and once with false to add
        /// the Main parts, recursing through nested composites, so all walls in the tree precede
        /// all area bodies.
        /// </summary>
        internal void PopulateAreas(System.Windows.Controls.Canvas mainCanvas, bool addingWals) {
            for (int i = 0; i < SubSeries.Count; i++)
                if (SubSeries[i].Visible) {
                    Series s = SubSeries[i] as Series;
                    if (s != null) {
                        if (s.ActualChartKind == ChartKind.Area || s.ActualChartKind == ChartKind.Area2D) {
                            System.Windows.FrameworkElement mainVisual =
                                    s.ObjectModelNode.Visual[addingWals ? "AreaWall" : "Main"] as System.Windows.FrameworkElement;
                            if (mainVisual != null)
                                mainCanvas.Children.Add(mainVisual);
                        }
                    }
                    else
                        (SubSeries[i] as CompositeSeries).PopulateAreas(mainCanvas, addingWals);
                }
        }

        internal override bool HasDataPoints() {
            foreach (SeriesBase series in SubSeries)
                if (series.HasDataPoints())
                    return true;
            return false;
        }
        internal override void PopulateBarDataPointCollection(System.Collections.ObjectModel.Collection<DataPoint> collection) {
            // Bar points are gathered only when this composite is visible; each subseries applies
            // its own checks.
            if (Visible)
                foreach (SeriesBase series in SubSeries)
                    series.PopulateBarDataPointCollection(collection);
        }

        internal override void PopulateMainVisualNonBars(System.Windows.Controls.Canvas canvas) {
            if (Visible)
                foreach (SeriesBase series in SubSeries)
                    series.PopulateMainVisualNonBars(canvas);
        }
        /// <summary>
        /// In 3D, points are ordered by ascending distance and given ZIndex -i, so nearer bars sit
        /// in front. For example distances [5, 2, 9] order the points as 1, 0, 2, with ZIndex 0, -1
        /// and -2.
        /// </summary>
        void SortBarsAndPopulateMainVisual(System.Windows.Controls.Canvas barCanvas, System.Collections.ObjectModel.Collection<DataPoint> barPoints) {
            int n = barPoints.Count;
            if (n == 0)
                return;
            if (CoordinateSystem.Is3D) {
                int[] sortedIndices = new int[n];
                double[] distancesFromViewPoint = new double[n];
                for (int i = 0; i < n; i++) {
                    sortedIndices[i] = i;
                    distancesFromViewPoint[i] = barPoints[i].DistanceFromViewPoint();
                }
                ComponentArt.Win.DataVisualization.Utils.ArrayExt.SortAsc(distancesFromViewPoint, sortedIndices);
                for (int i = 0; i < n; i++) {
                    int k = sortedIndices[i];
                    if (barPoints[k].MainVisual != null) {
                        barPoints[k].MainVisual.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -i);
                        barCanvas.Children.Add(barPoints[k].MainVisual);
                    }
                }
            }
            else {
                // In 2D, bars are added in collection order with no depth sort.
                for (int i = 0; i < n; i++)
                    if (barPoints[i].MainVisual != null)
                        barCanvas.Children.Add(barPoints[i].MainVisual);
            }
        }
        #endregion
        #region Click Event Support
        /// <summary>
        /// Adds the part named visualName from each visible data point, and from each series-level
        /// visual, of every visible simple series in the tree onto the given canvas, recursing
        /// through nested composites.
        /// </summary>
        internal void PopulateCanvasByVisualName(string visualName, System.Windows.Controls.Canvas canvas) {
            if (canvas == null)
                return;
            Chart.TraceEnter("PopulateCanvasByVisualName()");
            foreach (SeriesBase series in SubSeries) {
                if (!series.Visible)
                    continue;
                if (series is CompositeSeries) {
                    ((CompositeSeries)series).PopulateCanvasByVisualName(visualName, canvas);
                    continue;
                }
                Series s = (Series)series;
                // A series without a data source cache is skipped, and the walk goes on over the
                // remaining subseries.
                if (s.ActualDataSourceCasche == null)
                    continue;
                // Only points in the visible index range contribute, with both ends inclusive.
                int ix0 = s.Ix0Visible, ix1 = s.Ix1Visible;
                for (int i = ix0; i <= ix1; i++) {
                    ChartVisual visual = s.DataPoints[i].ObjectModelNode.Visual;
                    if (visual != null) {
                        System.Windows.FrameworkElement visualPart = visual[visualName] as System.Windows.FrameworkElement;
                        if (visualPart != null)
                            canvas.Children.Add(visualPart);
                    }
                }
                // Series-level parts are looked up in this composite's visual under the series Id
                // and added only when unparented, since a WPF element can have just one parent.
                ChartVisual seriesVisual = ObjectModelNode.Visual[series.Id] as ChartVisual;
                if (seriesVisual != null) {
                    System.Windows.FrameworkElement visualPart = seriesVisual[visualName] as System.Windows.FrameworkElement;
                    if (visualPart != null && visualPart.Parent == null)
                        canvas.Children.Add(visualPart);
                }
            }
            Chart.TraceExit("PopulateCanvasByVisualName()");
        }
        #endregion
        #endregion
        /// <summary>
        /// Each visible subseries that reports any sharing counts as one slot, so a nested
        /// composite of three series still counts as 1. For example [A, Composite[B, C]] gives 2.
        /// </summary>
        internal override int NumberOfSeriesSharingXRange() {
            int result = 0;
            foreach (SeriesBase series in SubSeries)
                if (series.Visible)
                    result += series.NumberOfSeriesSharingXRange() > 0 ? 1 : 0;
            return result;
        }
        /// <summary>
        /// XY and radar charts decide the category directly. Otherwise the subseries categories are
        /// merged: Unknown ones are ignored, one known category is returned, and two different
        /// ones, or any Conflicting one, give Conflicting.
        /// </summary>
        internal override ChartCategory GetChartCategory() {
            ChartBase chart = OwningChart;
            if (chart is XYChart)
                return ChartCategory.XYChart;
            if (chart is RadarChart)
                return ChartCategory.Radar;
            ChartCategory result = ChartCategory.Unknown;
            foreach (SeriesBase series in SubSeries) {
                ChartCategory seriesCategory = series.GetChartCategory();
                if (seriesCategory == ChartCategory.Conflicting)
                    return ChartCategory.Conflicting;
                if (seriesCategory != ChartCategory.Unknown) {
                    if (result == ChartCategory.Unknown)
                        result = seriesCategory;
                    else
                        if (result != seriesCategory)
                            return ChartCategory.Conflicting;
                }
            }
            return result;
        }

        /// <summary>
        /// Offers the click to each subseries in order until one marks it handled.
        /// </summary>
        internal override void HandleMouseLeftButtonDown(System.Windows.UIElement sender, System.Windows.Input.MouseButtonEventArgs e) {
            foreach (SeriesBase series in SubSeries) {
                series.HandleMouseLeftButtonDown(sender, e);
                if (e.Handled) return;
            }
        }
        /// <summary>
        /// Searches from the last-drawn series backwards, so lines and markers are picked before
        /// the areas under them. The search stops once a call leaves activeSeries non-null.
        /// </summary>
        internal override void GetActiveObjects(System.Windows.Point position, ref Series activeSeries, ref DataPoint activePoint) {
            for (int i = SeriesInRenderingOrder.Length - 1; i >= 0; i--) {
                SeriesBase series = SeriesInRenderingOrder[i];
                if (!series.Visible)
                    continue;
                series.GetActiveObjects(position, ref activeSeries, ref activePoint);
                if (activeSeries != null)
                    return;
            }
        }
        /// <summary>
        /// False when this composite has its own Y axis. Otherwise true if any simple subseries
        /// lacks its own axis, or if any nested composite needs the global one.
        /// </summary>
        internal bool NeedsGlobalYAxis() {
            if (OwnYAxis != null)
                return false;
            foreach (SeriesBase series in SubSeries)
                if (series is Series) {
                    if (series.OwnYAxis != null)
                        continue;
                    return true;
                }
                else
                    if ((series as CompositeSeries).NeedsGlobalYAxis())
                        return true;
            return false;
        }
        /// <summary>
        /// Depth-first ordinal of s among the leaf series, with offset shared by reference across
        /// the recursion. For [A, Sub[C, D], B], D is found at offset 2. Returns -1 when s is
        /// absent, having advanced offset by the leaves it passed.
        /// </summary>
        internal int SeriesIndex(ref int offset, Series s) {
            for (int i = 0; i < SubSeries.Count; i++) {
                Series series = SubSeries[i] as Series;
                if (series != null) {
                    if (s == series)
                        return offset;
                    ++offset;
                }
                else {
                    CompositeSeries subComposition = SubSeries[i] as CompositeSeries;
                    int result = subComposition.SeriesIndex(ref offset, s);
                    if (result >= 0)
                        return result;
                }
            }
            return -1;
        }
        #region Legend

        /// <summary>
        /// Visible subseries are listed in reverse for Stacked and Stacked100, so the top of the
        /// stack comes first. With three visible subseries the indices are 2, 1 and 0; all other
        /// kinds keep their order.
        /// </summary>
        internal override void PopulateLegendItemCollection(ComponentArt.Win.DataVisualization.Common.LegendItemCollection itemCollection, ComponentArt.Win.DataVisualization.Common.Legend legend) {
            
            System.Collections.Generic.List<SeriesBase> orderedSubseries = new System.Collections.Generic.List<SeriesBase>();
            foreach (SeriesBase series in SubSeries) {
                if (series.Visible)
                    orderedSubseries.Add(series);
            }

            for (int i = 0; i < orderedSubseries.Count; i++) {
                int index = this.CompositionKind == CompositionKind.Stacked || this.CompositionKind == CompositionKind.Stacked100 ?
                     orderedSubseries.Count - i - 1 : i;
                orderedSubseries[index].PopulateLegendItemCollection(itemCollection, legend);

            }
        }
        #endregion
        #region Interactive Legend
        /// <summary>
        /// Leaf series count one colour each. A continuous nested composite adds its count to the
        /// sum, while a non-continuous one restarts the palette, so only the largest such count
        /// matters. For example [A, B, Sub of 3 non-continuous] gives max(3, 2) = 3.
        /// </summary>
        internal int GetNumberOfColors() {
            System.Collections.ObjectModel.Collection<Series> collection = new System.Collections.ObjectModel.Collection<Series>();
            AddSimpleSeriesToCollection(collection);
            if (collection.Count == 0)
                return 0;
            // Pie charts colour by data point, so the first leaf series' point count is used.
            if (OwningChart is PieChart || collection[0] is PieSeries)
                return collection[0].DataPoints.Count;
            int sum = 0;
            int maxSub = 0;
            foreach (SeriesBase s in SubSeries) {
                CompositeSeries subcomposition = s as CompositeSeries;
                if (subcomposition == null)
                    ++sum;
                else {
                    int subs = subcomposition.GetNumberOfColors();
                    if (!subcomposition.ContinuousPaletteShadow)
                        maxSub = Math.Max(maxSub, subs);
                    else
                        sum += subs;
                }
            }
            return Math.Max(maxSub, sum);
        }
        #endregion
        #region Selection
        public override void SelectAllPoints(bool select) {
            // Hidden composites and hidden subseries are skipped.
            if (Visible)
                foreach (SeriesBase series in SubSeries)
                    if (series.Visible)
                        series.SelectAllPoints(select);
        }
        /// <summary>
        /// Sets Selected on every visible simple series in the tree, recursing through nested
        /// composites; data points are not touched.
        /// </summary>
        public void SelectAllSeries(bool select) {
            if (Visible) {
                foreach (SeriesBase series in SubSeries) {
                    if (series.Visible) {
                        if (series is CompositeSeries)
                            (series as CompositeSeries).SelectAllSeries(select);
                        else
                            (series as Series).Selected = select;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search by Id. A subseries' own Id is checked before its descendants, and the
        /// first match wins; null means no match.
        /// </summary>
        public SeriesBase GetSeries(string seriesBaseId) {
            foreach (SeriesBase series in SubSeries) {
                if (series.Id == seriesBaseId)
                    return series;
                if (series is CompositeSeries) {
                    SeriesBase result = (series as CompositeSeries).GetSeries(seriesBaseId);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
        #endregion
        #region IPropertyProvider Members
        /// <summary>
        /// Resolves a property name as a subseries Id through GetSeries.
        /// </summary>
        public object GetProperty(string name) {
            return GetSeries(name);
        }
        #endregion
        void SubSeries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Any change, including removal or reset, invalidates the cached rendering order.
            seriesInRenderingOrder = null;

            // Only additions are handled: the added series gets this composite as Owner and an
            // object-model link under SubSeries. Removed series keep their Owner unless it is
            // cleared elsewhere, as RemoveDynamicChild does.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) {
                System.Collections.IEnumerator enumerator = e.NewItems.GetEnumerator();
                while (enumerator.MoveNext()) {
                    SeriesBase sb = enumerator.Current as SeriesBase;
                    if (sb != null) {
                        this.ObjectModelNode.AddCollectionPropertyChild(sb.ObjectModelNode, "SubSeries");
                        sb.Owner = this;
                    }
                }
            }
            // The default palette is refreshed on every change, so colours follow the new
            // membership.
            if (OwningChart != null)
                OwningChart.UpdateDefaultPalette();
        }

    }
}
