/*
 * A node of the calendar hierarchy (part 008's time model): the interval [Start, End) of one
 * time unit, made by a TimeLevel of a TimeContext. Nodes are equal when unit, start and end are,
 * so the same week reached under two months is one node. The parent is the node of the next
 * coarser unit in the context's Levels that holds Start, then the root node. ToString gives the
 * node's label in the context's culture.
 */
using System;
using ComponentArt.Win.DataVisualization.Data;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class TimeNode
    {
        public TimeNode(TimeContext context, TimeUnit timeUnit, DateTime start, DateTime end)
        {
            Context = context;
            TimeUnit = timeUnit;
            Start = start;
            End = end;
        }

        public TimeContext Context { get; private set; }
        public TimeUnit TimeUnit { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        /// <summary>
        /// The root of a hierarchy over the dates from first up to last, last excluded.
        /// </summary>
        public static TimeNode CreateRootNode(TimeContext context, DateTime first, DateTime last)
        {
            return new TimeNode(context, TimeUnit.Root, first, last);
        }

        /// <summary>
        /// The nodes of the given unit from the one holding start up to end (see TimeLevel.GetNodes).
        /// </summary>
        public TimeNode[] GetNodes(TimeUnit timeUnit, DateTime start, DateTime end)
        {
            return Context.LevelMap[timeUnit].GetNodes(Context, start, end);
        }

        public TimeNode GetParentNode()
        {
            if (TimeUnit == TimeUnit.Root)
            {
                return null;
            }
            TimeUnit[] units = Context.GetBasicUnits(Context.Levels);
            for (int i = units.Length - 1; i >= 0; i--)
            {
                if (units[i] < TimeUnit)
                {
                    return Context.LevelMap[units[i]].GetNodes(Context, Start, Start)[0];
                }
            }
            return Context.LevelMap[TimeUnit.Root].GetNodes(Context, Start, Start)[0];
        }

        public override bool Equals(object obj)
        {
            TimeNode node = obj as TimeNode;
            return node != null && node.TimeUnit == TimeUnit && node.Start == Start && node.End == End;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode() ^ (int)TimeUnit;
        }

        public override string ToString()
        {
            System.Globalization.CultureInfo culture = Context.Culture;
            switch (TimeUnit)
            {
                case TimeUnit.Root:
                case TimeUnit.Decade:
                case TimeUnit.Year:
                case TimeUnit.Quarter:
                case TimeUnit.Month:
                case TimeUnit.Week:
                case TimeUnit.Day:
                    return new TimeRange(Start, End).ToString(false, culture, Context);
                case TimeUnit.Hour:
                case TimeUnit.Minute:
                    return Start.ToString("g", culture);
                case TimeUnit.Second:
                    return Start.ToString("G", culture);
            }
            return Start.ToString("HH:mm:ss.ffffff", culture);
        }
    }
}
