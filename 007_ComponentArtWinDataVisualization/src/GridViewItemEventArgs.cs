/*
 * Passes a data item to item-related event handlers. The parameterless constructor leaves Item
 * null for the caller to fill in later. The cancel and drop argument types derive from this one.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewItemEventArgs : EventArgs {
        /// <summary>
        /// The data item associated with the current GridViewItem.
        /// </summary>
        public object Item;

        /// <summary>
        /// Creates an instance of the GridViewItemEventArgs class.
        /// </summary>
        public GridViewItemEventArgs() {
        }

        /// <summary>
        /// Creates an instance of the GridViewItemEventArgs class with a specified data item.
        /// </summary>
        public GridViewItemEventArgs(object dataItem) {
            this.Item = dataItem;
        }
    }
}
