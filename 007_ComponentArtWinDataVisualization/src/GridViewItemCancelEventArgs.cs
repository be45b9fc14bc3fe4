/*
 * Extends the item arguments with a Cancel flag that starts false for handlers to set.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewItemCancelEventArgs : GridViewItemEventArgs {
        public bool Cancel;

        public GridViewItemCancelEventArgs(object dataItem) : base(dataItem) {

        }
    }
}
