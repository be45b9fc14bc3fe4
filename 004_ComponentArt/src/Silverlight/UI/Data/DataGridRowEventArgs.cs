namespace ComponentArt.Silverlight.UI.Data
{
    using System;

    /// <summary>
    /// Row event data; the item is stored apart from the row.
    /// </summary>
    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRow Row;
        
        /// <summary>
        /// This is separate so that it can be available in the row deleted event after the row has been removed from the grid.
        /// </summary>
        public object Item;

        public DataGridRowEventArgs()
        {
        }

        /// <summary>
        /// Requires a non-null row, since the item is read from its DataContext.
        /// </summary>
        public DataGridRowEventArgs(DataGridRow oRow)
        {
            this.Row = oRow;
            this.Item = this.Row.DataContext;
        }

        public DataGridRowEventArgs(DataGridRow oRow, object oItem)
        {
            this.Row = oRow;
            this.Item = oItem;
        }
    }
}
