// Part 005: TreeViewNode, used by TreeView.cs, TreeView.SoaAndDragDrop.cs, BaseTreeViewNode.cs and
// the TreeView event arguments, and mirroring the SOA node SoaTreeViewNode. The node reports its
// pointer, selection, expansion, check and edit changes to its TreeView, which raises the events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// A node of a TreeView. Its Items are its child nodes.
    /// </summary>
    [TemplatePart(Name = "NodeLayoutRoot", Type = typeof(Grid))]
    [TemplatePart(Name = "Expander", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "HeaderContent", Type = typeof(ContentControl))]
    [TemplatePart(Name = "ItemsHost", Type = typeof(ItemsPresenter))]
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpansionStates")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpansionStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    public class TreeViewNode : BaseTreeViewNode
    {
        /// <summary>
        /// The grid of the node's own row: column 0 holds the expander, the tree lines run through it.
        /// </summary>
        internal Grid nodeLayoutRoot;

        /// <summary>
        /// The element showing the header (text or content).
        /// </summary>
        internal ContentControl _HeaderControl;

        /// <summary>
        /// Horizontal tree line from the parent's vertical line to this node.
        /// </summary>
        internal Path _hTreeLine;

        /// <summary>
        /// Dash settings read from the template's horizontal line in OnApplyTemplate.
        /// _setHorizontalTreeLineStyle reapplies them to bring back the dotted look after the line
        /// was made solid.
        /// </summary>
        private StrokeDashAttributes _defaultDottedHorizontalLine;
        /// <summary>
        /// Template parts looked up in OnApplyTemplate. The expander, icons, check box, edit box
        /// and spinner stay null when the template has no such part; their handlers are attached
        /// only when the part exists, and other code checks for null before using them.
        /// </summary>
        private ToggleButton _expander;
        private Image _expanderIcon;
        private Image _icon;
        private CheckBox _checkBox;
        private TextBox _editBox;
        private ItemsPresenter _itemsHost;
        private Spinner _loadingSpinner;
        /// <summary>
        /// The caret element that drawDropCaret last placed in nodeLayoutRoot, kept so
        /// hideDropCaret can take it out again; null while no caret is shown.
        /// </summary>
        private FrameworkElement _dropCaret;
        /// <summary>
        /// Whether the node was already selected when the left button went down. It is read on
        /// button up so that only a press on an already selected node starts editing, never the
        /// press that selects it.
        /// </summary>
        private bool _pressedWhileSelected;
        /// <summary>
        /// Text at the moment editing began; compared with the edit box text when editing ends, and
        /// passed to NodeEdit and NodeEditCancelled as the old text.
        /// </summary>
        private string _textBeforeEdit;

        /// <summary>
        /// Set to SOAUI when the node is filled from SoaData.
        /// </summary>
        internal TreeViewNodeSourceTypes SourceType { get; set; }

        /// <summary>
        /// Initializes a new instance of the TreeViewNode class.
        /// </summary>
        public TreeViewNode()
        {
            // Makes the platform use the TreeViewNode default style and template, whose parts
            // OnApplyTemplate looks up.
            DefaultStyleKey = typeof(TreeViewNode);
        }

        #region Tree

        /// <summary>
        /// The node holding this one, or null for a root node.
        /// </summary>
        public TreeViewNode ParentNode
        {
            // Also null for a node in no collection. A root node gets null too, since its Parent
            // is the TreeView and not a node.
            get { return Parent as TreeViewNode; }
        }

        /// <summary>
        /// The TreeView this node belongs to, or null while it is in none.
        /// </summary>
        public TreeView ParentTreeView
        {
            get
            {
                // Climbs through nested nodes. The first ancestor that is not a node is the tree
                // when the node is attached; if that ancestor is something else or null, the
                // result is null.
                DependencyObject p = Parent;
                while (p is TreeViewNode)
                {
                    p = ((TreeViewNode)p).Parent;
                }
                return p as TreeView;
            }
        }

        private ItemsControl ParentItemsControl
        {
            get { return Parent as ItemsControl; }
        }

        /// <summary>
        /// Position among the siblings, or -1 while the node is in no collection.
        /// </summary>
        public int Index
        {
            // IndexOf over the parent's Items; for a root node that parent is the TreeView itself.
            get { return ParentItemsControl == null ? -1 : ParentItemsControl.Items.IndexOf(this); }
        }

        public TreeViewNode NextSibling
        {
            get
            {
                // Returns null for a node in no collection (index -1) and for the last node: with
                // 3 items, index 2 gives 2 + 1 >= 3, so null.
                int index = Index;
                if (index < 0 || index + 1 >= ParentItemsControl.Items.Count) return null;
                return ParentItemsControl.Items[index + 1] as TreeViewNode;
            }
        }

        public TreeViewNode PreviousSibling
        {
            get
            {
                int index = Index;
                // Index 0 has no previous sibling and -1 means no collection, so both give null;
                // index 1 returns item 0.
                if (index < 1) return null;
                return ParentItemsControl.Items[index - 1] as TreeViewNode;
            }
        }

        /// <summary>
        /// This node, then its parent nodes up to the root.
        /// </summary>
        internal IEnumerable<TreeViewNode> nodeAncestry
        {
            get
            {
                // Yields lazily from this node upward and ends at the root node, so the TreeView
                // itself is never included.
                for (TreeViewNode node = this; node != null; node = node.ParentNode)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Children, or children still to load on demand.
        /// </summary>
        public bool HasChildren
        {
            // True for an empty node whose load on demand has not completed. Its expander
            // therefore still shows, and expanding it can trigger loading.
            get { return Items.Count > 0 || (IsLoadOnDemandEnabled && !IsLoadOnDemandCompleted); }
        }

        /// <summary>
        /// Removes the node from its parent's collection.
        /// </summary>
        public void Detach()
        {
            // Does nothing when the node has no parent ItemsControl.
            ItemsControl parent = ParentItemsControl;
            if (parent != null)
            {
                parent.Items.Remove(this);
            }
        }

        #endregion

        #region Header and text

        public override object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TreeViewNode), new PropertyMetadata(OnHeaderPropertyChanged));

        private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            // A string header becomes the Text as well. The inequality check keeps this from
            // looping with the Text handler, which writes the header back.
            if (e.NewValue is string && (string)e.NewValue != node.Text)
            {
                node.Text = (string)e.NewValue;
            }
            if (node._HeaderControl != null)
            {
                // Before the template is applied the header control is null; OnApplyTemplate
                // copies Header into it later.
                node._HeaderControl.Content = e.NewValue;
            }
            node.OnPropertyChanged("Header");
        }

        /// <summary>
        /// The text of the node; it is the header unless the header is other content.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TreeViewNode), new PropertyMetadata(OnTextPropertyChanged));

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            // Text replaces only a header that is null or itself a string, so a header holding
            // other content keeps it while Text changes. Example: Text "Docs" with Header null
            // sets Header to "Docs", and the Header handler then finds Text equal and stops.
            if (node.Header == null || node.Header is string)
            {
                node.Header = e.NewValue;
            }
            node.OnPropertyChanged("Text");
        }

        /// <summary>
        /// The header's bounds relative to the root visual.
        /// </summary>
        internal Rect headerRect
        {
            get
            {
                // Before the template provides nodeLayoutRoot this falls back to the whole node,
                // so the rectangle then also covers the children.
                FrameworkElement header = (FrameworkElement)nodeLayoutRoot ?? this;
                return new Rect(header.PositionRelativeTo(null), new Size(header.ActualWidth, header.ActualHeight));
            }
        }

        internal double HeaderHeight
        {
            // Stays 0 until the template is applied.
            get { return nodeLayoutRoot != null ? nodeLayoutRoot.ActualHeight : 0; }
        }

        #endregion

        #region Icons

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(TreeViewNode), new PropertyMetadata(OnIconPropertyChanged));

        /// <summary>
        /// The icon while the node is expanded; IconSource when not set.
        /// </summary>
        public ImageSource ExpandedIconSource
        {
            get { return (ImageSource)GetValue(ExpandedIconSourceProperty); }
            set { SetValue(ExpandedIconSourceProperty, value); }
        }
        public static readonly DependencyProperty ExpandedIconSourceProperty = DependencyProperty.Register("ExpandedIconSource", typeof(ImageSource), typeof(TreeViewNode), new PropertyMetadata(OnIconPropertyChanged));

        private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeViewNode)d).UpdateIcons();
        }

        /// <summary>
        /// Shows the node icon (combined with the tree's BaseIconSource) and the tree's expander icon
        /// for the node's state.
        /// </summary>
        private void UpdateIcons()
        {
            TreeView tree = ParentTreeView;
            if (_icon != null)
            {
                // ExpandedIconSource is used only while the node is expanded and the property is
                // set; otherwise IconSource is shown.
                ImageSource icon = (IsExpanded && ExpandedIconSource != null) ? ExpandedIconSource : IconSource;
                _icon.Source = makeEffectiveIconSource(tree, icon);
                // An image with no source is collapsed so it takes no space in the row.
                _icon.Visibility = _icon.Source == null ? Visibility.Collapsed : Visibility.Visible;
            }
            if (_expander != null)
            {
                // Leaves get no expander. Because the test uses HasChildren, the expander also
                // shows for load-on-demand nodes with nothing loaded yet. IsChecked mirrors
                // IsExpanded so the toggle matches a state set from code.
                _expander.Visibility = HasChildren ? Visibility.Visible : Visibility.Collapsed;
                _expander.IsChecked = IsExpanded;
            }
            if (_expanderIcon != null && tree != null)
            {
                // The load-on-demand icon is used only while nothing has loaded. Once children
                // exist or loading has completed, the open or closed icon follows IsExpanded. If
                // the tree has no load-on-demand icon, the closed icon is used.
                if (IsLoadOnDemandEnabled && !IsLoadOnDemandCompleted && Items.Count == 0)
                    _expanderIcon.Source = tree.EffectiveExpanderLoadOnDemandIconSource ?? tree.EffectiveExpanderClosedIconSource;
                else
                    _expanderIcon.Source = IsExpanded ? tree.EffectiveExpanderOpenIconSource : tree.EffectiveExpanderClosedIconSource;
            }
        }

        private void Icon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The tree raises the event for the failure; a failure in a node outside a tree is
            // dropped.
            TreeView tree = ParentTreeView;
            if (tree != null)
            {
                tree.OnImageLoadFailed(new TreeViewNodeImageFailedEventArgs(this, (Image)sender, e));
            }
        }

        #endregion

        #region Expansion

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewNode), new PropertyMetadata(false, OnIsExpandedPropertyChanged));

        /// <summary>
        /// Shows or hides the children. Expanding a node whose children load on demand asks the
        /// TreeView to load them.
        /// </summary>
        private static void OnIsExpandedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            TreeView tree = node.ParentTreeView;
            // Item host and visual state update first. Events follow only when the node is in a
            // tree.
            node.UpdateExpansion(true);
            node.UpdateIcons();
            if (tree != null)
            {
                if (node.IsExpanded)
                {
                    // Load on demand is requested before NodeExpanded, on every expansion until
                    // IsLoadOnDemandCompleted becomes true.
                    if (node.IsLoadOnDemandEnabled && !node.IsLoadOnDemandCompleted)
                    {
                        tree.OnLoadOnDemand(new TreeViewNodeCancelLoadOnDemandEventArgs(node));
                    }
                    tree.OnNodeExpanded(new TreeViewNodeEventArgs(node));
                }
                else
                {
                    tree.OnNodeCollapsed(new TreeViewNodeEventArgs(node));
                }
            }
            // The vertical line depends on expansion, since drawChildrenVerticalLine hides it for
            // collapsed nodes.
            node.updateVerticalTreeLine();
            node.OnPropertyChanged("IsExpanded");
        }

        private void UpdateExpansion(bool useTransitions)
        {
            if (_itemsHost != null)
            {
                // Collapsing the item host hides the whole subtree without removing any nodes.
                _itemsHost.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            }
            // useTransitions is false when the template is first applied, so the initial state
            // appears without animation.
            VisualStateManager.GoToState(this, IsExpanded ? "Expanded" : "Collapsed", useTransitions);
        }

        /// <summary>
        /// Expands the node unless a BeforeNodeExpand handler cancels.
        /// </summary>
        public void Expand(bool animated)
        {
            // An already expanded node raises no BeforeNodeExpand. Outside a tree the node expands
            // with no event that could cancel it.
            if (IsExpanded) return;
            TreeView tree = ParentTreeView;
            if (tree != null)
            {
                TreeViewNodeCancelEventArgs args = new TreeViewNodeCancelEventArgs(this);
                tree.OnBeforeNodeExpanded(args);
                if (args.Cancel) return;
            }
            IsExpanded = true;
        }

        /// <summary>
        /// Collapses the node unless a BeforeNodeCollapsed handler cancels.
        /// </summary>
        public void Collapse(bool animated)
        {
            // An already collapsed node raises no event. Outside a tree the node collapses without
            // asking anyone.
            if (!IsExpanded) return;
            TreeView tree = ParentTreeView;
            if (tree != null)
            {
                TreeViewNodeCancelEventArgs args = new TreeViewNodeCancelEventArgs(this);
                tree.OnBeforeNodeCollapsed(args);
                if (args.Cancel) return;
            }
            IsExpanded = false;
        }

        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            // The click goes through Expand or Collapse, so a Before handler can still cancel it.
            if (IsExpanded) Collapse(true); else Expand(true);
            // The ToggleButton has already flipped itself on click. Resetting it keeps the button
            // in step with IsExpanded when a handler cancelled the change.
            _expander.IsChecked = IsExpanded;
        }

        public override bool IsBusyIndicatorVisible
        {
            get { return (bool)GetValue(IsBusyIndicatorVisibleProperty); }
            set { SetValue(IsBusyIndicatorVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsBusyIndicatorVisibleProperty = DependencyProperty.Register("IsBusyIndicatorVisible", typeof(bool), typeof(TreeViewNode), new PropertyMetadata(false, OnIsBusyIndicatorVisiblePropertyChanged));

        private static void OnIsBusyIndicatorVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            // Without a spinner part, only the property and its notification change.
            if (node._loadingSpinner != null)
            {
                node._loadingSpinner.Visibility = node.IsBusyIndicatorVisible ? Visibility.Visible : Visibility.Collapsed;
                // The spinner animates only while it is visible.
                if (node.IsBusyIndicatorVisible) node._loadingSpinner.Start(); else node._loadingSpinner.Stop();
            }
            node.OnPropertyChanged("IsBusyIndicatorVisible");
        }

        #endregion

        #region Selection

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewNode), new PropertyMetadata(false, OnIsSelectedPropertyChanged));

        /// <summary>
        /// Keeps the TreeView's selection in step; a node selected in single-select mode
        /// unselects the others (TreeView._selectionAdd).
        /// </summary>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            TreeView tree = node.ParentTreeView;
            if (node.IsSelected)
            {
                // The tree keeps the list of selected nodes.
                if (tree != null) tree._selectionAdd(node);
            }
            else
            {
                // Unselecting ends any edit. No cancel is in progress here, so a changed text is
                // kept.
                node.IsInEditMode = false;
                if (tree != null) tree._selectionRemove(node);
            }
            // The visual state follows even for a node outside a tree.
            VisualStateManager.GoToState(node, node.IsSelected ? "Selected" : "Unselected", true);
            node.OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// A press on the header selects the node (after BeforeNodeSelect) and lets the TreeView
        /// start a drag; a press on the selected node may collapse it or, on release, edit it.
        /// </summary>
        internal void headerContent_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeView tree = ParentTreeView;
            // Presses are ignored outside a tree and while the edit box is shown, so clicks in the
            // text box neither reselect the node nor start a drag.
            if (tree == null || IsInEditMode) return;

            // Recorded before the selection changes; Header_MouseLeftButtonUp reads it.
            _pressedWhileSelected = IsSelected;
            if (!IsSelected)
            {
                TreeViewNodeMouseEventArgs args = new TreeViewNodeMouseEventArgs(this, e);
                tree.OnBeforeNodeSelected(this, args);
                if (!args.Cancel)
                {
                    IsSelected = true;
                    // Expansion goes through Expand, so BeforeNodeExpand can still cancel it.
                    if (tree.ExpandNodeOnSelect && HasChildren) Expand(true);
                    tree.OnNodeSelected(this, args);
                }
            }
            else if (tree.CollapseNodeOnSelect && IsExpanded && !tree.AllowNodeEditing)
            {
                // A press on an already selected, expanded node collapses it only when the tree
                // disallows editing. With editing allowed, that press is the first half of the
                // edit gesture.
                Collapse(true);
            }
            // The tree hears of every press, whether the selection changed, stayed or was
            // cancelled.
            tree.OnNodeMouseLeftButtonDown(this, e);
            // Marks the press handled so elements further up the route do not act on it again.
            e.Handled = true;
        }

        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeView tree = ParentTreeView;
            if (tree == null || IsInEditMode) return;
            tree.OnNodeMouseLeftButtonUp(this, e);
            // Editing starts only when the press began on an already selected node, the node is
            // still selected, and both the tree and the node allow editing. The first click
            // therefore selects, and a second click edits.
            if (_pressedWhileSelected && IsSelected && tree.AllowNodeEditing && AllowNodeEditing)
            {
                IsInEditMode = true;
            }
            // Cleared so a later release without a matching press cannot start editing.
            _pressedWhileSelected = false;
            e.Handled = true;
        }

        private void Header_MouseEnter(object sender, MouseEventArgs e)
        {
            TreeView tree = ParentTreeView;
            if (tree == null) return;
            tree.OnNodeMouseEnter(this, e);
            // The tool tip shows the whole text when the header is cut off.
            if (_HeaderControl != null)
            {
                // Measuring with unlimited space gives the width the header wants, while
                // ActualWidth is what it got. Example: a wanted width of 140.2 against 120 opens
                // the tool tip; 120.4 against 120 does not, as the 0.5 margin absorbs rounding.
                _HeaderControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (_HeaderControl.DesiredSize.Width > _HeaderControl.ActualWidth + 0.5)
                {
                    tree.OpenTextOverflowToolTip(this);
                }
            }
        }

        private void Header_MouseLeave(object sender, MouseEventArgs e)
        {
            TreeView tree = ParentTreeView;
            if (tree != null) tree.OnNodeMouseLeave(this, e);
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            TreeView tree = ParentTreeView;
            if (tree != null) tree.OnNodeMouseMove(this, e);
        }

        #endregion

        #region Check boxes

        public TreeViewNodeCheckBoxModes CheckBoxMode
        {
            get { return (TreeViewNodeCheckBoxModes)GetValue(CheckBoxModeProperty); }
            set { SetValue(CheckBoxModeProperty, value); }
        }
        /// <summary>
        /// Defaults to None, which keeps the check box hidden until a mode is set.
        /// </summary>
        public static readonly DependencyProperty CheckBoxModeProperty = DependencyProperty.Register("CheckBoxMode", typeof(TreeViewNodeCheckBoxModes), typeof(TreeViewNode), new PropertyMetadata(TreeViewNodeCheckBoxModes.None, OnCheckBoxModePropertyChanged));

        private static void OnCheckBoxModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeViewNode)d).UpdateCheckBox();
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// Defaults to false; null is the indeterminate state.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(TreeViewNode), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

        /// <summary>
        /// Set while a node writes its children's check state or its own, so the handlers this
        /// triggers do not write back in the opposite direction.
        /// </summary>
        private bool _settingCheckState;

        /// <summary>
        /// In AutoThreeState mode a check spreads to the children, and the parent becomes checked,
        /// unchecked or indeterminate (null) from its children.
        /// </summary>
        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            node.UpdateCheckBox();
            if (node.CheckBoxMode == TreeViewNodeCheckBoxModes.AutoThreeState)
            {
                if (!node._settingCheckState)
                {
                    node._settingCheckState = true;
                    // An indeterminate node does not push null down; only true or false spread to
                    // the children.
                    if (node.IsChecked.HasValue)
                    {
                        foreach (TreeViewNode child in node.Items)
                        {
                            // Each child's handler finds its parent's flag set, so it does not
                            // recompute the parent. Its own flag is clear, so it passes the value
                            // on to its own children, and the whole subtree ends up with the
                            // value.
                            child.IsChecked = node.IsChecked;
                        }
                    }
                    node._settingCheckState = false;
                }
                TreeViewNode parent = node.ParentNode;
                if (parent != null && parent.CheckBoxMode == TreeViewNodeCheckBoxModes.AutoThreeState && !parent._settingCheckState)
                {
                    parent._settingCheckState = true;
                    // Setting the parent runs its handler with its flag set, so the result is not
                    // pushed back down to the siblings. The parent still updates its own parent,
                    // so the change climbs toward the root.
                    parent.IsChecked = parent.ChildrenCheckState();
                    parent._settingCheckState = false;
                }
            }
            TreeView tree = node.ParentTreeView;
            if (tree != null)
            {
                // NodeChecked is raised for every node the cascade changes, not only for the one
                // clicked.
                tree.OnNodeChecked(new TreeViewNodeCheckBoxEventArgs(node, (bool?)e.OldValue));
            }
            node.OnPropertyChanged("IsChecked");
        }

        private bool? ChildrenCheckState()
        {
            // The first child's value is the reference, and any child that differs gives null.
            // Example: true, true, false gives null; true, true gives true. With no children the
            // result is null.
            bool? state = null;
            bool first = true;
            foreach (TreeViewNode child in Items)
            {
                if (first) { state = child.IsChecked; first = false; }
                else if (state != child.IsChecked) return null;
            }
            return state;
        }

        private void UpdateCheckBox()
        {
            if (_checkBox == null) return;
            // In AutoThreeState the box stays two-state for the user; null reaches it only from
            // ChildrenCheckState.
            _checkBox.Visibility = CheckBoxMode == TreeViewNodeCheckBoxModes.None ? Visibility.Collapsed : Visibility.Visible;
            _checkBox.IsThreeState = CheckBoxMode == TreeViewNodeCheckBoxModes.UserSelectableThreeState;
            _checkBox.IsChecked = IsChecked;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The value goes through OnIsCheckedPropertyChanged, which cascades in AutoThreeState.
            IsChecked = _checkBox.IsChecked;
        }

        #endregion

        #region Editing

        public bool AllowNodeEditing
        {
            get { return (bool)GetValue(AllowNodeEditingProperty); }
            set { SetValue(AllowNodeEditingProperty, value); }
        }
        /// <summary>
        /// Defaults to true. Editing also needs the tree's AllowNodeEditing, as
        /// Header_MouseLeftButtonUp checks both.
        /// </summary>
        public static readonly DependencyProperty AllowNodeEditingProperty = DependencyProperty.Register("AllowNodeEditing", typeof(bool), typeof(TreeViewNode), new PropertyMetadata(true));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(TreeViewNode), new PropertyMetadata(false, OnIsInEditModePropertyChanged));

        /// <summary>
        /// True only inside CancelEdit, so the handler that leaves edit mode knows to discard the
        /// box's text.
        /// </summary>
        private bool _cancellingEdit;

        /// <summary>
        /// Entering edit mode (unless BeforeNodeEdit cancels) shows the edit box; leaving it keeps
        /// the edited text (NodeEdited) unless CancelEdit restored the old one.
        /// </summary>
        private static void OnIsInEditModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            TreeView tree = node.ParentTreeView;
            if (node.IsInEditMode)
            {
                TreeViewNodeCancelEventArgs args = new TreeViewNodeCancelEventArgs(node);
                if (tree != null) tree.OnBeforeNodeEdit(args);
                // When editing is cancelled or there is no edit box, the property is reset at
                // once. The nested handler finds the edit box collapsed and only sends the
                // notification.
                if (args.Cancel || node._editBox == null)
                {
                    node.IsInEditMode = false;
                    return;
                }
                // The overflow tool tip is closed before the edit box takes the header's place.
                if (tree != null) tree.CloseTextOverflowToolTip();
                node._textBeforeEdit = node.Text;
                node._editBox.Text = node.Text ?? "";
                node._editBox.Visibility = Visibility.Visible;
                node._HeaderControl.Visibility = Visibility.Collapsed;
                // The box is made visible before Focus, since a collapsed control cannot take
                // focus. SelectAll lets typing replace the whole text.
                node._editBox.Focus();
                node._editBox.SelectAll();
            }
            else if (node._editBox != null && node._editBox.Visibility == Visibility.Visible)
            {
                // This runs only while the edit box is visible, so resets after a refused start
                // and repeated false settings do nothing here.
                node._editBox.Visibility = Visibility.Collapsed;
                node._HeaderControl.Visibility = Visibility.Visible;
                if (node._cancellingEdit)
                {
                    if (tree != null) tree.OnNodeEditCancelled(new TreeViewNodeEditEventArgs(node, node._textBeforeEdit));
                }
                else if (node._editBox.Text != node._textBeforeEdit)
                {
                    // An unchanged text raises no event: "Docs" left as "Docs" changes nothing.
                    node.Text = node._editBox.Text;
                    if (tree != null) tree.OnNodeEdit(new TreeViewNodeEditEventArgs(node, node._textBeforeEdit));
                }
            }
            node.OnPropertyChanged("IsInEditMode");
        }

        /// <summary>
        /// Leaves edit mode keeping the text as it was.
        /// </summary>
        public void CancelEdit()
        {
            // The flag surrounds the property change because the handler runs synchronously inside
            // the setter.
            _cancellingEdit = true;
            IsInEditMode = false;
            _cancellingEdit = false;
        }

        private void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter keeps the edited text and Escape restores the old one. Both keys are marked
            // handled so they go no further.
            if (e.Key == Key.Enter)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelEdit();
                e.Handled = true;
            }
        }

        private void EditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box keeps the text, as Enter does. After Enter or Escape has already
            // ended editing, this sets the same value again and nothing happens.
            IsInEditMode = false;
        }

        #endregion

        #region Tree lines

        public Brush TreeLineStroke
        {
            get { return (Brush)GetValue(TreeLineStrokeProperty); }
            set { SetValue(TreeLineStrokeProperty, value); }
        }
        public static readonly DependencyProperty TreeLineStrokeProperty = DependencyProperty.Register("TreeLineStroke", typeof(Brush), typeof(TreeViewNode), new PropertyMetadata(OnTreeLineStrokePropertyChanged));

        /// <summary>
        /// The stroke passes down the subtree.
        /// </summary>
        private static void OnTreeLineStrokePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            // Line pieces are updated only when the template has them. Setting each child's
            // property runs this handler again, so the stroke reaches the whole subtree.
            if (node._hTreeLine != null) node._hTreeLine.Stroke = node.TreeLineStroke;
            if (node._vTreeLine != null) node._vTreeLine.Stroke = node.TreeLineStroke;
            foreach (TreeViewNode child in node.Items)
            {
                child.TreeLineStroke = node.TreeLineStroke;
            }
        }

        public double TreeLineStrokeThickness
        {
            get { return (double)GetValue(TreeLineStrokeThicknessProperty); }
            set { SetValue(TreeLineStrokeThicknessProperty, value); }
        }
        public static readonly DependencyProperty TreeLineStrokeThicknessProperty = DependencyProperty.Register("TreeLineStrokeThickness", typeof(double), typeof(TreeViewNode), new PropertyMetadata(1.0, OnTreeLineStrokeThicknessPropertyChanged));

        private static void OnTreeLineStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewNode node = (TreeViewNode)d;
            // Same pattern as the stroke: each child's handler passes the thickness further down.
            if (node._hTreeLine != null) node._hTreeLine.StrokeThickness = node.TreeLineStrokeThickness;
            if (node._vTreeLine != null) node._vTreeLine.StrokeThickness = node.TreeLineStrokeThickness;
            foreach (TreeViewNode child in node.Items)
            {
                child.TreeLineStrokeThickness = node.TreeLineStrokeThickness;
            }
        }

        private bool _showTreeLines;

        /// <summary>
        /// Switching lines on draws this node's children lines; off hides them. Either way the
        /// setting passes to the children.
        /// </summary>
        internal override bool ShowTreeLines
        {
            get { return _showTreeLines; }
            set
            {
                // Equal values return early, which ends the recursion in subtrees that already
                // match.
                if (_showTreeLines == value) return;
                _showTreeLines = value;
                if (value) drawChildrenLines(); else removeChildrenLines();
                foreach (TreeViewNode child in Items)
                {
                    child.ShowTreeLines = value;
                }
            }
        }

        internal void _setHorizontalTreeLineStyle(TreeViewLineStyles style)
        {
            if (_hTreeLine == null) return;
            if (style == TreeViewLineStyles.Solid)
            {
                // Solid and Dotted change only the dash pattern; drawHorizontalTreeLine sets the
                // visibility afterwards.
                StrokeDashAttributes.MakeSolidLine(_hTreeLine);
            }
            else if (style == TreeViewLineStyles.Dotted)
            {
                // Dotted restores the dashes captured from the template in OnApplyTemplate.
                if (_defaultDottedHorizontalLine != null) _defaultDottedHorizontalLine.ApplyTo(_hTreeLine);
            }
            else
            {
                // Any other style hides the line.
                _hTreeLine.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the line from the parent's vertical line to this node, when the parent shows lines.
        /// </summary>
        internal void drawHorizontalTreeLine()
        {
            if (_hTreeLine == null) return;
            BaseTreeViewNode parent = Parent as BaseTreeViewNode;
            // The line shows only under a parent that shows lines with a style other than None,
            // and its style comes from that parent, not from this node.
            bool show = parent != null && parent.ShowTreeLines && parent.TreeLineStyle != TreeViewLineStyles.None;
            if (show) _setHorizontalTreeLineStyle(parent.TreeLineStyle);
            _hTreeLine.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void removeHorizontalTreeLine()
        {
            if (_hTreeLine != null) _hTreeLine.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The vertical line runs from this node's expander column down to the last child's
        /// horizontal line, as TreeView.drawChildrenVerticalLine does for the root nodes.
        /// </summary>
        internal override void drawChildrenVerticalLine()
        {
            if (_vTreeLine == null) return;
            // The line is hidden when lines are off, the node is collapsed or childless, or the
            // template has not been applied.
            if (!ShowTreeLines || !IsExpanded || Items.Count == 0 || nodeLayoutRoot == null)
            {
                _vTreeLine.Visibility = Visibility.Collapsed;
                return;
            }
            TreeViewNode lastChild = Items[Items.Count - 1] as TreeViewNode;
            UIElement relativeTo = _vTreeLine.Parent as UIElement;
            // The line is left as it is when the last item is not a node with a horizontal line,
            // or the vertical line has no parent element to measure against.
            if (lastChild == null || lastChild._hTreeLine == null || relativeTo == null) return;

            Point top = nodeLayoutRoot.PositionRelativeTo(relativeTo);
            // x is the centre of column 0, the expander column; y is the bottom of this node's
            // row. Example: a row at (0, 0) with column 0 of width 20 and height 24 gives x = 10,
            // y = 24.
            double x = top.X + _getColumnWidth(nodeLayoutRoot.ColumnDefinitions.Count > 0 ? nodeLayoutRoot.ColumnDefinitions[0] : null) / 2;
            double y = top.Y + nodeLayoutRoot.ActualHeight;
            // The height reaches the last child's horizontal line, plus one pixel. With that line
            // at y = 96, height = 96 - 24 + 1 = 73. A result under 1 hides the line.
            double height = lastChild._hTreeLine.PositionRelativeTo(relativeTo).Y - y + 1;
            if (height < 1)
            {
                _vTreeLine.Visibility = Visibility.Collapsed;
                return;
            }
            _vTreeLine.Margin = new Thickness(x, y, 0, 0);
            _vTreeLine.Height = height;
            _vTreeLine.Visibility = Visibility.Visible;
        }

        #endregion

        #region Drop caret

        /// <summary>
        /// Marks where a drop would go: on the node, or the caret line after it (AboveTarget) or
        /// before it (BelowTarget).
        /// </summary>
        internal void drawDropCaret(FrameworkElement caret, TreeViewNodePositions position)
        {
            // Any previous caret or drop state is cleared first.
            hideDropCaret();
            if (position == TreeViewNodePositions.OnTarget || caret == null || nodeLayoutRoot == null)
            {
                // OnTarget, no caret or no template: the whole node is highlighted through the
                // DropTarget visual state instead of a caret line.
                VisualStateManager.GoToState(this, "DropTarget", true);
                return;
            }
            Panel oldParent = caret.Parent as Panel;
            // An element can belong to only one panel, so the shared caret is first taken from the
            // node that showed it last.
            if (oldParent != null) oldParent.Children.Remove(caret);
            caret.VerticalAlignment = position == TreeViewNodePositions.AboveTarget ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            // Spanning every column, and at least one, stretches the caret across the whole row.
            Grid.SetColumnSpan(caret, Math.Max(1, nodeLayoutRoot.ColumnDefinitions.Count));
            nodeLayoutRoot.Children.Add(caret);
            _dropCaret = caret;
        }

        internal void hideDropCaret()
        {
            if (_dropCaret != null && nodeLayoutRoot != null)
            {
                nodeLayoutRoot.Children.Remove(_dropCaret);
            }
            _dropCaret = null;
            // Always returns to NotDropTarget, even when only the highlight was shown.
            VisualStateManager.GoToState(this, "NotDropTarget", true);
        }

        #endregion

        #region SOA

        /// <summary>
        /// The node as the SOA service sees it: built fresh on each read, with its parent chain as
        /// fresh childless copies and no children of its own (SoaAddChildrenSoaNodes adds them), so
        /// nothing forms a cycle when it is serialized.
        /// </summary>
        public SoaTreeViewNode SoaData
        {
            get
            {
                SoaTreeViewNode soaNode = new SoaTreeViewNode();
                soaNode.self = this;
                // The Id comes from the element's Name.
                soaNode.Id = (string)GetValue(NameProperty);
                soaNode.Text = Text;
                soaNode.Index = Index;
                soaNode.AllowDrag = AllowDrag;
                soaNode.AllowDrop = AllowDrop;
                soaNode.AllowNodeEditing = AllowNodeEditing;
                soaNode.CheckBoxMode = (SoaTreeViewNodeCheckBoxModes)CheckBoxMode;
                // Tools.UriSource gives the URI behind the image source, and its original string
                // is sent.
                if (IconSource != null) soaNode.IconSource = Tools.UriSource(IconSource).OriginalString;
                if (ExpandedIconSource != null) soaNode.ExpandedIconSource = Tools.UriSource(ExpandedIconSource).OriginalString;
                soaNode.IsChecked = IsChecked;
                soaNode.IsDisabled = !IsEnabled;
                soaNode.IsExpanded = IsExpanded;
                soaNode.IsLoadOnDemandEnabled = IsLoadOnDemandEnabled;
                soaNode.IsSelected = IsSelected;
                soaNode.SoaServiceUrl = SoaServiceUrl;
                soaNode.Tag = Tag;
                soaNode.Items = new ObservableCollection<SoaTreeViewNode>();
                if (ParentNode != null)
                {
                    // The getter recurses up the ancestors, and each level builds another fresh
                    // copy: reading this on a node two levels below a root node creates three
                    // SoaTreeViewNode objects chained through ParentNode.
                    soaNode.ParentNode = ParentNode.SoaData;
                }
                TreeView tree = ParentTreeView;
                if (tree != null)
                {
                    soaNode.ParentTreeView = tree.SoaData;
                }
                return soaNode;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("SoaData", "Parameter cannot be set to NULL");
                }
                // self links the data back to this node.
                value.self = this;
                if (!string.IsNullOrEmpty(value.Id))
                {
                    SetValue(NameProperty, value.Id);
                }
                Text = value.Text;
                AllowDrag = value.AllowDrag;
                AllowDrop = value.AllowDrop;
                AllowNodeEditing = value.AllowNodeEditing;
                CheckBoxMode = (TreeViewNodeCheckBoxModes)value.CheckBoxMode;
                // Empty icon strings leave the current icons in place rather than clearing them.
                if (!string.IsNullOrEmpty(value.IconSource)) IconSource = new BitmapImage(new Uri(value.IconSource, UriKind.RelativeOrAbsolute));
                if (!string.IsNullOrEmpty(value.ExpandedIconSource)) ExpandedIconSource = new BitmapImage(new Uri(value.ExpandedIconSource, UriKind.RelativeOrAbsolute));
                IsChecked = value.IsChecked;
                IsEnabled = !value.IsDisabled;
                IsLoadOnDemandEnabled = value.IsLoadOnDemandEnabled;
                SoaServiceUrl = value.SoaServiceUrl;
                Tag = value.Tag;
                SourceType = TreeViewNodeSourceTypes.SOAUI;
                // Selection and expansion are set last, after IsLoadOnDemandEnabled and
                // SoaServiceUrl, because their handlers notify the tree. An expanded node with
                // load on demand then requests its children as soon as IsExpanded is set.
                IsSelected = value.IsSelected;
                IsExpanded = value.IsExpanded;
            }
        }

        /// <summary>
        /// Fills soaNode.Items with the SOA data of this node's children, down the whole subtree.
        /// The children carry no parent reference, so the request stays free of cycles.
        /// </summary>
        internal void SoaAddChildrenSoaNodes(SoaTreeViewNode soaNode)
        {
            // Any earlier Items list is replaced, not added to.
            soaNode.Items = new ObservableCollection<SoaTreeViewNode>();
            foreach (TreeViewNode child in Items)
            {
                SoaTreeViewNode soaChild = child.SoaData;
                // The parent chain that SoaData builds is dropped from each child copy.
                soaChild.ParentNode = null;
                soaChild.ParentTreeView = null;
                // Depth-first: the child's subtree is filled before the child is added.
                child.SoaAddChildrenSoaNodes(soaChild);
                soaNode.Items.Add(soaChild);
            }
        }

        #endregion

        #region Overrides

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Only TreeViewNode items are placed directly; the control generates a container for
            // any other item.
            return (item is TreeViewNode);
        }

        /// <summary>
        /// Child nodes take the tree's NodeStyle and this node's line settings.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeViewNode child = element as TreeViewNode;
            TreeView tree = ParentTreeView;
            // A style set on the child itself wins over NodeStyle, and no style is applied while
            // this node is outside a tree.
            if (child != null && tree != null && child.Style == null && tree.NodeStyle != null)
            {
                child.Style = tree.NodeStyle;
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    TreeViewNode child = item as TreeViewNode;
                    if (child == null) continue;
                    // New children take this node's line settings. A null stroke is not copied, so
                    // a child's own stroke stays.
                    if (TreeLineStroke != null) child.TreeLineStroke = TreeLineStroke;
                    child.TreeLineStrokeThickness = TreeLineStrokeThickness;
                    child.TreeLineStyle = TreeLineStyle;
                    child.ShowTreeLines = ShowTreeLines;
                }
            }
            // Any change in Items, removals included, can turn a leaf into a parent or back, so
            // the expander, icons and lines are refreshed.
            UpdateIcons();
            drawChildrenLines();
        }

        /// <summary>
        /// NodeLayoutRoot, HeaderContent and ItemsHost are required parts; Expander, CheckBox,
        /// Icon, ExpanderIcon, EditBox, LoadingSpinner and the tree lines are optional.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            nodeLayoutRoot = GetTemplateChild("NodeLayoutRoot") as Grid;
            // The three required parts throw at once when absent, before any handler is attached.
            if (nodeLayoutRoot == null)
            {
                throw new MissingTemplateException("TreeViewNode.NodeLayoutRoot");
            }
            _HeaderControl = GetTemplateChild("HeaderContent") as ContentControl;
            if (_HeaderControl == null)
            {
                throw new MissingTemplateException("TreeViewNode.HeaderContent");
            }
            _itemsHost = GetTemplateChild("ItemsHost") as ItemsPresenter;
            if (_itemsHost == null)
            {
                throw new MissingTemplateException("TreeViewNode.ItemsHost");
            }
            // A header set before the template existed is shown now.
            _HeaderControl.Content = Header;
            // The handlers go on the row grid, so a press anywhere in the node's own row counts,
            // not just on the header text.
            nodeLayoutRoot.MouseLeftButtonDown += headerContent_OnMouseLeftButtonDown;
            nodeLayoutRoot.MouseLeftButtonUp += Header_MouseLeftButtonUp;
            nodeLayoutRoot.MouseEnter += Header_MouseEnter;
            nodeLayoutRoot.MouseLeave += Header_MouseLeave;
            nodeLayoutRoot.MouseMove += Header_MouseMove;
            // A change in row size moves the children, so the vertical line is recalculated.
            nodeLayoutRoot.SizeChanged += delegate { updateVerticalTreeLine(); };

            _expander = GetTemplateChild("Expander") as ToggleButton;
            if (_expander != null) _expander.Click += Expander_Click;
            _expanderIcon = GetTemplateChild("ExpanderIcon") as Image;
            _icon = GetTemplateChild("Icon") as Image;
            if (_icon != null) _icon.ImageFailed += Icon_ImageFailed;
            _checkBox = GetTemplateChild("CheckBox") as CheckBox;
            if (_checkBox != null) _checkBox.Click += CheckBox_Click;
            _editBox = GetTemplateChild("EditBox") as TextBox;
            if (_editBox != null)
            {
                // The box starts hidden. OnIsInEditModePropertyChanged takes a visible edit box as
                // the sign that editing is under way.
                _editBox.Visibility = Visibility.Collapsed;
                _editBox.KeyDown += EditBox_KeyDown;
                _editBox.LostFocus += EditBox_LostFocus;
            }
            _loadingSpinner = GetTemplateChild("LoadingSpinner") as Spinner;
            if (_loadingSpinner != null) _loadingSpinner.Visibility = IsBusyIndicatorVisible ? Visibility.Visible : Visibility.Collapsed;

            _hTreeLine = GetTemplateChild("HorizontalLine") as Path;
            if (_hTreeLine != null)
            {
                // The dash pattern is captured before any style change alters it.
                _defaultDottedHorizontalLine = new StrokeDashAttributes(_hTreeLine);
                if (TreeLineStroke != null) _hTreeLine.Stroke = TreeLineStroke;
                _hTreeLine.StrokeThickness = TreeLineStrokeThickness;
            }
            _vTreeLine = GetTemplateChild("VerticalLine") as Path;
            if (_vTreeLine != null)
            {
                _defaultDottedVerticalLine = new StrokeDashAttributes(_vTreeLine);
                if (TreeLineStroke != null) _vTreeLine.Stroke = TreeLineStroke;
                _vTreeLine.StrokeThickness = TreeLineStrokeThickness;
                _setVerticalTreeLineStyle(TreeLineStyle);
            }

            // Properties may have been set before the template existed, so every part is brought
            // to the current state, without transitions.
            UpdateExpansion(false);
            UpdateIcons();
            UpdateCheckBox();
            VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Unselected", false);
            drawHorizontalTreeLine();
            drawChildrenLines();
        }

        public override string ToString()
        {
            // Falls back to the base text when Text is null.
            return Text ?? base.ToString();
        }

        #endregion
    }
}
