/*
 * Event data holding the one DataGridColumn an event concerns, stored in a public field by the
 * constructor.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;

    public class DataGridColumnEventArgs : EventArgs
    {
        public DataGridColumn Column;

        public DataGridColumnEventArgs(DataGridColumn oColumn)
        {
            this.Column = oColumn;
        }
    }
}
