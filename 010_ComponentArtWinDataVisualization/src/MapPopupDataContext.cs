using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Represents a data context passed into a map popup template when it is rendered.
    /// </summary>
    public class MapPopupDataContext
    {
        /// <summary>
        /// Gets or sets the data item associated with the item / shape for which the popup is being rendered.
        /// </summary>
        /// <value>The data item.</value>
        public object DataItem { get; set; }

        /// <summary>
        /// Gets or sets the brush used to shade the currently hovered over item / shape.
        /// </summary>
        /// <value>The fill.</value>
        public System.Windows.Media.Brush Fill { get; set; }
    }
}
