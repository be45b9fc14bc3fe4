/*
 * Passes a cell element to handlers. The parameterless constructor leaves Cell null, and the other
 * constructor stores the given element.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewCellEventArgs : EventArgs {
        /// <summary>
        /// Create an instance of GridViewCellEventArgs.
        /// </summary>
        public GridViewCellEventArgs() {
        }

        public GridViewCellEventArgs(FrameworkElement cell) {
            Cell = cell;
        }

        public FrameworkElement Cell;
    }
}
