/*
 * Enumerates the geometry kinds of layer items: points, lines and areas.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumerates each of the types of items that can exist in a MapLayer on a Map.
    /// </summary>
    public enum MapItemType
    {
        Point,
        Line,
        Area
    }
}
