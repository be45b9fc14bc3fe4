namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Represents the delta.
    /// </summary>
    public enum DeltaIndicatorType
    {
        /// <summary>
        /// Show a simple symbol.
        /// </summary>
        Simple,
        /// <summary>
        /// Show a symbol with background color.
        /// </summary>
        SimpleBackground,
        /// <summary>
        /// Show a symbol and a number.
        /// </summary>
        Numeric,
        /// <summary>
        /// Show a symbol and the percentage of variance.
        /// </summary>
        Percentage
    }
}
