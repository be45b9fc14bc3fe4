/*
 * Marks the library's controls (part 008 and the parts built on it); it has no members.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public interface IControl
    {
    }
}
