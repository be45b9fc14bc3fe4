/*
 * Contract for controls holding an assigned Palette and an effective one.
 */
namespace ComponentArt.Win.DataVisualization
{
    public interface IPalettizable
    {
        Palette Palette { get; set; }
        Palette EffectivePalette { get; set; }
    }
}
