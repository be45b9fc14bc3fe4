namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumerates the positions of an element relative to a layer item's center.
    /// </summary>
    public enum MapElementPosition
    {
        /// <summary>
        /// Specifies the top left of the center.
        /// </summary>
        TopLeft,
        /// <summary>
        ///  Specifies the top right of the center.
        /// </summary>
        TopRight,
        /// <summary>
        /// Specifies the bottom left of the center.
        /// </summary>
        BottomLeft,
        /// <summary>
        ///  Specifies the bottom right of the center.
        /// </summary>
        BottomRight
    }
}
