/*
 * The side of a legend item that its symbol sits on; Left is the default.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum LegendItemSymbolPosition
    {
        Left,
        Right
    }
}
