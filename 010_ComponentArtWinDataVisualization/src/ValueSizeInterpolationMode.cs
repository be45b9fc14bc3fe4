/*
 * Selects step lookup (None, the default) or linear blending between size mappings.
 */
namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumerates how sizes in between value size mappings are determined.
    /// </summary>
    public enum ValueSizeInterpolationMode
    {
        None,
        Linear
    }
}
