/*
 * Selects step lookup (None, the default) or per-channel linear blending between colour mappings.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumerates how colors in between value color mappings are determined.
    /// </summary>
    public enum ValueColorInterpolationMode
    {
        None,
        Linear
    }
}
