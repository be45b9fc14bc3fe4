/*
 * Contract for themable controls: a theme name and a ThemeVariant, each paired with an effective
 * counterpart.
 */
namespace ComponentArt.Win.DataVisualization
{
    public interface IThemable
    {
        string Theme { get; set; }
        string EffectiveTheme { get; set; }
        ThemeVariant ThemeVariant { get; set; }
        ThemeVariant EffectiveThemeVariant { get; set; }
    }
}
