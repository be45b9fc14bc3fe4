/*
 * Adds date parts to the label context for DateTime coordinates, so label templates can bind to
 * the day, weekday, month or year of the coordinate value; names come from the context's culture.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;

    internal class DateTimeAxisAnnotationContext : AxisAnnotationContext
    {
        internal DateTime Data
        {
            get
            {
                // Unboxes Value; a non-DateTime value throws InvalidCastException, which
                // CreateContext avoids by using this type only for DateTime dimensions.
                return (DateTime)Value;
            }
        }

        public string Day
        {
            get
            {
                return this.Data.Day.ToString(CultureInfo);
            }
        }

        public string DayOfWeekName
        {
            get
            {
                return this.Data.ToString("dddd", CultureInfo);
            }
        }

        public string DayOfWeekNameShort
        {
            get
            {
                return this.Data.ToString("ddd", CultureInfo);
            }
        }

        public string DayOfWeekNameInitial
        {
            get
            {
                // The initial is the first character of the full culture-specific day name.
                return this.Data.ToString("dddd", CultureInfo).Substring(0, 1);
            }
        }

        public string Month
        {
            get
            {
                // The month number is formatted without the context culture, unlike Day.
                return this.Data.Month.ToString();
            }
        }

        public string MonthName
        {
            get
            {
                return this.Data.ToString("MMMM", CultureInfo);
            }
        }

        public string MonthNameShort
        {
            get
            {
                return this.Data.ToString("MMM", CultureInfo);
            }
        }

        public string MonthNameInitial
        {
            get
            {
                return this.Data.ToString("MMM", CultureInfo).Substring(0, 1);
            }
        }

        public string Year
        {
            get
            {
                // Formatted with the thread's current culture; "yyy" pads the year to at least
                // three digits, so year 45 gives "045".
                return this.Data.ToString("yyy");
            }
        }

        public string YearShort
        {
            get
            {
                // "yy" keeps the last two digits of the year, so year 1907 gives "07".
                return this.Data.ToString("yy");
            }
        }
    }
}
