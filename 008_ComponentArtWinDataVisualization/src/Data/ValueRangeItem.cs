/*
 * A plain pair of numbers, From and To, describing a value interval.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    public class ValueRangeItem
    {
        public double From { get; set; }

        public double To { get; set; }
    }
}
