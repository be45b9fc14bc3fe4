/*
 * Adds a cell DataTemplate to a bound column, stored as a plain property with no change
 * notification.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewTemplateColumn : GridViewBoundColumn {
        /// <summary>
        /// Gets or sets the template for rendering the data for each cell in this column.
        /// </summary>
        public DataTemplate CellTemplate { get; set; }
    }
}
