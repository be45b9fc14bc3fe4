using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// Contains information about a DrillUp or DrillDown event.
    /// </summary>
    public class DrillStep 
    {
        /// <summary>
        /// The direction of the drill event.
        /// </summary>
        public DrillDirection Direction { get; set; }
        /// <summary>
        /// The value being drilled down for drilling into a
        /// lower level.  For drilling up, it identifies the
        /// values being drilled out of.
        /// </summary>
        public object DrillDownTarget { get; set; }
    }
}
