/*
 * Holds the per-column settings a grid reads when it builds cells and headers, with most switches
 * falling back to the grid's own setting until set on the column. The collection stamps its grid
 * on every column whenever it changes, and Index, DisplayIndex and the inherited settings all read
 * through that grid, so a column must be in a grid's collection before they are used. Visibility
 * changes keep the grid's displayed-column list in Columns order, and Visibility or Width changes
 * ask the grid to redraw its headings. Bound columns take their name from the binding path, and
 * the empty subclasses are types that DataGridCell tests for.
 */
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridColumnCollection : System.Collections.ObjectModel.ObservableCollection<DataGridColumn>
    {
        private DataGrid _owningGrid;
        public DataGridColumnCollection(DataGrid oOwningGrid)
        {
            this._owningGrid = oOwningGrid;
        }
        /// <summary>
        /// Reassigns the owner on every column on any change, before listeners are notified, so
        /// handlers see columns already linked to the grid; removed columns keep their last
        /// OwningGrid.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (DataGridColumn oColumn in this.Items)
            {
                oColumn.OwningGrid = this._owningGrid;
            }
            base.OnCollectionChanged(e);
        }
        /// <summary>
        /// Returns the first column whose ColumnName matches, or null. Unnamed columns match their
        /// generated name, e.g. "Column2" for the third column.
        /// </summary>
        public DataGridColumn this[string sColumnName]
        {
            get
            {
                foreach (DataGridColumn oColumn in Items)
                {
                    if (oColumn.ColumnName == sColumnName)
                    {
                        return oColumn;
                    }
                }
                return null;
            }
        }
    }

    public class DataGridColumn : DependencyObject, INotifyPropertyChanged
    {
        internal DataGridColumnHeader _header;
        /// <summary>
        /// Nullable: null means the column has no own setting and the matching property reads the
        /// grid's setting instead.
        /// </summary>
        private bool? _canUserGroupColumn;
        private bool? _canUserResizeColumn;
        private bool? _canUserSortColumn;
        private SortDirection _defaultSortDirection = SortDirection.Ascending;
        private object _headerContent;

        public static readonly DependencyProperty HeaderHorizontalAlignmentProperty;

        private bool? _allowEditing;
        private bool? _allowSearching;
        public static readonly DependencyProperty ColumnNameProperty;
        private bool? _showFilter;
        private SortDirection? _sortState;
        public static readonly DependencyProperty VisibilityProperty;
        public static readonly DependencyProperty WidthProperty;
        /// <summary>
        /// Position in the grid's Columns, or -1 when absent; dereferences OwningGrid, so it throws
        /// while that is unset.
        /// </summary>
        internal int Index 
        {
            get
            {
                return OwningGrid.Columns.IndexOf(this);
            }
        }
        internal DataGrid OwningGrid { get; set; }
        public bool AllowGrouping
        {
            get { return _canUserGroupColumn == null ? OwningGrid.AllowGrouping : _canUserGroupColumn.Value; }
            set { _canUserGroupColumn = value; }
        }
        public bool AllowResizing
        {
            get { return _canUserResizeColumn == null ? OwningGrid.AllowColumnResizing : _canUserResizeColumn.Value; }
            set { _canUserResizeColumn = value; }
        }
        public bool AllowSorting
        {
            get { return _canUserSortColumn == null ? OwningGrid.AllowSorting : _canUserSortColumn.Value; }
            set { _canUserSortColumn = value; }
        }
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditTemplate { get; set; }
        public Style CellStyle { get; set; }
        public SortDirection DefaultSortDirection
        {
            get { return _defaultSortDirection; }
            set { _defaultSortDirection = value; }
        }
        public int DisplayIndex 
        {
            get
            {
                return OwningGrid.GetColumnDisplayIndex(this);
            }
            set
            {
                OwningGrid.SetColumnDisplayIndex(this, value);
            }
        }
        public Style FilterHeaderStyle { get; set; }
        public string FormatString { get; set; }
        public object Header 
        {
            get { return _headerContent; }
            set 
            {
                // Stored even before the header control exists; once _header is set, changes are
                // pushed into it.
                _headerContent = value;
                if (_header != null)
                {
                    _header.Content = _headerContent;
                }
            }
        }
        public HorizontalAlignment HeaderHorizontalAlignment 
        {
            get { return (HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty); }
            set { SetValue(HeaderHorizontalAlignmentProperty, value); }
        }
        public Style HeaderStyle { get; set; }
        public bool AllowEditing
        {
            get { return _allowEditing == null ? OwningGrid.AllowEditing : _allowEditing.Value; }
            set { _allowEditing = value; } 
        }
        public bool AllowSearching
        {
            // Unlike the other switches, an unset value means false, not a grid setting.
            get { return _allowSearching == null ? false : _allowSearching.Value; }
            set { _allowSearching = value; }
        }
        public string ColumnName 
        {
            get 
            {
                string sColumnName = (string)GetValue(ColumnNameProperty);
                // Falls back to "Column" plus the position in Columns, so the generated name
                // changes when columns are reordered.
                return sColumnName == null ? "Column" + Index.ToString() : sColumnName;
            }
            set
            {
                SetValue(ColumnNameProperty, value);
            }
        }
        public bool ShowFilter 
        {
            get { return _showFilter == null ? OwningGrid.ShowColumnFilters : _showFilter.Value; }
            set { _showFilter = value; }
        }
        public SortDirection? SortState 
        {
            get { return _sortState; }
            set 
            {
                // Pushed into the header control when one exists, as with Header.
                _sortState = value;
                if (_header != null)
                {
                    _header.SortState = value;
                }
            }
        }
        public Visibility Visibility 
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }
        public GridLength Width 
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
        static DataGridColumn()
        {
            ColumnNameProperty = DependencyProperty.Register(
                "ColumnName",
                typeof(string),
                typeof(DataGridColumn),
                new PropertyMetadata(null)
                );
            HeaderHorizontalAlignmentProperty = DependencyProperty.Register(
                "HeaderHorizontalAlignment",
                typeof(HorizontalAlignment),
                typeof(DataGridColumn),
                new PropertyMetadata(HorizontalAlignment.Stretch)
                );
            VisibilityProperty = DependencyProperty.Register(
                "Visibility",
                typeof(Visibility),
                typeof(DataGridColumn),
                new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityPropertyChanged))
                );
            // Defaults to one star-sized share.
            WidthProperty = DependencyProperty.Register(
                "Width",
                typeof(GridLength),
                typeof(DataGridColumn),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), new PropertyChangedCallback(OnWidthPropertyChanged))
                );
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridColumn col = (DataGridColumn) d;
            // Does nothing until the column is in a grid whose displayed-column list exists.
            if (col.OwningGrid != null && col.OwningGrid._displayColumns != null)
            {
                if ((Visibility)e.NewValue == Visibility.Collapsed)
                {
                    col.OwningGrid._displayColumns.Remove(col);
                }
                else if(GetDisplayInsertIndex(col) < col.OwningGrid._displayColumns.Count)
                {
                    col.OwningGrid._displayColumns.Insert(GetDisplayInsertIndex(col), col);
                }
                else
                {
                    col.OwningGrid._displayColumns.Add(col);
                }
                col.OwningGrid.UpdateColumnHeadings();
            }
        }
        /// <summary>
        /// Counts only columns before col, so col's own new visibility doesn't shift its position.
        /// </summary>
        private static int GetDisplayInsertIndex(DataGridColumn col)
        {
            int iIndex = 0;
            for (int i = 0; i < col.Index; i++)
            {
                if (col.OwningGrid.Columns[i].Visibility != Visibility.Collapsed)
                {
                    iIndex++;
                }
            }
            return iIndex;
        }
        private static void OnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridColumn col = (DataGridColumn) d;
            // A width change only updates headings once the column belongs to a grid.
            if (col.OwningGrid != null)
            {
                col.OwningGrid.UpdateColumnHeadings();
            }
        }
    }

    public class DataGridBoundColumn : DataGridColumn
    {
        private Binding _binding;
        public Binding Binding 
        {
            get { return _binding; }
            set
            {
                // ColumnName follows the binding path, e.g. a binding on "Price" names the column
                // "Price"; a null binding or path clears it so the generated "ColumnN" name
                // applies.
                _binding = value;
                if (_binding != null && _binding.Path != null)
                {
                    ColumnName = _binding.Path.Path;
                }
                else
                {
                    ColumnName = null;
                }
            }
        }
        public Style EditingElementStyle { get; set; }
    }
    public class DataGridTemplateColumn : DataGridBoundColumn
    {
    }
    /// <summary>
    /// DataGridCell gives only this column type text-overflow handling and the overflow tooltip.
    /// </summary>
    public class DataGridTextColumn : DataGridBoundColumn
    {
    }
    /// <summary>
    /// DataGridCell leaves Content untouched for this type when Value changes.
    /// </summary>
    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
    }
}
