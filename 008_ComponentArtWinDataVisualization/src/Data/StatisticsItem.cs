/*
 * Running statistics for one column. Add folds in one value at a time, and + merges two partial
 * results, treating the left operand as the earlier span. The OHLC properties are views over
 * First, Max, Min and Last.
 */
using System;
using System.Linq;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class StatisticsItem : OHLCItem
    {
        public StatisticsItem()
        {
            Count = 0;
            Sum = 0;
            Sum2 = 0;
            First = 0;
            Last = 0;
            // Min and Max start at the opposite extremes so the first Add replaces both.
            Min = double.MaxValue;
            Max = double.MinValue;
        }

        public int Count { get; set; }
        public double Sum { get; set; }
        public double Sum2 { get; set; }

        public double First { get; set; }
        public double Last { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }

        public double AggregateValue(AggregationKind aggregation)
        {
            // An empty item returns 0 for every kind, so the starting Min and Max values are never
            // exposed here.
            if (Count == 0) return 0;
            switch (aggregation)
            {
                case AggregationKind.Sum: return Sum;
                case AggregationKind.Avg: return Count == 0 ? 0 : Sum / Count;
                case AggregationKind.Count: return Count;
                case AggregationKind.Min: return Min;
                case AggregationKind.Max: return Max;
                case AggregationKind.First: return First;
                case AggregationKind.Last: return Last;
            }
            return 0;
        }

        public double Avg { get { return Count <= 0 ? 0 : Sum / Count; } }

        #region OHLCItem

        /// <summary>
        /// Open maps to First, High to Max, Low to Min and Close to Last; setting one sets the
        /// other.
        /// </summary>
        public override double Open { get { return First; } set { First = value; } }
        public override double High { get { return Max; } set { Max = value; } }
        public override double Low { get { return Min; } set { Min = value; } }
        public override double Close { get { return Last; } set { Last = value; } }

        #endregion

        public void Add(double val)
        {
            Sum += val;
            Sum2 += val * val;
            Min = Math.Min(Min, val);
            Max = Math.Max(Max, val);
            // First is written only for the first value, while Last is overwritten every time.
            if (Count == 0)
                First = val;
            Last = val;
            Count++;
        }

        public static StatisticsItem operator +(StatisticsItem s1, StatisticsItem s2)
        {
            StatisticsItem result = new StatisticsItem();
            result.Count = s1.Count + s2.Count;
            result.Sum = s1.Sum + s2.Sum;
            result.Sum2 = s1.Sum2 + s2.Sum2;
            // The left operand supplies First and the right supplies Last, unless that side is
            // empty: merging {3, 5} with an empty item gives First 3 and Last 5.
            result.First = s1.Count > 0 ? s1.First : s2.First;
            result.Last = s2.Count > 0 ? s2.Last : s1.Last;
            result.Min = Math.Min(s1.Min, s2.Min);
            result.Max = Math.Max(s1.Max, s2.Max);
            return result;
        }
    }
}
