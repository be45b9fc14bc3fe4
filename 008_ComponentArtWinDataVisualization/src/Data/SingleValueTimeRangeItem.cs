/*
 * A single value with a sample count, attached to a time range; Date is the middle of that range.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class SingleValueTimeRangeItem : ITimeRangeItem
    {
        public TimeRange TimeRange { get; set; }
        public DateTime Date { get { return TimeRange.MidTime; } }

        public double Value { get; set; }
        public double SampleCount { get; set; }
    }
}
