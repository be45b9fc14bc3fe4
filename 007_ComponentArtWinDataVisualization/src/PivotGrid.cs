/*
 * Presents a multidimensional query result as a pivot table. When an MdDataSource is ready, its
 * measures, filters and axis hierarchies are copied into observable collections, and its axis
 * members become nested column and row node trees whose leaves index the value cells. RenderNow
 * rebuilds every header strip, the node grids and a fixed pool of data cells just large enough for
 * the viewport; scrolling then shifts grids by negative margins and gives the pooled cells new
 * leaf indexes instead of creating cells. Most work is posted with Dispatcher.BeginInvoke behind a
 * per-task queued flag, so bursts of calls collapse into one pass. Dragging dimensions, measures
 * and filters onto drop zones edits the collections, whose change handlers write the new layout
 * back into the data source; its state events then reload and re-render, while selected row and
 * column nodes restyle cells and rebuild SelectedData.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Data.MD;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
	/// <summary>
	/// Displays the results of a multi-dimensional query.
	/// </summary>
	/// 
	public partial class PivotGrid : Control, IControl, IDisposable, IThemable, IPalettizable
	{
		#region Fields

		/// <summary>
		/// Template parts looked up by name in OnApplyTemplate; they stay null until a template
		/// containing MainGrid has been applied, and most render methods return early while their
		/// grid is null.
		/// </summary>
		private Grid _mainGrid;
		private Grid _topLeftGrid;
		private Grid _filterHeaderGrid;
		private Grid _measureHeaderGrid;
		private Grid _columnHeaderGrid;
		private Grid _columnGrid;
		private Grid _rowHeaderGrid;
		private Grid _rowGrid;
		private Grid _dataGrid;
		/// <summary>
		/// Set from the DragElement template part; it is not among the parts OnApplyTemplate
		/// requires, so it can be null.
		/// </summary>
		internal PivotNodeDrag DragElement;
		/// <summary>
		/// The scroll bar values are pixel offsets into the column and row grids; UpdateViewNow
		/// turns them into margins, clips and first-leaf indexes.
		/// </summary>
		private ScrollBar _horizontalScrollBar;
		private ScrollBar _verticalScrollBar;
		/// <summary>
		/// Levels in the column node tree as returned by LoadNodes, which counts the leaf level
		/// too; stays 0 until an initialized data source is loaded.
		/// </summary>
		private int _columnDepth;
		/// <summary>
		/// Hierarchies placed on the column axis, kept in step with axis 0 of the data source by
		/// ColumnHierarchies_CollectionChanged; a hierarchy added here is removed from the row
		/// list.
		/// </summary>
		private ObservableCollection<IUniqueMember> _columnHierarchies;
		private ObservableCollection<Filter> _filters;
		private ObservableCollection<Measure> _measures;
		private int _rowDepth;
		private ObservableCollection<IUniqueMember> _rowHierarchies;
		/// <summary>
		/// Changes to either selection collection restyle the nodes and queue a forced view refresh
		/// and a rebuild of _selectedData.
		/// </summary>
		private ObservableCollection<PivotGridColumnNode> _selectedColumnNodes;
		/// <summary>
		/// One inner collection per selected row leaf, holding the values of the selected column
		/// leaves in leaf order.
		/// </summary>
		private ObservableCollection<Collection<object>> _selectedData;
		private ObservableCollection<PivotGridRowNode> _selectedRowNodes;

		/// <summary>
		/// Top-level column and row nodes; the value grid is addressed by the depth-first leaf
		/// order that GetLeafNodes produces from these trees, so leaf index n is the nth column or
		/// row of values.
		/// </summary>
		private Collection<PivotGridNode> _columnNodes = new Collection<PivotGridNode>();
		private Collection<PivotGridNode> _rowNodes = new Collection<PivotGridNode>();

		/// <summary>
		/// Each queued flag is set when a deferred task is posted and cleared when it runs, so
		/// repeated requests before the dispatcher reaches them collapse into one execution.
		/// </summary>
		private bool _renderQueued;
		/// <summary>
		/// Ensures theme and palette are resolved only the first time a template is applied.
		/// </summary>
		private bool _onApplyTemplateRunOnce;
		private bool _sizeChangedUpdateQueued;
		private bool _showTotals = true;
		/// <summary>
		/// Column and row leaf index that the top-left pooled cell was last filled for; (-1, -1)
		/// matches no real index, so the next UpdateViewNow refills every cell even when not
		/// forced.
		/// </summary>
		private Point _lastUpdatedForPoint = new Point(-1, -1);
		/// <summary>
		/// Drop target found by the last OnNodeDragging: X picks the zone (0 column headers, 1 row
		/// headers, 2 measures, 3 filters, -1 none) and Y is the insertion index among that zone's
		/// headers.
		/// </summary>
		private Point _nodeDropPoint;
		private bool _updateViewQueued;
		private bool _updateHorizontalScrollBarQueued;
		private bool _updateSelectedDataQueued;
		private bool _updateVerticalScrollBarQueued;

		#endregion Fields 

		#region Constructors

		/// <summary>
		/// This is the constructor. 
		/// </summary>
		public PivotGrid()
		{
			// Makes WPF look up the default style, and with it the template, keyed by this type.
			DefaultStyleKey = typeof(PivotGrid);

			// ApplyTemplate is forced on first load; OnApplyTemplate then finds the parts and
			// renders.
			Loaded += PivotGrid_Loaded;
			// The handler removes itself, so the license check runs once, on the first size
			// change.
			SizeChanged += PivotGrid_FirstSizeChanged;
		}

		#endregion Constructors 

		#region Methods

		// Public Methods

		/// <summary>
		/// Adds the row and column leaf nodes at the given indexes to the selection.
		/// </summary>
		/// <param name="columnIndex">The column leaf index.</param>
		/// <param name="rowIndex">The row leaf index.</param>
		public void Select(int columnIndex, int rowIndex)
		{
			// Indexes count leaves in depth-first order, the same order the value cells use. An
			// index past the end of either leaf list makes the call do nothing, and the Contains
			// checks stop a node from being added twice. Each Add raises
			// SelectedNodes_CollectionChanged, whose deferred refreshes coalesce into one pass.
			var rowLeafs = GetLeafNodes(_rowNodes);
			var columnLeafs = GetLeafNodes(_columnNodes);
			if (rowLeafs.Count > rowIndex && columnLeafs.Count > columnIndex)
			{
				if (!SelectedRowNodes.Contains(rowLeafs[rowIndex] as PivotGridRowNode)) SelectedRowNodes.Add(rowLeafs[rowIndex] as PivotGridRowNode);
				if (!SelectedColumnNodes.Contains(columnLeafs[columnIndex] as PivotGridColumnNode)) SelectedColumnNodes.Add(columnLeafs[columnIndex] as PivotGridColumnNode);
			}
		}

		/// <summary>
		/// Implemented for <see cref="IDisposable"/>; no resources need releasing.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Forces a re-render of the visualization.
		/// </summary>
		/// <remarks>This method will be called by the framework automatically
		/// where required.</remarks>
		public void Render()
		{
			// The designer renders synchronously and skips the scroll bars; at run time the render
			// is posted to the dispatcher.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				RenderNow();
			}
			else
			{
				// Calls made before the posted render runs are absorbed by this flag, so many
				// property changes in one event cost a single RenderNow.
				if (!_renderQueued)
				{
					// The display is dimmed and blocked at once; RenderNow finishes with
					// UnFreezeDisplay, which lifts the overlay.
					FreezeDisplay();
					Dispatcher.BeginInvoke(new Action(() =>
					{
						RenderNow();
						_renderQueued = false;
					}));
					// Setting the flag after posting works because the callback runs later on this
					// same UI thread.
					_renderQueued = true;
				}
			}
		}

		/// <summary>
		/// Called when the System.Windows.Elements.FrameworkElement.Template property
		/// changes.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// UpdateTheme and UpdateEffectivePalette run before the MainGrid check, so they happen
			// on the first call even when the template is not yet usable.
			if (!_onApplyTemplateRunOnce)
			{
				_onApplyTemplateRunOnce = true;
				Theming.UpdateTheme(this);
				Palette.UpdateEffectivePalette(this);
			}

			// No MainGrid means the template has not produced its parts yet; nothing is looked up
			// or rendered this time.
			if (GetTemplateChild("MainGrid") == null)
			{
				return;
			}

			base.OnApplyTemplate();

			_mainGrid = GetTemplateChild("MainGrid") as Grid;
			_topLeftGrid = GetTemplateChild("TopLeftGrid") as Grid;
			_columnGrid = GetTemplateChild("ColumnGrid") as Grid;
			_rowGrid = GetTemplateChild("RowGrid") as Grid;
			_filterHeaderGrid = GetTemplateChild("FilterHeaderGrid") as Grid;
			_measureHeaderGrid = GetTemplateChild("MeasureHeaderGrid") as Grid;
			_columnHeaderGrid = GetTemplateChild("ColumnHeaderGrid") as Grid;
			_rowHeaderGrid = GetTemplateChild("RowHeaderGrid") as Grid;
			_dataGrid = GetTemplateChild("DataGrid") as Grid;
			DragElement = GetTemplateChild("DragElement") as PivotNodeDrag;

			_horizontalScrollBar = GetTemplateChild("HorizontalScrollBar") as ScrollBar;
			_verticalScrollBar = GetTemplateChild("VerticalScrollBar") as ScrollBar;

			// These eight parts are required; if any is absent the control throws
			// MissingTemplateException instead of rendering a partial layout. The filter header
			// grid, drag element and scroll bars are not checked here.
			if (_mainGrid == null || _topLeftGrid == null || _measureHeaderGrid == null ||
				_columnGrid == null || _columnHeaderGrid == null || _rowGrid == null || _rowHeaderGrid == null ||
				_dataGrid == null)
			{
				throw new MissingTemplateException("Failed to initialize PivotGrid: Missing core template elements.");
			}

			// Resizing the data area rebuilds the pooled cells through PivotGrid_SizeChanged,
			// keeping the pool matched to the viewport.
			_dataGrid.SizeChanged += PivotGrid_SizeChanged;

			// Queued render; it draws whatever the collections hold at this point, which may be an
			// empty layout.
			Render();
		}

		// protected Methods

		/// <summary>
		/// Called before the MouseLeftButtonDown event occurs.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Any left click that reaches the control clears both selections. Removing one item at
			// a time raises a Remove event carrying OldItems, so SelectedNodes_CollectionChanged
			// resets each node's selected state; Clear would raise a Reset with no OldItems.
			base.OnMouseLeftButtonDown(e);

			while (SelectedColumnNodes.Count > 0) SelectedColumnNodes.RemoveAt(0);
			while (SelectedRowNodes.Count > 0) SelectedRowNodes.RemoveAt(0);
		}

		// Private Methods

		private void LoadFromMdDataSource(MdDataSource ds)
		{
			// Until the data source reports itself initialized, the grid keeps its current
			// collections and nodes.
			if (!ds.IsInitialized) return;

			// The change handler is detached while the list is refilled, so copying values out of
			// the data source does not write them straight back into it.
			Measures.CollectionChanged -= Measures_CollectionChanged;

			Measures.Clear();
			foreach (var m in ds.Measures)
				Measures.Add(m);

			Measures.CollectionChanged += Measures_CollectionChanged;

			Filters.CollectionChanged -= Filters_CollectionChanged;

			Filters.Clear();
			foreach (var f in ds.Filters)
				Filters.Add(f);

			Filters.CollectionChanged += Filters_CollectionChanged;

			// Axis 0 supplies the column hierarchies and nodes, axis 1 the row ones; a missing or
			// null axis leaves that side empty.
			ColumnHierarchies.CollectionChanged -= ColumnHierarchies_CollectionChanged;
			ColumnHierarchies.Clear();
			if (ds.Axes.Count > 0 && ds.Axes[0] != null)
			{
				foreach (var h in ds.Axes[0].AxisHierarchies)
					ColumnHierarchies.Add(h);
			}

			ColumnHierarchies.CollectionChanged += ColumnHierarchies_CollectionChanged;

			RowHierarchies.CollectionChanged -= RowHierarchies_CollectionChanged;
			RowHierarchies.Clear();
			if (ds.Axes.Count > 1 && ds.Axes[1] != null)
			{
				foreach (var h in ds.Axes[1].AxisHierarchies)
					RowHierarchies.Add(h);
			}

			RowHierarchies.CollectionChanged += RowHierarchies_CollectionChanged;

			// Node trees are rebuilt from scratch; the depth of a side is updated only when its
			// axis exists, otherwise the old depth remains.
			_columnNodes.Clear();
			if (ds.Axes.Count > 0 && ds.Axes[0] != null)
				_columnDepth = LoadNodes(ds.Axes[0].Members, _columnNodes, typeof(PivotGridColumnNode), null);

			_rowNodes.Clear();
			if (ds.Axes.Count > 1 && ds.Axes[1] != null)
				_rowDepth = LoadNodes(ds.Axes[1].Members, _rowNodes, typeof(PivotGridRowNode), null);
		}

		/// <summary>
		/// Builds one node per member with Activator.CreateInstance, so nodeType must derive from
		/// PivotGridNode and have a public parameterless constructor. Recursion follows
		/// member.Children into node.Nodes. The result is the number of levels including this one:
		/// a list of leaf members returns 1, and a list where some member has leaf children returns
		/// 2.
		/// </summary>
		private int LoadNodes(MemberNodeCollection members, Collection<PivotGridNode> nodes, Type nodeType, PivotGridNode parentNode)
		{
			var addedTotal = false;
			var depth = 0;
			foreach (var member in members)
			{
				var node = System.Activator.CreateInstance(nodeType) as PivotGridNode;
				node.DataContext = member;
				node.Member = member;
				node.Caption = member.Member.Caption;
				node.OwningGrid = this;
				// A node is expanded when its first child has the same dimension ordinal, so the
				// children continue its own dimension; a first child from another dimension leaves
				// it not expanded.
				node.IsExpanded = member.Children.Count > 0 && member.Children[0].DimensionOrdinal == member.DimensionOrdinal;
				if (member.Children.Count > 0)
					depth = Math.Max(depth, LoadNodes(member.Children, node.Nodes, nodeType, node));

				// One child from a dimension other than the parent's is enough to suppress the
				// total for this level.
				if (parentNode != null && member.DimensionOrdinal != parentNode.Member.DimensionOrdinal) addedTotal = true;

				nodes.Add(node);
			}

			// A total node is appended after the children only for an expanded parent whose
			// children all share its dimension. Example: parent P with same-dimension children A
			// and B yields A, B, Total; if A came from another dimension, no total is added.
			// Top-level calls pass no parent, so the outermost level never gets a total.
			if (ShowTotals && !addedTotal && parentNode != null && parentNode.IsExpanded)
			{
				var total = System.Activator.CreateInstance(nodeType) as PivotGridNode;
				total.Caption = TotalText ?? "Total";
				// The total reuses the parent's member, so GetCellData looks up the parent's
				// ordinal and the total cell shows the parent's cell value.
				total.DataContext = parentNode.DataContext;
				total.Member = parentNode.Member;
				total.OwningGrid = this;
				// Totals are leaves: created without child nodes and marked not expandable.
				total.IsExpandable = false;
				total.IsTotal = true;
				nodes.Add(total);
			}
			return depth + 1;
		}

		/// <summary>
		/// Detaching first keeps later Loaded events from reapplying the template through this
		/// handler.
		/// </summary>
		private void PivotGrid_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= PivotGrid_Loaded;
			ApplyTemplate();
		}

		/// <summary>
		/// Unforced, so scrolling within one cell only moves margins and clips; cells are refilled
		/// only when the first visible column index changes.
		/// </summary>
		private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateView(false);
		}

		/// <summary>
		/// Every change to Filters replaces the data source's filter list with the grid's list in
		/// the same order; nothing happens when DataSource is not an MdDataSource.
		/// </summary>
		private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var ds = DataSource as MdDataSource;
			if (ds != null)
			{
				ds.Filters.Clear();
				foreach (var f in Filters)
					ds.Filters.Add(f);
			}
		}

		/// <summary>
		/// Both ready-state events share this logic: once cube and data are both Ready the grid
		/// reloads from the sender and renders; while either is Loading the display is frozen until
		/// the next render lifts it.
		/// </summary>
		private void MdDataSource_CubeStateChanged(object sender, ReadyStateChangedEventArgs e)
		{
			var ds = DataSource as MdDataSource;
			if (ds != null)
			{
				if (ds.CubeState == ReadyState.Ready && ds.DataState == ReadyState.Ready)
				{
					LoadFromMdDataSource(sender as MdDataSource);
					Render();
				}
				else if (ds.CubeState == ReadyState.Loading || ds.DataState == ReadyState.Loading)
				{
					FreezeDisplay();
				}
			}
		}

		/// <summary>
		/// Identical to the cube-state handler, so whichever event arrives last completes the pair.
		/// </summary>
		private void MdDataSource_DataStateChanged(object sender, ReadyStateChangedEventArgs e)
		{
			var ds = DataSource as MdDataSource;
			if (ds != null)
			{
				if (ds.CubeState == ReadyState.Ready && ds.DataState == ReadyState.Ready)
				{
					LoadFromMdDataSource(sender as MdDataSource);
					Render();
				}
				else if (ds.CubeState == ReadyState.Loading || ds.DataState == ReadyState.Loading)
				{
					FreezeDisplay();
				}
			}
		}

		/// <summary>
		/// Syncs only when the grid's list has grown past, on Add, or shrunk below, on Remove, the
		/// data source's list, so changes the source already holds are not pushed again; Replace,
		/// Move and Reset actions are never synced. Example: the source has one measure and a
		/// measure is dropped; the grid now has two, the source is rebuilt to two, and
		/// EnsureMeasureDimensionPresent runs.
		/// </summary>
		private void Measures_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var ds = DataSource as MdDataSource;
			if (ds != null && ((ds.Measures.Count < Measures.Count && e.Action == NotifyCollectionChangedAction.Add)||
				(ds.Measures.Count > Measures.Count && e.Action == NotifyCollectionChangedAction.Remove)))
			{
				ds.Measures.Clear();
				foreach (var m in Measures)
					ds.Measures.Add(m);

				// Reaching exactly two measures makes sure a measures dimension is on an axis, and
				// reaching none removes it; other counts leave the axes as they are.
				if (ds.Measures.Count == 2)
				{
					EnsureMeasureDimensionPresent(ds);
					return;
				}
				else if (ds.Measures.Count == 0)
				{
					EnsureMeasureDimensionAbsent(ds);
				}
			}
		}

		/// <summary>
		/// Passing null falls back to the DimensionDropPopup template part. The element's own
		/// Resources must hold a Storyboard named DimensionDropAnimation for it to be paused;
		/// without one the popup is only collapsed.
		/// </summary>
		private void DropHide(FrameworkElement element)
		{
			if (element == null) element = GetTemplateChild("DimensionDropPopup") as FrameworkElement;
			if (element != null)
			{
				var animation = element.Resources["DimensionDropAnimation"] as Storyboard;
				if (animation != null)
				{
					animation.Pause();
				}
				element.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Counterpart of DropHide: starts the popup's storyboard, if its Resources hold one, and
		/// shows the popup. Storyboard.Begin restarts the animation from the start each time it is
		/// called.
		/// </summary>
		private void DropShow(FrameworkElement element)
		{
			if (element == null) element = GetTemplateChild("DimensionDropPopup") as FrameworkElement;
			if (element != null)
			{
				var animation = element.Resources["DimensionDropAnimation"] as Storyboard;
				if (animation != null)
				{
					animation.Begin();
				}
				element.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Looks on the column axis first and falls back to the row axis only when no measures
		/// dimension was found there; only the first match is removed. Without axes or a cube this
		/// does nothing.
		/// </summary>
		private void EnsureMeasureDimensionAbsent(MdDataSource mds)
		{
			if (mds.Axes.Count == 0 || mds.Cube == null) return;
			MeasureDimension target = null;
			foreach (var x in mds.Axes[0].AxisHierarchies)
			{
				if (x is MeasureDimension)
				{
					target = x as MeasureDimension;
					break;
				}
			}
			if (target != null)
			{
				mds.Axes[0].AxisHierarchies.Remove(target);
			}
			else if (mds.Axes.Count > 1)
			{
				foreach (var x in mds.Axes[1].AxisHierarchies)
				{
					if (x is MeasureDimension)
					{
						target = x as MeasureDimension;
						break;
					}
				}
				if (target != null)
				{
					mds.Axes[1].AxisHierarchies.Remove(target);
				}
			}
		}

		/// <summary>
		/// If neither the column nor the row axis already has a measures dimension, the first one
		/// among the cube's dimensions is appended to the column axis; a cube without one leaves
		/// the axes unchanged.
		/// </summary>
		private void EnsureMeasureDimensionPresent(MdDataSource mds)
		{
			if (mds.Axes.Count == 0 || mds.Cube == null) return;
			var foundMeasureDimension = false;
			foreach (var x in mds.Axes[0].AxisHierarchies)
			{
				if (x is MeasureDimension)
				{
					foundMeasureDimension = true;
					break;
				}
			}
			if (!foundMeasureDimension && mds.Axes.Count > 1)
			{
				foreach (var x in mds.Axes[1].AxisHierarchies)
				{
					if (x is MeasureDimension)
					{
						foundMeasureDimension = true;
						break;
					}
				}
			}
			if (!foundMeasureDimension)
			{
				foreach (var d in mds.Cube.Dimensions)
				{
					if (d is MeasureDimension)
					{
						mds.Axes[0].AxisHierarchies.Add(d);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Completes a drag using the zone found by the last OnNodeDragging. A visible popup is
		/// what signals that the pointer was over a valid zone, and it is hidden before any change
		/// is made. Nothing else happens unless DataSource is an MdDataSource and the dropped
		/// object is an IUniqueMember.
		/// </summary>
		internal void OnNodeDrop(object nodeObject)
		{
			var element = GetTemplateChild("DimensionDropPopup") as FrameworkElement;
			if (element != null && element.Visibility == Visibility.Visible)
			{
				DropHide(element);
				var mds = DataSource as MdDataSource;
				var handled = false;

				var am = nodeObject as IUniqueMember;
				if (mds != null && am != null)
				{
					// Column and row zones accept only hierarchies, levels and the measures
					// dimension, inserting them at the computed slot; any other object is left to
					// the measure and filter checks below.
					if (_nodeDropPoint.X == 0 || _nodeDropPoint.X == 1)
					{
						if (am is Hierarchy || am is Level || am is MeasureDimension)
						{
							if (_nodeDropPoint.X == 0)
							{
								if (ColumnHierarchies.Contains(am))
								{
									// Removing an item that sits before the target slot shifts
									// later items left, so the slot is decremented first. Example:
									// [A, B, C] with A dropped at slot 2: A is at 0, the slot
									// becomes 1, removal leaves [B, C], and the insert gives [B,
									// A, C].
									if (ColumnHierarchies.IndexOf(am) < _nodeDropPoint.Y) _nodeDropPoint.Y--;
									ColumnHierarchies.Remove(am);
								}
								// The slot is clamped to the list length. Inserting into the
								// column list fires ColumnHierarchies_CollectionChanged, which
								// also removes the item from the row list, so dragging between
								// axes moves it.
								ColumnHierarchies.Insert((int) Math.Min(ColumnHierarchies.Count, _nodeDropPoint.Y), am);
								handled = true;
							}
							else if (_nodeDropPoint.X == 1)
							{
								if (RowHierarchies.Contains(am))
								{
									if (RowHierarchies.IndexOf(am) < _nodeDropPoint.Y) _nodeDropPoint.Y--;
									RowHierarchies.Remove(am);
								}
								// Same reorder for rows; RowHierarchies_CollectionChanged takes
								// the item off the column list.
								RowHierarchies.Insert((int) Math.Min(RowHierarchies.Count, _nodeDropPoint.Y), am);
								handled = true;
							}
						}
					}
					if (!handled)
					{
						// A measure not yet listed that is dropped in the measure zone is appended
						// to Measures, which pushes it into the data source through
						// Measures_CollectionChanged.
						if (_nodeDropPoint.X == 2 && am is Measure)
						{
							if (!Measures.Contains(am as Measure)) Measures.Add(am as Measure);
						}
						else if (_nodeDropPoint.X == 3)
						{
							// Only hierarchies can become filters; each drop wraps the hierarchy
							// in a new MemberFilter appended to Filters.
							if (am is Hierarchy)
							{
								Filters.Add(new MemberFilter
								{
									Hierarchy = am as Hierarchy
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Called as a drag moves; a null event ends the drag and hides the popup. The pointer is
		/// tested against the zones in order: column headers, row headers, the measure area, then
		/// the filter area, and each zone also checks the dragged object's type. The matched zone
		/// sets _nodeDropPoint and the marker position that OnNodeDrop relies on.
		/// </summary>
		internal void OnNodeDragging(MouseEventArgs e, object nodeObject)
		{
			if (e == null)
			{
				DropHide(null);
				return;
			}
			var element = GetTemplateChild("DimensionDropPopup") as FrameworkElement;
			if (element != null)
			{
				// All positions are taken relative to this control so they can be compared
				// directly.
				var p = e.GetPosition(this);
				var cp = _columnHeaderGrid.PositionRelativeTo(this);
				var rp = _rowHeaderGrid.PositionRelativeTo(this);
				Point? target = null;

				// Column header zone: pointer strictly inside the header grid's bounds and the
				// object is a hierarchy, level or measures dimension.
				if (p.X > cp.X && p.X < cp.X + _columnHeaderGrid.ActualWidth && p.Y > cp.Y && p.Y < cp.Y + _columnHeaderGrid.ActualHeight && (nodeObject is Hierarchy || nodeObject is Level || nodeObject is MeasureDimension))
				{
					// The marker is at least one data cell tall, even over an empty or short
					// header strip.
					element.Height = Math.Max(_columnHeaderGrid.ActualHeight, DataCellHeight);
					var current = cp;
					_nodeDropPoint.X = 0;
					_nodeDropPoint.Y = 0;
					// Each header whose midpoint lies left of the pointer moves the marker past it
					// and raises the insertion index. Example: headers 100 and 80 wide with no
					// margins, strip starting at X 200, pointer at 260: the first midpoint 250 is
					// passed, so the marker goes to 300 and the index is 1; the second midpoint,
					// 340, is not.
					foreach (FrameworkElement fe in _columnHeaderGrid.Children)
					{
						if (current.X + fe.ActualWidth / 2 + fe.Margin.Left < p.X)
						{
							current.X += fe.ActualWidth + fe.Margin.Left + fe.Margin.Right;
							_nodeDropPoint.Y++;
						}
					}
					target = current;
				}
				else if (p.X > rp.X && p.X < rp.X + _rowHeaderGrid.ActualWidth && p.Y > rp.Y && p.Y < rp.Y + _rowHeaderGrid.ActualHeight && (nodeObject is Hierarchy || nodeObject is Level || nodeObject is MeasureDimension))
				{
					// Row header zone works the same way, measured along X across the row header
					// strip.
					element.Height = Math.Max(_rowHeaderGrid.ActualHeight, DataCellHeight);
					var current = rp;
					_nodeDropPoint.X = 1;
					_nodeDropPoint.Y = 0;
					foreach (FrameworkElement fe in _rowHeaderGrid.Children)
					{
						if (current.X + fe.ActualWidth / 2 + fe.Margin.Left < p.X)
						{
							current.X += fe.ActualWidth + fe.Margin.Left + fe.Margin.Right;
							_nodeDropPoint.Y++;
						}
					}
					target = current;
				}
				else if (((p.Y > _topLeftGrid.ActualHeight && p.X > _topLeftGrid.ActualWidth) || (p.Y < _topLeftGrid.ActualHeight && p.Y > _filterHeaderGrid.ActualHeight && p.X < _topLeftGrid.ActualWidth)) && nodeObject is Measure)
				{
					element.Height = Math.Max(_measureHeaderGrid.ActualHeight, DataCellHeight);
					var current = _measureHeaderGrid.PositionRelativeTo(this);
					_nodeDropPoint.X = 2;
					_nodeDropPoint.Y = 0;
					foreach (FrameworkElement fe in _measureHeaderGrid.Children)
					{
						if (current.X + fe.ActualWidth / 2 + fe.Margin.Left < p.X)
						{
							current.X += fe.ActualWidth + fe.Margin.Left + fe.Margin.Right;
							_nodeDropPoint.Y++;
						}
					}
					target = current;
				}
				else if (p.Y < _filterHeaderGrid.ActualHeight && p.X < _topLeftGrid.ActualWidth && nodeObject is Hierarchy)
				{
					element.Height = Math.Max(_filterHeaderGrid.ActualHeight, DataCellHeight);
					var current = _filterHeaderGrid.PositionRelativeTo(this);
					_nodeDropPoint.X = 3;
					_nodeDropPoint.Y = 0;
					target = current;
				}
				else
				{
					// No zone matched: the popup is hidden below, so a drop now does nothing.
					_nodeDropPoint.X = -1;
				}

				if (target != null)
				{
					// Canvas attached properties position the marker, so they take effect only
					// while the popup sits in a Canvas.
					Canvas.SetLeft(element, target.Value.X);
					Canvas.SetTop(element, target.Value.Y);
					DropShow(element);
				}
				else
				{
					DropHide(element);
				}
			}
		}

		#region AccentBrush Property and events

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> that is to be used as the visualization's accent brush.
		/// </summary>
		public Brush AccentBrush
		{
			get { return (Brush) GetValue(AccentBrushProperty); }
			set { SetValue(AccentBrushProperty, value); }
		}

		private static void OnAccentBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var sender = (PivotGrid) o;
			sender.OnAccentBrushChanged((Brush) e.OldValue, (Brush) e.NewValue);
		}

		private void OnAccentBrushChanged(Brush oldValue, Brush newValue)
		{
		}

		#endregion

		#region EffectivePalette Property and events

		/// <summary>
		/// Gets or sets the <see cref="Palette" /> currently in effect for the visualization.
		/// </summary>
		public Palette EffectivePalette
		{
			get { return (Palette) GetValue(EffectivePaletteProperty); }
			set { SetValue(EffectivePaletteProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Palette" /> to be used for the visualization.
		/// </summary>
		public Palette Palette
		{
			get { return (Palette) GetValue(PaletteProperty); }
			set { SetValue(PaletteProperty, value); }
		}

		/// <summary>
		/// Recomputes the effective palette whenever Palette changes, reaching the sender through
		/// IPalettizable.
		/// </summary>
		private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = d as IPalettizable;
			if (sender != null)
			{
				Palette.UpdateEffectivePalette(sender);
			}
		}

		/// <summary>
		/// Takes the accent brush from the first ChromeAccent colour of the new effective palette;
		/// a null palette or one without chrome accents leaves AccentBrush as it is.
		/// </summary>
		private static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PivotGrid sender = d as PivotGrid;
			if (sender != null && sender.EffectivePalette != null && sender.EffectivePalette.ChromeAccent.Count > 0)
			{
				sender.AccentBrush = new SolidColorBrush(sender.EffectivePalette.ChromeAccent[0]);
			}
		}

		#endregion

		#region Theme Property and events

		/// <summary>
		/// Gets or sets the <see cref="Theme" /> to be used for the visualization.
		/// </summary>
		public string Theme
		{
			get { return (string) GetValue(ThemeProperty); }
			set { SetValue(ThemeProperty, value); }
		}

		#endregion

		#region EffectiveTheme Property and events

		/// <summary>
		/// Gets or sets the <see cref="Theme"/> currently in effect for the visualization.
		/// </summary>
		public string EffectiveTheme
		{
			get { return (string) GetValue(EffectiveThemeProperty); }
			set { SetValue(EffectiveThemeProperty, value); }
		}

		private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var sender = (PivotGrid) o;
			sender.OnEffectiveThemeChanged((string) e.OldValue, (string) e.NewValue);
		}

		private void OnEffectiveThemeChanged(string oldValue, string newValue)
		{
		}

		#endregion

		#region ThemeVariant Property and events

		/// <summary>
		/// Gets or sets the <see cref="ThemeVariant" /> to be used for the visualization.
		/// </summary>
		public ThemeVariant ThemeVariant
		{
			get { return (ThemeVariant) GetValue(ThemeVariantProperty); }
			set { SetValue(ThemeVariantProperty, value); }
		}

		#endregion

		#region EffectiveThemeVariant Property and events

		/// <summary>
		/// Gets or sets the <see cref="ThemeVariant" /> currently in effect for the visualization.
		/// </summary>
		public ThemeVariant EffectiveThemeVariant
		{
			get { return (ThemeVariant) GetValue(EffectiveThemeVariantProperty); }
			set { SetValue(EffectiveThemeVariantProperty, value); }
		}

		private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var sender = (PivotGrid) o;
			sender.OnEffectiveThemeVariantChanged((ThemeVariant) e.OldValue, (ThemeVariant) e.NewValue);
		}

		private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
		{
		}

		#endregion

		/// <summary>
		/// Theme and ThemeVariant changes both rerun UpdateTheme on the control.
		/// </summary>
		private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = d as IThemable;
			if (sender != null)
			{
				Theming.UpdateTheme(sender);
			}
		}

		private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = d as IThemable;
			if (sender != null)
			{
				Theming.UpdateTheme(sender);
			}
		}

		/// <summary>
		/// Blocks the display while data loads or a render is pending: a transparent rectangle
		/// spanning every row and column of MainGrid shows a wait cursor and, because a transparent
		/// fill is still hit-testable, takes the mouse input. If the last child is already a
		/// Rectangle the method returns, so repeated calls do not stack overlays.
		/// </summary>
		private void FreezeDisplay()
		{
			if (_mainGrid == null) return;
			if (_mainGrid.Children.Count > 0 && _mainGrid.Children[_mainGrid.Children.Count - 1] is Rectangle)
			{
				return;
			}
			var freeze = new Rectangle
			{
				Tag = "freeze",
				Cursor = Cursors.Wait,
				Fill = new SolidColorBrush(Colors.Transparent)
			};
			Grid.SetRowSpan(freeze, _mainGrid.RowDefinitions.Count);
			Grid.SetColumnSpan(freeze, _mainGrid.ColumnDefinitions.Count);
			_mainGrid.Children.Add(freeze);
			// The grid is dimmed to 80% opacity; UnFreezeDisplay restores 1.
			_mainGrid.Opacity = 0.8;
		}

		/// <summary>
		/// Values are looked up by the ordinal of the row node's member and the column node's
		/// member; a total node carries its parent's member and so its parent's ordinal. Returns
		/// null when DataSource is not an MdDataSource.
		/// </summary>
		private Cell GetCellData(PivotGridNode r, PivotGridNode c)
		{
			var ds = DataSource as MdDataSource;

			return ds != null
				? ds.GetCellData(r.Member.Ordinal, c.Member.Ordinal)
				: null;
		}

		/// <summary>
		/// Walks the tree depth-first and keeps nodes without children, so leaves come out in tree
		/// order. Example: A with children A1 and A2, then B with none, gives A1, A2, B.
		/// </summary>
		private static void GetLeafNodes(Collection<PivotGridNode> nodes, Collection<PivotGridNode> leafs)
		{
			foreach (var n in nodes)
			{
				if (n.Nodes.Count > 0)
				{
					GetLeafNodes(n.Nodes, leafs);
				}
				else
				{
					leafs.Add(n);
				}
			}
		}

		/// <summary>
		/// Returns a new list on each call, empty for an empty tree.
		/// </summary>
		internal static Collection<PivotGridNode> GetLeafNodes(Collection<PivotGridNode> nodes)
		{
			var leafs = new Collection<PivotGridNode>();
			if (nodes.Count > 0)
			{
				GetLeafNodes(nodes, leafs);
			}
			return leafs;
		}

		private void PivotGrid_FirstSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.SizeChanged -= PivotGrid_FirstSizeChanged;
			Licensing.VerifyLicense(this);
		}

		/// <summary>
		/// Skipped in the designer. After a resize the cell pool is rebuilt for the new viewport,
		/// refilled unforced but against the reset _lastUpdatedForPoint so every cell is filled,
		/// and both scroll bars are recomputed; repeated resizes before the callback runs produce
		/// one pass.
		/// </summary>
		private void PivotGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this)) return;

			if (!_sizeChangedUpdateQueued)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					RenderDataCellsNow();
					UpdateViewNow(false);
					UpdateHorizontalScrollBar();
					UpdateVerticalScrollBar();
					_sizeChangedUpdateQueued = false;
				}));
				_sizeChangedUpdateQueued = true;
			}
		}

		/// <summary>
		/// In the designer the value is stored but nothing is loaded or rendered. Otherwise the
		/// state-event subscriptions move from the old data source to the new one, and a new
		/// MdDataSource is loaded at once, which does nothing if it is not initialized yet; its
		/// state events then load it when cube and data become Ready. Any other value loads nothing
		/// and the render draws the collections as they stand. Selection is cleared on every
		/// change.
		/// </summary>
		private static void OnDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var pgrid = d as PivotGrid;

			if (DesignerProperties.GetIsInDesignMode(pgrid)) return;

			if (e.OldValue is MdDataSource)
			{
				(e.OldValue as MdDataSource).CubeStateChanged -= pgrid.MdDataSource_CubeStateChanged;
				(e.OldValue as MdDataSource).DataStateChanged -= pgrid.MdDataSource_DataStateChanged;
			}
			var ds = e.NewValue as MdDataSource;
			if (ds != null)
			{
				pgrid.LoadFromMdDataSource(ds);
				ds.CubeStateChanged += pgrid.MdDataSource_CubeStateChanged;
				ds.DataStateChanged += pgrid.MdDataSource_DataStateChanged;
			}

			pgrid.Render();
			while (pgrid.SelectedColumnNodes.Count > 0) pgrid.SelectedColumnNodes.RemoveAt(0);
			while (pgrid.SelectedRowNodes.Count > 0) pgrid.SelectedRowNodes.RemoveAt(0);
		}

		/// <summary>
		/// One auto-width PivotGridHeader per column hierarchy, tagged "column" and placed in its
		/// own grid column; with no hierarchies a placeholder TextBlock shows EmptyColumnsText or
		/// "Column Dimensions". The final star column takes the leftover width so the headers stay
		/// packed to the left.
		/// </summary>
		private void RenderColumnHeadersNow()
		{
			if (_columnHeaderGrid == null) return;

			_columnHeaderGrid.Children.Clear();
			_columnHeaderGrid.ColumnDefinitions.Clear();

			if (ColumnHierarchies.Count > 0)
			{
				foreach (var hierarchy in ColumnHierarchies)
				{
					_columnHeaderGrid.Children.Add(
						new PivotGridHeader(this)
						{
							DataContext = hierarchy,
							Caption = hierarchy.Caption,
							Tag = "column"
						});
					_columnHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = GridLength.Auto
					});
					_columnHeaderGrid.Children[_columnHeaderGrid.Children.Count - 1].SetValue(Grid.ColumnProperty, _columnHeaderGrid.ColumnDefinitions.Count - 1);
				}
			}
			else
			{
				_columnHeaderGrid.Children.Add(new TextBlock
				{
					Margin = new Thickness(4),
					Text = EmptyColumnsText ?? "Column Dimensions"
				});
				_columnHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
			}
			_columnHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Places each top-level column node in its own column. Nodes with children get Auto width
		/// and size to their subtree; leaf nodes get exactly DataCellWidth so they line up with the
		/// value cells. Children.Clear detaches the nodes first, which matters because the same
		/// node objects are added again on each render and an element can have only one parent.
		/// </summary>
		private void RenderColumnsNow()
		{
			if (_columnGrid == null) return;

			_columnGrid.Children.Clear();
			_columnGrid.ColumnDefinitions.Clear();

			foreach (var node in _columnNodes)
			{
					_columnGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = node.Nodes.Count > 0 ? GridLength.Auto : new GridLength(DataCellWidth)
					});
					_columnGrid.Children.Add(node);
					node.SetValue(Grid.ColumnProperty, _columnGrid.ColumnDefinitions.Count - 1);
			}

			_columnGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Creates a pool of value cells covering the area right of and below the top-left grid,
		/// plus one extra column and row so a partly scrolled cell at each edge is still filled.
		/// Example: a 400 by 200 area with 90 by 22 cells gives 6 columns (i below 5.44) and 11
		/// rows (i below 10.09).
		/// </summary>
		private void RenderDataCellsNow()
		{
			if (_dataGrid == null || _topLeftGrid == null) return;

			var size = _dataGrid.RenderSize;
			// The Size constructor throws on a negative width or height, as when the control is
			// smaller than the top-left grid; the data grid's render size is kept in that case.
			try
			{
				size = new Size(ActualWidth - _topLeftGrid.ActualWidth, ActualHeight - _topLeftGrid.ActualHeight);
			}
			catch
			{
			}
			_dataGrid.RowDefinitions.Clear();
			_dataGrid.ColumnDefinitions.Clear();
			for (var i = 0; i < size.Width / DataCellWidth + 1; i++)
			{
				_dataGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(DataCellWidth)
				});
			}
			for (var i = 0; i < size.Height / DataCellHeight + 1; i++)
			{
				_dataGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(DataCellHeight)
				});
			}
			// Cells are added row by row, so the cell at pool row i and column j is child i *
			// columnCount + j; UpdateViewNow depends on this order.
			_dataGrid.Children.Clear();
			for (var i = 0; i < _dataGrid.RowDefinitions.Count; i++)
			{
				for (var j = 0; j < _dataGrid.ColumnDefinitions.Count; j++)
				{
					var child = new PivotGridDataCell
					{
						OwningGrid = this
					};

					child.SetValue(Grid.ColumnProperty, j);
					child.SetValue(Grid.RowProperty, i);
					_dataGrid.Children.Add(child);
				}
			}

			// Makes the next UpdateViewNow fill the new cells even when it is not forced.
			_lastUpdatedForPoint = new Point(-1, -1);
		}

		/// <summary>
		/// Same layout as the column headers: one header per filter, bound to the filter's
		/// hierarchy and tagged "filter", or EmptyFiltersText or "Filters" when there are none.
		/// </summary>
		private void RenderFilterHeadersNow()
		{
			if (_filterHeaderGrid == null) return;

			_filterHeaderGrid.Children.Clear();
			_filterHeaderGrid.ColumnDefinitions.Clear();

			if (Filters.Count > 0)
			{
				var filterColumnWidth = GridLength.Auto;

				foreach (var filter in Filters)
				{
					_filterHeaderGrid.Children.Add(
						new PivotGridHeader(this)
						{
							DataContext = filter.Hierarchy,
							Caption = filter.Hierarchy.Caption,
							Tag = "filter"
						});
					_filterHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = filterColumnWidth
					});
					_filterHeaderGrid.Children[_filterHeaderGrid.Children.Count - 1].SetValue(Grid.ColumnProperty, _filterHeaderGrid.ColumnDefinitions.Count - 1);
				}
			}
			else
			{
				_filterHeaderGrid.Children.Add(new TextBlock
				{
					Margin = new Thickness(4),
					Text = EmptyFiltersText ?? "Filters"
				});
				_filterHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
			}
			_filterHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// One header per measure, tagged "measure", or EmptyMeasuresText or "Measures" when there
		/// are none; the trailing star column absorbs the rest.
		/// </summary>
		private void RenderMeasureHeadersNow()
		{
			if (_measureHeaderGrid == null) return;

			_measureHeaderGrid.Children.Clear();
			_measureHeaderGrid.ColumnDefinitions.Clear();

			if (Measures.Count > 0)
			{
				var measureColumnwidth = GridLength.Auto;

				foreach (var measure in Measures)
				{
					_measureHeaderGrid.Children.Add(
						new PivotGridHeader(this)
						{
							DataContext = measure,
							Caption = measure.Caption,
							Tag = "measure"
						});
					_measureHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = measureColumnwidth
					});
					_measureHeaderGrid.Children[_measureHeaderGrid.Children.Count - 1].SetValue(Grid.ColumnProperty, _measureHeaderGrid.ColumnDefinitions.Count - 1);
				}
			}
			else
			{
				_measureHeaderGrid.Children.Add(new TextBlock
				{
					Margin = new Thickness(4),
					Text = EmptyMeasuresText ?? "Measures"
				});
				_measureHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
			}
			_measureHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Full rebuild in dependency order: header strips, then column and row nodes, then the
		/// cell pool. Outside the designer the scroll bars are queued and the cells are filled at
		/// once with force on, so new data shows even at an unchanged scroll position.
		/// UnFreezeDisplay comes last and lifts the overlay that Render put up.
		/// </summary>
		private void RenderNow()
		{
			RenderFilterHeadersNow();
			RenderMeasureHeadersNow();
			RenderColumnHeadersNow();
			RenderColumnsNow();
			RenderRowHeadersNow();
			RenderRowsNow();
			RenderDataCellsNow();
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				UpdateHorizontalScrollBar();
				UpdateVerticalScrollBar();
				UpdateViewNow(true);
			}
			UnFreezeDisplay();
		}

		/// <summary>
		/// Row hierarchies are laid out left to right in columns of the row header strip, just like
		/// column hierarchies, which is why OnNodeDragging measures their insertion slots along X.
		/// </summary>
		private void RenderRowHeadersNow()
		{
			if (_rowHeaderGrid == null) return;

			_rowHeaderGrid.Children.Clear();
			_rowHeaderGrid.ColumnDefinitions.Clear();

			if (RowHierarchies.Count > 0)
			{
				var rowHeaderWidth = GridLength.Auto;

				foreach (var hierarchy in RowHierarchies)
				{
					_rowHeaderGrid.Children.Add(
						new PivotGridHeader(this)
						{
							DataContext = hierarchy,
							Caption = hierarchy.Caption,
							Tag = "row"
						});
					_rowHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = rowHeaderWidth
					});
					_rowHeaderGrid.Children[_rowHeaderGrid.Children.Count - 1].SetValue(Grid.ColumnProperty, _rowHeaderGrid.ColumnDefinitions.Count - 1);
				}
			}
			else
			{
				_rowHeaderGrid.Children.Add(new TextBlock
				{
					Margin = new Thickness(4),
					Text = EmptyRowsText ?? "Row Dimensions"
				});
				_rowHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = GridLength.Auto
				});
			}
			_rowHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Vertical counterpart of RenderColumnsNow: each top-level row node gets its own row, Auto
		/// height when it has children and DataCellHeight when it is a leaf, so leaf rows line up
		/// with the value cells; a star row takes the rest.
		/// </summary>
		private void RenderRowsNow()
		{
			if (_rowGrid == null) return;

			_rowGrid.Children.Clear();
			_rowGrid.RowDefinitions.Clear();

			foreach (var node in _rowNodes)
			{
				_rowGrid.Children.Add(node);
				_rowGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = node.Nodes.Count > 0 ? GridLength.Auto : new GridLength(DataCellHeight)
				});
				node.SetValue(Grid.RowProperty, _rowGrid.RowDefinitions.Count - 1);
			}

			_rowGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
		}

		/// <summary>
		/// Posted to the dispatcher, so the overlay stays until queued work ahead of it has run.
		/// Every trailing Rectangle is removed, not just one, and opacity returns to 1.
		/// </summary>
		private void UnFreezeDisplay()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (_mainGrid != null)
				{
					while (_mainGrid.Children[_mainGrid.Children.Count - 1] is Rectangle)
						_mainGrid.Children.RemoveAt(_mainGrid.Children.Count - 1);
					_mainGrid.Opacity = 1;
				}
			}));
		}

		/// <summary>
		/// Coalesces view refreshes and does nothing in the designer. While a call is queued, later
		/// calls are dropped, so the queued pass uses the bForce value of the first call.
		/// </summary>
		private void UpdateView(bool bForce)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}
			if (!_updateViewQueued)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					UpdateViewNow(bForce);
					_updateViewQueued = false;
				}));
				_updateViewQueued = true;
			}
		}

		/// <summary>
		/// Scrolls without moving cells between grids. The column and row grids are shifted by
		/// negative margins equal to the scroll values and clipped, in their own coordinates, to
		/// the part still inside the control. The value grid is shifted only by the remainder
		/// within one cell, and its cells get new leaf indexes instead.
		/// </summary>
		private void UpdateViewNow(bool bForce)
		{
			if (_dataGrid == null) return;

			_columnGrid.Clip = new RectangleGeometry
			{
				Rect = new Rect
				{
					X = _horizontalScrollBar.Value,
					Y = -_columnGrid.Margin.Top,
					Width = ActualWidth,
					Height = ActualHeight
				}
			};
			_columnGrid.Margin = new Thickness(
				-_horizontalScrollBar.Value,
				_columnGrid.Margin.Top,
				0,
				0);

			_rowGrid.Clip = new RectangleGeometry
			{
				Rect = new Rect
				{
					X = -_rowGrid.Margin.Left,
					Y = _verticalScrollBar.Value,
					Width = ActualWidth,
					Height = ActualHeight
				}
			};
			_rowGrid.Margin = new Thickness(
				_rowGrid.Margin.Left,
				-_verticalScrollBar.Value,
				0,
				0);

			// Example: horizontal value 200 with 90-wide cells leaves a remainder of 20, so the
			// value grid moves 20 left, its clip starts 20 in, and the first visible column is
			// floor(200 / 90) = 2.
			_dataGrid.Clip = new RectangleGeometry
			{
				Rect = new Rect
				{
					X = _horizontalScrollBar.Value % DataCellWidth,
					Y = _verticalScrollBar.Value % DataCellHeight,
					Width = _dataGrid.ActualWidth,
					Height = _dataGrid.ActualHeight
				}
			};
			_dataGrid.Margin = new Thickness(
				-_horizontalScrollBar.Value % DataCellWidth,
				-_verticalScrollBar.Value % DataCellHeight,
				0,
				0);

			var r = (int) Math.Floor(_verticalScrollBar.Value/DataCellHeight);
			var c = (int) Math.Floor(_horizontalScrollBar.Value/DataCellWidth);

			// If only the remainder changed, the margins above already show it and the cells keep
			// their contents; a forced call always refills.
			if (!bForce && _lastUpdatedForPoint.X == c && _lastUpdatedForPoint.Y == r) return;
			_lastUpdatedForPoint = new Point(c, r);

			// Leaf lists are rebuilt on every refill, so they match the node trees as they are
			// now.
			var rowLeafs = GetLeafNodes(_rowNodes);
			var columnLeafs = GetLeafNodes(_columnNodes);

			for (var i = 0; i < _dataGrid.RowDefinitions.Count; i++)
			{
				for (var j = 0; j < _dataGrid.ColumnDefinitions.Count; j++)
				{
					// Uses the row-major order that RenderDataCellsNow gives the pool.
					var cell =
						_dataGrid.Children[i*_dataGrid.ColumnDefinitions.Count + j] as PivotGridDataCell;
					if (cell != null)
					{
						cell.ColumnIndex = c + j;
						cell.RowIndex = r + i;
						// Cells past the last row or column leaf keep their place in the pool but
						// are hidden with zero opacity.
						if (rowLeafs.Count > cell.RowIndex && columnLeafs.Count > cell.ColumnIndex)
						{
							UpdateDataCell(cell, rowLeafs[cell.RowIndex], columnLeafs[cell.ColumnIndex]);
							cell.Opacity = 1;
						}
						else
						{
							cell.Opacity = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Binds the cell to its value, sets a tooltip with the value and the caption paths of both
		/// nodes, and moves to the Selected or Normal visual state without transitions. A null cell
		/// leaves the DataContext null and the tooltip value empty.
		/// </summary>
		private void UpdateDataCell(PivotGridDataCell cellElement, PivotGridNode r, PivotGridNode c)
		{
			if (cellElement == null) return;

			var cell = GetCellData(r, c);
			cellElement.DataContext = cell;

			var rowSelected = false;
			var columnSelected = false;

			var rowtooltip = "";

			// Walks from the leaf up to the root through ParentNode, prepending each caption, so a
			// leaf B under A yields "A - B"; the row counts as selected if any node on that path
			// is selected.
			for (var i = r; i != null; i = i.ParentNode)
			{
				rowSelected = rowSelected || SelectedRowNodes.Contains(i as PivotGridRowNode);
				rowtooltip = i.Caption + (rowtooltip.Length > 0 ? " - " + rowtooltip : "");
			}

			var columntooltip = "";
			for (var i = c; i != null; i = i.ParentNode)
			{
				columnSelected = columnSelected || SelectedColumnNodes.Contains(i as PivotGridColumnNode);
				columntooltip = i.Caption + (columntooltip.Length > 0 ? " - " + columntooltip : "");
			}

			// A cell is selected when both sides match and some selection exists, an empty side
			// matching everything. Example: with one column node selected and no rows, every cell
			// under that column, in every row, is selected; with nothing selected, no cell is.
			var selected = ((rowSelected || SelectedRowNodes.Count == 0) && (columnSelected || SelectedColumnNodes.Count == 0)) && (SelectedRowNodes.Count > 0 || SelectedColumnNodes.Count > 0);

			var tooltip = "Value: " + (cell == null ? "" : cell.FormattedValue);
			tooltip += "\nColumn member: " + columntooltip;
			tooltip += "\nRow member: " + rowtooltip;
			System.Windows.Controls.ToolTipService.SetToolTip(cellElement, tooltip);

			VisualStateManager.GoToState(cellElement, selected ? "Selected" : "Normal", false);
		}

		/// <summary>
		/// Coalesces horizontal scroll bar updates on the dispatcher.
		/// </summary>
		private void UpdateHorizontalScrollBar()
		{
			if (!_updateHorizontalScrollBarQueued)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					UpdateHorizontalScrollBarNow();
					_updateHorizontalScrollBarQueued = false;
				}));
				_updateHorizontalScrollBarQueued = true;
			}
		}

		/// <summary>
		/// Sizes the bar from the full column grid width against the visible width. Example:
		/// content 1000 wide with 600 visible gives a maximum of 1000 - 600 + 16 = 416 and a
		/// viewport size of 0.6 × 416 = 249.6; LargeChange is a third of the content width. The bar
		/// is hidden only when the maximum is 0.
		/// </summary>
		private void UpdateHorizontalScrollBarNow()
		{
			if (_horizontalScrollBar != null && _topLeftGrid != null)
			{
				var actualWidth = _columnGrid.ActualWidth;
				var width = (ActualWidth - _topLeftGrid.ActualWidth);
				// The handler is detached while the properties change, so setting Value here does
				// not queue an UpdateView; Value is read back from the column grid's margin,
				// keeping the current scroll position.
				_horizontalScrollBar.ValueChanged -= HorizontalScrollBar_ValueChanged;
				_horizontalScrollBar.Minimum = 0;
				_horizontalScrollBar.Maximum = Math.Max(0, actualWidth - width + 16);
				_horizontalScrollBar.SmallChange = DataCellWidth;
				_horizontalScrollBar.LargeChange = actualWidth/3;
				_horizontalScrollBar.Value = -_columnGrid.Margin.Left;
				_horizontalScrollBar.ViewportSize = actualWidth > 0 ? Math.Max(0, width/actualWidth)*_horizontalScrollBar.Maximum : 0;
				_horizontalScrollBar.Visibility = _horizontalScrollBar.Maximum > 0 ? Visibility.Visible : Visibility.Collapsed;
				_horizontalScrollBar.ValueChanged += HorizontalScrollBar_ValueChanged;
				if (_horizontalScrollBar.Value != -_columnGrid.Margin.Left) UpdateView(false);
			}
		}

		/// <summary>
		/// Coalesces rebuilds of SelectedData on the dispatcher.
		/// </summary>
		private void UpdateSelectedData()
		{
			if (!_updateSelectedDataQueued)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					UpdateSelectedDataNow();
					_updateSelectedDataQueued = false;
				}));
				_updateSelectedDataQueued = true;
			}
		}

		/// <summary>
		/// Rebuilds SelectedData as a row-major table: one collection per selected row leaf (every
		/// row leaf when no row is selected), each holding the values of the selected column leaves
		/// (or all of them), null where there is no cell. Only leaves listed in the selections
		/// count here, not their ancestors. With no selection at all the result stays empty.
		/// </summary>
		private void UpdateSelectedDataNow()
		{
			SelectedData.Clear();

			if (SelectedRowNodes.Count > 0 || SelectedColumnNodes.Count > 0)
			{
				var columns = GetLeafNodes(_columnNodes);
				var rows = GetLeafNodes(_rowNodes);
				foreach (var r in rows)
				{
					if (SelectedRowNodes.Count == 0 || SelectedRowNodes.Contains(r as PivotGridRowNode))
					{
						var o = new Collection<object>();
						foreach (var c in columns)
						{
							if (SelectedColumnNodes.Count == 0 || SelectedColumnNodes.Contains(c as PivotGridColumnNode))
							{
								var cell = GetCellData(r, c);
								o.Add(cell == null ? null : cell.Value);
							}
						}

						SelectedData.Add(o);
					}
				}
			}
		}

		/// <summary>
		/// Coalesces vertical scroll bar updates on the dispatcher.
		/// </summary>
		private void UpdateVerticalScrollBar()
		{
			if (!_updateVerticalScrollBarQueued)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					UpdateVerticalScrollBarNow();
					_updateVerticalScrollBarQueued = false;
				}));
				_updateVerticalScrollBarQueued = true;
			}
		}

		/// <summary>
		/// Mirrors the horizontal calculation with the row grid height against the height below the
		/// top-left grid. Example: rows 800 tall with 300 visible give a maximum of 800 - 300 + 16
		/// = 516.
		/// </summary>
		private void UpdateVerticalScrollBarNow()
		{
			if (_verticalScrollBar != null)
			{
				var actualHeight = _rowGrid.ActualHeight;
				var height = (ActualHeight - _topLeftGrid.ActualHeight);
				_verticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
				_verticalScrollBar.Minimum = 0;
				_verticalScrollBar.Maximum = Math.Max(0, actualHeight - height + 16);
				_verticalScrollBar.SmallChange = DataCellHeight;
				_verticalScrollBar.LargeChange = actualHeight/3;
				_verticalScrollBar.Value = -_rowGrid.Margin.Top;
				_verticalScrollBar.ViewportSize = actualHeight > 0 ? Math.Max(0, height/actualHeight)*_verticalScrollBar.Maximum : 0;
				_verticalScrollBar.Visibility = _verticalScrollBar.Maximum > 0 ? Visibility.Visible : Visibility.Collapsed;
				_verticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
				if (_verticalScrollBar.Value != -_rowGrid.Margin.Top) UpdateView(false);

				// The wheel handler is removed first and added back only while the bar is visible,
				// so it is never attached twice and the wheel does nothing when everything fits.
				MouseWheel -= PivotGrid_MouseWheel;
				if (_verticalScrollBar.Visibility == Visibility.Visible)
				{
					MouseWheel += PivotGrid_MouseWheel;
				}
			}
		}

		/// <summary>
		/// Each wheel notification moves one LargeChange, a third of the content height, whatever
		/// the size of Delta; a positive Delta scrolls up. ScrollBar keeps Value within Minimum and
		/// Maximum, and the change raises ValueChanged, which refreshes the view.
		/// </summary>
		private void PivotGrid_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (_verticalScrollBar != null)
			{
				_verticalScrollBar.Value += (e.Delta > 0 ? -1 : +1) * _verticalScrollBar.LargeChange;
			}
		}

		/// <summary>
		/// Same unforced refresh as horizontal scrolling.
		/// </summary>
		private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateView(false);
		}

		#endregion Methods 

		#region Properties

		/// <summary>
		/// Number of column levels from the last load, counting the leaf level; 0 before any load.
		/// </summary>
		public int ColumnDepth
		{
			get { return _columnDepth; }
		}

		public Visibility ColumnHeaderVisibility
		{
			get { return (Visibility)GetValue(ColumnHeaderVisibilityProperty); }
			set { SetValue(ColumnHeaderVisibilityProperty, value); }
		}
		
		/// <summary>
		/// Created on first access with the sync handler attached once; LoadFromMdDataSource
		/// detaches it while refilling.
		/// </summary>
		public ObservableCollection<IUniqueMember> ColumnHierarchies
		{
			get
			{
				if (_columnHierarchies == null)
				{
					_columnHierarchies = new ObservableCollection<IUniqueMember>();
					_columnHierarchies.CollectionChanged += ColumnHierarchies_CollectionChanged;
				}
				return _columnHierarchies;
			}
		}

		/// <summary>
		/// Keeps a hierarchy on one axis: only the first added item is checked and, if it is in the
		/// row list, removed from there, which in turn updates the row axis. Then, if the data
		/// source has at least two axes, axis 0 is rewritten from this list only when the two
		/// differ in count or in any item reference at the same position, so an unchanged order
		/// writes nothing.
		/// </summary>
		void ColumnHierarchies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				var m = e.NewItems[0] as IUniqueMember;
				if (RowHierarchies.Contains(m))
				{
					RowHierarchies.Remove(m);
				}
			}

			var ds = DataSource as MdDataSource;
			if (ds != null && ds.Axes.Count > 1)
			{
				var identical = ds.Axes[0].AxisHierarchies.Count == ColumnHierarchies.Count;
				if (identical)
				{
					for (int x = 0; x < ds.Axes[0].AxisHierarchies.Count; x++)
					{
						if (ds.Axes[0].AxisHierarchies[x] != ColumnHierarchies[x])
						{
							identical = false;
							break;
						}
					}
				}
				if (!identical)
				{
					ds.Axes[0].AxisHierarchies.Clear();
					foreach (var h in ColumnHierarchies)
					{
						ds.Axes[0].AxisHierarchies.Add(h);
					}
				}
			}
		}


		/// <summary>
		/// Height in pixels of every value cell and leaf row, 22 by default; it has no change
		/// callback, so a new value is used at the next render or resize.
		/// </summary>
		public double DataCellHeight
		{
			get { return (double)GetValue(DataCellHeightProperty); }
			set { SetValue(DataCellHeightProperty, value); }
		}

		/// <summary>
		/// Width of every value cell and leaf column, 90 by default, taking effect the same
		/// deferred way.
		/// </summary>
		public double DataCellWidth
		{
			get { return (double)GetValue(DataCellWidthProperty); }
			set { SetValue(DataCellWidthProperty, value); }
		}

		/// <summary>
		/// Only an MdDataSource is acted on; OnDataSourcePropertyChanged handles subscriptions and
		/// loading.
		/// </summary>
		public object DataSource
		{
			get { return GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}

		/// <summary>
		/// The text to display when there are no column dimensions assigned to a PivotGrid
		/// </summary>
		public string EmptyColumnsText { get; set; }

		/// <summary>
		/// The text to display when there are no filters assigned to a PivotGrid
		/// </summary>
		public string EmptyFiltersText { get; set; }

		/// <summary>
		/// The text to display when there are no measures assigned to a PivotGrid
		/// </summary>
		public string EmptyMeasuresText { get; set; }

		/// <summary>
		/// The text to display when there are no row dimensions assigned to a PivotGrid
		/// </summary>
		public string EmptyRowsText { get; set; }

		public Visibility FilterHeaderVisibility
		{
			get { return (Visibility)GetValue(FilterHeaderVisibilityProperty); }
			set { SetValue(FilterHeaderVisibilityProperty, value); }
		}

		/// <summary>
		/// Created on first access; every change is copied into the data source's filters.
		/// </summary>
		public ObservableCollection<Filter> Filters
		{
			get
			{
				if (_filters == null)
				{
					_filters = new ObservableCollection<Filter>();
					_filters.CollectionChanged += Filters_CollectionChanged;
				}
				return _filters;
			}
		}

		public Visibility MeasureHeaderVisibility
		{
			get { return (Visibility)GetValue(MeasureHeaderVisibilityProperty); }
			set { SetValue(MeasureHeaderVisibilityProperty, value); }
		}

		/// <summary>
		/// Created on first access; Measures_CollectionChanged decides which changes reach the data
		/// source.
		/// </summary>
		public ObservableCollection<Measure> Measures
		{
			get
			{
				if (_measures == null)
				{
					_measures = new ObservableCollection<Measure>();
					_measures.CollectionChanged += Measures_CollectionChanged;
				}
				return _measures;
			}
		}

		/// <summary>
		/// Number of row levels from the last load, counting the leaf level.
		/// </summary>
		public int RowDepth
		{
			get { return _rowDepth; }
		}

		public Visibility RowHeaderVisibility
		{
			get { return (Visibility)GetValue(RowHeaderVisibilityProperty); }
			set { SetValue(RowHeaderVisibilityProperty, value); }
		}

		/// <summary>
		/// Row axis counterpart of ColumnHierarchies.
		/// </summary>
		public ObservableCollection<IUniqueMember> RowHierarchies
		{
			get
			{
				if (_rowHierarchies == null)
				{
					_rowHierarchies = new ObservableCollection<IUniqueMember>();
					_rowHierarchies.CollectionChanged += RowHierarchies_CollectionChanged;
				}
				return _rowHierarchies;
			}
		}

		/// <summary>
		/// Mirror of ColumnHierarchies_CollectionChanged for axis 1: an added hierarchy is taken
		/// off the column list, and axis 1 is rewritten only when it differs from this list.
		/// </summary>
		void RowHierarchies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				var m = e.NewItems[0] as IUniqueMember;
				if (ColumnHierarchies.Contains(m))
				{
					ColumnHierarchies.Remove(m);
				}
			}

			var ds = DataSource as MdDataSource;
			if (ds != null && ds.Axes.Count > 1)
			{
				var identical = ds.Axes[1].AxisHierarchies.Count == RowHierarchies.Count;
				if (identical)
				{
					for (int x = 0; x < ds.Axes[1].AxisHierarchies.Count; x++)
					{
						if (ds.Axes[1].AxisHierarchies[x] != RowHierarchies[x])
						{
							identical = false;
							break;
						}
					}
				}
				if (!identical)
				{
					ds.Axes[1].AxisHierarchies.Clear();
					foreach (var h in RowHierarchies)
					{
						ds.Axes[1].AxisHierarchies.Add(h);
					}
				}
			}
		}

		public double ScrollBarWidth
		{
			get { return (double)GetValue(ScrollBarWidthProperty); }
			set { SetValue(ScrollBarWidthProperty, value); }
		}

		/// <summary>
		/// Gets a collection of all selected column nodes.
		/// </summary>
		public ObservableCollection<PivotGridColumnNode> SelectedColumnNodes
		{
			get
			{
				if (_selectedColumnNodes == null)
				{
					_selectedColumnNodes = new ObservableCollection<PivotGridColumnNode>();
					// Both selection collections share SelectedNodes_CollectionChanged.
					_selectedColumnNodes.CollectionChanged += SelectedNodes_CollectionChanged;
				}
				return _selectedColumnNodes;
			}
		}

		/// <summary>
		/// Gets an observable list of all selected data rows.
		/// </summary>
		public ObservableCollection<Collection<object>> SelectedData
		{
			get
			{
				if (_selectedData == null)
				{
					// Rebuilt in place by UpdateSelectedDataNow, so bindings to this instance see
					// the clear and the new rows.
					_selectedData = new ObservableCollection<Collection<object>>();
				}
				return _selectedData;
			}
		}

		/// <summary>
		/// Gets a collection of all selected row nodes.
		/// </summary>
		public ObservableCollection<PivotGridRowNode> SelectedRowNodes
		{
			get
			{
				if (_selectedRowNodes == null)
				{
					_selectedRowNodes = new ObservableCollection<PivotGridRowNode>();
					_selectedRowNodes.CollectionChanged += SelectedNodes_CollectionChanged;
				}
				return _selectedRowNodes;
			}
		}

		/// <summary>
		/// Updates the selected look of each node removed or added, then queues a forced refresh of
		/// the value cells and a rebuild of SelectedData, both deferred and coalesced.
		/// </summary>
		private void SelectedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (var n in e.OldItems)
				{
					(n as PivotGridNode).SetSelectedState(false);
				}
			if (e.NewItems != null)
				foreach (var n in e.NewItems)
				{
					(n as PivotGridNode).SetSelectedState(true);
				}

			UpdateView(true);
			UpdateSelectedData();
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include a total column at the end of a column header or a total row at the end of a row header.
		/// </summary>
		public bool ShowTotals
		{
			// Read by LoadNodes, so a change shows only after the next load from the data source.
			get { return _showTotals; }
			set { _showTotals = value; }
		}

		/// <summary>
		/// The text to use in column and row headers to label totals.
		/// </summary>
		public string TotalText { get; set; }

		#endregion Properties 

		#region Dependency properties

		// Using a DependencyProperty as the backing store for ColumnHeaderVisibility.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ColumnHeaderVisibilityProperty = DependencyProperty.Register(
			"ColumnHeaderVisibility",
			typeof(Visibility),
			typeof(PivotGrid),
			new PropertyMetadata(Visibility.Visible, null));

		// Using a DependencyProperty as the backing store for DataCellHeight.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DataCellHeightProperty = DependencyProperty.Register(
			"DataCellHeight",
			typeof (double),
			typeof (PivotGrid),
			new PropertyMetadata(22d, null));

		// Using a DependencyProperty as the backing store for DataCellWidth.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DataCellWidthProperty = DependencyProperty.Register(
			"DataCellWidth",
			typeof(double),
			typeof(PivotGrid),
			new PropertyMetadata(90d, null));

		// Using a DependencyProperty as the backing store for DataSource.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
			"DataSource",
			typeof(object),
			typeof(PivotGrid),
			new PropertyMetadata(null, OnDataSourcePropertyChanged));

		// Using a DependencyProperty as the backing store for FilterHeaderVisibility.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty FilterHeaderVisibilityProperty = DependencyProperty.Register(
			"FilterHeaderVisibility",
			typeof(Visibility),
			typeof(PivotGrid),
			new PropertyMetadata(Visibility.Visible, null));

		// Using a DependencyProperty as the backing store for MeasureHeaderVisibility.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty MeasureHeaderVisibilityProperty = DependencyProperty.Register(
			"MeasureHeaderVisibility",
			typeof(Visibility),
			typeof(PivotGrid),
			new PropertyMetadata(Visibility.Visible, null));

		// Using a DependencyProperty as the backing store for RowHeaderVisibility.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty RowHeaderVisibilityProperty = DependencyProperty.Register(
			"RowHeaderVisibility",
			typeof(Visibility),
			typeof(PivotGrid),
			new PropertyMetadata(Visibility.Visible, null));

		// Using a DependencyProperty as the backing store for ScrollBarWidth.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ScrollBarWidthProperty = DependencyProperty.Register(
			"ScrollBarWidth",
			typeof(double),
			typeof(PivotGrid),
			new PropertyMetadata(11d, null));

		// Using a DependencyProperty as the backing store for AccentBrush.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register(
			"AccentBrush",
			typeof(Brush),
			typeof(PivotGrid),
			new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 52, 9)), OnAccentBrushChanged)
			);

		// Using a DependencyProperty as the backing store for EffectivePalette.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty EffectivePaletteProperty =
			DependencyProperty.Register(
				"EffectivePalette",
				typeof(Palette),
				typeof(PivotGrid),
				new PropertyMetadata(null, OnEffectivePalettePropertyChanged));

		// Using a DependencyProperty as the backing store for Palette.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register(
			"Palette",
			typeof(Palette),
			typeof(PivotGrid),
			new PropertyMetadata(null, OnPalettePropertyChanged)
			);

		// Using a DependencyProperty as the backing store for Theme.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
			"Theme",
			typeof(string),
			typeof(PivotGrid),
			new PropertyMetadata(null, OnThemePropertyChanged)
			);

		// Using a DependencyProperty as the backing store for EffectiveTheme.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty EffectiveThemeProperty =
			DependencyProperty.Register(
				"EffectiveTheme",
				typeof(string),
				typeof(PivotGrid),
				new PropertyMetadata(null, OnEffectiveThemeChanged));

		// Using a DependencyProperty as the backing store for ThemeVariant.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ThemeVariantProperty =
			DependencyProperty.Register(
				"ThemeVariant",
				typeof(ThemeVariant),
				typeof(PivotGrid),
				new PropertyMetadata(ThemeVariant.Dark, OnThemeVariantPropertyChanged)
				);

		// Using a DependencyProperty as the backing store for EffectiveThemeVariant.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty EffectiveThemeVariantProperty =
			DependencyProperty.Register(
				"EffectiveThemeVariant",
				typeof(ThemeVariant),
				typeof(PivotGrid),
				new PropertyMetadata(ThemeVariant.Dark, OnEffectiveThemeVariantChanged));

		#endregion Dependency properties 
	}
}
