/*
 * Computes value ranges and label coordinates for numeric and string axis dimensions. For numeric
 * data, the X axis gets its range in PreprocessDataSource from the sorted x values padded by half
 * a data point width, while other axes widen MinValue and MaxValue point by point in
 * RegisterValue. The annotation methods then build numeric or logarithmic label coordinates over
 * the axis range, stretched to include the reference value where one is used. String data keeps
 * its distinct values in first-seen order; its labels are the values between the axis min and max,
 * and CreateAnnotations thins them until they stop overlapping.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

// Part 001: older members of DataDimensionNumeric and DataDimensionString that the built
// DataDimensions.cs replaces: the old value registration (PreprocessDataSource, RegisterValue
// with a data point) and annotation building (CreateDefaultAnnotation, GetAnnotationList,
// GetAnnotationValues, CreateAnnotations, SafeMaxValue as a property).
// This file stays out of the build (old API nothing calls); the built classes are in DataDimensions.cs.
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataDimensionNumeric : DataDimension
    {
        internal override object PreprocessDataSource(Binding xValueBinding, object dataSource)
        {
            // Only the X axis is preprocessed; other axes and sources that are not enumerable are
            // returned unchanged.
            if (!Axis.IsXAxis) return dataSource;
            List<double> values = new List<double>();
            System.Collections.IEnumerable list = dataSource as System.Collections.IEnumerable;
            if (list == null)
                return dataSource;
            var enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                BoundProperty xValue = new BoundProperty(xValueBinding, enumerator.Current);
                values.Add(Convert.ToDouble(xValue.Value));
            }
            values.Sort();
            // dataPointWidth becomes the smallest gap between sorted neighbours, or 1 when there
            // is a single value.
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
                    dataPointWidth = Math.Min(dataPointWidth, values[ix] - values[ix - 1]);
                }
             }
            // The width is raised to at least a quarter of the average spacing; for example,
            // values 1, 2 and 4 give a gap of 1 against (4-1)/3*0.25 = 0.25, so the width is 1,
            // MinValue 0.5 and MaxValue 4.5. Duplicate x values give a gap of 0, so this floor
            // then sets the width.
            dataPointWidth = Math.Max(dataPointWidth, ((values[values.Count - 1] -  values[0]) / values.Count) * 0.25);

            MinValue = values[0] - dataPointWidth / 2.0;
            MaxValue = values[values.Count - 1] + dataPointWidth / 2.0;
            return dataSource;
        }

        internal override void RegisterValue(object val, DataPoint dataPoint)
        {
            // The X axis range comes from PreprocessDataSource, so values passed here are ignored.
            if (Axis.IsXAxis) return;

            // Stacked points fix the range at 0 to 100.
            if (dataPoint != null && dataPoint.TopOfDataPointStack != null)
            {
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
                // The point's logical Y1 value also widens the range, so it stays inside the axis
                // even when it differs from the raw value.
                dataPoint.PrepareLogicalCoordinates();
                min = Math.Min(min, dataPoint.Y1Logical);
                max = Math.Max(max, dataPoint.Y1Logical);
            }
            // The first registered value sets both bounds; later values can only widen them.
            if (MinValue == null)
            {
                MinValue = min;
                MaxValue = max;
                return;
            }

            MinValue = Math.Min((double)MinValue, min);
            MaxValue = Math.Max((double)MaxValue, max);


        }

        #region Annotations ################################################

        internal override AxisAnnotation CreateDefaultAnnotation()
        {
            // Builds one level, with labels and major grid lines taken from two separate but equal
            // default coordinate objects.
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
            // Logarithmic axes ask for at least five points in the axis's logarithm base.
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
                // A secondary Y axis takes the primary Y axis label count, so both axes show the
                // same number of labels; other axes ask for at least five.
                if (Axis.IsSecondaryYAxis)
                {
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
            // Logarithmic axes get only the default annotation instead of the base list.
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
            // Given coordinates are reused and filled in place with the annotation range.
            if (ad == null)
            {
                ad = DefaultAxisLabelCoordinates();
            }

            ad.MinValue = AnnotationMinValue();
            ad.MaxValue = AnnotationMaxValue();
            ad.ComputeListItems(Axis.AnnotationFormattingString, this);
            return ad;
        }


        /// <summary>
        /// For non-X axes that use a reference value, the range is stretched to include it; for
        /// example, min 10, max 50 and reference 0 give 0 to 50.
        /// </summary>
        private double AnnotationMinValue()
        {
            object min = Axis.ActualMinValue;
            double minAsDouble = Convert.ToDouble(min);
            if (!Axis.IsXAxis && Axis.UseReferenceValue)
            {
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

        /// <summary>
        /// A flat range, after including the reference value, gets a max of min + 100; for example,
        /// if every value is 5 the result is 105. Otherwise the base value is returned.
        /// </summary>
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
                if (max == min)
                {
                    return min + 100;
                }
                return base.SafeMaxValue;
            }
        }
    }

    internal class DataDimensionString : DataDimension
    {
        /// <summary>
        /// MinValue is the first registered string and MaxValue the latest new distinct one;
        /// repeats are ignored, so values keeps first-seen order without duplicates.
        /// </summary>
        internal override void RegisterValue(object value, DataPoint dataPoint)
        {
            string sValue = (string)value;
            if (this.values.Count == 0)
            {
                this.MinValue = sValue;
            }
            if (!this.values.Contains(sValue))
            {
                this.values.Add(sValue);
                this.MaxValue = sValue;
            }

        }

        internal override Coordinates GetAnnotationValues(Coordinates ad)
        {
            string min = (string)this.Axis.ActualMinValue;
            string max = (string)this.Axis.ActualMaxValue;
            // Both axis bounds must be registered values; an unknown min or max throws.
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

                // Labels cover every value between the two indexes inclusive, in list order,
                // whichever bound comes first.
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
            // For example, 30 labels with a stride of 5 keep indexes 0, 5, 10, 15, 20 and 25, six
            // labels.
            int[] distances = new int[] { 2, 5, 10 };
            int exponentX = 1;
            while (true)
            {
                Coordinates newCoordinates = null;
                for (int ix = 0; ix < distances.Length; ++ix)
                {
                    int stride = distances[ix] * exponentX;
                    newCoordinates = new Coordinates();
                    for (int jx = 0; jx < cc.Count; jx += stride)
                    {
                        newCoordinates.Add(cc[jx]);
                    }
                    // Each attempt replaces the result's label coordinates, so the returned
                    // annotation holds the first stride that gives no overlap.
                    result.LabelCoordinates = newCoordinates;
                    if (!HasOvelappingLabels(result)) return result;
                }
                exponentX *= 10;
            }
        }
    }
}
