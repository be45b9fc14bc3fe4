/*
 * Holds the timing for one sub-series: an optional ItemId or an already resolved Target, plus
 * BeginTime and Duration. ToString prints them with the times rounded to whole numbers.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
    public class AnimationTiming {
        public AnimationTiming() {
        }

        public string ItemId { get; set; }
        public double BeginTime { get; set; }
        public double Duration { get; set; }

        internal ChartAreaMember Target { get; set; }

        public override string ToString() {
            return "{" + (ItemId == null ? "" : ItemId + " ") 
                + "BeginMs=" + BeginTime.ToString("0") 
                + ",Duration=" + Duration.ToString("0") 
                + ",Target=" + (Target == null ? "null" : Target.ToString()) + "}";
        }
    }
}
