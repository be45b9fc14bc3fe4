/*
 * Contract with a single callback, OnThemeUpdated, taking no arguments.
 */
namespace ComponentArt.Win.DataVisualization
{
    public interface IThemeUpdatable
    {
        void OnThemeUpdated();
    }
}
