/*
 * Event data holding the one DataGridCell an event concerns, set by the constructor.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;

    public class DataGridCellEventArgs : EventArgs
    {
        public DataGridCell Cell;

        public DataGridCellEventArgs(DataGridCell oCell)
        {
            this.Cell = oCell;
        }
    }
}
