/*
 * Internal tags for the kinds of element an item can produce.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    enum MapItemElementType
    {
        Unknown,
        Bubble,
        Template,
        SelectedTemplate,
        Label,
        Shape,
    }
}
