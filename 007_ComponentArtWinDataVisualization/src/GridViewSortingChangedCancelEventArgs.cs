/*
 * Adds a Cancel flag, false by default, to the sorting change arguments for handlers to set.
 */
namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewSortingChangedCancelEventArgs : GridViewSortingChangedEventArgs {
        public bool Cancel;

        public GridViewSortingChangedCancelEventArgs(GridViewSortingCollection arSortings) : base(arSortings) {

        }
    }
}
