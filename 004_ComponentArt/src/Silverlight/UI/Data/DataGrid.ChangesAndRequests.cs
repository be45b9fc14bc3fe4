/*
 * Turns changes made through the grid into either local rework of its row lists or outgoing data
 * requests. The changes covered are filters, groupings, sortings, page index, a new items source,
 * and added or edited rows. In client mode it reshapes three shared lists. _loadedRows holds every
 * row object, _displayRows holds the rows that pass the filters in their current order, and
 * _itemsList holds raw data items and replaces both when virtualization is on. When a collection
 * view is attached, the filter, sort, group and page settings are handed to that view instead. In
 * callback mode, RequestData and RequestGroupData build NeedData or NeedGroups arguments, raise
 * the event and, if SoaServiceUrl is set, send a request. Before the request goes out they queue
 * the row, group or offset it belongs to in _objectsWaitingForResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ComponentArt.Silverlight.UI.Data
{
    public partial class DataGrid : Control, IControl, IDisposable, IDropTarget
    {
        #region Internal methods

        /// <summary>
        /// With no group, any earlier data is discarded and the rows replace it. With a group, the
        /// rows are appended to the existing lists. _dataLoaded is set only when rows is non-null,
        /// so a null rows argument with no group empties all three lists without marking data as
        /// loaded.
        /// </summary>
        internal void LoadRows(IEnumerable rows, DataGridGroup oGroup)
        {
            // oGroup is only passed in when additional rows are being loaded from the server during callback filtering / callback grouping.
            if (oGroup == null)
            {
                _loadedRows.Clear();
                _displayRows.Clear();
                _itemsList.Clear();
            }
            if (rows != null)
            {
                IEnumerator enumerator = null;
                // Nested ObservableCollection input is first converted by DataSourceCreator
                // against the current Columns, and the converted items are what get loaded.
                if (rows is ObservableCollection<ObservableCollection<object>>)
                {
                    IEnumerable ienumOC;
                    ienumOC = DataSourceCreator.ToDataSource(rows as ObservableCollection<ObservableCollection<object>>, this.Columns) as IEnumerable;
                    enumerator = ienumOC.GetEnumerator();
                    // Only a full load keeps the converted source as _itemsSourceEnumerable.
                    // ReactToFilterChange later rebuilds _itemsList from that source when filters
                    // are removed or re-run.
                    if (oGroup == null)
                    {
                        _itemsSourceEnumerable = ienumOC;
                    }
                }
                else
                {
                    enumerator = rows.GetEnumerator();
                }

                while (enumerator.MoveNext())
                {
                    object o = enumerator.Current;
                    LoadRow(o, oGroup);
                }
                _dataLoaded = true;
            }
        }

        /// <summary>
        /// Under virtualization, only the raw item is stored. No DataGridRow is created,
        /// BeforeRowLoaded and RowLoaded are not raised, and the group's RowIndices is not updated.
        /// Otherwise a row is built and offered to BeforeRowLoaded, and a cancelled row is never
        /// added to any list.
        /// </summary>
        internal void LoadRow(object dataItem, DataGridGroup oGroup)
        {
            if (this.EnableVirtualization)
            {
                _itemsList.Add(dataItem);
                return;
            }

            DataGridRow oRow = new DataGridRow(this);
            oRow.DataContext = dataItem;
            if (BeforeRowLoaded != null)
            {
                DataGridRowCancelEventArgs rowloadingargs = new DataGridRowCancelEventArgs(oRow);
                BeforeRowLoaded(this, rowloadingargs);
                if (rowloadingargs.Cancel) return;
            }
            // The index is read before the row is added, so it is the position the row is about to
            // take. With 5 rows already loaded, the group records 5 and the row lands at
            // _loadedRows[5].
            if (oGroup != null)
            {
                oGroup.RowIndices.Add(_loadedRows.Count);
            }
            // A new row goes into both _loadedRows and _displayRows, unfiltered and unsorted.
            // Filtering and sorting are applied later by ReactToFilterChange and
            // ReactToSortCommand.
            _loadedRows.Add(oRow);
            _displayRows.Add(oRow);
            if (_rowLoaded != null)
            {
                _rowLoaded(this, new DataGridRowEventArgs(oRow));
            }
        }

        internal void MoveColumn(DataGridColumn oMovingColumn, int iDestinationDisplayIndex)
        {
            // The grid is re-rendered before ColumnReordered is raised, so handlers see the new
            // column order on screen.
            this.SetColumnDisplayIndex(oMovingColumn, iDestinationDisplayIndex);
            Render();

            if (ColumnReordered != null)
            {
                ColumnReordered(this, new DataGridColumnEventArgs(oMovingColumn));
            }
        }

        internal void OnRowDetailsLoaded(DataGridRowDetailsEventArgs args)
        {
            // Raised only when a handler is attached; the args are passed through exactly as the
            // caller built them.
            if (_rowDetailsLoaded != null)
            {
                _rowDetailsLoaded(this, args);
            }
        }

        internal void OnRowDetailsVisibilityChanged(DataGridRowDetailsEventArgs args)
        {
            if (_rowDetailsVisibilityChanged != null)
            {
                _rowDetailsVisibilityChanged(this, args);
            }
        }

        internal void RaiseCellEditBegin(DataGridCell oCell)
        {
            if (CellEditBegin != null)
            {
                CellEditBegin(this, new DataGridCellEventArgs(oCell));
            }
        }

        internal void RaiseCellEditEnd(DataGridCell oCell)
        {
            if (CellEditEnd != null)
            {
                CellEditEnd(this, new DataGridCellEventArgs(oCell));
            }
        }

        /// <summary>
        /// Nothing happens unless a NeedData handler or a SoaServiceUrl exists. The handler runs
        /// before CreateSoaRequest, so any filter, offset or count it changes on args is carried
        /// into the SOA request. Cancelling args stops both the loading indicator and the request.
        /// </summary>
        internal void RaiseNeedData(DataGridNeedDataCancelEventArgs args, bool bLoadingEffect)
        {
            if (_needData != null || this.SoaServiceUrl != null)
            {
                // RequestData passes null for an ordinary page request, and then default arguments
                // are built from the grid's current state.
                if (args == null)
                {
                    args = new DataGridNeedDataCancelEventArgs(this);
                }

                if (_needData != null)
                {
                    _needData(this, args);
                }

                if (!args.Cancel)
                {
                    // The loading effect is skipped while the grid is scrolling. It is also
                    // skipped when the caller passes false, as the group-level requests in
                    // RequestGroupData do.
                    if (!_scrolling && bLoadingEffect)
                    {
                        this.ShowLoading();
                    }

                    if (this.SoaServiceUrl != null)
                    {
                        SendSoaRequest(args.CreateSoaRequest());
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors RaiseNeedData, except that args must be supplied by the caller because no
        /// default NeedGroups arguments are built here.
        /// </summary>
        internal void RaiseNeedGroups(DataGridNeedGroupsCancelEventArgs args, bool bLoadingEffect)
        {
            if (_needGroups != null || this.SoaServiceUrl != null)
            {
                if (_needGroups != null)
                {
                    _needGroups(this, args);
                }

                if (!args.Cancel)
                {
                    if (!_scrolling && bLoadingEffect)
                    {
                        this.ShowLoading();
                    }
                    if (SoaServiceUrl != null)
                    {
                        SendSoaRequest(args.CreateSoaRequest());
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when a RowAdded handler cancels, and in that case no request is sent
        /// and nothing is queued. With a SoaServiceUrl, the row is queued before its request is
        /// sent.
        /// </summary>
        internal bool RaiseRowAdded(DataGridRow oRow)
        {
            DataGridRowAddedEventArgs args = new DataGridRowAddedEventArgs(oRow);
            if (_rowAdded!=null)
            {
                _rowAdded(this, args);
                if (args.Cancel) return false;
            }
            if (SoaServiceUrl != null)
            {
                _objectsWaitingForResponse.Enqueue(oRow);
                SendSoaRequest(args.CreateSoaRequest());
            }
            return true;
        }

        internal void RaiseRowClicked(DataGridRow oRow)
        {
            if (_rowClicked!=null)
            {
                _rowClicked(this, new DataGridRowEventArgs(oRow));
            }
        }

        internal void RaiseRowDoubleClicked(DataGridRow oRow)
        {
            if (_rowDoubleClicked != null)
            {
                _rowDoubleClicked(this, new DataGridRowEventArgs(oRow));
            }
        }

        /// <summary>
        /// Old and new values are captured from the row before the handler runs, so the handler and
        /// the SOA request both see the same pair. A cancelled edit returns false and sends
        /// nothing.
        /// </summary>
        internal bool RaiseRowEdited(DataGridRow oRow)
        {
            DataGridRowEditedEventArgs args = new DataGridRowEditedEventArgs(oRow);
            args.OldValues = oRow.GetPreviousData();
            args.NewValues = oRow.GetData();
            if (_rowEdited != null)
            {
                _rowEdited(this, args);
                if (args.Cancel) return false;
            }
            if (this.SoaServiceUrl != null)
            {
                _objectsWaitingForResponse.Enqueue(oRow);
                SendSoaRequest(args.CreateSoaRequest());
            }
            return true;
        }

        internal void RaiseDragStarted(DragDrop oDragDrop)
        {
            if (DragStarted != null)
            {
                // The drag arguments come from the DragDrop object's own factory, called here with
                // null.
                DragEventArgs eventArgs = oDragDrop.EventArgsFactory(null);
                DragStarted(this, eventArgs);
            }
        }

        /// <summary>
        /// Any filter change returns the grid to the first page. The record offset and a visible
        /// vertical scrollbar are reset only when the offset is not negative. FilterChanged is
        /// raised at the end on every path, including the collection-view and callback paths.
        /// </summary>
        internal void ReactToFilterChange(bool bProgressive)
        {
            _currentPageIndex = 0;
            if (_recordOffset >= 0)
            {
                _recordOffset = 0;
                if (_verticalScrollBar != null && _verticalScrollBar.Visibility == Visibility.Visible)
                {
                    _verticalScrollBar.Value = 0;
                }
            }
            if (this._collectionView != null)
            {
                ICollectionView _cv;
                _cv = this._collectionView as ICollectionView;
                // With a filterable collection view, the grid's filters become the view's Filter
                // predicate. Setting it inside DeferRefresh delays the view's refresh until the
                // block ends.
                if (_cv != null && _cv.CanFilter)
                {
                    using (_cv.DeferRefresh())
                    {
                        _cv.Filter = delegate(object item)
                        {
                            return this.AreFiltersPassedByObject(item);
                        };
                    }
                }
            }
            else
            {
                if (this.RunningMode == DataGridRunningMode.Client)
                {
                    if (this.EnableVirtualization)
                    {
                        // With no filters, _itemsList is refilled with every item of the full
                        // source, undoing earlier filtering.
                        if (this.Filters.Count == 0)
                        {
                            _itemsList.Clear();
                            if (_itemsSourceEnumerable is IList)
                            {
                                foreach (Object o in (_itemsSourceEnumerable as IList))
                                {
                                    _itemsList.Add(o);
                                }
                            }
                        }
                        else
                        {
                            // When _itemsSourceEnumerable is not an IList, nothing is re-filtered
                            // and _itemsList keeps its current contents.
                            if (_itemsSourceEnumerable is IList)
                            {
                                IList objects;
                                // A progressive pass filters only the items that survived the
                                // previous pass, so items dropped earlier cannot come back. The
                                // copy is required because _itemsList is cleared just below while
                                // its items are still being read.
                                if (bProgressive)
                                {
                                    objects = new List<object>(_itemsList);
                                }
                                else
                                {
                                    objects = _itemsSourceEnumerable as IList;
                                }
                                _itemsList.Clear();
                                for (int iCount = 0; iCount < objects.Count; iCount++)
                                {
                                    if (this.AreFiltersPassedByObject(objects[iCount]))
                                    {
                                        _itemsList.Add(objects[iCount]);
                                    }
                                }
                            }
                        }
                        // Re-sorting runs with rendering suppressed because Render is called once
                        // at the end of this branch.
                        if (this.Sortings.Count > 0)
                        {
                            ReactToSortCommand(true);
                        }
                        if (this.Groupings.Count > 0)
                        {
                            LoadGroups();
                            // Only ConstantGroups counts groups as records. Other grouping modes
                            // leave RecordCount as it was on this path.
                            if (this.GroupingMode == DataGridGroupingMode.ConstantGroups)
                            {
                                this.RecordCount = _loadedGroups.Count;
                            }
                        }
                        else
                        {
                            this.RecordCount = this._itemsList.Count;
                        }
                    }
                    else
                    {
                        // Without virtualization, filtering works on row objects. _displayRows is
                        // rebuilt from _loadedRows, keeping load order until the sort below
                        // reorders it.
                        if (this.Filters.Count == 0)
                        {
                            _displayRows.Clear();
                            _displayRows.AddRange(_loadedRows);
                        }
                        else
                        {
                            _displayRows.Clear();
                            for (int iCount = 0; iCount < _loadedRows.Count; iCount++)
                            {
                                if (this.AreFiltersPassedByRow(_loadedRows[iCount]))
                                {
                                    _displayRows.Add(_loadedRows[iCount]);
                                }
                            }
                        }

                        if (this.Sortings.Count > 0)
                        {
                            ReactToSortCommand(true);
                        }
                        if (this.Groupings.Count > 0)
                        {
                            LoadGroups();
                            if (this.GroupingMode == DataGridGroupingMode.ConstantGroups)
                            {
                                this.RecordCount = _loadedGroups.Count;
                            }
                        }
                        else
                        {
                            this.RecordCount = this._displayRows.Count;
                        }
                    }
                    this.UpdateFooterInfo();
                    this.Render();
                }
                else
                {
                    // In callback mode, filtering is left to the data source, and a fresh request
                    // is made with the new filters.
                    this.RequestData();
                }
            }

            if (FilterChanged != null)
            {
                FilterChanged(this, new DataGridFilterChangedEventArgs(this.Filters));
            }
        }

        /// <summary>
        /// A cancelled BeforeGroupingChanged stops everything, including the header refresh and
        /// GroupingChanged. Otherwise the sortings are replaced by the groupings' columns and
        /// directions, and any sort on other columns is dropped. For example, groupings Country
        /// ascending and City descending leave exactly those two sortings.
        /// </summary>
        internal void ReactToGroupingChange()
        {
            if (BeforeGroupingChanged != null)
            {
                DataGridGroupingChangedCancelEventArgs cgargs = new DataGridGroupingChangedCancelEventArgs(this.Groupings);
                BeforeGroupingChanged(this, cgargs);
                if (cgargs.Cancel) return;
            }
            this.Sortings.Clear();
            foreach (DataGridGrouping _g in Groupings)
            {
                Sortings.Add(new DataGridSorting(_g.Column, _g.Direction));
            }
            // ConstantRecords keeps the current page and offset. The other modes change what a
            // record is, so paging restarts from the top.
            if (GroupingMode != DataGridGroupingMode.ConstantRecords)
            {
                _currentPageIndex = 0;
                if (_recordOffset >= 0)
                {
                    _recordOffset = 0;
                    if (_verticalScrollBar != null && _verticalScrollBar.Visibility == Visibility.Visible)
                    {
                        _verticalScrollBar.Value = 0;
                    }
                }
            }

            if (_collectionView != null)
            {
                ICollectionView _cv = _collectionView as ICollectionView;
                if (_cv != null && _cv.CanGroup)
                {
                    // With a groupable collection view, the view does the grouping, so the grid's
                    // own group cache is cleared and one PropertyGroupDescription is added per
                    // grouping column.
                    _loadedGroups.Clear();

                    using (_cv.DeferRefresh())
                    {
                        _cv.GroupDescriptions.Clear();
                        foreach (DataGridGrouping _grouping in this.Groupings)
                        {
                            _cv.GroupDescriptions.Add(new PropertyGroupDescription(_grouping.Column.ColumnName));
                        }
                    }
                }
            }
            else if (RunningMode == DataGridRunningMode.Client)
            {
                // Client mode sorts without rendering first so that LoadGroups works on sorted
                // rows. Groups are rebuilt and drawn only once data has been loaded.
                ReactToSortCommand(true);
                if (_dataLoaded)
                {
                    this.LoadGroups();
                    if (this.Groupings.Count > 0 && this.GroupingMode == DataGridGroupingMode.ConstantGroups)
                    {
                        this.RecordCount = _loadedGroups.Count;
                    }
                    this.Render();
                    this.UpdateFooterInfo();
                }
            }
            else if (RunningMode == DataGridRunningMode.Callback)
            {
                // In callback mode, cached groups and the group access index are discarded so that
                // RequestData must fetch groups for the new grouping.
                this._loadedGroups.Clear();
                this._groupAccessIndex = null;
                this.RequestData();
            }
            this.RenderColumnHeadings();

            // We must update the header info after calling RenderColumnHeadings or we may get an
            // incorrect display index of -1 which will cause the column to be removed from the grid.
            this.UpdateHeaderInfo();

            if (_groupingChanged != null)
            {
                _groupingChanged(this, new DataGridGroupingChangedEventArgs(this.Groupings));
            }
        }

        /// <summary>
        /// Groups are rebuilt for any running mode whenever groupings exist. RecordCount is then
        /// set only in client mode without a collection view.
        /// </summary>
        internal void ReactToItemsSourceChange()
        {
            if (this.Groupings.Count > 0)
            {
                this.LoadGroups();
            }
            if (this.RunningMode == DataGridRunningMode.Client && this._collectionView == null)
            {
                if (this.Groupings.Count > 0)
                {
                    // ConstantRows indexes the client groups instead of setting RecordCount here.
                    // Every other grouping mode, including ConstantRecords, counts loaded groups.
                    if (this.GroupingMode == DataGridGroupingMode.ConstantGroups)
                    {
                        this.RecordCount = this._loadedGroups.Count;
                    }
                    else if (this.GroupingMode == DataGridGroupingMode.ConstantRows)
                    {
                        this.IndexClientGroups();
                    }
                    else
                    {
                        this.RecordCount = this._loadedGroups.Count;
                    }
                }
                else
                {
                    // Without grouping, the record count is the number of raw items under
                    // virtualization and the number of loaded rows otherwise. Unfiltered counts
                    // are used at this point.
                    if (this.EnableVirtualization)
                    {
                        this.RecordCount = this._itemsList.Count;
                    }
                    else
                    {
                        this.RecordCount = this._loadedRows.Count;
                    }
                }
            }

            Render();
            UpdateFooterInfo();
        }

        /// <summary>
        /// Nothing happens when paging is off. PageIndexChanged is raised before any data moves,
        /// carrying the new index.
        /// </summary>
        internal void ReactToPageChange()
        {
            if (AllowPaging == false)
            {
                return;
            }

            if (_pageIndexChanged != null)
            {
                _pageIndexChanged(this, new DataGridPageIndexChangedEventArgs(_currentPageIndex));
            }

            if (_collectionView != null)
            {
                IPagedCollectionView _cv = _collectionView as IPagedCollectionView;
                // The view is moved only when its page differs, so setting the same page again
                // does not trigger a page move.
                if (_cv != null && _cv.CanChangePage && _cv.PageIndex != _currentPageIndex)
                {
                    _cv.MoveToPage(_currentPageIndex);
                }
            }
            else if (RunningMode == DataGridRunningMode.Callback)
            {
                // The offset is the first record of the page: page 3 with PageSize 20 gives offset
                // 60, and that offset drives the new request.
                _recordOffset = _currentPageIndex * PageSize;
                RequestData();
            }
            else if (RunningMode == DataGridRunningMode.Client)
            {
                // Client mode only redraws at the new offset. The scrollbar is returned to the top
                // only in Live vertical scroll mode.
                _recordOffset = _currentPageIndex * PageSize;
                Render();
                if (_verticalScrollBar != null && _verticalScrollBar.Visibility == Visibility.Visible && VerticalScrollMode==DataGridVerticalScrollMode.Live)
                {
                    _verticalScrollBar.Value = 0;
                }
            }
            // Footer info is refreshed on every path once paging is on, including the
            // collection-view path.
            UpdateFooterInfo();

        }

        /// <summary>
        /// A cancelled BeforeSortingChanged also skips the column SortState update and
        /// SortingChanged. bSuppressRender lets callers that redraw afterwards, such as filter and
        /// grouping changes, avoid a second Render and footer update.
        /// </summary>
        internal void ReactToSortCommand(bool bSuppressRender)
        {
            if (BeforeSortingChanged != null)
            {
                DataGridSortingChangedCancelEventArgs args= new DataGridSortingChangedCancelEventArgs(this.Sortings);
                BeforeSortingChanged(this, args);
                if (args.Cancel) return;
            }

            if (_collectionView != null)
            {
                ICollectionView _cv = _collectionView as ICollectionView;
                // A sortable view receives one SortDescription per sorting, in order, so the first
                // sorting is the primary key.
                if (_cv != null && _cv.CanSort)
                {
                    using (_cv.DeferRefresh())
                    {
                        _cv.SortDescriptions.Clear();
                        foreach (DataGridSorting _s in this.Sortings)
                        {
                            _cv.SortDescriptions.Add(
                                new SortDescription(_s.Column.ColumnName,
                                    _s.Direction == SortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
                        }
                    }
                }
            }
            else if (RunningMode == DataGridRunningMode.Callback)
            {
                RequestData();
            }
            else if (RunningMode == DataGridRunningMode.Client && _dataLoaded && this.Sortings.Count > 0)
            {
                // The grid is disabled during the in-place sort and enabled again afterwards.
                this.IsEnabled = false;

                // Virtualized grids sort raw items with an object comparer. Otherwise only
                // _displayRows is reordered and _loadedRows keeps load order.
                if (this.EnableVirtualization)
                {
                    DataGridObjectComparer objectcomparer = new DataGridObjectComparer(this.Sortings);
                    _itemsList.Sort(objectcomparer);
                }
                else
                {
                    DataGridRowComparer comparer = new DataGridRowComparer(this.Sortings);
                    _displayRows.Sort(comparer);
                }
                
                if (bSuppressRender == false)
                {
                    Render();
                }
                this.IsEnabled = true;
            }
            // Every column's sort indicator is rebuilt from Sortings. A column gets the direction
            // of its first matching sorting, and columns with no sorting are reset to null.
            foreach (DataGridColumn _c in this.Columns)
            {
                _c.SortState = null;
                foreach(DataGridSorting _s in this.Sortings)
                {
                    if (_s.Column == _c)
                    {
                        _c.SortState = _s.Direction;
                        break;
                    }
                }
            }
            if (bSuppressRender == false)
            {
                UpdateFooterInfo();
            }

            if (_sortingChanged != null)
            {
                _sortingChanged(this, new DataGridSortingChangedEventArgs(this.Sortings));
            }
        }

        /// <summary>
        /// Chooses the kind of request by grouping mode. Without groupings, and in ConstantRecords
        /// mode, it is a plain NeedData request built from the grid's current state.
        /// </summary>
        private void RequestData()
        {
            if (Groupings.Count > 0)
            {
                if (GroupingMode == DataGridGroupingMode.ConstantRows)
                {
                    // Pseudo - filtering to hide rows in collapsed groups.

                    if (PreExpandGroups)
                    {
                        // Only the first grouping column is filtered. It is excluded when its
                        // value is one of the collapsed groups' values, so rows of collapsed
                        // top-level groups are not requested.
                        DataGridNeedDataCancelEventArgs oargs = new DataGridNeedDataCancelEventArgs(this);
                        if (_collapsedGroups.Count > 0)
                        {
                            ObservableCollection<object> collapsedgroupvalues = new ObservableCollection<object>();
                            foreach(DataGridGroup _g in _collapsedGroups)
                                collapsedgroupvalues.Add(_g.Value);

                            oargs.Filters.Add(new DataGridDataCondition(Groupings[0].Column.ColumnName, collapsedgroupvalues, DataGridDataConditionOperand.NotIn));
                        }
                        RaiseNeedData(oargs,true);
                    }
                    else
                    {
                        // Group data load by groups
                        if (_needGroups != null || this.SoaServiceUrl != null)
                        {
                            // A reload is needed when there is no access index, when the index
                            // does not reach RecordOffset, or when its entry has no StartGroup. It
                            // is also needed when any of PageSize groups starting at that entry's
                            // GroupIndex is absent. With GroupIndex 10 and PageSize 5, groups 10
                            // to 14 are checked.
                            bool bNeedToLoad = false;
                            if (_groupAccessIndex != null)
                            {
                                if (this._groupAccessIndex.Count <= this.RecordOffset || this._groupAccessIndex[this.RecordOffset].StartGroup == null)
                                {
                                    bNeedToLoad = true;
                                }
                                else
                                {
                                    int groupindex = _groupAccessIndex[this.RecordOffset].GroupIndex;
                                    for (int counter = groupindex; counter < groupindex + this.PageSize; counter++)
                                    {
                                        if (this._loadedGroups.Count <= counter || this._loadedGroups[counter] == null)
                                        {
                                            bNeedToLoad = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                bNeedToLoad = true;
                            }
                            // When every group on the page is already cached, the page is drawn
                            // from the cache and no request is made.
                            if (bNeedToLoad == false)
                            {
                                this.Render();
                            }
                            else
                            {
                                DataGridNeedGroupsCancelEventArgs oargs = new DataGridNeedGroupsCancelEventArgs(this,Groupings);

                                int groupstorequest = (_groupAccessIndex != null) ? _groupAccessIndex[this.RecordOffset].GroupIndex : this.RecordOffset;
                                oargs.Offset = groupstorequest;
                                oargs.Count = this.PageSize;

                                // The starting group offset is queued before the event is raised.
                                // If the request is then cancelled with a SoaServiceUrl set, that
                                // queued entry is removed again.
                                _objectsWaitingForResponse.Enqueue(groupstorequest);
                                RaiseNeedGroups(oargs, true);
                                if (oargs.Cancel && SoaServiceUrl != null)
                                {
                                    DropLastWaitingObject();
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("Must set SoaServiceUrl or handle NeedGroups event with GroupingMode=ConstantRows and RunningMode=Callback.");
                        }
                    }
                }
                else if (GroupingMode == DataGridGroupingMode.ConstantGroups)
                {
                    // ConstantGroups pages through groups directly: RecordOffset and PageSize are
                    // used as the group offset and count, and nothing is queued.
                    if (_needGroups != null || this.SoaServiceUrl != null)
                    {
                        DataGridNeedGroupsCancelEventArgs oargs = new DataGridNeedGroupsCancelEventArgs(this, this.Groupings);
                        oargs.Offset = this.RecordOffset;
                        oargs.Count = this.PageSize;
                        RaiseNeedGroups(oargs, true);
                    }
                    else
                    {
                        throw new Exception("Must set SoaServiceUrl or handle NeedGroups event with GroupingMode=ConstantGroups and RunningMode=Callback.");
                    }
                }
                else if (GroupingMode == DataGridGroupingMode.ConstantRecords)
                {
                    this.RaiseNeedData(null, true);
                }
            }
            else
            {
                this.RaiseNeedData(null, true);
            }
        }

        /// <summary>
        /// Loads the contents of one group. A group above the last grouping level gets its
        /// sub-groups, and a group at the last level gets its rows. ConstantGroups and ConstantRows
        /// follow the same steps and differ only in the exception text. ConstantRecords needs no
        /// request and only renders the group.
        /// </summary>
        private void RequestGroupData(DataGridGroup oGroup)
        {
            if (GroupingMode == DataGridGroupingMode.ConstantGroups)
            {
                if (oGroup.Depth < this.Groupings.Count - 1)
                {
                    if (_needGroups != null || SoaServiceUrl != null)
                    {
                        // Only the levels below this group are requested. With groupings Country,
                        // City and Street, a group at depth 0 asks for City and Street, and a
                        // group at depth 1 asks for Street.
                        DataGridGroupingCollection targetgroupings = new DataGridGroupingCollection();
                        for (int i = oGroup.Depth + 1; i < Groupings.Count; i++)
                        {
                            targetgroupings.Add(Groupings[i]);
                        }
                        DataGridNeedGroupsCancelEventArgs oargs = new DataGridNeedGroupsCancelEventArgs(this, targetgroupings);

                        // Walking up through ParentGroup adds an equality condition for the group
                        // and each ancestor. A City group under a Country group therefore filters
                        // on both City and Country values.
                        DataGridGroup _group = oGroup;
                        while (_group != null)
                        {
                            oargs.Filters.Add(new DataGridDataCondition(_group.GroupColumn.ColumnName, _group.Value));
                            _group = _group.ParentGroup;
                        }

                        // The group is queued before the event is raised, and it is removed again
                        // if the request is cancelled with a SoaServiceUrl set. Passing false
                        // hides the loading effect for group expansion.
                        _objectsWaitingForResponse.Enqueue(oGroup);
                        RaiseNeedGroups(oargs,false);
                        if (oargs.Cancel && SoaServiceUrl != null)
                        {
                            DropLastWaitingObject();
                        }
                    }
                    else
                    {
                        throw new Exception("Must set SoaServiceUrl or handle NeedGroups event with GroupingMode=ConstantGroups and RunningMode=Callback.");
                    }
                }
                else
                {
                    if (_needData != null || SoaServiceUrl != null)
                    {
                        // A last-level group asks for all its rows at once: offset 0, a count of
                        // int.MaxValue, and the grid's current sortings.
                        DataGridNeedDataCancelEventArgs oargs = new DataGridNeedDataCancelEventArgs(this);
                        oargs.Offset = 0;
                        oargs.Count = int.MaxValue;
                        DataGridGroup _group = oGroup;
                        while (_group != null)
                        {
                            oargs.Filters.Add(new DataGridDataCondition(_group.GroupColumn.ColumnName, _group.Value));
                            _group = _group.ParentGroup;
                        }
                        oargs.Sortings = this.Sortings;

                        _objectsWaitingForResponse.Enqueue(oGroup);
                        RaiseNeedData(oargs,false);
                        if (oargs.Cancel && SoaServiceUrl != null)
                        {
                            DropLastWaitingObject();
                        }
                    }
                    else
                    {
                        throw new Exception("Must set SoaServiceUrl or handle NeedData event with GroupingMode=ConstantGroups and RunningMode=Callback.");
                    }
                }
            }
            else if (GroupingMode == DataGridGroupingMode.ConstantRows)
            {
                // Same as the ConstantGroups branch above: sub-groups below this group's depth,
                // filtered by the group and its ancestors.
                if (oGroup.Depth < this.Groupings.Count - 1)
                {
                    if (_needGroups != null || SoaServiceUrl != null)
                    {
                        DataGridGroupingCollection targetgroupings = new DataGridGroupingCollection();
                        for (int i = oGroup.Depth + 1; i < Groupings.Count; i++)
                        {
                            targetgroupings.Add(Groupings[i]);
                        }
                        DataGridNeedGroupsCancelEventArgs oargs = new DataGridNeedGroupsCancelEventArgs(this, targetgroupings);

                        DataGridGroup _group = oGroup;
                        while (_group != null)
                        {
                            oargs.Filters.Add(new DataGridDataCondition(_group.GroupColumn.ColumnName, _group.Value));
                            _group = _group.ParentGroup;
                        }

                        _objectsWaitingForResponse.Enqueue(oGroup);
                        RaiseNeedGroups(oargs,false);
                        if (oargs.Cancel && SoaServiceUrl != null)
                        {
                            DropLastWaitingObject();
                        }
                    }
                    else
                    {
                        throw new Exception("Must set SoaServiceUrl or handle NeedGroups event with GroupingMode=ConstantRows and RunningMode=Callback.");
                    }
                }
                else
                {
                    if (_needData != null || SoaServiceUrl != null)
                    {
                        // Same as the ConstantGroups leaf case: every row of the group, unpaged
                        // and in the grid's sort order.
                        DataGridNeedDataCancelEventArgs oargs = new DataGridNeedDataCancelEventArgs(this);
                        oargs.Offset = 0;
                        oargs.Count = int.MaxValue;
                        DataGridGroup _group = oGroup;
                        while (_group != null)
                        {
                            oargs.Filters.Add(new DataGridDataCondition(_group.GroupColumn.ColumnName, _group.Value));
                            _group = _group.ParentGroup;
                        }
                        oargs.Sortings = this.Sortings;

                        _objectsWaitingForResponse.Enqueue(oGroup);
                        RaiseNeedData(oargs,false);
                        if (oargs.Cancel && SoaServiceUrl != null)
                        {
                            DropLastWaitingObject();
                        }
                    }
                    else
                    {
                        throw new Exception("Must set SoaServiceUrl or handle NeedData event with GroupingMode=ConstantRows and RunningMode=Callback.");
                    }
                }
            }
            else if (GroupingMode == DataGridGroupingMode.ConstantRecords)
            {
                oGroup.Render();
            }
        }

        /// <summary>
        /// Removes the most recently queued entry, the one added for a request that was then
        /// cancelled, and at least one entry must be queued. For a queue holding A, B and C, two
        /// rotations give C, A, B, and the final Dequeue removes C, leaving A and B.
        /// </summary>
        private void DropLastWaitingObject()
        {
            // Earlier entries are moved behind the newest one, which is then taken off, so the
            // remaining order is kept.
            for (int i = _objectsWaitingForResponse.Count - 1; i > 0; i--)
            {
                _objectsWaitingForResponse.Enqueue(_objectsWaitingForResponse.Dequeue());
            }
            _objectsWaitingForResponse.Dequeue();
        }
        #endregion
    }
}
