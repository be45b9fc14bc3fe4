/*
 * Draws one column's header and turns pointer input on it into grid actions. A ManipulationManager
 * passes taps, drags and hover events to the handlers. A tap sorts the column, selects columns, or
 * selects everything from the selector column. A drag that starts near the right edge resizes the
 * column; any other drag moves a visual that can group the column over the grid header, reorder it
 * onto another column's header, or report a drop on a named element. Sort and selection state are
 * mirrored from the column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Input;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.DataGrids {
    public class GridViewColumnHeader : ContentControl, IDisposable {
        internal FrameworkElement _draggingObject;
        internal bool _resizing;
        /// <summary>
        /// Works with the absolute threshold to define the resize grip at the right edge;
        /// ManipulationStarted shows how the two are combined.
        /// </summary>
        private static double resizingThresholdRelative = 0.1;
        private static double resizingThresholdAbsolute = 7;
        /// <summary>
        /// Static, so every header instance shares it. It records whether the group drop hint is
        /// shown, so the hint is toggled only when the pointer crosses the grid header's boundary.
        /// </summary>
        internal static bool _groupOnDrop = false;

        #region Constructor
        public GridViewColumnHeader() {
            DefaultStyleKey = typeof(GridViewColumnHeader);
        }

        public GridViewColumnHeader(GridView oGridView, GridViewColumn oColumn) {
            DefaultStyleKey = typeof(GridViewColumnHeader);
            OwningGrid = oGridView;
            OwningColumn = oColumn;

            // The grid's ColumnHeaderStyle is applied directly only to headers with no column.
            // Column headers receive it through the column's HeaderStyle fallback instead.
            if (OwningGrid != null && OwningGrid.ColumnHeaderStyle != null && OwningColumn == null) {
                Style = OwningGrid.ColumnHeaderStyle;
            }

            if (OwningColumn != null) {
                HorizontalContentAlignment = OwningColumn.HeaderHorizontalAlignment;
                VerticalContentAlignment = VerticalAlignment.Center;

                // Registers this control as the column's live header, so later changes to the
                // column's header content, template, sort state and selection reach it.
                OwningColumn._header = this;

                if (OwningColumn.HeaderStyle != null) {
                    Style = OwningColumn.HeaderStyle;
                }

                // Pointer handling is attached only to headers bound to a column; a header without
                // a column gets no tap, drag or hover behavior.
                if (!ManipulationManager.IsManaged(this)) {
                    ManipulationManager mm = new ManipulationManager(this);
                    mm.PointerEntered += ManipulationManager_PointerEntered;
                    mm.PointerExited += ManipulationManager_PointerExited;
                    mm.ManipulationStarted += ManipulationManager_ManipulationStarted;
                    mm.ManipulationDelta += ManipulationManager_ManipulationDelta;
                    mm.ManipulationCompleted += ManipulationManager_ManipulationCompleted;
                    mm.Tapped += ManipulationManager_Tapped;
                }
            }
        }
        #endregion

        #region Public Properties

        internal GridViewColumn OwningColumn { get; set; }
        internal GridView OwningGrid { get; set; }
        public bool SelectedState {
            get { return _selectedState; }
            set {
                _selectedState = value;
                // Switches between the template's Selected and Normal visual states; the hover
                // handlers leave these alone while the header is selected.
                if (value) {
                    VisualStateManager.GoToState(this, "Selected", true);
                }
                else {
                    VisualStateManager.GoToState(this, "Normal", true);
                }
            }
        }
        private bool _selectedState;

        public SortDirection? SortState {
            get { return _sortState; }
            set {
                _sortState = value;
                // The arrow parts exist only after a template is applied, so before that only the
                // field changes. OnApplyTemplate copies the column's sort state again to show the
                // arrows. A null state hides both arrows.
                if (GetTemplateChild("AscendingArrow") is UIElement uiEAscending) {
                    uiEAscending.Visibility = _sortState == SortDirection.Ascending ? Visibility.Visible : Visibility.Collapsed;
                }
                if (GetTemplateChild("DescendingArrow") is UIElement uiEDescending) {
                    uiEDescending.Visibility = _sortState == SortDirection.Descending ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private SortDirection? _sortState;

        #endregion

        #region Manipulation Manager handlers

        private void ManipulationManager_Tapped(object sender, TappedEventArgs e) {
            // In SpreadSheet mode, tapping the selector column's header selects every item in
            // _itemsList and every selectable displayed column. Each collection is refilled
            // between BeginUpdate and EndUpdate.
            if (OwningColumn is GridViewSelectorColumn) {
                if (OwningGrid.SelectionMode == GridViewSelectionMode.SpreadSheet) {
                    OwningGrid.SelectedItems.BeginUpdate();
                    OwningGrid.SelectedItems.Clear();
                    OwningGrid.SelectedItems.AddRange(OwningGrid._itemsList);
                    OwningGrid.SelectedItems.EndUpdate();

                    OwningGrid.SelectedColumns.BeginUpdate();
                    OwningGrid.SelectedColumns.Clear();
                    foreach (GridViewColumn col in OwningGrid._displayColumns) {
                        if (col.IsSelectable) {
                            OwningGrid.SelectedColumns.Add(col);
                        }
                    }
                    OwningGrid.SelectedColumns.EndUpdate();
                }
            }
            else if (OwningColumn is GridViewExpanderColumn) {
            }
            else {
                // Sorting needs the column to allow it and the grid to have no groupings;
                // otherwise the tap falls through to column selection.
                if (OwningColumn.AllowSorting && OwningGrid.Groupings.Count == 0) {
                    bool bAdditive = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

                    // If the grid is sorted by this column alone, the tap flips its direction. In
                    // every other case, including when this column is one of several sort keys,
                    // sorting starts at DefaultSortDirection. Example: when sorted ascending by
                    // this column only, a tap sorts descending. Holding Ctrl passes additive to
                    // SortBy.
                    SortDirection iNewSort = OwningColumn.DefaultSortDirection;
                    if (OwningGrid.Sortings.Count == 1 && OwningGrid.Sortings[0].Column == OwningColumn) {
                        iNewSort = OwningGrid.Sortings[0].Direction == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
                    }
                    OwningGrid.SortBy(OwningColumn, iNewSort, bAdditive);
                }
                else {
                    if (OwningGrid.SelectionMode == GridViewSelectionMode.SpreadSheet) {
                        bool additive = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control ;
                        // With Ctrl held, the tap toggles this column in or out of the selected
                        // set. Without Ctrl, it clears the selected items and columns first, then
                        // selects only this column if it is selectable.
                        if (additive) {
                            // Remove previously selected columns
                            if (OwningGrid.SelectedColumns.Contains(OwningColumn)) {
                                OwningGrid.SelectedColumns.Remove(OwningColumn);
                            }
                            else {
                                if (OwningColumn.IsSelectable) {
                                    OwningGrid.SelectedColumns.Add(OwningColumn);
                                }
                            }
                        }
                        else {
                            OwningGrid.SelectedItems.Clear();
                            OwningGrid.SelectedColumns.Clear();

                            if (OwningColumn.IsSelectable) {
                                OwningGrid.SelectedColumns.Add(OwningColumn);
                            }
                        }
                    }
                }
            }

        }

        private void ManipulationManager_ManipulationCompleted(object sender, ComponentArt.Win.DataVisualization.Input.ManipulationCompletedEventArgs e) {
            (sender as ManipulationManager).ReleasePointer();

            // Only a drag that produced a drag visual leads to grouping, reordering or drop
            // reporting. A resize or a plain tap ends here after the pointer is released.
            if (_draggingObject != null) {
                OwningColumn.DestroyDragElement();
                _draggingObject = null;

                // Grouping takes precedence: when the group drop hint is visible, the column is
                // grouped in its default direction and no reordering is attempted.
                if (OwningGrid.HeaderDropIsVisible()) {
                    OwningGrid.HeaderDropHide();
                    OwningGrid.GroupBy(OwningColumn, OwningColumn.DefaultSortDirection);
                }
                else {
                    GridViewColumn targetColumn = OwningGrid.ColumnDropWhichIsVisible();
                    // Dropping the column on its own header is ignored; otherwise the column moves
                    // to the target's current display index.
                    if (targetColumn != null && targetColumn != OwningColumn) {
                        OwningGrid.MoveColumn(OwningColumn, targetColumn.DisplayIndex);
                    }
                    OwningGrid.ColumnDropHide();
                }

                // ColumnDropTargets is a comma-separated list of element names, split without
                // trimming. The elements under the drop point are searched from the root visual,
                // and only the first whose name is in the list raises ColumnDroppedOnTarget. This
                // check also runs after a grouping or reordering drop.
                if (OwningGrid.AllowColumnDragging && !String.IsNullOrEmpty(OwningGrid.ColumnDropTargets)) {
                    List<string> dropTargetNames = new List<string>(OwningGrid.ColumnDropTargets.Split(new char[] { ',' }));

                    foreach (var elem in Utils.Visual.FindElementsInHostCoordinates<FrameworkElement>(TranslatePoint(e.Position, Utils.Visual.RootVisual(OwningGrid)), Utils.Visual.RootVisual(OwningGrid))) {
                        if (elem != null && !string.IsNullOrEmpty(elem.Name)
                            && dropTargetNames.Contains(elem.Name)) {

                            OwningGrid.RaiseColumnDroppedOnTarget(new GridViewColumnDropEventArgs(OwningColumn, elem.Name));
                            break;
                        }
                    }
                }

            }
            
        }

        private void ManipulationManager_ManipulationDelta(object sender, ComponentArt.Win.DataVisualization.Input.ManipulationDeltaEventArgs e) {
            if (_resizing) {
                // During a resize, the width becomes the pointer's X offset from the header's left
                // edge in pixels; for example, a pointer 150 pixels right of that edge gives a
                // width of 150. Positions at or left of the edge are ignored, so the width never
                // drops to zero or below.
                if (e.Position.X > 0) {
                    OwningColumn.OwningGrid.SetColumnWidth(OwningColumn, e.Position.X, GridUnitType.Pixel);
                }
            }
            else {
                if (this.OwningColumn.AllowGrouping || this.OwningColumn.OwningGrid.AllowColumnReordering) {
                    // The drag visual is created lazily on the first move, and only when grouping
                    // or reordering is allowed. If CreateDragElement returns null, creation is
                    // tried again on every move.
                    if (_draggingObject == null) {
                        _draggingObject = OwningColumn.CreateDragElement();
                    }
                }

                if (_draggingObject != null) {
                    // move dragging object.
                    Point draggingObjectPosition = this.TransformToVisual(OwningGrid._popupCanvas).Transform(e.Position);

                    Canvas.SetTop(_draggingObject, draggingObjectPosition.Y - (_draggingObject.ActualHeight / 2));
                    Canvas.SetLeft(_draggingObject, draggingObjectPosition.X - (_draggingObject.ActualWidth / 2));

                    if (OwningColumn.AllowGrouping) {
                        bool bOverHeader = IsOverGridViewHeader(e.Position);
                        // The grid header hint is shown or hidden only when the over-header result
                        // changes, which is tracked in the shared _groupOnDrop flag.
                        if (bOverHeader != _groupOnDrop) {

                            _groupOnDrop = bOverHeader;
                            if (_groupOnDrop) {
                                OwningGrid.HeaderDropShow();
                            }
                            else {
                                // hide visual hint
                                OwningGrid.HeaderDropHide();
                            }
                        }
                    }

                    if (this.OwningGrid.AllowColumnReordering) {
                        GridViewColumnHeader target = IsOverGridViewColumnHeader(e.Position);
                        if (target != null) {
                            GridViewColumn targetColumn = target.OwningColumn;
                            // Frozen columns are not offered as reorder targets: when the pointer
                            // is over one, the hint is hidden.
                            if (!OwningGrid.FrozenColumns.Contains(targetColumn)) {
                                OwningGrid.ColumnDropShow(targetColumn);
                            }
                            else {
                                OwningGrid.ColumnDropHide();
                            }
                        }
                        else {
                            OwningGrid.ColumnDropHide();
                        }
                    }
                }
            }
                

        }

        private void ManipulationManager_ManipulationStarted(object sender, ComponentArt.Win.DataVisualization.Input.ManipulationStartedEventArgs e) {
            // Take over pointer capture
            (sender as ManipulationManager).CapturePointer();

            // Determine if the manipulation is a resize and record it
            _resizing = OwningColumn.AllowResizing && e.Position.X > Math.Min(ActualWidth * (1 - resizingThresholdRelative), ActualWidth - resizingThresholdAbsolute);
        }

        private void ManipulationManager_PointerExited(object sender, PointerEventArgs e) {
            // A selected header keeps its Selected visual state while the pointer enters or leaves
            // it.
            if (!SelectedState) {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }

        private void ManipulationManager_PointerEntered(object sender, PointerEventArgs e) {
            if (!SelectedState) {
                VisualStateManager.GoToState(this, "MouseOver", true);
            }
        }

        #endregion

        #region overrides

        public override void OnApplyTemplate() {
            // For the selector column, only the SelectAll part's visibility is set, and it is
            // shown in SpreadSheet mode. Its sort and selection state are not synced.
            if (OwningColumn is GridViewSelectorColumn) {
                if (GetTemplateChild("SelectAll") is FrameworkElement feSelectAll) {
                    if (OwningGrid.SelectionMode == GridViewSelectionMode.SpreadSheet) {
                        feSelectAll.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (OwningColumn != null) {
                // The template parts now exist, so the sort arrows and the selected state are
                // applied from the column.
                SortState = OwningColumn.SortState;
                SelectedState = OwningColumn.IsSelected;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose() {
        }

        #endregion

        #region private methods

        private bool IsOverGridViewHeader(Point p) {
            Point pp = TransformToVisual(OwningGrid._header).Transform(p);
            // The bounds are strict, so a point exactly on the grid header's edge does not count
            // as over it.
            if (pp.X > 0 && pp.X < OwningGrid._header.ActualWidth && pp.Y > 0 && pp.Y < OwningGrid._header.ActualHeight) {
                return true;
            }

            return false;
        }

        private GridViewColumnHeader IsOverGridViewColumnHeader(Point p) {
            // Returns the first displayed column header that contains the point, which may be this
            // header itself. Columns whose header has not been created are skipped.
            foreach (GridViewColumn col in OwningGrid._displayColumns) {
                if (col._header != null) {
                    Point pp = TransformToVisual(col._header).Transform(p);
                    if (pp.X > 0 && pp.X < col._header.ActualWidth && pp.Y > 0 && pp.Y < col._header.ActualHeight) {
                        return col._header;
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
