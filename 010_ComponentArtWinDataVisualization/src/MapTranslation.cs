/*
 * One step of the list Map.MapTranslations: Map.ConvertPointForMap passes every source point
 * through each translation in order before projecting it. This one shifts the point by X and Y,
 * in source units; derived classes can override Translate.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Moves source points before they are projected.
    /// </summary>
    public class MapTranslation
    {
        /// <summary>
        /// Gets or sets the amount added to a point's X (longitude).
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the amount added to a point's Y (latitude).
        /// </summary>
        public double Y { get; set; }

        public virtual Point Translate(Point p)
        {
            return new Point(p.X + X, p.Y + Y);
        }
    }
}
