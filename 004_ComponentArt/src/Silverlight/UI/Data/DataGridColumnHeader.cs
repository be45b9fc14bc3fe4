/*
 * A grid column header that sorts, resizes, groups and reorders its column by mouse. The handlers
 * are static, so the same methods also serve DataGridGroupBox senders and the drag popups. Static
 * fields track the single drag in progress. A press records the point, and a release with no
 * movement sorts. Moving more than 4 pixels opens a drag popup that shows group and column drop
 * markers, and releasing it groups, ungroups or moves the column. Pressing while the resize cursor
 * shows starts a resize. The resize either sets the width live or, in Distribute mode, draws an
 * outline and shares out the change on release.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using ComponentArt.Silverlight.UI.Utils;
    using ComponentArt.SOA.UI;

    public class DataGridColumnHeader : ContentControl, IDisposable
    {
        /// <summary>
        /// True from a press on the resize edge until the matching release. While it is set,
        /// MouseMove resizes instead of dragging.
        /// </summary>
        internal bool _resizing = false;
        /// <summary>
        /// Outline popup that exists only during a Distribute-mode resize. It is created on press
        /// and cleared on release.
        /// </summary>
        internal CommonPopup _resizingObject;
        internal DataGridColumn OwningColumn { get; set; }
        /// <summary>
        /// Drag popup created on this header's first drag and reused for later drags.
        /// </summary>
        internal CommonPopup _draggingObject;
        /// <summary>
        /// Whether the pointer was over the grid's group header at the last move, so HeaderDropShow
        /// and HeaderDropHide run only when that changes.
        /// </summary>
        internal static bool _groupOnDrop = false;
        /// <summary>
        /// The column being dragged or resized, shared by all the static handlers. It is set by
        /// both popup factories and again when a drag starts.
        /// </summary>
        internal static DataGridColumn _draggingColumn = null;
        /// <summary>
        /// Top-left of this header relative to the root visual. Hover moves refresh it when
        /// resizing is allowed, and resize code reads it.
        /// </summary>
        internal Point _headerLocation;
        /// <summary>
        /// Top-left of the grid's group header, captured on every press and used by
        /// IsOverDataGridHeader during the drag.
        /// </summary>
        internal static Point _dataGridOrigin;

        private SortDirection? _sortState;

        public SortDirection? SortState
        {
            get { return _sortState; }

            // Also shows the matching arrow from the template and collapses the other, and a null
            // state hides both. Both parts must be present in the template when this runs.
            set
            {
                _sortState = value;

                UIElement o = (UIElement)GetTemplateChild("AscendingArrow");
                o.Visibility = (this._sortState == SortDirection.Ascending) ? Visibility.Visible : Visibility.Collapsed ;

                o = (UIElement)GetTemplateChild("DescendingArrow");
                o.Visibility = (this._sortState == SortDirection.Descending) ? Visibility.Visible : Visibility.Collapsed ;
            }
        }

        /// <summary>
        /// Root-relative point of a press that may still become a sort or a drag. A resize, sort or
        /// drag that claims the press sets it back to null.
        /// </summary>
        internal Point? _mouseDownPoint = null;

        public DataGridColumnHeader(DataGrid oDataGrid, DataGridColumn oColumn)
        {
            this.DefaultStyleKey = typeof(DataGridColumnHeader);

            // The grid's header style is applied only when the column has none. A column
            // HeaderStyle is applied below and wins.
            if (oDataGrid.ColumnHeaderStyle != null)
            {
                if ((oColumn == null) || (oColumn.HeaderStyle == null))
                {
                    this.Style = oDataGrid.ColumnHeaderStyle;
                }
            }

            if (oColumn != null)
            {
                this.OwningColumn = oColumn;

                this.HorizontalContentAlignment = oColumn.HeaderHorizontalAlignment;
                // Links the column back to this header, so the resize, distribution and hit-test
                // code can reach it through _header.
                oColumn._header = this;

                if (oColumn.HeaderStyle != null)
                    this.Style = oColumn.HeaderStyle;

                // Mouse handlers are attached only when there is a column. A header built with a
                // null column has no OwningColumn and ignores the mouse.
                this.MouseLeftButtonDown += new MouseButtonEventHandler(DataGridColumnHeader_MouseLeftButtonDown);
                this.MouseLeftButtonUp += new MouseButtonEventHandler(DataGridColumnHeader_MouseLeftButtonUp);
                this.MouseMove += new MouseEventHandler(DataGridColumnHeader_MouseMove);
                this.MouseEnter += new MouseEventHandler(DataGridColumnHeader_MouseEnter);
                this.MouseLeave += new MouseEventHandler(DataGridColumnHeader_MouseLeave);
            }
        }

        public override void OnApplyTemplate()
        {
            // Arrows can only be set once template parts exist, so the column's stored sort state
            // is applied here.
            if (this.OwningColumn != null)
            {
                this.SortState = OwningColumn.SortState;
            }
        }

        public void Dispose()
        {
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(DataGridColumnHeader_MouseLeftButtonDown);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(DataGridColumnHeader_MouseLeftButtonUp);
            this.MouseMove -= new MouseEventHandler(DataGridColumnHeader_MouseMove);
            this.MouseEnter -= new MouseEventHandler(DataGridColumnHeader_MouseEnter);
            this.MouseLeave -= new MouseEventHandler(DataGridColumnHeader_MouseLeave);
        }

        private static void DataGridColumnHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState((Control)sender, "MouseOver", true);
        }

        private static void DataGridColumnHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState((Control)sender, "Normal", true);
        }

        /// <summary>
        /// Ends a drag when the button is released over the drag popup. The popup's Tag tells a
        /// header drag from a group box drag. A header over the group header groups by its column
        /// in the default direction; otherwise it moves to a visible column target. A group box
        /// dropped anywhere other than the group header ungroups its column.
        /// </summary>
        internal static void DataGridColumnHeader_MouseDrop(object sender, MouseButtonEventArgs e)
        {
            CommonPopup popup = (CommonPopup)sender;

            popup.IsOpen = false;
            popup.ReleaseMouseCapture();
            // Cleared so that the next drag's first move shows the group marker again when the
            // pointer is over the group header.
            _groupOnDrop = false;

            if (popup.Tag is DataGridColumnHeader)
            {
                DataGridColumnHeader header = (DataGridColumnHeader)popup.Tag;
                if (header.OwningColumn.OwningGrid.HeaderDropIsVisible())
                {
                    header.OwningColumn.OwningGrid.HeaderDropHide();
                    header.OwningColumn.OwningGrid.GroupBy(header.OwningColumn, header.OwningColumn.DefaultSortDirection);
                }
                else
                {
                    DataGridColumn overColumn = header.OwningColumn.OwningGrid.ColumnDropWhichIsVisible();
                    // Dropping on itself or outside the headings keeps the order, but the column
                    // marker is hidden in every case.
                    if ((overColumn != null) && (overColumn != header.OwningColumn))
                    {
                        header.OwningColumn.OwningGrid.MoveColumn(header.OwningColumn, overColumn.DisplayIndex);
                    }
                    header.OwningColumn.OwningGrid.ColumnDropHide();
                }
            }
            else
            {
                // Any Tag that is not a header is treated as a group box. Dropping it back on the
                // group header only hides the marker and keeps the grouping.
                DataGridGroupBox groupBox = (DataGridGroupBox)popup.Tag;
                if (groupBox.OwningColumn.OwningGrid.HeaderDropIsVisible())
                {
                    groupBox.OwningColumn.OwningGrid.HeaderDropHide();
                }
                else
                {
                    groupBox.OwningColumn.OwningGrid.UnGroup(groupBox.OwningColumn);
                }
            }
        }

        internal static void DataGridColumnHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridColumnHeader)
            {
                DataGridColumnHeader header = (DataGridColumnHeader)sender;
                header._mouseDownPoint = e.GetPosition(null);

                // The SizeWE cursor is set by MouseMove within 6 pixels of the right edge, and
                // here it turns the press into a resize. Widths are fixed, the pending click is
                // dropped, the Distribute outline opens once, and capture keeps moves arriving
                // outside the header.
                if (header.Cursor == Cursors.SizeWE)
                {
                    header.OwningColumn.OwningGrid.FixColumnWidths();
                    header._resizing = true;
                    header._mouseDownPoint = null;

                    if ((header.OwningColumn.OwningGrid.ColumnResizingMode == DataGridColumnResizingMode.Distribute) &&
                        (header._resizingObject == null))
                    {
                        header._resizingObject = CreateResizePopup(header.OwningColumn, header._headerLocation, header.ActualWidth);
                        header._resizingObject.IsOpen = true;
                    }

                    header.CaptureMouse();
                }
                else
                {
                    // Remembers where the group header sits so later moves can test for a grouping
                    // drop.
                    _dataGridOrigin = GetPosition(header.OwningColumn.OwningGrid._header);
                }
            }
            else
            {
                // A group box press only arms a drag; group boxes never sort or resize.
                DataGridGroupBox groupBox = (DataGridGroupBox)sender;
                groupBox._mouseDown = true;
                _dataGridOrigin = GetPosition(groupBox.OwningColumn.OwningGrid._header);
            }
        }

        internal static void DataGridColumnHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridColumnHeader)
            {
                DataGridColumnHeader header = (DataGridColumnHeader)sender;
                if (header._resizing)
                {
                    header._resizing = false;
                    header.ReleaseMouseCapture();

                    // In Distribute mode the column keeps its old width during the drag and the
                    // outline shows the new width. The difference is applied here on release.
                    if (header.OwningColumn.OwningGrid.ColumnResizingMode == DataGridColumnResizingMode.Distribute)
                    {
                        CommonPopup popup = header._resizingObject;

                        if (popup != null)
                        {
                            DataGridColumnResizeElement popupContent = (DataGridColumnResizeElement)popup.Child;
                            DataGridColumn oColumn = header.OwningColumn;
                            // oldColumnWidth holds the outline's width, which is the width dragged
                            // to. The difference is that width minus the current width. For
                            // example, dragging a 100-pixel column to 130 gives 30, and
                            // DistributeWidth receives -30 for the columns on the right.
                            double oldColumnWidth = popupContent.ActualWidth;
                            double differenceToDistribute = oldColumnWidth - header.ActualWidth;
                            popup.IsOpen = false;
                            header._resizingObject = null;

                            double totalRightWidths = 0;

                            for (int columnCount = oColumn.DisplayIndex + 1; columnCount < oColumn.OwningGrid._displayColumns.Count; columnCount++)
                            {
                                totalRightWidths += oColumn.OwningGrid._displayColumns[columnCount]._header.ActualWidth;
                            }

                            // after resizing, the sum of the widths of the columns to the right of the resized column must exceed the value of the difference to distribute.
                            // Otherwise, that set of columns will not have enough net width to absorb the distribution.
                            if (totalRightWidths > differenceToDistribute)
                            {
                                // For example, 30 to distribute with 200 pixels on the right is
                                // applied. With only 20 pixels there, nothing changes and the
                                // column keeps its width.
                                oColumn.OwningGrid.SetColumnWidth(oColumn, oldColumnWidth, GridUnitType.Pixel);
                                oColumn.OwningGrid.DistributeWidth(oColumn.DisplayIndex + 1, differenceToDistribute * -1);
                            }

                            // Runs even when the resize was rejected, undoing the FixColumnWidths
                            // call made on press.
                            oColumn.OwningGrid.UnFixColumnWidths();
                        }
                    }
                }
                else if (header._mouseDownPoint != null)
                {
                    DataGridColumnHeader sorter = (DataGridColumnHeader)sender;
                    // The column comes from the header's Tag rather than OwningColumn, so the Tag
                    // must hold the DataGridColumn.
                    DataGridColumn oColumn = (DataGridColumn)sorter.Tag;
                    DataGrid oDataGrid = oColumn.OwningGrid;
                    // Clicking does not sort while any grouping is active.
                    if (oColumn.AllowSorting && oDataGrid.Groupings.Count == 0)
                    {
                        ModifierKeys keys = Keyboard.Modifiers;
                        // With Ctrl held, existing sortings are kept and this column is added to
                        // them.
                        Boolean keepCurrentSortings = ((keys & ModifierKeys.Control) != 0);

                        SortDirection oDirection = oColumn.DefaultSortDirection;

                        // Clicking the only sorted column flips its direction, and any other case
                        // uses the default. For example, sorted ascending alone gives descending,
                        // but being one of two sortings gives the default.
                        if (oDataGrid.Sortings.Count == 1 && oDataGrid.Sortings[0].Column == oColumn)
                        {
                            oDirection = (oDataGrid.Sortings[0].Direction == SortDirection.Ascending) ? SortDirection.Descending : SortDirection.Ascending;
                        }

                        oDataGrid.SortBy(oColumn, oDirection, keepCurrentSortings);
                    }

                    header._mouseDownPoint = null;
                }
            }
            else
            {
                DataGridGroupBox groupBox = (DataGridGroupBox)sender;
                groupBox._mouseDown = false;
            }
        }

        /// <summary>
        /// Handles three kinds of sender. A drag popup is only repositioned. A group box starts a
        /// drag on the first move after a press. A header resizes, starts a drag, or updates its
        /// resize cursor. Any open popup then follows the pointer and refreshes the drop markers.
        /// </summary>
        internal static void DataGridColumnHeader_MouseMove(object sender, MouseEventArgs e)
        {
            CommonPopup oPopup = null;
            Point currentLocation = e.GetPosition(null);

            if (sender is CommonPopup)
            {
                oPopup = (CommonPopup)sender;
            }
            else if (sender is DataGridGroupBox)
            {
                DataGridGroupBox groupBox = (DataGridGroupBox)sender;
                if (groupBox.OwningColumn.AllowGrouping && groupBox._mouseDown)
                {
                    // Clearing the armed flag makes the drag start once per press.
                    groupBox._mouseDown = false;

                    if (groupBox._draggingObject == null)
                    {
                        groupBox._draggingObject = CreateDragPopup(groupBox.OwningColumn);
                    }

                    _draggingColumn = groupBox.OwningColumn;
                    groupBox._draggingObject.IsOpen = true;
                    // Retagging with the group box sends the drop into MouseDrop's ungroup branch,
                    // because CreateDragPopup tagged it with the column's header.
                    groupBox._draggingObject.Tag = groupBox;
                    // Capture moves to the popup content so that further moves and the release
                    // reach the popup's own handlers.
                    groupBox._draggingObject.Child.CaptureMouse();
                    oPopup = groupBox._draggingObject;
                }
            }
            else
            {
                DataGridColumnHeader header = (DataGridColumnHeader)sender;

                if ((header._resizing))
                {
                    header._mouseDownPoint = null;

                    Point oLocation = header._headerLocation;

                    // Distance from the header's right edge to the pointer. For example, a header
                    // at X=200 that is 100 wide, with the pointer at 330, gives 30 and a new width
                    // of 130.
                    double oMouseDif = currentLocation.X - (oLocation.X + header.ActualWidth);

                    // Adjust the size to the drag distance
                    double newWidth = header.ActualWidth + oMouseDif;

                    // Pointer positions at or left of the header's left edge give a width of zero
                    // or less, which is ignored.
                    if (newWidth > 0)
                    {
                        // Distribute mode only widens the outline until release; the other mode
                        // sets the column width on every move.
                        if (header.OwningColumn.OwningGrid.ColumnResizingMode == DataGridColumnResizingMode.Distribute)
                        {
                            ((DataGridColumnResizeElement)header._resizingObject.Child).Width = newWidth;
                        }
                        else
                        {
                            header.OwningColumn.OwningGrid.SetColumnWidth(header.OwningColumn, newWidth, GridUnitType.Pixel);
                        }
                    }
                }
                else if (header._mouseDownPoint != null)
                {
                    // A drag starts only after moving more than 4 pixels and only if grouping or
                    // reordering is allowed. Smaller moves keep the pending click, so the release
                    // still sorts.
                    if ((header.OwningColumn.AllowGrouping || header.OwningColumn.OwningGrid.AllowColumnReordering) && (ComponentArt.Silverlight.UI.Utils.Visual.GetDistance(header._mouseDownPoint.Value, currentLocation) > 4))
                    {
                        header._mouseDownPoint = null;

                        if (header._draggingObject == null)
                        {
                            header._draggingObject = CreateDragPopup(header.OwningColumn);
                        }

                        _draggingColumn = header.OwningColumn;
                        header._draggingObject.IsOpen = true;
                        header._draggingObject.Child.CaptureMouse();
                        oPopup = header._draggingObject;
                    }
                }
                else if (header.OwningColumn.AllowResizing)
                {
                    // While hovering, the resize cursor shows within 6 pixels of the right edge. A
                    // header at 200 that is 100 wide shows it for X strictly between 294 and 306.
                    header._headerLocation = GetPosition(header); 

                    if (Math.Abs((header._headerLocation.X + header.ActualWidth) - currentLocation.X) < 6)
                    {
                        header.Cursor = Cursors.SizeWE;
                    }
                    else
                    {
                        header.Cursor = Cursors.Arrow;
                    }
                }
            }

            if ((oPopup != null) && (oPopup.IsOpen))
            {
                // Centers the popup on the pointer. A 120×40 popup with the pointer at (500, 300)
                // gets offsets 440 and 280.
                oPopup.VerticalOffset = currentLocation.Y - Math.Round(oPopup.Height / 2);
                oPopup.HorizontalOffset = currentLocation.X - Math.Round(oPopup.Width / 2);

                if (_draggingColumn.AllowGrouping)
                {
                    bool isOver = IsOverDataGridHeader(currentLocation);
                    if (isOver != _groupOnDrop)
                    {
                        _groupOnDrop = isOver;
                        if (_groupOnDrop)
                        {
                            _draggingColumn.OwningGrid.HeaderDropShow();
                        }
                        else
                        {
                            _draggingColumn.OwningGrid.HeaderDropHide();
                        }
                    }
                }

                // Unlike the group marker, the column marker is shown or hidden on every move.
                if (_draggingColumn.OwningGrid.AllowColumnReordering)
                {
                    DataGridColumn column = IsOverDataGridColumn(currentLocation);
                    if (column != null)
                    {
                        _draggingColumn.OwningGrid.ColumnDropShow(column);
                    }
                    else
                    {
                        _draggingColumn.OwningGrid.ColumnDropHide();
                    }
                }
            }
        }

        /// <summary>
        /// Strict comparisons leave the edges outside. The origin comes from the press, and the
        /// size is the group header's current size.
        /// </summary>
        private static Boolean IsOverDataGridHeader (Point point)
        {
            return
                (point.X > _dataGridOrigin.X) && 
                (point.X < _dataGridOrigin.X + _draggingColumn.OwningGrid._header.ActualWidth) &&
                (point.Y > _dataGridOrigin.Y) && 
                (point.Y < _dataGridOrigin.Y + _draggingColumn.OwningGrid._header.ActualHeight);
        }

        /// <summary>
        /// Walks the display columns left to right, adding header widths from the headings' left
        /// edge, and returns the first column whose span strictly contains X. With widths 100 and
        /// 80 from origin 0, X=150 gives the second column, and X=100 exactly gives null. Pointers
        /// outside the headings' height also give null.
        /// </summary>
        private static DataGridColumn IsOverDataGridColumn(Point point)
        {
            Point origin = GetPosition(_draggingColumn.OwningGrid._columnHeadings);

            if(
                (point.Y > origin.Y) && 
                (point.Y < origin.Y + _draggingColumn.OwningGrid._columnHeadings.ActualHeight))
            {
                double x = origin.X;
                foreach(DataGridColumn column in _draggingColumn.OwningGrid._displayColumns)
                {
                    DataGridColumnHeader header = column._header;
                    if(
                        (point.X > x) &&
                        (point.X < x + header.ActualWidth))
                    {
                        return column;
                    }
                    x += header.ActualWidth;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a faint 120×40 popup whose own move and release handlers continue the drag after
        /// capture. Its Tag points at the column's header, so MouseDrop takes the header branch
        /// unless the caller retags it.
        /// </summary>
        private static CommonPopup CreateDragPopup(DataGridColumn oColumn)
        {
            CommonPopup popup = new CommonPopup();
            popup.MouseMove += new MouseEventHandler(DataGridColumnHeader_MouseMove);
            popup.MouseLeftButtonUp += new MouseButtonEventHandler(DataGridColumnHeader_MouseDrop);
            popup.Opacity = .1;
            popup.Height = 40;

            DataGridColumnDragElement popupContent = new DataGridColumnDragElement(oColumn);
            popupContent.DataContext = oColumn.ColumnName;
            popupContent.Tag = oColumn;
            popup.Child = popupContent;
            popup.Tag = oColumn._header;

            popupContent.Width = 120;
            popup.Width = 120;

            _draggingColumn = oColumn;

            return popup;
        }

        /// <summary>
        /// The outline starts at the header's top-left with the header's width. Its height covers
        /// the column headings plus the scroll viewer, so it spans the grid's visible height.
        /// </summary>
        private static CommonPopup CreateResizePopup(DataGridColumn oColumn, Point headerLocation, double pixelWidth)
        {
            CommonPopup popup = new CommonPopup();
            popup.HorizontalOffset = headerLocation.X;
            popup.VerticalOffset = headerLocation.Y;

            DataGridColumnResizeElement popupContent = new DataGridColumnResizeElement(oColumn);
            popupContent.Tag = oColumn;
            popupContent.Width = pixelWidth;
            popupContent.Height = oColumn.OwningGrid._columnHeadings.ActualHeight + oColumn.OwningGrid._scrollViewer.ActualHeight;
            popup.Child = popupContent;
            popup.Tag = oColumn._header;

            _draggingColumn = oColumn;

            return popup;
        }

        /// <summary>
        /// Returns the location of the element relative to the root visual
        /// </summary>
        private static Point GetPosition(FrameworkElement o)
        {

            // Maps the element's origin through TransformToVisual, the same root space that
            // e.GetPosition(null) uses in the handlers.
            return
                o.TransformToVisual(ComponentArt.Silverlight.UI.Utils.Visual.RootVisual(o)).Transform(new Point(0,0));
        }
    }
}
