/*
 * Maps one chart axis between data values, the dimension's logical coordinates, target coordinates
 * along the axis and device pixels, and keeps the axis range. Values arrive through RegisterValue
 * or a scan of the data source, which create the DataDimension from the type of the first value
 * and track global and visible min/max. Those bounds are widened to include the reference value
 * and padded, and computed, explicit and visible bounds take priority over them to give
 * ActualMinValue and ActualMaxValue. ActualLogicalMinValue and ActualLogicalMaxValue turn that
 * range into logical coordinates, and Logical2Target, Target2Device and their inverses scale
 * linearly or logarithmically between it and the spans given to SetTargetRanges, which must be
 * called before the conversions give useful numbers. Change callbacks copy several dependency
 * properties into plain internal properties that the range calculations read.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Collections;

    /// <summary>
    /// Dependency object, so axis settings such as MinValue, Logarithmic and ReferenceValue can be
    /// set and bound like other chart properties; each instance holds its own dimension, registered
    /// bounds and target spans.
    /// </summary>
    internal class AxisCoordinatesMapping : DependencyObject
    {
        /// <summary>
        /// The internal copies start at the dependency-property defaults (UseReferenceValue true,
        /// Logarithmic false). InternalReferenceValue starts as NaN rather than the 0.0 default, so
        /// ActualReferenceValue falls back to 0, or 1 on a logarithmic axis, until ReferenceValue
        /// is actually changed.
        /// </summary>
        public AxisCoordinatesMapping()
        {
            this.AllowFractionalPointRange = false;
            this.InternalReferenceValue = double.NaN;
            this.InternalUseReferenceValue = this.UseReferenceValue;
            this.InternalLogarithmic = this.Logarithmic;

            this.InitializeComputedMinMaxValues();
        }

        /// <summary>
        /// Clears the computed bounds so ActualGlobalMinValue and ActualGlobalMaxValue fall back to
        /// the padded registered bounds; the dimension, if one exists, resets its own computed
        /// bounds too.
        /// </summary>
        internal void InitializeComputedMinMaxValues()
        {
            this.ComputedMaxValue = null;
            this.ComputedMinValue = null;
            if (this.dimension != null)
            {
                this.dimension.InitializeComputedMinMaxValues();
            }
        }

        public double ReferenceValue
        {
            get { return (double)this.GetValue(AxisCoordinatesMapping.ReferenceValueProperty); }
            set { this.SetValue(AxisCoordinatesMapping.ReferenceValueProperty, value); }
        }

        public static readonly DependencyProperty ReferenceValueProperty =
                DependencyProperty.Register("ReferenceValue", typeof(double), typeof(AxisCoordinatesMapping), new PropertyMetadata(0.0, new PropertyChangedCallback(OnReferenceValueChanged)));

        /// <summary>
        /// Mirrors the new value into InternalReferenceValue, which ActualReferenceValue reads;
        /// once any value is set, even 0, the NaN fallback no longer applies.
        /// </summary>
        private static void OnReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping) o;
            m.InternalReferenceValue = (double)e.NewValue;
        }

        public bool UseReferenceValue
        {
            get { return (bool)this.GetValue(AxisCoordinatesMapping.UseReferenceValueProperty); }
            set { this.SetValue(AxisCoordinatesMapping.UseReferenceValueProperty, value); }
        }

        public static readonly DependencyProperty UseReferenceValueProperty =
                DependencyProperty.Register("UseReferenceValue", typeof(bool), typeof(AxisCoordinatesMapping), new PropertyMetadata(true, new PropertyChangedCallback(OnUseReferenceValueChanged)));

        /// <summary>
        /// Mirrors the flag into InternalUseReferenceValue, which decides whether registered bounds
        /// are widened to the reference value and whether ActualReferenceValue is clamped into the
        /// range instead.
        /// </summary>
        private static void OnUseReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping) o;
            m.InternalUseReferenceValue = (bool)e.NewValue;
        }

        /// <summary>
        /// Read directly by Logical2Target and Target2Logical, which swap the two ends of the
        /// target span when it is true.
        /// </summary>
        public bool Reversed
        {
            get { return (bool)this.GetValue(AxisCoordinatesMapping.ReversedProperty); }
            set { this.SetValue(AxisCoordinatesMapping.ReversedProperty, value); }
        }

        public static readonly DependencyProperty ReversedProperty =
                DependencyProperty.Register("Reversed", typeof(bool), typeof(AxisCoordinatesMapping), new PropertyMetadata(new PropertyChangedCallback(OnReversedChanged)));

        private static void OnReversedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping)o;
            // do nothing now...
        }

        public bool Logarithmic
        {
            get { return (bool)this.GetValue(AxisCoordinatesMapping.LogarithmicProperty); }
            set { this.SetValue(AxisCoordinatesMapping.LogarithmicProperty, value); }
        }

        public static readonly DependencyProperty LogarithmicProperty =
                DependencyProperty.Register("Logarithmic", typeof(bool), typeof(AxisCoordinatesMapping), new PropertyMetadata(false, new PropertyChangedCallback(OnLogarithmicChanged)));

        /// <summary>
        /// Mirrors the flag into InternalLogarithmic, which only ActualReferenceValue reads; the
        /// conversion methods read Logarithmic itself.
        /// </summary>
        private static void OnLogarithmicChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping)o;
            m.InternalLogarithmic = (bool)e.NewValue;
        }

        /// <summary>
        /// Base used by the logarithmic paths of Logical2Target and Target2Logical; defaults to 10.
        /// </summary>
        public int LogarithmBase
        {
            get { return (int)this.GetValue(AxisCoordinatesMapping.LogarithmBaseProperty); }
            set { this.SetValue(AxisCoordinatesMapping.LogarithmBaseProperty, value); }
        }

        public static readonly DependencyProperty LogarithmBaseProperty =
                DependencyProperty.Register("LogarithmBase", typeof(int), typeof(AxisCoordinatesMapping), new PropertyMetadata(10, new PropertyChangedCallback(OnLogarithmBaseChanged)));

        /// <summary>
        /// Bases of 1 or less are passed to Utils.ExceptionHandler; the callback does not change
        /// the stored value, and it runs only on change, so the default is not checked.
        /// </summary>
        private static void OnLogarithmBaseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping)o;

            if ((int)e.NewValue <= 1)
            {
                Utils.ExceptionHandler(new Exception("Logartihm base <= 1 is not allowed."));
            }
        }

        public object MinValue
        {
            get { return (object)this.GetValue(AxisCoordinatesMapping.MinValueProperty); }
            set { this.SetValue(AxisCoordinatesMapping.MinValueProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty =
                DependencyProperty.Register("MinValue", typeof(object), typeof(AxisCoordinatesMapping), new PropertyMetadata(null, new PropertyChangedCallback(OnMinValueChanged)));

        /// <summary>
        /// Keeps the explicit minimum in MinValueShadow, the second choice of ActualMinValue. It
        /// then moves the logical minimum to that value, and through the ActualLogicalMinValue
        /// setter this also sets VisibleMinValue, the first choice.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping)o;
            m.MinValueShadow = e.NewValue;
            m.UpdateActualLogicalMinValue(e.NewValue);
        }

        public object MaxValue
        {
            get { return (object)this.GetValue(AxisCoordinatesMapping.MaxValueProperty); }
            set { this.SetValue(AxisCoordinatesMapping.MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
                DependencyProperty.Register("MaxValue", typeof(object), typeof(AxisCoordinatesMapping), new PropertyMetadata(null, new PropertyChangedCallback(OnMaxValueChanged)));

        /// <summary>
        /// Same as the minimum: stores MaxValueShadow, then updates the logical maximum and,
        /// through its setter, VisibleMaxValue.
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping m = (AxisCoordinatesMapping)o;
            m.MaxValueShadow = e.NewValue;
            m.UpdateActualLogicalMaxValue(e.NewValue);
        }

        /// <summary>
        /// While true, UpdateActualLogicalMinValue and UpdateActualLogicalMaxValue keep the exact
        /// logical position of the value rather than its width-fraction 0 or 1 position.
        /// </summary>
        internal bool InScrolling { get; set; }

        /// <summary>
        /// Takes the first non-null of VisibleMinValue, the explicit MinValue and the global
        /// minimum built from computed or registered data.
        /// </summary>
        public object ActualMinValue
        {
            get
            {
                if (this.VisibleMinValue != null)
                {
                    return this.VisibleMinValue;
                }

                if (this.MinValueShadow != null)
                {
                    return this.MinValueShadow;
                }

                return this.ActualGlobalMinValue;
            }
        }

        public object ActualMaxValue
        {
            get
            {
                if (this.VisibleMaxValue != null)
                {
                    return this.VisibleMaxValue;
                }

                if (this.MaxValueShadow != null)
                {
                    return this.MaxValueShadow;
                }

                return this.ActualGlobalMaxValue;
            }
        }

        /// <summary>
        /// A computed maximum, such as the reference value stored by AdjustRangeWithReferenceValue,
        /// overrides the padded registered maximum.
        /// </summary>
        internal object ActualGlobalMaxValue
        {
            get
            {
                if (this.ComputedMaxValue != null)
                {
                    return this.ComputedMaxValue;
                }

                return this.ActualRegisteredMaxValue;
            }
        }

        internal object ActualGlobalMinValue
        {
            get
            {
                if (this.ComputedMinValue != null)
                {
                    return this.ComputedMinValue;
                }

                return this.ActualRegisteredMinValue;
            }
        }

        /// <summary>
        /// Copies of MinValue and MaxValue, written only by their change callbacks, so reading them
        /// needs no GetValue call.
        /// </summary>
        internal object MinValueShadow { get; private set; }
        internal object MaxValueShadow { get; private set; }
        /// <summary>
        /// Data-space bounds derived from the logical bounds whenever ActualLogicalMinValue or
        /// ActualLogicalMaxValue is assigned; they become null when the assigned value is NaN.
        /// </summary>
        internal object VisibleMaxValue { get; set; }
        internal object VisibleMinValue { get; set; }

        /// <summary>
        /// NaN means no cached logical minimum. Assigning NaN through the setter clears both this
        /// cache and VisibleMinValue, so the getter again derives the value from ActualMinValue.
        /// </summary>
        double actualLogicalMinValue = double.NaN;
        public double ActualLogicalMinValue
        {
            get
            {
                if (!double.IsNaN(this.actualLogicalMinValue))
                {
                    return this.actualLogicalMinValue;
                }

                // With no range value or no dimension the logical minimum is 0.
                if (this.ActualMinValue == null || this.Dimension == null)
                {
                    return 0;
                }

                // Fractional ranges use the exact logical position of the bound; otherwise the
                // dimension's LogicalMin gives the coordinate used as the lower end.
                if (this.AllowFractionalPointRange)
                {
                    return this.Dimension.Logical(ActualMinValue);
                }

                return this.Dimension.LogicalMin(ActualMinValue);
            }
            internal set
            {
                this.actualLogicalMinValue = value;
                // The data value is recomputed from the logical one, so VisibleMinValue wins in
                // ActualMinValue from now on. For example, assigning 2.5 caches 2.5 and sets
                // VisibleMinValue to whatever the dimension maps 2.5 back to.
                VisibleMinValue = this.Logical2Data(actualLogicalMinValue);
            }
        }

        double actualLogicalMaxValue = double.NaN;
        public double ActualLogicalMaxValue
        {
            get
            {
                if (!double.IsNaN(this.actualLogicalMaxValue))
                {
                    return this.actualLogicalMaxValue;
                }

                if (this.ActualMaxValue == null || this.Dimension == null)
                {
                    return 0;
                }

                if (this.AllowFractionalPointRange)
                {
                    return this.Dimension.Logical(this.ActualMaxValue);
                }

                // Mirrors the minimum: the dimension's LogicalMax gives the upper end unless
                // fractional ranges are allowed.
                return this.Dimension.LogicalMax(this.ActualMaxValue);
            }
            internal set
            {
                // As for the minimum, this also sets VisibleMaxValue, or null when NaN is
                // assigned.
                actualLogicalMaxValue = value;
                VisibleMaxValue = Logical2Data(actualLogicalMaxValue);
            }
        }

        /// <summary>
        /// Plain copies of UseReferenceValue, ReferenceValue and Logarithmic, kept current by the
        /// change callbacks and read by the range calculations.
        /// </summary>
        internal bool InternalUseReferenceValue { get; set; }
        internal double InternalReferenceValue { get; set; }
        internal bool InternalLogarithmic { get; set; }

        #region Dimension search and AxisCoordinatesMapping initialization functions

        /// <summary>
        /// Drops the dimension and every registered bound, so RegisterValue or CreateDimension
        /// later build a new dimension from the type of the next value. The dimension is nulled
        /// first, so InitializeRegisteredValues has no dimension to reset.
        /// </summary>
        internal void InitializeDimension()
        {
            this.dimension = null;
            this.InitializeRegisteredValues(false);
        }

        /// <summary>
        /// Requires a non-empty list: the X value of the first item picks the dimension type, and
        /// the new dimension then initializes itself from the whole list and the path.
        /// </summary>
        internal void InitializeDimension(IList inputData, string xPath)
        {
            PropertyBinding pb = new PropertyBinding(xPath, inputData[0]);
            object refVal = pb.Value;

            this.dimension = DataDimension.CreateDimension(refVal, false);
            this.dimension.Initialize(inputData, xPath);
        }

        /// <summary>
        /// With visibleOnly true only the visible bounds are cleared, so the visible points can be
        /// registered again while global bounds from all points are kept.
        /// </summary>
        internal void InitializeRegisteredValues(bool visibleOnly)
        {
            if (!visibleOnly)
            {
                this.RegisteredGlobalMinValue = null;
                this.RegisteredGlobalMaxValue = null;
            }

            this.RegisteredVisibleMinValue = null;
            this.RegisteredVisibleMaxValue = null;
            if (this.Dimension != null)
            {
                this.Dimension.InitializeValuesRegistration();
            }
        }

        object registeredGlobalMinValue;
        /// <summary>
        /// Each registered bound is stored raw and read through CorrectWithReferenceValue, so on a
        /// numeric axis using the reference value the minimum never lies above the reference and
        /// the maximum never below it.
        /// </summary>
        internal object RegisteredGlobalMinValue
        {
            get { return CorrectWithReferenceValue(registeredGlobalMinValue, true); }
            private set { registeredGlobalMinValue = value; }
        }

        object registeredGlobalMaxValue;
        internal object RegisteredGlobalMaxValue
        {
            get { return CorrectWithReferenceValue(registeredGlobalMaxValue, false); }
            private set { registeredGlobalMaxValue = value; }
        }

        object registeredVisibleMinValue;
        internal object RegisteredVisibleMinValue
        {
            get { return CorrectWithReferenceValue(registeredVisibleMinValue, true); }
            private set { registeredVisibleMinValue = value; }
        }

        object registeredVisibleMaxValue;
        internal object RegisteredVisibleMaxValue
        {
            get { return CorrectWithReferenceValue(registeredVisibleMaxValue, false); }
            private set { registeredVisibleMaxValue = value; }
        }

        /// <summary>
        /// Padding is a percentage of the registered span, added below the minimum and above the
        /// maximum by GetRegisteredMinOrMaxWithPaddingSpan.
        /// </summary>
        internal double MaxValuePaddingPercent { get; set; }
        internal double MinValuePaddingPercent { get; set; }

        internal object ActualRegisteredMaxValue
        {
            get
            {
                return this.GetRegisteredMinOrMaxWithPaddingSpan(false);
            }
        }

        internal object ActualRegisteredMinValue
        {
            get
            {
                return this.GetRegisteredMinOrMaxWithPaddingSpan(true);
            }
        }

        /// <summary>
        /// Chooses the visible or global registered bounds, then pads them by dimension type.
        /// Example for numbers: min 0, max 100, MinValuePaddingPercent 5 and MaxValuePaddingPercent
        /// 10 give 0 - 100*5*0.01 = -5 and 100 + 100*10*0.01 = 110.
        /// </summary>
        object GetRegisteredMinOrMaxWithPaddingSpan(bool takeMinimum)
        {
            object min, max;
            if (this.UseOnlyVisiblePointsToComputeRange)
            {
                max = this.RegisteredVisibleMaxValue;
                min = this.RegisteredVisibleMinValue;
            }
            else
            {
                max = this.RegisteredGlobalMaxValue;
                min = this.RegisteredGlobalMinValue;
            }

            if (this.Dimension is DataDimensionNumeric)
            {
                double dMin = Convert.ToDouble(min);
                double dMax = Convert.ToDouble(max);
                if (takeMinimum)
                {
                    return dMin - (dMax - dMin) * this.MinValuePaddingPercent * 0.01;
                }

                return dMax + (dMax - dMin) * this.MaxValuePaddingPercent * 0.01;
            }

            if (this.Dimension is DataDimensionDateTime)
            {
                // The span is padded in days, so a 10-day span with 10% padding moves the bound by
                // 1 day; Convert.ToDateTime turns a null bound into DateTime.MinValue.
                DateTime dMin = Convert.ToDateTime(min);
                DateTime dMax = Convert.ToDateTime(max);
                if (takeMinimum)
                {
                    return dMin - TimeSpan.FromDays((dMax - dMin).TotalDays * this.MinValuePaddingPercent * 0.01);
                }

                return dMax + TimeSpan.FromDays((dMax - dMin).TotalDays * this.MaxValuePaddingPercent * 0.01);
            }

            // Other dimensions return the chosen bound unchanged, without padding.
            if (takeMinimum)
            {
                return min;
            }

            return max;
        }

        /// <summary>
        /// Only numeric dimensions with InternalUseReferenceValue and a boxed double are widened.
        /// For example, reference 0 with min 20 and max 80 gives 0 and 80. Null passes through, so
        /// an empty bound stays null, and a value boxed as another type, such as int, is returned
        /// unchanged.
        /// </summary>
        object CorrectWithReferenceValue(object val, bool takeMinimum)
        {
            if ((this.Dimension is DataDimensionNumeric) && this.InternalUseReferenceValue && (val is double))
            {
                if (takeMinimum)
                {
                    return Math.Min(this.ActualReferenceValue, (double)val);
                }
                else
                {
                    return Math.Max(this.ActualReferenceValue, (double)val);
                }
            }

            return val;
        }

        /// <summary>
        /// Records one data value. The first non-null value creates the dimension, the dimension
        /// receives every value, and the global bounds, plus the visible bounds for visible points,
        /// are updated by comparing logical coordinates.
        /// </summary>
        internal void RegisterValue(object val, bool visible)
        {
            if (val == null)
            {
                return; // no registration required...
            }

            if (this.dimension == null)
            {
                this.dimension = DataDimension.CreateDimension(val, false);
                this.dimension.InitializeValuesRegistration();
            }

            // register value in dimension (to be thread safe quickly during drawing)
            this.dimension.RegisterValue(val);

            // register value globally
            double dataValLogical = this.Data2Logical(val);
            // The getter is null only before the first registration, because
            // CorrectWithReferenceValue passes null through. Comparisons read the
            // reference-corrected bounds, so a value inside a span already widened to the
            // reference does not replace the stored bound.
            if (this.RegisteredGlobalMinValue == null)
            {
                this.RegisteredGlobalMinValue = val;
                this.RegisteredGlobalMaxValue = val;
            }
            else
            {
                if (this.Data2Logical(this.RegisteredGlobalMaxValue) < dataValLogical)
                {
                    this.RegisteredGlobalMaxValue = val;
                }
                if (dataValLogical < this.Data2Logical(this.RegisteredGlobalMinValue))
                {
                    this.RegisteredGlobalMinValue = val;
                }
            }

            // register value visibly
            if (visible)
            {
                // The visible bounds follow the same rule but only see values registered with
                // visible set to true.
                if (this.RegisteredVisibleMinValue == null)
                {
                    this.RegisteredVisibleMinValue = val;
                    this.RegisteredVisibleMaxValue = val;
                }
                else
                {
                    if (this.Data2Logical(this.RegisteredVisibleMaxValue) < dataValLogical)
                    {
                        this.RegisteredVisibleMaxValue = val;
                    }
                    if (dataValLogical < this.Data2Logical(this.RegisteredVisibleMinValue))
                    {
                        this.RegisteredVisibleMinValue = val;
                    }
                }
            }
        }
        #endregion Dimension search and initialization funcions

        /// <summary>
        /// When non-null, these override the registered bounds in ActualGlobalMinValue and
        /// ActualGlobalMaxValue and the logical range in Logical2Target;
        /// AdjustRangeWithReferenceValue stores the reference value here as a double.
        /// </summary>
        internal object ComputedMinValue { get; set; }
        internal object ComputedMaxValue { get; set; }

        /// <summary>
        /// When true, the logical min and max come from Dimension.Logical of the bound instead of
        /// LogicalMin or LogicalMax, and range updates keep exact positions.
        /// </summary>
        internal bool AllowFractionalPointRange { get; set; }

        /// <summary>
        /// Returns the explicitly set ReferenceValue, or when it was never set, 0, or 1 on a
        /// logarithmic axis, where 0 has no logarithm.
        /// </summary>
        internal double ActualReferenceValue
        {
            get
            {
                double refVal;
                if (!double.IsNaN(this.InternalReferenceValue))
                {
                    refVal = this.InternalReferenceValue;
                }
                else
                {
                    if (this.InternalLogarithmic)
                    {
                        return 1; // any logarithm is equal zero at this point, thus 'incorrect' for drawing an axis...
                    }
                    return 0;
                }

                // When the reference value is not used to widen the range, numeric axes clamp it
                // into the current logical range, so range 20..80 turns a reference of 0 into 20.
                // This does not recurse, because CorrectWithReferenceValue asks for
                // ActualReferenceValue only when InternalUseReferenceValue is true.
                if ((this.Dimension is DataDimensionNumeric) && (!this.InternalUseReferenceValue))
                {
                    if (refVal < this.Data2Logical(this.ActualMinValue))
                    {
                        refVal = this.Data2Logical(this.ActualMinValue);
                    }
                    if (refVal > this.Data2Logical(this.ActualMaxValue))
                    {
                        refVal = this.Data2Logical(this.ActualMaxValue);
                    }
                }

                return refVal;
            }
        }

        /// <summary>
        /// Height of the drawing area, used to flip vertical device coordinates so that target 0
        /// lands at the bottom edge.
        /// </summary>
        internal double DrawingHeight { get; set; }
        internal bool IsHorizontal { get; set; }
        internal bool IsXAxis { get; set; }
        internal bool IsYAxis => !this.IsXAxis;
        /// <summary>
        /// Chooses whether GetRegisteredMinOrMaxWithPaddingSpan reads the visible or the global
        /// registered bounds.
        /// </summary>
        internal bool UseOnlyVisiblePointsToComputeRange { get; set; }

        internal DataDimension Dimension
        {
            get { return this.dimension; }
        }

        DataDimension dimension;

        /// <summary>
        /// Finds the first item with a non-null X value to choose the dimension type, then seeds
        /// the global registered bounds from the dimension. If items exist but every X value is
        /// null, the binding is reported as wrong; no items at all is reported as an empty source.
        /// The data source is returned as it came in.
        /// </summary>
        internal object CreateXDimensionAndPreprocessDataSource(Binding xValueBinding, object dataSource, SeriesGroup rootSeries)
        {
            IEnumerable dataEnum = dataSource as IEnumerable;

            if (dataEnum == null)
            {
                Utils.ExceptionHandler(this, new Exception("Data source is not 'IEnumerable'."));
            }

            if (xValueBinding == null)
            {
                Utils.ExceptionHandler(this, new Exception("Cannot bind to data source because no X value binding was defined."));
            }

            IEnumerator dataEnumerator = dataEnum.GetEnumerator();
            object testXValue = null;
            // Counts the items skipped because their X value was null, which tells a wrong binding
            // apart from an empty source.
            int incorrectIndex = 0;
            while (dataEnumerator.MoveNext())
            {
                PropertyBinding pb = new PropertyBinding(xValueBinding.Path.Path, dataEnumerator.Current);
                testXValue = pb.Value;
                if (testXValue != null)
                {
                    break;
                }

                incorrectIndex++;
            }
            if (testXValue == null)
            {
                if (incorrectIndex > 0)
                {
                    Utils.ExceptionHandler(this, new Exception("Cannot bind to data source because X value binding is wrong."));
                }
                else
                {
                    Utils.ExceptionHandler(this, new Exception("Data source is empty."));
                }
            }

            this.dimension = DataDimension.CreateDimension(testXValue, true);

            this.RegisteredGlobalMaxValue = dimension.MaxValue;
            this.RegisteredGlobalMinValue = dimension.MinValue;

            return dataSource;
        }

        /// <summary>
        /// Creates a dimension from the type of val only when none exists; unlike RegisterValue it
        /// neither resets registration nor records the value.
        /// </summary>
        internal void CreateDimension(object val)
        {
            if (dimension == null)
            {
                this.dimension = DataDimension.CreateDimension(val, false);
            }
        }

        #region Graphics support

        /// <summary>
        /// The larger of the two span maxima; Target2Device divides by it to get the fraction along
        /// the axis.
        /// </summary>
        internal double TargetLength => Math.Max(this.maxTargetAtDepth0, this.maxTargetAtFullDepth);

        double minTargetAtDepth0;
        double maxTargetAtDepth0;
        double minTargetAtFullDepth;
        double maxTargetAtFullDepth;

        /// <summary>
        /// Full depth of the 3D extent. Target2Device blends the front and back spans by depth /
        /// Depth and uses only the front span when Depth is 0.
        /// </summary>
        internal double Depth { get; set; }

        /// <summary>
        /// Stores the axis span at the front (depth 0) and at the back (full depth); all the
        /// conversions read these fields, which stay 0 until the first call.
        /// </summary>
        internal void SetTargetRanges(double minTargetAtDepth0,
                                      double maxTargetAtDepth0,
                                      double minTargetAtFullDepth,
                                      double maxTargetAtFullDepth)
        {
            this.minTargetAtDepth0 = minTargetAtDepth0;
            this.maxTargetAtDepth0 = maxTargetAtDepth0;
            this.minTargetAtFullDepth = minTargetAtFullDepth;
            this.maxTargetAtFullDepth = maxTargetAtFullDepth;
        }

        /// <summary>
        /// Numeric and date-time axes always take the new minimum. Other dimensions change it only
        /// when the current logical minimum lies outside the value's interval between width
        /// fractions 0 and 1, and then use the fraction-0 end unless fractional ranges or scrolling
        /// are on.
        /// </summary>
        internal void UpdateActualLogicalMinValue(object dataCoordinate)
        {
            // If there is no Dimension then this AxisCoordinatesMapping should not be used.
            if (this.Dimension == null)
            {
                return;
            }

            bool allowFractionalPointRange = this.AllowFractionalPointRange || InScrolling;
            if (this.Dimension is DataDimensionDateTime ||
                this.Dimension is DataDimensionNumeric ||
                (this.ActualLogicalMinValue < this.Data2Logical(dataCoordinate, 0)) ||
                (this.Data2Logical(dataCoordinate, 1) < this.ActualLogicalMinValue))
            {
                this.ActualLogicalMinValue = allowFractionalPointRange ?
                    this.Data2Logical(dataCoordinate) :
                    this.Data2Logical(dataCoordinate, 0);
            }
        }

        /// <summary>
        /// Same rule as the minimum, but the non-fractional case uses the fraction-1 end of the
        /// value.
        /// </summary>
        internal void UpdateActualLogicalMaxValue(object dataCoordinate)
        {
            // If there is no Dimension then this AxisCoordinatesMapping should not be used.
            if (this.Dimension == null)
            {
                return;
            }

            bool allowFractionalPointRange = this.AllowFractionalPointRange || InScrolling;
            if (this.Dimension is DataDimensionDateTime ||
                this.Dimension is DataDimensionNumeric ||
                (this.ActualLogicalMaxValue < this.Data2Logical(dataCoordinate, 0)) ||
                (this.Data2Logical(dataCoordinate, 1) < this.ActualLogicalMaxValue))
            {
                this.ActualLogicalMaxValue = allowFractionalPointRange ?
                    this.Data2Logical(dataCoordinate) :
                    this.Data2Logical(dataCoordinate, 1);
            }
        }

        // Conversion of logical (dimension) coordinates into target and device coordinates

        internal double Data2Logical(object val, double widthFraction)
        {
            return this.Dimension.Logical(val, widthFraction);
        }


        /// <summary>
        /// Maps the logical range linearly onto the front target span, with the ends swapped when
        /// Reversed is true. Example: target 0..200, logical 0..50 and coordinate 10 give 40, or
        /// 160 when reversed.
        /// </summary>
        internal double Logical2Target(double logCoord)
        {
            double rangeFromTarget;
            double rangeToTarget;
            if (this.Reversed)
            {
                rangeFromTarget = maxTargetAtDepth0;
                rangeToTarget = minTargetAtDepth0;
            }
            else
            {
                rangeFromTarget = minTargetAtDepth0;
                rangeToTarget = maxTargetAtDepth0;
            }

            // Computed bounds, converted to logical coordinates, take the place of the actual
            // logical bounds.
            double rangeFromLogical = this.ActualLogicalMinValue;
            if (ComputedMinValue != null)
            {
                rangeFromLogical = Data2Logical(this.ComputedMinValue);
            }
            double rangeToLogical = this.ActualLogicalMaxValue;
            if (ComputedMaxValue != null)
            {
                rangeToLogical = Data2Logical(this.ComputedMaxValue); ;
            }
            double dimCoord = (double)logCoord;

            // The logarithmic path scales in log space between ActualMinValue and ActualMaxValue
            // converted to double. With base 10, range 1..1000 and coordinate 100, the logs are 0,
            // 3 and 2, so the point lies two thirds along the span.
            if (this.Logarithmic)
            {
                rangeFromLogical = Convert.ToDouble(this.ActualMinValue);
                rangeToLogical = Convert.ToDouble(this.ActualMaxValue);

                // Non-positive inputs are reported and then clamped so the logarithms stay finite:
                // the top is at least 1e-100, the bottom at least 1e-100 times the top, and the
                // coordinate is kept between them.
                if (rangeFromLogical <= 0 || dimCoord <= 0)
                {
                    Utils.ExceptionHandler(this, new Exception("Negative or zero input values aren't allowed on logarithmic y - axis (1)"));
                    rangeToLogical = Math.Max(rangeToLogical, 1e-100);
                    rangeFromLogical = Math.Max(rangeFromLogical, rangeToLogical * 1e-100);
                    dimCoord = Math.Max(rangeFromLogical, Math.Min(rangeToLogical, dimCoord));
                }
                rangeFromLogical = Math.Log(rangeFromLogical, (double)this.LogarithmBase);
                rangeToLogical = Math.Log(rangeToLogical, (double)this.LogarithmBase);
                dimCoord = Math.Log(dimCoord, (double)this.LogarithmBase);
            }

            double targetCoord;
            // A zero-length range maps every coordinate to the start of the target span, which
            // avoids dividing by zero.
            if (rangeFromLogical != rangeToLogical)
            {
                targetCoord = rangeFromTarget + (rangeToTarget - rangeFromTarget) *
                    (dimCoord - rangeFromLogical) / (rangeToLogical - rangeFromLogical);
            }
            else
            {
                targetCoord = rangeFromTarget;
            }
            return targetCoord;
        }


        /// <summary>
        /// frac is the target position as a share of TargetLength, and the device position blends
        /// the front and back spans by that share and by depth / Depth. Example: spans 0..200 at
        /// both depths and target 40 give 40 on a horizontal axis, or 300 - 40 = 260 on a vertical
        /// one with DrawingHeight 300.
        /// </summary>
        internal double Target2Device(double targetCoord, double depth)
        {
            double frac = targetCoord / TargetLength;
            double depthFrac = (Depth == 0) ? 0 : (depth / Depth);

            double device = depthFrac * (frac * maxTargetAtFullDepth + (1 - frac) * minTargetAtFullDepth) +
                (1 - depthFrac) * (frac * maxTargetAtDepth0 + (1 - frac) * minTargetAtDepth0);

            if (this.IsHorizontal)
            {
                return device;
            }
            return this.DrawingHeight - device;
        }


        /// <summary>
        /// Depth 0 places the point on the front plane.
        /// </summary>
        internal double Logical2Device(double logCoord) { return this.Logical2Device(logCoord, 0); }
        internal double Logical2Device(double logCoord, double depth)
        {
            return this.Target2Device(this.Logical2Target(logCoord), depth);
        }


        internal double Data2Device(object val) { return this.Logical2Device(this.Data2Logical(val)); }
        internal double Data2Device(object val, double widthFraction) { return this.Logical2Device(this.Data2Logical(val, widthFraction)); }

        /// <summary>
        /// depthFraction is a share of Depth, so 0.5 places the point halfway back.
        /// </summary>
        internal double Data2Device(object val, double widthFraction, double depthFraction)
        {
            return Logical2Device(Data2Logical(val, widthFraction), depthFraction * Depth);
        }

        internal double Data2Target(object val) { return this.Logical2Target(this.Data2Logical(val)); }
        internal double Data2Target(object val, double widthFraction) { return this.Logical2Target(this.Data2Logical(val, widthFraction)); }


        // Conversion of target and device coordinates into logical (dimension) coordinates

        internal double Data2Logical(object val)
        {
            // Without a dimension every value maps to 0, matching the 0 that ActualLogicalMinValue
            // returns in that case.
            if (this.Dimension != null)
            {
                return this.Dimension.Logical(val);
            }
            return 0.0;
        }


        /// <summary>
        /// Gives logical units per target unit, so logical 0..50 over a 200-unit span gives 0.25. A
        /// span under 50 falls back to TargetLength, and a zero span to 1000, so the division never
        /// uses zero.
        /// </summary>
        internal double Target2LogicalScale()
        {
            double rangeFromLogical = this.ActualLogicalMinValue;
            double rangeToLogical = this.ActualLogicalMaxValue;

            double rangeLength = this.maxTargetAtDepth0 - this.minTargetAtDepth0;
            if (rangeLength < 50) // it could be nearly zero when chart window size is changed
            {
                rangeLength = this.TargetLength;
            }
            if (rangeLength == 0)
            {
                rangeLength = 1000;
            }

            double result = Math.Abs(rangeToLogical - rangeFromLogical) / rangeLength;
            return result;
        }

        /// <summary>
        /// Inverse of Logical2Target over the front span. Positions outside the span give NaN,
        /// which Logical2Data turns into null, and unlike Logical2Target this reads
        /// ActualLogicalMinValue and ActualLogicalMaxValue without consulting the computed bounds.
        /// </summary>
        internal double Target2Logical(double targetCoord)
        {
            if ((targetCoord < this.minTargetAtDepth0) || (targetCoord > this.maxTargetAtDepth0))
            {
                return double.NaN;
            }

            double rangeFromTarget;
            double rangeToTarget;
            if (this.Reversed)
            {
                rangeFromTarget = this.maxTargetAtDepth0;
                rangeToTarget = this.minTargetAtDepth0;
            }
            else
            {
                rangeFromTarget = this.minTargetAtDepth0;
                rangeToTarget = this.maxTargetAtDepth0;
            }

            double rangeFromLogical = this.ActualLogicalMinValue;
            double rangeToLogical = this.ActualLogicalMaxValue;

            // On a logarithmic axis the interpolation runs in log space and the result is raised
            // back with Math.Pow, so base 10 over 1..1000 maps the middle of the span to 10^1.5,
            // about 31.6.
            if (this.Logarithmic)
            {
                if (rangeFromLogical <= 0)
                {
                    Utils.ExceptionHandler(this, new Exception("Negative or zero input values aren't allowed on logarithmic y - axis"));
                }

                rangeFromLogical = Math.Log(rangeFromLogical, (double)this.LogarithmBase);
                rangeToLogical = Math.Log(rangeToLogical, (double)this.LogarithmBase);
            }
            double dimCoord;

            if (rangeToTarget != rangeFromTarget)
            {
                dimCoord = rangeFromLogical + (targetCoord - rangeFromTarget) *
                    (rangeToLogical - rangeFromLogical) / (rangeToTarget - rangeFromTarget);
            }
            else
            {
                dimCoord = rangeFromLogical;
            }

            if (this.Logarithmic)
            {
                dimCoord = Math.Pow((double)this.LogarithmBase, dimCoord);
            }

            return dimCoord;
        }

        /// <summary>
        /// Vertical device coordinates count from the top, so they are flipped with DrawingHeight
        /// before the inverse mapping.
        /// </summary>
        internal double Device2Logical(double deviceCoord)
        {
            double targetCoord = this.IsHorizontal ? deviceCoord : (this.DrawingHeight - deviceCoord);
            return this.Target2Logical(targetCoord);
        }

        /// <summary>
        /// NaN, as returned for positions outside the axis, and a missing dimension both give null.
        /// </summary>
        internal object Logical2Data(double logicalCoord)
        {
            if (double.IsNaN(logicalCoord))
            {
                return null; // doesn't make any sense
            }

            if (this.Dimension == null)
            {
                return null;
            }

            return this.Dimension.Logical2Data(logicalCoord);
        }

        internal object Target2Data(double targetCoord)
        {
            return this.Logical2Data(this.Target2Logical(targetCoord));
        }

        internal object Device2Data(double deviceCoord)
        {
            return this.Logical2Data(this.Device2Logical(deviceCoord));
        }

        /// <summary>
        /// When UseReferenceValue is set, extends the computed range to contain the reference
        /// value. For example, data 20..80 with reference 0 sets ComputedMinValue to 0.0, which
        /// ActualGlobalMinValue then returns ahead of the registered minimum.
        /// </summary>
        internal void AdjustRangeWithReferenceValue()
        {
            // adjust range using the reference value 
            if ((this.Dimension != null) && this.UseReferenceValue)
            {
                // reference coordinate
                double referenceCoord = this.ActualReferenceValue;

                if (this.Dimension.Logical(this.ActualMinValue) > referenceCoord)
                {
                    ComputedMinValue = referenceCoord;
                }
                if (this.Dimension.Logical(this.ActualMaxValue) < referenceCoord)
                {
                    ComputedMaxValue = referenceCoord;
                }
            }
        }

#endregion
    }
}
