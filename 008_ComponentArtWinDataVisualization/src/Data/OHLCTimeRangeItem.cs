/*
 * Open-high-low-close values tied to a time range and dated at the range's middle.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class OHLCTimeRangeItem : OHLCItem, ITimeRangeItem
    {
        public TimeRange TimeRange { get; set; }
        public DateTime Date { get { return TimeRange.MidTime; } }
        public double SampleCount { get; set; }
    }
}
