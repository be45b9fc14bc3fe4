/*
 * One level of the calendar hierarchy (part 008's time model). GetNodes returns the level's
 * consecutive nodes from the one holding start up to the last one starting before end, so end is
 * exclusive, except that start == end gives the single node holding that instant. The Root level
 * has one node spanning all time; Week starts on the culture's first day of the week and Quarter
 * and Decade on calendar boundaries.
 */
using System;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class TimeLevel
    {
        public TimeLevel(TimeUnit timeUnit)
        {
            TimeUnit = timeUnit;
        }

        public TimeUnit TimeUnit { get; private set; }

        public TimeNode[] GetNodes(TimeContext context, DateTime start, DateTime end)
        {
            List<TimeNode> nodes = new List<TimeNode>();
            DateTime nodeStart = StartOf(context, start);
            do
            {
                DateTime nodeEnd = Next(context, nodeStart);
                nodes.Add(new TimeNode(context, TimeUnit, nodeStart, nodeEnd));
                nodeStart = nodeEnd;
            }
            while (nodeStart < end && nodeStart != DateTime.MaxValue);
            return nodes.ToArray();
        }

        /// <summary>
        /// The start of the node of this level that holds the date.
        /// </summary>
        internal DateTime StartOf(TimeContext context, DateTime date)
        {
            switch (TimeUnit)
            {
                case TimeUnit.Root:
                    return DateTime.MinValue;
                case TimeUnit.Decade:
                    return new DateTime(Math.Max(1, date.Year - date.Year % 10), 1, 1);
                case TimeUnit.Year:
                    return new DateTime(date.Year, 1, 1);
                case TimeUnit.Quarter:
                    return new DateTime(date.Year, date.Month - (date.Month - 1) % 3, 1);
                case TimeUnit.Month:
                    return new DateTime(date.Year, date.Month, 1);
                case TimeUnit.Week:
                    int back = ((int)date.DayOfWeek - (int)context.Culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                    return date.Date.AddDays(-Math.Min(back, (date.Date - DateTime.MinValue).Days));
                case TimeUnit.Day:
                    return date.Date;
                case TimeUnit.Hour:
                    return date.Date.AddHours(date.Hour);
                case TimeUnit.Minute:
                    return date.Date.AddHours(date.Hour).AddMinutes(date.Minute);
                case TimeUnit.Second:
                    return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond);
                case TimeUnit.Millisecond:
                    return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerMillisecond);
                case TimeUnit.Microsecond:
                    return new DateTime(date.Ticks - date.Ticks % (TimeSpan.TicksPerMillisecond / 1000));
            }
            throw new ArgumentException("TimeUnit '" + TimeUnit + "' has no time level.");
        }

        /// <summary>
        /// The start of the node following the one that starts at nodeStart; DateTime.MaxValue past
        /// the end of the calendar.
        /// </summary>
        internal DateTime Next(TimeContext context, DateTime nodeStart)
        {
            TimeSpan left = DateTime.MaxValue - nodeStart;
            switch (TimeUnit)
            {
                case TimeUnit.Decade:
                    return nodeStart.Year + 10 - nodeStart.Year % 10 > DateTime.MaxValue.Year ? DateTime.MaxValue : new DateTime(nodeStart.Year + 10 - nodeStart.Year % 10, 1, 1);
                case TimeUnit.Year:
                    return nodeStart.Year == DateTime.MaxValue.Year ? DateTime.MaxValue : nodeStart.AddYears(1);
                case TimeUnit.Quarter:
                    return nodeStart.Year == DateTime.MaxValue.Year && nodeStart.Month > 9 ? DateTime.MaxValue : nodeStart.AddMonths(3);
                case TimeUnit.Month:
                    return nodeStart.Year == DateTime.MaxValue.Year && nodeStart.Month == 12 ? DateTime.MaxValue : nodeStart.AddMonths(1);
                case TimeUnit.Week:
                    return left.TotalDays <= 7 ? DateTime.MaxValue : StartOf(context, nodeStart.AddDays(7));
                case TimeUnit.Day:
                    return left.TotalDays <= 1 ? DateTime.MaxValue : nodeStart.AddDays(1);
                case TimeUnit.Hour:
                    return left.TotalHours <= 1 ? DateTime.MaxValue : nodeStart.AddHours(1);
                case TimeUnit.Minute:
                    return left.TotalMinutes <= 1 ? DateTime.MaxValue : nodeStart.AddMinutes(1);
                case TimeUnit.Second:
                    return left.TotalSeconds <= 1 ? DateTime.MaxValue : nodeStart.AddSeconds(1);
                case TimeUnit.Millisecond:
                    return left.TotalMilliseconds <= 1 ? DateTime.MaxValue : nodeStart.AddTicks(TimeSpan.TicksPerMillisecond);
                case TimeUnit.Microsecond:
                    return left.Ticks <= 10 ? DateTime.MaxValue : nodeStart.AddTicks(TimeSpan.TicksPerMillisecond / 1000);
            }
            return DateTime.MaxValue;
        }
    }
}
