/*
 * Contract for looking up an object-valued property by its string name.
 */
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    public interface IPropertyProvider
    {
        object GetProperty(string name);
    }
}
