using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// The DataGrid component enables efficient client-side interaction so end-users can avoid server round trip overhead when working with large sets of data.<br/>
    /// <br/>
    /// The DataGrid allows for both client and server data to be loaded into the datagrid with the <see cref="ClientData"/> and <see cref="SoaService"/> properties, respectively. <br/>
    /// DataGrid is highly customizable through the <see cref="ItemTemplate"/> properties and <see cref="ColumnDefinition"/> properties.<br/>
    /// <br/>
    /// It also has built in handling for paging and sorting of data through the built in properties and allows for customization of the paging through the <see cref="PagerTemplate"/> and <see cref="PagerInfoTemplate"/> properties.
    /// Additionally, it has multi-group functionality built in and enables multiple columns to be combined to group to allow for proper organization of data. This can be done through dynamically or statically through the <see cref="Groupings"/> properties.
    /// </summary>
    public partial class DataGrid : Control, IControl, IDisposable, IDropTarget
    {
        #region Custom Methods

        #region Public Methods

        /// <summary>
        /// Scroll however far the horizontal delta and vertical delta has indicated.
        /// </summary>
        /// <param name="horizontalDelta">is the value to scroll horizontal by</param>
        /// <param name="verticalDelta">is the value to scroll vertical by</param>
        public void ScrollBy(double horizontalDelta, double verticalDelta)
        {
            if (_horizontalScrollBar != null && horizontalDelta != 0)
            {
                _horizontalScrollBar.Value += horizontalDelta;
            }

            if (_verticalScrollBar != null && verticalDelta != 0)
            {
                if (VerticalScrollMode == DataGridVerticalScrollMode.Live)
                {
                    // In live mode the vertical scrollbar is measured in pixels, so a delta given
                    // in records is converted. For example, 3 records at a row height of 25 become
                    // 75. In other modes the scrollbar value is a record offset.
                    verticalDelta *= _rowHeight;
                }

                _verticalScrollBar.Value += verticalDelta;
            }
        }

        /// <summary>
        /// Set the scroll vertical scrollbar as given in a specific value
        /// </summary>
        /// <param name="recordOffset">is the value to set the vertical scroller to</param>
        public void ScrollTo(int recordOffset)
        {
            if (_verticalScrollBar != null)
            {
                if (VerticalScrollMode == DataGridVerticalScrollMode.Live)
                {
                    // Live mode uses a pixel scale, so record 10 at a row height of 25 sets the
                    // value to 250. Other modes take the record offset as it is.
                    _verticalScrollBar.Value = recordOffset * _rowHeight;
                }
                else
                {
                    _verticalScrollBar.Value = recordOffset;
                }
            }
        }

        /// <summary>
        /// Set the scroll vertical scrollbar to the given row
        /// </summary>
        /// <param name="row">is the <see cref="DataGridRow"/> that the given row will be "brought" to</param>
        public void ScrollTo(DataGridRow row)
        {
            int recordOffsetValue;

            // Location of the row
            if (EnableVirtualization)
            {
                // With virtualization the rows are recycled, so the row's position is looked up by
                // its data item in the full item list. Without it, each row has its own entry in
                // the display list. If the item is not found, the offset passed on is -1.
                recordOffsetValue = _itemsList.IndexOf(row.DataContext);
            }
            else
            {
                recordOffsetValue = _displayRows.IndexOf(row);
            }

            // Pass it into the ScrollTo
            ScrollTo(recordOffsetValue);
        }

        #endregion

        #region Internal Methods

        internal void SetCurrentCell(DataGridCell oCell)
        {
            if (_focusedCell != oCell)
            {
                _focusedCell = oCell;

                // Handlers are told about the new focused cell before a pending row edit is
                // completed, so they see the change first.
                FocusedCellChanged?.Invoke(this, EventArgs.Empty);

                // Moving focus to a cell in a different row ends the edit of the row being edited.
                // Clearing focus with a null cell leaves that edit open.
                if (EditingRow != null && oCell != null && oCell.OwningRow != EditingRow)
                {
                    EditingRow.EditComplete();
                }
            }
        }

        internal void OpenTextOverflowToolTip(DataGridCell oCell)
        {
            // The tooltip is placed in the inner panel's coordinates, so the panel must exist. The
            // popup child must be a ContentControl because it receives the cell text.
            if (_innerPanel != null && _toolTipPopup != null && _rows != null && _toolTipPopup.Child is ContentControl)
            {
                try
                {
                    // The transform throws when the cell is not in the same visual tree as the
                    // panel, for example if it was recycled or unloaded. In that case the tooltip
                    // is simply not shown.
                    var transform = oCell.TransformToVisual(_innerPanel);
                    var position = transform.Transform(new Point(0, 0));

                    _toolTipPopup.VerticalOffset = position.Y;
                    _toolTipPopup.HorizontalOffset = position.X;
                    ((ContentControl)_toolTipPopup.Child).Content = oCell.Text;
                    // The tag records which cell the open tooltip belongs to.
                    _toolTipPopup.Tag = oCell;
                    _toolTipPopup.IsOpen = true;
                }
                catch
                {
                }
            }
        }

        internal void CloseTextOverflowToolTip()
        {
            if (_toolTipPopup != null)
            {
                _toolTipPopup.IsOpen = false;
            }
        }

        internal void ToggleGroupExpand(DataGridGroup oGroup)
        {
            // The expanded state is flipped before any rendering or request. Every branch below,
            // and the event raised at the end, reads the new state.
            oGroup.IsExpanded = !oGroup.IsExpanded;

            if (RunningMode == DataGridRunningMode.Client)
            {
                if (GroupingMode == DataGridGroupingMode.ConstantRows)
                {
                    // In constant-row mode the page holds a fixed number of visual rows, so
                    // toggling one group shifts every row after it. The group index is rebuilt
                    // before the full render so that the render sees the new positions.
                    IndexClientGroups();
                    Render();
                }
                else if (GroupingMode == DataGridGroupingMode.ConstantRecords)
                {
                    oGroup.Render();
                }
                else if (GroupingMode == DataGridGroupingMode.ConstantGroups)
                {
                    oGroup.Render();
                }
            }
            else if (RunningMode == DataGridRunningMode.Callback)
            {
                if (oGroup.IsExpanded)
                {
                    // With pre-expanded groups in a constant-row or constant-record mode, the
                    // server returns group contents as part of the page. Expanding therefore
                    // re-requests the whole page after removing the group from the collapsed set,
                    // instead of fetching only this group.
                    if (PreExpandGroups && (GroupingMode == DataGridGroupingMode.ConstantRows || GroupingMode == DataGridGroupingMode.ConstantRecords))
                    {
                        _collapsedGroups.Remove(oGroup);
                        RequestData();
                    }
                    else if (oGroup.RowIndices.Count == 0 && oGroup.Groups.Count == 0)
                    {
                        RequestGroupData(oGroup);
                    }
                    else
                    {
                        // A group access index means the layout is flat and indexed across all
                        // groups, so it must be rebuilt and the whole grid redrawn. Without the
                        // index, redrawing only the toggled group is enough.
                        if (_groupAccessIndex != null)
                        {
                            IndexClientGroups();
                            Render();
                        }
                        else
                        {
                            oGroup.Render();
                        }
                    }
                }
                else
                {
                    if (_groupAccessIndex != null)
                    {
                        IndexClientGroups();
                        Render();
                    }
                    else
                    {
                        oGroup.Render();
                    }

                    if (PreExpandGroups)
                    {
                        if (GroupingMode == DataGridGroupingMode.ConstantRows || GroupingMode == DataGridGroupingMode.ConstantRecords)
                        {
                            // We're dealing with groups that have been previously loaded and we're trying to collapse those groups.
                            // We've already pre-loaded the data in the group when we expanded it so we don't want to go to the server, we want to remove it from the view.
                            // Just need to set the render index and the preceding value.
                            if (_rows.Children.IndexOf(oGroup) >= 0)
                            {
                                // Collapsing a pre-expanded group in a constant-row or
                                // constant-record mode removes its rows from the view through a
                                // new server request, not through a local re-render. The group's
                                // absolute position is the page offset plus its index among the
                                // rendered children. A group that is no longer among them keeps
                                // its previous render index.
                                oGroup._renderIndex = RecordOffset + _rows.Children.IndexOf(oGroup);
                            }

                            // Only a group with a sibling before it gets a preceding value. This
                            // code casts that sibling to DataGridGroup, so the child just above
                            // the group must be a group, not a data row.
                            if (_rows.Children.IndexOf(oGroup) > 0)
                            {
                                oGroup._precedingGroupValue = ((DataGridGroup)_rows.Children[_rows.Children.IndexOf(oGroup) - 1]).Value;
                            }

                            // The collapsed group is remembered before the request goes out. When
                            // it is expanded again with pre-expanded groups, it is removed from
                            // this set before data is requested again.
                            _collapsedGroups.Add(oGroup);
                            RequestData();

                        }
                    }
                }
            }

            // The event follows the final state even when data is still loading from the server.
            // It fires before that data arrives.
            if (oGroup.IsExpanded)
            {
                GroupExpanded?.Invoke(this, new DataGridGroupEventArgs(oGroup));
            }
            else
            {
                GroupCollapsed?.Invoke(this, new DataGridGroupEventArgs(oGroup));
            }
        }

        /// <summary>
        /// Handle the toggle of what will be shown in the header, whether if it is the binded grouped data or the grouped headercontent if headercontent is not null.
        /// </summary>
        internal void UpdateHeaderInfo()
        {
            // Going to be the group drop area - the column header's user defined appearance
            if (GetTemplateChild("DataGridHeader") is Panel templateHeader)
            {
                if (Groupings.Count > 0)
                {
                    //Note: If there are header elements for the ungrouped message, those elements also need to get cleared off
                    templateHeader.Children.Clear();

                    // Content that is a UIElement is inserted directly. Any other non-null value
                    // is shown as its text, and a null value falls back to the default prefix.
                    if (GroupedHeaderPrefixContent != null && GroupedHeaderPrefixContent is UIElement)
                        templateHeader.Children.Add((UIElement)GroupedHeaderPrefixContent);
                    else
                    {
                        var optionalHeader = new TextBlock();
                        optionalHeader.VerticalAlignment = VerticalAlignment.Center;
                        optionalHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                        optionalHeader.Text = (GroupedHeaderPrefixContent == null ? "Grouped by: " : GroupedHeaderPrefixContent.ToString());
                        templateHeader.Children.Add(optionalHeader);
                    }

                    var addSeparator = false;
                    foreach (var item in Groupings)
                    {
                        // Separators go only between group boxes, never before the first one or
                        // after the last.
                        if (addSeparator)
                        {
                            var groupBoxSeparator = new DataGridGroupBoxSeparator(this);
                            templateHeader.Children.Add(groupBoxSeparator);
                        }

                        var groupBox = new DataGridGroupBox(item.Column);
                        groupBox.DataContext = item.Column;
                        groupBox.Direction = item.Direction;
                        templateHeader.Children.Add(groupBox);
                        addSeparator = true;
                    }
                }
                else if (AllowGrouping)
                {
                    // clear currently existing group column headers
                    if (templateHeader.Children.Count != 1 || !(templateHeader.Children[0] is TextBlock))
                    {
                        templateHeader.Children.Clear();

                        if (UnGroupedHeaderContent != null && UnGroupedHeaderContent is UIElement)
                            templateHeader.Children.Add((UIElement)UnGroupedHeaderContent);
                        else
                        {
                            var defaultHeader = new TextBlock();
                            defaultHeader.VerticalAlignment = VerticalAlignment.Center;
                            defaultHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                            defaultHeader.Text = (UnGroupedHeaderContent == null ? "Drag a column here to group by it." : UnGroupedHeaderContent.ToString());
                            templateHeader.Children.Add(defaultHeader);
                        }
                    }
                }
                else
                {
                    // The empty header is replaced only when it is not already the sole child.
                    // This avoids detaching and re-adding the same element.
                    if (EmptyHeaderContent != null && (templateHeader.Children.Count != 1 || templateHeader.Children[0] != EmptyHeaderContent))
                    {
                        templateHeader.Children.Clear();
                        if (EmptyHeaderContent is FrameworkElement)
                        {
                            templateHeader.Children.Add(EmptyHeaderContent as FrameworkElement);
                        }
                        else
                        {
                            templateHeader.Children.Add(new TextBlock
                            {
                                Text = EmptyHeaderContent.ToString()
                            });
                        }
                    }
                    else if (EmptyHeaderContent == null)
                    {
                        templateHeader.Children.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Handle the showing of the paging information in the footer.
        /// </summary>
        internal void UpdateFooterInfo()
        {
            // Shows the paging information that is taken from PagerInfoTemplate in the template of DataGrid.xaml
            if (GetTemplateChild("FooterInfo") is ContentPresenter footerInfo && PagerInfoTemplate != null)
            {
                //Need to wrap in ContentPresenter so we can use databinding and get cleaner XAML for the resulting element
                if (footerInfo.ContentTemplate == null)
                {
                    footerInfo.ContentTemplate = PagerInfoTemplate;
                }
                footerInfo.Content = new DataGridPositionDataContext(this);
            }

            // Shows the percentage/position of the slider of what page the scroll is displaying, this can be clicked and dragged to jump to a certain page.
            if (_slider != null)
            {
                if (_slider.Value != CurrentPageIndex)
                {
                    _slider.Value = CurrentPageIndex;
                }

                // Page indices start at 0, so the last index is the page count minus 1. With 0
                // pages the maximum becomes -1.
                _slider.Maximum = PageCount - 1;
            }
        }

        internal void UpdateScrollerPopup(ScrollBar verticalScrollBar)
        {
            // Don't do anything if the scrollerpopuptemplate hasn't been set
            if (ScrollerPopupTemplate != null && _scrollerPopup != null)
            {
                var oContext = new DataGridPositionDataContext(this);

                if (EnableVirtualization)
                {
                    // The scrollbar value is used directly as a record index, with the fraction
                    // truncated. The bound check keeps it within the list.
                    if (_itemsList.Count > _verticalScrollBar.Value)
                    {
                        oContext.DataItem = _itemsList[(int)_verticalScrollBar.Value];
                    }
                }
                else
                {
                    if (_displayRows.Count > _verticalScrollBar.Value)
                    {
                        oContext.DataItem = _displayRows[(int)_verticalScrollBar.Value].DataItem;
                    }
                }

                var outerNode = (FrameworkElement)ScrollerPopupTemplate.LoadContent();
                outerNode.DataContext = oContext;
                _scrollerPopup.Child = outerNode;
                outerNode.UpdateLayout();

                //Since the data is updated dynamically, we need to keep resetting the width of the popup
                //Without setting the width manually, the horizontal offset could calculate with an incorrect value
                _scrollerPopup.Width = outerNode.DesiredSize.Width;

                // The popup is placed 20 pixels below the anchor and to its left by its own
                // measured width plus 20, so it sits beside the scrollbar.
                _scrollerPopup.VerticalOffset = 20;
                _scrollerPopup.HorizontalOffset = -_scrollerPopup.Width - 20;
            }
        }

        #endregion

        #endregion

        #region Custom Events

        /// <summary>
        /// Fired before a column is added to the DataGrid when auto-generation of Columns is active. Set the "cancel" event argument property to true to cancel the event and not have the auto-generated column created.
        /// </summary>
        public event EventHandler<DataGridColumnAutoGeneratedCancelEventArgs> BeforeColumnAutoGenerated;

        /// <summary>
        /// Fires before the grouping is changed and lets the handler cancel it if desired.
        /// </summary>
        public event EventHandler<DataGridGroupingChangedCancelEventArgs> BeforeGroupingChanged;

        /// <summary>
        /// Occurs before a DataGridRow is loaded. Set the "cancel" event argument property to true in an event handler to cancel the event and not load the row.
        /// </summary>
        public event EventHandler<DataGridRowCancelEventArgs> BeforeRowLoaded;

        /// <summary>
        /// Occurs before a SOA service request is sent after data is required to complete a user action.
        /// </summary>
        public event EventHandler<DataGridSoaRequestCancelEventArgs> BeforeSoaRequestSent;

        /// <summary>
        /// Fires just after a SOA service has returned but before the response is deserialized. Set the "cancel" event argument property to true in an event handler to cancel the event.
        /// </summary>
        public event EventHandler<DataGridSoaResponseCancelEventArgs> BeforeSoaResponseProcessed;

        /// <summary>
        /// Fires before the sorting (including indexing) is changed and lets the handler cancel it if desired.
        /// </summary>
        public event EventHandler<DataGridSortingChangedCancelEventArgs> BeforeSortingChanged;

        /// <summary>
        /// This event is raised when the DataGrid enters edit mode for a cell.
        /// </summary>
        public event EventHandler<DataGridCellEventArgs> CellEditBegin;

        /// <summary>
        /// This event is raised when the DataGrid exits edit mode for a cell.
        /// </summary>
        public event EventHandler<DataGridCellEventArgs> CellEditEnd;

        /// <summary>
        /// Fires after a column is resized.
        /// </summary>
        public event EventHandler<DataGridColumnEventArgs> ColumnResized;

        /// <summary>
        /// Fires after a column has been reordered.
        /// </summary>
        public event EventHandler<DataGridColumnEventArgs> ColumnReordered;

        /// <summary>
        /// Fires when a drag operation starts.
        /// </summary>
        public event EventHandler<DragEventArgs> DragStarted;

        /// <summary>
        /// Fires after the filter has been applied/removed.
        /// </summary>
        public event EventHandler<DataGridFilterChangedEventArgs> FilterChanged;

        /// <summary>
        /// This event is raised when the current cell has changed.
        /// </summary>
        public event EventHandler<EventArgs> FocusedCellChanged;

        /// <summary>
        /// Raised when a group becomes collapsed.
        /// </summary>
        public event EventHandler<DataGridGroupEventArgs> GroupCollapsed;

        /// <summary>
        /// Raised when a group becomes expanded.
        /// </summary>
        public event EventHandler<DataGridGroupEventArgs> GroupExpanded;

        #endregion
    }
}
