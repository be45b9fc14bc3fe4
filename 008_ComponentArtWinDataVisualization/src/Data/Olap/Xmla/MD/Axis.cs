/*
 * Adds a settable Expression string to the shared Axis base type; the constructor leaves it null.
 */
namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD
{
    /// <summary>
    /// An Axis.
    /// </summary>
    public class Axis : ComponentArt.Win.DataVisualization.Data.MD.Axis
    {
        public Axis()
        {
        }

        /// <summary>
        /// The expression.
        /// </summary>
        public string Expression { get; set; }
    }
}
