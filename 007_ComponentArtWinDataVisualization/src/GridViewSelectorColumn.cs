/*
 * Defines a column used for row selection. It starts with an empty header and name and centered
 * cells, and IsSelectable always reports false for it.
 */
namespace ComponentArt.Win.DataVisualization.DataGrids {
    /// <summary>
    /// Represents a selection column.
    /// </summary>
    public class GridViewSelectorColumn : GridViewColumn {

        public GridViewSelectorColumn() {
            Header = "";
            ColumnName = "";
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        }
    }
}
