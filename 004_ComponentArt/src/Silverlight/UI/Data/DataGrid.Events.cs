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
            add { _groupLoaded += value; }
            remove { _groupLoaded -= value; }
        }
        /// <summary>
        /// Occurs when the grouping is changed.
        /// </summary>
        public event EventHandler<DataGridGroupingChangedEventArgs> GroupingChanged
        {
            add { _groupingChanged += value; }
            remove { _groupingChanged -= value; }
        }
        /// <summary>
        /// Occurs when data is needed.
        /// </summary>
        public event EventHandler<DataGridNeedDataCancelEventArgs> NeedData
        {
            // A handler added twice runs twice, and each remove takes out only its last
            // occurrence.
            add { _needData += value; }
            remove { _needData -= value; }
        }
        /// <summary>
        /// Occurs when group(s) are needed.
        /// </summary>
        public event EventHandler<DataGridNeedGroupsCancelEventArgs> NeedGroups
        {
            add { _needGroups += value; }
            remove { _needGroups -= value; }
        }
        /// <summary>
        /// Occurs when the page index is changed.
        /// </summary>
        public event EventHandler<DataGridPageIndexChangedEventArgs> PageIndexChanged
        {
            add { _pageIndexChanged += value; }
            remove { _pageIndexChanged -= value; }
        }
        /// <summary>
        /// Occurs when the record offset is changed.
        /// </summary>
        public event EventHandler<DataGridRecordOffsetChangedEventArgs> RecordOffsetChanged
        {
            add { _recordOffsetChanged += value; }
            remove { _recordOffsetChanged -= value; }
        }
        /// <summary>
        /// Occurs when a new row is being added.
        /// </summary>
        public event EventHandler<DataGridRowAddedEventArgs> RowAdded
        {
            add { _rowAdded += value; }
            remove { _rowAdded -= value; }
        }
        /// <summary>
        /// Occurs prior to deleting a row.
        /// </summary>
        public event EventHandler<DataGridRowDeletedEventArgs> RowDeleted
        {
            add { _rowDeleted += value; }
            remove { _rowDeleted -= value; }
        }
        /// <summary>
        /// Occurs when details for a row is loaded.
        /// </summary>
        public event EventHandler<DataGridRowDetailsEventArgs> RowDetailsLoaded
        {
            add { _rowDetailsLoaded += value; }
            remove { _rowDetailsLoaded -= value; }
        }
        /// <summary>
        /// Occurs when the details visibility for a row is changing.
        /// </summary>
        public event EventHandler<DataGridRowDetailsEventArgs> RowDetailsVisibilityChanged
        {
            add { _rowDetailsVisibilityChanged += value; }
            remove { _rowDetailsVisibilityChanged -= value; }
        }
        /// <summary>
        /// Occurs when a row is clicked.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowClicked
        {
            // RowClicked, RowDoubleClicked and RowLoaded share an argument type, but each keeps
            // its own handler list, so a handler added to one is never raised by the others.
            add { _rowClicked += value; }
            remove { _rowClicked -= value; }
        }
        /// <summary>
        /// Occurs when a row is double clicked.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowDoubleClicked
        {
            add { _rowDoubleClicked += value; }
            remove { _rowDoubleClicked -= value; }
        }
        /// <summary>
        /// Occurs when a row is edited.
        /// </summary>
        public event EventHandler<DataGridRowEditedEventArgs> RowEdited
        {
            add { _rowEdited += value; }
            remove { _rowEdited -= value; }
        }
        /// <summary>
        /// Occurs when a row is loaded.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> RowLoaded
        {
            add { _rowLoaded += value; }
            remove { _rowLoaded -= value; }
        }
        /// <summary>
        /// Occurs when the selection is changed.
        /// </summary>
        public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged
        {
            add { _selectionChanged += value; }
            remove { _selectionChanged -= value; }
        }
        /// <summary>
        /// Occurs when the sorting is changed.
        /// </summary>
        public event EventHandler<DataGridSortingChangedEventArgs> SortingChanged
        {
            add { _sortingChanged += value; }
            remove { _sortingChanged -= value; }
        }
        /// <summary>
        /// Occurs when a drag is entering the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter
        {
            // DragEnter, DragLeave, DragOver and Drop hide the UIElement events of the same names.
            // Code that holds the grid as a UIElement or Control subscribes to the base routed
            // event, not to these.
            add { _dragEnter += value; }
            remove { _dragEnter -= value; }
        }
        /// <summary>
        /// Occurs when a drag is leaving the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragLeave
        {
            add { _dragLeave += value; }
            remove { _dragLeave -= value; }
        }
        /// <summary>
        /// Occurs when a drag is over the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragHover
        {
            add { _dragHover += value; }
            remove { _dragHover -= value; }
        }
        /// <summary>
        /// Occurs when a drag is dragged over the element.
        /// </summary>
        public event EventHandler<DragEventArgs> DragOver
        {
            add { _dragOver += value; }
            remove { _dragOver -= value; }
        }
        /// <summary>
        /// Occurs when a drop is performed on the element.
        /// </summary>
        public event EventHandler<DragEventArgs> Drop
        {
            add { _drop += value; }
            remove { _drop -= value; }
        }
        /// <summary>
        /// Occurs prior to a drop being performed on the element.
        /// </summary>
        public event EventHandler<DragEventArgs> BeforeDrop
        {
            // BeforeDrop keeps a handler list apart from Drop's, so a handler subscribed to one
            // never receives the other.
            add { _beforeDrop += value; }
            remove { _beforeDrop -= value; }
        }
    }
}
