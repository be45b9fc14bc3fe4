using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// Represents a control for list-based data.
    /// </summary>
    public partial class DataGrid : System.Windows.Controls.Control
    {
        /// <summary>
        /// Occurs when a group is loaded.
        /// </summary>
        public event EventHandler<DataGridGroupEventArgs> GroupLoaded
        {
            // These accessors combine into a plain delegate field without the locking that
            // field-like events get, so adding or removing handlers from more than one thread at
            // once can lose one. Adding null leaves the list unchanged, and removing a handler
            // that was never added does nothing.
            add { ag += value; }
            remove { ag -= value; }
        }
        /// <summary>
        /// Occurs when the grouping is changed.
        /// </summary>
        public event EventHandler<DataGridGroupingChangedEventArgs> GroupingChanged
        {
            add { ah += value; }
            remove { ah -= value; }
        }
        /// <summary>
        /// Occurs when data is needed.
        /// </summary>
        public event EventHandler<DataGridNeedDataCancelEventArgs> NeedData
        {
            // A handler added twice runs twice, and each remove takes out only its last
            // occurrence.
            add { ai += value; }
            remove { ai -= value; }
        }
        /// <summary>
        /// Occurs when group(s) are needed.
        /// </summary>
        public event EventHandler<DataGridNeedGroupsCancelEventArgs> NeedGroups
        {
            add { aj += value; }
            remove { aj -= value; }
        }
        /// <summary>
        /// Occurs when the page index is changed.
        /// </summary>
        public event EventHandler<DataGridPageIndexChangedEventArgs> PageIndexChanged
        {
            add { ak += value; }
            remove { ak -= value; }
        }
        /// <summary>
        /// Occurs when the record offset is changed.
        /// </summary>
        public event EventHandler<DataGridRecordOffsetChangedEventArgs> RecordOffsetChanged
        {
            add { al += value; }
            remove { al -= value; }
        }
        /// <summary>
        /// Occurs when a new row is being added.
        /// </summary>
        public event EventHandler<DataGridRowAddedEventArgs> RowAdded
        {
            add { am += value; }
            remove { am -= value; }
        }
        /// <summary>
        /// Occurs prior to deleting a row.
        /// </summary>
        public event EventHandler<DataGridRowDeletedEventArgs> RowDeleted
        {
            add { an += value; }
            remove { an -= value; }
        }
        /// <summary>
        /// Occurs when details for a row is loaded.
        /// </summary>
        public event EventHandler<DataGridRowDetailsEventArgs> RowDetailsLoaded
        {
            add { ao += value; }
            remove { ao -= value; }
        }
        /// <summary>
        /// Occurs when the details visibility for a row is changing.
        /// </summary>
        public event EventHandler<DataGridRowDetailsEventArgs> RowDetailsVisibilityChanged
        {
            add { ap += value; }
            remove { ap -= value; }
        }
        /// <summary>
        /// Occurs when a row is clicked.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowClicked
        {
            // RowClicked, RowDoubleClicked and RowLoaded share an argument type, but each keeps
            // its own handler list, so a handler added to one is never raised by the others.
            add { aq += value; }
            remove { aq -= value; }
        }
        /// <summary>
        /// Occurs when a row is double clicked.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowDoubleClicked
        {
            add { ar += value; }
            remove { ar -= value; }
        }
        /// <summary>
        /// Occurs when a row is edited.
        /// </summary>
        public event EventHandler<DataGridRowEditedEventArgs> RowEdited
        {
            add { at += value; }
            remove { at -= value; }
        }
        /// <summary>
        /// Occurs when a row is loaded.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowLoaded
        {
            add { au += value; }
            remove { au -= value; }
        }
        /// <summary>
        /// Occurs when the selection is changed.
        /// </summary>
        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged
        {
            add { av += value; }
            remove { av -= value; }
        }
        /// <summary>
        /// Occurs when the sorting is changed.
        /// </summary>
        public event EventHandler<DataGridSortingChangedEventArgs> SortingChanged
        {
            add { aw += value; }
            remove { aw -= value; }
        }
        /// <summary>
        /// Occurs when a drag is entering the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter
        {
            // DragEnter, DragLeave, DragOver and Drop hide the UIElement events of the same names.
            // Code that holds the grid as a UIElement or Control subscribes to the base routed
            // event, not to these.
            add { ax += value; }
            remove { ax -= value; }
        }
        /// <summary>
        /// Occurs when a drag is leaving the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragLeave
        {
            add { ay += value; }
            remove { ay -= value; }
        }
        /// <summary>
        /// Occurs when a drag is over the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragHover
        {
            add { az += value; }
            remove { az -= value; }
        }
        /// <summary>
        /// Occurs when a drag is dragged over the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragOver
        {
            add { ba += value; }
            remove { ba -= value; }
        }
        /// <summary>
        /// Occurs when a drop is performed on the element.
        /// </summary>
        public event EventHandler<DragEventArgs> Drop
        {
            add { bb += value; }
            remove { bb -= value; }
        }
        /// <summary>
        /// Occurs prior to a drop being performed on the element.
        /// </summary>
        public event EventHandler<DragEventArgs> BeforeDrop
        {
            // BeforeDrop keeps a handler list apart from Drop's, so a handler subscribed to one
            // never receives the other.
            add { bc += value; }
            remove { bc -= value; }
        }
    }
}
