/*
 * Legend item layout direction; Horizontal is the default value.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum LegendItemOrientation
    {
        Horizontal,
        Vertical
    }
}
