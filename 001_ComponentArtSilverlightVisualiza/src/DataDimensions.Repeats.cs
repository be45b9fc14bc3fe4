/*
 * Maps one axis's data values (strings, dates or numbers) onto logical coordinates, and chooses
 * how that axis is annotated. CreateDimension picks the concrete dimension from a sample value and
 * binds it to its axis. Subclasses supply the conversions, with Logical taken as the midpoint of
 * LogicalMin and LogicalMax, and Min and Max comparing values by it. CreateAnnotations asks
 * GetAnnotationList for candidates, either the chart-wide schemes matching Kind or the axis's own
 * annotation, then keeps the first whose labels fit. Axis must be set before any annotation method
 * runs, since they read and write it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Holds the range seen on one axis in MinValue and MaxValue as untyped objects; their actual
    /// type depends on the subclass CreateDimension chose.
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
        /// <summary>
        /// Gives the centre of the span a value occupies; for example, LogicalMin 2 and LogicalMax
        /// 3 give 2.5.
        /// </summary>
        internal virtual double Logical(object coordinate)
        {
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
                    // Called only to test convertibility: the result is discarded, and any
                    // exception is swallowed so the null check below reports the unsupported type.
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
                throw new Exception("Cannot handle data type '" + valueSample.GetType().Name + "'.");
            }

            return dimension;
        }

        internal virtual Coordinates GetGridLineAnnotationValues(Coordinates ad)
        {
            return GetAnnotationValues(ad);
        }

        /// <summary>
        /// Without coordinates it returns an empty collection rather than letting
        /// GetAnnotationValues build default values.
        /// </summary>
        internal virtual Coordinates GetMinorGridLineAnnotationValues(Coordinates ad)
        {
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

        /// <summary>
        /// The base ignores the annotation level; subclasses may override these overloads to vary a
        /// value's span per level.
        /// </summary>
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
        /// <summary>
        /// Returns null when the axis has its own non-scheme annotation, which tells
        /// CreateAnnotations to use that one; otherwise the list is never empty.
        /// </summary>
        internal virtual Collection<AxisAnnotation> GetAnnotationList()
        {
            Collection<AxisAnnotation> list = new Collection<AxisAnnotation>();
            //it is a bug to set an AxisAnnotationScheme as the axis annotation
            if (Axis.Annotation is AxisAnnotationScheme)
            {
                // A scheme assigned as the axis annotation is cleared, so the chart-wide schemes
                // are considered instead.
                Axis.Annotation = null;
            }
            

            //if the user customized the annotation then we should not construct anything
            //default annotation behavior is contradicting user's customization
            if (Axis.Annotation != null)
            {
                return null;
            }
            AxisAnnotationSchemeCollection annotationList = Charting.Chart.GetAxisAnnotationList();
            bool annotatingHorizontal = Axis.IsHorizontal;
            for (int ix = 0; ix != annotationList.Count; ++ix)
            {
                AxisAnnotationScheme aa = annotationList[ix];
                // Every scheme is bound to this axis, including those skipped below for another
                // dimension kind.
                aa.Axis = Axis;
                if (aa.DimensionKind == Kind)
                {
                    int lastValidLevel = Axis.MaximumAnnotationLevel;
                    // Trims the scheme's levels to the axis limit; with MaximumAnnotationLevel 2
                    // and four levels, index 2 is removed twice, leaving two.
                    while (aa.Levels.Count > lastValidLevel)
                    {
                        aa.Levels.RemoveAt(lastValidLevel);
                    }
                    list.Add(aa);
                }
            }
            if (list.Count == 0)
            {
                // With no scheme for this Kind, falls back to a single annotation with one default
                // level.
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
            
            // Candidates are tried in list order, so earlier schemes win whenever they fit; if all
            // overlap, the last is used.
            Collection<AxisAnnotation> list = GetAnnotationList();
            
            if (list == null)
            {
                list = new Collection<AxisAnnotation>();
                AxisAnnotation aa = Axis.Annotation;
                list.Add(aa);
                // Label coordinates are filled in only when none were given, passing null so the
                // dimension computes its default values.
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
                if (!HasOvelappingLabels(list[ix]))
                {
                    result = list[ix];
                    break;
                }
                
            }
            if (result == null)
            {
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

        /// <summary>
        /// Builds each candidate's visual to measure it; a failed CreateVisual(200) counts as
        /// overlapping, so that candidate is passed over.
        /// </summary>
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

        /// <summary>
        /// Ties go to value2, here and in Max.
        /// </summary>
        internal object Min(object value1, object value2)
        {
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

}
