/*
 * Defines a column for details and buttons. It starts with an empty header and name, and sets
 * sorting, searching, resizing and grouping off as its own overrides, so grid-wide settings do not
 * turn them back on. Tag stores arbitrary user data.
 */
namespace ComponentArt.Win.DataVisualization.DataGrids {
    /// <summary>
    /// Represents a column where the detail and buttons are shown.
    /// </summary>
    public class GridViewExpanderColumn : GridViewColumn {
        /// <summary>
        /// Gets or sets user defined infomation.
        /// </summary>
        public object Tag { get; set; }

        public GridViewExpanderColumn() {
            Header = "";
            ColumnName = "";
            AllowSorting = false;
            AllowSearching = false;
            AllowResizing = false;
            AllowGrouping = false;
        }
    }
}
