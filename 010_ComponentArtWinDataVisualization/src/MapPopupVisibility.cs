namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Enumeration of the possible sorts of visibilities a MapPopup can have.
    /// </summary>
    public enum MapPopupVisibility
    {
        /// <summary>
        /// Specifies that the popup should never be displayed.
        /// </summary>
        Off,

        /// <summary>
        /// Specifies that the popup should be displayed only when there is data to show.
        /// </summary>
        OnIfHasData,

        /// <summary>
        /// Specifies that the popup should be displayed all the time.
        /// </summary>
        On
    }
}
