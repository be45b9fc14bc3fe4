/*
 * Passes the grid's grouping collection to the handlers of a grouping change.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewGroupingChangedEventArgs : EventArgs {
        public GridViewGroupingCollection Groupings;

        public GridViewGroupingChangedEventArgs(GridViewGroupingCollection arGroupings) {
            Groupings = arGroupings;
        }
    }
}
