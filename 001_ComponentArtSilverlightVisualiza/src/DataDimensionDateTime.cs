using System;
using System.Collections;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Date axis dimension. Values are grouped into a DateTimeTree, and logical coordinates are
    /// counted in days from MinValue.
    /// </summary>
    internal class DataDimensionDateTime : DataDimension
    {
        /// <summary>
        /// Indexed by (int)DateTimeLevel, so the order here has to follow the enum order from
        /// Second to Year.
        /// </summary>
        private string[] levelStrings = new string[] {"ss", "mm", "HH", "dd", "MMM", "yyyy", "G" };
        private DateTimeTree tree;
        private DateTimeLevel level;
        private DateTimeLevel upperLevel;

        internal override void RegisterValue(object value, DataPoint dataPoint)
        {
        }

        internal override object PreprocessDataSource(Binding xValueBinding, object dataSource)
        {
            tree = new DateTimeTree(dataSource as IEnumerable, xValueBinding);
            // Gets one node per data item, all at the finest level any item needs. This is the
            // level at which points are told apart.
            Collection<DateTimeTree> frontier = tree.FrontierWithSingleDataAtUnifiedLevel();
            level = frontier[0].Level;
            upperLevel = tree.GetUpperLevel();
            Collection<object> items = new Collection<object>();
            for (int i = 0; i < frontier.Count; i++)
            {
                Collection<object> singleSubtree = frontier[i].GetDataCollection();
                // Each frontier node should hold exactly one item. Any other count means the tree
                // was built wrongly.
                if (singleSubtree.Count != 1)
                {
                    throw new Exception("Implementation: items collection count cannot be = " + singleSubtree.Count);
                }
                items.Add(singleSubtree[0]);
            }
            // The frontier is ordered by date, so its first and last items give the axis minimum
            // and maximum, truncated to the data level.
            BoundProperty itemValueBinding = new BoundProperty(xValueBinding, items[0]);
            MinValue = LevelDateTime((DateTime)itemValueBinding.Value);
            itemValueBinding = new BoundProperty(xValueBinding, items[items.Count - 1]);
            MaxValue = LevelDateTime((DateTime)itemValueBinding.Value);
            return items;
        }

        internal override AxisAnnotationContext CreateAnnotationContext(Coordinate annotationValue)
        {
            AxisAnnotationContext context = new DateTimeAxisAnnotationContext();
            context.Axis = Axis;
            context.Annotation = annotationValue;
            context.StartValue = annotationValue.Value;
            context.EndValue = annotationValue.Value;
            return context;
        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.DateTime; }
        }

        internal override double Logical(object coordinate)
        {
            double ret;
            try
            {
                // Days since MinValue, fractions included. For example, 12 hours after MinValue
                // gives 0.5.
                ret = ((DateTime)coordinate - (DateTime)MinValue).TotalDays;
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() 
                    + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis" );
            }
            return ret;
        }

        internal override double LogicalMin(object coordinate)
        {
            try
            {
                return Logical(LevelDateTime((DateTime)coordinate, level));
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString()
                    + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis");
            }
        }

        internal override double LogicalMax(object coordinate)
        {
            try
            {
                // The upper edge of a point is the start of the next period at the data level, so
                // a point spans its whole period.
                return Logical(NextDate((DateTime)coordinate, level));
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString()
                    + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis");
            }
        }

        /// <summary>
        /// Inverse of Logical: days are added back onto MinValue.
        /// </summary>
        internal override object Logical2Data(double logicalCoordinate)
        {
            return ((DateTime)MinValue).AddDays(logicalCoordinate);
        }

        internal override double LogicalMin(object coordinate, AxisAnnotationLevel aaLevel)
        {
            // Labels with their own date level are bounded at that level rather than at the data
            // level.
            DateTimeCoordinates customCoordinates = aaLevel.AxisAnnotation.LabelCoordinates as DateTimeCoordinates;
            if (customCoordinates != null)
            {
                return Logical(LevelDateTime((DateTime)coordinate, customCoordinates.DateLevel));
            }
            return Logical(LevelDateTime((DateTime)coordinate, level));
        }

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

            // Used to estimate how many labels each scheme would produce over the visible range.
            TimeSpan dif = (DateTime)Axis.ActualMaxValue - (DateTime)Axis.ActualMinValue;
            double totalDifferenceInDays = dif.TotalDays;

            for (i = 0; i < list.Count; i++)
            {

                DateTimeCoordinates c = list[i].LabelCoordinates as DateTimeCoordinates;
                int[] dispValues = c.IntDisplayValues();

                // A fixed reference date used only to measure the length of one unit of the level.
                // Month and year lengths therefore come from this date, not from the data.
                DateTime dt = new DateTime(2009, 11, 6, 12, 0, 0);
                int step = c.Step == 0 ? 1 : c.Step;
                double diffInDays = (NextDate(dt, c.DateLevel) - dt).TotalDays;
                double totalStepInDays = diffInDays * step;
                int numSteps = (int)(totalDifferenceInDays / totalStepInDays);

                // Schemes are assumed to be ordered fine to coarse. Skip a scheme that would give
                // more than 50 steps, or more than 150 steps when it lists explicit display
                // values.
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
                if (HasOvelappingLabels(list[i]))
                {
                    i++;
                    break;
                }
                i--;
            }
            int firstIndex = Math.Min(i, list.Count - 1); // if all items are removed, then at least one should remain
            Collection<AxisAnnotation> shorterList = new Collection<AxisAnnotation>();
            for (i = firstIndex; i < list.Count; i++)
            {
                shorterList.Add(list[i]);
            }
            return shorterList;
        }

        private AxisAnnotationScheme ModifyToFitLevel(AxisAnnotationScheme scheme)
        {
            DateTimeCoordinates custom = scheme.LabelCoordinates as DateTimeCoordinates;
            // A scheme finer than the data level would place labels between data points, so it is
            // dropped.
            if (custom == null || custom.DateLevel < level)
            {
                return null;
            }
            return scheme;
        }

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
        /// Tries each level from the data level upward and keeps the first one at which the range
        /// from minValue to maxValue needs no more than 10 labels. Year is used even if it needs
        /// more.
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
                start = ShiftDateForMultipleOfStep(minValue, 0, currentLevel);
                int count;
                for (count = 1; count <= MinLabels; count++)
                {
                    dates.Add(start);
                    if (start >= maxValue)
                    {
                        break;
                    }
                    start = NextDate(start, currentLevel);
                }
                // count passes MinLabels only when maxValue was not reached within 10 labels.
                if (count <= MinLabels)
                {
                    break;
                }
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
        /// Static form of DateTimeWithLevel.LeftValue: truncates dt to the start of its period at
        /// level.
        /// </summary>
        internal static DateTime LevelDateTime(DateTime dt, DateTimeLevel level)
        {
            int second = (level == DateTimeLevel.Second) ? dt.Second : 0;
            int minute = (level <= DateTimeLevel.Minute) ? dt.Minute : 0;
            int hour = (level <= DateTimeLevel.Hour) ? dt.Hour : 0;
            int day = (level <= DateTimeLevel.Day) ? dt.Day : 1;
            int month = (level <= DateTimeLevel.Month) ? dt.Month : 1;
            int year = dt.Year;
            return new DateTime(year, month, day, hour, minute, second);
        }

        private DateTime LevelDateTime(DateTime dt)
        {
            return LevelDateTime(dt, level);
        }

        /// <summary>
        /// Truncates dt to level, then moves by shift units. shift can be fractional.
        /// </summary>
        internal static DateTime ShiftDateForMultipleOfStep(DateTime dt, double shift, DateTimeLevel level)
        {
            DateTime dtLevel = LevelDateTime(dt, level);
            switch (level)
            {
                case DateTimeLevel.Second:
                    {
                        return dtLevel.AddSeconds(shift);
                    }
                case DateTimeLevel.Minute:
                    {
                        return dtLevel.AddMinutes(shift);
                    }
                case DateTimeLevel.Hour:
                    {
                        return dtLevel.AddHours(shift);
                    }
                case DateTimeLevel.Day:
                    {
                        return dtLevel.AddDays(shift);
                    }
                case DateTimeLevel.Month:
                    {
                        // A fractional month is taken as a share of that month's real length. For
                        // example, shift 1.5 from Jan 1 goes to Feb 1 and then half of February's
                        // 28 or 29 days.
                        int wholeMonthsShift = (int)Math.Floor(shift);
                        int next = wholeMonthsShift + 1;
                        double fraction = shift - wholeMonthsShift;
                        DateTime firstDate = dtLevel.AddMonths(wholeMonthsShift);
                        DateTime nextDate = dtLevel.AddMonths(next);
                        double addDays = (nextDate - firstDate).TotalDays * fraction;
                        return firstDate.AddDays(addDays);
                    }
                case DateTimeLevel.Year:
                    {
                        int wholeYearsShift = (int)Math.Floor(shift);
                        int next = wholeYearsShift + 1;
                        double fraction = shift - wholeYearsShift;
                        DateTime firstDate = dtLevel.AddYears(wholeYearsShift);
                        DateTime nextDate = dtLevel.AddYears(next);
                        double addDays = (nextDate - firstDate).TotalDays * fraction;
                        return firstDate.AddDays(addDays);
                    }
                // Only reached for levels outside Second to Year, such as None. dt is returned
                // without truncation.
                default:
                {
                    return dt;
                }
            }
        }

        internal static DateTime NextDate(DateTime dt, DateTimeLevel level)
        {
            return ShiftDateForMultipleOfStep(dt, 1, level);
        }

        private string MonthName(int month)
        {
            return CultureInfo.DateTimeFormat.MonthNames[month];
        }

        private string DayName(int day)
        {
            return CultureInfo.DateTimeFormat.DayNames[day];
        }

        private System.Globalization.CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }

        internal override string Format(object val, string formatString)
        {
            // An empty format string means use the format chosen for the axis level range.
            if (formatString == "")
            {
                return Format((DateTime)val);
            }
            else
            {
                // The standard "y" and "m" patterns use the short month name here to keep labels
                // compact.
                if (formatString == "y")
                {
                    System.Globalization.DateTimeFormatInfo info = CultureInfo.DateTimeFormat;
                    formatString = info.YearMonthPattern.Replace("MMMM", "MMM");
                }
                else if (formatString == "m")
                {
                    System.Globalization.DateTimeFormatInfo info = CultureInfo.DateTimeFormat;
                    formatString = info.MonthDayPattern.Replace("MMMM", "MMM");
                }
                return ((DateTime)val).ToString(formatString);
            }
        }

        /// <summary>
        /// Picks a date format that shows enough detail from level up to upperLevel. When both are
        /// the same, only that single field is shown.
        /// </summary>
        internal string FormatString(DateTimeLevel level, DateTimeLevel upperLevel)
        {
            string format;
            System.Globalization.DateTimeFormatInfo info = CultureInfo.DateTimeFormat;
            if (level == upperLevel)
            {
                format = levelStrings[(int)level];
            }
            else if (level == DateTimeLevel.Day)
            {
                if (upperLevel == DateTimeLevel.Month)
                {
                    format = info.MonthDayPattern.Replace("MMMM", "MMM");
                }
                else
                {
                    format = info.ShortDatePattern;
                }
            }
            else if (level == DateTimeLevel.Month)
            {
                format = info.YearMonthPattern.Replace("MMMM", "MMM");
            }
            else if (upperLevel <= DateTimeLevel.Hour)
            {
                format = info.ShortTimePattern;
            }
            else
            {
                format = "G";
            }
            return format;
        }

        internal string Format(DateTime val)
        {
            return val.ToString(FormatString(level, upperLevel));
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
            DateTimeLevel currentLevel = c.DateLevel;
            DateTimeLevel nextLevel;
            int count = annotation.Levels.Count;
            // Only levels without a format string get one. Inner levels show only their own unit,
            // and the outermost level shows everything up to Year.
            for (int i = 0; i < count; i++)
            {
                AxisAnnotationLevel aal = annotation.Levels[i];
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
