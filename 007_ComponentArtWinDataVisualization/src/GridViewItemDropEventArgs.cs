/*
 * Extends the item arguments with the element the item was dropped on, stored alongside the item.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewItemDropEventArgs : GridViewItemEventArgs {
        public FrameworkElement TargetElement;

        public GridViewItemDropEventArgs(object dataItem, FrameworkElement target) : base(dataItem) {
            TargetElement = target;
        }
    }
}
