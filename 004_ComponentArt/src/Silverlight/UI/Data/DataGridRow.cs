/*
 * Presents one record of the owning DataGrid as a templated row. Cells are created lazily, one per
 * grid column, and are then laid out in the order of the grid's displayed columns each time the
 * row renders. Edit snapshots the cell values. EditCancel and EditComplete then revert them,
 * delete the row, or report the row to the grid's added or edited events. Selection, hover and
 * leave pick the row background from the grid's brushes, falling back to visual states. Mouse
 * presses drive click, double-click, ctrl and shift selection and the start of row dragging. The
 * row-details presenter is filled from the grid's details template the first time it is shown.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using ComponentArt.Silverlight.UI;
    using ComponentArt.Silverlight.UI.Utils;
    using DragDrop = ComponentArt.Silverlight.UI.DragDrop;

    public class DataGridRow : Control, IDisposable
    {
        #region | Events |
        #endregion

        #region | Fields |
        /// <summary>
        /// Time of the last press that counted as a single click; OnMouseLeftButtonDown compares
        /// against it to detect a double click.
        /// </summary>
        internal DateTime _lastClicked;
        /// <summary>
        /// Cell values captured by RememberData when editing starts, in column order; it is null
        /// until the first edit and is what Revert restores.
        /// </summary>
        internal List<object> _previousData;
        /// <summary>
        /// Marks a row that is being added rather than edited, so cancelling deletes it and
        /// completing raises the grid's row-added event.
        /// </summary>
        internal bool _adding;
        /// <summary>
        /// Set after the first Render, so the expand and collapse Click handlers are attached and
        /// the initial details state is applied only once.
        /// </summary>
        internal bool _rendered;
        internal Grid _root;
        internal DataGridRowCellsPresenter _cellsPresenter;
        internal DataGridRowDetailsPresenter _detailsPresenter;
        private DataGridCellCollection _cells;
        public static readonly DependencyProperty DetailsVisibilityProperty;
        #endregion

        #region | Constructors |
        /// <summary>
        /// Pointer position of the current left press, relative to the root. It is cleared on
        /// release, on leave and once a drag starts, so each press starts at most one drag.
        /// </summary>
        Nullable<Point> _mouseDownPoint = null;

        public DataGridRow(DataGrid oOwningGrid)
        {
            OwningGrid = oOwningGrid;
            DefaultStyleKey = typeof(DataGridRow);
            if (oOwningGrid.RowStyle != null) Style = oOwningGrid.RowStyle;
            // Setting the property here runs SetDetailsVisibility before any template exists,
            // which finds no presenter and does nothing; Render applies a visible state later on
            // its first pass.
            this.DetailsVisibility = oOwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        static DataGridRow()
        {
            DetailsVisibilityProperty = DependencyProperty.Register("DetailsVisibility", typeof(Visibility), typeof(DataGridRow), new PropertyMetadata(new PropertyChangedCallback(OnDetailsVisibilityPropertyChanged)));
        }
        #endregion

        #region | Properties |
        public int Index
        {
            get
            {
                if (this.OwningGrid != null)
                {
                    if (this.OwningGrid.EnableVirtualization)
                    {
                        // With virtualization rows are recycled, so the position comes from the
                        // row's data item in the grid's item list rather than from the row itself.
                        // In callback mode the list holds one page, and RecordOffset turns a page
                        // position into a record number, e.g. position 3 with offset 20 gives 23.
                        int i = this.OwningGrid._itemsList.IndexOf(DataContext);
                        return this.OwningGrid.RunningMode == DataGridRunningMode.Callback ? i + this.OwningGrid.RecordOffset : i;
                    }
                    else
                    {
                        if (this.OwningGrid._loadedRows != null)
                        {
                            int i = this.OwningGrid._loadedRows.IndexOf(this);
                            return this.OwningGrid.RunningMode == DataGridRunningMode.Callback ? i + this.OwningGrid.RecordOffset : i;
                        }
                    }
                }

                // -1 means the row has no grid or cannot be found in the list used for the current
                // mode.
                return -1;
            }
        }

        public int DisplayIndex
        {
            get
            {
                // Position among the panel's children, which is what alternating backgrounds and
                // shift ranges use; a row outside a Panel reports -1.
                if (Parent != null && Parent is Panel)
                    return ((Panel)Parent).Children.IndexOf(this);

                return -1;
            }
        }

        public int PageIndex
        {
            get
            {
                // Client mode counts within the grid's display rows, which span every page; other
                // modes use Index, which already includes the record offset.
                int i = this.OwningGrid.RunningMode == DataGridRunningMode.Client ? this.OwningGrid._displayRows.IndexOf(this) : Index;
                if (i < 0)
                    return -1;

                // The page is the position divided by the page size, rounded down; e.g. position
                // 25 with a page size of 10 is page 2.
                return (int)Math.Floor((double)i/OwningGrid.PageSize);
            }
        }

        internal bool IsEdited
        {
            get
            {
                // Without a snapshot the row counts as unchanged. Otherwise the first cell whose
                // value differs from the remembered value marks it as edited.
                if (this._previousData != null)
                {
                    for (int i = 0; i < _previousData.Count; i++)
                    {
                        if (_previousData[i] != this.Cells[i].Value)
                            return true;
                    }
                }
                return false;
            }
        }

        internal bool IsEditing { get; set; }
        
        public DataGridCellCollection Cells
        {
            get
            {
                // Reading Cells builds the cell collection on first access, so it is available
                // before the template is applied.
                EnsureCellsLoaded();
                return _cells;
            }
        }

        public object DataItem
        {
            get
            {
                return this.DataContext;
            }
        }

        public Visibility DetailsVisibility
        {
            get { return (Visibility)GetValue(DetailsVisibilityProperty); }
            set { SetValue(DetailsVisibilityProperty, value); }
        }

        public bool IsExpanded { get; set; }

        public bool IsSelected
        {
            get
            {
                return this.OwningGrid.IsRowSelected(this);
            }
        }

        public DataGrid OwningGrid { get; set; }
        #endregion

        #region | Methods |
        public void Dispose()
        {
            // Cells.Clear empties the collection but leaves it in place, so later reads of Cells
            // do not rebuild it.
            Cells.Clear();
            this._cellsPresenter.Children.Clear();
        }

        public void Edit()
        {
            if (!this.OwningGrid.AllowEditing)
                return;

            // Only one row edits at a time: a row already in edit mode is completed first, with
            // its own added or edited events, before this row begins.
            if (this.OwningGrid.EditingRow != null)
                this.OwningGrid.EditingRow.EditComplete();

            // The snapshot is taken before the cells enter edit mode, so Revert and IsEdited
            // compare against the values from before editing.
            this.RememberData();

            foreach (DataGridCell c in this.Cells)
                c.EditBegin();

            IsEditing = true;

            this.OwningGrid.EditingRow = this;
        }

        public void EditCancel()
        {
            if (!IsEditing)
                return;

            // A row still being added is removed from the grid rather than reverted, since there
            // is no earlier record to restore.
            if (this._adding)
                this.OwningGrid.DeleteRow(this);
            else
            {
                foreach (DataGridCell c in this.Cells)
                    c.EditEnd();

                this.Revert();
                this.IsEditing = false;
            }

            this.OwningGrid.EditingRow = null;
        }

        public void EditComplete()
        {
            if(!IsEditing)
                return;

            // Cells leave edit mode before the add or change checks, so those checks see the
            // values the cells hold once editing ends.
            foreach (DataGridCell c in this.Cells)
                c.EditEnd();

            if (_adding)
            {
                // A false result from the row-added event discards the new row; either way the row
                // stops being a new row.
                bool bAdd = this.OwningGrid.RaiseRowAdded(this);
                if (!bAdd)
                    this.OwningGrid.DeleteRow(this);

                _adding = false;
            }
            else if (IsEdited)
            {
                // The edited event is raised only when some cell differs from the snapshot. A
                // false result restores the snapshot values.
                bool bEdit = this.OwningGrid.RaiseRowEdited(this);
                if (!bEdit)
                    this.Revert();
            }

            IsEditing = false;

            this.OwningGrid.EditingRow = null;
        }

        public void Revert()
        {
            // Restoring is skipped when the column count changed since the snapshot, because the
            // values are matched to cells by column index. Only cells whose value differs are
            // written.
            if (this._previousData != null && this._previousData.Count == this.OwningGrid.Columns.Count)
            {
                foreach (DataGridColumn oColumn in this.OwningGrid.Columns)
                {
                    if (Cells[oColumn.Index].Value != this._previousData[oColumn.Index])
                        this.Cells[oColumn.Index].Value = this._previousData[oColumn.Index];
                }
            }
        }
        #endregion

        #region | Actions |
        internal void AdjustSize()
        {
            if (this._cellsPresenter != null)
            {
                // Both presenters span the total data width minus the indent column; e.g. 500
                // total with a 40 indent gives 460.
                this._cellsPresenter.Width = OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth;
            }
            if (this._detailsPresenter != null)
            {
                this._detailsPresenter.Width = OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth;
            }
        }

        public void Collapse()
        {
            IsExpanded = false;
            // Details follow expansion only in Expandable mode. In the other modes IsExpanded and
            // the button swap still change, but details visibility does not.
            if (OwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Expandable)
                DetailsVisibility = Visibility.Collapsed;

            UIElement expandButton = (UIElement)GetTemplateChild("ExpandButton");
            // The template has separate expand and collapse buttons, and exactly one of them is
            // visible at a time.
            expandButton.Visibility = !IsExpanded ? Visibility.Visible : Visibility.Collapsed;

            UIElement collapseButton = (UIElement)GetTemplateChild("CollapseButton");
            collapseButton.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Expand()
        {
            IsExpanded = true;
            if (OwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Expandable)
                DetailsVisibility = Visibility.Visible;

            UIElement expandButton = (UIElement)GetTemplateChild("ExpandButton");
            expandButton.Visibility = !IsExpanded ? Visibility.Visible : Visibility.Collapsed;

            UIElement collapseButton = (UIElement)GetTemplateChild("CollapseButton");
            collapseButton.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void Select()
        {
            // The selected brush wins. Without it, the selection state is used only when no plain
            // row brush is set; with a row brush and no selected brush the background is left as
            // it is.
            if (this.OwningGrid.RowSelectedBackground != null)
                this.Background = this.OwningGrid.RowSelectedBackground;
            else if (this.OwningGrid.RowBackground == null)
                this.GoToState("MouseOverSelected");

            if (this.OwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) 
                DetailsVisibility = Visibility.Visible;
        }

        internal void UnSelect()
        {
            // Odd display positions take the alternating brush when one is set, e.g. position 3
            // does and position 4 falls through to the row brush.
            if (this.OwningGrid.AlternatingRowBackground != null && DisplayIndex % 2 == 1)
                this.Background = this.OwningGrid.AlternatingRowBackground;
            else if (this.OwningGrid.RowBackground != null)
                this.Background = this.OwningGrid.RowBackground;
            else
            {
                // A selected or hover brush set earlier gives way to the style's background.
                this.ClearValue(BackgroundProperty);
                this.GoToState("Normal");
            }

            if (this.OwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected)
                DetailsVisibility = Visibility.Collapsed;
        }
        #endregion

        #region | EventHandlers |
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Dragging begins only after a press on this row and only when the grid allows row
            // dragging.
            if (this._mouseDownPoint != null && OwningGrid.AllowRowDragging)
            {
                Point now = e.GetPosition(null);

                // Movement of more than 4 units from the press point separates a drag from a
                // click.
                if (Visual.GetDistance(_mouseDownPoint.Value, now) > 4.0)
                {
                    this._mouseDownPoint = null;

                    DragDrop dd = new DragDrop(this.OwningGrid, now);
                    bool bCustomDrag = false;
                    // Every selected row that GetRow can supply is dragged, not just the row under
                    // the pointer. Each drag visual is the grid's dragging template or a new row,
                    // bound to the same data item.
                    foreach (int iRowIndex in OwningGrid.SelectedIndices)
                    {
                        DataGridRow oRow = OwningGrid.GetRow(iRowIndex);
                        if (oRow != null)
                        {
                            FrameworkElement feDragElement;
                            if (OwningGrid.RowDraggingTemplate != null)
                            {
                                feDragElement = (FrameworkElement)OwningGrid.RowDraggingTemplate.LoadContent();
                                bCustomDrag = true;
                            }
                            else
                            {
                                feDragElement = new DataGridRow(OwningGrid);
                            }
                            feDragElement.DataContext = oRow.DataContext;
                            dd.Add(oRow, feDragElement);
                        }
                    }
                    dd.Show();
                    // The pointer offset is set only when custom drag content is used, after the
                    // drag is shown.
                    if (bCustomDrag)
                    {
                        dd.MouseOffset = new Point(15, 15);
                    }
                    OwningGrid.RaiseDragStarted(dd);
                }
            }
        }
        
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            this._mouseDownPoint = null;

            // A plain click on a row that is part of a multi-selection narrows the selection to
            // that row on release. Doing it here rather than on press lets the press start a drag
            // of the whole selection, since the press handler leaves an already selected row
            // alone.
            if (this.OwningGrid.SelectedIndices.Count > 1 && this.IsSelected)
            {
                Boolean ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                Boolean shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                if (!shift && !ctrl)
                    this.OwningGrid.SelectRow(this);
            }
        }
        
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Rows the grid cannot place, with Index -1, ignore presses entirely.
            if (this.Index < 0)
                return;

            base.OnMouseLeftButtonDown(e);
            // The press point is stored before the double-click test, so a second press can still
            // start a drag.
            this._mouseDownPoint = e.GetPosition(null);

            // A press within 500 ms of the last single click raises a double click and changes no
            // selection. Because the timestamp is not refreshed here, clicks at 0, 300 and 450 ms
            // give one click and two double clicks, while a click at 600 ms counts as a single
            // click again.
            if (DateTime.Now.Subtract(this._lastClicked) < TimeSpan.FromMilliseconds(500))
            {
                this.OwningGrid.RaiseRowDoubleClicked(this);
                return;
            }
            else
            {
                this.OwningGrid.RaiseRowClicked(this);
                this._lastClicked = DateTime.Now;
            }

            Boolean ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            Boolean shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (ctrl)
            {
                // Ctrl toggles this row and adds to the existing selection rather than replacing
                // it.
                if (IsSelected)
                    OwningGrid.UnSelectRow(this);
                else
                    OwningGrid.SelectRow(this, true);
            }
            else if(shift)
            {
                if (this.OwningGrid.SelectedIndices.Count > 0)
                {
                    // The range anchor is the most recently added selected index, resolved to its
                    // row so its panel position can be used.
                    int iLast = OwningGrid.SelectedIndices[OwningGrid.SelectedIndices.Count - 1];

                    DataGridRow oLastSelectedRow = OwningGrid.GetRow(iLast);
                    if (oLastSelectedRow != null && oLastSelectedRow.DisplayIndex >= 0)
                    {
                        // Range selection over display positions is not done while the grid has
                        // groupings.
                        if (this.OwningGrid.Groupings.Count > 0)
                            return;

                        // The range runs over display positions, both ends included, from the last
                        // selected row to this one. For example, last at 7 and this at 3 selects
                        // positions 3 to 7.
                        // In client mode the display rows hold every page, and the panel shows
                        // them from RecordOffset on.
                        int iOffset = this.OwningGrid.RunningMode == DataGridRunningMode.Client ? this.OwningGrid.RecordOffset : 0;
                        for (int i = Math.Min(oLastSelectedRow.DisplayIndex, this.DisplayIndex); i <= Math.Max(oLastSelectedRow.DisplayIndex, this.DisplayIndex); i++)
                        {
                            // With virtualization the panel children are the rows, so the display
                            // position indexes them directly.
                            if (this.OwningGrid.EnableVirtualization)
                            {
                                this.OwningGrid.SelectRow(this.OwningGrid._rows.Children[i] as DataGridRow, true);
                            }
                            else if (OwningGrid._displayRows.Count > i + iOffset)
                            {
                                if(!OwningGrid._displayRows[i + iOffset].IsSelected)
                                    OwningGrid.SelectRow(OwningGrid._displayRows[i + iOffset], true);
                            }
                        }
                    }
                }
            }
            else
            {
                // A plain press selects only this row. An already selected row is left as is, so
                // the release handler can narrow a multi-selection.
                if (!IsSelected)
                    OwningGrid.SelectRow(this);
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this._mouseDownPoint = null;

            // The background goes back to what Render sets: the selected brush on a selected row,
            // else the alternating brush on odd positions, then the row brush, then the style's
            // background with the state, so a hover brush set on enter does not stay.
            if (this.IsSelected && this.OwningGrid.RowSelectedBackground != null)
                this.Background = this.OwningGrid.RowSelectedBackground;
            else if (this.OwningGrid.AlternatingRowBackground != null && DisplayIndex % 2 == 1)
                this.Background = this.OwningGrid.AlternatingRowBackground;
            else if (this.OwningGrid.RowBackground != null)
                this.Background = this.OwningGrid.RowBackground;
            else
            {
                this.ClearValue(BackgroundProperty);
                this.GoToState(this.IsSelected ? "NormalSelected" : "Normal");
            }
        }
        
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (this.IsSelected)
            {
                // A selected row uses the hover-selected brush. Without it, the hover state is
                // used only when no selected brush is set; otherwise the background stays
                // unchanged.
                if (this.OwningGrid.RowHoverSelectedBackground != null)
                    this.Background = this.OwningGrid.RowHoverSelectedBackground;
                else if (this.OwningGrid.RowSelectedBackground == null)
                    this.GoToState("MouseOverSelected");
            }
            else
            {
                // An unselected row uses the hover brush. Without it, the hover state is used only
                // when no plain row brush is set.
                if (this.OwningGrid.RowHoverBackground != null)
                    this.Background = this.OwningGrid.RowHoverBackground;
                else if (this.OwningGrid.RowBackground == null)
                    this.GoToState("MouseOver");
            }
        }

        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Lets the grid route a press through the same selection, click and drag logic as a
            // press on the row itself.
            this.OnMouseLeftButtonDown(e);
        }

        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.OnMouseLeftButtonUp(e);
        }
        #endregion

        #region | Template Event Handles |
        void ExpandCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            Button oButton = (Button)sender;

            // Both template buttons share this handler. The action follows IsExpanded, not which
            // button was clicked.
            if (!IsExpanded)
                Expand();
            else
                Collapse();
        }
        #endregion

        #region | DependencyProperty Handles |
        private static void OnDetailsVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
                DataGridRow row = (DataGridRow)d;
                Visibility visibility = (Visibility)e.NewValue;
                // Each change of DetailsVisibility, from setting the property or from selection,
                // expansion or the constructor, goes through SetDetailsVisibility.
                row.SetDetailsVisibility(visibility);
        }
        #endregion

        #region | Render |
        internal void EnsureCellsLoaded()
        {
            // Cells are created once per row, one for each grid column in Columns order.
            // Cells[oColumn.Index] elsewhere relies on a column's Index matching its position in
            // Columns.
            if (this._cells == null)
            {
                _cells = new DataGridCellCollection(this);
                foreach (DataGridColumn oColumn in OwningGrid.Columns)
                {
                    DataGridCell oCell = new DataGridCell(this, oColumn);
                    if (oColumn is DataGridBoundColumn)
                    {
                        // A null or empty-string item gets cells with only the grid's cell style
                        // and no value or binding.
                        if (DataItem != null && !DataItem.Equals(""))
                        {
                            oCell.Style = oColumn.CellStyle != null ? oColumn.CellStyle : OwningGrid.CellStyle;
                            if (DataItem is System.Collections.IList)
                            {
                                // List items supply values by position, so a column's Index
                                // selects the list element, e.g. column 2 takes item[2].
                                oCell.Value = ((System.Collections.IList)(DataItem))[oColumn.Index];
                            }
                            else
                            {
                                // With virtualization the cell's DataContext is not set here, so
                                // the binding resolves through the context the cell inherits from
                                // the recycled row.
                                if (!OwningGrid.EnableVirtualization)
                                    oCell.DataContext = DataContext;
                                if (((DataGridBoundColumn)oColumn).Binding != null)
                                    oCell.SetBinding(DataGridCell.ValueProperty, ((DataGridBoundColumn)oColumn).Binding);
                            }
                            if (oColumn is DataGridTemplateColumn)
                                oCell.ContentTemplate = ((DataGridTemplateColumn)oColumn).CellTemplate;
                            else if (oColumn is DataGridCheckBoxColumn)
                            {
                                // Check box columns show a CheckBox whose IsChecked uses the
                                // column binding, in addition to the cell's own Value binding.
                                CheckBox oCb = new CheckBox();
                                if (((DataGridBoundColumn)oColumn).Binding != null)
                                    oCb.SetBinding(CheckBox.IsCheckedProperty, ((DataGridBoundColumn)oColumn).Binding);
                                oCell.Content = oCb;
                            }
                        }
                        else
                        {
                            oCell.Style = OwningGrid.CellStyle;
                        }
                    }
                    else
                    {
                        oCell.Style = oColumn.CellStyle != null ? oColumn.CellStyle : OwningGrid.CellStyle;
                    }

                    _cells.Add(oCell);
                }
            }
        }

        internal void GoToState(string sVisualState)
        {
            VisualStateManager.GoToState(this, sVisualState, true);
        }

        internal List<object> GetPreviousData()
        {
            // Returns the snapshot from the last Edit, or null if the row was never edited.
            return this._previousData;
        }

        internal List<object> GetData()
        {
            List<object> lData = new List<object>();
            foreach (DataGridColumn oColumn in this.OwningGrid.Columns)
            {
                // Current cell values in Columns order, the same order as the snapshot, so the two
                // lists can be compared position by position.
                lData.Add(Cells[oColumn.Index].Value);
            }
            return lData;
        }

        internal void RememberData()
        {
            _previousData = new List<object>();
            foreach (DataGridColumn oColumn in this.OwningGrid.Columns)
            {
                _previousData.Add(Cells[oColumn.Index].Value);
            }
        }

        internal void Render()
        {
            // Render needs the template parts, so it does nothing until OnApplyTemplate has found
            // them; OnApplyTemplate then calls it.
            if (_root == null || _cellsPresenter == null)
                return;

            // Background precedence: the selected brush on a selected row, then the alternating
            // brush at odd positions, then the row brush, then the style's background with a
            // visual state.
            if (OwningGrid.RowSelectedBackground != null && this.IsSelected)
                this.Background = OwningGrid.RowSelectedBackground;
            else if (OwningGrid.AlternatingRowBackground != null && DisplayIndex % 2 == 1)
                this.Background = OwningGrid.AlternatingRowBackground;
            else if (OwningGrid.RowBackground != null)
                this.Background = OwningGrid.RowBackground;
            else if (this.OwningGrid.RowBackground == null)
            {
                // A reused row drops a brush set for its earlier record or pointer.
                this.ClearValue(BackgroundProperty);
                if (this.IsSelected)
                    GoToState("NormalSelected");
                else
                    GoToState("Normal");
            }

            Grid oRow = _cellsPresenter;
            // Cells and column definitions are rebuilt on every render, so a change in column
            // order or visibility is picked up.
            oRow.Children.Clear();
            oRow.ColumnDefinitions.Clear();

            if (!_rendered)
            {
                // The indent column and expand buttons are set up only in Expandable mode with a
                // details template. The Click handlers are attached here once, guarded by
                // _rendered, so repeated renders do not attach them again.
                if (OwningGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Expandable && OwningGrid.RowDetailsTemplate != null)
                {
                    _root.ColumnDefinitions[0].Width = OwningGrid.Indent;
                    Button oExpandButton = (Button)GetTemplateChild("ExpandButton");
                    oExpandButton.Click += new RoutedEventHandler(ExpandCollapseButton_Click);
                    oExpandButton.Visibility = !IsExpanded ? Visibility.Visible : Visibility.Collapsed;

                    Button oCollapseButton = (Button)GetTemplateChild("CollapseButton");
                    oCollapseButton.Click += new RoutedEventHandler(ExpandCollapseButton_Click);
                    oCollapseButton.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                }

                oRow.HorizontalAlignment = HorizontalAlignment.Stretch;

                // This applies the visible state that setting the property in the constructor
                // could not apply without a template.
                if (DetailsVisibility == Visibility.Visible && OwningGrid.RowDetailsTemplate != null)
                    SetDetailsVisibility(Visibility.Visible);
            }

            if (!(DataContext is string) || !((string)DataContext == ""))
            {
                // Width is set only for non-empty items and only when positive; otherwise the
                // presenter keeps its layout width.
                if (OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth > 0)
                {
                    _cellsPresenter.Width = OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth;
                }
            }

            if (OwningGrid._displayColumns != null)
            {
                int i = 0;
                // Grid column positions follow display order while cells are looked up by column
                // Index. For example, displayed columns with Index 2 then 0 place cell 2 in grid
                // column 0 and cell 0 in grid column 1.
                foreach (DataGridColumn oColumn in OwningGrid._displayColumns)
                {
                    oRow.ColumnDefinitions.Add(new ColumnDefinition());
                    oRow.ColumnDefinitions[i].Width = oColumn.Width;
                    
                    DataGridCell oCell = this.Cells[oColumn.Index];
                    oRow.Children.Add(oCell);
                    oCell.SetValue(Grid.ColumnProperty, i);
                    
                    i++;
                }
            }

            _rendered = true;
        }

        internal void SetDetailsVisibility(Visibility visibility)
        {
            DataGridRowDetailsPresenter detailsPresenter = (DataGridRowDetailsPresenter)GetTemplateChild("RowDetailsPresenter");

            // Without the template part or a details template nothing changes and no event is
            // raised.
            if (detailsPresenter != null && OwningGrid.RowDetailsTemplate != null)
            {
                if (visibility == Visibility.Collapsed)
                {
                    detailsPresenter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Details content is created from the template only on first show and is then
                    // reused. The details-loaded event fires once per created content, while the
                    // visibility event fires on every call.
                    if (detailsPresenter.Content == null)
                    {
                        FrameworkElement detailsContent = (FrameworkElement)OwningGrid.RowDetailsTemplate.LoadContent();
                        detailsPresenter.Content = detailsContent;
                        detailsContent.DataContext = DataContext;
                        detailsPresenter.MaxWidth = OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth;
                        detailsPresenter.UpdateLayout();
                        OwningGrid.OnRowDetailsLoaded(new DataGridRowDetailsEventArgs(this, detailsPresenter));
                    }

                    detailsPresenter.Visibility = Visibility.Visible;
                }

                OwningGrid.OnRowDetailsVisibilityChanged(new DataGridRowDetailsEventArgs(this, detailsPresenter));
            }
        }

        internal void SetColumnWidth(DataGridColumn oColumn, double width, GridUnitType unitType)
        {
            // The definition is found by the column's DisplayIndex, which matches the order Render
            // added definitions. Render must have run for this column to exist.
            _cellsPresenter.ColumnDefinitions[oColumn.DisplayIndex].Width = new GridLength(width, unitType);
            if (OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth > 0)
            {
                _cellsPresenter.Width = OwningGrid._totalDataWidth - OwningGrid._totalIndentWidth;
            }
            _cellsPresenter.UpdateLayout();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The three template parts are looked up by name; Render relies on the root and the
            // cells presenter being present.
            _root = (Grid)GetTemplateChild("RootElement");
            _cellsPresenter = (DataGridRowCellsPresenter)GetTemplateChild("RowCellsPresenter");
            _detailsPresenter = (DataGridRowDetailsPresenter)GetTemplateChild("RowDetailsPresenter");
            this.Render();
        }
        #endregion
    }
}
