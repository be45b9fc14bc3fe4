/*
 * Day, month and year boundaries of a DateTime, for the current, the previous and the next period
 * (part 008). A start is midnight of the period's first day; an end is the last tick before the
 * next period starts. The calc engine registers this class as a visible type, so scripts can call
 * the methods by name too.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfDay(this DateTime date)
        {
            return date.Date;
        }

        public static DateTime EndOfDay(this DateTime date)
        {
            return date.StartOfNextDay().AddTicks(-1);
        }

        public static DateTime StartOfPreviousDay(this DateTime date)
        {
            return date.Date.AddDays(-1);
        }

        public static DateTime EndOfPreviousDay(this DateTime date)
        {
            return date.StartOfDay().AddTicks(-1);
        }

        public static DateTime StartOfNextDay(this DateTime date)
        {
            return date.Date.AddDays(1);
        }

        public static DateTime EndOfNextDay(this DateTime date)
        {
            return date.StartOfNextDay().EndOfDay();
        }

        public static DateTime StartOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime EndOfMonth(this DateTime date)
        {
            return date.StartOfNextMonth().AddTicks(-1);
        }

        public static DateTime StartOfPreviousMonth(this DateTime date)
        {
            return date.StartOfMonth().AddMonths(-1);
        }

        public static DateTime EndOfPreviousMonth(this DateTime date)
        {
            return date.StartOfMonth().AddTicks(-1);
        }

        public static DateTime StartOfNextMonth(this DateTime date)
        {
            return date.StartOfMonth().AddMonths(1);
        }

        public static DateTime EndOfNextMonth(this DateTime date)
        {
            return date.StartOfNextMonth().EndOfMonth();
        }

        public static DateTime StartOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }

        public static DateTime EndOfYear(this DateTime date)
        {
            return date.StartOfNextYear().AddTicks(-1);
        }

        public static DateTime StartOfPreviousYear(this DateTime date)
        {
            return date.StartOfYear().AddYears(-1);
        }

        public static DateTime EndOfPreviousYear(this DateTime date)
        {
            return date.StartOfYear().AddTicks(-1);
        }

        public static DateTime StartOfNextYear(this DateTime date)
        {
            return date.StartOfYear().AddYears(1);
        }

        public static DateTime EndOfNextYear(this DateTime date)
        {
            return date.StartOfNextYear().EndOfYear();
        }
    }
}
