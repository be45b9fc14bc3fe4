/*
 * Passes a single column to column-related event handlers; GridViewColumnDropEventArgs extends it
 * with a target name.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewColumnEventArgs : EventArgs {
        public GridViewColumn Column;

        public GridViewColumnEventArgs(GridViewColumn oColumn) {
            Column = oColumn;
        }
    }
}
