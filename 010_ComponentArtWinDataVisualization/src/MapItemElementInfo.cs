/*
 * Tag that MapLayer puts on the bubbles, labels and templates it renders for an item: the kind of
 * element and its unzoomed location, which Map reads to tell bubbles apart and to place unscaled
 * templates.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    class MapItemElementInfo
    {
        public Point Location { get; set; }
        public MapItemElementType Type { get; set; }
    }
}
