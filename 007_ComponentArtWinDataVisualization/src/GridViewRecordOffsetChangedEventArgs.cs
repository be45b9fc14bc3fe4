/*
 * Carries the new record offset as a single public field set by the constructor.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewRecordOffsetChangedEventArgs : EventArgs {
        public int NewOffset;

        public GridViewRecordOffsetChangedEventArgs(int iNewOffset) {
            NewOffset = iNewOffset;
        }
    }
}
