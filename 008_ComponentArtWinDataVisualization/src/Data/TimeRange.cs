/*
 * Models a span of time as a Start and an End, compares spans by value, combines them, splits them
 * into calendar periods and formats them as text. Formatting treats End as exclusive, so a month
 * runs from the first of that month to the first of the next. InvalidTimeRange is a shared marker
 * that Union and Intersection recognise by reference and pass through, while null means "no range"
 * in Union. The parameterless constructor makes an empty range with Start after End; GetTimeRanges
 * skips it and ToString renders it as an empty string.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Represents a range of dates.
    /// </summary>
    public class TimeRange : IEqualityComparer<TimeRange>
    {
        /// <summary>
        /// Culture Info
        /// </summary>
        public static CultureInfo CultureInfo = null;

        /// <summary>
        /// Represent a time range error or a result of bad equation operation
        /// </summary>
        public static TimeRange InvalidTimeRange = new TimeRange(DateTime.MinValue, DateTime.MinValue);

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        /// <param name="start">The starting date of the range.</param>
        /// <param name="end">The ending date of the range.</param>
        public TimeRange(DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        public TimeRange()
        {
            // Inverted bounds mark an empty range: VerifyRange rejects it because Start is after
            // End, and GetTimeRanges yields nothing for it.
            this.Start = DateTime.MaxValue;
            this.End = DateTime.MinValue;
        }

        /// <summary>
        /// Gets or sets the start of the range.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the end of the range.
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// Gets the mid point of the range.
        /// </summary>
        public DateTime MidTime
        {
            get
            {
                // Adds half the tick difference to Start. Integer division drops an odd tick, so a
                // 3-tick range has its midpoint 1 tick after Start.
                return this.Start + TimeSpan.FromTicks((this.End.Ticks - this.Start.Ticks) / 2);
            }
        }

        /// <summary>
        /// Returns a string representation of the range.
        /// </summary>
        /// <returns>A descriptive string.</returns>
        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// Returns a string representation of the range.
        /// </summary>
        /// <param name="longForm">Whether to return the month name in short or long form.</param>
        /// <returns>A descriptive string.</returns>
        public string ToString(bool longForm)
        {
            return this.ToString(longForm, CultureInfo ?? CultureInfo.CurrentCulture, new TimeContext());
        }

        /// <summary>
        /// Determines whether this time range is equal to another time range.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>True if the other object is the same as this time range, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Two distinct instances with the same Start and End are equal, and a non-TimeRange
            // object never is.
            return obj is TimeRange ? this.Equals(this, (TimeRange)obj) : false;
        }

        /// <summary>
        /// Gets the hash code for this time range.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return this.GetHashCode(this);
        }

        /// <summary>
        /// Determines whether the specified time ranges are equal.
        /// </summary>
        /// <param name="x">The first object.</param>
        /// <param name="y">The second object.</param>
        /// <returns>True if time ranges are equal, false otherwise.</returns>
        public bool Equals(TimeRange x, TimeRange y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return x.Start == y.Start && x.End == y.End;
        }

        /// <summary>
        /// Gets the Hash code for the specified object.
        /// </summary>
        /// <param name="obj">The object whose hash code will be returned.</param>
        /// <returns>The hash code.</returns>
        public int GetHashCode(TimeRange obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return obj.Start.GetHashCode() ^ obj.End.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of the range.
        /// </summary>
        /// <param name="longForm">Whether to return the month name in short or long form.</param>
        /// <param name="culture">The culture to use.</param>
        /// <param name="timeContext">The time context to use.</param>
        /// <returns>A descriptive string.</returns>
        public string ToString(bool longForm, CultureInfo culture, TimeContext timeContext)
        {
            DateTime start = this.Start;
            DateTime end = this.End;

            // Rejects inverted ranges and dates outside the culture calendar's support, returning
            // an empty string instead of formatting them.
            if (!this.VerifyRange(start, end, culture))
            {
                return string.Empty;
            }

            // End is exclusive, so it is pulled back one tick to the last instant inside the
            // range. The MinValue guard keeps AddTicks from going below DateTime.MinValue, which
            // would throw ArgumentOutOfRangeException.
            if (end != DateTime.MinValue)
            {
                end = end.AddTicks(-1);
            }

            // If End is a Maxvalue with ticks associated with it, then ToString of the calendar throws an exception
            // when the Gregorian calendar attempts to convert ticks to DateTime, and the two ticks added below
            // would pass DateTime.MaxValue.
            if (this.End == DateTime.MaxValue)
            {
                end = end.AddTicks(-2);
            }

            string monthFormat = longForm ? "MMMM" : "MMM";
            DateTimeFormatInfo dtfi = culture.DateTimeFormat;

            // Two ticks on the adjusted end give the original end plus one tick. So fullYears
            // holds when the range starts on a month's first day and stops exactly at a month
            // boundary, and fullRange also needs it to start in January and stop at a year
            // boundary.
            bool fullYears = start.Day == 1 && end.AddTicks(2).Day == 1;
            bool fullRange = start.Month == 1 && end.AddTicks(2).Month == 1 && fullYears;

            bool sameYear = start.Year == end.Year;
            bool sameMonth = sameYear && start.Month == end.Month;
            bool sameDay = sameMonth && start.Day == end.Day;

            // From the first of January to the first of the next January gives that year alone. A
            // range spanning two calendar years gives "yyyy - yyyy", where the second year is the
            // last one included.
            if (fullRange)
            {
                if (sameYear)
                {
                    return start.ToString("yyyy", culture);
                }
                else
                {
                    return start.ToString("yyyy", culture) + " - " + end.ToString("yyyy", culture);
                }
            }

            // From the first of March to the first of April prints the month and year. From the
            // first of March to the first of June in one year prints "Mar - May" followed by the
            // year in the short form.
            if (fullYears)
            {
                if (sameYear)
                {
                    if (sameMonth)
                    {
                        return end.ToString(monthFormat + " yyyy", culture);
                    }

                    return start.ToString(monthFormat, culture) + " - " + end.ToString(monthFormat + " yyyy", culture);
                }

                return start.ToString(monthFormat + " yyyy", culture) + " - " + end.ToString(monthFormat + " yyyy", culture);
            }

            // From the fifth of a month to the sixth prints as that single day with month and
            // year.
            if (sameDay)
            {
                return start.ToString(monthFormat + " d, yyyy", culture);
            }

            // From the fifth to the tenth of one month prints "Mar 5 - 9" with the year, because
            // the end day shown is the last day included.
            if (sameMonth)
            {
                return start.ToString(monthFormat + " d", culture) + " - " + end.ToString("d, yyyy", culture);
            }

            if (sameYear)
            {
                return start.ToString(monthFormat + " d", culture) + " - " + end.ToString(monthFormat + " d, yyyy", culture);
            }

            return start.ToString(monthFormat + " d, yyyy", culture) + " - " + end.ToString(monthFormat + " d, yyyy", culture);
        }

        /// <summary>
        /// Verify that the start and end dates are supported by the provided culture
        /// </summary>
        /// <param name="start">start date</param>
        /// <param name="end">end date</param>
        /// <param name="culture">culture</param>
        /// <returns>Returns true if the start and end dates are supported</returns>
        private bool VerifyRange(DateTime start, DateTime end, CultureInfo culture)
        {
            Calendar cal = culture.Calendar;

            DateTime minDate = cal.MinSupportedDateTime;
            DateTime maxDate = cal.MaxSupportedDateTime;

            // Checks against the bounds of culture.Calendar, so a range that formats in one
            // culture can become an empty string in a culture whose calendar supports fewer dates.
            return (start >= minDate && start <= maxDate && end >= minDate && end <= maxDate && start <= end);
        }

        /// <summary>
        /// Gets the union of two date ranges.
        /// </summary>
        /// <param name="tr1">The first date range.</param>
        /// <param name="tr2">The second date range.</param>
        /// <returns>The union of both date ranges.</returns>
        public static TimeRange Union(TimeRange tr1, TimeRange tr2)
        {
            // If either side is InvalidTimeRange, the result is that same instance.
            if ((object)tr1 == (object)TimeRange.InvalidTimeRange || (object)tr2 == (object)TimeRange.InvalidTimeRange)
            {
                return InvalidTimeRange;
            }

            // The other argument is returned as the same instance, not a copy, so changing the
            // result changes that argument.
            if (tr1 == null)
            {
                return tr2;
            }

            if (tr2 == null)
            {
                return tr1;
            }

            // Takes the earliest start and the latest end, so ranges that do not overlap yield one
            // span that includes the gap between them.
            return new TimeRange(tr1.Start < tr2.Start ? tr1.Start : tr2.Start, tr1.End > tr2.End ? tr1.End : tr2.End);
        }

        /// <summary>
        /// Gets the intersection of two date ranges.
        /// </summary>
        /// <param name="tr1">The first date range.</param>
        /// <param name="tr2">The second date range.</param>
        /// <returns>The intersection of both date ranges.</returns>
        public static TimeRange Intersection(TimeRange tr1, TimeRange tr2)
        {
            if ((object)tr1 == (object)TimeRange.InvalidTimeRange || (object)tr2 == (object)TimeRange.InvalidTimeRange)
            {
                return InvalidTimeRange;
            }

            // Unlike in Union, a null side here gives an invalid result rather than being ignored.
            if (tr1 == null || tr2 == null)
            {
                return InvalidTimeRange;
            }

            // Takes the latest start and the earliest end: ranges covering days 1-10 and 5-20 give
            // days 5-10.
            TimeRange r = new TimeRange(tr1.Start < tr2.Start ? tr2.Start : tr1.Start, tr1.End > tr2.End ? tr2.End : tr1.End);

            // Only a negative overlap is invalid. If one range ends exactly where the other
            // starts, the result has zero length, with Start equal to End.
            if (r.Start > r.End)
            {
                return InvalidTimeRange;
            }

            return r;
        }

        /// <summary>
        /// Gets a collection of all the range of dates which comprises this range using the given time unit.
        /// </summary>
        /// <param name="timeUnit">The time unit.</param>
        /// <param name="timeContext">The time context to use.</param>
        /// <returns>The list of time ranges.</returns>
        public IEnumerable<TimeRange> GetTimeRanges(TimeUnit timeUnit, TimeContext timeContext)
        {
            // Runs on the first MoveNext rather than at the call, because this is an iterator. A
            // null context falls back to a new default TimeContext.
            if (timeContext == null)
            {
                timeContext = new TimeContext();
            }

            // Yields nothing for the empty default range and for TimeUnit.Undefined.
            if (this.Start != DateTime.MaxValue && this.End != DateTime.MinValue && timeUnit != TimeUnit.Undefined)
            {
                TimeLevel level = timeContext.LevelMap[timeUnit];
                TimeNode[] nodes = level.GetNodes(timeContext, this.Start, this.End);

                foreach (TimeNode node in nodes)
                {
                    // Each node's bounds are copied into a new TimeRange, so callers can change
                    // the ranges without affecting the nodes.
                    TimeRange r = new TimeRange();
                    r.Start = node.Start;
                    r.End = node.End;
                    yield return r;
                }
            }
        }
    }
}
