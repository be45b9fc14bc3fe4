/*
 * A schema-defined dynamic object that also carries a time range and a sample count, so rows
 * shaped at run time can be used wherever a time range item is expected; Date is the middle of the
 * range.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Data;
using System.Dynamic;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class DynamicTypeTimeRangeItem : DynamicInstance, ITimeRangeItem
    {
        public DynamicTypeTimeRangeItem(DynamicType dynamicType)
            : base(dynamicType)
        {
        }

        public TimeRange TimeRange { get; set; }
        public DateTime Date { get { return TimeRange.MidTime; } }
        public double SampleCount { get; set; }
    }
}
