using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Xml.Linq;
using ComponentArt.SOA.UI;
using ComponentArt.SOA.Client;
using ComponentArt.Silverlight.UI.Utils;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;

namespace ComponentArt.Silverlight.UI.Data
{
    #region DataGrid

    public partial class DataGrid : Control,IControl,IDisposable,IDropTarget
    {
        #region Events
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (this._verticalScrollBar != null && this._verticalScrollBar.Visibility == Visibility.Visible)
            {
                e.Handled = true;
                // Wheel Delta is positive when the wheel rolls away from the user, so it is
                // negated to make that scroll the rows up. The event is only marked handled while
                // the vertical bar is visible; otherwise the wheel goes on to outer scroll
                // containers.
                ScrollBy(0, -1 * e.Delta);
            }
        }
        #endregion // Events


        #region Functions

        /// <summary>
        /// Adds a row to the DataGrid and puts the row in edit mode.
        /// </summary>
        public void AddRow()
        {           
            DataGridRow row = new DataGridRow(this);
            // A new row gets a blank object as its DataContext, to be filled in when the edit
            // completes.
            row.DataContext = new object();
            row._adding = true;

            if (RunningMode == DataGridRunningMode.Client)
            {
                this._loadedRows.Add(row);
                this._displayRows.Add(row);
                RecordCount += 1;
                // In client mode the new row is appended to the end of the data, so the grid jumps
                // to the last page to keep it in view. This must come after RecordCount is raised
                // so that PageCount already includes the new row.
                _currentPageIndex = PageCount - 1;
                _recordOffset = _currentPageIndex * PageSize;
            }
            else
            {
                // In server mode only the current page is loaded, so the new row is put at the top
                // of that page rather than at the end of the whole record set.
                this._loadedRows.Insert(0,row);
                this._displayRows.Insert(0, row);

            }
            this.Refresh();

            this.Edit(row);
        }
        
        /// <summary>
        /// Adds the specified DataGridRow to the DataGrid.
        /// </summary>
        /// <param name="oRow">The DataGridRow to be added to the DataGrid.</param>
        public void AddRow(DataGridRow oRow)
        {
            // This overload does not refresh the grid; the caller must render afterwards to show
            // the row.
            this._loadedRows.Add(oRow);
            this._displayRows.Add(oRow);
            RecordCount += 1;
        }
        
        /// <summary>
        /// Adds a row to the DataGrid.
        /// </summary>
        /// <param name="oDataItem">The DataGrid row to be added to the DataGrid.</param>
        public void AddRow(Object oDataItem)
        {
            // The data item goes through LoadRow, with null as its second argument.
            LoadRow(oDataItem, null);
        }

        /// <summary>
        /// Clears the filters defined for the DataGrid.
        /// </summary>
        public void ClearFilters()
        {
            Filters.Clear();
            this.ReactToFilterChange(false);
        }

        /// <summary>
        /// Returns a new DataGridRow instance. The DataGridRow is automatically 
        /// assigned its RowIndex, IsSelected and IsAlternate based on the row
        /// being instantiated inside the RowsPresenter.
        /// </summary>
        public DataGridRow CreateRow()
        {
            DataGridRow row = new DataGridRow(this);
            row.DataContext = new object();
            return row;
        }

        /// <summary>
        /// Applies a filter to the DataGrid.
        /// </summary>
        /// <param name="oCondition">Filtering conditions to use in order to filter the DataGrid.</param>
        public void FilterBy(DataGridDataCondition oCondition)
        {
            Filters.Add(oCondition);
            ReactToFilterChange(true);
        }

        /// <summary>
        /// Gets the DataGridRow in edit mode.
        /// </summary>
        public DataGridRow GetEditingRow()
        {
            return this.EditingRow;
        }

        /// <summary>
        /// Gets a DataGridRow instance within the DataGrid at the specified index. If the DataGrid is using virtualization, the DataGridRow is only available if the row is visible.
        /// </summary>
        /// <param name="iIndex">Integer that represents the index of the row to be retrieved.</param>
        public DataGridRow GetRow(int iIndex)
        {
            // In server mode callers pass an absolute record index, and the loaded lists hold only
            // the current page. The page's offset is subtracted first. For example, with
            // RecordOffset 40, index 45 becomes local position 5.
            if (this.RunningMode == DataGridRunningMode.Callback)
                iIndex -= this.RecordOffset;

            if (this.EnableVirtualization)
            {
                // With virtualization only the rows currently on screen have containers. The item
                // is therefore matched by reference against the realized children, and null is
                // returned for any item scrolled out of view.
                if (iIndex >= 0 && this._itemsList.Count > iIndex && this._rows != null)
                {
                    Object oItem = this._itemsList[iIndex];
                    foreach (FrameworkElement oRow in this._rows.Children)
                    {
                        if (oRow is DataGridRow && (oRow as DataGridRow).DataContext == oItem)
                            return (oRow as DataGridRow);
                    }
                }
            }
            else
            {
                if (iIndex >= 0 && this._loadedRows.Count > iIndex)
                    return this._loadedRows[iIndex];
            }
            return null;
        }

        /// <summary>
        /// Gets a DataGridRow instance within the DataGrid that has the specified DataContext. If the DataGrid is using 
        /// virtualization, the DataGridRow is only available if the row is visible.
        /// </summary>
        /// <param name="oDataItem">DataGridItem that represents the row to be retrieved.</param>
        public DataGridRow GetRow(Object oDataItem)
        {
            if (EnableVirtualization)
            {
                // Only realized containers are searched here, so an item that exists but is off
                // screen gives null.
                foreach (FrameworkElement oRow in this._rows.Children)
                {
                    if (oRow is DataGridRow && (oRow as DataGridRow).DataContext == oDataItem)
                        return (oRow as DataGridRow);
                }
            }
            else
            {
                foreach (DataGridRow oRow in LoadedRows)
                {
                    if (oRow.DataContext == oDataItem)
                        return oRow;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the DataGridCell instance that owns the specified FrameworkElement.
        /// </summary>
        /// <param name="element">FrameworkElement for which the owning DataGridCell will be returned.</param>
        public DataGridCell GetOwningCell(DependencyObject element)
        {
            // Walks up the visual tree from the element until a DataGridCell is found. It returns
            // null if the root is reached first.
            while (element != null && !(element is DataGridCell))
                element = VisualTreeHelper.GetParent(element);
            if (!(element is DataGridCell))
                return null;
            return element as DataGridCell;
        }
        
        /// <summary>
        /// Applies grouping to the DataGrid based on the specified column, and at the specified sort direction.
        /// </summary>
        /// <param name="oColumn">DataGridColumn used to perform the grouping.</param>
        /// <param name="oDirection">The sort direction used when performing the grouping based on the DataGridColumn.</param>
        public void GroupBy(DataGridColumn oColumn, SortDirection oDirection)
        {
            // Any earlier grouping on the same column is removed, so each column appears only once
            // in Groupings and the new direction replaces the old one.
            for (int a = 0; a < Groupings.Count; a++)
            {
                if (Groupings[a].Column == oColumn)
                {
                    Groupings.RemoveAt(a);
                    // Steps back after RemoveAt because the following entry has shifted into the
                    // current slot.
                    a--;
                }
            }
            Groupings.Add(new DataGridGrouping(oColumn, oDirection));
            ReactToGroupingChange();
        }

        // DeleteRow functions  
        /// <summary>
        /// Deletes a row in the DataGrid.
        /// </summary>
        /// <param name="dataItem">Object list item that represents the row to be deleted.</param>
        public void DeleteRow(object dataItem)
        {
            DeleteRow(dataItem, false);
        }

        private void DeleteRow(object dataItem, bool bDeleteOnly)
        {
            if (this.EnableVirtualization)
                _itemsList.Remove(dataItem);
            else
            {
                for (int i = 0; i < _loadedRows.Count; i++)
                {
                    if (_loadedRows[i].DataContext == dataItem)
                    {
                        // The row overload is called with bDeleteOnly true, so the grid renders
                        // once after the loop and not once per removed row.
                        DeleteRow(_loadedRows[i], true);
                        // Steps back because removing the row shifts the next row into slot i.
                        if (SoaServiceUrl == null)
                            i--;
                    }
                }
            }
            if (!bDeleteOnly)
            {
                Render();
                UpdateFooterInfo();
            }
        }

        /// <summary>
        /// Deletes a row in the DataGrid.
        /// </summary>
        /// <param name="oRow">The DataGridRow to be deleted.</param>
        public void DeleteRow(DataGridRow oRow)
        {
            DeleteRow(oRow, false);
        }

        private void DeleteRow(DataGridRow oRow, bool bDeleteOnly)
        {
            DataGridRowDeletedEventArgs oArgs = new DataGridRowDeletedEventArgs(oRow);
            // When a data service is configured, nothing is removed locally at this point. The row
            // is queued so the response handler can act on it, and the local lists, RecordCount
            // and RowDeleted all wait for that response.
            if (SoaServiceUrl != null)
            {
                _objectsWaitingForResponse.Enqueue(oRow);
                SendSoaRequest(oArgs.CreateSoaRequest());
                return;
            }
            int iRowIndex = -1;
            if (this.EnableVirtualization)
            {
                iRowIndex = _itemsList.IndexOf(oRow.DataContext);
                _itemsList.Remove(oRow.DataContext);
            }
            else
            {
                _displayRows.Remove(oRow);
                iRowIndex = _loadedRows.IndexOf(oRow);
                if (iRowIndex >= 0 && _loadedRows.Count > iRowIndex)
                    _loadedRows.RemoveAt(iRowIndex);
            }

            // RecordCount is lowered only on the local path; with a service it is left to the
            // response.
            RecordCount -= 1;

            if (this._rowDeleted != null)
                this._rowDeleted(this, oArgs);

            // Selection is kept in step with the removal. The deleted index is dropped and later
            // indices move down by one. For example, deleting index 3 with selection {1, 3, 5}
            // leaves {1, 4}.
            for (int i = 0; i < this.SelectedIndices.Count; i++)
            {
                if (this.SelectedIndices[i] == iRowIndex)
                {
                    this.SelectedIndices.RemoveAt(i);
                    // Steps back after RemoveAt so the entry that shifted into slot i is checked
                    // too.
                    i--;
                }
                else if (this.SelectedIndices[i] > iRowIndex)
                    this.SelectedIndices[i]--;
            }

            if (!bDeleteOnly)
            {
                Render();
                UpdateFooterInfo();
            }
        }
        
        /// <summary>
        /// Frees up the resources used by the DataGrid object.
        /// </summary>
        public void Dispose()
        {
            //This method should remove any references from the DataGrid object to allow full garbage collection.
            if (_displayColumns != null)
                _displayColumns.Clear();
            if (_displayRows != null)
                _displayRows.Clear();
            if (_loadedGroups != null)
                _loadedGroups.Clear();
            if (_loadedRows != null)
                _loadedRows.Clear();
            if (_columns != null)
                _columns.Clear();
            if (_rows != null)
                _rows.Children.Clear();
            if (_header != null)
                _header.Children.Clear();
            if (_footer != null)
                _footer.Children.Clear();
            if (_columnHeadings != null)
                _columnHeadings.Children.Clear();
            if (this._columnDropPopup != null)
                this._columnDropPopup.IsOpen = false;
            if (this._sliderPopup != null)
                this._sliderPopup.IsOpen = false;
            if (this._scrollViewer != null)
            {
                // Handlers on the scroller, the search box and the service client are detached so
                // those objects no longer hold references back to the grid.
                this._scrollViewer.SizeChanged -= new SizeChangedEventHandler(RowsScrollViewer_SizeChanged);
                this._scrollViewer.LayoutUpdated -= new EventHandler(RowsScrollViewer_LayoutUpdated);
            }
            if (this._searchBox != null)
            {
                this._searchBox.KeyDown -= DataGridSearchBox_KeyDown;
                this._searchBox.GotFocus -= DataGridSearchBox_GotFocus;
                this._searchBox.LostFocus -= DataGridSearchBox_LostFocus;
            }
            if (this._soaClient != null)
            {
                this._soaClient.GroupCompleted -= DataGrid_SoaRequestCompleted;
                this._soaClient.SelectCompleted -= DataGrid_SoaRequestCompleted;
                this._soaClient.UpdateCompleted -= DataGrid_SoaRequestCompleted;
                this._soaClient.DeleteCompleted -= DataGrid_SoaRequestCompleted;
                this._soaClient.InsertCompleted -= DataGrid_SoaRequestCompleted;
            }
        }

        /// <summary>
        /// Puts the specified row in edit mode. Shows the template defined in RowEditTemplate.
        /// </summary>
        /// <param name="oRow">DataGridRow to edit.</param>
        public void Edit(DataGridRow oRow)
        {
            oRow.Edit();
        }

        /// <summary>
        /// Ends the edit mode for the current row. Updates the DataContext property of the row with the values entered.
        /// </summary>
        public void EditComplete()
        {
            if (EditingRow != null)
                EditingRow.EditComplete();
        }

        /// <summary>
        /// Ends the edit mode for the current row, without updating the DataContext property of the row. All changes are discarded.
        /// </summary>
        public void EditCancel()
        {
            if (EditingRow != null)
                EditingRow.EditCancel();
        }

        // Events

        #region Template Events
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Licensing.VerifyLicense(this);

            this._sliderPopup = (CommonPopup)GetTemplateChild("PageSliderPopup");
            this._scrollerPopup = (CommonPopup)GetTemplateChild("VerticalScrollerPopup");
            this._columnDropPopup = (CommonPopup)GetTemplateChild("ColumnDropPopup");
            this._toolTipPopup = (CommonPopup)GetTemplateChild("ToolTipPopup");
            this._root = (Panel)GetTemplateChild("RootElement");
            this._innerPanel = (Panel)GetTemplateChild("InnerPanel");
            this._header = (Panel)GetTemplateChild("DataGridHeaderContainer");
            this._footer = (Panel)GetTemplateChild("DataGridFooter");
            this._scrollViewer = (ScrollViewer)GetTemplateChild("RowsScroller");
            this._horizontalScrollBar = (ScrollBar)GetTemplateChild("RowsHorizontalScrollBar");
            this._verticalScrollBar = (ScrollBar)GetTemplateChild("RowsVerticalScrollBar");

            if (this._scrollViewer != null)
            {
                this._scrollViewer.SetValue(ComponentArt.Silverlight.UI.Utils.MouseWheel.IgnoreProperty, true);
                this._scrollViewer.SizeChanged += new SizeChangedEventHandler(RowsScrollViewer_SizeChanged);
                this._scrollViewer.LayoutUpdated += new EventHandler(RowsScrollViewer_LayoutUpdated);
            }

            if (this.LoadingContent != null)
            {
                Panel oPanel = (Panel)GetTemplateChild("InnerPanelUnloaded");
                if (oPanel != null)
                {
                    oPanel.Children.Clear();
                    oPanel.Children.Add(new ContentPresenter() { Content = this.LoadingContent });
                }
            }

            // Tooltip
            if (this._toolTipPopup != null && this._toolTipPopup.Child is FrameworkElement)
            {
                (this._toolTipPopup.Child as FrameworkElement).MouseLeave += DataGridToolTip_MouseLeave;
                (this._toolTipPopup.Child as FrameworkElement).MouseLeftButtonDown += DataGridToolTip_MouseLeftButtonDown;
                (this._toolTipPopup.Child as FrameworkElement).MouseLeftButtonUp += DataGridToolTip_MouseLeftButtonUp;
            }

            if (this._horizontalScrollBar != null && this._scrollViewer != null)
            {
                this._horizontalScrollBar.Minimum = 0;
                this._horizontalScrollBar.Maximum = this._scrollViewer.ScrollableWidth;
                this._horizontalScrollBar.ViewportSize = this._scrollViewer.ViewportWidth;
                this._horizontalScrollBar.SmallChange = 5;
                this._horizontalScrollBar.LargeChange = 40;
                this._horizontalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DataGridHorizontalScrollBar_ValueChanged);

                // The bar is shown when forced to Visible, or in Auto mode when content overflows
                // at template time.
                if (this.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible || (this.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto && this._horizontalScrollBar.Maximum > 0))
                {
                    this._horizontalScrollBar.Visibility = Visibility.Visible;
                }
            }
            if (this._verticalScrollBar != null && this._scrollViewer != null)
            {
                this._verticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DataGridVerticalScrollBar_ValueChanged);
                this.UpdateVerticalScrollbar();
            }
            

            Button oButton = (Button)GetTemplateChild("FirstButton");
            if (oButton != null)
            {
                oButton.Click += new RoutedEventHandler(PagerButton_Click);
                oButton.MouseEnter += new MouseEventHandler(PagerButton_MouseEnter);
                oButton.MouseLeave += new MouseEventHandler(PagerButton_MouseLeave);
                // First and Last appear only in Default and ButtonsOnly modes. Previous and Next
                // are hidden only in SliderOnly and None, and the slider shows in SliderOnly and
                // Default.
                oButton.Visibility = (this.PagerMode == DataGridPagerMode.ButtonsAndSlider || this.PagerMode == DataGridPagerMode.ButtonsOnly ? Visibility.Visible : Visibility.Collapsed);
            }
            oButton = (Button)GetTemplateChild("PreviousButton");
            if (oButton != null)
            {
                oButton.Click += new RoutedEventHandler(PagerButton_Click);
                oButton.MouseEnter += new MouseEventHandler(PagerButton_MouseEnter);
                oButton.MouseLeave += new MouseEventHandler(PagerButton_MouseLeave);
                oButton.Visibility = (this.PagerMode == DataGridPagerMode.SliderOnly || this.PagerMode == DataGridPagerMode.None ? Visibility.Collapsed : Visibility.Visible);
            }
            oButton = (Button)GetTemplateChild("NextButton");
            if (oButton != null)
            {
                oButton.Click += new RoutedEventHandler(PagerButton_Click);
                oButton.MouseEnter += new MouseEventHandler(PagerButton_MouseEnter);
                oButton.MouseLeave += new MouseEventHandler(PagerButton_MouseLeave);
                oButton.Visibility = (this.PagerMode == DataGridPagerMode.SliderOnly || this.PagerMode == DataGridPagerMode.None ? Visibility.Collapsed : Visibility.Visible);
            }
            oButton = (Button)GetTemplateChild("LastButton");
            if (oButton != null)
            {
                oButton.Click += new RoutedEventHandler(PagerButton_Click);
                oButton.MouseEnter += new MouseEventHandler(PagerButton_MouseEnter);
                oButton.MouseLeave += new MouseEventHandler(PagerButton_MouseLeave);
                oButton.Visibility = (this.PagerMode == DataGridPagerMode.ButtonsAndSlider || this.PagerMode == DataGridPagerMode.ButtonsOnly ? Visibility.Visible : Visibility.Collapsed);
            }

            this._slider = (DataGridSlider)GetTemplateChild("PageSlider");
            if (_slider != null)
            {
                _slider.ThumbDragStarted += PageSlider_ThumbDragStarted;
                _slider.ThumbDragCompleted += PageSlider_ThumbDragCompleted;
                _slider.ValueChanged += PageSlider_ValueChanged;
                _slider.Visibility = (this.PagerMode == DataGridPagerMode.SliderOnly || this.PagerMode == DataGridPagerMode.ButtonsAndSlider ? Visibility.Visible : Visibility.Collapsed);
            }

            this._searchBox = (TextBox)GetTemplateChild("DataGridSearchBox");
            if (this._searchBox != null)
            {
                this._searchBox.KeyDown += DataGridSearchBox_KeyDown;
                this._searchBox.GotFocus += DataGridSearchBox_GotFocus;
                this._searchBox.LostFocus += DataGridSearchBox_LostFocus;
                this._searchBoxWatermark = (FrameworkElement)GetTemplateChild("DataGridSearchBoxWatermark");
                if (this._searchBoxWatermark != null)
                {
                    (this._searchBoxWatermark as TextBlock).Text = this.SearchBoxWatermarkText == null ? "Search..." : this.SearchBoxWatermarkText;
                    if (this._searchBox.Visibility == Visibility.Visible && this._searchBox.Text == "")
                        this._searchBoxWatermark.Visibility = Visibility.Visible;
                }
            }
           
            // The flag is set before the data is replayed, so ReactToItemsSourceChange sees the
            // template parts as ready.
            _templateApplied = true;

            // Data can arrive before the template is applied. In that case it was only marked as
            // loaded, and it is rendered now that the template parts exist.
            if (_dataLoaded)
                ReactToItemsSourceChange();
            else
            {
                if (this._initialized)
                    this.UpdateHeaderInfo();
                this.UpdateFooterInfo();
            }
        }

        private void DataGridSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this._searchBoxWatermark != null)
                this._searchBoxWatermark.Visibility = Visibility.Collapsed;
        }

        private void DataGridSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Search runs when focus leaves the box as well as on Enter. The watermark returns
            // only when the box is left empty.
            Search((sender as TextBox).Text);
            if ((sender as TextBox).Text == "" && this._searchBoxWatermark != null)
                this._searchBoxWatermark.Visibility = Visibility.Visible;
        }

        private void DataGridSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search((sender as TextBox).Text);
                // Marks Enter as handled so it is not processed again by parent elements.
                e.Handled = true;
            }
        }

        private void DataGridToolTip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try {
            ((((sender as FrameworkElement).Parent as Popup)).Tag as DataGridCell).OwningRow.RaiseMouseLeftButtonDown(e);
            }catch{}

        }
        
        private void DataGridToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((((sender as FrameworkElement).Parent as Popup)).Tag as DataGridCell).OwningRow.RaiseMouseLeftButtonUp(e);
            }
            catch { }
        }

        private void DataGridToolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseTextOverflowToolTip();
        }
        #endregion

        #region Reset Functions
        /// <summary>
        /// Puts the DataGrid in a loading state, changing the control's layout.
        /// </summary>
        public void ShowLoading()
        {
            // Switches to the Loading visual state and starts the spinner. HideLoading pauses it
            // rather than removing it, so it can be started again.
            VisualStateManager.GoToState(this, "Loading", true);
            Spinner oSpinner = GetTemplateChild("LoadingSpinner") as Spinner;
            if (oSpinner != null)
                oSpinner.Start();
        }

        /// <summary>
        /// Changes the DataGrid layout to the one visible right after being loaded.
        /// </summary>
        public void HideLoading()
        {
            VisualStateManager.GoToState(this, "Loaded", true);
            Spinner oSpinner = GetTemplateChild("LoadingSpinner") as Spinner;
            if (oSpinner != null)
                oSpinner.Pause();
        }

        /// <summary>
        /// Unloads the client-side datagrid. It is really useful when client-side data compile/processing is
        /// expected to take several seconds on the server, and there is no point in displaying a "No data" view.
        /// Loading indicator is activated.
        /// </summary>
        public void Unload()
        {
            Unload(false);
        }

        /// <summary>
        /// Unloads the client-side datagrid. It is really useful when client-side data compile/processing is
        /// expected to take several seconds on the server, and there is no point in displaying a "No data" view.
        /// </summary>
        /// <param name="bRevertToLoadingState">Controls whether to revert to loading content view</param>
        public void Unload(bool bRevertToLoadingState)
        {
            // Unload clears the loaded groups and rows and the rendered row elements; columns and
            // the other collections are left in place.
            _loadedGroups.Clear();
            _loadedRows.Clear();
            _displayRows.Clear();
            if (bRevertToLoadingState)
                ShowLoading();
            if (this._rows != null)
            {
                this._rows.Children.Clear();
                // The row panel is remeasured and the scroller laid out at once, so the emptied
                // view and scroll extents take effect immediately.
                this._rows.InvalidateMeasure();
                if (this._scrollViewer != null)
                    this._scrollViewer.UpdateLayout();
            }
        }

        private void UpdateHorizontalScrollbar()
        {
            // The horizontal bar is only recalculated in Normal column resizing mode.
            if (this._horizontalScrollBar != null && this._scrollViewer != null && this.ColumnResizingMode == DataGridColumnResizingMode.Normal)
            {
                this._horizontalScrollBar.Minimum = 0;
                this._horizontalScrollBar.Maximum = this._scrollViewer.ScrollableWidth;
                this._horizontalScrollBar.ViewportSize = this._scrollViewer.ViewportWidth;
                // In Auto mode the bar is shown only while content is wider than the viewport;
                // Visible and Hidden keep their set state.
                if (this.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto)
                    this._horizontalScrollBar.Visibility = (this._horizontalScrollBar.Maximum > 0 ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        private void UpdateVerticalScrollbar()
        {
            if (this._verticalScrollBar != null)
            {
                if (this.VerticalScrollBarVisibility == ScrollBarVisibility.Auto)
                {
                    Visibility oPreviousVisibility = this._verticalScrollBar.Visibility;
                    if (VerticalScrollMode == DataGridVerticalScrollMode.Live)
                    {
                        this._verticalScrollBar.Minimum = 0;
                        this._verticalScrollBar.Maximum = this._scrollViewer.ScrollableHeight;
                        this._verticalScrollBar.ViewportSize = this._scrollViewer.ViewportHeight;
                        this._verticalScrollBar.LargeChange = this._scrollViewer.ViewportHeight;
                        // Uses 23 px as the line step until a real row height has been measured.
                        this._verticalScrollBar.SmallChange = (this._rowHeight > 0 ? this._rowHeight : 23);
                        this._verticalScrollBar.Visibility = (this._scrollViewer.ScrollableHeight > 0 ? Visibility.Visible : Visibility.Collapsed);
                    }
                    else if (VerticalScrollMode == DataGridVerticalScrollMode.OnDemand)
                    {
                        this._verticalScrollBar.Minimum = 0;
                        // In OnDemand mode the bar works in records rather than pixels. With row
                        // details off, the maximum is RecordCount minus PageSize, so the thumb at
                        // its end shows the last full page. For example, 100 records and a
                        // PageSize of 20 give a maximum of 80 and a viewport of 20. With details
                        // on, every record can be scrolled to the top, so the maximum is
                        // RecordCount minus 1.
                        this._verticalScrollBar.Maximum = (this.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed || this.RowDetailsTemplate == null ? RecordCount - PageSize : RecordCount - 1);
                        this._verticalScrollBar.LargeChange = PageSize;
                        this._verticalScrollBar.SmallChange = 1;
                        this._verticalScrollBar.ViewportSize = PageSize;
                        this._verticalScrollBar.Value = RecordOffset;
                        this._verticalScrollBar.Visibility = (RecordCount > PageSize ? Visibility.Visible : Visibility.Collapsed);
                    }
                    // When the bar appears or disappears, the width left for data changes by the
                    // bar's width. Rows, groups and headings are resized to match.
                    if (this._verticalScrollBar.Visibility != oPreviousVisibility)
                    {
                        // A _totalDataWidth of 0 means no width has been measured yet, so there is
                        // nothing to adjust.
                        if (this._totalDataWidth > 0)
                        {
                            // Before the first layout ActualWidth is 0, so no width is moved. Once
                            // measured, the bar's margins count as well. For example, a 17 px bar
                            // with margins of 1 on each side takes 19 px.
                            double oScrollBarWidth = (this._verticalScrollBar.ActualWidth > 0 ? (this._verticalScrollBar.ActualWidth + this._verticalScrollBar.Margin.Right + this._verticalScrollBar.Margin.Left) : 0);
                            if (this._verticalScrollBar.Visibility == Visibility.Visible)
                                _totalDataWidth -= oScrollBarWidth;
                            else
                                _totalDataWidth += oScrollBarWidth;

                            if (this._rows != null)
                            {
                                foreach (Object oChildElement in this._rows.Children)
                                {
                                    if (oChildElement is DataGridRow)
                                        (oChildElement as DataGridRow).AdjustSize();
                                    else if (oChildElement is DataGridGroup)
                                        (oChildElement as DataGridGroup).AdjustSize();
                                }
                            }
                            this.RenderColumnHeadings();
                        }
                    }
                }
                else
                {
                    // Outside Auto the setting maps directly. Hidden collapses the bar, and
                    // Disabled keeps it visible but not usable.
                    this._verticalScrollBar.Visibility = (this.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden ? Visibility.Collapsed : Visibility.Visible);
                    this._verticalScrollBar.IsEnabled = (this.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? false : true);
                }
            }
        }

        #endregion

        private void RowsScrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            // In Live mode the vertical bar follows the scroller's pixel extents, so it is
            // re-synced after every layout pass. OnDemand mode is updated from record counts
            // elsewhere.
            if (this.VerticalScrollMode == DataGridVerticalScrollMode.Live && this.VerticalScrollBarVisibility != ScrollBarVisibility.Hidden)
                this.UpdateVerticalScrollbar();
            if (this.HorizontalScrollBarVisibility != ScrollBarVisibility.Hidden)
                this.UpdateHorizontalScrollbar();
        }

        private void RowsScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width != e.PreviousSize.Width)
            {
                if (this.ColumnResizingMode == DataGridColumnResizingMode.Distribute)
                {
                    // In Distribute resizing mode the data width follows the scroller's width, so
                    // rows and groups are resized on every width change.
                    _totalDataWidth = e.NewSize.Width;
                    if (this._rows != null)
                    {
                        foreach (Object oChildElement in this._rows.Children)
                        {
                            if (oChildElement is DataGridRow)
                                (oChildElement as DataGridRow).AdjustSize();
                            else if (oChildElement is DataGridGroup)
                                (oChildElement as DataGridGroup).AdjustSize();
                        }
                    }
                    if (this._columnHeadings != null)
                        this._columnHeadings.Width = Math.Max(Columns.Count * 10, _totalDataWidth - _totalIndentWidth);
                }
                this.UpdateHorizontalScrollbar();
            }
            if (e.NewSize.Height != e.PreviousSize.Height)
            {
                if (this.AutoAdjustPageSize && _rowHeight > 0)
                    PageSize = (int)Math.Floor(this._scrollViewer.ViewportHeight / _rowHeight);
                this.UpdateVerticalScrollbar();
            }
            // The first data request to the service is sent only once the scroller has a size.
            // Page size can depend on the viewport height, and _sizeSet makes sure this request is
            // sent only once.
            if (!_sizeSet && SoaServiceUrl != null)
                SendSoaRequest(new DataGridNeedDataCancelEventArgs(this).CreateSoaRequest());
            _sizeSet = true;
        }
        #endregion
    }

    #endregion
}
