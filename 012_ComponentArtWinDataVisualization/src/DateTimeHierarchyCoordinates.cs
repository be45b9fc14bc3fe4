/*
 * Label coordinates of a time axis (part 012): one coordinate per calendar node of the schema's
 * time unit that meets the axis range, spanning the node and labelled with the schema's format.
 * The time hierarchy and time range dimensions build one per formatting schema of a level.
 */
using System;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class DateTimeHierarchyCoordinates : Coordinates
    {
        public TimeFormattingSchema TimeFormattingSchema { get; set; }

        internal override void PopulateCoordinates(System.Collections.IList collection, double minLogicalDistance)
        {
            DataDimension d = this.Dimension;
            DateTime start = (DateTime)d.Logical2UnderlyingDimension(d.LogicalMin(this.ActualMinValue));
            DateTime end = (DateTime)d.Logical2UnderlyingDimension(d.LogicalMax(this.ActualMaxValue));
            TimeLevel level = d.TimeContext.LevelMap[this.TimeFormattingSchema.TimeUnit];
            foreach (TimeNode node in level.GetNodes(d.TimeContext, start, end))
            {
                Coordinate c = new Coordinate() { Value = node };
                c.LogicalMinValue = d.Logical(node.Start);
                c.LogicalMaxValue = d.Logical(node.End);
                c.LogicalValue = 0.5 * (c.LogicalMinValue + c.LogicalMaxValue);
                c.Text = this.TimeFormattingSchema.Format(node);
                collection.Add(c);
            }
        }

        /// <summary>
        /// A label sits in the middle of its node.
        /// </summary>
        internal override double LogicalLabelReferenceValue(Coordinate coordinate)
        {
            return coordinate.LogicalValue;
        }
    }
}
