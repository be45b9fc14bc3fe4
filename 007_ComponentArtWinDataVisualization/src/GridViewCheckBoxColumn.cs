/*
 * Exposes a CheckChange event. InvokeCheckChange raises it with the given sender and empty
 * arguments, and does nothing when no handler is attached.
 */
using System;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewCheckBoxColumn : GridViewBoundColumn {
        internal void InvokeCheckChange(object sender) {
            if (CheckChange != null) {
                CheckChange(sender, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> CheckChange;
    }
}
