namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Identifies the pointer you want to bind for dragging action
    /// </summary>
    public enum RangeSliderDragPoint
    {
        SelectionStart,
        SelectionEnd,
        /// <summary>
        /// WholeSlider drags both ends of the selection together.
        /// </summary>
        WholeSlider
    }
}
