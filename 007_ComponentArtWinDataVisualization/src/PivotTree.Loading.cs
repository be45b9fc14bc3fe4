/*
 * Turns an MdDataSource into a tree of nodes and shows it in the template's grid. When the data
 * source is assigned, the control either loads the members of Root's level through
 * GetMembersAsync, or builds dimension nodes from the current cube and asks for catalogs, cubes
 * and measure groups to fill the template's combo boxes. Later DataStateChanged completions
 * rebuild the tree when the cube changes. Picking a measure group fetches that group's dimensions
 * into FilteredDimensions, and RenderNow then places only matching top-level nodes in grid rows.
 * Scrolling shifts the grid's top margin and clip by the vertical scroll bar value, and the bar's
 * range is recomputed on the dispatcher after renders and grid size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Linq;
using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Common;
using System.Windows.Input;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public partial class PivotTree
    {
        /// <summary>
        /// Null until a template with a Grid named TreeGrid is applied; RenderNow and the scroll
        /// handler both return early while it is null.
        /// </summary>
        private Grid _treeGrid;

        internal PivotNodeDrag DragElement;
        private ScrollBar _horizontalScrollBar;
        private ScrollBar _verticalScrollBar;
        private ObservableCollection<PivotTreeNode> _nodes;
        /// <summary>
        /// True while a RenderNow callback is waiting on the dispatcher.
        /// </summary>
        private bool _renderQueued;
        private bool _onApplyTemplateRunOnce;
        /// <summary>
        /// Caption of the cube last built by DataStateChanged. It stops a repeated Complete state
        /// for the same cube from recreating the nodes and losing their check states. LoadNodes in
        /// the DataSource callback does not set it, so the first Complete state rebuilds the tree
        /// once.
        /// </summary>
        private string _lastCubeLoaded;

        internal PivotTreeNode CreateNode(object dataObject)
        {
            return CreateNode(dataObject, false);
        }

        /// <summary>
        /// True while a scroll bar update is waiting on the dispatcher; it works the same way as
        /// _renderQueued.
        /// </summary>
        private bool _updateVerticalScrollBarQueued;

        /// <summary>
        /// Builds the whole subtree at once: dimension to hierarchies to levels to members, and
        /// measure dimension to measure groups to measures. Member nodes get no children and are
        /// only marked expandable. Child nodes always start unchecked, whatever isChecked is.
        /// Measures with no parent group are added under the measure dimension only if no
        /// MeasureGroup is selected at build time.
        /// </summary>
        internal PivotTreeNode CreateNode(object dataObject, bool isChecked)
        {
            var node = new PivotTreeNode(this)
            {
                DataContext = dataObject,
                IsChecked = isChecked
            };

            if (dataObject is Dimension)
            {
                foreach (Hierarchy childHierarchy in (dataObject as Dimension).Hierarchies)
                {
                    node.Nodes.Add(CreateNode(childHierarchy));
                }
            }
            else if (dataObject is Hierarchy)
            {
                foreach (Level childLevel in (dataObject as Hierarchy).Levels)
                {
                    node.Nodes.Add(CreateNode(childLevel));
                }
            }
            else if (dataObject is Level)
            {
                foreach (Member childMember in (dataObject as Level).Members)
                {
                    node.Nodes.Add(CreateNode(childMember));
                }
            }
            else if (dataObject is MeasureDimension)
            {
                foreach (MeasureGroup childMeasureGroup in (dataObject as MeasureDimension).MeasureGroups)
                {
                    node.Nodes.Add(CreateNode(childMeasureGroup));
                }

                if (MeasureGroup == null)
                {
                    foreach (Measure childMeasure in (dataObject as MeasureDimension).Measures)
                    {
                        if (childMeasure.ParentMeasureGroup == null)
                        {
                            node.Nodes.Add(CreateNode(childMeasure));
                        }
                    }
                }
            }
            else if (dataObject is MeasureGroup)
            {
                foreach (Measure childMeasure in (dataObject as MeasureGroup).Measures)
                {
                    node.Nodes.Add(CreateNode(childMeasure));
                }
            }
            else if (dataObject is Member)
            {
                node.IsExpandable = true;
            }
            

            return node;
        }

        /// <summary>
        /// Walks the tree in three states: a null (mixed) node is only searched through its
        /// children, and a null node without children adds nothing. A node equal to isChecked adds
        /// its data object but not its children. Example: a mixed dimension with hierarchy A true
        /// and B false gives [A] for true and [B] for false.
        /// </summary>
        private Collection<object> GetCheckObjects(bool isChecked, Collection<PivotTreeNode> nodes)
        {
            Collection<object> checkedObjects = new Collection<object>();            

            foreach (PivotTreeNode node in nodes)
            {
                if (node.IsChecked == null)
                {
                    if (node.Nodes.Count > 0)
                    {
                        foreach (object obj in GetCheckObjects(isChecked, node.Nodes))
                        {
                            checkedObjects.Add(obj);
                        }
                    }
                }
                else if (node.IsChecked == isChecked)
                {
                    if (node.DataContext != null)
                    {
                        checkedObjects.Add(node.DataContext);
                    }
                }
            }
            return checkedObjects;
        }

        /// <summary>
        /// A mixed Member node yields an All item followed by its children's items. A checked or
        /// unchecked Member yields Select or Unselect, and its children are not visited. Non-Member
        /// nodes with a definite state add nothing and hide their subtree. Example: mixed M with C1
        /// checked and C2 unchecked gives [M All, C1 Select, C2 Unselect].
        /// </summary>
        private Collection<MemberFilterItem> GetFilterItems(Collection<PivotTreeNode> nodes)
        {
            Collection<MemberFilterItem> members = new Collection<MemberFilterItem>();

            foreach (PivotTreeNode node in nodes)
            {
                if (node.IsChecked == null)
                {
                    if (node.DataContext is Member)
                    {
                        members.Add(new MemberFilterItem
                        {
                            Member = node.DataContext as Member,
                            FilterType = MemberFilterType.All
                        });
                    }

                    if (node.Nodes.Count > 0)
                    {
                        foreach (MemberFilterItem member in GetFilterItems(node.Nodes))
                        {
                            members.Add(member);
                        }
                    }

                }
                else if (node.DataContext is Member)
                {
                    members.Add(new MemberFilterItem
                    {
                        Member = node.DataContext as Member,
                        FilterType = node.IsChecked == true ? MemberFilterType.Select : MemberFilterType.Unselect
                    });
                }
            }

            return members;
        }

        /// <summary>
        /// Regular dimensions are appended in cube order, and a measure dimension is inserted at
        /// index 0 so measures come first. Other DimensionBase kinds are skipped, and a null cube
        /// leaves the tree empty.
        /// </summary>
        private void LoadNodes(Cube cube)
        {
            Nodes.Clear();
            if (cube != null)
            {
                foreach (DimensionBase dimension in cube.Dimensions)
                {
                    if (dimension is Dimension)
                    {
                        Nodes.Add(CreateNode(dimension));
                    }
                    else if (dimension is MeasureDimension)
                    {
                        Nodes.Insert(0, CreateNode(dimension));
                    }
                }
            }
        }

        /// <summary>
        /// Used in Root mode: each member becomes a top-level node that starts checked.
        /// </summary>
        private void LoadNodes(IEnumerable<Member> members)
        {
            Nodes.Clear();

            if (members != null)
            {
                foreach (Member member in members)
                {
                    Nodes.Add(CreateNode(member, true));
                }
            }
        }

        /// <summary>
        /// With no measure group selected, every node passes. Measure groups are compared by Name,
        /// and measures with no parent group always pass. A dimension passes only if it is in
        /// FilteredDimensions, which is still empty or stale until the dimension query returns. Any
        /// other kind, such as the measure dimension, always passes.
        /// </summary>
        internal bool NodeMatchesMeasureGroup(PivotTreeNode node)
        {
            if (MeasureGroup == null)
            {
                return true;
            }

            object obj = node.DataContext;

            if (obj is MeasureGroup)
            {
                return (obj as MeasureGroup).Name == MeasureGroup.Name;
            }
            else if (obj is Measure)
            {
                return (obj as Measure).ParentMeasureGroup == null || (obj as Measure).ParentMeasureGroup.Name == MeasureGroup.Name;
            }
            else if (obj is Dimension)
            {
                return FilteredDimensions.Contains((obj as Dimension).UniqueName);
            }
            return true;
        }

        private static void OnDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PivotTree c = d as PivotTree;

            // In the designer this returns before any subscription and before Render.
            if (DesignerProperties.GetIsInDesignMode(c)) return;

            if (e.OldValue is MdDataSource)
            {
                (e.OldValue as MdDataSource).DataStateChanged -= c.MdDataSource_DataStateChanged;
                (e.OldValue as MdDataSource).GetMembersCompleted -= c.MdDataSource_GetMembersCompleted;
                (e.OldValue as MdDataSource).GetCatalogsCompleted -= c.MdDataSource_GetCatalogsCompleted;
                (e.OldValue as MdDataSource).GetCubesCompleted -= c.MdDataSource_GetCubesCompleted;
                (e.OldValue as MdDataSource).GetMeasureGroupsCompleted -= c.MdDataSource_GetMeasureGroupsCompleted;
                (e.OldValue as MdDataSource).GetMeasureGroupDimensionsCompleted -= c.MdDataSource_GetMeasureGroupDimensionsCompleted;
            }

            MdDataSource ds = e.NewValue as MdDataSource;

            if (ds != null)
            {
                // In Root mode no DataStateChanged handler is attached, so later cube changes do
                // not rebuild the member list.
                if (c.Root != null)
                {
                    Level root = c.Root as Level;
                    if (root == null && c.Root is Hierarchy)
                    {
                        // A Hierarchy root uses the level at index min(1, count - 1): the second
                        // level when there are two or more, or the only level when there is one.
                        root = (c.Root as Hierarchy).Levels[Math.Min(1, (c.Root as Hierarchy).Levels.Count - 1)];
                    }

                    // Removing before adding keeps a single subscription when the same source is
                    // assigned again.
                    ds.GetMembersCompleted -= c.MdDataSource_GetMembersCompleted;
                    ds.GetMembersCompleted += c.MdDataSource_GetMembersCompleted;
                    ds.GetMembersAsync(root);
                }
                else
                {
                    // Shows whatever cube the source holds now; the DataStateChanged subscription
                    // then rebuilds the tree when a load completes.
                    c.LoadNodes(ds.Cube);
                    ds.DataStateChanged += c.MdDataSource_DataStateChanged;

                    ds.GetCatalogsCompleted -= c.MdDataSource_GetCatalogsCompleted;
                    ds.GetCatalogsCompleted += c.MdDataSource_GetCatalogsCompleted;
                    ds.GetCatalogsAsync();

                    // Cubes are requested only when a catalog is named, and measure groups only
                    // when both a catalog and a cube are named.
                    if (!string.IsNullOrEmpty(ds.CatalogName))
                    {
                        ds.GetCubesCompleted -= c.MdDataSource_GetCubesCompleted;
                        ds.GetCubesCompleted += c.MdDataSource_GetCubesCompleted;
                        ds.GetCubesAsync();
                    }

                    if (!string.IsNullOrEmpty(ds.CatalogName) && !string.IsNullOrEmpty(ds.CubeName))
                    {
                        ds.GetMeasureGroupsCompleted -= c.MdDataSource_GetMeasureGroupsCompleted;
                        ds.GetMeasureGroupsCompleted += c.MdDataSource_GetMeasureGroupsCompleted;
                        ds.GetMeasureGroupsAsync();
                    }
                }
            }

            c.Render();
        }


        /// <summary>
        /// Unlike the catalog and cube handlers, this one stays subscribed. If the template has no
        /// MeasureGroupComboBox, the index is not refilled.
        /// </summary>
        private void MdDataSource_GetMeasureGroupsCompleted(object sender, GetMeasureGroupsCompletedEventArgs e)
        {
            ComboBox cb = GetTemplateChild("MeasureGroupComboBox") as ComboBox;
            if (cb != null)
            {
                MeasureGroupIndex.Clear();

                // "(All)" is added first and maps to null, so choosing it clears the measure group
                // filter.
                MeasureGroupIndex.Add("(All)", null);

                foreach (MeasureGroup grp in e.MeasureGroups)
                {
                    // Dictionary.Add throws if two groups share a name, or if a group is named
                    // "(All)".
                    MeasureGroupIndex.Add(grp.Name, grp);
                }

                // The selection handler is attached before SelectedValue is set, so the initial
                // selection also runs MeasureGroupComboBox_SelectionChanged and loads the matching
                // dimensions.
                cb.SelectionChanged -= MeasureGroupComboBox_SelectionChanged;
                cb.SelectionChanged += MeasureGroupComboBox_SelectionChanged;
                cb.ItemsSource = MeasureGroupIndex.Keys;
                cb.SelectedValue = MeasureGroup == null ? "(All)" : MeasureGroup.Name;
                cb.Visibility = MeasureGroupSelectorVisibility;
            }
        }

        /// <summary>
        /// Replaces the whole tree with checked member nodes. LoadNodes has already queued a render
        /// through CollectionChanged, so this call merges into that one.
        /// </summary>
        private void MdDataSource_GetMembersCompleted(object sender, GetMembersCompletedEventArgs e)
        {
            LoadNodes(e.Members);

            Render();
        }

        /// <summary>
        /// The handler removes itself, so each GetCubesAsync call needs the subscription made in
        /// the DataSource callback. The selection is taken from the source's CubeName.
        /// </summary>
        private void MdDataSource_GetCubesCompleted(object sender, GetCubesCompletedEventArgs e)
        {
            if (sender is MdDataSource)
            {
                (sender as MdDataSource).GetCubesCompleted -= MdDataSource_GetCubesCompleted;
            }

            ComboBox cb = GetTemplateChild("CubeComboBox") as ComboBox;
            if (cb != null)
            {
                cb.ItemsSource = from cube in e.Cubes select cube.Name;
                cb.SelectedValue = sender is MdDataSource ? (sender as MdDataSource).CubeName : null;
                cb.Visibility = CubeSelectorVisibility;
            }
        }

        /// <summary>
        /// Same one-shot pattern as the cube handler, filling the catalog combo box and selecting
        /// the source's CatalogName.
        /// </summary>
        private void MdDataSource_GetCatalogsCompleted(object sender, GetCatalogsCompletedEventArgs e)
        {
            if (sender is MdDataSource)
            {
                (sender as MdDataSource).GetCatalogsCompleted -= MdDataSource_GetCatalogsCompleted;
            }

            ComboBox cb = GetTemplateChild("CatalogComboBox") as ComboBox;
            if (cb != null)
            {
                cb.ItemsSource = from catalog in e.Catalogs select catalog.Name;
                cb.SelectedValue = sender is MdDataSource ? (sender as MdDataSource).CatalogName : null;
                cb.Visibility = CatalogSelectorVisibility;
            }
        }

        /// <summary>
        /// Only the Complete state matters. A null cube empties the tree, and cubes are told apart
        /// by Caption, so a different cube with the same caption is not reloaded.
        /// </summary>
        private void MdDataSource_DataStateChanged(object sender, ReadyStateChangedEventArgs e)
        {
            if (sender is MdDataSource && e.State == ReadyState.Complete)
            {
                Cube cube = (sender as MdDataSource).Cube;

                if (cube == null)
                {
                    _lastCubeLoaded = null;
                    Nodes.Clear();
                    Render();
                    return;
                }

                if (cube.Caption != _lastCubeLoaded)
                {
                    _lastCubeLoaded = cube.Caption;

                    LoadNodes(cube);

                    Render();
                }
            }
        }


        /// <summary>
        /// The selected text is looked up in MeasureGroupIndex; "(All)" and any unknown text both
        /// end as null.
        /// </summary>
        void MeasureGroupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                MeasureGroup = MeasureGroupIndex.ContainsKey(e.AddedItems[0] as string) ? MeasureGroupIndex[e.AddedItems[0] as string] : null;
                UpdateFilteredDimensions();
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch, with one Auto-height row per visible top-level node.
        /// Each node is first detached from the visual tree, because a UI element can have only one
        /// visual parent. Filtered-out nodes stay in Nodes but get no row. Example: Nodes
        /// [Measures, Date, Product] with FilteredDimensions {Date} gives row 0 Measures and row 1
        /// Date.
        /// </summary>
        private void RenderNow()
        {
            if (_treeGrid == null) return;

            _treeGrid.Children.Clear();
            _treeGrid.RowDefinitions.Clear();

            foreach (PivotTreeNode node in Nodes)
            {
                Utils.Visual.DetachFromVisualTree(node);
                if (NodeMatchesMeasureGroup(node))
                {
                    _treeGrid.Children.Add(node);
                    _treeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(node, _treeGrid.RowDefinitions.Count - 1);
                }
            }

            UpdateVerticalScrollBar();
        }

        /// <summary>
        /// Clearing the group renders at once. Otherwise the old FilteredDimensions stay in use
        /// until the async reply arrives, and nothing happens when DataSource is not an
        /// MdDataSource.
        /// </summary>
        private void UpdateFilteredDimensions()
        {
            if (MeasureGroup == null)
            {
                FilteredDimensions.Clear();
                Render();
                return;
            }

            MdDataSource dataSource = DataSource as MdDataSource;

            if (dataSource != null)
            {
                dataSource.GetMeasureGroupDimensionsCompleted -= MdDataSource_GetMeasureGroupDimensionsCompleted;
                dataSource.GetMeasureGroupDimensionsCompleted += MdDataSource_GetMeasureGroupDimensionsCompleted;

                dataSource.GetMeasureGroupDimensionsAsync(MeasureGroup);
            }
        }

        /// <summary>
        /// Replaces the dimension list with the reply for the selected group and re-renders.
        /// </summary>
        void MdDataSource_GetMeasureGroupDimensionsCompleted(object sender, GetMeasureGroupDimensionsCompletedEventArgs e)
        {
            FilteredDimensions.Clear();
            foreach (Dimension dimension in e.Dimensions)
            {
                FilteredDimensions.Add(dimension.UniqueName);
            }
            Render();
        }

        /// <summary>
        /// Merges repeated requests into one dispatcher callback, so the bar is updated after
        /// layout has run on the rebuilt grid.
        /// </summary>
        private void UpdateVerticalScrollBar()
        {
            if (_updateVerticalScrollBarQueued == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateVerticalScrollBarNow();
                        _updateVerticalScrollBarQueued = false;
                    }));

                _updateVerticalScrollBarQueued = true;
            }
        }

        /// <summary>
        /// ValueChanged is removed while the range is set, so assigning Maximum and Value does not
        /// move the grid. Value is read back from the negative top margin, which keeps the current
        /// scroll offset.
        /// </summary>
        private void UpdateVerticalScrollBarNow()
        {
            if (_verticalScrollBar != null)
            {
                _verticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
                _verticalScrollBar.Minimum = 0;
                _verticalScrollBar.Maximum = _treeGrid.DesiredSize.Height < _treeGrid.RenderSize.Height ? _treeGrid.RenderSize.Height - _treeGrid.DesiredSize.Height : 0;
                _verticalScrollBar.SmallChange = 20;
                _verticalScrollBar.LargeChange = _treeGrid.DesiredSize.Height / 3;
                _verticalScrollBar.Value = -_treeGrid.Margin.Top;
                // Example: a desired height of 300 and an actual height of 600 give Maximum 300
                // and a viewport of 300 / 600 * 300 = 150.
                _verticalScrollBar.ViewportSize = _treeGrid.ActualHeight > 0 ? _treeGrid.DesiredSize.Height / _treeGrid.ActualHeight * _verticalScrollBar.Maximum : 0;
                _verticalScrollBar.Visibility = _verticalScrollBar.Maximum > 0 ? Visibility.Visible : Visibility.Collapsed;
                _verticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
                if (_verticalScrollBar.Value != -_treeGrid.Margin.Top)
                {
                    _treeGrid.Margin = new Thickness(_treeGrid.Margin.Left, -_verticalScrollBar.Value, 0, 0);
                    _treeGrid.Clip = new RectangleGeometry { Rect = new Rect(0, _verticalScrollBar.Value, ActualWidth, ActualHeight) };
                }

                // Removing the handler first means the wheel handler is attached at most once, and
                // only while the bar is visible.
                MouseWheel -= PivotTree_MouseWheel;
                if (_verticalScrollBar.Visibility == Visibility.Visible)
                {
                    MouseWheel += PivotTree_MouseWheel;
                }
            }
        }

        /// <summary>
        /// Each wheel notch moves by one LargeChange, up for a positive Delta and down for a
        /// negative one; the scroll bar limits Value to its range. Example: LargeChange 100 and
        /// Delta 120 lower Value by 100.
        /// </summary>
        private void PivotTree_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_verticalScrollBar != null)
            {
                _verticalScrollBar.Value += (e.Delta > 0 ? -1 : 1) * _verticalScrollBar.LargeChange;
            }
        }

        /// <summary>
        /// Scrolling moves the grid up through a negative top margin, and the clip rectangle is
        /// moved down by the same amount so only a control-sized window of the grid is drawn. The
        /// right and bottom margins are reset to 0.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_treeGrid == null) return;
            _treeGrid.Margin = new Thickness(_treeGrid.Margin.Left, -e.NewValue, 0, 0);
            _treeGrid.Clip = new RectangleGeometry { Rect = new Rect(0, e.NewValue, ActualWidth, ActualHeight) };
        }
    }
}
