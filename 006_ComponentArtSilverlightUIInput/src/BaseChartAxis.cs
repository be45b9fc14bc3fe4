using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Input {

    /// <summary>
    /// A DependencyProperty-based implementation of ISliderAxis for any axis.
    /// </summary>
    public class BaseChartAxis : Control, ISliderAxis {

        /// <summary>
        /// Wraps another ISliderAxis (Chart) and forwards every axis query to it. The queries are
        /// only forwarded once the wrapped axis has passed isValidChart; before that they return
        /// null or NaN.
        /// </summary>
        public BaseChartAxis() {
            this.DefaultStyleKey = typeof(BaseChartAxis);
        }

        #region DependencyProperty_declarations

        public static readonly DependencyProperty ChartProperty =
            DependencyProperty.Register("Chart", typeof(ISliderAxis), typeof(BaseChartAxis), new PropertyMetadata(OnChartPropertyChanged));

        #endregion

        #region DependencyProperty_wrappers

        public ISliderAxis Chart {
            get { return (ISliderAxis)GetValue(ChartProperty); }
            set { SetValue(ChartProperty, value); }
        }
        Orientation _localOrientation = Orientation.Horizontal;

        private static void OnChartPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e) {
            BaseChartAxis target = d as BaseChartAxis;
            if (target != null) {
                // The handler is detached from the old axis so it no longer drives this wrapper.
                if (e.OldValue is ISliderAxis) {
                    (e.OldValue as ISliderAxis).AxisChanged -= target.ChartAxis_AxisChanged;
                }
                target.OnChartChanged();
            }
        }

        private void OnChartChanged() {
            if (Chart != null) {
                // Removing before adding keeps exactly one subscription when OnChartChanged runs
                // again from OnApplyTemplate.
                Chart.AxisChanged -= ChartAxis_AxisChanged;
                Chart.AxisChanged += ChartAxis_AxisChanged;
                // The orientation set on the wrapper before the chart was attached is pushed down
                // to the chart.
                Chart.AxisOrientation = _localOrientation;
            }
            if (_rootLayout != null) {
                _rootLayout.Children.Clear();
                // The chart is hosted as the only child of RootLayout; a null Chart, or one that
                // is not a FrameworkElement, leaves RootLayout empty.
                FrameworkElement chartElement = Chart as FrameworkElement;
                if (chartElement != null) _rootLayout.Children.Add(chartElement);
                this.UpdateLayout();
            }

            // Readiness is re-evaluated on every chart change, so a chart that cannot yet answer
            // queries keeps the wrapper returning null or NaN.
            _axisInitialized = isValidChart();
            if (isChartReady) fireAxisChanged();
        }


        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            _rootLayout = GetTemplateChild("RootLayout") as Grid;
            OnChartChanged();
        }

        #region virtual_axis_participation

        /// <summary>
        /// Gets the axis value for the given physical pixel unit.
        /// </summary>
        /// <param name="pixel">The pixel.</param>
        /// <returns>An Object representing the axis value.</returns>
        public virtual Object GetAxisValue(Double pixel) {
            if (isChartReady) {
                return Chart.GetAxisValue(pixel);
            }
            else return null;
        }

        /// <summary>
        /// Gets the physical pixel position for the axis value.
        /// </summary>
        /// <param name="o">The axis value object.</param>
        /// <param name="edge">LeftOrTop for the position of the left or top edge. RightOrBottom for the position of the right or bottom edge.</param>        
        /// <returns>A Double representing the physical pixel.</returns>
        public virtual Double GetPositionForAxisValue(Object o, SliderAxisValueRangeEdges edge) {
            if (isChartReady && o != null) {
                return Chart.GetPositionForAxisValue(o, edge);
            }
            else return Double.NaN;
        }

        /// <summary>
        /// Traverses the axis.
        /// </summary>
        /// <param name="fromObj">The value object from which to step along the axis.</param>
        /// <param name="direction">Optional. The direction in which to return the next axis value. 
        /// If the direction is Increasing, the axis for the increasing value in the domain should be 
        /// returned; similarly, if the TraversalDirection is Decreasing, the axis for the decreasing 
        /// value in the domain should be returned.
        /// </param>
        /// <param name="step">Optional. The size of the step. Valid values are SingleMajorTickMark, SingleMinorTickMark.</param>
        /// <returns>The axis value object for the new position along the axis, or nothing to indicate 
        /// that the axis traversal in the indicated direction is invalid.</returns>
        public virtual Object GetAxisValue(Object fromObj,
            SliderTickMarkTraversalDirection direction,
            SliderTickMarkKind step) {

            if (isChartReady) {
                return Chart.GetAxisValue(fromObj, direction, step);
            }
            else return null;
        }

        public virtual Orientation AxisOrientation {
            get {
                if (isChartReady) {
                    return Chart.AxisOrientation;
                }
                else return _localOrientation;
            }
            set {
                if (isChartReady) {
                    Chart.AxisOrientation = value;
                }
                // The value is always stored locally, so it still applies to a chart attached
                // later.
                _localOrientation = value;
            }
        }

        public virtual event EventHandler AxisChanged;

        /// <summary>
        /// Gets the value object for the minimum value of the axis.
        /// </summary>
        /// <returns>Axis value object representing the minimum value of the axis.</returns>
        /// <remarks>
        /// Axes which support this operation should expose the return value's type through the Owner object.
        /// A null return value specifies that the axis has no defined minimum value.
        /// </remarks>
        public virtual Object GetAxisMinimum() {
            if (isChartReady) {
                return Chart.GetAxisMinimum();
            }
            else return null;
        }

        /// <summary>
        /// Gets the value object for the maximum value of the axis.
        /// </summary>        
        /// <returns>Axis value object representing the maximum value of the axis.</returns>
        /// <remarks>
        /// Axes which support this operation should expose the return value's type through the Owner object.
        /// A null return value specifies that the axis has no defined maximum value.
        /// </remarks>
        public virtual Object GetAxisMaximum() {
            if (isChartReady) {
                return Chart.GetAxisMaximum();
            }
            else return null;
        }

        #endregion

        #endregion

        #region miscellaneous_methods

        #region initialization_and_axis_changed

        /// <summary>
        /// Private field for the _rootLayout element of the Template.
        /// </summary>
        private Grid _rootLayout;

        private Boolean _axisInitialized = false;

        /// <summary>
        /// Probes the chart with a full round trip: minimum and maximum must be non-null, the pixel
        /// for the minimum must pass RangeSlider.isValidPosition, and mapping that pixel back must
        /// not throw. Any exception counts as not valid.
        /// </summary>
        internal bool isValidChart() {
            if (this.Chart == null) return false;
            Boolean myIsValidChart = true;
            try {
                Object myAxisMin = Chart.GetAxisMinimum();
                if (myAxisMin == null || Chart.GetAxisMaximum() == null) {
                    myIsValidChart = false;
                }
                else {
                    Double myPositionForMinAxisValue = Chart.GetPositionForAxisValue(myAxisMin, SliderAxisValueRangeEdges.Center);

                    if (!RangeSlider.isValidPosition(myPositionForMinAxisValue)) {
                        myIsValidChart = false;
                    }


                    Chart.GetAxisValue(myPositionForMinAxisValue);
                }
            }
            catch {
                myIsValidChart = false;
            }
            return myIsValidChart;
        }

        /// <summary>
        /// Gets a value indicating whether [is chart ready].
        /// </summary>
        internal Boolean isChartReady {
            get {
                return Chart != null && _axisInitialized;
            }
        }

        /// <summary>
        /// Readiness is rechecked on each change from the wrapped axis, because its range or size
        /// may have become usable, or unusable.
        /// </summary>
        internal void ChartAxis_AxisChanged(object sender, EventArgs e) {
            _axisInitialized = isValidChart();
            if (isChartReady) fireAxisChanged(e);
        }

        #endregion

        #region events

        internal virtual void fireAxisChanged(EventArgs e) {
            if (AxisChanged != null) AxisChanged(this, e);
        }

        internal void fireAxisChanged() {
            fireAxisChanged(new EventArgs());
        }

        #endregion

        #endregion


    }
}
