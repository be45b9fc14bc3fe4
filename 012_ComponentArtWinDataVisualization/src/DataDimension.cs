/*
 * Maps one data column onto an axis: subclasses convert values to logical coordinates and back,
 * format them, and say whether the axis is continuous. CreateDimension picks the subclass from a
 * sample value, testing for a string, a DateTime, a TimeRange and a hierarchy node labelled by a
 * time node, then for anything convertible to double. Min, Max and both Logical overloads are
 * built on the abstract LogicalMin and LogicalMax, which give the logical span a value occupies.
 * GetAnnotationList narrows predefined label schemes to those that fit this axis.
 */
using System ; 
using System.Collections.Generic ;
using System.Collections ;
using System.Collections.ObjectModel ;
using ComponentArt.Win.DataVisualization;
using System.Globalization ;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal abstract class DataDimension
    {
        internal abstract void InitializeValuesRegistration();
        internal abstract void InitializeComputedMinMaxValues();
        internal abstract void RegisterValue(object value);
        /// <summary>
        /// Only the first item's value at xPath is registered, so inputData must hold at least one
        /// item; an empty list fails at the index.
        /// </summary>
        internal virtual void Initialize(IList inputData, string xPath)
        {
            PropertyBinding binding = new PropertyBinding(xPath, inputData[0]);
            this.RegisterValue(binding.Value);
        }
        internal abstract DataDimensionKind Kind { get; }
        internal abstract string Format(object val, string formatString);
        internal abstract object ConvertValue(object source);
        internal virtual bool Equal(object x1, object x2)
        {
            return object.Equals(x1, x2);
        }
        internal virtual void ProcessInputItem(object dataSourceItem)
        {
        }
        internal virtual object ConvertValueToUnderlyingDimension(object source)
        {
            return ConvertValue(source);
        }
        internal virtual bool IsContinuous
        {
            get { return false; }
        }
        internal bool IsXAxis { get; set; }
        internal object MinValue { get; set; }
        internal object MaxValue { get; set; }
        internal abstract object Logical2Data(double logicalCoordinate);
        internal virtual double Logical(object coordinate)
        {
            // Returns the midpoint of the value's span: a value that spans 2 to 3 maps to 2.5.
            return (this.LogicalMin(coordinate) + this.LogicalMax(coordinate)) * 0.5;
        }
        internal virtual object Logical2UnderlyingDimension(double logicalCoordinate)
        {
            return Logical2Data(logicalCoordinate);
        }
        internal virtual void SetMinimumLogicalDataPointDistance(double logDistance) { }

        /// <summary>
        /// A widthFraction of 0 gives LogicalMin and 1 gives LogicalMax. For a span of 2 to 3 and a
        /// fraction of 0.25, the result is 0.25*3 + 0.75*2 = 2.25.
        /// </summary>
        internal double Logical(object coordinate, double widthFraction) 
        {
            return widthFraction * this.LogicalMax(coordinate) + (1.0 - widthFraction) * this.LogicalMin(coordinate);
        }
        internal abstract double LogicalMin(object coordinate);
        internal abstract double LogicalMax(object coordinate);
        internal virtual object SafeMaxValue(object refValue, bool useRefValue)
        {
            return this.MaxValue;
        }
        internal virtual double LogicalMin(object coordinate, AxisAnnotationLevel aaLevel)
        {
            return this.LogicalMin(coordinate);
        }
        internal virtual double LogicalMax(object coordinate, AxisAnnotationLevel aaLevel)
        {
            return this.LogicalMax(coordinate);
        }
        /// <summary>
        /// Compares by logical midpoint. On a tie, the second value is returned, both here and in
        /// Max.
        /// </summary>
        internal object Min(object value1, object value2)
        {
            if (this.Logical(value1) < this.Logical(value2))
                return value1;
            return value2;
        }
        internal object Max(object value1, object value2)
        {
            if (this.Logical(value1) > this.Logical(value2))
                return value1;
            return value2;
        }
        internal virtual AxisAnnotationSchemeCollection GetAnnotationList(AxisAnnotationSchemeCollection predefinedSchemes, Axis axis, int maxNumberOfLevels)
        {
            int labelCoordinateId = 0;
            AxisAnnotationSchemeCollection result = new AxisAnnotationSchemeCollection();
            AxisCoordinatesMapping aMapping = axis.AxisMapping;
            // Converts the minimum label spacing from pixels into logical units, so coordinates
            // can be thinned on the axis's own scale.
            double distanceControl = predefinedSchemes.MinLabelPxlDistance * aMapping.Target2LogicalScale();
            for (int index = 0; index < predefinedSchemes.Count; ++index)
            {
                AxisAnnotationScheme candidateScheme = predefinedSchemes.Elements[index];
                // Only schemes for this dimension's kind are considered; the others are skipped
                // without being cloned.
                if (candidateScheme.DimensionKind != axis.AxisMapping.Dimension.Kind)
                    continue;
                // Cloning leaves the shared predefined scheme unchanged while this axis and the
                // default coordinates are assigned to the copy.
                candidateScheme = candidateScheme.Clone();
                candidateScheme.Axis = axis;
                if (candidateScheme.LabelCoordinates == null)
                    candidateScheme.LabelCoordinates = Coordinates.Build(axis);
                // A scheme that yields no label positions at this spacing is dropped.
                Collection<Coordinate> labelCoordinateValues = candidateScheme.ActualLabelCoordinates.GetCoordinateValuesWithDistanceControl(distanceControl, labelCoordinateId);
                if (labelCoordinateValues == null || labelCoordinateValues.Count == 0)
                    continue ;
                // Removes levels past maxNumberOfLevels from the end. With a limit of 2 and four
                // levels, the entry at index 2 is removed twice, leaving indexes 0 and 1.
                while (candidateScheme.Levels.Count > maxNumberOfLevels)
                    candidateScheme.Levels.RemoveAt(maxNumberOfLevels);
                result.Add(candidateScheme);
            }
            return result;
        }
        internal virtual Coordinates GetDefaultAxisLabelCoordinates(Axis axis)
        {
            return Coordinates.Build(axis);
        }

        internal virtual double GetRadarLogicalMin(object minValue)
        {
            return 0.0;
        }
        internal virtual object AdjustMinimumWithPaddingPercent(object minValue, object maxValue, double paddingPercent)
        {
            return minValue;
        }
        internal virtual object AdjustMaximumWithPaddingPercent(object minValue, object maxValue, double paddingPercent)
        {
            return maxValue;
        }

        internal virtual double LogicalSpan(object span)
        {
            return 0;
        }

        internal virtual bool IsReferenceInTheMiddleOfCoordinateRange(AxisAnnotationLevel aaLevel)
        {
            return true;
        }
        protected System.Globalization.CultureInfo cultureInfo;
        public virtual System.Globalization.CultureInfo CultureInfo
        {
            // Falls back to the current thread culture while none is set, so setting null restores
            // that default.
            get { return cultureInfo != null ? cultureInfo : System.Globalization.CultureInfo.CurrentCulture; }
            set { cultureInfo = value; }
        }
        private TimeContext timeContext;
        public TimeContext TimeContext
        {
            get
            {
                // The context is created on first read, so the getter never returns null, even
                // after it has been set to null.
                if (timeContext == null)
                    timeContext = new TimeContext();
                return timeContext;
            }
            set { timeContext = value; }
        }

        internal static DataDimension CreateDimension(object valueSample, bool isXAxis, System.Globalization.CultureInfo cultureInfo)
        {
            DataDimension result = null;

            // The order of the tests matters: a string that looks numeric still becomes a string
            // dimension, because the String test comes before the numeric fallback.
            if (valueSample is String)
            {
                result = new DataDimensionString();
            }
            else if (valueSample is DateTime)
            {
                result = new DataDimensionDateTime();
            }
            else if (valueSample is TimeRange)
            {
                result = new DataDimensionTimeRange();
            }
            else if (valueSample is ComponentArt.Win.DataVisualization.Common.DataHierarchyNode && ((DataHierarchyNode)valueSample).Label is ComponentArt.Win.DataVisualization.Common.TimeNode)
            {
                result = new DataDimensionTimeHierarchy();
            }
            else
            {
                try
                {
                    Convert.ToDouble(valueSample);
                    result = new DataDimensionNumeric();
                }
                catch
                {
                }
            }

            if (result != null)
            {
                result.IsXAxis = isXAxis;
            }
            else
            {
                // A sample of any other type is reported through Utils.ExceptionHandler, naming
                // its type.
                Utils.ExceptionHandler(
                    new System.Exception("Cannot handle data type '" + valueSample.GetType().Name + "'."));
            }
            result.CultureInfo = cultureInfo;
            return result;
        }
    }
}
