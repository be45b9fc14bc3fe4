/*
 * A From-To value range tied to a time range and dated at the range's middle.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class ValueRangeTimeRangeItem : ValueRangeItem, ITimeRangeItem
    {
        public TimeRange TimeRange { get; set; }
        public DateTime Date { get { return TimeRange.MidTime; } }
        public double SampleCount { get; set; }
    }
}
