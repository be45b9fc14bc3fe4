using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using ComponentArt.SOA.UI;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Data
{
  public partial class DataGrid : Control, IControl, IDisposable, IDropTarget
  {
    #region Public methods

    /// <summary>
    /// The key down handler for the data grid
    /// </summary>
    /// <param name="e"></param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (e.Handled)
      {
        return;
      }
      // The default start is the first record of the current page, used when there is no focused
      // cell or selection. With PageSize 20 on page 3 (index 2) it is 40.
      int index = PageSize * CurrentPageIndex;

      // While a row is being edited, all keys go to the editor. Only Escape is handled here, to
      // cancel the edit, and nothing navigates.
      if (EditingRow != null)
      {
        if (e.Key == Key.Escape)
        {
          EditingRow.EditCancel();
        }
        return;
      }

      if (_focusedCell != null)
      {
        // The row's place in the panel counts from the first record shown.
        index = _focusedCell.OwningRow.DisplayIndex + RecordOffset;
      }
      else if (SelectedIndices.Count > 0)
      {
        // In client mode SelectedIndices refer to _loadedRows, which are translated to a position
        // in the sorted or filtered _displayRows. An out-of-range selection keeps the page-start
        // default. In server mode the selected index is used as is.
        if (RunningMode == DataGridRunningMode.Client)
        {
          if (_loadedRows.Count > SelectedIndices[0])
          {
            // IndexOf returns -1 if the selected row is not currently displayed, for example when
            // it is filtered out. Down then moves to 0.
            index = _displayRows.IndexOf(_loadedRows[SelectedIndices[0]]);
          }
        }
        else if (RunningMode == DataGridRunningMode.Callback)
        {
          index = SelectedIndices[0];
        }
      }

      switch (e.Key)
      {
        case Key.Home:
          //Navigate to top of grid
          KeyboardNavigateTo(0);
          break;

        case Key.Down:
          // Clamp to the last record. With RecordCount 0 the target becomes -1.
          KeyboardNavigateTo(Math.Min(index + 1, RecordCount - 1));
          break;

        case Key.Up:
          KeyboardNavigateTo(Math.Max(index-1, 0));
          break;

        case Key.PageDown:
          // PageDown moves a full page but never past the last record. For example, index 95,
          // PageSize 20 and RecordCount 100 give 99.
          KeyboardNavigateTo(Math.Min(index + PageSize, RecordCount - 1));
          break;

        case Key.PageUp:
          KeyboardNavigateTo(Math.Max(index - PageSize, 0));
          break;

        case Key.Space:
        case Key.Enter:
          // Space and Enter re-navigate to the current index, which selects or activates it
          // without moving.
          KeyboardNavigateTo(index);
          break;

        case Key.End:
          KeyboardNavigateTo(RecordCount - 1);
          break;

        default:
          // Unhandled keys return without marking the event handled, so they keep bubbling.
          return;
      }
      e.Handled = true;
    }

    /// <summary>
    /// Processes any response objects coming in from a server. It will detect the object type and decide what to do
    /// with it, then it will send it to the proper internal sub-method to being the process of updating the presentation.
    /// </summary>
    /// <param name="response">The response object from the server. May be null.</param>
    public void ProcessSoaResponse(object response)
    {
      // This serves as the main method for processing initial and subsequent responses. This can access the DataGrid's
      // columns via the DataGrid's columns property, since they will not have changed at this point (outside of binding
      // updates for obvious reasons.

      if (response != null && response is SoaDataGridResponse)
      {
        // Only SoaDataGridResponse instances get here; any other object, or null, is ignored
        // without raising the cancel event. A handler can set Cancel to drop the response before
        // any grid state changes, including SoaResponseTag.
        if (BeforeSoaResponseProcessed != null)
        {
          var args = new DataGridSoaResponseCancelEventArgs(response as SoaDataGridResponse);
          BeforeSoaResponseProcessed(this, args);
          if (args.Cancel)
          {
            return; // They don't want us to process this response, so exit gracefully
          }
        }
        // Assume typing based on the SOA object.
        SoaResponseTag = (response as SoaDataGridResponse).Tag;

        // Dispatch compares the runtime type's full name as a string, so a derived response type
        // with a different name matches no branch and is silently ignored.
        if (response.GetType().FullName == "ComponentArt.SOA.UI.SoaDataGridGroupResponse")
        {
          #region Grouping Response

          ComponentArt.SOA.UI.SoaDataGridGroupResponse gres = (ComponentArt.SOA.UI.SoaDataGridGroupResponse)response;
          // Responses are matched to requests by peeking the head of _objectsWaitingForResponse. A
          // group at the head means this reply fills that group's subgroups; otherwise it is a
          // top-level group page. If replies arrive out of order, the wrong waiting object would
          // be dequeued.
          if (_objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is DataGridGroup)
          {
            DataGridGroup grp = (DataGridGroup)_objectsWaitingForResponse.Dequeue();
            // Remove the subgroups and reset the clean counter
            grp.Groups.Clear();
            // Clear the old subgroups before rebuilding, so that a repeated expand does not
            // duplicate children.
            grp.Clean();
            foreach (SoaDataGridGroup g in gres.Groups)
            {
              // Subgroups take the grouping column one level deeper than the parent. This assumes
              // Groupings has at least Depth + 2 entries; otherwise the indexer throws.
              DataGridGroup newGroup = new DataGridGroup(this, grp, Groupings[grp.Depth + 1].Column, g.GroupValue);
              if (g.Items != null && g.Items.Count > 0)
              {
                LoadRows((IEnumerable)g.Items, newGroup);
              }

              // Set this after loading rows since doing so resets the flag
              newGroup.IsExpanded = g.IsExpanded;
              grp.Groups.Add(newGroup); // Add the new group to the parent
            }
            if (grp.IsExpanded)
            {
              // When a group access index exists, expanding one group shifts every later page
              // boundary, so the whole grid is reindexed and rendered. Without an index, only this
              // group needs repainting.
              if (_groupAccessIndex != null && _groupAccessIndex.Count > 0)
              {
                // Reindex client groups
                IndexClientGroups();
                Render();
                UpdateFooterInfo();
              }
              else
              {
                // Just re-render this particular group
                grp.Render();
              }
            }
          }
          else
          {
            // A queued int is the slot in _loadedGroups where this page of groups starts, for
            // example 20 when the third page of 10 groups is requested. With no int at the head,
            // filling starts at 0.
            int i = _objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is int ?
              (int)_objectsWaitingForResponse.Dequeue() : 0;
            // Pad with nulls up to the total GroupCount so that _loadedGroups[i] can be assigned
            // out of order. With GroupCount 50 and an empty list, 50 null slots are added and
            // unloaded pages stay null.
            while (_loadedGroups.Count < gres.GroupCount)
            {
              _loadedGroups.Add(null);
            }
            foreach (SoaDataGridGroup g in gres.Groups)
            {
              DataGridGroup newGroup = new DataGridGroup(this, null, Groupings[0].Column, g.GroupValue);
              if (g.Items != null && g.Items.Count > 0)
              {
                LoadRows((IEnumerable)g.Items, newGroup);
              }
              newGroup.IsExpanded = g.IsExpanded;
              _loadedGroups[i] = newGroup;
              i++;
            }
            // In ConstantGroups mode each group counts as one record for paging. In ConstantRows mode
            // paging is by rows, so group boundaries must be reindexed instead.
            if (GroupingMode == DataGridGroupingMode.ConstantGroups)
            {
              RecordCount = gres.GroupCount;
            }
            else if (GroupingMode == DataGridGroupingMode.ConstantRows)
            {
              IndexClientGroups();
            }
            Render();
            UpdateFooterInfo();
          } 

          #endregion
        }
        else if (response.GetType().FullName == "ComponentArt.SOA.UI.SoaDataGridSelectResponse")
        {
          #region SELECT Response

          ComponentArt.SOA.UI.SoaDataGridSelectResponse req = (ComponentArt.SOA.UI.SoaDataGridSelectResponse)response;
          // A group at the head of the queue means this select reply holds the rows of one
          // expanded group, not a page of top-level rows.
          if (_objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is DataGridGroup)
          {
            // Expanding a group
            DataGridGroup grp = (DataGridGroup)_objectsWaitingForResponse.Dequeue();
            LoadRows((IEnumerable)req.Data, grp);
            if (grp.IsExpanded)
            {
              if (_groupAccessIndex != null && _groupAccessIndex.Count > 0)
              {
                // Reindex client groups
                IndexClientGroups();
                Render();
                UpdateFooterInfo();
              }
              else
              {
                // Just re-render this particular group
                grp.Render();
              }
            }
          }
          else
          {
            LoadRows((IEnumerable)req.Data);
            // ItemCount is the server's total, not the size of this page, so paging reflects the
            // whole data set.
            RecordCount = req.ItemCount;
            // Rows must be loaded before LoadGroups runs, because grouping is built from the rows
            // just loaded.
            if (Groupings.Count > 0)
            {
              LoadGroups();
            }
            Render();
            UpdateFooterInfo();
          } 

          #endregion
        }
        else if (response.GetType().FullName == "ComponentArt.SOA.UI.SoaDataGridUpdateResponse")
        {
          // Row has completed updating; if cancelled, roll back
          var r = (SoaDataGridUpdateResponse)response;
          // The update reply only matters when cancelled. The row's edited values are rolled back
          // locally, and an accepted update needs no repaint.
          if (_objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is DataGridRow)
          {
            var row = (DataGridRow)_objectsWaitingForResponse.Dequeue();
            if (r.Cancel)
            {
              row.Revert();
            }
          }
        }
        else if (response.GetType().FullName == "ComponentArt.SOA.UI.SoaDataGridInsertResponse")
        {
          var r = (ComponentArt.SOA.UI.SoaDataGridInsertResponse)response;
          if (_objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is DataGridRow)
          {
            var row = (DataGridRow)_objectsWaitingForResponse.Dequeue();
            // A cancelled insert removes the optimistically added row from both the loaded and
            // displayed lists. RecordCount is not touched here.
            if (r.Cancel)
            {
              _loadedRows.Remove(row);
              _displayRows.Remove(row);
              Render();
            }
          }
        }
        else if (response.GetType().FullName == "ComponentArt.SOA.UI.SoaDataGridDeleteResponse")
        {
          // Row has completed removing; if not cancelled, remove
          var r = (ComponentArt.SOA.UI.SoaDataGridDeleteResponse)response;
          if (_objectsWaitingForResponse.Count > 0 && _objectsWaitingForResponse.Peek() is DataGridRow)
          {
            var row = (DataGridRow)_objectsWaitingForResponse.Dequeue();
            // A delete is applied locally only once the server accepts it, so the row stays
            // visible until then. Selection is cleared because removing a row shifts the indices
            // after it.
            if (!r.Cancel)
            {
              _loadedRows.Remove(row);
              _displayRows.Remove(row);
              RecordCount--;
              if (_rowDeleted != null)
              {
                _rowDeleted(this, new DataGridRowDeletedEventArgs(row));
              }
              SelectedIndices.Clear();
              Render();
              UpdateFooterInfo();
            }
          }
        }
      }
    }

    /// <summary>
    /// Reloads the data for the entire grid, including juggling paging, sorting, grouping, filters, etc.
    /// </summary>
    public void Reload()
    {
      // Reloading only makes sense with a data source to fetch from. In client mode without a
      // service URL this does nothing.
      if (SoaServiceUrl != null || RunningMode == DataGridRunningMode.Callback)
      {
        RequestData();
      }
    }

    /// <summary>
    /// Refreshes the presentation for the entire grid. This will re-render the rows and re-render any loaded groups.
    /// </summary>
    public void Refresh()
    {
      Render();
      RenderColumnHeadings();
      UpdateFooterInfo();
      UpdateHeaderInfo();
    }

    /// <summary>
    /// Searches the entire data set for any item that matches the string, and displays just those (and paging based on those)
    /// </summary>
    /// <param name="sText">The string to search for</param>
    public void Search(string sText)
    {
      // Remove any existing search filters; the rows are then filtered again from the full set,
      // since the old search may have hidden rows the new one keeps
      bool bProgressive = _searchFilter == null;
      if(_searchFilter != null)
      {
        Filters.Remove(_searchFilter);
      }

      // Set the search filter to nothing to start
      _searchFilter = null;

      // If the search text is not an empty string, perform the search.
      if (sText != "")
      {
        // Each searchable column gets a Contains condition, chained to the previous one with Or.
        // _searchFilter holds the head of the chain, so a row matches if any searchable column
        // contains the text.
        DataGridCompoundDataCondition current = null;
        foreach (DataGridColumn c in Columns)
        {
          if (c.AllowSearching)
          {
            // Create a new data condition for this column
            DataGridCompoundDataCondition d = new DataGridCompoundDataCondition(
              c.ColumnName,
              sText,
              DataGridDataConditionOperand.Contains);

            // Add it to the total set of searches
            if (_searchFilter == null)
            {
              _searchFilter = d;
            }
            if (current != null)
            {
              current.CompoundCondition = d;
              current.CompoundOperator = DataGridDataConditionLogicalOperator.Or;
            }
            current = d;
          }
        }
        // Add the new filters to the data grid's filter set if any were created
        if(_searchFilter != null)
        {
          // Only the head condition is added to Filters, because the rest are reached through
          // CompoundCondition. If no column allows searching, no filter is added and the search
          // clears the previous one.
          Filters.Add(_searchFilter);
        }
      }

      // If there's a search box on the grid, set the new search string
      if (_searchBox != null && _searchBox.Text != sText)
      {
        _searchBox.Text = sText;
      }

      // Re-calculate any filters and display the first page
      ReactToFilterChange(bProgressive);
    }

    /// <summary>
    /// Selects the row with the specified index, adds it to SelectedIndices, and sets the row's IsSelected to true.
    /// Also deselects all other rows if bMultiSelect is false.
    /// </summary>
    /// <param name="oRow"></param>
    public void SelectRow(DataGridRow oRow)
    {
      SelectRow(oRow.Index);
    }

    /// <summary>
    /// Selects the row with the specified index, adds it to SelectedIndices, and sets the row's IsSelected to true.
    /// Also deselects all other rows if bMultiSelect is false.
    /// </summary>
    /// <param name="oRow"></param>
    /// <param name="bMultiSelect"></param>
    public void SelectRow(DataGridRow oRow, bool bMultiSelect)
    {
      SelectRow(oRow.Index, bMultiSelect);
    }

    /// <summary>
    /// Selects the row with the specified index, adds it to SelectedIndices, and sets the row's IsSelected to true.
    /// Also deselects all other rows if bMultiSelect is false.
    /// </summary>
    /// <param name="iIndex"></param>
    /// <param name="bMultiSelect"></param>
    public void SelectRow(int iIndex, bool bMultiSelect)
    {
      if (!AllowSelection) return;
      // A multi-select request is downgraded to single select when AllowMultipleSelection is off.
      bMultiSelect = bMultiSelect && AllowMultipleSelection;
      DataGridSelectionChangedEventArgs selectionChange = new DataGridSelectionChangedEventArgs();
      if (!bMultiSelect)
      {
        // Rows on other pages may have no materialized row. GetRowFromIndex then returns null, and
        // the index is dropped from SelectedIndices without being reported in RemovedItems.
        foreach (int i in SelectedIndices)
        {
          if (i != iIndex)
          {
            var row = GetRowFromIndex(i);
            if (row != null)
            {
              row.UnSelect();
              selectionChange.RemovedItems.Add(row);
            }
          }
        }
        SelectedIndices.Clear();
      }
      // Selecting an already selected index adds nothing and raises the event with no AddedItems,
      // which still reports any deselections.
      if(!SelectedIndices.Contains(iIndex))
      {
        SelectedIndices.Add(iIndex);
        var row = GetRowFromIndex(iIndex);
        if (row != null)
        {
          row.Select();
          selectionChange.AddedItems.Add(row);
        }
      }
      if (_selectionChanged != null)
      {
        _selectionChanged(this, selectionChange);
      }
    }

    /// <summary>
    /// Selects the row with the specified index, adds it to SelectedIndices, and sets the row's IsSelected to true.
    /// Also deselects all other rows if bMultiSelect is false.
    /// </summary>
    /// <param name="iIndex"></param>
    public void SelectRow(int iIndex)
    {
      //add to SelectedIndices, set IsSelected on member

      SelectRow(iIndex, false);
    }

    /// <summary>
    /// Deselects the row with the specified index, removes it from SelectedIndices, and sets the row's IsSelected to false.
    /// </summary>
    /// <param name="oRow"></param>
    public void UnSelectRow(DataGridRow oRow)
    {
      UnSelectRow(oRow.Index);
    }

    /// <summary>
    /// Deselects the row with the specified index, removes it from SelectedIndices, and sets the row's IsSelected to false.
    /// </summary>
    /// <param name="iIndex"></param>
    public void UnSelectRow(int iIndex)
    {
      //remove from SelectedIndices, set IsSelected on member
      SelectedIndices.Remove(iIndex);
      var row = GetRowFromIndex(iIndex);
      if (row != null)
      {
        row.UnSelect();
      }
    }

    /// <summary>
    /// Sends the specified SOA request to the server (specifically, to the SOA Data Management extension) and optionally
    /// receives a list to initialize with. SOA extensions are required to use this method.
    /// </summary>
    /// <param name="request">The request to be sent to the server.</param>
    public void SendSoaRequest(SoaDataGridRequest request)
    {
      // Handlers can cancel the request before it is sent, so nothing goes to the service.
      if (BeforeSoaRequestSent != null)
      {
        DataGridSoaRequestCancelEventArgs args = new DataGridSoaRequestCancelEventArgs(request);
        BeforeSoaRequestSent(this, args);
        if (args.Cancel)
        {
          return; // They don't want us to send this request, so exit gracefully
        }
      }

      // This method serves as a one-stop shop for sending every possible type of request to the DataManagement
      // WCF extension. All requests will be handled here.
      if (request is SoaDataGridGroupRequest)
      {
        // The grid itself is passed as user state. DataGrid_SoaRequestCompleted casts it back to
        // route the result to this instance.
        SoaClient.GroupAsync(request as SoaDataGridGroupRequest, this);
      }
      else if (request is SoaDataGridSelectRequest)
      {
        SoaClient.SelectAsync(request as SoaDataGridSelectRequest, this);
      }
      else if (request is SoaDataGridUpdateRequest)
      {
        SoaClient.UpdateAsync(request as SoaDataGridUpdateRequest, this);
      }
      else if (request is SoaDataGridDeleteRequest)
      {
        SoaClient.DeleteAsync(request as SoaDataGridDeleteRequest, this);
      }
      else if (request is SoaDataGridInsertRequest)
      {
        SoaClient.InsertAsync(request as SoaDataGridInsertRequest, this);
      }
      else
      {
        // Any other request subtype throws here after the cancel handler has already seen it.
        throw new NotImplementedException("This SOA request type is currently not supported.");
      }
    }

    /// <summary>
    /// Sets the width of the specified column in pixels.
    /// </summary>
    /// <param name="oColumn"></param>
    /// <param name="widthInPixels"></param>
    public void SetColumnWidth(DataGridColumn oColumn, double widthInPixels)
    {
      SetColumnWidth(oColumn, widthInPixels, GridUnitType.Pixel);
    }

    /// <summary>
    /// Sets the width of the specified column in the given unit type.
    /// </summary>
    /// <param name="oColumn"></param>
    /// <param name="width"></param>
    /// <param name="unitType"></param>
    public void SetColumnWidth(DataGridColumn oColumn, double width, GridUnitType unitType)
    {
      // Non-positive widths, or a column that has no rendered header yet, are ignored.
      if (width <= 0 || oColumn == null || oColumn._header == null) return;
      // Change the size of the column heading's column definition
      var colHeader = oColumn._header;
      // The header's actual width before the change is needed to get the real pixel delta, since
      // star or auto widths differ from the requested value.
      double prevActual = colHeader.ActualWidth;
      if (_columnHeadings != null && _columnHeadings.ColumnDefinitions.Count > oColumn.DisplayIndex)
      {
        _columnHeadings.ColumnDefinitions[oColumn.DisplayIndex].Width = new GridLength(width, unitType);
      }

      // Store the new column width right on the column definition to make future re-renders' width stable
      oColumn.Width = new GridLength(width, unitType);

      // Set the width of all cells of the last rendered rows to the same value
      if (ColumnResizingMode == DataGridColumnResizingMode.Normal)
      {
        // Force layout so ActualWidth reflects the new definition. Otherwise the difference would
        // read as 0.
        colHeader.UpdateLayout();
        double diff = colHeader.ActualWidth - prevActual;
        if (_totalDataWidth > 0)
        {
          // The total data width is only adjusted once it has been measured, meaning it is
          // positive. Heading width excludes the group indent width.
          _totalDataWidth += diff;
          _columnHeadings.Width = _totalDataWidth - _totalIndentWidth;
        }
      }

      // Existing rows and groups are resized in place rather than re-rendered.
      foreach (object dgr in _rows.Children)
      {
        if (dgr is DataGridRow)
        {
          ((DataGridRow)dgr).SetColumnWidth(oColumn, width, unitType);
        }
        else if (dgr is DataGridGroup)
        {
          ((DataGridGroup)dgr).SetColumnWidth(oColumn, width, unitType);
        }
      }
      if (ColumnResized != null)
      {
        ColumnResized(this, new DataGridColumnEventArgs(oColumn));
      }

      // Update the scroll bars if they exist
      if (_horizontalScrollBar != null)
      {
        // The scroll viewer's extents must already reflect the new width for the scrollbar to
        // match.
        _horizontalScrollBar.Maximum = _scrollViewer.ScrollableWidth;
        _horizontalScrollBar.ViewportSize = _scrollViewer.ViewportWidth;
        if (HorizontalScrollBarVisibility == ScrollBarVisibility.Auto)
        {
          _horizontalScrollBar.Visibility = _horizontalScrollBar.Maximum > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Sorts the data grid by the specified column, replacing any existing sortings.
    /// </summary>
    /// <param name="oColumn"></param>
    /// <param name="oDirection"></param>
    public void SortBy(DataGridColumn oColumn, SortDirection oDirection)
    {
      SortBy(oColumn, oDirection, false);
    }

    /// <summary>
    /// Sorts the data grid by the specified column, optionally keeping existing sortings.
    /// </summary>
    /// <param name="oColumn"></param>
    /// <param name="oDirection"></param>
    /// <param name="bMultipleSort"></param>
    public void SortBy(DataGridColumn oColumn, SortDirection oDirection, bool bMultipleSort)
    {
      if(!bMultipleSort)
      {
        Sortings.Clear();
      }
      // A column that is already sorted is added again rather than replaced when bMultipleSort is
      // true.
      Sortings.Add(new DataGridSorting(oColumn, oDirection));
      ReactToSortCommand(false);
    }

    /// <summary>
    /// Forces this view to display an unlicensed warning.
    /// </summary>
    public void TreatAsUnlicensed()
    {
      Licensing.ShowWarning(this);
    }

    /// <summary>
    /// Removes all grouping information, setting the groupings property to an empty DataGridGroupingsCollection.
    /// </summary>
    public void UnGroup()
    {
      Groupings.Clear();
      ReactToGroupingChange();
    }

    /// <summary>
    /// Un-groups a specific column from the current grouping set, if it exists. If it doesn't, nothing happens.
    /// </summary>
    /// <param name="oColumn"></param>
    public void UnGroup(DataGridColumn oColumn)
    {
      bool hasGroup = false;
      for (int i = 0; i < Groupings.Count; i++)
      {
        if (Groupings[i].Column == oColumn)
        {
          hasGroup = true;
          // Only the first grouping on that column is removed.
          Groupings.RemoveAt(i);
          break;
        }
      }
      if (hasGroup)
      {
        ReactToGroupingChange();
      }
    }

    /// <summary>
    /// Removes all sortings information and reacts to the change in sort order.
    /// </summary>
    public void UnSort()
    {
      Sortings.Clear();
      ReactToSortCommand(false);
    }

    #endregion Public methods

    #region Event Handlers

    private void PageSlider_ThumbDragCompleted(object sender, EventArgs e)
    {
      Slider s = (Slider)sender;
      _slidingInProgress = false;
      if (_sliderPopup != null)
      {
        _sliderPopup.IsOpen = false;
      }
      // The slider value is rounded to a page index. The page only changes when it differs,
      // avoiding a redundant reload on drop.
      int value = (int)Math.Round(s.Value);
      if (value != _currentPageIndex)
      {
        _currentPageIndex = value;
        ReactToPageChange();
      }
    }

    private void PageSlider_ThumbDragStarted(object sender, EventArgs e)
    {
      Slider s = (Slider)sender;
      _slidingInProgress = true;
    }

    private void PageSlider_ValueChanged(object sender, RoutedEventArgs e)
    {
      Slider s = (Slider)sender;
      int value = (int)Math.Round(s.Value);
      // While the thumb is dragged, page changes are deferred until drag completes, and only the
      // preview popup updates.
      if (!_slidingInProgress)
      {
        if (value != _currentPageIndex)
        {
          _currentPageIndex = value;
          ReactToPageChange();
        }
      }
      else if (SliderPopupTemplate != null && _sliderPopup != null)
      {
        // Load the popup's components
        FrameworkElement template = (FrameworkElement)SliderPopupTemplate.LoadContent();
        DataGridPositionDataContext context = new DataGridPositionDataContext(this);

        // The offset is the first record index of the previewed page. For example, value 4 with
        // PageSize 25 gives 100.
        int offset = value * PageSize;

        if (_loadedGroups != null && _loadedGroups.Count > 0)
        {
          // Indicate the first row in the target page
          if (_groupAccessIndex != null && _groupAccessIndex.Count > 0)
          {
            int goffset = value * PageSize;
            // The group access index maps a record offset to the group where that page starts, and
            // Skip is the number of rows into that group.
            DataGridGroup g = _groupAccessIndex[goffset].StartGroup;
            int skip = _groupAccessIndex[goffset].Skip;
            if (g != null && g.RowIndices.Count > skip)
            {
              if (EnableVirtualization)
              {
                // With virtualization, rows are not materialized, so the data item is read from
                // the source list by row index.
                context.DataItem = ((IList)_itemsSourceEnumerable)[g.RowIndices[skip]];
              }
              else
              {
                context.DataItem = _loadedRows[g.RowIndices[skip]].DataItem;
              }
            }
          }
          else if (_loadedGroups.Count > offset && _loadedGroups[offset] != null && _loadedGroups[offset].RowIndices.Count > 0)
          {
            if (EnableVirtualization)
            {
              context.DataItem = ((IList)_itemsSourceEnumerable)[_loadedGroups[offset].RowIndices[0]];
            }
            else
            {
              context.DataItem = _loadedRows[_loadedGroups[offset].RowIndices[0]].DataItem;
            }
          }
        }
        else
        {
          if (EnableVirtualization)
          {
            if (_itemsList.Count > offset)
            {
              context.DataItem = _itemsList[offset];
            }
          }
          else if (_displayRows.Count > offset)
          {
            context.DataItem = _displayRows[offset].DataItem;
          }
        }

        context.RecordIndex = offset;
        context.PageIndex = value;
        template.DataContext = context;
        _sliderPopup.Child = template;
        // The popup is opened hidden so it can be measured and positioned before it becomes
        // visible, avoiding a flash at the wrong spot.
        _sliderPopup.Visibility = Visibility.Collapsed;
        _sliderPopup.IsOpen = true;

        // Explicit template sizes win. Otherwise the template is laid out to get its desired size.
        if (template.Width > 0 && template.Height > 0)
        {
          _sliderPopup.Width = template.Width;
          _sliderPopup.Height = template.Height;
        }
        else
        {
          template.UpdateLayout();
          _sliderPopup.Width = template.DesiredSize.Width;
          _sliderPopup.Height = template.DesiredSize.Height;
        }

        // Set the offset of the popup based on the thumb location based on the slider
        GeneralTransform transform = s.TransformToVisual((UIElement)_sliderPopup.Parent);
        Point pos = transform.Transform(new Point(0, 0));
        double x = pos.X;
        double y = transform.Transform(new Point(0, 0)).Y;
        // The popup sits 20 pixels above the slider and is centred horizontally on the slider's
        // width.
        _sliderPopup.VerticalOffset = y - _sliderPopup.Height - 20;
        _sliderPopup.HorizontalOffset = x + Math.Round((s.Width - _sliderPopup.Width) / 2);
        _sliderPopup.Visibility = Visibility.Visible;
      }
    }

    private void PagerButton_Click(object sender, RoutedEventArgs e)
    {
      Button b = (Button)sender;
      if (!AllowPaging)
      {
        return;
      }
      // Determine button action based on Name (some may disable)
      switch (b.Name)
      {
        case "FirstButton":
          {
            if (_currentPageIndex > 0)
            {
              _currentPageIndex = 0;
              ReactToPageChange();
            }
            break;
          }
        case "PreviousButton":
          {
            if (_currentPageIndex > 0)
            {
              _currentPageIndex--;
              ReactToPageChange();
            }
            break;
          }
        case "NextButton":
          {
            // Next and Last stop at PageCount - 1, so the index stays in range.
            if (_currentPageIndex < (PageCount - 1))
            {
              _currentPageIndex++;
              ReactToPageChange();
            }
            break;
          }
        case "LastButton":
          {
            if (_currentPageIndex < (PageCount - 1))
            {
              _currentPageIndex = PageCount - 1;
              ReactToPageChange();
            }
            break;
          }
      }
    }

    private void PagerButton_MouseEnter(object sender, MouseEventArgs e)
    {
      VisualStateManager.GoToState(((Control)sender), "MouseOver", true);
    }

    private void PagerButton_MouseLeave(object sender, MouseEventArgs e)
    {
      VisualStateManager.GoToState(((Control)sender), "Normal", true);
    }

    private void DataGridVerticalScrollBar_TimerCallback(object state)
    {
      DataGrid grid = (DataGrid)state;
      // Clearing the timer field lets the next scroll change start a fresh 200 ms timer. The
      // callback runs on a thread-pool thread, so the UI work is marshalled to the dispatcher.
      grid._scrollTimer = null;
      if (grid.RunningMode == DataGridRunningMode.Client)
      {
        // Jump the offset to the rounded-down value. The Mouse Capture Lost event should trigger the correct repaint.
        Dispatcher.BeginInvoke(new Action(() =>
        {
          grid.Render();
          grid.HideScrolling();
        }));
      }
      else
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          grid.RequestData();
          grid.HideScrolling();
        }));
      }
    }

    private void DataGridVerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // This also serves as the scroll method when scrolling manually, e.g. clicking the up and down arrows
      ScrollBar scroll = (ScrollBar)sender;
      if (VerticalScrollMode == DataGridVerticalScrollMode.Live)
      {
        // This scroll style essentially ignores the Flat / Client / Server modes entirely and performs a much more
        // demanding React. Use with caution.
        if (_scrollViewer != null)
        {
          _scrollViewer.ScrollToVerticalOffset(scroll.Value);
        }
      }
      else
      {
        // In non-live mode the scroll value is a record offset, and the fractional part is
        // dropped. Animation moves by offset times row height, for example 12 × 24 = 288 pixels.
        int newRecordOffset = (int)Math.Floor(scroll.Value);
        if (_recordOffset != newRecordOffset)
        {
          _recordOffset = newRecordOffset;
          GoToScrollAnimationOffset(_recordOffset * _rowHeight);
          UpdateScrollerPopup(scroll);

          // If this is dragging: Set up a small delay timer that pauses small scroll drags and
          // loads appropriate row content when paused.
          if (_scrollTimer == null)
          {
            ShowScrolling();
            // The first change waits 200 ms. Further changes while the timer is pending push it to
            // 400 ms, so loading only happens once scrolling pauses.
            _scrollTimer = new Timer(DataGridVerticalScrollBar_TimerCallback, this, 200, Timeout.Infinite); //One-shot
          }
          else
          {
            _scrollTimer.Change(400, Timeout.Infinite);
          }

          if (_recordOffsetChanged != null)
          {
            _recordOffsetChanged(this, new DataGridRecordOffsetChangedEventArgs(_recordOffset));
          }
        }
      }
    }

    private void DataGridHorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // This also serves as the scroll method when scrolling manually, e.g. clicking the left and right arrows
      ScrollBar scroll = (ScrollBar)sender;
      _scrollViewer.ScrollToHorizontalOffset(scroll.Value);
      if (_columnHeadings != null)
      {
        // Headings can't normally be scrolled when using the column header panel approach, so they are manually
        // scrolled along with the regular scrolling as usual.
        _columnHeadings.Margin = new Thickness(-1 * scroll.Value, 0, 0, 0);
        _columnHeadings.Clip = new RectangleGeometry()
        {
          Rect = new Rect(scroll.Value, 0, ActualWidth, _columnHeadings.ActualHeight)
        };
      }
    }

    private void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
      DataGrid dg = (DataGrid)sender;
      dg.Initialize();
    }

    #region SOA Event Handlers

    private void DataGrid_SoaRequestCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // Called when the proxy completed an asynchronous operation.

      object result = null;

      if (e.Error != null || e.Cancelled)
      {
        // The call produced no reply, so the waiting object that its reply would have consumed is removed.
        var waiting = ((DataGrid)e.UserState)._objectsWaitingForResponse;
        if (waiting.Count > 0)
        {
          object head = waiting.Peek();
          bool isRowReply = e is SoaDataGridInsertCompletedEventArgs || e is SoaDataGridUpdateCompletedEventArgs || e is SoaDataGridDeleteCompletedEventArgs;
          if (isRowReply ? head is DataGridRow : (head is DataGridGroup || (head is int && e is SoaDataGridGroupCompletedEventArgs)))
          {
            waiting.Dequeue();
          }
        }
        return;
      }

      if (e is SoaDataGridSelectCompletedEventArgs)
      {
        result = ((SoaDataGridSelectCompletedEventArgs)e).Result;
      }
      else if (e is SoaDataGridGroupCompletedEventArgs)
      {
        result = ((SoaDataGridGroupCompletedEventArgs)e).Result;
      }
      else if (e is SoaDataGridInsertCompletedEventArgs)
      {
        result = ((SoaDataGridInsertCompletedEventArgs)e).Result;
      }
      else if (e is SoaDataGridUpdateCompletedEventArgs)
      {
        result = ((SoaDataGridUpdateCompletedEventArgs)e).Result;
      }
      else if (e is SoaDataGridDeleteCompletedEventArgs)
      {
        result = ((SoaDataGridDeleteCompletedEventArgs)e).Result;
      }

      if (result != null)
      {
        // The user state is the grid passed in SendSoaRequest. A null result is dropped.
        DataGrid caller = (DataGrid)e.UserState;
        caller.ProcessSoaResponse(result);
      }
    }

    #endregion

    #region Drag-n-Drop handlers

    /// <summary>
    /// Handles Drag Enter event,
    /// and redefines event args and forwards them to the
    /// underlying composed Data View control events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnDragEnter(object sender, DragEventArgs e)
    {
      e.Handled = true;
      if (_dragEnter != null)
      {
        _dragEnter(this, e);
      }
    }

    /// <summary>
    /// Handles Drag Hover event,
    /// and redefines event args and forwards them to the
    /// underlying composed Data View control events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnDragHover(object sender, DragEventArgs e)
    {
      e.Handled = true;
      if (_dragHover != null)
      {
        _dragHover(this, e);
      }
    }

    /// <summary>
    /// Handles Drag Leave event,
    /// and redefines event args and forwards them to the
    /// underlying composed Data View control events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnDragLeave(object sender, DragEventArgs e)
    {
      e.Handled = true;
      if (_dragLeave != null)
      {
        _dragLeave(this, e);
      }
    }

    /// <summary>
    /// Handles Drag Over event,
    /// and redefines event args and forwards them to the
    /// underlying composed Data View control events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnDragOver(object sender, DragEventArgs e)
    {
      e.Handled = true;
      if (_dragOver != null)
      {
        _dragOver(this, e);
      }
    }

    /// <summary>
    /// Handles Drop event,
    /// and redefines event args and forwards them to the
    /// underlying composed Data View control events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnDrop(object sender, DragEventArgs e)
    {
      // On drop, Handled starts false. The second handler runs only if the first marked the event
      // handled and did not cancel it.
      e.Handled = false;
      if (_beforeDrop != null)
      {
        _beforeDrop(this, e);
      }
      if (e.Handled && !e.Cancel)
      {
        if (_drop != null)
        {
          _drop(this, e);
        }
      }
    }

    #endregion Drag-n-Drop handlers

    #endregion Event Handlers

    #region Internal utilities

    private static void OnCellStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var grid = (DataGrid)d;
      // Style changes before the template is applied are ignored, since there are no parts to
      // render yet.
      if (grid._templateApplied)
      {
        grid.Render();
      }
    }

    private static void OnColumnFilterHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var grid = (DataGrid)d;
      if (grid._templateApplied)
      {
        grid.RenderColumnHeadings();
      }
    }

    private static void OnColumnHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var grid = (DataGrid)d;
      if (grid._templateApplied)
      {
        grid.RenderColumnHeadings();
      }
    }

    #endregion Internal utilities
  }
}
