/*
 * The kinds of pointer input that the event data can report.
 */
namespace ComponentArt.Win.DataVisualization.Input
{
    public enum PointerDeviceType
    {
        Mouse,
        Pen,
        Touch,
    }
}
