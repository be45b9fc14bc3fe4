using System.Linq;

namespace ComponentArt.Win.DataVisualization.Data
{
    /// <summary>
    /// Direction of drilling operation
    /// </summary>
    public enum  DrillDirection
    {
        /// <summary>
        /// Drill from more general to more specific (drill into)
        /// </summary>
        DrillDown = 0,

        /// <summary>
        /// Drill from less general to less specific (back up, collapse)
        /// </summary>
        BackUp = 1
    }
}
