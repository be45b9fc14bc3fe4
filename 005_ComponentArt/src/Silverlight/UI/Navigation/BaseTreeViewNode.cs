using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Collections.Generic;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Linq;

namespace ComponentArt.Silverlight.UI.Navigation
{
	/// <summary>
	/// The walkers and line methods treat every entry in Items as a TreeViewNode. Any other item
	/// type makes the cast throw.
	/// </summary>
	public class BaseTreeViewNode : ItemsControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Vertical tree line drawn for the children of this node.
		/// </summary>
		internal Path _vTreeLine;

		/// <summary>
		/// Dash attributes applied to the vertical tree line in dotted style.
		/// </summary>
		internal StrokeDashAttributes _defaultDottedVerticalLine;

		/// <summary>
		/// Initial values for the TreeLineStyle dependency property
		/// </summary>
		public static readonly DependencyProperty TreeLineStyleProperty =
				DependencyProperty.Register(
						"TreeLineStyle",
						typeof(TreeViewLineStyles),
						typeof(BaseTreeViewNode),
						new PropertyMetadata(TreeViewLineStyles.None, new PropertyChangedCallback(OnTreeLineStylePropertyChanged)));

        /// <summary>
        /// A change only raises PropertyChanged("AllowDrag"). Nothing else reacts here.
        /// </summary>
        public static readonly DependencyProperty AllowDragProperty =
        DependencyProperty.Register("AllowDrag", typeof(bool), typeof(BaseTreeViewNode), new PropertyMetadata(new PropertyChangedCallback(OnAllowDragPropertyChanged)));

        public static readonly DependencyProperty AllowDropProperty =
        DependencyProperty.Register("AllowDrop", typeof(bool), typeof(BaseTreeViewNode), new PropertyMetadata(new PropertyChangedCallback(OnAllowDropPropertyChanged)));


		/// <summary>
		/// Breadth first tree walker
		/// </summary>
		/// <returns></returns>
		public IEnumerable<TreeViewNode> WalkBreadthFirst()
		{
			if (Items != null && Items.Count > 0)
			{
				// Seeded with the direct children only, so this node itself is never yielded. For
				// children A and B, where A holds A1, the order is A, B, A1.
				var q = new Queue<TreeViewNode>(Items.Cast<TreeViewNode>());

				while (q.Count > 0)
				{
					TreeViewNode queueItem = q.Dequeue();
					yield return queueItem;

					foreach (TreeViewNode childItem in queueItem.Items)
					{
						q.Enqueue(childItem);
					}
				}
			}

		}

		/// <summary>
		/// Depth first tree walker
		/// </summary>
		/// <returns></returns>
		public IEnumerable<TreeViewNode> WalkDepthFirst()
		{
			if (Items != null && Items.Count > 0)
			{
				// Children are pushed in reverse so the first child is popped first. The same tree
				// yields A, A1, B.
				var s = new Stack<TreeViewNode>(Items.Cast<TreeViewNode>().Reverse());

				while (s.Count > 0)
				{
					TreeViewNode stackItem = s.Pop();
					yield return stackItem;

					foreach (TreeViewNode childItem in stackItem.Items.Cast<TreeViewNode>().Reverse())
					{
						s.Push(childItem);
					}
				}
			}
		}

		/// <summary>
		/// Covers descendants only, not this node. The walk follows Items, so children of collapsed
		/// nodes are reached too, and each parent is expanded before its children.
		/// </summary>
		public void ExpandAll(bool animated)
		{
			foreach (var node in WalkDepthFirst())
			{
				if (node.HasChildren)
				{
					node.Expand(animated);
				}
			}
		}

		/// <summary>
		/// Like ExpandAll, this reaches every descendant with children but not this node,
		/// collapsing each parent before its children.
		/// </summary>
		public void CollapseAll(bool animated)
		{
			foreach (var node in WalkDepthFirst())
			{
				if (node.HasChildren)
				{
					node.Collapse(animated);
				}
			}
		}

        /// <summary>
        /// Property changed notification handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed override
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

		/// <summary>
		/// Makes an effective Image Source for the given one based on
		/// the parent TreeView BaseIconSource.
		/// </summary>
		/// <param name="parentTreeView">Parent TreeView.</param>
		/// <param name="iconSource">Icon source to white-wash.</param>
		/// <returns>Modified image resource.</returns>
		internal ImageSource makeEffectiveIconSource(TreeView parentTreeView, ImageSource iconSource)
		{
			// If either argument is null, the given source comes back unchanged, which may itself
			// be null.
			if (iconSource != null && parentTreeView != null)
			{
				// If both the icon source and the parent TreeView are given,
				// combine the icon source with the TreeView's base icon source.
				return Tools.GetEffectiveIconSource(iconSource, parentTreeView.BaseIconSource);
			}

			// If no parent TreeView / Icon Source specified, just return the given one.
			return iconSource;
		}

		/// <summary>
		/// The header displayed in this node
		/// </summary>
        public virtual object Header { get; set; }

		/// <summary>
		/// The algorithm used to draw the lines from other items in
		/// the tree to this node.
		/// </summary>
		public TreeViewLineStyles TreeLineStyle
		{
			get
			{
				return (TreeViewLineStyles)GetValue(TreeLineStyleProperty);
			}
			set
			{
				SetValue(TreeLineStyleProperty, value);
			}
		}

		/// <summary>
		/// Draws the child nodes' lines.
		/// </summary>
		internal void drawChildrenLines()
		{
			if (Items == null) return;

			drawChildrenVerticalLine();

			foreach (TreeViewNode childItem in Items)
			{
				childItem.drawHorizontalTreeLine();
			}
		}

		/// <summary>
		/// Virtual method to draw children lines for those 
		/// that are using them.
		/// </summary>
		internal virtual void drawChildrenVerticalLine() { }

		/// <summary>
		/// Updates the vertical lines for this node and all of its ancestors
		/// works its way up the tree.
		/// </summary>
		internal void updateVerticalTreeLine()
		{
			// Climbs through BaseTreeViewNode ancestors and stops at the first one that has
			// ShowTreeLines false and style None, or at a parent that is not a node.
			if (this.ShowTreeLines || TreeLineStyle != TreeViewLineStyles.None)
			{
				drawChildrenVerticalLine();

				if (this.Parent != null && this.Parent is BaseTreeViewNode)
				{
					(this.Parent as BaseTreeViewNode).updateVerticalTreeLine();
				}
			}
		}

		/// <summary>
		/// Draw nodes when tree style is changed.
		/// </summary>
		/// <param name="d">DepdnecyObject as BasteTreeViewNode.</param>
		/// <param name="changeArgs">Of new DependencyProperty change.</param>
		private static void OnTreeLineStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs changeArgs)
		{
			BaseTreeViewNode node = d as BaseTreeViewNode;
			if (node != null)
			{
				node.OnTreeLineStyleChanged();
			}
		}

		/// <summary>
		/// Virtual method that inheritors override to decide
		/// what to do when TreeLineStyle property is changed.
		/// </summary>
		internal virtual void OnTreeLineStyleChanged()
		{
			// None hides the lines but keeps the line objects so they can be shown again.
			if (this.TreeLineStyle == TreeViewLineStyles.None)
			{
				removeChildrenLines();
				this.ShowTreeLines = false;
			}
			else
			{
				_setVerticalTreeLineStyle(TreeLineStyle);
				this.ShowTreeLines = true;
			}

			if (this.Items != null)
			{
				foreach (TreeViewNode childItem in this.Items)
				{
					// The horizontal style is applied before TreeLineStyle is assigned. Setting a
					// child's TreeLineStyle fires that child's callback when the value differs, so
					// a new style spreads through the whole subtree.
					childItem._setHorizontalTreeLineStyle(TreeLineStyle);
					childItem.TreeLineStyle = this.TreeLineStyle;
				}
			}

			// Raised after the children have been updated.
			OnPropertyChanged("TreeLineStyle");
		}

		/// <summary>
		/// Sets the vertical tree line style. Only called when ShowTreeLines is true.
		/// </summary>
		/// <param name="style">Line style to use if not None.</param>
		internal void _setVerticalTreeLineStyle(TreeViewLineStyles style)
		{
			// Does nothing before the vertical line exists.
			if (_vTreeLine == null)
			{
				return;
			}

			if (style == TreeViewLineStyles.Solid)
			{
				StrokeDashAttributes.MakeSolidLine(_vTreeLine);
			}
			else if (style == TreeViewLineStyles.Dotted)
			{
				// Dotted with no stored dash attributes leaves the line as it is.
				if (_defaultDottedVerticalLine != null)
				{
					_defaultDottedVerticalLine.ApplyTo(_vTreeLine);
				}
			}
			else /* none */
			{
				_vTreeLine.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Whether tree lines are shown for this node.
		/// </summary>
		internal virtual bool ShowTreeLines { get; set; }

		/// <summary>
		/// If available, return the column width or the minwidth, otherwise return 0.
		/// Cannot rely on ActualWidth because it may change during a redraw if the page shrinks.
		/// </summary>
		/// <param name="col"></param>
		/// <returns></returns>
		internal double _getColumnWidth(ColumnDefinition col)
		{
			if (col == null) return 0;

			// A width at or below 0.1 counts as not yet measured. For example, a Pixel column of
			// 20 with ActualWidth 0 returns 20, and an unmeasured Star or Auto column returns 0.
			if (col.ActualWidth > 0.1)
			{
				return col.ActualWidth;
			}

			if (col.Width.GridUnitType == GridUnitType.Pixel && !Double.IsNaN(col.Width.Value) && col.Width.Value > 0.1)
			{
				return col.Width.Value;
			}

			return 0;
		}

		/// <summary>
		/// Removes children's lines from the visual tree, keeps the variables
		/// pointing at their line objects, so that they can be put back in if necessary.
		/// </summary>
		internal void removeChildrenLines()
		{
			if (Items == null) return;

			// Collapsed rather than removed, so _vTreeLine still points at the line for reuse.
			if (_vTreeLine != null) _vTreeLine.Visibility = System.Windows.Visibility.Collapsed;

			foreach (var item in Items)
			{
				// Each item must be a TreeViewNode, or the next line throws on the null from the
				// cast.
				TreeViewNode childItem = item as TreeViewNode;
				childItem.removeHorizontalTreeLine();
				if (childItem._vTreeLine != null) childItem._vTreeLine.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Web services loading - busy indicator visible.
		/// </summary>
		public virtual bool IsBusyIndicatorVisible { get; set; }

		/// <summary>
		/// Web services loading - indicator that load on demand for web services has already been done once.
		/// </summary>
		public virtual bool IsLoadOnDemandCompleted { get; set; }

		/// <summary>
		/// Web services loading - indicator that this node can load its children from a web services.
		/// </summary>
		public virtual bool IsLoadOnDemandEnabled { get; set; }

		/// <summary>
		/// Web services loading - the Url of the service that provides children for load on demand.
		/// </summary>
		public virtual string SoaServiceUrl { get; set; }

		/// <summary>
		/// Web services loading - request tag for the children.
		/// </summary>
		public virtual object SoaRequestTag { get; set; }

		/// <summary>
		/// Web services loading - response tag for the children.
		/// </summary>
		public virtual object SoaResponseTag { get; set; }

		/// <summary>
		/// Web services loading - if SOA editing is enabled.
		/// </summary>
		public virtual bool IsSoaEditingEnabled { get; set; }


        /// <summary>
        /// Gets or sets whether dragging is allowed for this node.
        /// </summary>
        public virtual bool AllowDrag
        {
            get
            {
                return (bool)GetValue(AllowDragProperty);
            }
            set
            {
                SetValue(AllowDragProperty, value);
            }
        }
        /// <summary>
        /// A change only raises PropertyChanged("AllowDrag") for listeners.
        /// </summary>
        private static void OnAllowDragPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseTreeViewNode treeNode = d as BaseTreeViewNode;
            if (treeNode != null)
            {
                treeNode.OnPropertyChanged("AllowDrag");
            }
        }

        /// <summary>
        /// Gets or sets whether dropping is allowed on this node.
        /// </summary>
        public virtual bool AllowDrop
        {
            get
            {
                return (bool)GetValue(AllowDropProperty);
            }
            set
            {
                SetValue(AllowDropProperty, value);
            }
        }
        /// <summary>
        /// A change only raises PropertyChanged("AllowDrop") for listeners.
        /// </summary>
        private static void OnAllowDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseTreeViewNode treeNode = d as BaseTreeViewNode;
            if (treeNode != null)
            {
                treeNode.OnPropertyChanged("AllowDrop");
            }
        }
	}
}
