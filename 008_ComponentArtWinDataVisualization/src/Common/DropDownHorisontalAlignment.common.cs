/*
 * Drop-down horizontal placement: Auto, the default value 0, or Stretch.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    public enum DropDownHorizontalAlignment
    {
        Auto,
        Stretch
    }
}
