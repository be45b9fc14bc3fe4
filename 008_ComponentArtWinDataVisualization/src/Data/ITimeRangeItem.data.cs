/*
 * Contract for items with a settable TimeRange, a date and a sample count.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Data
{
    public interface ITimeRangeItem
    {
        TimeRange TimeRange { get; set; }
		DateTime Date { get; } 
        double SampleCount { get; }
    }
}
