/*
 * Passes the grid's sorting collection to the handlers of a sorting change.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewSortingChangedEventArgs : EventArgs {
        public GridViewSortingCollection Sortings;

        public GridViewSortingChangedEventArgs(GridViewSortingCollection arSortings) {
            Sortings = arSortings;
        }
    }
}
