/*
 * Holds the begin time and duration for one item of a composite animation. CompositeSeriesAnimator
 * reads it to place a sub-series' animator on its timeline, finding the sub-series by Target or by
 * ItemId.
 */
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// <para>Represents a piece of animation (def time canges animator state from Sleeping to Exiting). A collection of ItemAnimation definitions can be used to present animation of the following complex things:</para>
    /// - Aniamtion of sub-series (in a Column, Bar or Area composite series, ie a stacked column series)
    /// - Animation of a composite animated object (road map), composed of various animatible primitives
    /// Note: this is only a data object, used by the composite animators, and signifies nothing in this case!
    /// </summary>
    public class AnimationTiming 
    {
        /// <summary>
        /// Target IndexLabel
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// BeginTime of this animation
        /// </summary>
        public double BeginTime { get; set; }
          
        /// <summary>
        /// Duration of this animation
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// When this is null, CompositeSeriesAnimator finds the target by looking up ItemId in the
        /// series' sub-series.
        /// </summary>
        internal ChartAreaMember Target { get; set; }

        public override string ToString()
        {
            // Produces text such as {A BeginMs=200,Duration=500,Target=null}, with both times
            // rounded to whole numbers and ItemId left out when it is null.
            return "{" + (ItemId == null ? "" : ItemId + " ") + "BeginMs=" + BeginTime.ToString("0") + ",Duration=" + Duration.ToString("0") + ",Target=" + (Target == null ? "null" : Target.ToString()) + "}";
        }
    }
}
