/*
 * Displays one entry of the field-list tree: an icon chosen by the type of the DataContext object,
 * an optional check box, a drill glyph and a grid holding child nodes. Expanding a member node
 * that has no children asks the owning tree's MdDataSource for child members asynchronously, and
 * child nodes are built when the reply tagged with this node arrives. A check box click cascades
 * down to all loaded descendants and then recomputes ancestors upward, giving tri-state check
 * boxes. Pressing and then moving over a draggable object hands it to the owning tree's
 * DragElement to begin a drag. Render relies on the template's sub-tree grid, so the template must
 * be applied before it runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Represents the UI component that handles the rendering and interactivity of a tree structure (PivotTree) containing items that
    /// should eventually be used within a ComponentArt PivotGridDataSource.
    /// </summary>
    public class PivotTreeNode : Control
    {
        #region Template elements
        /// <summary>
        /// Type icon; optional in the template, so every use checks it for null.
        /// </summary>
        private Image _iconElement;
        /// <summary>
        /// Optional check box; when it is absent, the check state lives only in IsChecked.
        /// </summary>
        private CheckBox _checkBoxElement;
		/// <summary>
		/// UI component used to create expand/collapse button on PivotTreeNodes
		/// </summary>
        private PivotTreeNodeDrill _drillElement;
		/// <summary>
		/// Area where sub-tree of PivotTreeNode will be rendered (if expanded)
		/// </summary>
        private Grid _subTreeGrid;
        #endregion

        #region Dependency properties
        /// <summary>
        /// Null means indeterminate, which UpdateCheckBoxesFromBelow sets when some but not all
        /// children are checked. The CLR setter mirrors the value onto the template check box.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(PivotTreeNode), new PropertyMetadata(false, null));
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set
            {
                SetValue(IsCheckedProperty, value);
                if (_checkBoxElement != null)
                    _checkBoxElement.IsChecked = value;
            }
        }
        
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register("IsExpandable", typeof(bool), typeof(PivotTreeNode), new PropertyMetadata(false, null));
        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set
            {
                SetValue(IsExpandableProperty, value);
            }
        }

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(PivotTreeNode), new PropertyMetadata(false, null));
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set
            {
                SetValue(IsExpandedProperty, value);

                // Only a Member node with no loaded children starts a query, and it renders later
                // when the reply arrives. Nodes that already have children re-render, and so does
                // collapsing, which leaves the sub-tree grid empty. Expanding a childless node
                // that is not a Member renders nothing.
                if (value && Nodes.Count == 0)
                {
                    // Query for child nodes
                    if (DataContext as Member != null)
                    {
                        MdDataSource mdDataSource = OwningTree.DataSource as MdDataSource;
                        if (mdDataSource != null)
                        {
                            mdDataSource.GetChildMembersCompleted += new EventHandler<GetChildMembersCompletedEventArgs>(MdDataSource_GetChildMembersCompleted);
                            // The node itself is the user state, so the shared completion event
                            // can be matched back to the node that asked.
                            mdDataSource.GetChildMembersAsync(DataContext as Member, this);
                        }
                    }
                }
                else
                {
                    // Otherwise, re-render
                    Render();
                }
            }
        }

        /// <summary>
        /// Every node waiting on the data source receives each completion. The UserState check lets
        /// only the requesting node act, and it then unsubscribes.
        /// </summary>
        void MdDataSource_GetChildMembersCompleted(object sender, GetChildMembersCompletedEventArgs e)
        {
            if (e.UserState == this)
            {
                MdDataSource mdDataSource = OwningTree.DataSource as MdDataSource;
                if (mdDataSource != null)
                {
                    mdDataSource.GetChildMembersCompleted -= new EventHandler<GetChildMembersCompletedEventArgs>(MdDataSource_GetChildMembersCompleted);
                }

                // Clearing first makes the reply replace any existing children rather than add to
                // them.
                Nodes.Clear();
                foreach (Member member in e.Members)
                    Nodes.Add(OwningTree.CreateNode(member, IsChecked ?? true));

                // An empty reply leaves the node not expandable, so a leaf member stops offering
                // expansion.
                IsExpandable = Nodes.Count > 0;
                Render();
            }
        }

        /// <summary>
        /// Created on first access, with the change handler attached once, so parent links and
        /// IsExpandable follow every change to the collection.
        /// </summary>
        private ObservableCollection<PivotTreeNode> _nodes;
        public ObservableCollection<PivotTreeNode> Nodes
        {
            get
            {
                if (_nodes == null)
                {
                    _nodes = new ObservableCollection<PivotTreeNode>();
                    _nodes.CollectionChanged += new NotifyCollectionChangedEventHandler(Nodes_CollectionChanged);
                }
                return _nodes;
            }
        }
        #endregion

        /// <summary>
        /// A Clear raises a reset with no NewItems, so then only IsExpandable is updated.
        /// </summary>
        void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsExpandable = Nodes.Count > 0;

            // Each added child gets its ParentNode set, which UpdateCheckBoxesFromBelow follows
            // upward.
            if (e.NewItems != null)
                foreach (PivotTreeNode node in e.NewItems)
                    node.ParentNode = this;
        }

        public PivotTreeNode ParentNode { get; set; }
        
        /// <summary>
        /// The PivotTree which this node is owned by
        /// </summary>
        public PivotTree OwningTree { get; private set; }
        /// <summary>
        /// The owning tree supplies the data source, node creation, drag element, check box
        /// visibility and measure-group filter, so it is fixed at construction.
        /// </summary>
        public PivotTreeNode(PivotTree owningTree)
        {
            DefaultStyleKey = typeof(PivotTreeNode);
            OwningTree = owningTree;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _iconElement = GetTemplateChild("IconImage") as Image;
            _subTreeGrid = GetTemplateChild("SubTreeGrid") as Grid;
            _drillElement = GetTemplateChild("DrillElement") as PivotTreeNodeDrill;
            _checkBoxElement = GetTemplateChild("CheckBox") as CheckBox;
            // The icon and check box are optional, but Render and the drill wiring need the grid
            // and drill element.
            if (_subTreeGrid == null || _drillElement == null)
                throw new MissingTemplateException("PivotTreeNode missing core template element!");

            if (_checkBoxElement != null)
                _checkBoxElement.Click += new RoutedEventHandler(CheckBoxElement_Click);

            // Links the glyph back so a click on it sets this node's IsExpanded, which loads or
            // renders children.
            _drillElement.OwningNode = this;
            Render();
        }

        void CheckBoxElement_Click(object sender, RoutedEventArgs e)
        {
            // Set the IsChecked state of this node and all its children to be whatever the check box
            // state has been set to.  For checking, this means all are checked.  For unchecking,
            // this means all are unchecked.
            IsChecked = _checkBoxElement.IsChecked;
            // A null state is not pushed down to children, but the parents are still recomputed
            // below.
            if (IsChecked.HasValue)
                UpdateCheckBoxesFromAbove();

            // Furthermore, all parent levels need to check/uncheck, depending upon their children's
            // states.
            if (ParentNode != null)
                ParentNode.UpdateCheckBoxesFromBelow();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            // The press only arms a drag; the drag itself starts in OnMouseMove.
            isMouseDown = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            isMouseDown = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A drag needs the tree's DragElement and a press on this node just before.
            if (OwningTree.DragElement != null && isMouseDown)
            {
                if (DataContext as Hierarchy != null || DataContext as Level != null || DataContext as Measure != null ||
                    DataContext as Dimension != null || DataContext as MeasureDimension != null)
                {
                    object source = DataContext;
                    // Dragging a dimension that names a default hierarchy drags that hierarchy's
                    // object instead, found by UniqueName among the loaded child nodes. If no
                    // loaded child matches, the dimension itself is dragged.
                    if (source as Dimension != null && !string.IsNullOrEmpty((source as Dimension).DefaultHierarchy))
                    {
                        foreach (PivotTreeNode node in Nodes)
                        {
                            if (node.DataContext as Hierarchy != null && (node.DataContext as Hierarchy).UniqueName ==
                                (source as Dimension).DefaultHierarchy)
                            {
                                source = node.DataContext;
                                break;
                            }
                        }
                    }
                    OwningTree.DragElement.DataContext = source;
                    // Capturing the mouse on the drag element sends later moves and the release to
                    // it rather than to this node.
                    OwningTree.DragElement.CaptureMouse();
                    OwningTree.DragElement.IsDragging = true;
                }
            }
            // Cleared on every move, so a drag can start only on the first move after a press.
            isMouseDown = false;
        }

        void Render()
        {
            _subTreeGrid.Children.Clear();
            _subTreeGrid.RowDefinitions.Clear();

            if (_iconElement != null)
            {
                // The pack URI uses this type's namespace as its assembly name, so the icons
                // resolve only from an assembly with that name.
                string packItemSource = "pack://application:,,,/" + GetType().Namespace + ";component/Assets/";

                // Set the icon based on the object type
                if (DataContext as Dimension != null || DataContext as Hierarchy != null || DataContext as Level != null)
                {
                    _iconElement.Source = new ImageSourceConverter().ConvertFrom(packItemSource + "dimension.png")
                        as ImageSource;
                    _iconElement.Visibility = Visibility.Visible;
                }
                else if (DataContext as MeasureDimension != null || DataContext as MeasureGroup != null || DataContext as Measure != null)
                {
                    // Only a measure with an expression is calculated; the measure dimension and its groups take the plain icon.
                    bool isNormalMeasure = DataContext as Measure == null || String.IsNullOrEmpty((DataContext as Measure).Expression);
                    if (isNormalMeasure)
                    {
                        _iconElement.Source = new ImageSourceConverter().ConvertFrom(packItemSource + "measure.png")
                            as ImageSource;
                    }
                    else
                    {
                        _iconElement.Source = new ImageSourceConverter().ConvertFrom(packItemSource + "measure_calculated.png")
                            as ImageSource;

                    }
                    _iconElement.Visibility = Visibility.Visible;
                }
                else
                    _iconElement.Visibility = Visibility.Collapsed;
            }

			// Check box visibility follows the tree-wide setting on every render.
			if( _checkBoxElement != null )
				_checkBoxElement.Visibility = OwningTree.CheckBoxVisibility;


            // Children are re-added to this grid on every render, each one detached from any
            // earlier parent first, because an element can have only one visual parent.
            if (IsExpanded)
            {
                foreach (PivotTreeNode node in Nodes)
                {
                    // Detach from any existing visual parent
                    ComponentArt.Win.DataVisualization.Utils.Visual.DetachFromVisualTree(node);

                    // Children that fail the tree's measure-group filter stay detached and are not
                    // shown.
                    if (OwningTree.NodeMatchesMeasureGroup(node))
                    {
                        _subTreeGrid.Children.Add(node);
                        _subTreeGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        // Example: with three matching children, rows 0, 1 and 2 are created, and
                        // each child goes into the row just added.
                        Grid.SetRow(node, _subTreeGrid.RowDefinitions.Count - 1);
                    }
                }
            }

            // The hand cursor marks the same types that OnMouseMove can drag; all other objects
            // get the arrow.
            if (DataContext as Hierarchy != null || DataContext as Level != null || DataContext as Measure != null ||
                DataContext as Dimension != null || DataContext as MeasureDimension != null)
                Cursor = Cursors.Hand;
            else
                Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Recursion reaches every loaded descendant. Children loaded later take the parent's state
        /// when they are created.
        /// </summary>
        void UpdateCheckBoxesFromAbove()
        {
            foreach (PivotTreeNode node in Nodes)
            {
                node.IsChecked = IsChecked;
                node.UpdateCheckBoxesFromAbove();
            }
        }

		/// <summary>
		/// Updates the state of the checkboxes based on the states of the lower level descendant checkboxes
		/// </summary>
        void UpdateCheckBoxesFromBelow()
        {
            // A leaf node keeps its own state and only passes the update on to its parent.
            if (Nodes.Count > 0)
            {
                bool isChecked = true;
                bool isUnchecked = true;
                foreach (PivotTreeNode node in Nodes)
                {
                    // A child that is not exactly true rules out checked, and one that is not
                    // exactly false rules out unchecked, so a mixed child makes this node mixed.
                    // Example: children true and false, or false and null, make this node null;
                    // two true children make it true.
                    if (node.IsChecked != false)
                        isUnchecked = false;
                    if (node.IsChecked != true)
                        isChecked = false;
                }

                if (isChecked)
                    IsChecked = true;
                else if (isUnchecked)
                    IsChecked = false;
                else
                    IsChecked = null;
            }

            // Recursion climbs to the root, recomputing each ancestor from its children.
            if (ParentNode != null)
                ParentNode.UpdateCheckBoxesFromBelow();
        }

        #region Dragging 
        /// <summary>
        /// Set by a press on this node and cleared by a release or by the next move.
        /// </summary>
        private bool isMouseDown;
        #endregion
    }
}
