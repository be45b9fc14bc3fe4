/*
 * Produces the Coordinate values (tick positions) along a chart axis. Build picks a subclass from
 * the axis mapping's dimension type: strings, dates, plain numbers or logarithmic numbers.
 * GetCoordinateValues derives a minimum logical spacing from the axis target length and hands a
 * fresh collection to the subclass's PopulateCoordinates. That method reads the range through
 * ActualMinValue and ActualMaxValue: the explicit bounds here, then the axis bounds, then the
 * mapping's. Arithmetic numeric ticks are spaced by a rounded step chosen from Step or the
 * point-count properties, while the logarithmic variants emit powers of the base and, for minor
 * ticks, their integer multiples.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    #region Coordinates class
    /// <summary>
    /// Derives from DependencyObject so numeric subclasses can expose From and To as dependency
    /// properties, whose changes are raised as PropertyChanged through NotifyPropertyChanged.
    /// </summary>
    public abstract class Coordinates : DependencyObject, INotifyPropertyChanged
    {
        public Coordinates() 
        {
            objectModelNode = new ObjectModelNode(this);
            FormattingString = "";
        }

        /// <summary>
        /// Adds the coordinates to the given list; minLogicalDistance is the spacing computed by
        /// GetCoordinateValues.
        /// </summary>
        internal abstract void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance);
        
        /// <summary>
        /// Logical position a label for the coordinate is anchored to: the category midpoint for
        /// strings, the value itself for numbers.
        /// </summary>
        internal abstract double LogicalLabelReferenceValue(Coordinate coordinate);

        /// <summary>
        /// Returns null for a null axis. A dimension of none of the three known kinds is reported
        /// through Utils.ExceptionHandler, and null is returned if that handler returns. The
        /// logarithmic numeric subclass is chosen only when the mapping is logarithmic.
        /// </summary>
        internal static Coordinates Build(Axis axis)
        {
            if (axis == null)
                return null;

            DataDimension dimension = axis.AxisMapping.Dimension;
            if (dimension is DataDimensionString)
                return new StringCoordinates() { Axis = axis };
            if (dimension is DataDimensionNumeric)
            {
                if (axis.AxisMapping.Logarithmic)
                    return new NumericLogarithmicCoordinates() { Axis = axis };
                return new NumericCoordinates() { Axis = axis };
            }
            if (dimension is DataDimensionDateTime)
                return new DateTimeCoordinates() { Axis = axis };

            Utils.ExceptionHandler(null, new Exception("Static 'Coordinates.Build()' cannot build Coordinates for dimension class '" + dimension.GetType().Name + "'."));
            return null;
        }
        
        internal System.Nullable<bool> MapToCentralValue { get; set; }

        internal string FormattingString { get; set; }

        internal Axis Axis { get; set; }

        /// <summary>
        /// Null until an Axis is assigned; every populate method reads the dimension through it.
        /// </summary>
        internal DataDimension Dimension { get { if (this.Axis != null) return this.Axis.AxisMapping.Dimension; return null; } }
        
        ObjectModelNode objectModelNode;
        internal ObjectModelNode ObjectModelNode { get { return objectModelNode; } }

        /// <summary>
        /// Explicit bounds that, when non-null, override the axis and mapping range.
        /// </summary>
        internal object MinValue { get; set; }
        internal object MaxValue { get; set; }
        /// <summary>
        /// Gives the first non-null of this MinValue, the axis MinValue and the mapping's
        /// ActualMinValue, or null without an axis. ActualMaxValue follows the same chain for the
        /// maximum.
        /// </summary>
        internal object ActualMinValue { get { if (this.MinValue != null) return this.MinValue; else if (this.Axis != null) { if (this.Axis.MinValue != null) return this.Axis.MinValue; else if (this.Axis.AxisMapping != null) return this.Axis.AxisMapping.ActualMinValue; } return null; } }
        internal object ActualMaxValue { get { if (this.MaxValue != null) return this.MaxValue; else if (this.Axis != null) { if (this.Axis.MaxValue != null) return this.Axis.MaxValue; else if (this.Axis.AxisMapping != null) return this.Axis.AxisMapping.ActualMaxValue; } return null; } }
        
        /// <summary>
        /// Attaches the axis, replacing any earlier one, before computing, so Dimension refers to
        /// it. For DateTime dimensions the general format "g" or "G" becomes an empty string.
        /// formattingString must be non-null for ToLower.
        /// </summary>
        internal Collection<Coordinate> GetCoordinateValues(string formattingString, Axis axis)
        {
            this.Axis = axis;

            if(this.Dimension is DataDimensionDateTime && formattingString.ToLower() == "g")
                this.FormattingString = "";
            else
                this.FormattingString = formattingString;
            
            return GetCoordinateValues();
        }

        /// <summary>
        /// Spacing is the logical span divided by n + 1, where n = (int)TargetLength / 10. Example:
        /// target length 205.7 gives n = 20, and a logical span from 0 to 42 gives 42 / 21 = 2. A
        /// span of zero or less yields 1; without an axis or mapping the distance stays 0.
        /// </summary>
        internal Collection<Coordinate> GetCoordinateValues()
        {
            double minLogicalDistance = 0;
            if (this.Axis != null)
            {
                if (this.Axis.AxisMapping != null)
                {
                    int n = (int)this.Axis.AxisMapping.TargetLength / 10;
                    object minValue = this.Axis.AxisMapping.ActualMinValue;
                    object maxValue = this.Axis.AxisMapping.ActualMaxValue;
                    minLogicalDistance = (this.Axis.AxisMapping.Data2Logical(maxValue) - this.Axis.AxisMapping.Data2Logical(minValue)) / (n+1);
                    if (minLogicalDistance <= 0)
                        minLogicalDistance = 1;
                }
            }
            return GetCoordinateValues(minLogicalDistance);
        }

        /// <summary>
        /// Returns values along the axis of this
        /// </summary>
        /// <param name="minLogicalDistance">Minimum logical distance in pixels between two subsequent coordinates</param>
        /// <returns>Collection of 'Coordinate' objects</returns>
        internal Collection<Coordinate> GetCoordinateValues(double minLogicalDistance)
        {
            // A new collection per call, so each caller owns its result and repeated calls rebuild
            // it.
            Collection<Coordinate> result = new Collection<Coordinate>();
            
            PopulateCoordinates(result, minLogicalDistance);
            
            return result;
        }
        /// <summary>
        /// The coordinates for a minimum logical distance between neighbours, thinned so that a
        /// coordinate closer than that to the last one kept is left out; e.g. distance 2 keeps 0,
        /// 2 and 4 of 0, 1, 2, 3, 4. coordinatesId names the coordinate set of the scheme; the
        /// values do not depend on it.
        /// </summary>
        internal Collection<Coordinate> GetCoordinateValuesWithDistanceControl(double minLogicalDistance, int coordinatesId)
        {
            Collection<Coordinate> result = new Collection<Coordinate>();
            foreach (Coordinate c in GetCoordinateValues(minLogicalDistance))
            {
                if (result.Count == 0 || c.LogicalValue - result[result.Count - 1].LogicalValue >= minLogicalDistance)
                    result.Add(c);
            }
            return result;
        }

        /// <summary>
        /// Runs the full population, so it has the same side effects as GetCoordinateValues. It
        /// lists the first five values; when more than five follow index 5, they collapse to the
        /// last one. For example, 20 coordinates print indices 0 to 4, "(...skiping 14...)" and
        /// index 19.
        /// </summary>
        public override string ToString()
        {
            Collection<Coordinate> coordinates = GetCoordinateValues();

            string ret = "{" + this.GetType().Name;
            for (int i = 0; i < coordinates.Count; i++)
            {
                if (i == 5)
                {
                    int n = coordinates.Count - i - 1;
                    if (n>5)
                    {
                        ret += " (...skiping " + n + "...)";
                        i = coordinates.Count - 1;
                    }
                }
                ret += " " + coordinates[i].Value;
            }
            return ret + "}";
        }

        #region INotifyPropertyChanged Members
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; called from the From and To
        /// change callbacks.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
    #endregion

    #region StringCoordinates
    /// <summary>
    /// One coordinate for every Step-th category value of a string dimension, limited to the actual
    /// range.
    /// </summary>
    public class StringCoordinates : Coordinates
    {
        public StringCoordinates() 
        {
            this.Step = 1;
        }

        /// <summary>
        /// Stride through the dimension's Values list; it must be at least 1 for the loop in
        /// PopulateCoordinates to advance. Step 2 over A, B, C, D, E yields A, C and E before range
        /// filtering.
        /// </summary>
        public int Step { get; set; }
        
        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            DataDimensionString d = this.Dimension as DataDimensionString;
            if(d!=null)
            {
                // A missing bound means unbounded (Double.MinValue or Double.MaxValue). A category
                // is kept when its logical value lies between the low end of the minimum category
                // and the high end of the maximum one, both inclusive.
                double minLogical = ActualMinValue == null ? Double.MinValue : Dimension.LogicalMin(ActualMinValue);
                double maxLogical = ActualMaxValue == null ? Double.MaxValue : Dimension.LogicalMax(ActualMaxValue);
                for(int i = 0;i<d.Values.Count;i+=Step)
                    if (minLogical <= d.Logical(d.Values[i]) && d.Logical(d.Values[i])<=maxLogical)
                        collection.Add(new Coordinate(d.Values[i],d,""));
            }
            else
            {
                // A non-string dimension is reported and nothing is added.
                Utils.ExceptionHandler(this,new Exception("For the 'StringCoordinates' the 'Dimension' argument has to be a 'StringDimension'."));
            }
        }
        
        /// <summary>
        /// Midpoint of the category's logical band, the same value Coordinate computes for
        /// LogicalValue.
        /// </summary>
        internal override double LogicalLabelReferenceValue(Coordinate coordinate)
        {
            return (this.Dimension.LogicalMin(coordinate.Value) + this.Dimension.LogicalMax(coordinate.Value)) / 2;
        }
    }
    #endregion

    #region NumericCoordinates
    /// <summary>
    /// Numeric ticks, with unset settings marked by NaN or Int32.MinValue and tested through IsSet.
    /// From and To override the axis range, and if both are set without a Step only they are
    /// returned. NumberOfPoints overrides the other counts, and an explicit Step is used only when
    /// no count is set.
    /// </summary>
    public class NumericCoordinates : Coordinates
    {
        static readonly double undefined = Double.NaN;
        static readonly int undefinedInt = Int32.MinValue;

        /// <summary>
        /// Working range, set by PopulateCoordinatesArithmetic before ComputeStep reads it, so that
        /// order must be kept.
        /// </summary>
        double min;
        double max;
        
        /// <summary>
        /// Every setting starts unset, so by default the range comes from the axis and the step is
        /// chosen for at least six ticks.
        /// </summary>
        public NumericCoordinates()
        {
            this.From = undefined;
            this.To = undefined;
            this.Step = undefined;
            this.NumberOfPoints = undefinedInt;
            this.NumberOfPointsAtLeast = undefinedInt;
            this.NumberOfPointsAtMost = undefinedInt;
        }
        
        #region From dependency property
        
        public double From
        {
            get { return (double)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        /// <summary>
        /// Defaults to NaN, the unset marker; each change raises PropertyChanged("From").
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double), typeof(NumericCoordinates),
                new PropertyMetadata(Double.NaN, OnFromChanged));

        private static void OnFromChanged(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NumericCoordinates i = o as NumericCoordinates;
            i.NotifyPropertyChanged("From");
        }
        
        #endregion

        #region To dependency property
        
        public double To
        {
            get { return (double)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Defaults to NaN, the unset marker; each change raises PropertyChanged("To").
        /// </summary>
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof (double), typeof (NumericCoordinates),
                new PropertyMetadata(Double.NaN, OnToChanged));

        private static void OnToChanged(System.Windows.DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NumericCoordinates i = o as NumericCoordinates;
            i.NotifyPropertyChanged("To");
        }
        
        #endregion
        
        /// <summary>
        /// Plain properties using the same sentinels. When NumberOfPoints is unset, at most one of
        /// NumberOfPointsAtLeast and NumberOfPointsAtMost may be set.
        /// </summary>
        public double Step { get; set; }
        public int NumberOfPoints { get; set; }
        public int NumberOfPointsAtLeast { get; set; }
        public int NumberOfPointsAtMost { get; set; }
        
        private bool IsSet(double x) { return !double.IsNaN(x); }
        internal bool IsSet(int x) { return x != undefinedInt; }

        /// <summary>
        /// Builds the major and minor logarithmic ticks for the axis range in fresh collections,
        /// independent of which PopulateCoordinates this instance uses.
        /// </summary>
        internal Collection<Coordinate> GetMajorLogatithmicCoordinates()
        {
            Collection<Coordinate> result = new Collection<Coordinate>();
            PopulateCoordinatesLogarithmicMajor(result, 1);
            return result;
        }
        internal Collection<Coordinate> GetMinorLogatithmicCoordinates()
        {
            Collection<Coordinate> result = new Collection<Coordinate>();
            PopulateCoordinatesLogarithmicMinor(result, 1);
            return result;
        }

        /// <summary>
        /// The value's own logical position, since numeric ticks are points rather than bands.
        /// </summary>
        internal override double LogicalLabelReferenceValue(Coordinate coordinate)
        {
            return this.Dimension.Logical(coordinate.Value);
        }
        
        /// <summary>
        /// A logarithmic mapping gets the major powers of the base; every other mapping gets evenly
        /// spaced ticks.
        /// </summary>
        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            if (this.Axis.AxisMapping.Logarithmic)
                PopulateCoordinatesLogarithmicMajor(collection, minLogicalDistance);
            else
                PopulateCoordinatesArithmetic(collection, minLogicalDistance);            
        }

        /// <summary>
        /// Resolves the range, picks a step, rounds all three to seven significant digits and emits
        /// every multiple of the step from floor(min/step) to ceil(max/step). Example: range 3 to
        /// 47 with no settings computes step 10 and yields 0, 10, 20, 30, 40 and 50.
        /// </summary>
        internal void PopulateCoordinatesArithmetic(System.Collections.IList collection, double minLogicalDistance)
        {
            double axisMin = undefined;
            double axisMax = undefined;
            // A bound that cannot be converted is reported and stays NaN, which leads to the
            // "unknown" errors below unless From or To is set.
            if (this.ActualMinValue != null)
                try { axisMin = Convert.ToDouble(this.ActualMinValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MinValue' axis property is not numeric.")); }
            if (this.ActualMaxValue != null)
                try { axisMax = Convert.ToDouble(this.ActualMaxValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MaxValue' axis property is not numeric.")); }

            // A zero-width range lying on the reference value, such as an all-zero series, is
            // widened so a step can be computed. It widens toward MaxValueForAllZeroSeries when
            // that lies below or above the value, otherwise by one unit upward.
            if (this.Axis != null && axisMin == axisMax && axisMin == this.Axis.ReferenceValue)
            {
                if (this.Axis.MaxValueForAllZeroSeries < axisMin)
                    axisMin = this.Axis.MaxValueForAllZeroSeries;
                else if (this.Axis.MaxValueForAllZeroSeries > axisMax)
                    axisMax = this.Axis.MaxValueForAllZeroSeries;
                else
                    axisMax = axisMax+1;
            }

            if (IsSet(From))
                min = From;
            else if (IsSet(axisMin))
                min = axisMin;
            else
                Utils.ExceptionHandler(this,new Exception("Cannot evaluate annotation values: minimum value unknown."));

            if (IsSet(To))
                max = To;
            else if (IsSet(axisMax))
                max = axisMax;
            else
                Utils.ExceptionHandler(this,new Exception("Cannot evaluate annotation values: maximum value unknown."));

            // With both ends given and no step, only the two end points are produced, e.g. From 0
            // and To 100 yield 0 and 100.
            if (IsSet(From) && IsSet(To) && !IsSet(Step))
            {
                collection.Add(new Coordinate(From, this.Dimension, this.FormattingString));
                collection.Add(new Coordinate(To, this.Dimension,this.FormattingString));
                return;
            }

            double step = this.Step;
            
            // If exactly one of NumberOfPointsAtLeast and NumberOfPointsAtMost is set, that rule
            // picks the step. With no counts set, Step is used. NumberOfPoints wins over both, and
            // AtLeast together with AtMost is reported as ambiguous.
            if (!IsSet(NumberOfPoints) && IsSet(NumberOfPointsAtLeast) && !IsSet(NumberOfPointsAtMost))
                step = this.ComputeStepByNumberOfPointsAtLeast();
            else if (!IsSet(NumberOfPoints) && !IsSet(NumberOfPointsAtLeast) && IsSet(NumberOfPointsAtMost))
                step = this.ComputeStepByNumberOfPointsAtMost();
            else if (!IsSet(NumberOfPoints) && !IsSet(NumberOfPointsAtLeast) && !IsSet(NumberOfPointsAtMost))
            {
                if (!IsSet(step))
                {
                    // Writes the property, so later runs take the first branch above; setting
                    // NumberOfPointsAtMost afterwards makes both set, which is the ambiguous case.
                    NumberOfPointsAtLeast = 6;
                    step = this.ComputeStepByNumberOfPointsAtLeast();
                }
            }
            else if(IsSet(NumberOfPoints))
                step = this.ComputeStepByNumberOfPoints();
            else
                Utils.ExceptionHandler(this,new Exception("Cannot evaluate annotation values: ambiguous declaration of step/number of points."));
            
            // Rounding to seven significant digits removes floating-point noise before the
            // multiples are formed.
            min = this.Round(min);
            max = this.Round(max);
            step = this.Round(step);

            // Ticks are whole multiples of step, so they sit on round numbers even when min and
            // max do not. With NumberOfPoints exactly that many ticks are emitted, starting at
            // mmin.
            int mmin = (int)Math.Floor(min/step);
            int mmax = (int)Math.Ceiling(max/step);
            if (IsSet(NumberOfPoints))
                mmax = mmin + NumberOfPoints - 1;
            for(int m = mmin; m<=mmax;m++)
                collection.Add(new Coordinate(m*step, this.Dimension,this.FormattingString));
            
            // When From or To differs from the outer multiple by more than a thousandth of a step,
            // that end tick is replaced by the exact bound. For example, From 3 with step 10 turns
            // the first tick 0 into 3.
            double minX = mmin*step;
            double maxX = mmax*step;
            if (IsSet(From) && Math.Abs(From - minX) > step *0.001)
                collection[0] = new Coordinate(From,this.Dimension,this.FormattingString);
            if (IsSet(To) && Math.Abs(To - maxX) > step * 0.001)
                collection[collection.Count -1] = new Coordinate(To, this.Dimension, this.FormattingString);
        }

        /// <summary>
        /// Keeps seven significant digits by scaling |val| into [1, 10) by its power of ten,
        /// rounding to six decimals and scaling back with the sign restored. Example: 123.45678912
        /// becomes 1.2345678912, rounds to 1.234568 and returns 123.4568. Zero returns at once
        /// because Log10(0) is negative infinity.
        /// </summary>
        private double Round(double val)
        {
            if (val == 0)
                return 0;
            
            bool negative = val < 0;
            val = Math.Abs(val);

            double power = Math.Floor(Math.Log10(val));
            double f = Math.Pow(10, power);
            double ret = Math.Round(val/f,6) * f;
            if (!negative)
                return ret;
            return -ret;
        }

        private void PopulateCoordinatesLogarithmic(System.Collections.IList collection, double minLogicalDistance)
        {
            double axisMin = undefined;
            double axisMax = undefined;
            DataDimension dimension = this.Dimension;
            DataDimensionNumeric d = (dimension as DataDimensionNumeric);
            if (this.ActualMinValue != null)
                try { axisMin = Convert.ToDouble(this.ActualMinValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MinValue' axis property is not numeric.")); }
            if (this.ActualMaxValue != null)
                try { axisMax = Convert.ToDouble(this.ActualMaxValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MaxValue' axis property is not numeric.")); }

            collection.Clear();

            int l = this.Axis.AxisMapping.LogarithmBase;
            double minPower = Math.Floor(Math.Log(axisMin, (double)l));
            double maxPower = Math.Ceiling(Math.Log(axisMax, (double)l));
            int nMain = (int)(maxPower - minPower + 0.5);

            Collection<int> factors = GetBasePrimeFactors(l);
            
            int maxFactorsCount;
            if (IsSet(NumberOfPointsAtLeast))
                maxFactorsCount = (NumberOfPointsAtLeast + nMain - 1) / nMain;
            else if (IsSet(NumberOfPointsAtMost))
                maxFactorsCount = NumberOfPointsAtMost / nMain;
            else if (IsSet(NumberOfPoints))
                maxFactorsCount = NumberOfPoints / nMain;
            else
                maxFactorsCount = factors.Count;

            maxFactorsCount = Math.Min(maxFactorsCount, factors.Count);
            Collection<int> usedFactors = new Collection<int>();
            if (maxFactorsCount <= 0)
                usedFactors.Add(l);
            else
                for (int i = 0; i < maxFactorsCount; i++)
                    usedFactors.Add(factors[factors.Count - i - 1]);

            min = Math.Pow(l, minPower);
            max = Math.Pow(l, maxPower);

            Collection<double> val = new Collection<double>();
            
            val.Add(min);
            
            double i0 = min;
            while(i0 < max)
            {
                int factor = 1;
                for(int j = 0;j<usedFactors.Count;j++)
                {
                    factor *= usedFactors[j];
                    val.Add(i0*factor);
                }
                i0*=l;
            }

            for (int i = 0; i < val.Count; i++ )
                collection.Add(new Coordinate(val[i], this.Dimension, this.FormattingString));
        }
        
        /// <summary>
        /// Falls back to evenly spaced ticks when the axis is not logarithmic. Otherwise it emits
        /// each integer power of the mapping's base from floor(log min) to ceil(log max), widening
        /// the ends to whole powers. Example: base 10 and range 3 to 450 give 1, 10, 100 and 1000.
        /// The range must be positive for the logarithms to be finite.
        /// </summary>
        protected void PopulateCoordinatesLogarithmicMajor(System.Collections.IList collection, double minLogicalDistance)
        {
            if (!this.Axis.Logarithmic)
            {
                PopulateCoordinatesArithmetic(collection,minLogicalDistance);
                return;
            }

            double axisMin = undefined;
            double axisMax = undefined;
            DataDimension dimension = this.Dimension;
            DataDimensionNumeric d = (dimension as DataDimensionNumeric);
            if (this.ActualMinValue != null)
                try { axisMin = Convert.ToDouble(this.ActualMinValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MinValue' axis property is not numeric.")); }
            if (this.ActualMaxValue != null)
                try { axisMax = Convert.ToDouble(this.ActualMaxValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MaxValue' axis property is not numeric.")); }

            // The passed list is cleared first, so anything already in it is dropped.
            collection.Clear();

            int l = this.Axis.AxisMapping.LogarithmBase;
            double minPower = Math.Floor(Math.Log(axisMin, (double)l));
            double maxPower = Math.Ceiling(Math.Log(axisMax, (double)l));

            Collection<double> values = new Collection<double>();

            for (double power = minPower; power <= maxPower; power++)
                values.Add(Math.Pow(l, power));
            
            for (int i = 0; i < values.Count; i++)
                collection.Add(new Coordinate(values[i], this.Dimension, this.FormattingString));
        }
        
        /// <summary>
        /// Unlike the major version, this throws when the axis is not logarithmic. For each power
        /// below the top one it emits that power times 1 up to base - 1, then the top power itself.
        /// Example: base 10 and range 3 to 450 give 1 to 9, 10 to 90, 100 to 900 and 1000, 28
        /// values in all.
        /// </summary>
        protected void PopulateCoordinatesLogarithmicMinor(System.Collections.IList collection, double minLogicalDistance)
        {
            if (!this.Axis.Logarithmic)
                throw new Exception("Cannot use logarithmic coordinates if axis '" + this.Axis.Id + "' is not logarithmic.");
            double axisMin = undefined;
            double axisMax = undefined;
            DataDimension dimension = this.Dimension;
            DataDimensionNumeric d = (dimension as DataDimensionNumeric);
            if (this.ActualMinValue != null)
                try { axisMin = Convert.ToDouble(this.ActualMinValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MinValue' axis property is not numeric.")); }
            if (this.ActualMaxValue != null)
                try { axisMax = Convert.ToDouble(this.ActualMaxValue); }
                catch { Utils.ExceptionHandler(this,new Exception("'MaxValue' axis property is not numeric.")); }

            // The passed list is cleared first, so anything already in it is dropped.
            collection.Clear();

            int l = this.Axis.AxisMapping.LogarithmBase;
            double minPower = Math.Floor(Math.Log(axisMin, (double)l));
            double maxPower = Math.Ceiling(Math.Log(axisMax, (double)l));

            Collection<double> values = new Collection<double>();
            
            for (double power = minPower; power < maxPower; power++)
            {
                double b = Math.Pow(l, power);
                int m;
                for (m = 1; m < l; m++ )
                {
                    values.Add(b * m);
                }
            }
            values.Add(Math.Pow(l,maxPower));
            for (int i = 0; i < values.Count; i++)
                collection.Add(new Coordinate(values[i], this.Dimension, this.FormattingString));
        }

        private Collection<int> GetBasePrimeFactors(int lBase)
        {
            int[] primes = new int[] { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43 };

            if(lBase<=1)
                Utils.ExceptionHandler(this,new Exception("Logartihm base <= 1 is not allowed."));
            
            Collection<int> result = new Collection<int>();

            int n = lBase;
            int i0 = 0;
            while (n>1)
            {
                for(int i = i0;i< primes.Length;i++)
                {
                    int m = n / primes[i];
                    int divRem = (n-(primes[i]*m));
                    if (divRem == 0)
                    {
                        n = m;
                        result.Add(primes[i]);
                        i0 = i;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The three count rules differ only in n and in whether at least or at most n ticks are
        /// wanted; NumberOfPoints uses the at-most search.
        /// </summary>
        private double ComputeStepByNumberOfPoints() { return ComputeStep(NumberOfPoints, false); }
        private double ComputeStepByNumberOfPointsAtLeast() { return ComputeStep(NumberOfPointsAtLeast, true); }
        private double ComputeStepByNumberOfPointsAtMost() { return ComputeStep(NumberOfPointsAtMost, false); }
        /// <summary>
        /// Searches down from a power of ten above the span, dividing by 2, 2.5 and 2 in turn so
        /// steps run 1000, 500, 200, 100 and so on, counting ticks as ceil(max/step) -
        /// floor(min/step) + 1. At least n stops at the first step giving n or more ticks;
        /// otherwise the search stops when the count passes n and returns the previous step.
        /// Example: range 3 to 47 with n 6 reaches step 10 and six ticks, 0 to 5; at most 6
        /// overshoots at step 5 with 11 ticks and returns 10.
        /// </summary>
        private double ComputeStep(int n, bool atLeast)
        {
            double d = max - min;
            double istep = Step;
            // An empty or reversed span gets the power of ten of |min|, e.g. min 350 gives 100, or
            // 1 when min is 0.
            if (d <= 0)
            {
                if (min != 0)
                    istep = Math.Pow(10,Math.Floor(Math.Log10(Math.Abs(min))));
                else
                    istep = 1;
                return istep;
            }
            istep = Math.Pow(10,Math.Round(Math.Log10(d)+1));
            double[] q = new double[] {2, 2.5, 2};
            int i = 0;
            int i0,i1;
            double prevStep = istep;
            while (true)
            {
                i0 = (int)Math.Floor(min/istep);
                i1 = (int)Math.Ceiling(max/istep);
                if (atLeast && i1-i0+1 >= n || !atLeast && i1-i0+1 > n)
                    break;
                prevStep = istep;
                istep /= q[i];
                i = (i + 1) % 3;
            }
            if (!atLeast)
                istep = prevStep;
            return istep;
        }
    }
    #endregion

    #region NumericLogarithmicCoordinates
    /// <summary>
    /// Always uses the major powers of the base, or even ticks when the axis is not logarithmic.
    /// </summary>
    public class NumericLogarithmicCoordinates : NumericCoordinates
    {
        public NumericLogarithmicCoordinates() { }
        
        int logBase = 10;
        /// <summary>
        /// Ticks are computed from Axis.AxisMapping.LogarithmBase, not this field. The setter
        /// forwards the value to Axis.LogarithmBase only when an axis is already attached.
        /// </summary>
        public int Base
        {
            get
            {
                return logBase;
            }
            set
            {
                logBase = value;
                if (this.Axis != null)
                    this.Axis.LogarithmBase = value;
            }
        }

        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            this.PopulateCoordinatesLogarithmicMajor(collection, minLogicalDistance);
        }
    }
    #endregion

    #region NumericLogarithmicCoordinatesMinor
    /// <summary>
    /// Minor logarithmic ticks; population throws when the axis is not logarithmic.
    /// </summary>
    public class NumericLogarithmicCoordinatesMinor : NumericCoordinates
    {
        public NumericLogarithmicCoordinatesMinor() { }
        
        int logBase = 10;
        /// <summary>
        /// Ticks are computed from Axis.AxisMapping.LogarithmBase, not this field. The setter
        /// forwards the value to Axis.LogarithmBase only when an axis is already attached.
        /// </summary>
        public int Base
        {
            get
            {
                return logBase;
            }
            set
            {
                logBase = value;
                if (this.Axis != null)
                    this.Axis.LogarithmBase = value;
            }
        }
        
        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            PopulateCoordinatesLogarithmicMinor(collection, minLogicalDistance); 
        }
    }    
    #endregion
}
