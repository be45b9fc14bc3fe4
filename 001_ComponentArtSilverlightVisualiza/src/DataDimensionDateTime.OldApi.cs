/*
 * Supplies date handling for an axis dimension. PreprocessDataSource builds a DateTimeTree over
 * the data, takes one item per node at the tree's unified frontier and records that frontier's
 * level, which the other methods use as the data's finest date unit. The axis MinValue and
 * MaxValue come from the first and last of those items. The annotation methods read the recorded
 * level to drop schemes finer than the data, pick the first scheme whose step count fits the
 * range, build default labels by moving to coarser levels until ten dates cover the range, and
 * fill empty formatting strings, so they rely on PreprocessDataSource having run first.
 */
using System;
using System.Collections;
using System.Windows.Data;
using System.Collections.ObjectModel;

// Part 001: older members of DataDimensionDateTime that the built DataDimensionDateTime.cs replaces:
// the old date tree registration (PreprocessDataSource), annotation context and list building
// (CreateAnnotationContext, LogicalMin/LogicalMax per annotation level, GetAnnotationList,
// ModifyToFitLevel, GetAnnotationValues, GetDefaultAnnotationValues), CultureInfo and
// SetLevelsFormattingStrings.
// This file stays out of the build (old API nothing calls); the built classes are in DataDimensionDateTime.cs.
namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataDimensionDateTime : DataDimension
    {
        private DateTimeTree tree;
        /// <summary>
        /// Finest date unit of the data, set by PreprocessDataSource; it serves as the fallback
        /// level throughout the annotation methods.
        /// </summary>
        private DateTimeLevel level;
        /// <summary>
        /// Set from tree.GetUpperLevel in PreprocessDataSource.
        /// </summary>
        private DateTimeLevel upperLevel;

        /// <summary>
        /// Records nothing, because the range is set from the tree in PreprocessDataSource.
        /// </summary>
        internal override void RegisterValue(object value, DataPoint dataPoint)
        {
        }

        internal override object PreprocessDataSource(Binding xValueBinding, object dataSource)
        {
            tree = new DateTimeTree(dataSource as IEnumerable, xValueBinding);
            Collection<DateTimeTree> frontier = tree.FrontierWithSingleDataAtUnifiedLevel();
            level = frontier[0].Level;
            upperLevel = tree.GetUpperLevel();
            Collection<object> items = new Collection<object>();
            for (int i = 0; i < frontier.Count; i++)
            {
                Collection<object> singleSubtree = frontier[i].GetDataCollection();
                // Each frontier node must hold exactly one data item; any other count throws, so
                // the returned list has one item per node.
                if (singleSubtree.Count != 1)
                {
                    throw new Exception("Implementation: items collection count cannot be = " + singleSubtree.Count);
                }
                items.Add(singleSubtree[0]);
            }
            // The bound x values of the first and last items, passed through LevelDateTime, become
            // MinValue and MaxValue.
            BoundProperty itemValueBinding = new BoundProperty(xValueBinding, items[0]);
            MinValue = LevelDateTime((DateTime)itemValueBinding.Value);
            itemValueBinding = new BoundProperty(xValueBinding, items[items.Count - 1]);
            MaxValue = LevelDateTime((DateTime)itemValueBinding.Value);
            return items;
        }

        internal override AxisAnnotationContext CreateAnnotationContext(Coordinate annotationValue)
        {
            // Start and end are both the annotation value, so the context covers a single point.
            AxisAnnotationContext context = new DateTimeAxisAnnotationContext();
            context.Axis = Axis;
            context.Annotation = annotationValue;
            context.StartValue = annotationValue.Value;
            context.EndValue = annotationValue.Value;
            return context;
        }

        /// <summary>
        /// Gives the logical start of the period containing the coordinate, using the annotation's
        /// own DateLevel when its label coordinates are date coordinates and the data level
        /// otherwise.
        /// </summary>
        internal override double LogicalMin(object coordinate, AxisAnnotationLevel aaLevel)
        {
            DateTimeCoordinates customCoordinates = aaLevel.AxisAnnotation.LabelCoordinates as DateTimeCoordinates;
            if (customCoordinates != null)
            {
                return Logical(LevelDateTime((DateTime)coordinate, customCoordinates.DateLevel));
            }
            return Logical(LevelDateTime((DateTime)coordinate, level));
        }

        /// <summary>
        /// Gives the logical end as the next date at the same level, so LogicalMin and LogicalMax
        /// together span the whole period.
        /// </summary>
        internal override double LogicalMax(object coordinate, AxisAnnotationLevel aaLevel)
        {
            DateTimeCoordinates customCoordinates = aaLevel.AxisAnnotation.LabelCoordinates as DateTimeCoordinates;
            if (customCoordinates != null)
            {
                return Logical(NextDate((DateTime)coordinate, customCoordinates.DateLevel));
            }
            return Logical(NextDate((DateTime)coordinate, level));
        }

        internal override Collection<AxisAnnotation> GetAnnotationList()
        {
            Collection<AxisAnnotation> list = base.GetAnnotationList();
            if (list == null)
            {
                return null;
            }
            int i;
            
            // Filter out the labels that have no level 'defined' greater or at the same level as the variable axis data
            Collection<AxisAnnotation> col = new Collection<AxisAnnotation>();
            // Schemes pass through ModifyToFitLevel and are dropped when it returns null; all
            // other annotations are kept unchanged.
            foreach (AxisAnnotation aa in list)
            {
                if (aa is AxisAnnotationScheme)
                {
                    AxisAnnotationScheme modifiedAA = ModifyToFitLevel(aa as AxisAnnotationScheme);
                    if (modifiedAA != null)
                    {
                        col.Add(modifiedAA);
                    }
                }
                else
                {
                    col.Add(aa);
                }
            }
            list = col;

            // The loop below selects the first annotation, in list order, whose number of steps
            // over the axis range fits the limit.
            TimeSpan dif = (DateTime)Axis.ActualMaxValue - (DateTime)Axis.ActualMinValue;
            double totalDifferenceInDays = dif.TotalDays;

            for (i = 0; i < list.Count; i++)
            {

                DateTimeCoordinates c = list[i].LabelCoordinates as DateTimeCoordinates;
                int[] dispValues = c.IntDisplayValues();

                // One step at the annotation's level is measured in days from a fixed reference
                // date; a Step of 0 counts as 1.
                DateTime dt = new DateTime(2009, 11, 6, 12, 0, 0);
                int step = c.Step == 0 ? 1 : c.Step;
                double diffInDays = (NextDate(dt, c.DateLevel) - dt).TotalDays;
                double totalStepInDays = diffInDays * step;
                // For example, a 365-day range with a 1-day step gives 365 steps, which exceeds
                // both limits, so the next annotation is tried; a 30-day step gives 12 steps and
                // is chosen.
                int numSteps = (int)(totalDifferenceInDays / totalStepInDays);

                // Annotations without display values allow at most 50 steps and those with display
                // values at most 150; if none fits, i ends at list.Count.
                if (dispValues == null && numSteps > 50)
                {
                    continue;
                }
                if (dispValues != null && numSteps > 150)
                {
                    continue;
                }
                break;
            }
            // remove the overlapping labels
            while (i > 0 && i < list.Count)
            {
                // From the chosen index the loop steps toward earlier entries while their labels
                // do not overlap, and at the first overlapping entry it moves back one step, so i
                // ends on the earliest entry that does not overlap, or on 0.
                if (HasOvelappingLabels(list[i]))
                {
                    i++;
                    break;
                }
                i--;
            }
            int firstIndex = Math.Min(i, list.Count - 1); // if all items are removed, then at least one should remain
            // The result keeps the chosen annotation and every later one; for example, with 5
            // annotations and firstIndex 2, items 2 to 4 are returned.
            Collection<AxisAnnotation> shorterList = new Collection<AxisAnnotation>();
            for (i = firstIndex; i < list.Count; i++)
            {
                shorterList.Add(list[i]);
            }
            return shorterList;
        }

        /// <summary>
        /// Returns null when the scheme has no date coordinates or its DateLevel is below the data
        /// level; otherwise the scheme itself is returned unchanged.
        /// </summary>
        private AxisAnnotationScheme ModifyToFitLevel(AxisAnnotationScheme scheme)
        {
            DateTimeCoordinates custom = scheme.LabelCoordinates as DateTimeCoordinates;
            if (custom == null || custom.DateLevel < level)
            {
                return null;
            }
            return scheme;
        }

        /// <summary>
        /// Without given coordinates the default labels are built; otherwise the given object
        /// receives the axis range and is filled in place.
        /// </summary>
        internal override Coordinates GetAnnotationValues(Coordinates vd)
        {
            DateTime min = (DateTime)Axis.ActualMinValue;
            DateTime max = (DateTime)Axis.ActualMaxValue;
            if (vd == null)
            {
                return GetDefaultAnnotationValues(min, max);
            }
            vd.MinValue = min;
            vd.MaxValue = max;
            vd.ComputeListItems(Axis.AnnotationFormattingString, this);
            return vd;
        }


        /// <summary>
        /// Starts at the data level and moves to the next coarser level while the range needs more
        /// than ten dates; Year is the last level tried.
        /// </summary>
        internal Coordinates GetDefaultAnnotationValues(DateTime minValue, DateTime maxValue)
        {
            DateTimeLevel currentLevel = level;
            const int MinLabels = 10;
            Collection<DateTime> dates;
            DateTime start;
            while (true)
            {
                dates = new Collection<DateTime>();
                // The first date comes from minValue through ShiftDateForMultipleOfStep with a
                // step of 0.
                start = ShiftDateForMultipleOfStep(minValue, 0, currentLevel);
                int count;
                // Count reaches 11 only when ten dates were added without reaching maxValue; for
                // example, 30 days at a one-day level ends with count 11, so the next level is
                // tried.
                for (count = 1; count <= MinLabels; count++)
                {
                    dates.Add(start);
                    if (start >= maxValue)
                    {
                        break;
                    }
                    start = NextDate(start, currentLevel);
                }
                if (count <= MinLabels)
                {
                    break;
                }
                // At Year the loop stops even when more dates are needed, keeping only the first
                // ten.
                if (currentLevel == DateTimeLevel.Year)
                {
                    break;
                }
                currentLevel++;
            }
            DateTimeCoordinates ret = new DateTimeCoordinates();
            ret.DateLevel = currentLevel;
            for (int i = 0; i < dates.Count; i++)
            {
                ret.Add(new Coordinate(dates[i], this, Axis.AnnotationFormattingString));
            }
            return ret;
        }

        /// <summary>
        /// Reads the current culture on every access.
        /// </summary>
        private System.Globalization.CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }

        internal override void SetLevelsFormattingStrings(AxisAnnotation annotation)
        {
            DateTimeCoordinates c = annotation.LabelCoordinates as DateTimeCoordinates;
            // date axis should always have date coordinates - however remainder used if crashes
            if (c == null)
            {
                c = new DateTimeCoordinates();
                c.DateLevel = level;
            }
            // currentLevel never changes in the loop, so every level except the last is formatted
            // from that level to itself, and the last level from that level up to Year.
            DateTimeLevel currentLevel = c.DateLevel;
            DateTimeLevel nextLevel;
            int count = annotation.Levels.Count;
            for (int i = 0; i < count; i++)
            {
                AxisAnnotationLevel aal = annotation.Levels[i];
                // Levels that already have a formatting string are left untouched.
                if (String.IsNullOrEmpty(aal.FormattingString))
                {
                    if (i < count - 1)
                    {
                        nextLevel = currentLevel;
                    }
                    else
                    {
                        nextLevel = DateTimeLevel.Year;
                    }
                    string format = FormatString(currentLevel, nextLevel);
                    aal.FormattingString = format;
                }
            }
        }
    }
}
