namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumerates the three possible visibilities a map element can have.
    /// </summary>
    public enum MapElementVisibility
    {
        /// <summary>
        /// Specifies that the element is always visible.
        /// </summary>
        Visible,
        /// <summary>
        /// Specifies that the element is Visible only when zoomed.
        /// </summary>
        VisibleWhenZoomed,
        /// <summary>
        /// Specifies that the element is hidden.
        /// </summary>
        Hidden
    }
}
