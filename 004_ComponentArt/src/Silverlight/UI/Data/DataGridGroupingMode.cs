namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// The mode used when grouping rows in the DataGrid.  This determines how many levels of grouping are shown.
    /// </summary>
    public enum DataGridGroupingMode 
    {
        /// <summary>
        /// Display a fixed number of levels of grouping.  As you expand and collapse starting at levels above, they will disappear from the display and levels below will move up to take their place.  Zero-th level group headers cannot be expanded or collapsed.
        /// </summary>
        ConstantGroups = 0,
        /// <summary>
        /// Display a fixed number of levels (as defined by ConstantGroupCount) of groups and records.
        /// </summary>
        ConstantRecords = 1,
        /// <summary>
        /// Display a fixed number of levels (as defined by ConstantGroupCount) of groups and records, as well as a fixed number of rows.  Once the fixed number of rows are displayed, accessing further content on the page will not cause new groups or records to load, unless they are the result of a new expansion action.
        /// </summary>
        ConstantRows = 2
    }
}
