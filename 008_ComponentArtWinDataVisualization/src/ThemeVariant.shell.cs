/*
 * Theme variants; Inherit is value 0 and so the default.
 */
namespace ComponentArt.Win.DataVisualization
{
    public enum ThemeVariant
    {
        Inherit,
        Standard,
        Accent
    }
}
