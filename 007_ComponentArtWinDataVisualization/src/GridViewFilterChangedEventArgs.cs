/*
 * Passes the grid's filter condition collection to handlers when filtering changes.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewFilterChangedEventArgs : EventArgs {
        public GridViewDataConditionCollection Filters;

        public GridViewFilterChangedEventArgs(GridViewDataConditionCollection arFilters) {
            Filters = arFilters;
        }
    }
}
