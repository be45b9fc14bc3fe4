/*
 * Carries the index of the page about to be shown, as a public field set once by the constructor.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewPageIndexChangedEventArgs : EventArgs {
        /// <summary>
        /// Represents the new index of the page about to be shown.
        /// </summary>
        public int NewIndex;

        public GridViewPageIndexChangedEventArgs(int iNewIndex) {
            NewIndex = iNewIndex;
        }
    }
}
