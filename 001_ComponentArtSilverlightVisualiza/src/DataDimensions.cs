using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Base for the three axis value kinds; subclasses map a bound value to a logical double so
    /// that numeric, text and date values can share one axis layout.
    /// </summary>
    internal abstract class DataDimension
    {
        internal Axis Axis { get; set; }
        internal object MinValue { get; set; }
        internal object MaxValue { get; set; }

        #region public #####################################################
        internal abstract void RegisterValue(object value, DataPoint dataPoint);
        internal abstract DataDimensionKind Kind { get; }

        internal abstract Coordinates GetAnnotationValues(Coordinates ad);
        internal abstract string Format(object val, string formatString);

        internal abstract object Logical2Data(double logicalCoordinate);
        internal virtual double Logical(object coordinate)
        {
            // Center of the logical span, e.g. a string at index 3 spans 3..4, so it sits at 3.5.
            return (this.LogicalMin(coordinate) + this.LogicalMax(coordinate)) * 0.5;
        }
        internal abstract double LogicalMin(object coordinate);
        internal virtual object SafeMaxValue
        {
            get { return this.MaxValue; }
        }

        internal abstract double LogicalMax(object coordinate);
        #endregion public ##################################################


        internal static DataDimension CreateDimension(object valueSample, Axis owningAxis)
        {
            DataDimension dimension = null;
            // The first value seen fixes the axis kind, so a mixed-type data source has to match
            // the type of its first value.
            if (valueSample is string)
            {
                dimension = new DataDimensionString();
            }
            else if (valueSample is DateTime)
            {
                dimension = new DataDimensionDateTime();
            }
            else
            {
                // Numeric
                try
                {
                    Convert.ToDouble(valueSample);
                    dimension = new DataDimensionNumeric();
                }
                catch
                {
                }

            }
            if (dimension != null)
            {
                dimension.Axis = owningAxis;
            }
            else
            {
                // A null sample reaches here too, and valueSample.GetType() then throws a
                // NullReferenceException instead of this message.
                throw new Exception("Cannot handle data type '" + valueSample.GetType().Name + "'.");
            }

            return dimension;
        }

        internal virtual Coordinates GetGridLineAnnotationValues(Coordinates ad)
        {
            return GetAnnotationValues(ad);
        }

        internal virtual Coordinates GetMinorGridLineAnnotationValues(Coordinates ad)
        {
            // A null request means no minor grid lines, so an empty set is returned rather than
            // defaults.
            if (ad != null)
            {
                return GetAnnotationValues(ad);
            }
            return new Coordinates();
        }
      
        internal virtual AxisAnnotationContext CreateAnnotationContext(Coordinate annotationValue)
        {
            AxisAnnotationContext ctx = new AxisAnnotationContext();
            ctx.Axis = Axis;
            ctx.Annotation = annotationValue;
            ctx.StartValue = annotationValue.Value;
            ctx.EndValue = annotationValue.Value;
            return ctx;
        }

        internal virtual double LogicalMin(object coordinate, AxisAnnotationLevel aaLevel)
        {
            return LogicalMin(coordinate);
        }
        internal virtual double LogicalMax(object coordinate, AxisAnnotationLevel aaLevel)
        {
            return LogicalMax(coordinate);
        }

        internal virtual object PreprocessDataSource(Binding xValueBinding, object dataSource)
        {
            return dataSource;
        }

        #region Annotations ################################################
        internal virtual Collection<AxisAnnotation> GetAnnotationList()
        {
            Collection<AxisAnnotation> list = new Collection<AxisAnnotation>();
            //it is a bug to set an AxisAnnotationScheme as the axis annotation
            if (Axis.Annotation is AxisAnnotationScheme)
            {
                // A scheme assigned as the axis annotation is cleared so that the default scheme
                // list is used instead.
                Axis.Annotation = null;
            }
            

            //if the user customized the annotation then we should not construct anything
            //default annotation behavior is contradicting user's customization
            if (Axis.Annotation != null)
            {
                // Null tells CreateAnnotations to use Axis.Annotation as the only candidate.
                return null;
            }
            AxisAnnotationSchemeCollection annotationList = Charting.Chart.GetAxisAnnotationList();
            bool annotatingHorizontal = Axis.IsHorizontal;
            for (int ix = 0; ix != annotationList.Count; ++ix)
            {
                AxisAnnotationScheme aa = annotationList[ix];
                aa.Axis = Axis;
                if (aa.DimensionKind == Kind)
                {
                    int lastValidLevel = Axis.MaximumAnnotationLevel;
                    // Trims shared schemes in place, so levels beyond MaximumAnnotationLevel are
                    // lost for every later caller of the same list.
                    while (aa.Levels.Count > lastValidLevel)
                    {
                        aa.Levels.RemoveAt(lastValidLevel);
                    }
                    list.Add(aa);
                }
            }
            if (list.Count == 0)
            {
                // Guarantees a non-empty list, which CreateAnnotations relies on when it falls
                // back to the last entry.
                list.Add(CreateDefaultAnnotation());
            }
            return list;
        }

        internal virtual AxisAnnotation CreateDefaultAnnotation()
        {
            AxisAnnotation aa = new AxisAnnotation();
            aa.Axis = Axis;
            aa.Add(new AxisAnnotationLevel());
            return aa;
        }

        internal virtual AxisAnnotation CreateAnnotations()
        {
            
            Collection<AxisAnnotation> list = GetAnnotationList();
            
            if (list == null)
            {
                list = new Collection<AxisAnnotation>();
                AxisAnnotation aa = Axis.Annotation;
                list.Add(aa);
                if (Axis.Annotation.LabelCoordinates == null)
                {
                    Axis.Annotation.LabelCoordinates = this.GetAnnotationValues(null);
                }
                if (aa.Levels.Count == 0)
                {
                    aa.Add(new AxisAnnotationLevel());
                }
            }
            int listCount = list.Count;
            AxisAnnotation result = null;
            for (int ix = 0; ix != listCount; ++ix)
            {
                // The first candidate whose labels fit wins, so list order is the order of
                // preference.
                if (!HasOvelappingLabels(list[ix]))
                {
                    result = list[ix];
                    break;
                }
                
            }
            if (result == null)
            {
                // If every candidate overlaps, the last one is used anyway.
                result = list[listCount - 1];
            }

            if (Axis.IsXAxis)
            {
                AxisAnnotationScheme scheme = (result) as AxisAnnotationScheme;
                if (scheme != null)
                {
                    switch (scheme.Id)
                    {
                        
                        default:
                            {
                                break;
                            }
                    }
                }
            }

            return result;
        }

        internal bool HasOvelappingLabels(AxisAnnotation annotation)
        {
            //to decide if an annotation is overlapping we need to check the actual cells whole width exceeds the space 
            //of the axis.
            if (!annotation.CreateVisual(200)) return true;
            return annotation.CellsOverlapping;
        }

        internal virtual void SetLevelsFormattingStrings(AxisAnnotation annotation)
        {
            //do nothing, subclasses do stuff if there is anything to do
        }
        #endregion Annotations #############################################

        internal object Min(object value1, object value2)
        {
            // Ties go to value2, in Max as well.
            if (Logical(value1) < Logical(value2))
            {
                return value1;
            }
            return value2;
        }

        internal object Max(object value1, object value2)
        {
            if (Logical(value1) > Logical(value2))
            {
                return value1;
            }
            return value2;
        }

    }


    internal class DataDimensionNumeric : DataDimension
    {
        double dataPointWidth;
        internal override object PreprocessDataSource(Binding xValueBinding, object dataSource)
        {
            // Only the X axis gets a range from the whole source here; Y ranges are built in
            // RegisterValue.
            if (!Axis.IsXAxis) return dataSource;
            List<double> values = new List<double>();
            System.Collections.IEnumerable list = dataSource as System.Collections.IEnumerable;
            if (list == null)
                return dataSource;
            var enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                BoundProperty xValue = new BoundProperty(xValueBinding, enumerator.Current);
                // Each item must convert to double, otherwise the exception stops preprocessing.
                values.Add(Convert.ToDouble(xValue.Value));
            }
            values.Sort();
            dataPointWidth = double.MaxValue;
            if (values.Count <= 1)
            {
                //this is a not so good situation
                dataPointWidth = 1;
            }
            else
            {
                for (int ix = 1; ix < values.Count; ++ix)
                {
                    // Smallest gap between sorted neighbours, e.g. 1, 2, 4 gives 1; duplicates
                    // give 0.
                    dataPointWidth = Math.Min(dataPointWidth, values[ix] - values[ix - 1]);
                }
             }
            // Keeps the width at least a quarter of the average spacing: 0, 0, 10 has min gap 0
            // but width (10/3)*0.25 ≈ 0.83. An empty source throws here on values[0].
            dataPointWidth = Math.Max(dataPointWidth, ((values[values.Count - 1] -  values[0]) / values.Count) * 0.25);

            // Pads the range by half a width on each side so the edge points are not cut in half.
            MinValue = values[0] - dataPointWidth / 2.0;
            MaxValue = values[values.Count - 1] + dataPointWidth / 2.0;
            return dataSource;
        }

        internal override void RegisterValue(object val, DataPoint dataPoint)
        {
            if (Axis.IsXAxis) return;

            if (dataPoint != null && dataPoint.TopOfDataPointStack != null)
            {
                // Stacked points use a fixed 0..100 range.
                MinValue = 0;
                MaxValue = 100;
                return;
            }
            // min and max set by Preprocess for X axis
            double originalVal = Convert.ToDouble(val);
            double min = originalVal;
            double max = originalVal;
            if (dataPoint != null)
            {
                // Y1Logical must be prepared before it is read, so that ranged points widen min
                // and max by their second value.
                dataPoint.PrepareLogicalCoordinates();
                min = Math.Min(min, dataPoint.Y1Logical);
                max = Math.Max(max, dataPoint.Y1Logical);
            }
            // The first registered value seeds both ends; later ones only extend them.
            if (MinValue == null)
            {
                MinValue = min;
                MaxValue = max;
                return;
            }

            MinValue = Math.Min((double)MinValue, min);
            MaxValue = Math.Max((double)MaxValue, max);


        }


        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.Numeric; }
        }

        internal override double LogicalMin(object coordinate)
        {
            try
            {
                //for x data points logical = value - SomeLogical
                if (Axis.IsXAxis)
                {
                    // On X each value covers the width found in PreprocessDataSource, centred on
                    // the value.
                    return Convert.ToDouble(coordinate) - this.dataPointWidth / 2.0;
                }
                return Convert.ToDouble(coordinate);
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a numeric type axis");
            }
        }

        internal override double LogicalMax(object coordinate)
        {
            try
            {
                //for x data points logical = value + SomeLogical
                if (Axis.IsXAxis)
                {
                    return Convert.ToDouble(coordinate) + this.dataPointWidth / 2.0;
                }
                return Convert.ToDouble(coordinate);
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a numeric type axis");
            }
        }

        internal override object Logical2Data(double logicalCoordinate)
        {
            return logicalCoordinate;
        }

        #region Annotations ################################################

        internal override AxisAnnotation CreateDefaultAnnotation()
        {
            AxisAnnotationScheme aa = new AxisAnnotationScheme();
            aa.Axis = Axis;
            aa.DimensionKind = Kind;
            aa.Orientation = Axis.IsHorizontal ? Orientation.Horizontal : Orientation.Vertical;
            aa.LabelCoordinates = DefaultAxisLabelCoordinates();
            aa.MajorGridLineCoordinates = DefaultAxisLabelCoordinates();
            aa.Add(new AxisAnnotationLevel());
            return aa;
        }

        private Coordinates DefaultAxisLabelCoordinates()
        {
            if (Axis.Logarithmic)
            {
                NumericLogarithmicCoordinates llc = new NumericLogarithmicCoordinates();
                llc.Base = Axis.LogarithmBase;
                llc.NumberOfPointsAtLeast = 5;
                return llc;
            }
            else
            {
                NumericCoordinates nc = new NumericCoordinates();
                if (Axis.IsSecondaryYAxis)
                {
                    // Secondary Y uses the same number of labels as the primary Y, so grid lines
                    // can line up.
                    nc.NumberOfPoints = Axis.Chart.YAxis.Annotation.LabelCoordinates.Count;
                }
                else
                {
                    nc.NumberOfPointsAtLeast = 5;
                }
                return nc;
            }
        }

        internal override Collection<AxisAnnotation> GetAnnotationList()
        {
            if (Axis.Logarithmic)
            {
                Collection<AxisAnnotation> list = new Collection<AxisAnnotation>();
                list.Add(CreateDefaultAnnotation());
                return list;
            }
            return base.GetAnnotationList();
        }

        internal override Coordinates GetAnnotationValues(Coordinates ad)
        {
            if (ad == null)
            {
                ad = DefaultAxisLabelCoordinates();
            }

            ad.MinValue = AnnotationMinValue();
            ad.MaxValue = AnnotationMaxValue();
            ad.ComputeListItems(Axis.AnnotationFormattingString, this);
            return ad;
        }


        private double AnnotationMinValue()
        {
            object min = Axis.ActualMinValue;
            double minAsDouble = Convert.ToDouble(min);
            if (!Axis.IsXAxis && Axis.UseReferenceValue)
            {
                // Extends the label range to include the reference value, e.g. data 5..9 with
                // reference 0 is labelled from 0.
                minAsDouble = Math.Min(minAsDouble, Axis.ActualReferenceValue);
            }

            return minAsDouble;
        }
        private double AnnotationMaxValue()
        {
            object max = Axis.ActualMaxValue;
            double maxAsDouble = Convert.ToDouble(max);
            if (!Axis.IsXAxis && Axis.UseReferenceValue)
            {
                maxAsDouble = Math.Max(maxAsDouble, Axis.ActualReferenceValue);
            }

            return maxAsDouble;
        }
        #endregion Annotations #############################################




        internal override object SafeMaxValue
        {
            get
            {
                double min = Convert.ToDouble(MinValue);
                double max = Convert.ToDouble(MaxValue);
                
                if (!Axis.IsXAxis && Axis.UseReferenceValue)
                {
                    
                    max = Math.Max(max, this.Axis.ReferenceValue);
                    min = Math.Min(min, this.Axis.ReferenceValue);
                }
                // A flat range such as 7..7 gives max 107 so the axis has some height.
                if (max == min)
                {
                    return min + 100;
                }
                return base.SafeMaxValue;
            }
        }

        internal override string Format(object val, string formatString)
        {
            // An empty format string becomes "G", the general numeric format.
            if (formatString == "")
            {
                formatString = "G";
            }
            return Convert.ToDouble(val).ToString(formatString);
        }
    }


    internal class DataDimensionString : DataDimension
    {
        private Collection<string> values = new Collection<string>();
 
        internal override void RegisterValue(object value, DataPoint dataPoint)
        {
            string sValue = (string)value;
            // Min is the first value registered; Max is the most recent new one, so both follow
            // insertion order, not sort order.
            if (this.values.Count == 0)
            {
                this.MinValue = sValue;
            }
            // Duplicates keep their first position, which serves as their index on the axis.
            if (!this.values.Contains(sValue))
            {
                this.values.Add(sValue);
                this.MaxValue = sValue;
            }

        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.String; }
        }


        internal override double LogicalMin(object coordinate)
        {
            try
            {
                // Unknown strings give IndexOf -1, not an exception; only a non-string value
                // throws.
                return this.values.IndexOf((string)coordinate);
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() + "' type '" + coordinate.GetType().Name + "' on a 'string' type axis");
            }
        }

        internal override double LogicalMax(object coordinate)
        {
            return this.LogicalMin(coordinate) + 1;
        }

        internal override object Logical2Data(double logicalCoordinate)
        {
            int ix = (int)Math.Floor(logicalCoordinate);
            // Outside the known categories there is no data value, so null is returned.
            if (ix < 0 || ix >= this.values.Count)
            {
                return null;
            }
            return this.values[ix];
        }

        internal override string Format(object val, string formatString)
        {
            return (string)val;
        }

        internal override Coordinates GetAnnotationValues(Coordinates ad)
        {
            string min = (string)this.Axis.ActualMinValue;
            string max = (string)this.Axis.ActualMaxValue;
            int minIx = this.values.IndexOf(min);
            int maxIx = this.values.IndexOf(max);
            if (minIx < 0)
            {
                throw new Exception("Minimum axis value '" + min + "' is not known.");
            }
            if (maxIx < 0)
            {
                throw new Exception("Maximum axis value '" + max + "' is not known.");
            }

            if (ad == null)
            {
                Coordinates ret = new Coordinates();

                // Either order of min and max works; labels always run in ascending index order.
                for (int ix = Math.Min(minIx, maxIx); ix <= Math.Max(minIx, maxIx); ++ix)
                {
                    ret.Add(new Coordinate(this.values[ix], this, this.Axis.AnnotationFormattingString));
                }
                return ret;
            }
            else
            {
                ad.MinValue = min;
                ad.MaxValue = max;
                ad.ComputeListItems(this.Axis.AnnotationFormattingString, this);
                return ad;
            }

        }

        //
        // take all label coordinates and keep every second, every fifth, every tenth and so on until there are no overlapping labels
        // if none of keeping every second, fifth, tenth works then try every twentieth, fiftieth, hundredth etc.
        //
        internal override AxisAnnotation CreateAnnotations()
        {
            AxisAnnotation result = base.CreateAnnotations();
            if (!HasOvelappingLabels(result)) return result;
            Coordinates cc = GetAnnotationValues(null);
            int[] distances = new int[] { 2, 5, 10 };
            int exponentX = 1;
            // Ends only when a stride fits. Once the stride passes the label count only the first
            // label is left, and if even that overlaps this never returns.
            while (true)
            {
                Coordinates newCoordinates = null;
                for (int ix = 0; ix < distances.Length; ++ix)
                {
                    int stride = distances[ix] * exponentX;
                    newCoordinates = new Coordinates();
                    // Keeps index 0 and every stride-th label, e.g. 23 labels at stride 5 keep 0,
                    // 5, 10, 15, 20.
                    for (int jx = 0; jx < cc.Count; jx += stride)
                    {
                        newCoordinates.Add(cc[jx]);
                    }
                    result.LabelCoordinates = newCoordinates;
                    if (!HasOvelappingLabels(result)) return result;
                }
                exponentX *= 10;
            }
        }

    }

}
