using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A collection of coordinate manufactured from an algorithm for date time values with a step.
    /// </summary>
    public class DateTimeCoordinates : Coordinates
    {
        public DateTimeCoordinates()
        {
            this.DateLevel = DateTimeLevel.None;
        }
        
        /// <summary>
        /// Gets or sets the date-time unit level for which DateTimeLevel coordinates are induced.
        /// None, the default, picks the level from the data and the axis range.
        /// </summary>
        public DateTimeLevel DateLevel { get; set; }

        /// <summary>
        /// DateLevel when set; otherwise the first level from the data level upward that labels
        /// the axis range with no more than 10 coordinates.
        /// </summary>
        internal DateTimeLevel ActualDateLevel
        {
            get
            {
                if (this.DateLevel != DateTimeLevel.None)
                {
                    return this.DateLevel;
                }
                DataDimensionDateTime d = this.Dimension as DataDimensionDateTime;
                if (d == null || this.ActualMinValue == null || this.ActualMaxValue == null)
                {
                    return DateTimeLevel.None;
                }
                return d.GetDefaultAnnotationLevel(Convert.ToDateTime(this.ActualMinValue), Convert.ToDateTime(this.ActualMaxValue));
            }
        }

        /// <summary>
        /// Labels below day level sit at the date itself, others in the middle of the date's span.
        /// </summary>
        internal override double LogicalLabelReferenceValue(Coordinate coordinate)
        {
            if (this.ActualDateLevel < DateTimeLevel.Day)
            {
                return this.Dimension.Logical(coordinate.Value);
            }
            return 0.5 * (this.Dimension.LogicalMin(coordinate.Value) + this.Dimension.LogicalMax(coordinate.Value));
        }

        /// <summary>
        /// Gets or sets the list of date time unit values, comma separated, that determine the coordinate step.
        /// </summary>
        public string DisplayValues { get; set; }

        /// <summary>
        /// Gets or sets the coordinate step at the induced date time level.
        /// </summary>
        public int Step { get; set; }

        /// <summary>
        /// DisplayValues take precedence, then Step, then one tick per unit. The actual minimum
        /// and maximum must be DateTime values.
        /// </summary>
        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            this.dim = this.Dimension as DataDimensionDateTime;

            this.minDate = Convert.ToDateTime(this.ActualMinValue);
            this.maxDate = Convert.ToDateTime(this.ActualMaxValue);
            this.level = this.ActualDateLevel;
            string formattingString = this.FormattingString;

            // A single date gives no level to step by, so it is the only label.
            if (this.level == DateTimeLevel.None)
            {
                collection.Clear();
                collection.Add(new Coordinate(this.minDate, this.dim, formattingString));
                return;
            }

            if (this.DisplayValues != null)
            {
                this.ComputeUsingDisplayValues(collection, formattingString);
            }
            else if (this.Step != 0)
            {
                this.ComputeUsingStepValues(collection, formattingString);
            }
            else
            {
                this.ComputeUsingAllPoints(collection, formattingString);
            }
        }

        /// <summary>
        /// Starts at the beginning of the unit that holds min. The final Add puts in the first unit
        /// boundary at or after max. For example, at Day level, min 3 Jan 10:00 and max 5 Jan 12:00
        /// give 3, 4, 5 and 6 Jan.
        /// </summary>
        private void ComputeUsingAllPoints(System.Collections.IList collection, string formattingString)
        {
            collection.Clear();
            DateTime date = LevelDateTime(this.minDate, this.level);
            for (; date < this.maxDate; date = NextDate(date, this.level))
            {
                collection.Add(new Coordinate(date, this.dim, formattingString));
            }
            collection.Add(new Coordinate(date, this.dim, formattingString));
        }

        private void ComputeUsingStepValues(System.Collections.IList collection, string formattingString)
        {
            collection.Clear();
            // The sign of Step is ignored. Ticks go only where the unit's value divides evenly by
            // the step, such as hours 0, 6, 12 and 18 for step 6. Dates at or after max get no
            // tick here.
            int step = Math.Abs(this.Step);
            for (DateTime date = LevelDateTime(this.minDate, this.level); date < this.maxDate; date = NextDate(date, this.level))
            {
                int v = LevelValue(date, this.level);
                if (v % step == 0)
                {
                    collection.Add(new Coordinate(date, this.dim, formattingString));
                }
            }
        }

        /// <summary>
        /// DisplayValues is a comma-separated list of unit values, such as "1,7" at Month level for
        /// January and July. The walk starts at the latest matching unit at or before min, so the
        /// first tick may come before min. A boundary equal to max is included.
        /// </summary>
        private void ComputeUsingDisplayValues(System.Collections.IList collection, string formattingString)
        {
            collection.Clear();

            int[] vals = this.GetIntList(this.DisplayValues);
            DateTime date = GetInitialFromList(this.minDate, vals);

            do
            {
                int v = LevelValue(date, this.level);
                for (int i = 0; i < vals.Length; i++)
                {
                    if (v == vals[i])
                    {
                        collection.Add(new Coordinate(date, this.dim, formattingString));
                        break;
                    }
                }
                date = NextDate(date, this.level);
            } while (date <= this.maxDate);
        }

        private DateTime GetInitialFromList(DateTime dt, int[] values)
        {
            int c = 0;
            bool v = false;
            // The search goes back at most 1000 units. If nothing matches by then, the date
            // reached is used.
            while (c++ < 1000) // prevents an infinite loop.
            {
                int a = LevelValue(dt, this.level);
                for (int i = 0; i < values.Length; i++)
                {
                    if (a == values[i])
                    {
                        v = true;
                        break;
                    }
                }
                if (v)
                {
                    break;
                }
                dt = ShiftDateForMultipleOfStep(dt, -1, this.level);
            }
            return LevelDateTime(dt, this.level);
        }

        DataDimensionDateTime dim;
        DateTime minDate;
        DateTime maxDate;
        DateTimeLevel level;

        internal int[] IntDisplayValues()
        {
            if (string.IsNullOrEmpty(this.DisplayValues))
            {
                return null;
            }
            return this.GetIntList(this.DisplayValues);
        }

        internal int[] GetIntList(string s)
        {
            string[] ssplit = s.Split(',');
            int[] intarray = new int[ssplit.Length];

            for (int t = 0; t < ssplit.Length; t++)
            {
                // Convert.ToInt32 throws on an entry that is not an integer. Surrounding spaces
                // are accepted.
                intarray[t] = Convert.ToInt32(ssplit[t]);
            }
            return intarray;
        }

        /// <summary>
        /// Returns the the date-time unit value.
        /// </summary>
        /// <param name="dt">The date-time instance.</param>
        /// <param name="level">The given date-time unit.</param>
        /// <returns></returns>
        internal static int LevelValue(DateTime dt, DateTimeLevel level)
        {
            // Any other level gives 0.
            switch (level)
            {
                case DateTimeLevel.Second: return dt.Second;
                case DateTimeLevel.Minute: return dt.Minute;
                case DateTimeLevel.Hour: return dt.Hour;
                case DateTimeLevel.Day: return dt.Day;
                case DateTimeLevel.Month: return dt.Month;
                case DateTimeLevel.Year: return dt.Year;
            }
            return 0;
        }

        /// <summary>
        /// Returns the beginning of the given date-time unit for a given date-time instance.
        /// </summary>
        /// <param name="dt">The date-time instance.</param>
        /// <param name="level">The given date-time unit.</param>
        /// <returns></returns>
        internal static DateTime LevelDateTime(DateTime dt, DateTimeLevel level)
        {
            // Relies on DateTimeLevel ordering from Second up to Year. Every field finer than the
            // level is reset, and milliseconds are always dropped. For example, Hour level turns
            // 14:35:20 into 14:00:00.
            int second = (level <= DateTimeLevel.Second ? dt.Second : 0);
            int minute = (level <= DateTimeLevel.Minute ? dt.Minute : 0);
            int hour = (level <= DateTimeLevel.Hour ? dt.Hour : 0);
            int day = (level <= DateTimeLevel.Day ? dt.Day : 1);
            int month = (level <= DateTimeLevel.Month ? dt.Month : 1);
            int year = dt.Year;

            return new DateTime(year, month, day, hour, minute, second);
        }

        internal static DateTime ShiftDateForMultipleOfStep(DateTime dt, double shift, DateTimeLevel level)
        {
            // The shift is counted from the start of the unit, so a whole shift lands on a unit
            // boundary.
            DateTime ldt = LevelDateTime(dt, level);
            switch (level)
            {
                case DateTimeLevel.Second: return ldt.AddSeconds(shift);
                case DateTimeLevel.Minute: return ldt.AddMinutes(shift);
                case DateTimeLevel.Hour: return ldt.AddHours(shift);
                case DateTimeLevel.Day: return ldt.AddDays(shift);
                case DateTimeLevel.Month:
                {
                    // A fractional month shift is spread over the days of the month it falls in.
                    // For example, 1.5 months from 1 Feb gives 1 Mar plus half of 31 days, which
                    // is 16 Mar 12:00.
                    int m0 = (int)Math.Floor(shift);
                    int m1 = m0 + 1;
                    double x = shift - m0;
                    DateTime ldt0 = ldt.AddMonths(m0);
                    DateTime ldt1 = ldt.AddMonths(m1);
                    double y = (ldt1 - ldt0).TotalDays * x;
                    return ldt0.AddDays(y);
                }
                case DateTimeLevel.Year:
                {
                    int m0 = (int)Math.Floor(shift);
                    int m1 = m0 + 1;
                    double x = shift - m0;
                    DateTime ldt0 = ldt.AddYears(m0);
                    DateTime ldt1 = ldt.AddYears(m1);
                    double y = (ldt1 - ldt0).TotalDays * x;
                    return ldt0.AddDays(y);
                }
            }
            // Any other level returns dt as given, without levelling it.
            return dt;
        }

        internal static DateTime NextDate(DateTime dt, DateTimeLevel level)
        {
            return ShiftDateForMultipleOfStep(dt, 1, level);
        }
    }
}
