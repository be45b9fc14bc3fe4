/*
 * Converts axis values through a chain of coordinate spaces. A DataDimension turns data values
 * (numbers, dates, strings) into logical doubles. Those are interpolated, linearly or
 * logarithmically, onto the depth-0 target range, and then blended with the full-depth range and
 * flipped against DrawingHeight for vertical axes to get device positions; Device2Logical,
 * Target2Logical and Logical2Data run the chain back. The visible range comes from a priority
 * chain: the scroll/zoom range, then MinValue/MaxValue, then computed bounds, then registered
 * extremes widened by the reference value and padding. A dimension must exist and SetTargetRanges
 * must have run before mapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting 
{      
    internal class AxisCoordinatesMapping : DependencyObject
    {
        #region Constructor
        /// <summary>
        /// NaN marks the internal reference value as unset, so ActualReferenceValue falls back to
        /// 1.0 on a logarithmic axis and 0.0 otherwise until ReferenceValue changes. The internal
        /// flags copy the dependency property defaults because the change callbacks run only when a
        /// value later changes.
        /// </summary>
        public AxisCoordinatesMapping()
        {
            AllowFractionalPointRange = false;
            InternalReferenceValue = double.NaN;
            InternalUseReferenceValue = UseReferenceValue;
            InternalLogarithmic = Logarithmic;

            InitializeComputedMinMaxValues();
        }

        /// <summary>
        /// Clearing the computed bounds makes ActualGlobalMinValue and ActualGlobalMaxValue fall
        /// back to the padded registered extremes; an existing dimension clears its own computed
        /// bounds as well.
        /// </summary>
        internal void InitializeComputedMinMaxValues()
        {
            ComputedMaxValue = null;
            ComputedMinValue = null;
            if (dimension != null)
            {
                dimension.InitializeComputedMinMaxValues();
            }
        }
        #endregion


        #region Dependency Properties and CLR Properties for those properties
        /// <summary>
        /// Changes are mirrored into InternalReferenceValue, which is what the mapping reads; that
        /// internal value can also be set directly, so the two may differ.
        /// </summary>
        public double ReferenceValue
        {
            get { return (double)GetValue(ReferenceValueProperty); }
            set { SetValue(ReferenceValueProperty, value); }
        }

        public static readonly DependencyProperty ReferenceValueProperty =
            DependencyProperty.Register("ReferenceValue", typeof(double), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(0.0, OnReferenceValueChanged));

        private static void OnReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            axisCoordinatesMapping.InternalReferenceValue = (double)e.NewValue;
        }


        /// <summary>
        /// Mirrored into InternalUseReferenceValue, which CorrectWithReferenceValue and
        /// ActualReferenceValue read; AdjustRangeWithReferenceValue reads this property itself.
        /// </summary>
        public bool UseReferenceValue
        {
            get { return (bool)GetValue(UseReferenceValueProperty); }
            set { SetValue(UseReferenceValueProperty, value); }
        }

        public static readonly DependencyProperty UseReferenceValueProperty =
            DependencyProperty.Register("UseReferenceValue", typeof(bool), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(true, OnUseReferenceValueChanged));

        private static void OnUseReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            axisCoordinatesMapping.InternalUseReferenceValue = (bool)e.NewValue;
        }


        /// <summary>
        /// Logical2Target and Target2Logical read this directly and swap the ends of the depth-0
        /// target range, so the logical minimum lands on the maximum target coordinate.
        /// </summary>
        public bool Reversed
        {
            get { return (bool)GetValue(ReversedProperty); }
            set { SetValue(ReversedProperty, value); }
        }

        public static readonly DependencyProperty ReversedProperty =
            DependencyProperty.Register("Reversed", typeof(bool), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(false, OnReversedChanged));

        private static void OnReversedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
        }


        /// <summary>
        /// Logical2Target and Target2Logical read this property for log scaling, while
        /// ActualReferenceValue reads the InternalLogarithmic copy kept by the callback.
        /// </summary>
        public bool Logarithmic
        {
            get { return (bool)GetValue(LogarithmicProperty); }
            set { SetValue(LogarithmicProperty, value); }
        }

        public static readonly DependencyProperty LogarithmicProperty =
            DependencyProperty.Register("Logarithmic", typeof(bool), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(false, OnLogarithmicChanged));

        private static void OnLogarithmicChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            axisCoordinatesMapping.InternalLogarithmic = (bool)e.NewValue;
        }


        public int LogarithmBase
        {
            get { return (int)GetValue(LogarithmBaseProperty); }
            set { SetValue(LogarithmBaseProperty, value); }
        }

        public static readonly DependencyProperty LogarithmBaseProperty =
            DependencyProperty.Register("LogarithmBase", typeof(int), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(10, OnLogarithmBaseChanged));

        /// <summary>
        /// A base of 1 or less gives Math.Log no usable result, so such values are reported through
        /// Utils.ExceptionHandler.
        /// </summary>
        private static void OnLogarithmBaseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            if ((int)e.NewValue <= 1)
            {
                Utils.ExceptionHandler(new System.Exception("Logartihm base <= 1 is not allowed."));
            }
        }


        /// <summary>
        /// MinValue and MaxValue properties can also be used as logical value (for example DateTime) to easily set 
        /// visible range.
        /// </summary>
        public object MinValue
        {
            get { return GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(object), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(null, OnMinValueChanged));

        /// <summary>
        /// The raw value is kept in MinValueShadow for ActualMinValue and also converted to a
        /// logical minimum right away; a null value empties the shadow so the range falls back to
        /// computed or registered values.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            axisCoordinatesMapping.MinValueShadow = e.NewValue;
            axisCoordinatesMapping.UpdateActualLogicalMinValue(e.NewValue);
        }

        public object MaxValue
        {
            get { return GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(object), typeof(AxisCoordinatesMapping),
            new PropertyMetadata(null, OnMaxValueChanged));

        /// <summary>
        /// Same as the minimum: the shadow feeds ActualMaxValue and the value is converted to a
        /// logical maximum at once.
        /// </summary>
        private static void OnMaxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisCoordinatesMapping axisCoordinatesMapping = (AxisCoordinatesMapping)o;
            axisCoordinatesMapping.MaxValueShadow = e.NewValue;
            axisCoordinatesMapping.UpdateActualLogicalMaxValue(e.NewValue);
        }

        /// <summary>
        /// While set, UpdateActualLogicalMinValue and UpdateActualLogicalMaxValue keep the exact
        /// logical position instead of snapping to a slot end.
        /// </summary>
        internal bool InScrolling { get; set; }
        #endregion

        #region Min and Max Value (used to determine Logical Min and Max Values)
        /// <summary>
        /// Returns a value of the dimension's own type, such as a DateTime, not a logical double;
        /// it can be null, which ActualLogicalMinValue maps to 0.0.
        /// </summary>
        public object ActualMinValue
        {
            get
            {
                // If view range was specified setup it should have priority for calculation
                if (VisibleMinValue != null) // visible minimum is used only for scrolling/zooming (it's never set externally)
                {
                    return VisibleMinValue;
                }

                // Min value set externally comes next
                if (MinValueShadow != null)
                {
                    return MinValueShadow;
                }

                // min/max value should be determined from registered minimum and maximum coordinates...
                return ActualGlobalMinValue;
            }
        }     


        public object ActualMaxValue
        {
            get
            {

                // If view range was specified setup it should have priority for calculation
                if (VisibleMaxValue != null) // visible maximum is used only for scrolling/zooming (it's never set externally)
                {
                    return VisibleMaxValue;
                }

                // Max value set externally comes next
                if (MaxValueShadow != null)
                {
                    return MaxValueShadow;
                }

                // min/max value should be determined from registered minimum and maximum coordinates...
                return ActualGlobalMaxValue;
            }
        }        
        
        /// <summary>
        /// The range without scroll/zoom or externally set values: a computed maximum wins over the
        /// padded registered maximum.
        /// </summary>
        internal object ActualGlobalMaxValue
        {
            get
            {
                if (ComputedMaxValue != null)
                {
                    return ComputedMaxValue;
                }
                return ActualRegisteredMaxValue;
            }
        }

        internal object ActualGlobalMinValue
        {
            get
            {
                if (ComputedMinValue != null)
                {
                    return ComputedMinValue;
                } 
                return ActualRegisteredMinValue;
            }
        }

        /// <summary>
        /// externaly set min value shadow
        /// </summary>
        internal object MinValueShadow { get; private set; }  

        /// <summary>
        /// externaly set max value shadow
        /// </summary>
        internal object MaxValueShadow { get; private set; }        
        
        /// <summary>
        /// temporary maximum to be used for scrolling and zooming
        /// </summary>
        internal object VisibleMaxValue { get; set; }

        /// <summary>
        /// temporary min to be used for scrolling and zooming
        /// </summary>
        internal object VisibleMinValue { get; set; }

        /// <summary>
        /// An explicitly stored logical minimum is returned as is; otherwise it is derived from
        /// ActualMinValue, through Dimension.LogicalMin unless fractional point ranges are allowed.
        /// </summary>
        public double ActualLogicalMinValue
        {
            get
            {
                if (!double.IsNaN(actualLogicalMinValue))
                {
                    return actualLogicalMinValue;
                }

                if (ActualMinValue == null || Dimension == null)
                {
                    return 0.0;
                }
                else if (AllowFractionalPointRange)
                {
                    return Dimension.Logical(ActualMinValue);
                }
                else
                {
                    return Dimension.LogicalMin(ActualMinValue); // not using Data2Logical because generic might have fractional range
                }
            }

            // Also writes the matching underlying value to VisibleMinValue so ActualMinValue
            // follows the new logical bound and takes priority over MinValue; storing NaN makes
            // the getter derive the value again.
            internal set
            {
                actualLogicalMinValue = value;
                if (Dimension != null)
                {
                    VisibleMinValue = Dimension.Logical2UnderlyingDimension(actualLogicalMinValue);
                }
            }

        }

        public double ActualLogicalMaxValue
        {
            get
            {
                if (!double.IsNaN(actualLogicalMaxValue))
                {
                    return actualLogicalMaxValue;
                }

                if (ActualMaxValue == null || Dimension == null)
                {
                    return 0.0;
                }
                else if (AllowFractionalPointRange)
                {
                    return Dimension.Logical(ActualMaxValue);
                }
                else
                {
                    return Dimension.LogicalMax(ActualMaxValue);// not using Data2Logical because generic might have fractional range
                }
            }
            // Like the minimum setter, this also updates VisibleMaxValue so ActualMaxValue stays
            // in step.
            internal set
            {
                actualLogicalMaxValue = value;
                if (Dimension != null)
                {
                    VisibleMaxValue = Dimension.Logical2UnderlyingDimension(actualLogicalMaxValue);
                }
            }
        }
        #endregion

        #region Reference value and logarithmic can be decided in context
        /// <summary>
        /// Working copies that can be set from context without touching the dependency properties;
        /// the reference value logic reads these instead of UseReferenceValue, ReferenceValue and
        /// Logarithmic.
        /// </summary>
        internal bool InternalUseReferenceValue { get; set; }        
        internal double InternalReferenceValue { get; set; }
        internal bool InternalLogarithmic { get; set; }
        #endregion
        #region Initialize Dimension
        /// <summary>
        /// Drops the current dimension so the next RegisterValue or CreateDimension builds a new
        /// one with this culture, and clears all registered extremes; because the dimension is
        /// already null, no dimension-side registration is reset here.
        /// </summary>
        internal void InitializeDimension(CultureInfo cultureInfo)
        {
            dimension = null;
            CultureInfo = cultureInfo;
            InitializeRegisteredValues(false);
        }

        internal CultureInfo CultureInfo { get; set; }

        internal TimeContext TimeContext { get; set; }

        /// <summary>
        /// The dimension type is chosen from the value at xPath on the first item, so inputData
        /// must not be empty and that value must be representative. For time-range dimensions the
        /// time unit always comes from a recognised data source, while the source's time context is
        /// used only when this mapping has none of its own.
        /// </summary>
        internal void InitializeDimension(IList inputData, string xPath, object originalDataSource)
        {
            PropertyBinding dim0Pb = new PropertyBinding(xPath, inputData[0]);
            object dim0Val = dim0Pb.Value;
            dimension = DataDimension.CreateDimension(dim0Val, false, CultureInfo);
            dimension.TimeContext = TimeContext;
            // If owned time field was provided as time range binding, the TimeUnit has to be picked by chart's data source (charts SPI)
            if ((dimension as DataDimensionTimeRange) != null)
            {
                DataDimensionTimeRange dimTimeRange = dimension as DataDimensionTimeRange;
                if (originalDataSource as KPIValuesInRange != null)
                {
                    if (TimeContext == null)
                    {
                        dimTimeRange.TimeContext = (originalDataSource as KPIValuesInRange).TimeContext;
                    }
                    dimTimeRange.TimeUnit = (originalDataSource as KPIValuesInRange).TimeUnit;
                }
                else if (originalDataSource as KPIValuesInRangeWithPivot != null)
                {
                    if (TimeContext == null)
                    {
                        dimTimeRange.TimeContext = (originalDataSource as KPIValuesInRangeWithPivot).TimeContext;
                    }
                    dimTimeRange.TimeUnit = (originalDataSource as KPIValuesInRangeWithPivot).TimeUnit;
                }
                else if (originalDataSource as IProvidesTimeContext != null)
                {
                    IProvidesTimeContext itc = originalDataSource as IProvidesTimeContext;
                    if (TimeContext == null)
                    {
                        dimTimeRange.TimeContext = itc.TimeContext;
                    }
                    dimTimeRange.TimeUnit = itc.TimeUnit;
                }
            }
            // Initialize runs after the time settings so it sees them, and IsXAxis is copied onto
            // the new dimension last.
            dimension.Initialize(inputData, xPath);
            dimension.IsXAxis = IsXAxis;
        }
        #endregion
        #region Registered Values

        /// <summary>
        /// With visibleOnly true only the visible-point extremes are cleared and the global ones
        /// are kept; the dimension's own registration is reset in both cases.
        /// </summary>
        internal void InitializeRegisteredValues(bool visibleOnly)
        {
            if (!visibleOnly)
            {
                RegisteredGlobalMinValue = null;
                RegisteredGlobalMaxValue = null;
            }
            RegisteredVisibleMinValue = null;
            RegisteredVisibleMaxValue = null;
            if (Dimension != null)
            {
                Dimension.InitializeValuesRegistration();
            }
        }
        /// <summary>
        /// Holds values in underlaying dimension
        /// </summary>
        internal object RegisteredGlobalMinValue
        {
            // Reads the stored extreme widened by the reference value. For example, with reference
            // value 0 and registered numbers 5 to 20, this reads 0 and the maximum reads 20.
            get
            {
                return CorrectWithReferenceValue(registeredGlobalMinValue, true);
            }
            private set
            {
                registeredGlobalMinValue = value;
            }
        }

        /// <summary>
        /// Holds values in underlaying dimension
        /// </summary>
        internal object RegisteredGlobalMaxValue
        {
            get
            {
                return CorrectWithReferenceValue(registeredGlobalMaxValue, false);
            }
            private set
            {
                registeredGlobalMaxValue = value;
            }
        }

        internal object RegisteredVisibleMinValue
        {
            get
            {
                return CorrectWithReferenceValue(registeredVisibleMinValue, true);
            }
            private set
            {
                registeredVisibleMinValue = value;
            }
        }

        internal object RegisteredVisibleMaxValue
        {
            get
            {
                return CorrectWithReferenceValue(registeredVisibleMaxValue, false);
            }
            private set
            {
                registeredVisibleMaxValue = value;
            }
        }

        /// <summary>
        /// Percent length of range to be used for axis range padding on the top of the drawing area.
        /// </summary>
        internal double MaxValuePaddingPercent { get; set; }

        /// <summary>
        /// Percent length of range to be used for axis range padding on the bottom of the drawing area.
        /// </summary>
        internal double MinValuePaddingPercent { get; set; }

        internal object ActualRegisteredMaxValue
        {
            get
            {
                return GetRegisteredMinOrMaxWithPaddingSpan(false);
            }
        }

        internal object ActualRegisteredMinValue
        {
            get
            {
                return GetRegisteredMinOrMaxWithPaddingSpan(true);
            }
        }

        /// <summary>
        /// Chooses the visible-point or all-point extremes, both already widened by the reference
        /// value, and lets the dimension extend the requested end by its padding percent. Both ends
        /// are passed because the padding is a percent of the min-max span.
        /// </summary>
        private object GetRegisteredMinOrMaxWithPaddingSpan(bool takeMinimum)
        {
            object min;
            object max;
            if (UseOnlyVisiblePointsToComputeRange)
            {
                max = RegisteredVisibleMaxValue;
                min = RegisteredVisibleMinValue;
            }
            else
            {
                max = RegisteredGlobalMaxValue;
                min = RegisteredGlobalMinValue;
            }
            if (Dimension != null)
            {
                if (takeMinimum)
                {
                    return Dimension.AdjustMinimumWithPaddingPercent(min, max, MinValuePaddingPercent);
                }
                else
                {
                    return Dimension.AdjustMaximumWithPaddingPercent(min, max, MaxValuePaddingPercent);
                }
            }
            else
            {
                // should never happen
                if (takeMinimum)
                {
                    return min;
                }
                else
                {
                    return max;
                }
            }
        }

        /// <summary>
        /// Applies only to numeric dimensions with InternalUseReferenceValue set and a double
        /// value; anything else, null included, passes through unchanged. Example: reference 0
        /// turns a stored range 5..20 into 0..20 and a range -3..-1 into -3..0.
        /// </summary>
        private object CorrectWithReferenceValue(object val, bool takeMinimum)
        {
            if (Dimension is DataDimensionNumeric && InternalUseReferenceValue == true && val is double)
            {
                if (takeMinimum)
                {
                    return Math.Min(ActualReferenceValue, (double)val);
                }
                else
                {
                    return Math.Max(ActualReferenceValue, (double)val);
                }
            }
            else
            {
                return val;
            }

        }

        /// <summary>
        /// Null values are ignored, and the first value creates the dimension with the current
        /// culture if none exists. Each value is added to the dimension's registration and then
        /// compared in logical space with the global extremes and, when visible, with the visible
        /// extremes; the first value sets both min and max. Example: registering 5, 2, 9 leaves min
        /// 2 and max 9, and dates or strings are ordered by their logical positions.
        /// </summary>
        internal void RegisterValue(object val, bool visible)
        {
            if (val == null)
            {
                return;
            }

            // to have at least something as the list of registered values
            if (dimension == null)
            {
                dimension = DataDimension.CreateDimension(val, false, CultureInfo);
                dimension.InitializeValuesRegistration();
            }

            dimension.RegisterValue(val);

            double logicalVal = Data2Logical(val);

            // Comparisons use the getters, so they run against extremes already widened by the
            // reference value.
            if (RegisteredGlobalMinValue == null)
            {
                RegisteredGlobalMinValue = val;
                RegisteredGlobalMaxValue = val;
            }
            else
            {
                if (Data2Logical(RegisteredGlobalMaxValue) < logicalVal)
                {
                    RegisteredGlobalMaxValue = val;
                }
                if (logicalVal < Data2Logical(RegisteredGlobalMinValue))
                {
                    RegisteredGlobalMinValue = val;
                }
            }

            if (visible) // VisibleMinValue/MaxValue should be null
            {
                if (RegisteredVisibleMinValue == null)
                {
                    RegisteredVisibleMinValue = val;
                    RegisteredVisibleMaxValue = val;
                }
                else
                {
                    if (Data2Logical(RegisteredVisibleMaxValue) < logicalVal)
                    {
                        RegisteredVisibleMaxValue = val;
                    }
                    if (logicalVal < Data2Logical(RegisteredVisibleMinValue))
                    {
                        RegisteredVisibleMinValue = val;
                    }
                }
            }
        }

        object registeredGlobalMinValue;
        object registeredGlobalMaxValue;
        object registeredVisibleMinValue;
        object registeredVisibleMaxValue;
        #endregion

        /// <summary>
        /// Takes priority over the registered extreme in ActualGlobalMinValue and over the logical
        /// start in Logical2Target; null means not set. AdjustRangeWithReferenceValue stores a
        /// logical double here.
        /// </summary>
        internal object ComputedMinValue { get; set; }

        internal object ComputedMaxValue { get; set; }

        /// <summary>
        /// When false, logical bounds come from Dimension.LogicalMin and Dimension.LogicalMax, and
        /// value updates snap to width fraction 0.0 or 1.0; when true, the plain logical value is
        /// used.
        /// </summary>
        internal bool AllowFractionalPointRange { get; set; }

        #region Reference value
        /// <summary>
        /// An unset (NaN) reference value yields 1.0 on logarithmic axes, since the logarithm of 0
        /// is undefined, and 0.0 otherwise; these defaults skip the clamping below. A set value is
        /// clamped into the visible range only on numeric dimensions that do not use the reference
        /// value; for example, reference 50 with range 0..20 gives 20.
        /// </summary>
        internal double ActualReferenceValue
        {
            get
            {
                double value;
                if (!double.IsNaN(InternalReferenceValue))
                {
                    value = InternalReferenceValue;
                }
                else if (InternalLogarithmic)
                {
                    return 1.0;
                }
                else
                {
                    return 0.0;
                }

                // For time based charts, we have to check the data range to restrict the reference value 
                // (for non-time based, reference value is being corrected in RegisteredGlobalMax/MinValue properties)
                if (Dimension is DataDimensionNumeric && InternalUseReferenceValue == false)
                {
                    // This branch runs only with InternalUseReferenceValue false, so reading
                    // ActualMinValue does not call CorrectWithReferenceValue back into this
                    // property.
                    if (value < Data2Logical(ActualMinValue))
                    {
                        value = Data2Logical(ActualMinValue);
                    }
                    if (value > Data2Logical(ActualMaxValue))
                    {
                        value = Data2Logical(ActualMaxValue);
                    }
                }

                return value;
            }
        }
        #endregion
        #region Target and logical length
        
        /// <summary>
        /// Used to flip vertical axes: device y is DrawingHeight minus the target coordinate,
        /// because target values grow upward while WPF device y grows downward.
        /// </summary>
        internal double DrawingHeight { get; set; }

        internal bool IsHorizontal { get; set; }

        /// <summary>
        /// Forwarded to the dimension when one exists; InitializeDimension with a data list copies
        /// it again onto the new dimension.
        /// </summary>
        internal bool IsXAxis
        {
            get
            {
                return isXAxis;
            } 
            set
            {
                isXAxis = value;
                if (dimension != null)
                {
                    dimension.IsXAxis = value;
                }
            }
        }

        internal bool IsYAxis
        {
            get
            {
                return !IsXAxis;
            }
        }

        

        /// <summary>
        /// Selects the visible-point extremes instead of all points as the base for the padded
        /// registered range.
        /// </summary>
        internal bool UseOnlyVisiblePointsToComputeRange
        {
            get;
            set;
        }

        /// <summary>
        /// NaN means there is no explicit logical bound, so the getters derive it from
        /// ActualMinValue or ActualMaxValue.
        /// </summary>
        double actualLogicalMinValue = double.NaN;
        double actualLogicalMaxValue = double.NaN;
        #endregion

        #region Dimension access
        internal DataDimension Dimension
        {
            get
            {
                return this.dimension;
            }
        }
        #endregion

        /// <summary>
        /// Scans for the first item whose X value is not null, so the dimension type comes from a
        /// real value; the item count is not used because the source may be a LINQ query. The
        /// dimension is created with true as its second argument, unlike the other creation paths,
        /// and its own MinValue and MaxValue become the registered global extremes. The data source
        /// is returned unchanged.
        /// </summary>
        internal object CreateXDimensionAndPreprocessDataSource(System.Windows.Data.Binding xValueBinding, object dataSource, RootSeries rootSeries)
        {
            IEnumerable seriesDataSource = dataSource as IEnumerable;
            if (seriesDataSource == null)
            {
                Utils.ExceptionHandler(this, new System.Exception("Data source is not \'IEnumerable\'."));
            }

            if (xValueBinding == null)
            {
                Utils.ExceptionHandler(this, new System.Exception("Cannot bind to data source because no X value binding was defined."));
            }

            // There might be a data item that doesn't have the X value defined. 
            // We should redefine data source to skip all of them from the begining 
            // in order to find out what the dimension is (is it DateTime or String or Double or what?)
            IEnumerator seriesEnumerator = seriesDataSource.GetEnumerator();
            object x0val = null;
            int skippedItems = 0;
            // count isn't supported because data might be result of linq query
            while (seriesEnumerator.MoveNext())
            {
                PropertyBinding pb = new PropertyBinding(xValueBinding.Path.Path, seriesEnumerator.Current);
                x0val = pb.Value;
                if (x0val != null)
                {
                    break;
                }
                skippedItems++;
            }

            // A null here means either every item lacked an X value (skippedItems above 0) or
            // there were no items at all.
            if (x0val == null)
            {
                if (skippedItems > 0)
                {
                    Utils.ExceptionHandler(this, new System.Exception("Cannot bind to data source because X value binding is wrong."));
                }
                else
                {
                    Utils.ExceptionHandler(this, new System.Exception("Data source is empty."));
                }
            }

            this.dimension = DataDimension.CreateDimension(x0val, true, CultureInfo);
            this.RegisteredGlobalMaxValue = this.dimension.MaxValue;
            this.RegisteredGlobalMinValue = this.dimension.MinValue;
            return dataSource;
        }

        /// <summary>
        /// Only the first call creates a dimension, so the first value decides the type and later
        /// calls are ignored.
        /// </summary>
        internal void CreateDimension(object val)
        {
            if (dimension == null)
            {
                dimension = DataDimension.CreateDimension(val, false, CultureInfo);
            }
        }

        /// <summary>
        /// Length of an axis in the drawing target. Maximum of the length at depth 0 and length at full depth.
        /// </summary>
        internal double TargetLength
        {
            // Uses the maximum coordinates themselves, not max minus min, taking the larger of the
            // depth-0 and full-depth ranges.
            get
            {
                return Math.Max(maxTargetAtDepth0, maxTargetAtFullDepth);
            }
        }

        /// <summary>
        /// 3 Dimensional axis depth. (In Xaml this is stored in third coordinate of Size element -- Size's depth).
        /// </summary>
        internal double Depth { get; set; }

        /// <summary>
        /// Sets the target ranges at depth 0 and at full depth.
        /// </summary>
        internal void SetTargetRanges(double minTargetAtDepth0, double maxTargetAtDepth0, double minTargetAtFullDepth, double maxTargetAtFullDepth)
        {
            // All target ranges start at 0.0, so until this runs every logical value maps to
            // target 0.0.
            this.minTargetAtDepth0 = minTargetAtDepth0;
            this.maxTargetAtDepth0 = maxTargetAtDepth0;
            this.minTargetAtFullDepth = minTargetAtFullDepth;
            this.maxTargetAtFullDepth = maxTargetAtFullDepth;
        }

        /// <summary>
        /// Continuous dimensions always take the new value. Otherwise the minimum is replaced only
        /// when it lies outside the slot of dataCoordinate, bounded by its logical positions at
        /// width fractions 0.0 and 1.0. Example: with slot 3.0..4.0, a current minimum of 3.5
        /// stays, while 1.0 becomes 3.0, or the exact position when fractional or scrolling. The
        /// setter also fixes VisibleMinValue, and conversion exceptions are swallowed, keeping the
        /// old value.
        /// </summary>
        internal void UpdateActualLogicalMinValue(object dataCoordinate)
        {
            if (Dimension == null)
            {
                return;
            }
            try
            {
                bool fractional = AllowFractionalPointRange || InScrolling;
                if (Dimension.IsContinuous || ActualLogicalMinValue < Data2Logical(dataCoordinate, 0.0) || Data2Logical(dataCoordinate, 1.0) < ActualLogicalMinValue)
                {
                    // If calendar covers only test part of interval, old value would be announced as not existing in the new calendar's interval. 
                    // In that case ActualLogicalMinValue will fit another neighbourhood which is wrong! That's why we have || condition here. 
                    ActualLogicalMinValue = fractional ? Data2Logical(dataCoordinate) : Data2Logical(dataCoordinate, 0.0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like UpdateActualLogicalMinValue but snaps to the slot end at width fraction 1.0;
        /// with slot 3.0..4.0 the maximum becomes 4.0.
        /// </summary>
        internal void UpdateActualLogicalMaxValue(object dataCoordinate)
        {
            if (Dimension == null)
            {
                return;
            }
            try
            {                
                bool fractional = AllowFractionalPointRange || InScrolling;
                if (Dimension.IsContinuous || ActualLogicalMaxValue < Data2Logical(dataCoordinate, 0.0) || Data2Logical(dataCoordinate, 1.0) < ActualLogicalMaxValue)
                {
                    // If calendar covers only test part of interval, old value would be announced as not existing in the new calendar's interval. 
                    // In that case ActualLogicalMaxValue will fit another neighbourhood which is wrong! That's why we have || condition here. 
                    ActualLogicalMaxValue = fractional ? Data2Logical(dataCoordinate) : Data2Logical(dataCoordinate, 1.0);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Gives a position inside the value's slot, where 0.0 is its start and 1.0 its end;
        /// Dimension must already exist because there is no fallback here.
        /// </summary>
        internal double Data2Logical(object val, double widthFraction)
        {
            return this.Dimension.Logical(val, widthFraction);
        }

        /// <summary>
        /// Interpolates linearly from the logical range, ActualLogicalMinValue to
        /// ActualLogicalMaxValue or the computed bounds when set, onto the depth-0 target range.
        /// Example: logical 0..10 on target 100..300 maps 2.5 to 150, or to 250 when Reversed. A
        /// zero-width logical range maps every value to the start.
        /// </summary>
        internal double Logical2Target(double logCoord)
        {
            // Remember - target's axis could be set in reverse order than input values are -- 
            // the 0.0 could be max target coordinate, because the source data could be sorted descending

            // Reverse target to the right settings for left, top, width and height
            double sourceTargetStart;
            double sourceTargetEnd;

            double restOfTarget1 = maxTargetAtDepth0;
            double restOfTarget2 = minTargetAtDepth0;
            if (Reversed)
            {
                sourceTargetStart = restOfTarget1;
                sourceTargetEnd = restOfTarget2;
            }
            else
            {
                sourceTargetStart = restOfTarget2;
                sourceTargetEnd = restOfTarget1;
            }

            double sourceLogStart = ActualLogicalMinValue;
            double sourceLogEnd = ActualLogicalMaxValue;
            if (ComputedMinValue != null)
            {
                sourceLogStart = Data2Logical(ComputedMinValue);
            }
            if (ComputedMaxValue != null)
            {
                sourceLogEnd = Data2Logical(ComputedMaxValue);
            }
            double sourceLogVal = logCoord;


            if (Logarithmic)
            {
                // On a logarithmic axis the raw ActualMinValue and ActualMaxValue replace the
                // logical bounds, computed ones included, so both must convert to double. Example:
                // base 10, range 1..1000 on target 0..300 maps 10 to 100.
                sourceLogStart = Convert.ToDouble(ActualMinValue);
                sourceLogEnd = Convert.ToDouble(ActualMaxValue);

                // After reporting, the bounds are forced positive and the value is clamped into
                // the range so the logarithms below stay finite.
                if (sourceLogStart <= 0.0 || sourceLogVal <= 0.0)
                {
                    Utils.ExceptionHandler(this, new Exception("Negative or zero input values aren't allowed on logarithmic y - axis (1)"));
                    sourceLogEnd = Math.Max(sourceLogEnd, 1E-100);
                    sourceLogStart = Math.Max(sourceLogStart, sourceLogEnd * 1E-100);
                    sourceLogVal = Math.Max(sourceLogStart, Math.Min(sourceLogEnd, sourceLogVal));
                }
                sourceLogStart = Math.Log(sourceLogStart, LogarithmBase);
                sourceLogEnd = Math.Log(sourceLogEnd, LogarithmBase);
                sourceLogVal = Math.Log(sourceLogVal, LogarithmBase);
            }

            double targetResult;
            if (sourceLogStart != sourceLogEnd)
            {
                targetResult = sourceTargetStart + (sourceTargetEnd - sourceTargetStart) * (sourceLogVal - sourceLogStart) / (sourceLogEnd - sourceLogStart);                
            }
            else
            {
                targetResult = sourceTargetStart;                
            }

            return targetResult;
        }

        /// <summary>
        /// Takes the fraction of targetCoord along the depth-0 range, applies it to both ranges and
        /// mixes the results by depth over Depth; a zero Depth means depth 0. Example: depth-0
        /// range 0..200, full depth 20..220, Depth 10, target 50 at depth 5: fraction 0.25 gives 50
        /// and 70, so 60. Vertical axes then return DrawingHeight minus that.
        /// </summary>
        internal double Target2Device(double targetCoord, double depth)
        {
            double maxMinDiff = Math.Abs(maxTargetAtDepth0 - minTargetAtDepth0);
            
            double xAtFraction = (targetCoord - minTargetAtDepth0) / maxMinDiff;
            
            double depthFraction = Depth == 0.0 ? 0.0 : depth / Depth;
            
            double output = depthFraction * (xAtFraction * maxTargetAtFullDepth + (1.0 - xAtFraction) * minTargetAtFullDepth)
                + (1.0 - depthFraction) * (xAtFraction * maxTargetAtDepth0 + (1.0 - xAtFraction) * minTargetAtDepth0);

            if (IsHorizontal)
            {
                return output;
            }
            else
            {
                return DrawingHeight - output;
            }
        }

        /// <summary>
        /// Maps on the front plane at depth 0.
        /// </summary>
        internal double Logical2Device(double logCoord)
        {
            return Logical2Device(logCoord, 0.0);
        }
        internal double Logical2Device(double logCoord, double depth)
        {
            return this.Target2Device(this.Logical2Target(logCoord), depth);
        }

        internal double Data2Device(object val)
        {
            return this.Logical2Device(this.Data2Logical(val));
        }
        internal double Data2Device(object val, double widthFraction)
        {
            return this.Logical2Device(this.Data2Logical(val, widthFraction));
        }
        /// <summary>
        /// depthFraction is relative (0.0 to 1.0 of Depth), unlike the absolute depth taken by
        /// Logical2Device.
        /// </summary>
        internal double Data2Device(object val, double widthFraction, double depthFraction)
        {
            return this.Logical2Device(this.Data2Logical(val, widthFraction), depthFraction * Depth);
        }

        /// <summary>
        /// Stops before the depth blend and the vertical flip, giving a position in the depth-0
        /// target range.
        /// </summary>
        internal double Data2Target(object val)
        {
            return this.Logical2Target(this.Data2Logical(val));
        }
        internal double Data2Target(object val, double widthFraction)
        {
            return this.Logical2Target(this.Data2Logical(val, widthFraction));
        }

        /// <summary>
        /// Without a dimension every value maps to 0.0.
        /// </summary>
        internal double Data2Logical(object val)
        {
            // double, DateTime or string
            if (Dimension != null)
            {
                return Dimension.Logical(val);
            }
            else
            {
                // should not happen
                return 0.0;
            }
        }

        /// <summary>
        /// Logical units per target unit across the visible range. A depth-0 range under 50 units
        /// is replaced by TargetLength, and a zero length by 1000 to avoid dividing by zero.
        /// Example: logical 0..10 over target 100..300 gives 10 / 200 = 0.05.
        /// </summary>
        internal double Target2LogicalScale()
        {
            double logicalMin = ActualLogicalMinValue;
            double logicalMax = ActualLogicalMaxValue;
            double diff = maxTargetAtDepth0 - minTargetAtDepth0;
            if (diff < 50.0)
            {
                diff = TargetLength;
            }
            if (diff == 0.0) // for scatter with one point!
            {
                diff = 1000.0;
            }
            double logicalMaxMinDiffRatio = Math.Abs(logicalMax - logicalMin) / diff;
            return logicalMaxMinDiffRatio;
        }


        /// <summary>
        /// Inverse of Logical2Target on the depth-0 range, with ActualLogicalMinValue and
        /// ActualLogicalMaxValue as bounds. Coordinates outside the range give NaN, which
        /// Logical2Data turns into null. Example: target 150 on 100..300 with logical 0..10 gives
        /// 2.5, or 7.5 when Reversed. On a logarithmic axis the interpolation runs between the
        /// logarithms of the bounds, and the result is raised back with LogarithmBase.
        /// </summary>
        internal double Target2Logical(double targetCoord)
        {
            // If the position is not within the target range, it's not possible to return any meaningful logical value. 
            // Other alternative would be extrapolation functionality, but we don't want to fall into overdesign... :)
            if (targetCoord < minTargetAtDepth0 || targetCoord > maxTargetAtDepth0)
            {
                return double.NaN;
            }


            double target1;
            double target2;
            
            if (Reversed)
            {
                target1 = maxTargetAtDepth0;
                target2 = minTargetAtDepth0;
            }
            else
            {
                target1 = minTargetAtDepth0;
                target2 = maxTargetAtDepth0;
            }
            
            double log1 = ActualLogicalMinValue;
            double log2 = ActualLogicalMaxValue;

            if (Logarithmic)
            {
                if (log1 <= 0.0)
                {
                    Utils.ExceptionHandler(this, new Exception("Negative or zero input values aren't allowed on logarithmic y - axis"));
                }
                log1 = Math.Log(log1, LogarithmBase);
                log2 = Math.Log(log2, LogarithmBase);
            }

            double targetResult;
            if (target2 - target1 == 0)
            {
                targetResult = log1;
            }
            else
            {
                targetResult = log1 + (targetCoord - target1) * (log2 - log1) / (target2 - target1);
            }

            if (Logarithmic)
            {
                targetResult = Math.Pow(LogarithmBase, targetResult);
            }

            return targetResult;
        }

        /// <summary>
        /// Undoes only the vertical flip of Target2Device, not the depth blend, so it assumes depth
        /// 0.
        /// </summary>
        internal double Device2Logical(double deviceCoord)
        {
            double targetCoord = IsHorizontal ? deviceCoord : DrawingHeight - deviceCoord;
            return Target2Logical(targetCoord);
        }

        /// <summary>
        /// NaN, such as from a coordinate outside the target range, gives null, and so does a
        /// missing dimension.
        /// </summary>
        internal object Logical2Data(double logicalCoord)
        {
            if (Double.IsNaN(logicalCoord) || Dimension == null)
            {
                return null;
            }
            else
            {
                return Dimension.Logical2Data(logicalCoord);
            }
        }

        internal object Target2Data(double targetCoord)
        {
            return Logical2Data(Target2Logical(targetCoord));
        }

        internal object Device2Data(double deviceCoord)
        {
            return Logical2Data(Device2Logical(deviceCoord));
        }

        /// <summary>
        /// Extends the computed bounds so the range includes the reference value. Example:
        /// reference 0 with range 5..20 sets ComputedMinValue to 0.0. This reads the
        /// UseReferenceValue property, not the internal copy.
        /// </summary>
        internal void AdjustRangeWithReferenceValue()
        {
            if (Dimension != null && UseReferenceValue == true)
            {
                double refVal = this.ActualReferenceValue;
                if (this.Dimension.Logical(this.ActualMinValue) > refVal)
                {
                    ComputedMinValue = refVal;
                }
                if (this.Dimension.Logical(this.ActualMaxValue) < refVal)
                {
                    ComputedMaxValue = refVal;
                }
            }
        }
        #region Members

        /// <summary>
        /// Primarily geted from InputData first element
        /// </summary>
        private DataDimension dimension; // continuous positions

        /// <summary>
        /// Where 0.0 is on an axis
        /// </summary>
        private double minTargetAtDepth0 = 0.0;

        /// <summary>
        /// Where 1.0 is on an axis
        /// </summary>
        private double maxTargetAtDepth0 = 0.0;

        /// <summary>
        /// The target range at full Depth; Target2Device interpolates between it and the depth-0
        /// range.
        /// </summary>
        private double minTargetAtFullDepth = 0.0;

        private double maxTargetAtFullDepth = 0.0;

        private bool isXAxis = false;

        #endregion

    }
}
