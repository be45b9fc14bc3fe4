/*
 * Maps chart axis dates to numbers and back, and chooses label formats for them.
 * InitializeValuesRegistration clears the state, and RegisterValue then gathers the distinct
 * dates. From them it keeps level, upperLevel, MinValue and MaxValue up to date after every call.
 * Logical, LogicalMin, LogicalMax and Logical2Data read MinValue, so they need at least one
 * registered date. Format and GetDefaultAnnotationLevel rely on the static helpers LevelDateTime,
 * ShiftDateForMultipleOfStep and NextDate, which truncate a date to a level and step it by
 * periods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Date axis dimension. The registered dates fix the data level, the coarsest calendar level
    /// at which every two of them fall in different periods, and logical coordinates are counted
    /// in days from MinValue.
    /// </summary>
    internal class DataDimensionDateTime : DataDimension
    {
        /// <summary>
        /// Holds a custom format for each level, indexed by the level's integer value. FormatString
        /// uses it only when the data level equals the upper level; for example, both at Day gives
        /// "dd".
        /// </summary>
        private string[] levelStrings = new string[] {"ss", "mm", "HH", "dd", "MMM", "yyyy", "G" };
        /// <summary>
        /// Registered dates, kept ascending with no duplicates. RegisterValue inserts each one at
        /// its binary-search position, so every BinarySearch sees a sorted list.
        /// </summary>
        private List<DateTime> dates = new List<DateTime>();
        /// <summary>
        /// Starts at None, above every calendar level, so the first Math.Min in RegisterValue
        /// replaces it. While only one date is registered it stays None, and MinValue becomes 1
        /// January of that date's year.
        /// </summary>
        private DateTimeLevel level = DateTimeLevel.None;
        /// <summary>
        /// Used together with level by Format to choose the label pattern. It is Second while only
        /// one date is registered.
        /// </summary>
        private DateTimeLevel upperLevel = DateTimeLevel.None;

        /// <summary>
        /// The data level: the period at this level that holds a date is the span of its point.
        /// </summary>
        internal DateTimeLevel Level
        {
            get { return level; }
        }

        /// <summary>
        /// Call this before registering a new set of values; otherwise earlier dates keep lowering
        /// the level and widening MinValue and MaxValue.
        /// </summary>
        internal override void InitializeValuesRegistration()
        {
            dates.Clear();
            level = DateTimeLevel.None;
            upperLevel = DateTimeLevel.None;
            MinValue = null;
            MaxValue = null;
        }

        internal override void InitializeComputedMinMaxValues()
        {
        }

        /// <summary>
        /// Keeps the distinct dates in order. The data level is the finest level that separates
        /// two neighbouring dates, e.g. 1 Jan, 2 Jan and 1 Feb give Day; the upper level is the
        /// one above the level that separates the first date from the last, so one year of dates
        /// gives Year. MinValue and MaxValue are the first and last dates truncated to the data
        /// level.
        /// </summary>
        internal override void RegisterValue(object value)
        {
            // Converts with the current culture, unlike ConvertValue, which uses CultureInfo.
            DateTime dt = Convert.ToDateTime(value);
            // BinarySearch returns the index of an equal date, or the bitwise complement of the
            // insertion point when the date is absent.
            int ix = dates.BinarySearch(dt);
            if (ix >= 0)
            {
                // A repeated date changes nothing: level, upperLevel and the extremes stay as they
                // were.
                return;
            }
            ix = ~ix;
            dates.Insert(ix, dt);
            // Only the new neighbour pairs are compared. The pair a, b that the insertion splits
            // separates at the coarser of SeparatingLevel(a, dt) and SeparatingLevel(dt, b), so
            // dropping that pair cannot raise the minimum. For example, 10:00 and 10:05 on one day
            // give Minute.
            if (ix > 0)
            {
                level = (DateTimeLevel)Math.Min((int)level, (int)SeparatingLevel(dates[ix - 1], dt));
            }
            if (ix < dates.Count - 1)
            {
                level = (DateTimeLevel)Math.Min((int)level, (int)SeparatingLevel(dt, dates[ix + 1]));
            }
            // A single date has no split: the whole chain down to its second is one path.
            upperLevel = dates.Count == 1 ? DateTimeLevel.Second : SeparatingLevel(dates[0], dates[dates.Count - 1]) + 1;
            // Truncating to the data level makes logical 0 the start of the first date's period.
            // With level Day and a first date of 3 Jan 14:20, MinValue is 3 Jan 00:00.
            MinValue = LevelDateTime(dates[0]);
            MaxValue = LevelDateTime(dates[dates.Count - 1]);
        }

        /// <summary>
        /// The coarsest level at which two dates lie in different periods.
        /// </summary>
        private static DateTimeLevel SeparatingLevel(DateTime a, DateTime b)
        {
            // Fields are compared from Year down and the first difference wins. So 31 Jan 23:59
            // and 1 Feb 00:00 of the same year give Month, although they are a minute apart.
            if (a.Year != b.Year) return DateTimeLevel.Year;
            if (a.Month != b.Month) return DateTimeLevel.Month;
            if (a.Day != b.Day) return DateTimeLevel.Day;
            if (a.Hour != b.Hour) return DateTimeLevel.Hour;
            if (a.Minute != b.Minute) return DateTimeLevel.Minute;
            // Also returned when only the seconds or finer parts differ.
            return DateTimeLevel.Second;
        }

        internal override object ConvertValue(object source)
        {
            // Parses with the dimension's CultureInfo rather than the current culture.
            return Convert.ToDateTime(source, CultureInfo);
        }

        internal override DataDimensionKind Kind
        {
            get { return DataDimensionKind.DateTime; }
        }

        /// <summary>
        /// Returns whole and fractional days from MinValue; dates before MinValue give negative
        /// values. With MinValue 1 Jan, 2 Jan 12:00 gives 1.5. A coordinate that is not a DateTime,
        /// or a null MinValue, fails the casts and is reported by the exception below.
        /// </summary>
        internal override double Logical(object coordinate)
        {
            double ret;
            try
            {
                ret = ((DateTime)coordinate - (DateTime)MinValue).TotalDays;
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString() 
                    + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis" );
            }
            return ret;
        }

        /// <summary>
        /// Start of the coordinate's period at the data level, in logical units; together with
        /// LogicalMax it bounds the point's span. With level Day and MinValue 1 Jan, 5 Jan 14:00
        /// gives 4 here and 5 from LogicalMax.
        /// </summary>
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

        /// <summary>
        /// Start of the following period at the data level, found through NextDate.
        /// </summary>
        internal override double LogicalMax(object coordinate)
        {
            try
            {
                return Logical(NextDate((DateTime)coordinate, level));
            }
            catch
            {
                throw new Exception("Cannot use coordinate '" + coordinate.ToString()
                    + "' type '" + coordinate.GetType().Name + "' on a DateTime type axis");
            }
        }

        /// <summary>
        /// Inverse of Logical: the fraction becomes time of day, so 1.5 with MinValue 1 Jan gives 2
        /// Jan 12:00. Fails while no date is registered, because MinValue is then null.
        /// </summary>
        internal override object Logical2Data(double logicalCoordinate)
        {
            return ((DateTime)MinValue).AddDays(logicalCoordinate);
        }

        /// <summary>
        /// Starting at the data level, lays ticks one period apart from minValue truncated to that
        /// level until one reaches maxValue. The level is kept if at most MinLabels ticks are
        /// needed; otherwise it rises one step, stopping at Year. Example: level Day from 1 Jan to
        /// 20 Jan needs more than 10 ticks, so Month is tried. There 1 Jan and 1 Feb reach the end
        /// in 2 ticks, giving Month.
        /// </summary>
        internal DateTimeLevel GetDefaultAnnotationLevel(DateTime minValue, DateTime maxValue)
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
                // count is at most MinLabels only when the inner loop broke early; running all ten
                // passes leaves it at MinLabels + 1.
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
            return currentLevel;
        }

        /// <summary>
        /// Keeps the fields at and above level and resets the finer ones, with days and months
        /// reset to 1; milliseconds are dropped. Level Hour turns 5 Mar 14:37:12 into 5 Mar
        /// 14:00:00, and None keeps only the year.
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
        /// Truncates dt to level, then moves it by shift periods of that level. Second through Day
        /// add the shift directly because their units have a fixed length. Month and Year
        /// interpolate below. Any other level, such as None, returns dt unchanged and untruncated.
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
                        // Adds whole months with AddMonths, then the fraction as that share of the
                        // days in the month reached. Level Month, 10 Feb 2021 and shift 1.5 give 1
                        // Mar plus 31 × 0.5 days, which is 16 Mar 12:00. Math.Floor handles
                        // negatives: -0.5 gives 1 Jan plus 15.5 days.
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
                        // Same scheme in years, so a fraction counts days of the year reached, 365
                        // or 366.
                        int wholeYearsShift = (int)Math.Floor(shift);
                        int next = wholeYearsShift + 1;
                        double fraction = shift - wholeYearsShift;
                        DateTime firstDate = dtLevel.AddYears(wholeYearsShift);
                        DateTime nextDate = dtLevel.AddYears(next);
                        double addDays = (nextDate - firstDate).TotalDays * fraction;
                        return firstDate.AddDays(addDays);
                    }
                default:
                {
                    return dt;
                }
            }
        }

        /// <summary>
        /// Start of the period after the one containing dt; level Month with 10 Feb gives 1 Mar.
        /// </summary>
        internal static DateTime NextDate(DateTime dt, DateTimeLevel level)
        {
            return ShiftDateForMultipleOfStep(dt, 1, level);
        }

        private string MonthName(int month)
        {
            // MonthNames is zero-based, so month 0 gives January.
            return CultureInfo.DateTimeFormat.MonthNames[month];
        }

        private string DayName(int day)
        {
            // DayNames is indexed from 0, which is Sunday.
            return CultureInfo.DateTimeFormat.DayNames[day];
        }

        /// <summary>
        /// An empty string uses the automatic pattern from the levels. "y" and "m" become the
        /// culture's year-month and month-day patterns with abbreviated month names. Any other
        /// string goes straight to DateTime.ToString. val must be a DateTime.
        /// </summary>
        internal override string Format(object val, string formatString)
        {
            if (formatString == "")
            {
                return Format((DateTime)val);
            }
            else
            {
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
                return ((DateTime)val).ToString(formatString, CultureInfo);
            }
        }

        /// <summary>
        /// Equal levels give one field from levelStrings. Day gives month-day under an upper Month
        /// and the short date otherwise, and Month gives year-month. Other levels give the short
        /// time when upperLevel is Hour or finer, else "G". Example: 10:05, 10:20 and 10:40 of one
        /// day give level Minute and upper Hour, so the short time pattern.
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

        /// <summary>
        /// Uses the levels left by the most recent registration.
        /// </summary>
        internal string Format(DateTime val)
        {
            return val.ToString(FormatString(level, upperLevel), CultureInfo);
        }

    }

}
