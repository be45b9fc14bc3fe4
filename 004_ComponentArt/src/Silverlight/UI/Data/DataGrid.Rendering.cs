/*
 * Draws the grid's visible page into the template's rows container, builds the heading row, and
 * drives the slide of placeholder rows shown while the vertical scroller is dragged. Render picks
 * a path by running mode (callback pages against client-side paging by RecordOffset), by whether
 * groups are loaded, and by whether virtualization reuses row controls. It then updates the
 * scrollbar, builds the headings when none exist yet, and builds the scroll animation panel.
 * RenderColumnHeadings lays out three side-by-side grids for grouping indents, column headers and
 * a spacer over the vertical scrollbar. GoToScrollAnimationOffset starts a timer-driven easing
 * chain whose steps are marshalled to the UI thread, and a version counter under a shared lock
 * lets a newer request or HideScrolling end an older chain.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
	/// Represents a Control that eases the process of displaying tabular data.
	/// </summary>
    public partial class DataGrid : Control, UI.IControl, IDisposable, IDropTarget
    {
        internal void Render()
        {
			HideLoading();
			StackPanel rows = (StackPanel)GetTemplateChild("RowsContainer");
			if (rows == null) return;
			// Kept in a field because RenderScrollerAnimation derives the row height from this
			// panel.
			_rows = rows;

            // With horizontal scrolling hidden the data fills the viewport, so the viewer's width
            // (or the inner panel's when there is no viewer) becomes the data width that sizes the
            // header grid.
            if (_totalDataWidth == 0 && HorizontalScrollBarVisibility == ScrollBarVisibility.Hidden)
				_totalDataWidth = _scrollViewer != null ? _scrollViewer.ActualWidth : _innerPanel.ActualWidth;

			// One Indent per grouping plus one for the row-details expander column; for example 2
			// groupings, Indent 20 and expandable details give 60.
			_totalIndentWidth = Groupings.Count * Indent.Value;
			if (RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Expandable && RowDetailsTemplate != null)
				_totalIndentWidth += Indent.Value;
			
			// Built from the columns visible at this moment and reused as long as the field stays
			// non-null.
			if (_displayColumns == null)
			{
				_displayColumns = new DataGridColumnCollection(this);
				foreach (DataGridColumn c in Columns)
					if (c.Visibility == Visibility.Visible)
						_displayColumns.Add(c);
			}
			
			foreach (UIElement child in rows.Children)
				if (child is DataGridGroup) ((DataGridGroup)child).Clean();

			// Without virtualization the container is emptied and refilled on each pass; with it,
			// row controls are kept and rebound below.
			if (!EnableVirtualization)
				rows.Children.Clear();

			// Callback mode holds only the requested page; client mode holds every record and
			// pages through them by RecordOffset below.
			if (RunningMode == DataGridRunningMode.Callback)
			{
				if (_loadedGroups != null && _loadedGroups.Count > 0)
				{
					// Grouped output is rebuilt from scratch even under virtualization.
					if(EnableVirtualization)
						rows.Children.Clear();

					// The access index entry for the page's first line gives the group it lies in,
					// how many of that group's lines to skip, and whether the line is a header.
					if (_groupAccessIndex != null && _groupAccessIndex.Count > 0)
					{
						int i = PageSize;			// value counter
						DataGridGroup group = _groupAccessIndex[RecordOffset].StartGroup;
						int skip = _groupAccessIndex[RecordOffset].Skip;
						// Each group rendered counts its header line, so a page starting inside a
						// group also has room for the headers repeated above it.
						i += group.Depth + (_groupAccessIndex[RecordOffset].IsHeader ? 0 : 1);
						// For example PageSize 10 with a page starting on a data row inside a
						// depth-1 group gives i = 12; rendering starts from the group's top-level
						// ancestor so its enclosing headers are drawn too.
						DataGridGroup parent = group;
						while (parent.ParentGroup != null)
							parent = parent.ParentGroup;

						int start = _loadedGroups.IndexOf(parent);
						// Each top-level group receives the start group and skip only on the first
						// call, plus the number of lines still allowed, and returns how many it
						// used; j sums these until the budget i is spent or the groups run out.
						for (int j = 0, k = start; k < _loadedGroups.Count && j < i; k++)
						{
							parent = _loadedGroups[k];
							rows.Children.Add(parent);
							j += parent.Render(group, skip, (i - j));
							group = null;
							skip = 0;
						}
					}
					else
					{
						// Without an access index the page is assembled by merging collapsed
						// groups into the loaded sequence; value holds the last rendered group's
						// value and pos the current position.
						object value = null;
						int pos = RecordOffset;
						int ind = 0;
						bool used = false;
						do
						{
							used = false;
							foreach (DataGridGroup group in _collapsedGroups)
							{
								// A collapsed group goes in where its recorded render index equals
								// pos or right after the group whose value it recorded as
								// preceding; the IndexOf check stops it being added twice.
								if (group._renderIndex == pos || (group._precedingGroupValue != null && group._precedingGroupValue.Equals(value)))
								{
									if (rows.Children.IndexOf(group) < 0)
									{
										group.Clean();
										rows.Children.Add(group);
										group.Render();
										value = group.Value;
										used = true;
									}
								}
							}
							if (!used)
							{
								if (_loadedGroups.Count > ind)
								{
									DataGridGroup group = _loadedGroups[ind];
									group.Clean();
									rows.Children.Add(group);
									group.Render();
									value = group.Value;
									used = true;
									ind++;
								}
								else
								{
									// Once loaded groups run out, the collapsed group whose value
									// comes next in its grouping's direction is chosen: for
									// Ascending the smallest value above value, for Descending the
									// largest below it. Example: ascending, value 5, candidates 9,
									// 7 and 3 selects 7.
									DataGridGroup select = null;
									foreach (DataGridGroup group in _collapsedGroups)
									{
										if (group.Value is IComparable && rows.Children.IndexOf(group) < 0 && rows.Children.Count > 0)
										{
											if ((Groupings[group.Depth].Direction == SortDirection.Ascending &&
													(select == null || ((IComparable)group.Value).CompareTo(select.Value) < 0) &&
													((IComparable)group.Value).CompareTo(value) > 0) ||
												(Groupings[group.Depth].Direction == SortDirection.Descending &&
													(select == null || ((IComparable)group.Value).CompareTo(select.Value) > 0) &&
													((IComparable)group.Value).CompareTo(value) < 0))
												select = group;
										}
									}
									if (select != null)
									{
										select.Clean();
										rows.Children.Add(select);
										select.Render();
										used = true;
										value = select.Value;
									}
								}
							}
							// The loop ends on the first pass that adds nothing.
							pos++;
						} while (used);
					}
				}
				else if (EnableVirtualization)
				{
					for (int i = 0; i < PageSize; i++)
					{
						// A slot holding anything other than a row causes it and every later child
						// to be removed, so slots from i onward are fresh rows.
						if (rows.Children.Count > i && !(rows.Children[i] is DataGridRow))
							while (rows.Children.Count > i)
								rows.Children.RemoveAt(i);
						if (rows.Children.Count <= i)
							rows.Children.Add(new DataGridRow(this));
						// Slots past the end of the list are collapsed rather than removed, so a
						// later fuller page can reuse them.
						if (_itemsList.Count > i)
						{
							(rows.Children[i] as DataGridRow).DataContext = _itemsList[i];
							(rows.Children[i] as DataGridRow).Render();
							(rows.Children[i] as DataGridRow).Visibility = Visibility.Visible;
						}
						else
							(rows.Children[i] as DataGridRow).Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					foreach (DataGridRow row in _loadedRows)
					{
						rows.Children.Add(row);
						row.Render();
					}
				}
			}
			else
			{
				int start = RecordOffset;
				int end = start + PageSize;
				if (_loadedGroups != null && _loadedGroups.Count > 0)
				{
					if (EnableVirtualization)
						rows.Children.Clear();

					if (_groupAccessIndex != null && _groupAccessIndex.Count > 0)
					{
						int i = PageSize;			// value counter
						DataGridGroup group = _groupAccessIndex[start].StartGroup;
						int skip = _groupAccessIndex[start].Skip;
						// Each group rendered counts its header line, so a page starting inside a
						// group also has room for the headers repeated above it.
						i += group.Depth + (_groupAccessIndex[start].IsHeader ? 0 : 1);
						DataGridGroup parent = group;
						while (parent.ParentGroup != null)
							parent = parent.ParentGroup;

						int startPos = _loadedGroups.IndexOf(parent);
						for (int j = 0, k = startPos; k < _loadedGroups.Count && j < i; k++)
						{
							parent = _loadedGroups[k];
							rows.Children.Add(parent);
							j += parent.Render(group, skip, (i - j));
							group = null;
							skip = 0;
						}
					}
					else if (GroupingMode != DataGridGroupingMode.ConstantRows)
					{
						// Paging here counts whole top-level groups: RecordOffset 2 with PageSize
						// 3 renders groups 2 to 4.
						for (int i = start; i < end && i < _loadedGroups.Count; i++)
						{
							rows.Children.Add(_loadedGroups[i]);
							_loadedGroups[i].Render();
						}
					}
				}
				else if (EnableVirtualization)
				{
					// Slots beyond the page are hidden; PageSize 20 with RecordCount 5 collapses
					// every slot from 5 on.
					for (int i = Math.Min(PageSize, RecordCount); i < rows.Children.Count; i++)
						rows.Children[i].Visibility = Visibility.Collapsed;
					for (int i = 0; i < Math.Min(PageSize, RecordCount); i++)
					{
						if (rows.Children.Count > i && !(rows.Children[i] is DataGridRow))
							while (rows.Children.Count > i)
								rows.Children.RemoveAt(i);
						if (rows.Children.Count <= i)
							rows.Children.Add(new DataGridRow(this));
						// Slot i shows record RecordOffset + i; with RecordOffset 40, slot 0 shows
						// item 40.
						if (_itemsList.Count > (i + RecordOffset))
						{
							(rows.Children[i] as DataGridRow).DataContext = _itemsList[i + RecordOffset];
							(rows.Children[i] as DataGridRow).Render();
							(rows.Children[i] as DataGridRow).Visibility = Visibility.Visible;
						}
						else
							(rows.Children[i] as DataGridRow).Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					// Without virtualization _displayRows holds every row and the page is the
					// slice from RecordOffset to RecordOffset + PageSize.
					for (int i = start; i < end && i < _displayRows.Count; i++)
					{
						rows.Children.Add(_displayRows[i]);
						_displayRows[i].Render();
					}
				}
			}

			// render after rows to make sure measures don't account for rows
			UpdateVerticalScrollbar();
            if (_columnHeadings == null)
            {
                // Forces a layout pass so ActualWidth values read while building the headings,
                // such as the vertical scrollbar's, are current.
                rows.UpdateLayout();
                RenderColumnHeadings();
            }
			
			// RenderScrollerAnimation leaves the field null when the template part is missing, so
			// a later Render tries again.
			if (_scrollAnimation == null
				&& VerticalScrollBarVisibility != ScrollBarVisibility.Hidden) RenderScrollerAnimation();

            _rendered = true;
        }

        /// <summary>
        /// HeadingsContainer's children are read by position: index 0 is the indent grid, 1 the
        /// column header grid and 2 the scrollbar spacer, so they must be added in that order.
        /// </summary>
        internal void RenderColumnHeadings()
        {
            if (_displayColumns == null) return;
			Grid headings = (Grid)GetTemplateChild("HeadingsContainer");
            if (headings == null) return;
			
			Grid disp;
            if (headings.Children.Count == 0)
            {
                disp = new Grid();
                disp.SetValue(Grid.ColumnProperty, 0);
                headings.Children.Add(disp);
            }
			else
				disp = (Grid)headings.Children[0];
			
			// The indent grid is rebuilt on every call so it follows the current grouping count
			// and filter row.
			disp.ColumnDefinitions.Clear();
			disp.RowDefinitions.Clear();
			disp.Children.Clear();
			if (ShowColumnFilters)
			{
				disp.RowDefinitions.Add(new RowDefinition());
				disp.RowDefinitions.Add(new RowDefinition());
			}
			
			foreach (DataGridGrouping g in Groupings)
			{
				disp.ColumnDefinitions.Add(new ColumnDefinition { Width = Indent });
				
				// A header with no column fills each indent cell, with a matching filter cell when
				// filters are shown.
				DataGridColumnHeader dummy = new DataGridColumnHeader(this, null);
				dummy.SetValue(Grid.ColumnProperty, disp.ColumnDefinitions.Count - 1);
				disp.Children.Add(dummy);
				
				if (ShowColumnFilters)
				{
					DataGridColumnFilterHeader dummyFilter = new DataGridColumnFilterHeader(this, null);
					dummyFilter.SetValue(Grid.ColumnProperty, disp.ColumnDefinitions.Count - 1);
					dummyFilter.SetValue(Grid.RowProperty, 1);
					disp.Children.Add(dummyFilter);
				}
			}
			_totalIndentWidth = Indent.Value * Groupings.Count;

			if (RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Expandable && RowDetailsTemplate != null)
			{
				disp.ColumnDefinitions.Add(new ColumnDefinition { Width = Indent });
				
				DataGridColumnHeader dummy = new DataGridColumnHeader(this, null);
				dummy.SetValue(Grid.ColumnProperty, disp.ColumnDefinitions.Count - 1);
				disp.Children.Add(dummy);
				
				if (ShowColumnFilters)
				{
					DataGridColumnFilterHeader dummyFilter = new DataGridColumnFilterHeader(this, null);
					dummyFilter.SetValue(Grid.ColumnProperty, disp.ColumnDefinitions.Count - 1);
					dummyFilter.SetValue(Grid.RowProperty, 1);
					disp.Children.Add(dummyFilter);
				}
				
				_totalIndentWidth += Indent.Value;
			}
			
			double fixed_total = 0;
            // The header grid is built only while none exists; afterwards only filter visibility
            // is toggled, and fixed_total stays 0.
            if (_columnHeadings == null)
            {
                Grid grid = new Grid();
                grid.SetValue(Grid.ColumnProperty, 1);
                grid.HorizontalAlignment = HorizontalAlignment.Left;
				
				headings.Children.Add(grid);
				if (ShowColumnFilters)
				{
					grid.RowDefinitions.Add(new RowDefinition());
					grid.RowDefinitions.Add(new RowDefinition());
				}
				
				foreach (DataGridColumn c in _displayColumns)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition());
					int ind = grid.ColumnDefinitions.Count - 1;
					grid.ColumnDefinitions[ind].Width = c.Width;
					// Only absolute widths count: widths 100, 150 and a star width give 250.
					fixed_total += c.Width.IsAbsolute ? c.Width.Value : 0;

					DataGridColumnHeader h = new DataGridColumnHeader(this, c);
					h.Content = c.Header;
					h.Tag = c;
					h.SetValue(Grid.ColumnProperty, ind);
					grid.Children.Add(h);

					if (ShowColumnFilters)
					{
						DataGridColumnFilterHeader filter = new DataGridColumnFilterHeader(this, c);
						filter.Tag = c;
						filter.SetValue(Grid.ColumnProperty, ind);
						filter.SetValue(Grid.RowProperty, 1);
						grid.Children.Add(filter);
					}
				}
				_columnHeadings = grid;
			}
			else
				foreach (UIElement child in _columnHeadings.Children)
				{
					FrameworkElement ch = (FrameworkElement)child;
					if (ch is DataGridColumnFilterHeader)
						(ch as DataGridColumnFilterHeader).Visibility = ShowColumnFilters ? Visibility.Visible : Visibility.Collapsed;
				}
			
			Grid verticalColHeading;
			if (headings.Children.Count < 3)
			{
				verticalColHeading = new Grid();
				verticalColHeading.SetValue(Grid.ColumnProperty, 2);
				headings.Children.Add(verticalColHeading);
			}
			else
				verticalColHeading = (Grid)headings.Children[2];
			
			verticalColHeading.Children.Clear();
			verticalColHeading.RowDefinitions.Clear();
			verticalColHeading.ColumnDefinitions.Clear();
			if (ShowColumnFilters)
			{
				verticalColHeading.RowDefinitions.Add(new RowDefinition());
				verticalColHeading.RowDefinitions.Add(new RowDefinition());
			}
			if (_verticalScrollBar != null && _verticalScrollBar.Visibility == Visibility.Visible)
			{
				verticalColHeading.Visibility = Visibility.Visible;
				
				// Scrollbar width plus its horizontal margins, or 0 before it is measured; 17 + 1
				// + 1 gives 19, stored as _totalOutdentWidth.
				double viewPortScrollBarWidth = _verticalScrollBar.ActualWidth > 0 ? _verticalScrollBar.ActualWidth + _verticalScrollBar.Margin.Left + _verticalScrollBar.Margin.Right : 0;
				
                verticalColHeading.Width = _totalOutdentWidth = viewPortScrollBarWidth;
				
				DataGridColumnHeader dummy = new DataGridColumnHeader(this, null);
				verticalColHeading.Children.Add(dummy);
				
				if (ShowColumnFilters)
				{
					DataGridColumnFilterHeader dummyFilter = new DataGridColumnFilterHeader(this, null);
					dummyFilter.SetValue(Grid.RowProperty, 1);
					verticalColHeading.Children.Add(dummyFilter);
				}
                
			}
            else
            {
                verticalColHeading.Visibility = Visibility.Collapsed;
                _totalOutdentWidth = 0;
            }
			
			// set the width of the column heading grid
			if (_totalDataWidth == 0)
			{
				// An unset Width is NaN, so the comparison fails and _totalDataWidth stays 0.
				if (HorizontalScrollBarVisibility != ScrollBarVisibility.Hidden && fixed_total > 0)
					_totalDataWidth = fixed_total;
				else if (Width > 0)
					_totalDataWidth = Width;
			}
			// The header grid spans the data width less the indents, e.g. 600 − 40 = 560; a
			// non-positive result leaves its width unchanged.
			if (_totalDataWidth - _totalIndentWidth > 0)
			    _columnHeadings.Width = _totalDataWidth - _totalIndentWidth;
        }
		
		/// <summary>
		/// Fills the animation panel with blank placeholder rows that slide while the scroller is
		/// dragged.
		/// </summary>
		internal void RenderScrollerAnimation()
		{
			_scrollAnimation = (Panel)GetTemplateChild("RowsScrollAnimation");
			if (_scrollAnimation == null) return;
			
			_scrollAnimation.Children.Clear();
			// Average height of the rendered children, or 18 when there are none.
			_rowHeight = _rows.Children.Count > 0 ? _rows.ActualHeight / _rows.Children.Count : 18;
			// Two viewports' worth capped at 50: a 360 viewport with 18 rows gives 40, a 600
			// viewport gives 66 and is capped at 50.
			int children = (int)Math.Min(50, _scrollViewer.ActualHeight / _rowHeight * 2);
			for (int i = 0; i < children; i++)
			{
				DataGridRow row = new DataGridRow(this);
				row.HorizontalAlignment = HorizontalAlignment.Stretch;
				row.Height = _rowHeight;
				row.DataContext = "";
				_scrollAnimation.Children.Add(row);
			}
		}

		internal void HideScrolling()
		{
			// Raising the version makes any pending timer callback return at its version check.
			lock (_scrollSlideLock)
			{
				_scrollSlideVersion++;
				if (_scrollSlideTimer != null)
					_scrollSlideTimer.Change(Timeout.Infinite, Timeout.Infinite);
			}
			if (_scrollerPopup != null)
				_scrollerPopup.IsOpen = false;
			VisualStateManager.GoToState(this, "Normal", true);
			_scrolling = false;
		}

		/// <summary>
		/// Runs on a timer thread; the state carries the goal offset and the version of the chain
		/// it belongs to.
		/// </summary>
		private void DataGridScrollSlideTimer_Callback(object state)
		{
			object[] args = (object[])state;
			double goal = (double)args[0];
			int version = (int)args[1];
			lock (_scrollSlideLock)
			{
			// A chain superseded by a newer request or by HideScrolling ends here.
			if (version != _scrollSlideVersion) return;
			// dir is +1 or −1; equal offsets give NaN, but then the first branch below applies.
			double dir = (goal - _lastOffset) / Math.Abs(goal - _lastOffset);
			double result;
			
			// Near the goal it snaps, within half a row it moves 1 px, otherwise 70% of the way to
			// a point 0.3 row short of the goal. With row height 20, from 0 toward 100: 65.8,
			// 85.54, 91.46, then 1 px per tick until within 1 px.
			if (Math.Abs(goal - _lastOffset) < 1)
				result = goal;
			else if (Math.Abs(goal - _lastOffset) < _rowHeight * 0.5)
				result = _lastOffset + dir;
			else
			{
				result = _lastOffset + ((goal - dir * 0.3 * _rowHeight - _lastOffset) * 0.7);
			}
			
			// UI elements must be touched on the UI thread; _lastOffset changes only when this
			// dispatched call runs.
			Dispatcher.BeginInvoke(() => SetScrollAnimationOffset(result));

			if (result != goal)
			{
				if (_scrollSlideTimer != null)
					_scrollSlideTimer.Change(Timeout.Infinite, Timeout.Infinite);
				// Each step schedules one further one-shot tick 20 ms later with the same goal and
				// version, after stopping the previous timer.
				_scrollSlideTimer = new Timer(DataGridScrollSlideTimer_Callback, new object[] { goal, version }, 20, Timeout.Infinite);
			}
			else
			{
				if (_scrollSlideTimer != null)
					_scrollSlideTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_scrollSlideTimer = null;
			}
			}
		}
		
		internal void SetScrollAnimationOffset(double offset)
		{
			// Only the offset within one row shifts the panel, since the placeholder rows repeat:
			// row height 18 and offset 40 give a top margin of −4, while a negative offset such as
			// −10 gives +10.
			_scrollAnimation.Margin = new Thickness(0, -1 * (offset > 0 ? offset % _rowHeight : offset), 0, 0);
			_lastOffset = offset;
		}
		
		private readonly object _scrollSlideLock = new object();
		/// <summary>
		/// Identifies the current easing chain; guarded by _scrollSlideLock together with
		/// _scrollSlideTimer.
		/// </summary>
		private int _scrollSlideVersion;

		/// <summary>
		/// Starts a new chain and computes its first step at once on the calling thread; the
		/// callback takes the same lock, which Monitor allows to be re-entered.
		/// </summary>
		internal void GoToScrollAnimationOffset(double offset)
		{
			if (_scrollAnimation != null)
				lock (_scrollSlideLock)
				{
					_scrollSlideVersion++;
					DataGridScrollSlideTimer_Callback(new object[] { offset, _scrollSlideVersion });
				}
		}
		
		/// <summary>
		/// The popup opens only when a template is set; the visual state changes in any case.
		/// </summary>
		internal void ShowScrolling()
		{
			_scrolling = true;
			if (_scrollerPopup != null && ScrollerPopupTemplate != null)
				_scrollerPopup.IsOpen = true;
			VisualStateManager.GoToState(this, "Scrolling", true);
		}
    }
}
