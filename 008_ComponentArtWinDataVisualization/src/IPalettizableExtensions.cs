/*
 * Lets any IPalettizable call UpdateEffectivePalette as an instance method; the call forwards to
 * Palette.UpdateEffectivePalette, and NavigationTilesBase uses it on load.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Data;

namespace ComponentArt.Win.DataVisualization
{
    public static class IPalettizableExtensions
    {
        public static void UpdateEffectivePalette(this IPalettizable control)
        {
            Palette.UpdateEffectivePalette(control);
        }
    }
}
