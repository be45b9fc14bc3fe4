/*
 * Snaps a chart axis to a set of "master" pixel positions so that values, pixels and
 * keyboard-style steps all land on those positions. The positions are built by walking from the
 * axis minimum in jumps of SingleValueRange major steps, with the maximum's position appended if
 * it is not already within 4 pixels of the last one. They are rebuilt on each axis-changed
 * notification, and built lazily on first lookup if still empty. Positions for that walk come from
 * the base class's unsnapped methods, while the public overrides return snapped results.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Input
{

    /// <summary>
    /// A DependencyProperty-based implementation of ISliderAxis for chart axis.
    /// </summary>
    public class ChartAxis : BaseChartAxis {

        public ChartAxis() {
            this.masterDataPointPositions = new Collection<Double>();
        }

        /// <summary>
        /// Returns the axis value at the master position nearest to o's rounded center pixel, or
        /// null if that pixel throws or no positions exist. For example, with positions 0, 50 and
        /// 100 and a pixel of 60, the scan stops with _lt = 50 and _gt = 100; 50 is nearer, so the
        /// value at 50 is returned.
        /// </summary>
        public virtual Object GetNearestMasterDataPoint(Object o) {
            double myPosition = 0;
            try {
                // Uses the base method because the override would snap first and recurse back into
                // this method.
                myPosition = Math.Round(base.GetPositionForAxisValue(o, SliderAxisValueRangeEdges.Center));
            }
            catch { return null; }

            if (this.masterDataPointPositions.Count == 0) {
                this.populateMasterPointsCollection();
            }

            if (this.masterDataPointPositions.Count > 0) {
                Double _lt = masterDataPointPositions[0];
                Double _gt = _lt;
                foreach (Double pointPosition in masterDataPointPositions) {
                    double myDouble = (Double)pointPosition;
                    if (Math.Round(_lt) <= myPosition && myPosition <= Math.Round(myDouble)) {
                        _gt = myDouble;
                        break;
                    }
                    _lt = myDouble;
                }

                // Pixels past the last stored position snap to that last position.
                if (myPosition > this.masterDataPointPositions[this.masterDataPointPositions.Count - 1])
                    return base.GetAxisValue(this.masterDataPointPositions[this.masterDataPointPositions.Count - 1]);

                // On a tie, the lower position _lt wins.
                if (Math.Abs(_lt - myPosition) > Math.Abs(_gt - myPosition)) {
                    return base.GetAxisValue(_gt); ;
                }
                else {
                    return base.GetAxisValue(_lt);
                }
            }

            return null;
        }

        #region virtual_axis_participation_overrides

        /// <summary>
        /// Snaps o before converting, so every returned pixel is a master position.
        /// </summary>
        public override Double GetPositionForAxisValue(Object o, SliderAxisValueRangeEdges edge) {
            return base.GetPositionForAxisValue(GetNearestMasterDataPoint(o), edge);
        }

        Collection<Double> masterDataPointPositions;


        /// <summary>
        /// Rebuilds the positions before listeners run, so handlers already see the new snapping.
        /// </summary>
        internal override void fireAxisChanged(EventArgs e) {
            populateMasterPointsCollection();
            base.fireAxisChanged(e);
        }

        /// <summary>
        /// Does nothing until the chart is ready, leaving any earlier positions in place.
        /// </summary>
        private void populateMasterPointsCollection() {
            if (isChartReady) {
                Double myPos;

                Object myAxisMin = GetAxisMinimum();
                myPos = Math.Round(base.GetPositionForAxisValue(myAxisMin, SliderAxisValueRangeEdges.Center));
                Double myMaxRangeMax = Math.Round(base.GetPositionForAxisValue(GetAxisMaximum(), SliderAxisValueRangeEdges.Center));

                this.masterDataPointPositions.Clear();

                Object valueIterator = myAxisMin;
                myPos = base.GetPositionForAxisValue(myAxisMin, SliderAxisValueRangeEdges.Center);
                // Adds the current position while its rounded pixel does not pass the rounded
                // maximum; the walk ends early when traversal returns null.
                while (Math.Round(myPos) <= myMaxRangeMax) {
                    this.masterDataPointPositions.Add(myPos);
                    // With SingleValueRange = 3, each stored point is three major steps after the
                    // previous one.
                    for (int i = 0; i < SingleValueRange; i++) {
                        valueIterator = base.GetAxisValue(valueIterator, 
                            SliderTickMarkTraversalDirection.Next, 
                            SliderTickMarkKind.Major);
                        if (valueIterator == null) break;
                    }
                    if (valueIterator == null) break;
                    myPos = base.GetPositionForAxisValue(valueIterator, 
                        SliderAxisValueRangeEdges.Center);
                }
                if (Math.Abs(this.masterDataPointPositions[this.masterDataPointPositions.Count - 1] - myMaxRangeMax) > 4)
                    this.masterDataPointPositions.Add(myMaxRangeMax);
            }

        }

        /// <summary>
        /// Converts the pixel to a raw value, then snaps it to the nearest master point.
        /// </summary>
        public override object GetAxisValue(double pixel) {
            return GetNearestMasterDataPoint(base.GetAxisValue(pixel));
        }

        public override object GetAxisValue(object fromObj,
            SliderTickMarkTraversalDirection direction,
            SliderTickMarkKind step) {
            Object myTarg = fromObj;
            // Keeps stepping until the snapped result moves off fromObj's snapped pixel, so small
            // steps that snap back to the same point are skipped; a null step ends the loop.
            while (compareAxisValues(GetNearestMasterDataPoint(myTarg), fromObj) == 0 && myTarg != null) {
                myTarg = base.GetAxisValue(myTarg, direction, step);
            }
            if (myTarg != null) myTarg = GetNearestMasterDataPoint(myTarg);
            return myTarg;
        }

        #endregion


        #region miscellaneous_methods

        #region DependencyProperty_declarations

        public static readonly DependencyProperty SingleValueRangeProperty =
            DependencyProperty.Register("SingleValueRange", typeof(int), typeof(ChartAxis), new PropertyMetadata(1, OnSingleValueRangePropertyChanged));

        #endregion

        #region DependencyProperty_wrappers

        /// <summary>
        /// The number of data points-per-major-tickmark-interval
        /// </summary>
        public int SingleValueRange {
            get { return (int)GetValue(SingleValueRangeProperty); }
            set { SetValue(SingleValueRangeProperty, value); }
        }

        private static void OnSingleValueRangePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e) {
            ChartAxis target = d as ChartAxis;
            if (target != null) {
                target.OnSingleValueRangeChanged();
            }
        }

        /// <summary>
        /// Goes through the virtual fireAxisChanged, so the positions are rebuilt with the new
        /// interval.
        /// </summary>
        private void OnSingleValueRangeChanged() {
            fireAxisChanged();
        }

        #endregion

        /// <summary>
        /// Compares snapped, rounded center pixels rather than the values themselves; reports equal
        /// whenever the chart is not ready.
        /// </summary>
        internal int compareAxisValues(Object x, Object y) {
            if (isChartReady == false) return 0;
            return Math.Round(GetPositionForAxisValue(x, SliderAxisValueRangeEdges.Center)).CompareTo(Math.Round(GetPositionForAxisValue(y, SliderAxisValueRangeEdges.Center)));
        }

        #endregion

    }
}
