/*
 * Pairs a value with its target and derives their difference.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    public class ComparisonItem
    {
        public double Value { get; set; }
        public double Target { get; set; }

        public double Delta { get { return Value - Target; } }
        /// <summary>
        /// Relative to Value, not Target: Value 120 with Target 100 gives 20 / 120 ≈ 0.167. A zero
        /// Value gives 0 instead of dividing by zero.
        /// </summary>
        public double DeltaPercent { get { return Value == 0 ? 0 : Delta / Value; } }
    }
}
