/*
 * Theme variants; Inherit is value 0 and so the default. Auto is Inherit's other name (the
 * theming code reads it); Light and Dark are the variants the chart and grid parts name.
 */
namespace ComponentArt.Win.DataVisualization
{
    public enum ThemeVariant
    {
        Inherit,
        Standard,
        Accent,
        Light,
        Dark,
        Auto = Inherit
    }
}
