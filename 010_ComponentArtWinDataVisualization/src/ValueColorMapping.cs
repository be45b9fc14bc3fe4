/*
 * One colour stop. Without a target, Value is a point on the value axis. With a target and some
 * non-zero Value, it is a value-to-target ratio the item must reach to take Color.
 */
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Represents a mapping of values on a value axis to fill colors of polygons
    /// when said polygons are data-bound with values.
    /// </summary>
    public class ValueColorMapping
    {
        /// <summary>
        /// Gets or sets the value of this mapping.
        /// </summary>
        public double Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color for polygons with the corresponding value.
        /// </summary>
        public Color Color
        {
            get;
            set;
        }
    }
}
