/*
 * The grid view control of part 007. It holds the columns, the sort, group and filter rules, the
 * selection and the paging and scroll position, and renders the visible part of the current page
 * straight into one Grid: a row of column headers, then one row per item whose cells carry a
 * GridViewCellContext (item index and column), with group header rows and row details rows in
 * between. Frozen columns are always rendered first; the other columns start at the horizontal
 * scroll position, and rows start at RecordOffset. In Client mode the grid filters, sorts and
 * pages ItemsSource itself. In Callback mode it only raises the change events, and the host
 * reloads ItemsSource (Sortings, Groupings and Filters render to SQL with ToSqlString) and sets
 * RecordCount for paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
	/// <summary>
	/// Displays a list of data items in columns, with sorting, grouping, paging, filtering,
	/// selection, frozen columns and row details.
	/// </summary>
	public class GridView : Control, Common.IControl, IThemable, IPalettizable
	{
		#region Fields

		/// <summary>
		/// Columns in display order; collapsed columns are left out.
		/// </summary>
		internal List<GridViewColumn> _displayColumns = new List<GridViewColumn>();
		/// <summary>
		/// The grouping header (template part GroupingHeader): column headers dropped on it group
		/// the grid, and it holds a group box for each grouping.
		/// </summary>
		internal FrameworkElement _header;
		/// <summary>
		/// Canvas over the whole control (template part PopupCanvas) for the column drag visual
		/// and the column drop hint.
		/// </summary>
		internal Canvas _popupCanvas;
		/// <summary>
		/// Items of the current page in display order; cell contexts index into it.
		/// </summary>
		internal IEnumerable<object> _itemsList = new List<object>();

		private Grid _cells;
		private FrameworkElement _columnDrop;
		private ScrollBar _verticalScrollBar;
		private ScrollBar _horizontalScrollBar;
		private FrameworkElement _pager;
		private ButtonBase _previousPage;
		private ButtonBase _nextPage;
		private GridViewSlider _pageSlider;
		private TextBlock _pageInfo;

		private bool _refreshQueued;
		private int _currentPageIndex;
		private int _recordOffset;
		private int _firstScrollColumn;
		private int _renderedRows;
		private GridViewDataConditionCollection _filters = new GridViewDataConditionCollection();
		private HashSet<object> _expandedItems = new HashSet<object>();
		private object _dragItem;
		private Point _dragStart;

		#endregion

		public GridView()
		{
			DefaultStyleKey = typeof(GridView);
			Columns = new GridViewColumnCollection(this);
			Columns.CollectionChanged += Columns_CollectionChanged;
			SelectedColumns = new GridViewBulkObservableCollection<GridViewColumn>();
			SelectedColumns.CollectionChanged += Selection_CollectionChanged;
			SelectedItems = new GridViewBulkObservableCollection<object>();
			SelectedItems.CollectionChanged += Selection_CollectionChanged;
			Sortings = new GridViewSortingCollection();
			Groupings = new GridViewGroupingCollection();
			FrozenColumns = new ObservableCollection<GridViewColumn>();
			FrozenColumns.CollectionChanged += (s, e) => SignalRefresh();
			SizeChanged += (s, e) => Render();
		}

		#region Properties

		public GridViewColumnCollection Columns { get; private set; }
		public GridViewBulkObservableCollection<GridViewColumn> SelectedColumns { get; private set; }
		public GridViewBulkObservableCollection<object> SelectedItems { get; private set; }
		public GridViewSortingCollection Sortings { get; private set; }
		public GridViewGroupingCollection Groupings { get; private set; }
		/// <summary>
		/// Columns that stay in place at the left while the others scroll horizontally.
		/// </summary>
		public ObservableCollection<GridViewColumn> FrozenColumns { get; private set; }

		/// <summary>
		/// The filters applied to the data. Setting them returns to the first page, refreshes the
		/// grid and raises FilterChanged.
		/// </summary>
		public GridViewDataConditionCollection Filters
		{
			get { return _filters; }
			set
			{
				_filters = value ?? new GridViewDataConditionCollection();
				_currentPageIndex = 0;
				_recordOffset = 0;
				SignalRefresh();
				if (FilterChanged != null) FilterChanged(this, new GridViewFilterChangedEventArgs(_filters));
			}
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridView), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

		private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GridView grid = (GridView)d;
			if (e.OldValue is INotifyCollectionChanged) ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= grid.ItemsSource_CollectionChanged;
			if (e.NewValue is INotifyCollectionChanged) ((INotifyCollectionChanged)e.NewValue).CollectionChanged += grid.ItemsSource_CollectionChanged;
			grid.SignalRefresh();
		}

		public GridViewRunningMode RunningMode { get; set; } = GridViewRunningMode.Client;
		public GridViewSelectionMode SelectionMode { get; set; }
		public GridViewPagerMode PagerMode { get; set; }
		public GridViewRowDetailsVisibilityMode RowDetailsVisibilityMode { get; set; }
		public GridViewTextOverflowMode TextOverflowMode { get; set; }
		public DataTemplate RowDetailsTemplate { get; set; }
		public DataTemplate GroupHeaderTemplate { get; set; }
		public bool AutoGenerateColumns { get; set; } = true;
		public bool AllowGrouping { get; set; } = true;
		public bool AllowSorting { get; set; } = true;
		public bool AllowColumnResizing { get; set; } = true;
		public bool AllowColumnReordering { get; set; } = true;
		public bool AllowColumnDragging { get; set; }
		public bool AllowItemDragging { get; set; }
		/// <summary>
		/// Comma-separated names of elements on which a dragged column header raises
		/// ColumnDroppedOnTarget.
		/// </summary>
		public string ColumnDropTargets { get; set; }
		/// <summary>
		/// Comma-separated names of elements on which a dragged item raises ItemDroppedOnTarget.
		/// </summary>
		public string ItemDropTargets { get; set; }
		/// <summary>
		/// Template of the visual that follows a dragged column header; the default style sets one.
		/// </summary>
		public DataTemplate ColumnDragTemplate
		{
			get { return (DataTemplate)GetValue(ColumnDragTemplateProperty); }
			set { SetValue(ColumnDragTemplateProperty, value); }
		}

		public static readonly DependencyProperty ColumnDragTemplateProperty = DependencyProperty.Register("ColumnDragTemplate", typeof(DataTemplate), typeof(GridView), new PropertyMetadata(null));

		public Style ColumnHeaderStyle { get; set; }
		public Style GroupBoxStyle { get; set; }
		/// <summary>
		/// Height of a data row in pixels; it decides how many rows the view renders.
		/// </summary>
		public double RowHeight { get; set; } = 24;
		/// <summary>
		/// Items per page; 0 shows all items on one page.
		/// </summary>
		public int PageSize { get; set; }
		/// <summary>
		/// Number of records after filtering. Client mode sets it; in Callback mode the host sets
		/// it to the total the pages are taken from.
		/// </summary>
		public int RecordCount { get; set; }

		public int PageCount
		{
			get { return PageSize > 0 ? Math.Max(1, (RecordCount + PageSize - 1) / PageSize) : 1; }
		}

		public int CurrentPageIndex
		{
			get { return _currentPageIndex; }
			set
			{
				if (value == _currentPageIndex) return;
				_currentPageIndex = value;
				_recordOffset = 0;
				if (PageIndexChanged != null) PageIndexChanged(this, new GridViewPageIndexChangedEventArgs(value));
				SignalRefresh();
			}
		}

		/// <summary>
		/// Index, within the current page, of the first rendered item.
		/// </summary>
		public int RecordOffset
		{
			get { return _recordOffset; }
			set
			{
				if (value == _recordOffset) return;
				_recordOffset = value;
				if (RecordOffsetChanged != null) RecordOffsetChanged(this, new GridViewRecordOffsetChangedEventArgs(value));
				Render();
			}
		}

		public Brush AccentBrush
		{
			get { return (Brush)GetValue(AccentBrushProperty); }
			set { SetValue(AccentBrushProperty, value); }
		}

		public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register("AccentBrush", typeof(Brush), typeof(GridView), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 52, 9)), OnAccentBrushChanged));

		private static void OnAccentBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GridView)d).Render();
		}

		public Palette Palette
		{
			get { return GetValue(PaletteProperty) as Palette; }
			set { SetValue(PaletteProperty, value); }
		}

		public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register("Palette", typeof(Palette), typeof(GridView), new PropertyMetadata(null, OnPalettePropertyChanged));

		public Palette EffectivePalette
		{
			get { return GetValue(EffectivePaletteProperty) as Palette; }
			set { SetValue(EffectivePaletteProperty, value); }
		}

		public static readonly DependencyProperty EffectivePaletteProperty = DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(GridView), new PropertyMetadata(null, OnEffectivePalettePropertyChanged));

		static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as IPalettizable;
			if (control != null) Palette.UpdateEffectivePalette(control);
		}

		// The first ChromeAccent colour of the effective palette becomes the accent brush.
		static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as GridView;
			if (control != null && control.EffectivePalette != null && control.EffectivePalette.ChromeAccent.Count > 0)
				control.AccentBrush = new SolidColorBrush(control.EffectivePalette.ChromeAccent[0]);
		}

		public string Theme
		{
			get { return GetValue(ThemeProperty) as string; }
			set { SetValue(ThemeProperty, value); }
		}

		public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(GridView), new PropertyMetadata(null, OnThemePropertyChanged));

		public string EffectiveTheme
		{
			get { return GetValue(EffectiveThemeProperty) as string; }
			set { SetValue(EffectiveThemeProperty, value); }
		}

		public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(GridView), new PropertyMetadata(null));

		public ThemeVariant ThemeVariant
		{
			get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
			set { SetValue(ThemeVariantProperty, value); }
		}

		public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(GridView), new PropertyMetadata(default(ThemeVariant), OnThemePropertyChanged));

		public ThemeVariant EffectiveThemeVariant
		{
			get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
			set { SetValue(EffectiveThemeVariantProperty, value); }
		}

		public static readonly DependencyProperty EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(GridView), new PropertyMetadata(default(ThemeVariant)));

		static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as IThemable;
			if (control != null) Theming.UpdateTheme(control);
		}

		#endregion

		#region Events

		public event EventHandler<GridViewColumnAutoGeneratedCancelEventArgs> BeforeColumnAutoGenerated;
		public event EventHandler<GridViewGroupingChangedCancelEventArgs> BeforeGroupingChanged;
		public event EventHandler<GridViewGroupingChangedEventArgs> GroupingChanged;
		public event EventHandler<GridViewSortingChangedCancelEventArgs> BeforeSortingChanged;
		public event EventHandler<GridViewSortingChangedEventArgs> SortingChanged;
		public event EventHandler<GridViewFilterChangedEventArgs> FilterChanged;
		public event EventHandler<GridViewPageIndexChangedEventArgs> PageIndexChanged;
		public event EventHandler<GridViewRecordOffsetChangedEventArgs> RecordOffsetChanged;
		public event EventHandler<GridViewColumnEventArgs> ColumnResized;
		public event EventHandler<GridViewColumnEventArgs> ColumnReordered;
		public event EventHandler<GridViewColumnDropEventArgs> ColumnDroppedOnTarget;
		public event EventHandler<GridViewCellEventArgs> CellClick;
		public event EventHandler<GridViewItemCancelEventArgs> BeforeItemSelected;
		public event EventHandler<GridViewItemEventArgs> ItemSelected;
		public event EventHandler<GridViewItemDropEventArgs> ItemDroppedOnTarget;

		#endregion

		#region Public methods

		/// <summary>
		/// Applies grouping to the GridView based on the specified column, and at the specified sort direction.
		/// </summary>
		public void GroupBy(GridViewColumn oColumn, SortDirection oDirection)
		{
			// Any earlier grouping on the same column is removed, so each column appears only once
			// in Groupings and the new direction replaces the old one.
			for (int a = 0; a < Groupings.Count; a++)
			{
				if (Groupings[a].Column == oColumn)
				{
					Groupings.RemoveAt(a);
					a--;
				}
			}
			Groupings.Add(new GridViewGrouping(oColumn, oDirection));
			ReactToGroupingChange();
		}

		/// <summary>
		/// Sets the width of the specified column in the given unit type.
		/// </summary>
		public void SetColumnWidth(GridViewColumn oColumn, double width, GridUnitType unitType)
		{
			// Non-positive widths, or a column that has no rendered header yet, are ignored.
			if (width <= 0 || oColumn == null || oColumn._header == null) return;
			// Change the size of the grid column holding the column's header and cells
			int iGridColumn = Grid.GetColumn(oColumn._header);
			if (_cells != null && oColumn._header.Parent == _cells && _cells.ColumnDefinitions.Count > iGridColumn)
			{
				_cells.ColumnDefinitions[iGridColumn].Width = new GridLength(width, unitType);
			}

			// Store the new column width right on the column definition to make future re-renders' width stable
			oColumn.Width = new GridLength(width, unitType);

			if (ColumnResized != null)
			{
				ColumnResized(this, new GridViewColumnEventArgs(oColumn));
			}
			UpdateScrollBars();
		}

		/// <summary>
		/// Sorts the grid view by the specified column, optionally keeping existing sortings.
		/// </summary>
		public void SortBy(GridViewColumn oColumn, SortDirection oDirection, bool bMultipleSort)
		{
			if (!bMultipleSort)
			{
				Sortings.Clear();
			}
			// A column that is already sorted is added again rather than replaced when bMultipleSort is
			// true.
			Sortings.Add(new GridViewSorting(oColumn, oDirection));
			ReactToSortCommand();
		}

		/// <summary>
		/// Removes all grouping information.
		/// </summary>
		public void UnGroup()
		{
			Groupings.Clear();
			ReactToGroupingChange();
		}

		/// <summary>
		/// Un-groups a specific column from the current grouping set, if it exists. If it doesn't, nothing happens.
		/// </summary>
		public void UnGroup(GridViewColumn oColumn)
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
		/// Evaluates a column's calculation expression with the data item as its self object.
		/// </summary>
		public static object EvaluateCalcExpression(string expression, object dataItem)
		{
			return new ExpressionEvaluator().Evaluate(expression, new ExpressionEvaluationContext(dataItem));
		}

		/// <summary>
		/// Resolves the binding against the data item.
		/// </summary>
		public static object GetBindingResult(object dataItem, Binding binding)
		{
			return new GridViewBindingEvaluator(binding) { DataContext = dataItem }.Value;
		}

		#endregion

		#region Internal methods

		internal int GetColumnDisplayIndex(GridViewColumn oColumn)
		{
			return _displayColumns.IndexOf(oColumn);
		}

		internal void SetColumnDisplayIndex(GridViewColumn oColumn, int iNewIndex)
		{
			// The column is assumed to be in _displayColumns; an index of -1 would make RemoveAt throw.
			int iOldIndex = _displayColumns.IndexOf(oColumn);
			_displayColumns.RemoveAt(iOldIndex);
			// The new index was counted with the column still in the list, so removing it first shifts
			// later slots left by one. Moving display index 1 to 4 inserts at 3, landing it just before
			// the column that was at 4.
			if (iOldIndex < iNewIndex)
				iNewIndex--;
			_displayColumns.Insert(iNewIndex, oColumn);
			// Headers and cells share one grid, so the new order is drawn by rendering again.
			Render();
		}

		internal void MoveColumn(GridViewColumn oMovingColumn, int iDestinationDisplayIndex)
		{
			this.SetColumnDisplayIndex(oMovingColumn, iDestinationDisplayIndex);

			if (ColumnReordered != null)
			{
				ColumnReordered(this, new GridViewColumnEventArgs(oMovingColumn));
			}
		}

		internal void ReactToGroupingChange()
		{
			if (BeforeGroupingChanged != null)
			{
				GridViewGroupingChangedCancelEventArgs cgargs = new GridViewGroupingChangedCancelEventArgs(this.Groupings);
				BeforeGroupingChanged(this, cgargs);
				if (cgargs.Cancel) return;
			}
			// Sortings are replaced by the groupings in the same order and direction, so grouped
			// data comes out ordered by group keys. Existing sorts are lost.
			this.Sortings.Clear();
			foreach (GridViewGrouping _g in Groupings)
			{
				Sortings.Add(new GridViewSorting(_g.Column, _g.Direction));
			}
			_currentPageIndex = 0;
			_recordOffset = 0;
			ReactToSortCommand();

			if (GroupingChanged != null)
			{
				GroupingChanged(this, new GridViewGroupingChangedEventArgs(this.Groupings));
			}
		}

		/// <summary>
		/// Shows the sort arrows of the sorted columns and loads the data again in the new order.
		/// </summary>
		internal void ReactToSortCommand()
		{
			if (BeforeSortingChanged != null)
			{
				GridViewSortingChangedCancelEventArgs args = new GridViewSortingChangedCancelEventArgs(this.Sortings);
				BeforeSortingChanged(this, args);
				if (args.Cancel) return;
			}
			foreach (GridViewColumn column in Columns)
			{
				GridViewSorting sorting = Sortings.FirstOrDefault(s => s.Column == column);
				column.SortState = sorting == null ? (SortDirection?)null : sorting.Direction;
			}
			SignalRefresh();
			if (SortingChanged != null)
			{
				SortingChanged(this, new GridViewSortingChangedEventArgs(this.Sortings));
			}
		}

		/// <summary>
		/// Loads the items again and renders them, once, after the current work on the dispatcher.
		/// </summary>
		internal void SignalRefresh()
		{
			if (_refreshQueued) return;
			_refreshQueued = true;
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
			{
				_refreshQueued = false;
				LoadItems();
				Render();
			}));
		}

		internal void RaiseColumnDroppedOnTarget(GridViewColumnDropEventArgs args)
		{
			if (ColumnDroppedOnTarget != null)
			{
				ColumnDroppedOnTarget(this, args);
			}
		}

		internal void HeaderDropHide()
		{
			FrameworkElement dropsite = GetTemplateChild("HeaderDrop") as FrameworkElement;
			if (dropsite != null)
			{
				dropsite.Visibility = Visibility.Collapsed;
				if (dropsite.Resources.Contains("Animation"))
				{
					Storyboard oStoryboard = dropsite.Resources["Animation"] as Storyboard;
					if (oStoryboard != null)
					{
						oStoryboard.Stop();
					}
				}
			}
		}

		internal void HeaderDropShow()
		{
			FrameworkElement dropsite = GetTemplateChild("HeaderDrop") as FrameworkElement;
			if (dropsite != null)
			{
				dropsite.Visibility = Visibility.Visible;
				if (dropsite.Resources.Contains("Animation"))
				{
					Storyboard oStoryboard = dropsite.Resources["Animation"] as Storyboard;
					if (oStoryboard != null)
					{
						oStoryboard.Begin();
					}
				}
			}
		}

		internal bool HeaderDropIsVisible()
		{
			return ((FrameworkElement)GetTemplateChild("HeaderDrop")).Visibility == Visibility.Visible;
		}

		internal void ColumnDropHide()
		{
			if (_columnDrop != null)
			{
				_columnDrop.Visibility = Visibility.Collapsed;
				if (_columnDrop.Resources.Contains("Animation"))
				{
					Storyboard oStoryboard = _columnDrop.Resources["Animation"] as Storyboard;
					if (oStoryboard != null)
					{
						oStoryboard.Stop();
					}
				}
			}
		}

		internal void ColumnDropShow(GridViewColumn oColumn)
		{
			GridViewColumnHeader oHeader = oColumn._header;
			if (_columnDrop != null && oHeader != null && _popupCanvas != null)
			{
				// The hint is centred vertically on the header and its horizontal midpoint is placed
				// on the header's left edge, where the column would drop.
				_columnDrop.Height = oHeader.ActualHeight;
				Point position = oHeader.TransformToVisual(_popupCanvas).Transform(new Point(0, 0));
				Canvas.SetTop(_columnDrop, position.Y);
				Canvas.SetLeft(_columnDrop, position.X - Math.Ceiling(_columnDrop.ActualWidth / 2));
				_columnDrop.Visibility = Visibility.Visible;
				// Tag holds the drop target column so ColumnDropWhichIsVisible can report it while the
				// hint is shown.
				_columnDrop.Tag = oColumn;

				if (_columnDrop.Resources.Contains("Animation"))
				{
					Storyboard oStoryboard = _columnDrop.Resources["Animation"] as Storyboard;
					if (oStoryboard != null)
					{
						oStoryboard.Begin();
					}
				}
			}
		}

		internal GridViewColumn ColumnDropWhichIsVisible()
		{
			if (_columnDrop != null && _columnDrop.Visibility == Visibility.Visible)
				return (GridViewColumn)_columnDrop.Tag;
			return null;
		}

		/// <summary>
		/// Client-side filtering: every condition of Filters must pass.
		/// </summary>
		internal bool AreFiltersPassedByObject(object dataItem)
		{
			foreach (GridViewDataCondition oCondition in Filters)
			{
				if (!IsFilterPassedByObject(oCondition, dataItem))
					return false;
			}
			return true;
		}

		internal bool IsFilterPassedByObject(GridViewDataCondition oCondition, object dataItem)
		{
			// The filter field must be a property of the item's type.
			PropertyInfo oPropInfo = dataItem.GetType().GetProperty(oCondition.DataFieldName);
			object cellValue = oPropInfo.GetValue(dataItem, null);

			bool match = IsConditionSatisfiedByValue(oCondition, cellValue);

			// work through compound conditions
			GridViewCompoundDataCondition oCompound = oCondition as GridViewCompoundDataCondition;
			if (oCompound != null && oCompound.CompoundCondition != null)
			{
				if (oCompound.CompoundOperator == GridViewDataConditionLogicalOperator.And)
				{
					match = match && IsFilterPassedByObject(oCompound.CompoundCondition, dataItem);
				}
				else
				{
					match = match || IsFilterPassedByObject(oCompound.CompoundCondition, dataItem);
				}
			}
			return match;
		}

		internal bool IsConditionSatisfiedByValue(GridViewDataCondition oCondition, object cellValue)
		{
			object datafieldValue = oCondition.DataFieldValue;
			// Filter text is converted to match int and DateTime cells so ordering comparisons compare
			// like types; an empty string against an int cell means 0.
			if (cellValue is int && datafieldValue is string)
			{
				int outInt;
				if ((string)datafieldValue == "") datafieldValue = 0;
				else if (Int32.TryParse((string)datafieldValue, out outInt)) datafieldValue = outInt;
			}
			else if (cellValue is DateTime && datafieldValue is string)
			{
				DateTime outDate;
				if (DateTime.TryParse((string)datafieldValue, out outDate)) datafieldValue = outDate;
			}

			string cellText = Convert.ToString(cellValue).ToLower();
			string fieldText = Convert.ToString(datafieldValue).ToLower();
			IComparable comparable = cellValue as IComparable;
			switch (oCondition.Operand)
			{
				case GridViewDataConditionOperand.Equals:
					return cellText == fieldText;
				case GridViewDataConditionOperand.NotEqualTo:
					return cellText != fieldText;
				case GridViewDataConditionOperand.StartsWith:
					return cellText.StartsWith(fieldText);
				case GridViewDataConditionOperand.Contains:
					return cellText.Contains(fieldText);
				case GridViewDataConditionOperand.In:
					return datafieldValue is IList && ((IList)datafieldValue).Contains(cellValue);
				case GridViewDataConditionOperand.NotIn:
					return !(datafieldValue is IList) || !((IList)datafieldValue).Contains(cellValue);
				case GridViewDataConditionOperand.GreaterThan:
					return comparable != null && comparable.CompareTo(datafieldValue) > 0;
				case GridViewDataConditionOperand.GreaterThanOrEqual:
					return comparable != null && comparable.CompareTo(datafieldValue) >= 0;
				case GridViewDataConditionOperand.LessThan:
					return comparable != null && comparable.CompareTo(datafieldValue) < 0;
				case GridViewDataConditionOperand.LessThanOrEqual:
					return comparable != null && comparable.CompareTo(datafieldValue) <= 0;
				default:
					throw new NotImplementedException("Filter operand " + oCondition.Operand + " is not yet supported on the client.");
			}
		}

		#endregion

		#region Template

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Licensing.VerifyLicense(this);
			Theming.UpdateTheme(this);
			Palette.UpdateEffectivePalette(this);

			_header = GetTemplateChild("GroupingHeader") as FrameworkElement;
			_popupCanvas = GetTemplateChild("PopupCanvas") as Canvas;
			_cells = GetTemplateChild("Cells") as Grid;
			_columnDrop = GetTemplateChild("ColumnDrop") as FrameworkElement;
			_verticalScrollBar = GetTemplateChild("VerticalScrollBar") as ScrollBar;
			_horizontalScrollBar = GetTemplateChild("HorizontalScrollBar") as ScrollBar;
			_pager = GetTemplateChild("Pager") as FrameworkElement;
			_previousPage = GetTemplateChild("PreviousPage") as ButtonBase;
			_nextPage = GetTemplateChild("NextPage") as ButtonBase;
			_pageSlider = GetTemplateChild("PageSlider") as GridViewSlider;
			_pageInfo = GetTemplateChild("PageInfo") as TextBlock;

			if (_cells == null) return;
			if (_verticalScrollBar != null) _verticalScrollBar.ValueChanged += (s, e) => RecordOffset = (int)Math.Round(e.NewValue);
			if (_horizontalScrollBar != null) _horizontalScrollBar.ValueChanged += (s, e) => { _firstScrollColumn = (int)Math.Round(e.NewValue); Render(); };
			if (_previousPage != null) _previousPage.Click += (s, e) => { if (CurrentPageIndex > 0) CurrentPageIndex--; };
			if (_nextPage != null) _nextPage.Click += (s, e) => { if (CurrentPageIndex < PageCount - 1) CurrentPageIndex++; };
			if (_pageSlider != null) _pageSlider.ThumbDragCompleted += (s, e) => CurrentPageIndex = (int)Math.Round(_pageSlider.Value);
			_cells.MouseLeftButtonUp += Cells_MouseLeftButtonUp;

			LoadItems();
			Render();
		}

		#endregion

		#region Loading and rendering

		/// <summary>
		/// Takes the items from ItemsSource; in Client mode it filters, sorts and pages them.
		/// </summary>
		private void LoadItems()
		{
			List<object> items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
			if (Columns.Count == 0 && AutoGenerateColumns && items.Count > 0 && items[0] != null)
			{
				GenerateColumns(items[0].GetType());
			}
			if (RunningMode == GridViewRunningMode.Client)
			{
				if (!Filters.IsEmpty) items = items.Where(AreFiltersPassedByObject).ToList();
				RecordCount = items.Count;
				if (!Sortings.IsEmpty)
				{
					// OrderBy keeps equal items in their original order.
					IComparer<object> comparer = new GridViewObjectComparer(Sortings);
					items = items.OrderBy(item => item, comparer).ToList();
				}
				if (PageSize > 0) items = items.Skip(_currentPageIndex * PageSize).Take(PageSize).ToList();
			}
			_itemsList = items;
		}

		/// <summary>
		/// Adds a text column for each public property of the item type, unless a handler of
		/// BeforeColumnAutoGenerated cancels it.
		/// </summary>
		private void GenerateColumns(Type itemType)
		{
			foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length > 0) continue;
				GridViewTextColumn column = new GridViewTextColumn() { Binding = new Binding(property.Name), Header = property.Name };
				GridViewColumnAutoGeneratedCancelEventArgs args = new GridViewColumnAutoGeneratedCancelEventArgs(column, property.Name, property.PropertyType);
				if (BeforeColumnAutoGenerated != null) BeforeColumnAutoGenerated(this, args);
				if (!args.Cancel) Columns.Add(args.Column);
			}
		}

		/// <summary>
		/// Draws the group boxes, the column headers and the rows from RecordOffset that fit in the
		/// view, and sets the scroll bars and the pager.
		/// </summary>
		private void Render()
		{
			if (_cells == null) return;
			_cells.Children.Clear();
			_cells.RowDefinitions.Clear();
			_cells.ColumnDefinitions.Clear();
			RenderGroupBoxes();

			List<GridViewColumn> scrolling = _displayColumns.Where(c => !FrozenColumns.Contains(c)).ToList();
			_firstScrollColumn = Math.Max(0, Math.Min(_firstScrollColumn, scrolling.Count - 1));
			List<GridViewColumn> shown = _displayColumns.Where(c => FrozenColumns.Contains(c)).Concat(scrolling.Skip(_firstScrollColumn)).ToList();
			// A column's _header is the header now showing it: columns scrolled out or collapsed drop it.
			foreach (GridViewColumn column in Columns) if (!shown.Contains(column)) column._header = null;

			_cells.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			for (int c = 0; c < shown.Count; c++)
			{
				GridViewColumn column = shown[c];
				_cells.ColumnDefinitions.Add(new ColumnDefinition() { Width = column.Width });
				GridViewColumnHeader header = column._header ?? new GridViewColumnHeader(this, column);
				header.Content = column.Header;
				header.ContentTemplate = column.HeaderTemplate;
				Grid.SetColumn(header, c);
				_cells.Children.Add(header);
			}

			List<object> items = _itemsList.ToList();
			int maxRows = RowHeight > 0 && _cells.ActualHeight > 0 ? (int)Math.Ceiling(_cells.ActualHeight / RowHeight) : int.MaxValue;
			foreach (GridViewGrouping grouping in Groupings) grouping.ClearValues();
			int rows = 0, i = Math.Max(0, _recordOffset);
			for (; i < items.Count && rows < maxRows; i++, rows++)
			{
				object item = items[i];
				// A group header row is added wherever the value of a grouping changes within the
				// enclosing group; the context of a level is the path of values above it.
				object context = null;
				for (int level = 0; level < Groupings.Count; level++)
				{
					object value = GetCellValue(item, Groupings[level].Column);
					if (Groupings[level].RegisterValue(value, context))
					{
						AddSpanningRow(CreateGroupHeader(new GridViewGroupDataContext(Groupings[level].Column, value), level), GridLength.Auto, shown.Count);
						rows++;
					}
					context = Tuple.Create(context, value);
				}

				_cells.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(RowHeight) });
				for (int c = 0; c < shown.Count; c++)
				{
					FrameworkElement cell = CreateCell(item, i, shown[c]);
					Grid.SetRow(cell, _cells.RowDefinitions.Count - 1);
					Grid.SetColumn(cell, c);
					_cells.Children.Add(cell);
				}

				if (ShowsRowDetails(item))
				{
					ContentPresenter details = new ContentPresenter() { Content = item, ContentTemplate = RowDetailsTemplate, Tag = new GridViewRowDetailsContext() { ItemIndex = i } };
					AddSpanningRow(details, GridLength.Auto, shown.Count);
				}
			}
			_renderedRows = i - Math.Max(0, _recordOffset);
			UpdateScrollBars();
			UpdatePager();
		}

		private void AddSpanningRow(FrameworkElement element, GridLength height, int columnCount)
		{
			_cells.RowDefinitions.Add(new RowDefinition() { Height = height });
			Grid.SetRow(element, _cells.RowDefinitions.Count - 1);
			Grid.SetColumnSpan(element, Math.Max(1, columnCount));
			_cells.Children.Add(element);
		}

		private FrameworkElement CreateGroupHeader(GridViewGroupDataContext groupContext, int level)
		{
			FrameworkElement header;
			if (GroupHeaderTemplate != null)
				header = new ContentPresenter() { Content = groupContext, ContentTemplate = GroupHeaderTemplate };
			else
				header = new TextBlock() { Text = groupContext.Column.Header + ": " + groupContext.Value, FontWeight = FontWeights.Bold };
			header.Margin = new Thickness(4 + 16 * level, 4, 4, 4);
			return header;
		}

		/// <summary>
		/// Creates the element of one cell; its Tag is the cell context that mouse handling reads.
		/// </summary>
		private FrameworkElement CreateCell(object item, int itemIndex, GridViewColumn column)
		{
			FrameworkElement content;
			if (column is GridViewSelectorColumn)
			{
				content = new CheckBox() { IsChecked = SelectedItems.Contains(item), IsHitTestVisible = false };
			}
			else if (column is GridViewExpanderColumn)
			{
				bool expanded = _expandedItems.Contains(item);
				ToggleButton expander = new ToggleButton() { Content = expanded ? "-" : "+", IsChecked = expanded, Width = 18, Height = 18 };
				expander.Click += delegate
				{
					if (!_expandedItems.Remove(item)) _expandedItems.Add(item);
					Render();
				};
				content = expander;
			}
			else if (column is GridViewTemplateColumn && ((GridViewTemplateColumn)column).CellTemplate != null)
			{
				content = new ContentPresenter() { Content = item, ContentTemplate = ((GridViewTemplateColumn)column).CellTemplate };
			}
			else if (column is GridViewCheckBoxColumn)
			{
				CheckBox checkBox = new CheckBox();
				checkBox.SetBinding(ToggleButton.IsCheckedProperty, ((GridViewCheckBoxColumn)column).Binding);
				checkBox.Click += (s, e) => ((GridViewCheckBoxColumn)column).InvokeCheckChange(s);
				content = checkBox;
			}
			else
			{
				TextBlock text = new TextBlock()
				{
					Foreground = column.Foreground,
					Margin = new Thickness(4, 0, 4, 0),
					TextTrimming = TextOverflowMode == GridViewTextOverflowMode.Ellipsis ? TextTrimming.CharacterEllipsis : TextTrimming.None,
				};
				GridViewBoundColumn bound = column as GridViewBoundColumn;
				if (column.CalcExpression == null && !(item is IList) && bound != null && bound.Binding != null && bound.Binding.Path != null)
					text.SetBinding(TextBlock.TextProperty, bound.Binding);
				else
					text.Text = Convert.ToString(GetCellValue(item, column));
				content = text;
			}
			content.HorizontalAlignment = column.HorizontalAlignment;
			content.VerticalAlignment = VerticalAlignment.Center;

			Brush background = (itemIndex % 2 == 1 ? column.AlternatingBackground : null) ?? column.Background;
			if (IsCellSelected(item, column)) background = column.SelectedBackground;
			Border cell = new Border()
			{
				Background = background ?? Brushes.Transparent,
				Child = content,
				DataContext = item,
				Tag = new GridViewCellContext() { ItemIndex = itemIndex, Column = column },
			};
			cell.MouseLeftButtonDown += Cell_MouseLeftButtonDown;
			return cell;
		}

		/// <summary>
		/// The value a column shows for an item, read the way the sorting comparer reads it.
		/// </summary>
		internal static object GetCellValue(object item, GridViewColumn column)
		{
			if (item is IList)
			{
				// A bracketed binding path ("[2]") picks the list index, as in the comparer.
				GridViewBoundColumn listColumn = column as GridViewBoundColumn;
				if (listColumn != null && listColumn.Binding != null && listColumn.Binding.Path != null && listColumn.Binding.Path.Path.StartsWith("["))
					return ((IList)item)[int.Parse(listColumn.Binding.Path.Path.Trim(new char[] { '[', ']' }))];
				return ((IList)item)[column.Index];
			}
			if (column.CalcExpression != null) return EvaluateCalcExpression(column.CalcExpression, item);
			GridViewBoundColumn bound = column as GridViewBoundColumn;
			if (bound != null && bound.Binding != null && bound.Binding.Path != null) return GetBindingResult(item, bound.Binding);
			return null;
		}

		/// <summary>
		/// In SpreadSheet mode a cell is selected when its item and its column are, or its column
		/// alone when no item is selected, or its item alone when no column is; in the other modes
		/// the whole row of a selected item is.
		/// </summary>
		private bool IsCellSelected(object item, GridViewColumn column)
		{
			bool itemSelected = SelectedItems.Contains(item);
			if (SelectionMode != GridViewSelectionMode.SpreadSheet) return itemSelected;
			bool columnSelected = SelectedColumns.Contains(column);
			return (itemSelected && (columnSelected || SelectedColumns.Count == 0)) || (columnSelected && SelectedItems.Count == 0);
		}

		private bool ShowsRowDetails(object item)
		{
			if (RowDetailsTemplate == null) return false;
			switch (RowDetailsVisibilityMode)
			{
				case GridViewRowDetailsVisibilityMode.Visible: return true;
				case GridViewRowDetailsVisibilityMode.VisibleWhenSelected: return SelectedItems.Contains(item);
				case GridViewRowDetailsVisibilityMode.Expandable: return _expandedItems.Contains(item);
				default: return false;
			}
		}

		private void RenderGroupBoxes()
		{
			Panel panel = _header as Panel;
			if (panel == null) return;
			panel.Children.Clear();
			foreach (GridViewGrouping grouping in Groupings)
			{
				panel.Children.Add(new GridViewGroupBox(grouping.Column) { Direction = grouping.Direction, DataContext = grouping.Column });
			}
		}

		private void UpdateScrollBars()
		{
			int renderedRows = _renderedRows;
			int count = _itemsList.Count();
			if (_verticalScrollBar != null)
			{
				_verticalScrollBar.Minimum = 0;
				// The bar takes a reset offset before its range shrinks; otherwise clamping the old
				// position would raise ValueChanged and set RecordOffset to the last item.
				if (_recordOffset <= _verticalScrollBar.Maximum) _verticalScrollBar.Value = _recordOffset;
				_verticalScrollBar.Maximum = Math.Max(0, count - 1);
				_verticalScrollBar.ViewportSize = Math.Max(1, renderedRows);
				_verticalScrollBar.LargeChange = Math.Max(1, renderedRows - 1);
				_verticalScrollBar.SmallChange = 1;
				_verticalScrollBar.Value = _recordOffset;
				_verticalScrollBar.Visibility = _recordOffset > 0 || renderedRows < count ? Visibility.Visible : Visibility.Collapsed;
			}
			if (_horizontalScrollBar != null && _cells != null)
			{
				int scrollingColumns = _displayColumns.Count(c => !FrozenColumns.Contains(c));
				double pixelWidth = _displayColumns.Sum(c => c.Width.IsAbsolute ? c.Width.Value : 0);
				_horizontalScrollBar.Minimum = 0;
				_horizontalScrollBar.Maximum = Math.Max(0, scrollingColumns - 1);
				_horizontalScrollBar.ViewportSize = 1;
				_horizontalScrollBar.SmallChange = 1;
				_horizontalScrollBar.Value = _firstScrollColumn;
				_horizontalScrollBar.Visibility = _firstScrollColumn > 0 || pixelWidth > _cells.ActualWidth ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void UpdatePager()
		{
			if (_pager != null) _pager.Visibility = PageSize > 0 && PagerMode != GridViewPagerMode.None ? Visibility.Visible : Visibility.Collapsed;
			bool buttons = PagerMode != GridViewPagerMode.SliderOnly;
			if (_previousPage != null)
			{
				_previousPage.Visibility = buttons ? Visibility.Visible : Visibility.Collapsed;
				_previousPage.IsEnabled = _currentPageIndex > 0;
			}
			if (_nextPage != null)
			{
				_nextPage.Visibility = buttons ? Visibility.Visible : Visibility.Collapsed;
				_nextPage.IsEnabled = _currentPageIndex < PageCount - 1;
			}
			if (_pageSlider != null)
			{
				_pageSlider.Visibility = PagerMode == GridViewPagerMode.ButtonsAndSlider || PagerMode == GridViewPagerMode.SliderOnly ? Visibility.Visible : Visibility.Collapsed;
				_pageSlider.Minimum = 0;
				_pageSlider.Maximum = PageCount - 1;
				_pageSlider.Value = _currentPageIndex;
			}
			if (_pageInfo != null) _pageInfo.Text = "Page " + (_currentPageIndex + 1) + " of " + PageCount;
		}

		#endregion

		#region Event handlers

		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Removed columns leave the display order; new visible ones join at their index.
			_displayColumns.RemoveAll(c => !Columns.Contains(c));
			foreach (GridViewColumn column in Columns)
			{
				if (column.Visibility != Visibility.Collapsed && !_displayColumns.Contains(column))
					_displayColumns.Insert(Math.Min(column.Index, _displayColumns.Count), column);
			}
			SignalRefresh();
		}

		private void Selection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (GridViewColumn column in Columns)
			{
				if (column._header != null) column._header.SelectedState = SelectedColumns.Contains(column);
			}
			Render();
		}

		private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SignalRefresh();
		}

		private void Cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement cell = (FrameworkElement)sender;
			GridViewCellContext context = (GridViewCellContext)cell.Tag;
			object item = _itemsList.ElementAt(context.ItemIndex);
			if (CellClick != null) CellClick(this, new GridViewCellEventArgs(cell));
			if (AllowItemDragging)
			{
				_dragItem = item;
				_dragStart = e.GetPosition(this);
				_cells.CaptureMouse();
			}
			if (SelectionMode == GridViewSelectionMode.None) return;

			GridViewItemCancelEventArgs args = new GridViewItemCancelEventArgs(item);
			if (BeforeItemSelected != null) BeforeItemSelected(this, args);
			if (args.Cancel) return;

			// Ctrl, or a click in the selector column, toggles the item within the selection;
			// single-row mode always replaces it.
			bool additive = SelectionMode != GridViewSelectionMode.SingleRow
				&& ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control || context.Column is GridViewSelectorColumn);
			SelectedItems.BeginUpdate();
			if (!additive) SelectedItems.Clear();
			if (additive && SelectedItems.Contains(item)) SelectedItems.Remove(item);
			else if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
			SelectedItems.EndUpdate();
			if (SelectionMode == GridViewSelectionMode.SpreadSheet)
			{
				SelectedColumns.BeginUpdate();
				if (!additive) SelectedColumns.Clear();
				if (context.Column.IsSelectable && !SelectedColumns.Contains(context.Column)) SelectedColumns.Add(context.Column);
				SelectedColumns.EndUpdate();
			}
			if (ItemSelected != null) ItemSelected(this, new GridViewItemEventArgs(item));
		}

		/// <summary>
		/// Ends an item drag: the first element under the pointer whose name is in ItemDropTargets
		/// raises ItemDroppedOnTarget.
		/// </summary>
		private void Cells_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_dragItem == null) return;
			object item = _dragItem;
			_dragItem = null;
			_cells.ReleaseMouseCapture();
			Vector moved = e.GetPosition(this) - _dragStart;
			if (String.IsNullOrEmpty(ItemDropTargets) || moved.Length < SystemParameters.MinimumHorizontalDragDistance) return;
			List<string> targets = new List<string>(ItemDropTargets.Split(','));
			UIElement root = Utils.Visual.RootVisual(this);
			foreach (FrameworkElement elem in Utils.Visual.FindElementsInHostCoordinates<FrameworkElement>(e.GetPosition(root), root))
			{
				if (!String.IsNullOrEmpty(elem.Name) && targets.Contains(elem.Name))
				{
					if (ItemDroppedOnTarget != null) ItemDroppedOnTarget(this, new GridViewItemDropEventArgs(item, elem));
					break;
				}
			}
		}

		#endregion
	}
}
