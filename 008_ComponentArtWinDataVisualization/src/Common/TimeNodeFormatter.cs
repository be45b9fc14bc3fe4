/*
 * Label formats for the nodes of one time unit (part 008's time model). GetSchemas gives a unit's
 * formats from the longest to the shortest; an inner level (isLastLevel false) shows above finer
 * ones and gets only the longest. A schema's FormatString is a composite format whose argument 0
 * is the node's start, 1 its quarter (1 to 4) and 2 its week of the year, formatted in the node's
 * culture.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class TimeFormattingSchema
    {
        public TimeUnit TimeUnit { get; set; }
        public string FormatString { get; set; }

        public string Format(TimeNode node)
        {
            CultureInfo culture = node.Context.Culture;
            DateTimeFormatInfo dtfi = culture.DateTimeFormat;
            int quarter = (node.Start.Month - 1) / 3 + 1;
            int week = culture.Calendar.GetWeekOfYear(node.Start, dtfi.CalendarWeekRule, dtfi.FirstDayOfWeek);
            return string.Format(culture, FormatString, node.Start, quarter, week);
        }
    }

    public class TimeFormattingSchemaCollection : Collection<TimeFormattingSchema>
    {
    }

    public static class TimeNodeFormatter
    {
        public static TimeFormattingSchemaCollection GetSchemas(TimeUnit timeUnit, bool isLastLevel)
        {
            string[] formats;
            switch (timeUnit)
            {
                case TimeUnit.Decade: formats = new string[] { "{0:yyyy}s" }; break;
                case TimeUnit.Year: formats = new string[] { "{0:yyyy}", "{0:yy}" }; break;
                case TimeUnit.Quarter: formats = new string[] { "Q{1} {0:yyyy}", "Q{1}" }; break;
                case TimeUnit.Month: formats = new string[] { "{0:MMMM yyyy}", "{0:MMMM}", "{0:MMM}" }; break;
                case TimeUnit.Week: formats = new string[] { "Week {2}, {0:yyyy}", "W{2}" }; break;
                case TimeUnit.Day: formats = new string[] { "{0:D}", "{0:d}", "{0:%d}" }; break;
                case TimeUnit.Hour: formats = new string[] { "{0:g}", "{0:t}", "{0:%H}" }; break;
                case TimeUnit.Minute: formats = new string[] { "{0:g}", "{0:t}", "{0:mm}" }; break;
                case TimeUnit.Second: formats = new string[] { "{0:T}", "{0:ss}" }; break;
                case TimeUnit.Millisecond: formats = new string[] { "{0:ss.fff}", "{0:fff}" }; break;
                case TimeUnit.Microsecond: formats = new string[] { "{0:ss.ffffff}", "{0:ffffff}" }; break;
                default: formats = new string[0]; break;
            }
            TimeFormattingSchemaCollection schemas = new TimeFormattingSchemaCollection();
            for (int i = 0; i < formats.Length && (isLastLevel || i == 0); i++)
            {
                schemas.Add(new TimeFormattingSchema() { TimeUnit = timeUnit, FormatString = formats[i] });
            }
            return schemas;
        }
    }
}
