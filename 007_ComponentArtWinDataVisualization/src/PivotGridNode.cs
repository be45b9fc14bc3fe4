/*
 * Control for one header cell of a pivot axis that lays out its child nodes in a grid and sizes
 * itself from the owning grid's cell size and axis depth. Nodes form a tree through Nodes and
 * ParentNode, which the collection-change handler keeps linked, and Breadth and Depth walk that
 * tree. Expansion is passed on to the cube member. A click fills the owning grid's selected row or
 * column lists with leaf nodes. Layout happens in Render, which does nothing until OnApplyTemplate
 * has found the template parts.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;

using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class PivotGridNode : Control
    {

        #region Fields (7)

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(PivotGridNode), null);

        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(
            "IsExpandable", typeof(bool), typeof(PivotGridNode), new PropertyMetadata(false));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool), typeof(PivotGridNode), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTotalProperty = DependencyProperty.Register(
            "IsTotal", typeof(bool), typeof(PivotGridNode), new PropertyMetadata(false));

        private Grid _layoutGrid;
        private Grid _subNodeGrid;
        private PivotGridNodeDrill _drillElement;
        private ObservableCollection<PivotGridNode> _nodes;
        private MemberNode _member;
        private bool _templateApplied = false;
        #endregion Fields

        #region Properties (9)

        /// <summary>
        /// Counts the leaf nodes beneath this one, with a leaf counting as 1. Example: a leaf child
        /// A plus a child B with three leaves gives 1 + 3 = 4. The count is recomputed recursively
        /// on every read.
        /// </summary>
        public int Breadth
        {

            get
            {
                int breadth = 0;

                if (Nodes.Count == 0)
                {
                    breadth = 1;
                }
                else foreach (PivotGridNode node in Nodes)
                    {
                        breadth += node.Breadth;
                    }
                return breadth;
            }
        }

        // Gets or sets the caption.
        public string Caption
        {
            get
            {
                return (string)GetValue(CaptionProperty);
            }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }

        /// <summary>
        /// Number of ancestors reached through ParentNode: 0 for a root, 1 for its children.
        /// </summary>
        public int Depth
        {
            get
            {
                if (ParentNode != null)
                {
                    return ParentNode.Depth + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        // Determines if the node can be expanded.
        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set
            {
                SetValue(IsExpandedProperty, value);
                // Member must be set before this is assigned. The member is written, and the wait
                // cursor shown, only when its state differs, so passing on a value the member
                // already holds leaves both untouched.
                if (Member.IsExpanded != value)
                {
                    Member.IsExpanded = value;
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                }
            }
        }

        public bool IsTotal
        {
            get { return (bool)GetValue(IsTotalProperty); }
            set { SetValue(IsTotalProperty, value); }
        }

        // Gets the sub nodes.
        public ObservableCollection<PivotGridNode> Nodes
        {
            get
            {
                // Created on first access with the handler attached once, so every node added
                // later gets this node as its ParentNode.
                if (_nodes == null)
                {
                    _nodes = new ObservableCollection<PivotGridNode>();
                    _nodes.CollectionChanged += Nodes_CollectionChanged;
                }
                return _nodes;
            }
        }

        void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added or replacing items appear in NewItems; removed nodes keep their old
            // ParentNode.
            if (e.NewItems != null)
            {
                foreach (PivotGridNode newNode in e.NewItems)
                {
                    newNode.ParentNode = this;
                }
            }
        }

        // The Cube Member
        public MemberNode Member
        {
            get { return _member; }
            set
            {
                // IsExpandable is copied once here, so later changes to the member's own flag are
                // not picked up. A null member throws.
                _member = value;
                IsExpandable = _member.IsExpandable;
            }
        }

        // The parent node of this node.
        public PivotGridNode ParentNode { get; set; }

        public PivotGrid OwningGrid { get; set; }

        #endregion Properties

        #region Constructors (1)

        public PivotGridNode()
            : base()
        {

        }

        #endregion Constructors

        #region Methods (6)

        // Public Methods (1) 

        public override void OnApplyTemplate()
        {
            // All three parts are required, and a missing one throws MissingTemplateException. The
            // drill glyph is linked back to this node so its clicks reach IsExpanded.
            base.OnApplyTemplate();

            this._layoutGrid = GetTemplateChild("LayoutRoot") as Grid;
            this._subNodeGrid = GetTemplateChild("SubGrid") as Grid;
            this._drillElement = GetTemplateChild("DrillElement") as PivotGridNodeDrill;

            if (_layoutGrid == null || _subNodeGrid == null || _drillElement == null)
                throw new MissingTemplateException("PivotGridNode missing core template element!");

            this._drillElement.OwningNode = this;

            // Render checks this flag, so any layout call before this point does nothing.
            this._templateApplied = true;

            this.Render();

        }

        // Protected Methods (1) 

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Without Ctrl, the selections on both axes are emptied first. With Ctrl, the new
            // cells are added to whatever is already selected on either axis. A non-leaf node
            // selects all the leaves under it instead of itself; clicking the parent of four
            // leaves adds four entries.
            base.OnMouseLeftButtonDown(e);

            //handle multiselect
            bool controlDown = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

            // deselect all columns and rows
            if (!controlDown)
            {
                while (OwningGrid.SelectedColumnNodes.Count > 0)
                {
                    OwningGrid.SelectedColumnNodes.RemoveAt(0);
                }

                while (OwningGrid.SelectedRowNodes.Count > 0)
                {
                    OwningGrid.SelectedRowNodes.RemoveAt(0);
                }
            }

            //select just the current node
            if (this is PivotGridColumnNode)
            {
                if (Nodes.Count == 0)
                {
                    OwningGrid.SelectedColumnNodes.Add(this as PivotGridColumnNode);
                }
                else
                {
                    foreach (PivotGridNode node in PivotGrid.GetLeafNodes(Nodes))
                    {
                        OwningGrid.SelectedColumnNodes.Add(node as PivotGridColumnNode);
                    }
                }
            }
            else if (this is PivotGridRowNode)
            {
                if (Nodes.Count == 0)
                {
                    OwningGrid.SelectedRowNodes.Add(this as PivotGridRowNode);
                }
                else
                {
                    foreach (PivotGridNode node in PivotGrid.GetLeafNodes(Nodes))
                    {
                        OwningGrid.SelectedRowNodes.Add(node as PivotGridRowNode);
                    }
                }
            }

            e.Handled = true;
        }

        // Internal Methods (1) 

        internal void SetSelectedState(bool bSelected)
        {
            // Only switches the visual state; the owning grid keeps the selection lists.
            if (bSelected)
            {
                VisualStateManager.GoToState(this, "Selected", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }

        }
        // Private Methods (3) 

        private void Render()
        {
            // The template parts are still null until the template is applied.
            if (!this._templateApplied)
                return;

            // Clearing first detaches the child nodes laid out in the previous pass; WPF lets an
            // element have only one visual parent, so adding them again without clearing would
            // throw.
            _subNodeGrid.Children.Clear();
            _subNodeGrid.RowDefinitions.Clear();
            _subNodeGrid.ColumnDefinitions.Clear();

            //render sub nodes
            if (Nodes.Count > 0)
            {
                foreach (PivotGridNode node in Nodes)
                {
                    _subNodeGrid.Children.Add(node);

                    // Row nodes stack their children downward, one row each; column nodes place
                    // them side by side, one column each. A leaf child gets a fixed data-cell
                    // height or width so it lines up with the data cells, while a child with its
                    // own children sizes to them with Auto.
                    if (this is PivotGridRowNode)
                    {
                        _subNodeGrid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = (node.Nodes.Count > 0 ? GridLength.Auto : new GridLength(OwningGrid.DataCellHeight))
                        });
                        node.SetValue(Grid.RowProperty, _subNodeGrid.RowDefinitions.Count - 1);
                    }
                    else if (this is PivotGridColumnNode)
                    {
                        _subNodeGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = (node.Nodes.Count > 0 ? GridLength.Auto : new GridLength(OwningGrid.DataCellWidth))
                        });
                        node.SetValue(Grid.ColumnProperty, _subNodeGrid.ColumnDefinitions.Count - 1);
                    }
                }
            }

            // Column header height covers the levels from here down to the axis depth; for
            // example, ColumnDepth 3, Depth 1 and DataCellHeight 20 give 40. A collapsed node with
            // a single leaf is narrowed to one data cell.
            if (this is PivotGridColumnNode)
            {
                //"redundant" level
                if (Breadth == 1 && !IsExpanded)
                {
                    this.Width = OwningGrid.DataCellWidth;
                }
                this.Height = (OwningGrid.ColumnDepth - Depth) * OwningGrid.DataCellHeight;
            }
            //"redundant" level
            else if (Depth > 0 || IsExpanded)
            {
                // Row header width covers the remaining levels. Each level is as wide as
                // DataCellWidth but no wider than 40% of the grid's width shared among RowDepth
                // levels. Example: RowDepth 2, Depth 0, DataCellWidth 100 and ActualWidth 400 give
                // min(100, 160 / 2) = 80 per level, so 160. A collapsed root row node keeps its
                // width.
                this.Width = (OwningGrid.RowDepth - Depth) * Math.Min(OwningGrid.DataCellWidth, (OwningGrid.ActualWidth * 0.4) / OwningGrid.RowDepth);
            }
        }

        /// <summary>
        /// Re-renders this node and then each ancestor up to the root, so sizes that depend on
        /// Breadth and Depth are recomputed along that path.
        /// </summary>
        private void RenderAncestors()
        {
            PivotGridNode node = this;
            while (node != null)
            {
                node.Render();
                node = node.ParentNode;
            }
        }

        #endregion Methods
    }
}
