/*
 * Contract for members exposing a display Caption and a UniqueName.
 */
namespace ComponentArt.Win.DataVisualization.Data.MD
{
    public interface IUniqueMember
    {
        string Caption { get; }
        string UniqueName { get; }
    }
}
