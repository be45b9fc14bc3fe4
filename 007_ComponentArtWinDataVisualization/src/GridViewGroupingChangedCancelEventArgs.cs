/*
 * Adds a Cancel flag, false by default, to the grouping change arguments for handlers to set.
 */
namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewGroupingChangedCancelEventArgs : GridViewGroupingChangedEventArgs {
        public bool Cancel;

        public GridViewGroupingChangedCancelEventArgs(GridViewGroupingCollection arGroupings) : base(arGroupings) {

        }
    }
}
