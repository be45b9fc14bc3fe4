/*
 * Represents a chart series made of other series, and can nest to any depth. Most chart operations
 * (data preprocessing, Y range computation, stacking, visual building, hit testing, legend and
 * selection) are passed down to `SubSeries` recursively, and the results are merged. Data
 * preparation runs in a fixed order: `PreprocessDataSource` restructures dynamic children, scans
 * items and finishes the scan. `ProcessSeriesComposition` then links data points into stacks.
 * `BuildTree` turns the built visuals into layered canvases. A cached rendering order is shared by
 * hit testing, and it is cleared whenever `SubSeries` changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Provider;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.CalcEngine;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Base class for series, which represents a collection of other series.
    /// </summary>
    [ContentProperty("SubSeries")]
    public class CompositeSeries : SeriesBase, IXYMainChartAreaMember, IPropertyProvider
    {
        //Cache the series that are drawn to the chart, in correct order. 
        private SeriesBase[] seriesInRenderingOrder = null;

        /// <summary>
        /// These three canvases are created only by `BuildTree` for XY and radar charts; for other
        /// charts they stay null, and so do `MainVisual`, `ShadowVisual` and `AnnotationVisual`.
        /// </summary>
        private Canvas mainCanvas = null;
        private Canvas shadowCanvas = null;
        private Canvas annotationCanvas = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CompositeSeries()
        {
            // The handler is attached to this first collection instance. It clears the rendering
            // order cache, registers added children and refreshes the palette, so later changes to
            // this collection go through it.
            this.SubSeries = new SeriesCollection();
            this.SubSeries.CollectionChanged += new NotifyCollectionChangedEventHandler(SubSeries_CollectionChanged);
            this.RelativePointSpace = 0.05;
            subSeriesAnimationTimings = new ObservableCollection<AnimationTiming>();
            // Seeds the internal kind from the property's current value, because the change
            // callback runs only when the value actually changes.
            InternalCompositionKind = this.CompositionKind;
        }

        /// <summary>
        /// Set only by the change callback below, to the same value as `InternalCompositionKind`.
        /// </summary>
        internal CompositionKind ShadowCompositionKind { get; private set; }

        /// <summary>
        /// Gets or sets the composition kind of this instance.
        /// </summary>
        public CompositionKind CompositionKind
        {
            get { return (CompositionKind)this.GetValue(CompositionKindProperty); }
            set { this.SetValue(CompositionKindProperty, value); }
        }

        /// <summary>
        /// Identifies the CompositionKind dependency property.
        /// </summary>
        public static readonly DependencyProperty CompositionKindProperty =
            DependencyProperty.Register("CompositionKind",
                                        typeof(CompositionKind),
                                        typeof(CompositeSeries),
                                        new PropertyMetadata(new PropertyChangedCallback(OnCompositionKindChanged)));

        /// <summary>
        /// Copies the new kind into both internal mirrors, then invalidates the owning chart, if
        /// any, so stacking and ranges are recomputed. `ProcessSeriesComposition` reads
        /// `InternalCompositionKind`, while `ComputeYRangesAndAssignToAxisMappings` reads
        /// `CompositionKind` directly.
        /// </summary>
        private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CompositeSeries cs = (CompositeSeries)o;
            cs.InternalCompositionKind = (CompositionKind)e.NewValue;
            cs.ShadowCompositionKind = (CompositionKind)e.NewValue;
            if (cs.OwningChart != null)
            {
                cs.OwningChart.InvalidateSeriesAndChartVisual("OnCompositionKindChanged");
            }
        }

        /// <summary>
        /// Gets or sets the name of the series that will be shown in the legend. 
        /// </summary>
        public string SeriesName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the collection of sub series in the composite series.
        /// </summary>
        public SeriesCollection SubSeries
        {
            get;
            set;
        }

        private ObservableCollection<AnimationTiming> subSeriesAnimationTimings;

        /// <summary>
        /// Gets the measurement information, in term of an AnimationTiming object, for each sub series in this series.
        /// </summary>
        public ObservableCollection<AnimationTiming> SubSeriesAnimationTimings
        {
            get { return subSeriesAnimationTimings; }
        }


        private CompositeSeriesAnimator impliedAnimator;

        /// <summary>
        /// Returns the actual default animator in effect for this series.
        /// </summary>
        /// <returns>Animator object</returns>
        public override Animator DefaultAnimator()
        {
            // Builds a new composite animator on every call, filled from the sub series, with the
            // default overlap between member animations.
            CompositeSeriesAnimator animator = new CompositeSeriesAnimator() { Series = this };
            animator.PopulateCompositeAnimator();
            animator.SetMembersOverlap(SeriesAnimator.DefaultSeriesAnimationOverlap);
            return animator;
        }

        /// <summary>
        /// Animates the series in, using the style object of SeriesAnimator property and chart animation projection mode.
        /// </summary>
        /// <param name="duration">The amount of time the animation lasts.</param>
        public override void Animate(TimeSpan duration)
        {
            // When the animator in effect is a composite one, it is pointed at this series before
            // the base animation starts, so it drives these sub series.
            CompositeSeriesAnimator actualAnimator = ActualAnimator as CompositeSeriesAnimator;
            if (actualAnimator != null)
            {
                actualAnimator.Series = this;
            }
            base.Animate(duration);
        }

        /// <summary>
        /// Gets or sets the chart area that the chart should use when laying out the composite series.
        /// </summary>
        public override IMainChartAreaMemberContext Context
        {
            get
            {
                return base.Context;
            }
            set
            {
                base.Context = value;
                // Pushes the context just stored to every current sub series, so nested series lay
                // out in the same chart area. Series added later are not updated here.
                foreach (var s in this.SubSeries)
                {
                    s.Context = Context;
                }
            }
        }

        /// <summary>
        /// An invisible composite adds nothing, not even its visible children; otherwise it adds
        /// itself first, then each visible child recursively.
        /// </summary>
        internal override void AddToVisualTree(Grid container)
        {
            if (this.Visible)
            {
                container.Children.Add(this);
                foreach (SeriesBase ss in this.SubSeries)
                {
                    if (ss.Visible)
                    {
                        ss.AddToVisualTree(container);
                    }
                }
            }
        }

        /// <summary>
        /// Removal is unconditional and covers every child whatever its visibility, so it also
        /// cleans up children added while they were visible.
        /// </summary>
        internal override void RemoveFromVisualTree(Grid container)
        {
            Utils.Detach(this);
            container.Children.Remove(this);
            foreach (SeriesBase ss in this.SubSeries)
            {
                ss.RemoveFromVisualTree(container);
            }
        }

        internal CompositionKind InternalCompositionKind { get; set; }

        /// <summary>
        /// Walks down the first sub series of each nested composite until it reaches a simple
        /// series. Returns null when a composite on that path has no sub series.
        /// </summary>
        internal static Series GetFirstSeries(SeriesBase seriesBase)
        {
            Series series = seriesBase as Series;
            if (series != null)
            {
                return series;
            }
            CompositeSeries cs = seriesBase as CompositeSeries;
            if (cs.SubSeries.Count > 0)
            {
                return GetFirstSeries(cs.SubSeries[0]);
            }
            return null;
        }

        /// <summary>
        /// Detaches this series' own data source first, then recurses into every sub series.
        /// </summary>
        internal void DetachDataSources()
        {
            base.DetachDataSources();
            foreach (SeriesBase s in this.SubSeries)
            {
                s.DetachDataSources();
            }
        }

        /// <summary>
        /// True as soon as any sub series, searched recursively, needs highlighting; an empty
        /// composite returns false.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            foreach (SeriesBase s in SubSeries)
            {
                if (s.NeedsDataPointHighlighting())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a simple series, `ActualIsCrossSectionMember` decides membership in place of
        /// `Visible`; nested composites are filtered by `Visible` and then filter their own
        /// children.
        /// </summary>
        internal override void PopulateCrossSectionAtXCoordinate(SeriesCrossSectionContext dict, object xCoordinate)
        {
            foreach (SeriesBase s in this.SubSeries)
            {
                bool visible = s.Visible;
                if (s is Series)
                {
                    visible = (s as Series).ActualIsCrossSectionMember;
                }
                if (visible)
                {
                    s.PopulateCrossSectionAtXCoordinate(dict, xCoordinate);
                }
            }
        }

        /// <summary>
        /// Virtual so derived composites can manage dynamic children differently.
        /// `RestoreDynamicParents` removes children through this method before rebuilding the
        /// collection.
        /// </summary>
        internal virtual void AddDynamicChild(Series child)
        {
            SubSeries.Add(child);
        }

        internal virtual void RemoveDynamicChild(Series child)
        {
            SubSeries.Remove(child);
        }

        internal Point PieCenter { get; set; }

        /// <summary>
        /// The base axis is added before the children's axes, so the collection lists this series'
        /// axis first.
        /// </summary>
        internal override void AddIndependentYAxis(AxisCollection collection)
        {
            base.AddIndependentYAxis(collection);
            foreach (SeriesBase ss in this.SubSeries)
            {
                ss.AddIndependentYAxis(collection);
            }
        }

        /// <summary>
        /// Marks this series as needing rebinding and cascades the flag to every descendant.
        /// </summary>
        internal override void InvalidateBinding()
        {
            this.BindingInvalid = true;
            foreach (SeriesBase s in this.SubSeries)
            {
                s.InvalidateBinding();
            }
        }

        /// <summary>
        /// Flattens the tree into its leaf series in depth-first order. For example, [A, C{B, D},
        /// E] gives A, B, D, E.
        /// </summary>
        internal Collection<Series> GetSimpleSubSeries()
        {
            Collection<Series> coll = new Collection<Series>();
            PopulateSimpleSubSeriesCollection(coll);
            return coll;
        }

        /// <summary>
        /// Recurses into each nested composite; every other child is added through an `as Series`
        /// cast.
        /// </summary>
        private void PopulateSimpleSubSeriesCollection(Collection<Series> collection)
        {
            foreach (SeriesBase s in this.SubSeries)
            {
                CompositeSeries cs = s as CompositeSeries;
                if (cs != null)
                {
                    cs.PopulateSimpleSubSeriesCollection(collection);
                }
                else
                {
                    collection.Add(s as Series);
                }
            }
        }

        /// <summary>
        /// The three phases must run in this order. Initialization restores dynamic parents before
        /// items are scanned, and the finish step closes the data source scans opened during the
        /// item pass.
        /// </summary>
        internal void PreprocessDataSource()
        {
            OwningChart.Trace("Composite series " + Id + " begins ");

            InitializeDataSourcePreprocessing();
            OwningChart.Trace("   InitializeDataSourcePreprocessing completed");

            PreprocessDataSourceItems();
            OwningChart.Trace("   PreprocessDataSourceItems completed");

            FinishDataSourcePreprocessing();
            OwningChart.Trace("   FinishDataSourcePreprocessing completed");

        }

        /// <summary>
        /// Replaces each dynamic child in `SubSeries` with its dynamic parent, so the parent can
        /// regenerate its children from the data. Only then is every remaining sub series
        /// initialized.
        /// </summary>
        internal override void InitializeDataSourcePreprocessing()
        {
            base.InitializeDataSourcePreprocessing();

            // The loop below adds to and removes from `SubSeries`, so it walks this snapshot
            // instead of the live collection.
            SeriesCollection tempSubSeries = new SeriesCollection();
            foreach (SeriesBase s in SubSeries)
            {
                tempSubSeries.Add(s);
            }
            foreach (SeriesBase s in tempSubSeries)
            {
                Series series = s as Series;
                // Several children can share one parent. The `Contains` check adds that parent
                // only once, even though each of its children is removed.
                if (series != null && series.DynamicParent != null)
                {
                    if (!SubSeries.Contains(series.DynamicParent))
                    {
                        SubSeries.Add(series.DynamicParent);
                    }
                    SubSeries.Remove(series);
                }
            }
            // Runs after the restructuring, so dynamic parents are initialized and their old
            // children are not.
            foreach (SeriesBase s in SubSeries)
            {
                s.InitializeDataSourcePreprocessing();
            }
        }

        /// <summary>
        /// Own items are scanned before the sub series scan theirs.
        /// </summary>
        internal override void PreprocessDataSourceItems()
        {
            base.PreprocessDataSourceItems();
            foreach (SeriesBase s in SubSeries)
            {
                s.PreprocessDataSourceItems();
            }
        }

        /// <summary>
        /// Forwards one input item from this composite's data source to its sub series. Nothing is
        /// forwarded while this composite's shadow visibility is off.
        /// </summary>
        internal override void PreprocessInputItem(object item)
        {
            if (!VisibleShadowProperty)
            {
                return;
            }

            // Only sub series whose shadow visibility is on are kept, and they are collected first
            // so the forwarding loop works on a snapshot.
            SeriesCollection tempSubSeries = new SeriesCollection();
            foreach (SeriesBase s in SubSeries)
            {
                if (s.VisibleShadowProperty)
                {
                    tempSubSeries.Add(s);
                }
            }

            foreach (SeriesBase s in tempSubSeries)
            {
                // A sub series with its own data source reads its own items. A dynamic child is
                // skipped too, because its data reaches it through its dynamic parent.
                if (!s.HasDataSource)
                {
                    if ((s is Series))
                    {
                        Series ss = s as Series;
                        if (ss.DynamicParent == null)
                        {
                            s.PreprocessInputItem(item);
                        }
                    }
                    else
                    {
                        s.PreprocessInputItem(item);
                    }
                }
            }
        }


        /// <summary>
        /// Ends the scan of this composite's own data source cache, when there is one, before the
        /// sub series finish theirs.
        /// </summary>
        internal override void FinishDataSourcePreprocessing()
        {
            if (DataSourceCasche != null)
            {
                DataSourceCasche.FinishDataSourceScan();
            }
            // Walks a snapshot, so the loop is unaffected if a sub series' finish step changes
            // `SubSeries`.
            SeriesCollection tempSubSeries = new SeriesCollection();
            foreach (SeriesBase s in SubSeries)
            {
                tempSubSeries.Add(s);
            }

            foreach (SeriesBase s in tempSubSeries)
            {
                s.FinishDataSourcePreprocessing();
            }
        }

        /// <summary>
        /// Rebuilds `SubSeries` so that each dynamic child is replaced by its dynamic parent,
        /// keeping the parent at the position of its first child. For example, [A, c1, c2, B], with
        /// c1 and c2 both belonging to parent P, becomes [A, P, B]. Nested composites are restored
        /// first and kept in place.
        /// </summary>
        internal void RestoreDynamicParents()
        {
            Collection<SeriesBase> oldSubSeries = new Collection<SeriesBase>();
            Collection<Series> children = new Collection<Series>();
            for (int i = 0; i < SubSeries.Count; i++)
            {
                // Nested composites restore their own branches before they are copied into the new
                // list.
                if (SubSeries[i] is CompositeSeries)
                {
                    (SubSeries[i] as CompositeSeries).RestoreDynamicParents();
                    oldSubSeries.Add(SubSeries[i]);
                }
                else
                {
                    Series series = SubSeries[i] as Series;
                    Series parent = series.DynamicParent;
                    if (parent == null)
                    {
                        oldSubSeries.Add(series);
                    }
                    else
                    {
                        // Only the first child of a parent adds that parent, so siblings do not
                        // duplicate it. Every child is recorded for removal.
                        if (!oldSubSeries.Contains(parent))
                        {
                            oldSubSeries.Add(parent);
                        }
                        children.Add(series);
                    }
                }
            }
            // Children are removed through the virtual hook before the clear, so derived
            // composites can react to each removal.
            foreach (Series s in children)
            {
                RemoveDynamicChild(s);
            }
            // The collection is cleared and refilled, so each re-added series raises an Add
            // notification and has its `Owner` and object model node registered again.
            SubSeries.Clear();
            for (int i = 0; i < oldSubSeries.Count; i++)
            {
                // Data points of each restored simple series are cleared, so they are created anew
                // from the next data pass.
                if (oldSubSeries[i] is Series)
                {
                    (oldSubSeries[i] as Series).DataPoints.Clear();
                }
                SubSeries.Add(oldSubSeries[i]);
            }
        }

        /// <summary>
        /// Merges the sub series' Y ranges for this composite, or replaces them with a stacked
        /// range. An output stays null when no range was found or when `TryToSetCurrentYRanges`
        /// accepts the values.
        /// </summary>
        internal override void ComputeYRangesAndAssignToAxisMappings(out object minY, out object maxY, out object minYVisible, out object maxYVisible)
        {
            minY = null;
            maxY = null;
            minYVisible = null;
            maxYVisible = null;
            
            if (Visible && (XAxisMapping.Dimension != null))
            {
                XYChart xyChart = this.Chart as XYChart;
                // Without an `XYChart`, the visible X window is unbounded, so every input index
                // counts as visible in the stacked computation.
                double xVisibleStart = (xyChart == null ? double.MinValue : XAxisMapping.Data2Logical(xyChart.ActualXRangeStart, 0.0));
                double xVisibleEnd = (xyChart == null ? double.MaxValue : XAxisMapping.Data2Logical(xyChart.ActualXRangeEnd, 0.0));

                // The sentinels start with min above max. If no visible child reports a value,
                // rMin stays greater than rMax, and the check at the end leaves the outputs null.
                double rMin = double.MaxValue;
                double rMax = double.MinValue;
                double visibleRMin = double.MaxValue;
                double visibleRMax = double.MinValue;
                foreach (SeriesBase item in SubSeries)
                {
                    if (item.Visible)
                    {
                        object iMinY, iMaxY, iMinVisY, iMaxVisY;
                        item.ComputeYRangesAndAssignToAxisMappings(out iMinY, out iMaxY, out iMinVisY, out iMaxVisY);
                        if (iMinY != null)
                        {
                            rMin = Math.Min(rMin, Convert.ToDouble(iMinY));
                        }
                        if (iMaxY != null)
                        {
                            rMax = Math.Max(rMax, Convert.ToDouble(iMaxY));
                        }
                        if (iMinVisY != null)
                        {
                            visibleRMin = Math.Min(visibleRMin, Convert.ToDouble(iMinVisY));
                        }
                        if (iMaxVisY != null)
                        {
                            visibleRMax = Math.Max(visibleRMax, Convert.ToDouble(iMaxVisY));
                        }
                    }
                }

                // In 100% stacking each stack is scaled to its total, so the range is fixed at 0
                // to 100 whatever the data.
                if (this.CompositionKind == CompositionKind.Stacked100)
                {
                    rMin = 0.0;
                    rMax = 100.0;
                    visibleRMin = 0.0;
                    visibleRMax = 100.0;
                }
                else if (this.CompositionKind == CompositionKind.Stacked)
                {
                    // Stacked ranges start at zero, so the axis always includes the baseline the
                    // stacks grow from.
                    rMin = 0.0;
                    rMax = 0.0;
                    visibleRMin = 0.0;
                    visibleRMax = 0.0;
                    if (SubSeries.Count > 0)
                    {
                        // The first sub series sets the number of input items, whether or not it
                        // is visible. A nested composite at that position, or at any visible
                        // position later, raises an exception, because only simple series can be
                        // stacked.
                        Series lastVisibleSeries = SubSeries[0] as Series;
                        if (lastVisibleSeries == null)
                        {
                            throw new Exception("Composite series '" + SubSeries[0].Id + "' cannot be stacked.");
                        }
                        // For each input index, positive and negative values are summed
                        // separately. For example, values 4, -2 and 3 give posAccumulation 7 and
                        // negAccumulation -2, so the range grows to cover -2 to 7.
                        int inputsCount = lastVisibleSeries.NumberOfInputItems;
                        object min, max;
                        for (int i = 0; i < inputsCount; i++)
                        {
                            double posAccumulation = 0;
                            double negAccumulation = 0;
                            foreach (SeriesBase item in SubSeries)
                            {
                                if (item.Visible)
                                {
                                    Series series = item as Series;
                                    if (series == null)
                                    {
                                        throw new Exception("Composite series '" + item.Id + "' cannot be stacked.");
                                    }
                                    // Series whose input count differs from the first sub series
                                    // are left out of the sums, so every index used is valid for
                                    // each series summed.
                                    if (series.NumberOfInputItems == lastVisibleSeries.NumberOfInputItems)
                                    {
                                        // Only the minimum at each index is taken as the value to
                                        // stack; the maximum returned here is not used.
                                        series.GetYRangeAtInputIndex(i, out min, out max);
                                        if (min != null)
                                        {
                                            double minDouble = Convert.ToDouble(min);
                                            if (minDouble < 0)
                                            {
                                                negAccumulation += minDouble;
                                            }
                                            else
                                            {
                                                posAccumulation += minDouble;
                                            }
                                        }
                                    }
                                }
                            }
                            // Every index counts toward the full range; only indexes whose logical
                            // X lies in the chart's visible X window widen the visible range.
                            rMin = Math.Min(rMin, negAccumulation);
                            rMax = Math.Max(rMax, posAccumulation);

                            // X values come from the first sub series, which acts as the reference
                            // for every stacked index.
                            object xValueObject = lastVisibleSeries.XValuesOfInputItems[i];
                            double xValue = this.XAxisMapping.Data2Logical(xValueObject);
                            if (xVisibleStart <= xValue && xValue <= xVisibleEnd)
                            {
                                visibleRMin = Math.Min(visibleRMin, negAccumulation);
                                visibleRMax = Math.Max(visibleRMax, posAccumulation);
                            }
                        }
                    }
                }
                // The outputs are filled only when the ranges were not set through
                // `TryToSetCurrentYRanges`, and each pair is filled only when its min does not
                // exceed its max.
                if (!TryToSetCurrentYRanges(rMin, rMax, visibleRMin, visibleRMax))
                {
                    if (rMin <= rMax)
                    {
                        minY = rMin;
                        maxY = rMax;
                    }
                    if (visibleRMin <= visibleRMax)
                    {
                        minYVisible = visibleRMin;
                        maxYVisible = visibleRMax;
                    }
                }
            }
        }

        /// <summary>
        /// Links data points into stacks for the Stacked and Stacked100 kinds. Each point's
        /// `StackingDataPoint` is the point directly below it at the same index, and with
        /// Stacked100 `TopOfDataPointStack` is the last point of its stack.
        /// </summary>
        internal void ProcessSeriesComposition()
        {
            // Clears the old links first, so a change of kind or visibility leaves no stale
            // stacking references.
            ResetStackingData();
            
            foreach (SeriesBase item in SubSeries)
            {
                if (item is CompositeSeries)
                {
                    (item as CompositeSeries).ProcessSeriesComposition();
                }
            }

            // Only visible simple series stack. Nested composites were already processed above as
            // separate stacks.
            Collection<Series> actualSeries = new Collection<Series>();
            for (int i = 0; i < SubSeries.Count; i++)
            {
                Series series = SubSeries[i] as Series;
                if (series != null && series.Visible)
                {
                    actualSeries.Add(series);
                }
            }

            int seriesCount = actualSeries.Count;
            // With no visible simple series there is nothing to link.
            if (seriesCount == 0)
            {
                return;
            }

            // Two chains are kept per index, one for values of zero or more and one for negative
            // values, so stacks grow away from zero in both directions.
            if (InternalCompositionKind == CompositionKind.Stacked ||
                InternalCompositionKind == CompositionKind.Stacked100)
            {
                DataPoint[] accumulationBottomPos = null;
                DataPoint[] accumulationBottomNeg = null;

                {
                    foreach (Series s in actualSeries)
                    {
                        // Data points are created here, so the counts below reflect current data.
                        // The chain arrays grow to the longest series seen so far.
                        s.CreateDataPoints();
                        int n = s.DataPoints.Count;
                        if (accumulationBottomPos == null)
                        {
                            // The arrays are sized from the first visible series and grown when a
                            // later series has more data points.
                            accumulationBottomPos = new DataPoint[n];
                            accumulationBottomNeg = new DataPoint[n];
                        }
                        else if (accumulationBottomPos.Length < n)
                        {
                            Array.Resize(ref accumulationBottomPos, n);
                            Array.Resize(ref accumulationBottomNeg, n);
                        }
                        for (int i = 0; i < n; i++)
                        {
                            DataPoint dataPoint = s.DataPoints[i];

                            // Example at index 0 with values 5, -3, 2 in series order. The 5
                            // starts the positive chain with no point below it. The -3 starts the
                            // negative chain. The 2 points down to the 5 and becomes the top of
                            // the positive chain.
                            if (dataPoint.Y != null)
                            {
                                double value = Convert.ToDouble(dataPoint.Y);
                                if (value < 0)
                                {
                                    dataPoint.StackingDataPoint = accumulationBottomNeg[i];
                                    accumulationBottomNeg[i] = dataPoint;
                                }
                                else
                                {
                                    dataPoint.StackingDataPoint = accumulationBottomPos[i];
                                    accumulationBottomPos[i] = dataPoint;
                                }
                            }
                        }
                    }
                    // A second pass is needed because the top of a stack is known only after every
                    // series has been linked. In the example, both 5 and 2 get 2 as their top, and
                    // -3 gets itself.
                    if (InternalCompositionKind == CompositionKind.Stacked100)
                    {
                        foreach (Series s in actualSeries)
                        {
                            int n = s.DataPoints.Count;
                            for (int i = 0; i < n; i++)
                            {
                                DataPoint dataPoint = s.DataPoints[i];
                                double value = Convert.ToDouble(dataPoint.Y);
                                if (value >= 0)
                                {
                                    dataPoint.TopOfDataPointStack = accumulationBottomPos[i];
                                }
                                else
                                {
                                    dataPoint.TopOfDataPointStack = accumulationBottomNeg[i];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both stacking links on every data point of each direct simple sub series.
        /// </summary>
        internal void ResetStackingData()
        {
            foreach (SeriesBase item in SubSeries)
            {
                if (item is CompositeSeries)
                {
                    CompositeSeries cs = item as CompositeSeries;
                    // A nested composite is cleared only when it has more than one sub series;
                    // `ProcessSeriesComposition` clears each nested composite's own links when it
                    // processes it.
                    if (cs.SubSeries.Count > 1)
                    {
                        cs.ResetStackingData();
                    }
                }
                else
                {
                    Series series = item as Series;
                    int n = series.DataPoints.Count;
                    for (int i = 0; i < n; i++)
                    {
                        DataPoint dataPoint = series.DataPoints[i];
                        dataPoint.StackingDataPoint = null;
                        dataPoint.TopOfDataPointStack = null;
                    }
                }
            }
        }

        /// <summary>
        /// Missing point handling is done by each sub series on its own data.
        /// </summary>
        internal override void ProcessMissingPoints()
        {
            foreach (SeriesBase item in SubSeries)
            {
                item.ProcessMissingPoints();
            }
        }

        /// <summary>
        /// The annotation extents are the union of the sub series' extents: minimum of the X0 and
        /// Y0 values, maximum of the X1 and Y1 values. With no sub series the getters return the
        /// sentinels `double.MaxValue` and `double.MinValue`. The setters discard values, because
        /// the extents are always derived.
        /// </summary>
        internal override double DataPointAnnotationsX0
        {
            get
            {
                double min = double.MaxValue;
                foreach (SeriesBase s in SubSeries)
                {
                    min = Math.Min(min, s.DataPointAnnotationsX0);
                }
                return min;
            }
            set
            {
                //ignored
            }
        }

        internal override double DataPointAnnotationsX1
        {
            get
            {
                double max = double.MinValue;
                foreach (SeriesBase s in SubSeries)
                {
                    max = Math.Max(max, s.DataPointAnnotationsX1);
                }
                return max;
            }
            set
            {
                //ignored
            }
        }

        internal override double DataPointAnnotationsY0
        {
            get
            {
                double min = double.MaxValue;
                foreach (SeriesBase s in SubSeries)
                {
                    min = Math.Min(min, s.DataPointAnnotationsY0);
                }
                return min;
            }
            set
            {
                //ignored
            }
        }

        internal override double DataPointAnnotationsY1
        {
            get
            {
                double max = double.MinValue;
                foreach (SeriesBase s in SubSeries)
                {
                    max = Math.Max(max, s.DataPointAnnotationsY1);
                }
                return max;
            }
            set
            {
                //ignored
            }
        }

        /// <summary>
        /// Each sub series computes its logical ranges first, then they are merged into this
        /// series. With no sub series, min stays above max.
        /// </summary>
        internal override void ComputeLogicalYRanges()
        {
            this.LogicalYMinValue = double.MaxValue;
            this.LogicalYMaxValue = double.MinValue;
            this.LogicalYVisibleMinValue = double.MaxValue;
            this.LogicalYVisibleMaxValue = double.MinValue;

            foreach (SeriesBase s in SubSeries)
            {
                s.ComputeLogicalYRanges();
                this.LogicalYMinValue = Math.Min(this.LogicalYMinValue, s.LogicalYMinValue);
                this.LogicalYMaxValue = Math.Max(this.LogicalYMaxValue, s.LogicalYMaxValue);
                this.LogicalYVisibleMinValue = Math.Min(this.LogicalYVisibleMinValue, s.LogicalYVisibleMinValue);
                this.LogicalYVisibleMaxValue = Math.Max(this.LogicalYVisibleMaxValue, s.LogicalYVisibleMaxValue);
            }
        }


        /// <summary>
        /// A composite has no data points of its own, so creation is only passed down.
        /// </summary>
        internal override void CreateDataPoints()
        {
            foreach (SeriesBase s in this.SubSeries)
            {
                s.CreateDataPoints();
            }

        }


        /// <summary>
        /// The builder is looked up through `GetBuilder` on every access, not stored in this
        /// series.
        /// </summary>
        internal CompositeSeriesVisualBuilder Builder
        {
            get { return CompositeSeriesVisualBuilder.GetBuilder(this); }
        }

        /// <summary>
        /// This method builds the chart visual. It also needs to build the subseries visuals. But what if the subseries
        /// is also a composition? Can the subseries depends on this.Builder to do the work?
        /// For example, in the stacked mode, the subseries that are binded to the left axis need to have the same
        /// bar width and bar position, such that they can properly stack. To do that, this.Builder needs certain
        /// initialization, which can only be done by composite series other than subseries. 
        /// But if when a compositeseries tries to build the visual for its subseries, it has only one subseries,
        /// it initalizes subseries.Builder and asks subseries to build subseries.Builder.BuildVisual(). Then
        /// when the subseries finishes building the visuals for the subsubseries, it no longer has the correct
        /// info in its own Builder.
        /// The remedy we chose here is that, the build of some sub series can depend on the top composite series,
        /// the root. When a root composite series needs to build the visuals, they build the whole branch in which
        /// they are the root.
        /// </summary>
        internal override void BuildChartVisual()
        {
            // A composite with no sub series leaves its object model visual unchanged.
            if (SubSeries.Count > 0)
            {
                ObjectModelNode.Visual = Builder.BuildVisual();
            }
        }

        internal override void UpdateChartVisual()
        {
            // While updates are held, the request is only recorded in `holdingVisualUpdate`, and
            // the rebuild is skipped.
            if (HoldVisualUpdate)
            {
                holdingVisualUpdate = true;
                return;
            }
            holdingVisualUpdate = false;

            if (SubSeries != null && SubSeries.Count > 0)
            {
                // Rebuilds the whole branch and swaps the new elements into the existing visual,
                // so references to that visual stay valid.
                ObjectModelNode.Visual.ReplaceElements(Builder.BuildVisual());
            }
        }

        /// <summary>
        /// True when this composite or any sub series, searched recursively, has a data source
        /// assigned.
        /// </summary>
        internal override bool AssignedDataSource
        {
            get
            {
                if (AssignedOwnDataSource)
                {
                    return true;
                }
                foreach (SeriesBase item in this.SubSeries)
                {
                    if (item.AssignedDataSource)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the visuals, then places them for display. XY and radar charts get separate main,
        /// shadow and annotation canvases. Other charts get their main canvas centered in the
        /// chart's center canvas, with annotations added to the chart's annotation canvas.
        /// </summary>
        internal void BuildTree()
        {
            BuildChartVisual();
            // Only these chart types use the three owned canvases; `MainVisual`, `ShadowVisual`
            // and `AnnotationVisual` return them.
            if (OwningChart is XYChart  || OwningChart is RadarChart)
            {
                mainCanvas = new Canvas();
                shadowCanvas = new Canvas();
                annotationCanvas = new Canvas();

                // All three canvases take the size of the coordinate mapping, so their layers line
                // up.
                mainCanvas.Width = OwningChart.CoordinatesMapping.Width;
                mainCanvas.Height = OwningChart.CoordinatesMapping.Height;
                shadowCanvas.Width = OwningChart.CoordinatesMapping.Width;
                shadowCanvas.Height = OwningChart.CoordinatesMapping.Height;
                annotationCanvas.Width = OwningChart.CoordinatesMapping.Width;
                annotationCanvas.Height = OwningChart.CoordinatesMapping.Height;

                PopulateMainVisual(mainCanvas);
                PopulateCanvasByVisualName("Shadow", shadowCanvas);
                PopulateCanvasByVisualName("Annotation", annotationCanvas);

            }
            else
            {
                // The `Contains` check keeps the canvas from being moved and repositioned again
                // when it is already in the center canvas.
                Canvas mainVisualCanvas = ObjectModelNode.Visual["Main"] as Canvas;
                if (mainVisualCanvas != null && !OwningChart.CenterCanvas.Children.Contains(mainVisualCanvas))
                {
                    Utils.Detach(mainVisualCanvas);
                    OwningChart.CenterCanvas.Children.Add(mainVisualCanvas);
                    // Centers the canvas. With a mapping width of 400 and a canvas width of 300,
                    // left is 0.5 * (400 - 300) = 50.
                    double left = 0.5 * (OwningChart.CoordinatesMapping.Width - mainVisualCanvas.Width);
                    double top = 0.5 * (OwningChart.CoordinatesMapping.Height - mainVisualCanvas.Height);

                    mainVisualCanvas.SetValue(Canvas.LeftProperty, left);
                    mainVisualCanvas.SetValue(Canvas.TopProperty, top);
                }
                PopulateCanvasByVisualName("Annotation", OwningChart.DataPointAnnotationCanvas);
            }
        }

        /// <summary>
        /// Null until `BuildTree` has run for an XY or radar chart.
        /// </summary>
        internal FrameworkElement MainVisual
        {
            get
            {
                return this.mainCanvas;
            }
        }

        internal FrameworkElement ShadowVisual
        {
            get
            {
                return this.shadowCanvas;
            }
        }

        internal FrameworkElement AnnotationVisual
        {
            get
            {
                return this.annotationCanvas;
            }
        }

        //Get the series that are drawn to the chart, in correct order.
        //For example, lines are drawn below columns, area below lines.
        private SeriesBase[] SeriesInRenderingOrder
        {
            get
            {
                // Computed lazily; `SubSeries_CollectionChanged` resets the cache to null, so the
                // next read recomputes it.
                if (seriesInRenderingOrder == null)
                {
                    ComputeRenderingOrder();
                }
                return seriesInRenderingOrder;
            }
        }

        //Compute the rendering order, optimizing the 3d charts.
        //Rendering the bars as fully as possible before rendering lines/areas
        //maximizes the chance of earlier occlusion.
        private void ComputeRenderingOrder()
        {
            // Starts from collection order and only reorders simple series that sit between nested
            // composites.
            int count = SubSeries.Count;
            seriesInRenderingOrder = new SeriesBase[count];
            for (int i = 0; i < count; i++)
            {
                seriesInRenderingOrder[i] = SubSeries[i];
            }

            // A composite at position i is never moved, and the inner loop stops at the next
            // composite, so series are never swapped across a composite.
            for (int i = 0; i < count - 1; i++)
            {
                if (SubSeries[i] is CompositeSeries)
                {
                    continue;
                }

                // Each pass swaps a lower-ranked series into position i. For Line, Bar, Area
                // (ranks 3, 2, 1) the result is Area, Bar, Line.
                for (int j = i + 1; j < count; j++)
                {
                    if (SubSeries[j] is CompositeSeries)
                    {
                        break;
                    }
                    // Swaps only when the rank is strictly greater, so series of equal kind keep
                    // their relative order.
                    if (RenderingOrder(seriesInRenderingOrder[i] as Series) > RenderingOrder(seriesInRenderingOrder[j] as Series))
                    {
                        SeriesBase dum = seriesInRenderingOrder[i];
                        seriesInRenderingOrder[i] = seriesInRenderingOrder[j];
                        seriesInRenderingOrder[j] = dum;
                    }
                }
            }


        }

        //used as utility by ComputeRenderingOrder
        private int RenderingOrder(Series s)
        {
            // Lower ranks are drawn first: areas, then bars, then lines, then every other kind.
            if (s.IsAreaKind)
            {
                return 1;
            }
            if (s.IsBarKind)
            {
                return 2;
            }
            if (s.IsLineKind)
            {
                return 3;
            }
            return 4;
        }

        //The visuals of any series object is inserted above mainCanvas, in correct order
        internal void PopulateMainVisual(Canvas mainCanvas)
        {
            // A pie chart uses its prebuilt "Main" visual when one exists. Otherwise only the
            // non-bar visuals are added.
            if (OwningChart is PieChart)
            {
                FrameworkElement c = ObjectModelNode.Visual["Main"] as FrameworkElement;
                if (c != null)
                {
                    mainCanvas.Children.Add(c);
                    return;
                }
                PopulateMainVisualNonBars(mainCanvas);
                return;
            }
            // The order of addition sets the layering: area walls, then area bodies, then sorted
            // bars, then every other visual on top.
            PopulateAreas(mainCanvas, true);
            PopulateAreas(mainCanvas, false);
            Collection<DataPoint> barPoints = new Collection<DataPoint>();
            PopulateBarDataPointCollection(barPoints);


            SortBarsAndPopulateMainVisual(mainCanvas, barPoints);
            PopulateMainVisualNonBars(mainCanvas);
        }

        //Utility for PopulateMainVisual, hand on to Series object to actually do the work, and sorting with regard to all sub series.
        internal void PopulateAreas(Canvas mainCanvas, bool addingWals)
        {
            for (int i = 0; i < SubSeries.Count; i++)
            {
                if (SubSeries[i].Visible)
                {
                    Series series = SubSeries[i] as Series;
                    if (series != null)
                    {
                        if (series.ActualChartKind == ChartKind.Area || series.ActualChartKind == ChartKind.Area2D)
                        {
                            // Called twice by `PopulateMainVisual`: first for the walls of every
                            // area, then for the area bodies, so no wall is drawn over an area
                            // body.
                            FrameworkElement visual = series.ObjectModelNode.Visual[addingWals ? "AreaWall" : "Main"] as FrameworkElement;
                            if (visual != null)
                            {
                                mainCanvas.Children.Add(visual);
                            }
                        }
                    }
                    else
                    {
                        (SubSeries[i] as CompositeSeries).PopulateAreas(mainCanvas, addingWals);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any sub series, searched recursively, reports data points.
        /// </summary>
        internal override bool HasDataPoints()
        {
            foreach (SeriesBase s in SubSeries)
            {
                if (s.HasDataPoints())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bar points from every sub series are collected into one list, so the bars can be sorted
        /// together across the whole tree.
        /// </summary>
        internal override void PopulateBarDataPointCollection(Collection<DataPoint> collection)
        {
            if (this.Visible)
            {
                foreach (SeriesBase s in SubSeries)
                {
                    s.PopulateBarDataPointCollection(collection);
                }
            }
        }

        /// <summary>
        /// An invisible composite contributes nothing; visible ones leave visibility of each child
        /// to that child.
        /// </summary>
        internal override void PopulateMainVisualNonBars(Canvas canvas)
        {
            if (this.Visible)
            {
                foreach (SeriesBase s in SubSeries)
                {
                    s.PopulateMainVisualNonBars(canvas);
                }
            }
        }

        //This method is also used for sorting the curves.
        private void SortBarsAndPopulateMainVisual(Canvas barCanvas, Collection<DataPoint> barPoints)
        {
            int count = barPoints.Count;
            if (count == 0)
            {
                return;
            }

            // In 3D, bars are ordered by distance from the viewpoint. The closest bar gets ZIndex
            // 0, and each farther bar gets a lower ZIndex, so nearer bars cover farther ones.
            if (CoordinateSystem.Is3D)
            {
                int[] indices = new int[count];
                double[] distances = new double[count];
                for (int i = 0; i < count; i++)
                {
                    indices[i] = i;
                    distances[i] = barPoints[i].DistanceFromViewPoint();
                }
                // Sorts the distances in ascending order and moves the original indices along with
                // them, so indices[0] is the nearest bar.
                Array.Sort<double, int>(distances, indices);
                for (int i = 0; i < count; i++)
                {
                    int k = indices[i];
                    if (barPoints[k].MainVisual != null)
                    {
                        // At i = 0 the ZIndex is 0, at i = 1 it is -1, and so on. Bars without a
                        // visual are skipped, but they still use up a ZIndex value.
                        barPoints[k].MainVisual.SetValue(Panel.ZIndexProperty, -i);
                        barCanvas.Children.Add(barPoints[k].MainVisual);
                    }
                }
                return;
            }
            // In 2D, bars keep their collection order, so later ones are drawn above earlier ones.
            for (int i = 0; i < count; i++)
            {
                if (barPoints[i].MainVisual != null)
                {
                    barCanvas.Children.Add(barPoints[i].MainVisual);
                }
            }
        }

        //The visuals of any series object is inserted into the canvas, in correct order
        internal void PopulateCanvasByVisualName(string visualName, Canvas canvas)
        {
            if (canvas == null)
            {
                return;
            }
            foreach (SeriesBase item in SubSeries)
            {
                if (item.Visible)
                {
                    if (item is CompositeSeries)
                    {
                        (item as CompositeSeries).PopulateCanvasByVisualName(visualName, canvas);
                    }
                    else
                    {
                        Series series = item as Series;
                        // A series without a data source cache is skipped, and the walk goes on
                        // with the sub series after it.
                        if (series.ActualDataSourceCasche == null)
                        {
                            continue;
                        }
                        // Only data points in the visible index range are added; both ends of the
                        // range are inclusive.
                        int i0 = series.Ix0Visible;
                        int i1 = series.Ix1Visible;
                        for (int i = i0; i <= i1; i++)
                        {
                            ChartVisual visualElem = series.DataPoints[i].ObjectModelNode.Visual;
                            if (visualElem != null)
                            {
                                FrameworkElement f = visualElem[visualName] as FrameworkElement;
                                if (f != null)
                                {
                                    canvas.Children.Add(f);
                                }
                            }
                        }
                        // Also adds the element with the same name from the per-series visual
                        // stored under the series Id, unless that element already has a parent.
                        ChartVisual cm = ObjectModelNode.Visual[item.Id] as ChartVisual;
                        if (cm != null)
                        {
                            FrameworkElement f = cm[visualName] as FrameworkElement;
                            {
                                if (f != null)
                                {
                                    if (f.Parent == null)
                                    {
                                        canvas.Children.Add(f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts visible direct children that share the X range. A nested composite counts once,
        /// however many of its own children share it.
        /// </summary>
        internal override int NumberOfSeriesSharingXRange()
        {
            int n = 0;
            foreach (SeriesBase item in this.SubSeries)
            {
                if (item.Visible)
                {
                    n += item.NumberOfSeriesSharingXRange() > 0 ? 1 : 0;
                }
            }
            return n;
        }

        /// <summary>
        /// An XY or radar owning chart fixes the category. Otherwise the categories of the sub
        /// series are merged.
        /// </summary>
        internal override ChartCategory GetChartCategory()
        {
            ChartBase chart = OwningChart;

            if (chart is XYChart)
            {
                return ChartCategory.XYChart;
            }
            if (chart is RadarChart)
            {
                return ChartCategory.Radar;
            }

            // Unknown children are ignored. The first known category is kept, and a second,
            // different one, or any Conflicting child, returns Conflicting.
            ChartCategory theCategory = ChartCategory.Unknown;
            foreach (SeriesBase s in SubSeries)
            {
                ChartCategory category = s.GetChartCategory();
                if (category == ChartCategory.Conflicting)
                {
                    return ChartCategory.Conflicting;
                }
                if (category != ChartCategory.Unknown)
                {
                    if (theCategory == ChartCategory.Unknown)
                    {
                        theCategory = category;
                    }
                    else if (theCategory != category)
                    {
                        return ChartCategory.Conflicting;
                    }
                }
            }

            return theCategory;
        }

        /// <summary>
        /// The click is offered to sub series in collection order until one marks it handled.
        /// </summary>
        internal override void HandleMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e)
        {
            foreach (SeriesBase s in SubSeries)
            {
                s.HandleMouseLeftButtonDown(sender, e);
                if (e.Handled)
                {
                    return;
                }
            }
        }

        internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
        {
            ChartCategory category = this.GetChartCategory();
            
            // Walks from the last series in rendering order, which is drawn on top, so the topmost
            // visible series under the point is found first.
            for (int i = SeriesInRenderingOrder.Length - 1; i >= 0; i--)
            {
                var series = SeriesInRenderingOrder[i];
                if (series.Visible)
                {
                    series.GetActiveObjects(position, ref activeSeries, ref activePoint);
                    if (activeSeries != null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// False when this composite has its own Y axis. Otherwise true if any simple sub series
        /// without its own axis is found, searching nested composites recursively.
        /// </summary>
        internal bool NeedsGlobalYAxis()
        {
            if (this.OwnYAxis != null)
            {
                return false;
            }
            
            foreach (SeriesBase ss in SubSeries)
            {
                if (ss is Series)
                {
                    if (ss.OwnYAxis == null)
                    {
                        return true;
                    }
                }
                else
                {
                    if ((ss as CompositeSeries).NeedsGlobalYAxis())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the depth-first position of s among leaf series; offset carries the count of
        /// leaves already passed. For [A, C{B, D}, E] and offset 0, searching for D gives 2. When s
        /// is not found it returns -1, with offset advanced by the number of leaves passed.
        /// </summary>
        internal int SeriesIndex(ref int offset, Series s)
        {
            for (int i = 0; i < SubSeries.Count; i++)
            {               
                Series cs = SubSeries[i] as Series;
                if (cs != null)
                {
                    if (s == cs)
                    {
                        return offset;
                    }
                    offset += 1;
                }
                else
                {
                    CompositeSeries cps = SubSeries[i] as CompositeSeries;
                    int j = cps.SeriesIndex(ref offset, s);
                    if (j >= 0)
                    {
                        return j;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Only visible sub series contribute legend items, in collection order.
        /// </summary>
        internal override void PopulateLegendItemCollection(LegendItemCollection itemCollection, Legend legend)
        {
            foreach (SeriesBase s in SubSeries)
            {
                if (s.Visible)
                {
                    s.PopulateLegendItemCollection(itemCollection, legend);
                }
            } 
        }


        /// <summary>
        /// Applies only when this composite is visible, and only to visible sub series, which apply
        /// it to their own points.
        /// </summary>
        public override void SelectAllPoints(bool select)
        {
            if (this.Visible)
            {
                foreach (SeriesBase s in SubSeries)
                {
                    if (s.Visible)
                    {
                        s.SelectAllPoints(select);
                    }
                }
            }
        }

        /// <summary>
        /// Sets `Selected` on every visible leaf series reached through visible composites; nothing
        /// changes when this composite is invisible.
        /// </summary>
        public void SelectAllSeries(bool select)
        {
            if (this.Visible)
            {                
                foreach (SeriesBase s in SubSeries)
                {
                    if (s.Visible)
                    {
                        if (s is CompositeSeries)
                        {
                            (s as CompositeSeries).SelectAllSeries(select);
                        }
                        else
                        {
                            (s as Series).Selected = select;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find a sub-series by id string. This method searches this instance and its nested composite series.
        /// </summary>
        /// <param name="seriesBaseId">Id of the series to look for</param>
        /// <returns>Series object, or NULL when not found.</returns>
        public SeriesBase GetSeries(string seriesBaseId)
        {
            // The search is depth-first, and each item is checked before its descendants, so the
            // first match in that order wins when Ids repeat.
            foreach (SeriesBase item in this.SubSeries)
            {
                if (item.Id == seriesBaseId)
                {
                    return item;
                }
                if (item is CompositeSeries)
                {
                    SeriesBase ss = (item as CompositeSeries).GetSeries(seriesBaseId);
                    if (ss != null)
                    {
                        return ss;
                    }
                }
            }
            return null;
        }

        #region IPropertyProvider Members

        /// <summary>
        /// A property lookup by name resolves to the sub series with that Id, searched through
        /// nested composites.
        /// </summary>
        public object GetProperty(string name)
        {
            return GetSeries(name);
        }

        #endregion

        /// <summary>
        /// Runs on every change to `SubSeries`, including changes made while restoring dynamic
        /// parents.
        /// </summary>
        private void SubSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change can alter the rendering order, so the cache is dropped and rebuilt on
            // next use.
            seriesInRenderingOrder = null;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                System.Collections.IEnumerator enumerator = e.NewItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    SeriesBase newSeries = enumerator.Current as SeriesBase;
                    if (newSeries != null)
                    {
                        // New sub series are attached under this series' object model node, and
                        // `Owner` is set to this composite; only Add actions do this.
                        ObjectModelNode.AddCollectionPropertyChild(newSeries.ObjectModelNode, "SubSeries");
                        newSeries.Owner = this;
                    }
                }
            }

            // The palette is refreshed on every kind of change while the series belongs to a
            // chart.
            if (this.OwningChart != null)
            {
                this.OwningChart.UpdateDefaultPalette();
            }
        }
    }
}
