/*
 * Column statistics tied to a time range, as returned by range queries; Date is the middle of that
 * range.
 */
using System;
using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class StatisticsTimeRangeItem : StatisticsItem, ITimeRangeItem
    {
        public TimeRange TimeRange { get; set; }
        public DateTime Date { get { return TimeRange.MidTime; } }

        /// <summary>
        /// Redefined so that merging keeps the derived type. The result's TimeRange is not set by
        /// this operator, so a caller that needs it must assign it.
        /// </summary>
        public static StatisticsTimeRangeItem operator +(StatisticsTimeRangeItem s1, StatisticsTimeRangeItem s2)
        {
            StatisticsTimeRangeItem result = new StatisticsTimeRangeItem();
            result.Count = s1.Count + s2.Count;
            result.Sum = s1.Sum + s2.Sum;
            result.Sum2 = s1.Sum2 + s2.Sum2;
            result.First = s1.Count > 0 ? s1.First : s2.First;
            result.Last = s2.Count > 0 ? s2.Last : s1.Last;
            result.Min = Math.Min(s1.Min, s2.Min);
            result.Max = Math.Max(s1.Max, s2.Max);
            return result;
        }

        /// <summary>
        /// Count exposed as a double.
        /// </summary>
        public double SampleCount { get { return Count; } }
    }
}
