namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// Values are explicit, so stored or serialized pager settings keep their meaning if members
    /// are reordered. None is zero-based at four, not zero; an unset field defaults to
    /// ButtonsAndSlider.
    /// </summary>
    public enum DataGridPagerMode
    {
        /// <summary>
        /// The DataGrid will display a previous page button, a next page page button, and a horizontal scroll bar in the DataGrid's bottom border.
        /// </summary>
        ButtonsAndSlider = 0,
        /// <summary>
        /// The DataGrid will display a previous page button and a next page button in the DataGrid's bottom border.
        /// </summary>
        ButtonsOnly = 1,
        /// <summary>
        /// The DataGrid will display a horizontal scroll bar in the DataGrid's bottom border.
        /// </summary>
        SliderOnly = 2,
        /// <summary>
        /// The DataGrid will display visible text representations of "Next" and "Previous" controls to navigate between pages and no scrollbar.
        /// </summary>
        NextPrevious = 3,
        /// <summary>
        /// The DataGrid will not display a pager.
        /// </summary>
        None = 4
    }
}
