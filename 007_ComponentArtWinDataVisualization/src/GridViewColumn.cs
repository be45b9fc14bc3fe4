/*
 * Describes one grid column and links it to both the grid and its header control. Most settings
 * are either dependency properties or nullable overrides that fall back to the owning grid's
 * values when unset. Selection and display order live in the grid's collections rather than in the
 * column. Changes to header content, template, sort state and selection are pushed to the live
 * header control when one exists. The column also creates and removes the visual shown while its
 * header is dragged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Input;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    /// <summary>
    /// Represents a GridView column that can be bound to data.
    /// </summary>
    public class GridViewColumn : DependencyObject, INotifyPropertyChanged {

        /// <summary>
        /// Points to the header control now showing this column. The header's constructor assigns
        /// it, and Header, HeaderTemplate, SortState and IsSelected push their values to it
        /// whenever it is set.
        /// </summary>
        internal GridViewColumnHeader _header;

        #region Public Properties

        /// <summary>
        /// Determines the index of the column in the underlying collection.
        /// </summary>
        internal int Index {
            // Gives the position in the grid's Columns collection, found by a linear search. It
            // needs OwningGrid to be set, and it returns -1 when this column is not in the
            // collection.
            get { return OwningGrid.Columns.IndexOf(this); }
        }

        internal GridView OwningGrid { get; set; }

        /// <summary>
        /// Gets or sets whether the column can be grouped or not.
        /// </summary>
        public bool AllowGrouping {
            // A null override means the column follows the grid-wide AllowGrouping setting; once
            // set, the column's own value wins. With no override and no OwningGrid yet, reading it
            // dereferences null.
            get { return _canUserGroupColumn == null ? OwningGrid.AllowGrouping : (bool)_canUserGroupColumn; }
            set { _canUserGroupColumn = value; }
        }

        private bool? _canUserGroupColumn;

        /// <summary>
        /// Gets or sets whether the column allows resizing by end user at runtime or not.
        /// </summary>
        public bool AllowResizing {
            // Uses the same override pattern: when unset, it follows the grid's
            // AllowColumnResizing.
            get { return _canUserResizeColumn == null ? OwningGrid.AllowColumnResizing : (bool)_canUserResizeColumn; }
            set { _canUserResizeColumn = value; }
        }

        private bool? _canUserResizeColumn;

        /// <summary>
        /// Gets or sets whether this column allows the GridView to perform a find while end user is typing or
        /// not.
        /// </summary>
        public bool AllowSearching {
            // Unlike the other Allow flags, an unset value does not consult the grid and reads as
            // false.
            get { return _allowSearching == null ? false : (bool)_allowSearching; }
            set { _allowSearching = value; }
        }

        private bool? _allowSearching;

        /// <summary>
        /// Gets or sets whether the end user is allowed to sort the column or not.
        /// </summary>
        public bool AllowSorting { 
            // When unset, it follows the grid's AllowSorting; the header's tap handler checks this
            // before sorting.
            get { return _canUserSortColumn == null ? OwningGrid.AllowSorting : (bool)_canUserSortColumn; }
            set { _canUserSortColumn = value; }
        }

        private bool? _canUserSortColumn;

        /// <summary>
        /// Gets or sets the alternating background for the column cells.
        /// </summary>
        public Brush AlternatingBackground { get; set; }

        /// <summary>
        /// Gets or sets the background for the column cells.
        /// </summary>
        public Brush Background { get; set; }

        /// <summary>
        /// Gets or sets the calculation expression associated with this column.
        /// </summary>
        public string CalcExpression { get { return _calcExpression; } set { _calcExpression = value; } }

        private string _calcExpression;

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        public string ColumnName {
            get {
                string ret = (string)GetValue(ColumnNameProperty);
                // Only null triggers the generated name, which is built from the column's current
                // position. For example, an unnamed third column reads as "Column2", and that name
                // changes if the column moves within Columns.
                if (ret == null) {
                    return "Column" + Index;
                }
                return ret;
            }
            set { SetValue(ColumnNameProperty, value); }
        }

        public static readonly DependencyProperty ColumnNameProperty =
                   DependencyProperty.Register("ColumnName", typeof(string), typeof(GridViewColumn), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the default sort direction when the column is sorted for the first time.
        /// </summary>
        public SortDirection DefaultSortDirection { get { return _defaultSortDirection; } set { _defaultSortDirection = value; } }

        private SortDirection _defaultSortDirection;

        /// <summary>
        /// Gets or sets the display index of the column.
        /// </summary>
        public int DisplayIndex { get { return OwningGrid.GetColumnDisplayIndex(this); } set { OwningGrid.SetColumnDisplayIndex(this, value); } }

        /// <summary>
        /// Gets or sets the foreground of the column cells.
        /// </summary>
        public Brush Foreground {
            get {
                // Falls back from the column's own brush to the grid's Foreground, and only when
                // there is no grid to a new black brush created on each read.
                if (_foreGround != null) {
                    return _foreGround;
                }
                else if (OwningGrid != null) {
                    return OwningGrid.Foreground;
                }
                return new SolidColorBrush(Colors.Black);
            }
            set { _foreGround = value; }
        }

        private Brush _foreGround;

        /// <summary>
        /// Gets or sets the column header content.
        /// </summary>
        public object Header { 
            get { return _headerContent; }
            set {
                _headerContent = value;
                // The header control may not exist yet; when it does, the new content is copied to
                // it at once.
                if (_header != null) {
                    _header.Content = _headerContent;
                }
            }
        }

        private object _headerContent;

        /// <summary>
        /// Gets or sets the data template used to display the column header.
        /// </summary>
        public DataTemplate HeaderTemplate {
            get { return _headerTemplate; }
            set {
                _headerTemplate = value;
                // Pushes the template to the live header control, if there is one, in the same way
                // as Header.
                if (_header != null) {
                    _header.ContentTemplate = _headerTemplate;
                }
            }
        }

        private DataTemplate _headerTemplate;

        /// <summary>
        /// Gets or sets the header horizontal alignment.
        /// </summary>
        public HorizontalAlignment HeaderHorizontalAlignment {
            get { return (HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty); }
            set { SetValue(HeaderHorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty HeaderHorizontalAlignmentProperty =
            DependencyProperty.Register("HeaderHorizontalAlignment", typeof(HorizontalAlignment), typeof(GridViewColumn), new PropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Gets or sets the style for the header cells of this column.
        /// </summary>
        public Style HeaderStyle {
            get {
                if (_headerStyle != null) {
                    return _headerStyle;
                }
                // With no style of its own, the column uses the grid's ColumnHeaderStyle. The
                // header constructor applies this result whenever it is non-null.
                return OwningGrid.ColumnHeaderStyle;
            }
            set { _headerStyle = value; }
        }

        private Style _headerStyle;

        /// <summary>
        /// Gets or sets the horizontal alignment for the column cells.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(GridViewColumn), new PropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Determines if the column is selectable or not.
        /// Expander column and SelectorType column are always not selectable.
        /// </summary>
        public bool IsSelectable {
            get {
                // The type check overrides the stored flag, so setting IsSelectable to true on
                // these column types has no effect.
                if (this is GridViewExpanderColumn || this is GridViewSelectorColumn) {
                    return false;
                }
                return _isSelectable;
            }
            set {
                _isSelectable = value;
            }
        }

        private bool _isSelectable = true;

        /// <summary>
        /// Gets or sets if the column is currently selected or not.
        /// </summary>
        public bool IsSelected {
            get {
                // Selection is stored in the grid's SelectedColumns collection, not in the column,
                // so a column without a grid always reads as unselected.
                return OwningGrid != null && OwningGrid.SelectedColumns.Contains(this);
            }
            set {
                if (_header != null) {
                    _header.SelectedState = value;
                }
                if (OwningGrid != null) {
                    // Adds the column only when it is absent and selectable, so this setter never
                    // creates duplicates. Deselecting removes the column whatever IsSelectable
                    // says.
                    if (value && !OwningGrid.SelectedColumns.Contains(this) && IsSelectable) {
                        OwningGrid.SelectedColumns.Add(this);
                    }
                    else if (!value && OwningGrid.SelectedColumns.Contains(this)) {
                        OwningGrid.SelectedColumns.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected background color for this column.
        /// </summary>
        public Brush SelectedBackground { 
            get {
                // A null value with a grid yields the grid's AccentBrush; a null value without a
                // grid stays null.
                if (_selectedBackground == null && OwningGrid != null) {
                    return OwningGrid.AccentBrush;
                }
                else {
                    return _selectedBackground;
                }
            }
            set { _selectedBackground = value; }
        }

        private Brush _selectedBackground;

        /// <summary>
        /// Gets or sets the current sort direction of the column.
        /// </summary>
        public SortDirection? SortState {
            get { return _sortState; }
            set {
                // The column holds the sort direction. The header mirrors it now if it exists, and
                // otherwise copies it in OnApplyTemplate.
                _sortState = value;
                if (_header != null) {
                    _header.SortState = value;
                }
            }
        }

        private SortDirection? _sortState;

        /// <summary>
        /// Gets or sets the visibility of this column.
        /// </summary>
        public Visibility Visibility {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(GridViewColumn), 
            new PropertyMetadata(Visibility.Visible, OnVisibilityPropertyChanged));

        /// <summary>
        /// Gets or sets the width of the column.
        /// </summary>
        public GridLength Width {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(GridLength), typeof(GridViewColumn),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnWidthPropertyChanged));
        #endregion

        #region Event Handling
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Property Change handling
        /// <summary>
        /// Keeps the grid's _displayColumns list in step with visibility. Collapsing removes the
        /// column; any other value reinserts a column not yet listed at its Columns index, or
        /// appends it when that index is past the end. Example: columns A, B, C with B collapsed
        /// give A, C; making B visible inserts it at index 1, giving A, B, C.
        /// </summary>
        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GridViewColumn col = (GridViewColumn)d;
            if (col.OwningGrid != null) {
                if ((Visibility)e.NewValue == Visibility.Collapsed) {
                    col.OwningGrid._displayColumns.Remove(col);
                }
                else if (!col.OwningGrid._displayColumns.Contains(col)) {
                    if (col.Index < col.OwningGrid._displayColumns.Count) {
                        col.OwningGrid._displayColumns.Insert(col.Index, col);
                    }
                    else {
                        col.OwningGrid._displayColumns.Add(col);
                    }
                }
                // The refresh is queued on the grid's dispatcher, so it runs after the current
                // property change finishes rather than inside it.
                col.OwningGrid.Dispatcher.BeginInvoke(new Action(delegate() {
                    col.OwningGrid.SignalRefresh();
                }));
            }
        }

        private static void OnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GridViewColumn col = (GridViewColumn)d;
            GridLength glNewWidth = (GridLength)e.NewValue;
            // Width already holds the new value here, so the grid column showing this column is
            // compared instead; SetColumnWidth sizes that grid column before it stores Width.
            Grid cells = col._header == null ? null : col._header.Parent as Grid;
            if (col.OwningGrid != null && cells != null && cells.ColumnDefinitions[Grid.GetColumn(col._header)].Width != glNewWidth) {
                col.OwningGrid.SetColumnWidth(col, glNewWidth.Value, glNewWidth.GridUnitType);
            }
        }
        #endregion

        internal FrameworkElement CreateDragElement() {
            FrameworkElement element = null;

            // With no ColumnDragTemplate, or when its root is not a FrameworkElement, no drag
            // visual is made and null is returned. The header's drag handling then skips moving,
            // grouping and reordering.
            if (OwningGrid.ColumnDragTemplate != null) {
                element = OwningGrid.ColumnDragTemplate.LoadContent() as FrameworkElement;

                if (element != null) {
                    // Setting the column as DataContext lets the drag template bind to column
                    // properties such as Header.
                    element.DataContext = this;
                    OwningGrid._popupCanvas.Children.Add(element);
                }
            }

            // The visual is stored so DestroyDragElement can later remove exactly this element
            // from its panel.
            _dragElement = element;

            return element;
        }

        internal void DestroyDragElement() {
            // Calling this again, or without a prior drag, does nothing because the field is
            // cleared after removal.
            if (_dragElement != null) {
                System.Windows.Controls.Panel parent = _dragElement.Parent as System.Windows.Controls.Panel;

                if (parent != null) {
                    parent.Children.Remove(_dragElement);
                }

                _dragElement = null;
            }
        }

        #region Private fields
        private FrameworkElement _dragElement;
        #endregion
    }
}
