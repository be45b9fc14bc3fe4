/*
 * One point of a size table. Items whose value reaches Value take Size, and in linear mode sizes
 * between neighbouring points are blended by how far the value lies between their Values.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Represents a mapping of values on a value axis to sizes of symbols (including bubbles)
    /// when said symbols are data-bound with values.
    /// </summary>
    public class ValueSizeMapping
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
        /// Gets or sets the size for symbols with the corresponding value.
        /// </summary>
        public double Size
        {
            get;
            set;
        }
    }
}
