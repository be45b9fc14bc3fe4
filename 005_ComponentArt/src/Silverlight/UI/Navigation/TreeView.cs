/*
 * Declares the tree view control: its constructor, item container rules, scrolling, expander
 * icons, check state, edit and load-on-demand entry points and most of its dependency properties.
 * The constructor creates the selected and checked node collections and wires the private drop
 * events to OnNodeBeforeDropReal and OnNodeDropReal. Most property callbacks only raise
 * OnPropertyChanged; the expander icon callbacks also compute the Effective icon sources. Node
 * edits raise NodeEdited and, with service editing on, send an edit request. Load-on-demand
 * requests go to the service when a URL is set, and to the LoadOnDemand event otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ServiceModel;

using System.Windows.Threading;

using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.Silverlight.UI.Navigation;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public partial class TreeView : BaseTreeViewNode, IScrollable, IDropTarget, IControl, IDisposable
    {


        /// <summary>
        /// Wheel scrolling through IScrollable is applied only while this is true, which is the
        /// default.
        /// </summary>
        public static readonly DependencyProperty MouseWheelEnabledProperty = DependencyProperty.Register("MouseWheelEnabled", typeof(bool), typeof(TreeView), new PropertyMetadata(true, OnMouseWheelEnabledPropertyChanged));
        internal static double ScrollIncrement = 20;

        /// <summary>
        /// Template parts, filled in by OnApplyTemplate and null until then.
        /// </summary>
        internal ScrollViewer _scrollViewer;
        internal ItemsPresenter _contentPresenter;
        FrameworkElement _viewPortBorder;
        Spinner _loadingSpinner;
        private Border _rootBorder;
        CommonPopup _toolTipPopup;
        Grid _nodeLayoutRoot;
        private ContentControl _header;

        public TreeView()
            : base()
        {
            this.DefaultStyleKey = typeof(TreeView);
            // Both collections exist from construction, so SelectedNodes and CheckedNodes are
            // available before the template is applied.
            this._selection = new ObservableCollection<TreeViewNode>();
            this.CheckedNodes = new ObservableCollection<TreeViewNode>();

            // The gutter starts at 6 pixels; subclasses can change it through the protected
            // property.
            this.DropCaretGutter = DefaultDropCaretGutter;
            // Before and after handlers are shared by between-node and onto-node drops, so the
            // public BeforeNodeDrop and NodeDrop fire for both kinds.
            NodeBeforeDropReal += OnNodeBeforeDropReal;
            NodeBeforeDropBetweenNodes += OnNodeBeforeDropReal;
            NodeDropReal += OnNodeDropReal;
            NodeDropBetweenNodes += OnNodeDropReal;
        }
        /// <summary>
        /// Nodes serve as their own containers; any other item gets a generated container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeViewNode);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // NodeStyle is applied only to nodes without a style of their own, at the time their
            // container is prepared.
            if (element is TreeViewNode && ((TreeViewNode)element).Style == null && this.NodeStyle != null)
            {
                ((TreeViewNode)element).Style = this.NodeStyle;

            }
        }


        public event EventHandler<TreeViewNodeMouseEventArgs> BeforeNodeSelect;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeSelected;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeMouseEnter;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeMouseLeave;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeMouseMove;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeMouseLeftButtonDown;
        public event EventHandler<TreeViewNodeMouseEventArgs> NodeMouseLeftButtonUp;

        public event EventHandler<TreeViewNodeCancelEventArgs> BeforeNodeExpand;
        public event EventHandler<TreeViewNodeEventArgs> NodeExpanded;
        public event EventHandler<TreeViewNodeCancelEventArgs> BeforeNodeCollapsed;
        public event EventHandler<TreeViewNodeEventArgs> NodeCollapsed;


        #region IScrollable Members

        /// <summary>
        /// Wheel input from the shared mouse wheel helper scrolls the internal ScrollViewer.
        /// </summary>
        void IScrollable.Scroll(Utils.MouseWheelEventArgs e)
        {
            if (this.MouseWheelEnabled)
                Utils.MouseWheel.moveScrollViewer(this._scrollViewer, e);
        }

        #endregion IScrollable Members

        /// <summary>
        /// Backing field for IsLoadOnDemandCompleted.
        /// </summary>
        private bool _loadOnDemandCompleted;

        /// <summary>
        /// Backing list for SelectedNodes, maintained by _selectionAdd, _selectionRemove and the
        /// SelectedNode getter.
        /// </summary>
        internal ObservableCollection<TreeViewNode> _selection;


        private static void OnMouseWheelEnabledPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("MouseWheelEnabled");
        }

        public bool MouseWheelEnabled
        {
            get { return (bool)GetValue(MouseWheelEnabledProperty); }
            set { SetValue(MouseWheelEnabledProperty, value); }
        }


        public static readonly DependencyProperty ExpanderOpenIconSourceProperty = DependencyProperty.Register("ExpanderOpenIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnExpanderOpenIconSourcePropertyChanged));

        /// <summary>
        /// Gets or sets the default icon sources.
        /// </summary>
        public ImageSource ExpanderOpenIconSource
        {
            get { return (ImageSource)GetValue(ExpanderOpenIconSourceProperty); }
            set { SetValue(ExpanderOpenIconSourceProperty, value); }
        }

        private static void OnExpanderOpenIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {
                tv.OnExpanderOpenIconSourceChanged();
                tv.OnPropertyChanged("ExpanderOpenIconSource");
            }
        }

        /// <summary>
        /// An icon whose URI string contains this assembly's own resource path is used as given;
        /// any other icon, including null, goes through makeEffectiveIconSource with this tree.
        /// </summary>
        internal void OnExpanderOpenIconSourceChanged()
        {
            if (ExpanderOpenIconSource != null && Tools.UriSource(ExpanderOpenIconSource).OriginalString.Contains("ComponentArt.Silverlight.UI.Navigation;component/"))
                EffectiveExpanderOpenIconSource = ExpanderOpenIconSource;
            else
                EffectiveExpanderOpenIconSource = makeEffectiveIconSource(this, ExpanderOpenIconSource);
        }

        public static readonly DependencyProperty EffectiveExpanderOpenIconSourceProperty = DependencyProperty.Register("EffectiveExpanderOpenIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnEffectiveExpanderOpenIconSourcePropertyChanged));

        /// <summary>
        /// The icon source actually used for display, derived from ExpanderOpenIconSource.
        /// </summary>
        public ImageSource EffectiveExpanderOpenIconSource
        {
            get { return (ImageSource)GetValue(EffectiveExpanderOpenIconSourceProperty); }
            set { SetValue(EffectiveExpanderOpenIconSourceProperty, value); }
        }

        private static void OnEffectiveExpanderOpenIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("EffectiveExpanderOpenIconSource");
        }
        public static readonly DependencyProperty ExpanderClosedIconSourceProperty = DependencyProperty.Register("ExpanderClosedIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnExpanderClosedIconSourcePropertyChanged));

        /// <summary>
        /// Gets or sets the default icon sources.
        /// </summary>
        public ImageSource ExpanderClosedIconSource
        {
            get { return (ImageSource)GetValue(ExpanderClosedIconSourceProperty); }
            set { SetValue(ExpanderClosedIconSourceProperty, value); }
        }

        private static void OnExpanderClosedIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {


            TreeView tv = d as TreeView;
            if (tv != null)
            {
                tv.OnExpanderClosedIconSourceChanged();
                tv.OnPropertyChanged("ExpanderClosedIconSource");
            }
        }

        /// <summary>
        /// Same resource-path rule as the open icon, applied to the closed icon.
        /// </summary>
        internal void OnExpanderClosedIconSourceChanged()
        {
            if (ExpanderClosedIconSource != null && Tools.UriSource(ExpanderClosedIconSource).OriginalString.Contains("ComponentArt.Silverlight.UI.Navigation;component/"))
                EffectiveExpanderClosedIconSource = ExpanderClosedIconSource;
            else
                EffectiveExpanderClosedIconSource = makeEffectiveIconSource(this, ExpanderClosedIconSource);
        }


        public static readonly DependencyProperty EffectiveExpanderClosedIconSourceProperty = DependencyProperty.Register("EffectiveExpanderClosedIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnEffectiveExpanderClosedIconSourcePropertyChanged));

        public ImageSource EffectiveExpanderClosedIconSource
        {
            get { return (ImageSource)GetValue(EffectiveExpanderClosedIconSourceProperty); }
            set { SetValue(EffectiveExpanderClosedIconSourceProperty, value); }
        }

        private static void OnEffectiveExpanderClosedIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("EffectiveExpanderClosedIconSource");
        }


        public static readonly DependencyProperty ExpanderLoadOnDemandIconSourceProperty = DependencyProperty.Register("ExpanderLoadOnDemandIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnExpanderLoadOnDemandIconSourcePropertyChanged));

        /// <summary>
        /// Gets or sets the default icon sources.
        /// </summary>
        public ImageSource ExpanderLoadOnDemandIconSource
        {
            get { return (ImageSource)GetValue(ExpanderLoadOnDemandIconSourceProperty); }
            set { SetValue(ExpanderLoadOnDemandIconSourceProperty, value); }
        }

        private static void OnExpanderLoadOnDemandIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {

                tv.OnExpanderLoadOnDemandIconSourceChanged();
                tv.OnPropertyChanged("ExpanderLoadOnDemandIconSource");

            }
        }

        /// <summary>
        /// The load-on-demand icon always goes through makeEffectiveIconSource, with no
        /// resource-path shortcut.
        /// </summary>
        internal void OnExpanderLoadOnDemandIconSourceChanged()
        {
            EffectiveExpanderLoadOnDemandIconSource = makeEffectiveIconSource(this, ExpanderLoadOnDemandIconSource);
        }


        public static readonly DependencyProperty EffectiveExpanderLoadOnDemandIconSourceProperty = DependencyProperty.Register("EffectiveExpanderLoadOnDemandIconSource", typeof(ImageSource), typeof(TreeView), new PropertyMetadata(OnEffectiveExpanderLoadOnDemandIconSourcePropertyChanged));

        public ImageSource EffectiveExpanderLoadOnDemandIconSource
        {
            get { return (ImageSource)GetValue(EffectiveExpanderLoadOnDemandIconSourceProperty); }
            set { SetValue(EffectiveExpanderLoadOnDemandIconSourceProperty, value); }
        }

        private static void OnEffectiveExpanderLoadOnDemandIconSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("EffectiveExpanderLoadOnDemandIconSource");

        }

        /// <summary>
        /// Exported as its original string by SoaData.
        /// </summary>
        public static readonly DependencyProperty BaseIconSourceProperty = DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(TreeView), new PropertyMetadata(OnBaseIconSourcePropertyChanged));

        /// <summary>
        /// Gets or sets the default path to icon sources. Specify full path for each icon if making use of this option.
        /// </summary>
        public Uri BaseIconSource
        {
            get { return (Uri)GetValue(BaseIconSourceProperty); }
            set { SetValue(BaseIconSourceProperty, value); }

        }
        private static void OnBaseIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            TreeView tv = dpObj as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("BaseIconSource");
        }
        public static readonly DependencyProperty ExpandNodeOnSelectProperty = DependencyProperty.Register("ExpandNodeOnSelect", typeof(bool), typeof(TreeView), new PropertyMetadata(true, OnExpandNodeOnSelectPropertyChanged));

        /// <summary>
        /// Gets or sets whether node will expand when the node is selected.
        /// </summary>
        public bool ExpandNodeOnSelect
        {
            get { return (bool)GetValue(ExpandNodeOnSelectProperty); }
            set { SetValue(ExpandNodeOnSelectProperty, value); }
        }

        private static void OnExpandNodeOnSelectPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("ExpandNodeOnSelect");
        }


        public static readonly DependencyProperty CollapseNodeOnSelectProperty = DependencyProperty.Register("CollapseNodeOnSelect", typeof(bool), typeof(TreeView), new PropertyMetadata(true, OnCollapseNodeOnSelectPropertyChanged));

        /// <summary>
        /// Gets or sets whether node will collapse when the node is de-selected.
        /// </summary>
        public bool CollapseNodeOnSelect
        {
            get { return (bool)GetValue(CollapseNodeOnSelectProperty); }
            set { SetValue(CollapseNodeOnSelectProperty, value); }
        }

        private static void OnCollapseNodeOnSelectPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("CollapseNodeOnSelect");
        }

        /// <summary>
        /// Defaults to 600.
        /// </summary>
        public static readonly DependencyProperty ExpandAnimationDurationProperty = DependencyProperty.Register("ExpandAnimationDuration", typeof(int), typeof(TreeView), new PropertyMetadata(600, OnExpandAnimationDurationPropertyChanged));

        /// <summary>
        /// Gets or sets the duration for the animation of a node expanding or collapsing.
        /// </summary>
        public int ExpandAnimationDuration
        {
            get { return (int)GetValue(ExpandAnimationDurationProperty); }
            set { SetValue(ExpandAnimationDurationProperty, value); }
        }

        private static void OnExpandAnimationDurationPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("ExpandAnimationDuration");
        }

        /// <summary>
        /// Defaults to single selection; _selectionAdd reads it on every selection.
        /// </summary>
        public static readonly DependencyProperty MultiSelectProperty = DependencyProperty.Register("MultiSelect", typeof(TreeViewMultiSelectModes), typeof(TreeView), new PropertyMetadata(TreeViewMultiSelectModes.None, OnMultiSelectPropertyChanged));

        /// <summary>
        /// Gets or sets whether a user is able to select one node at a time, or select several nodes at once.
        /// </summary>
        public TreeViewMultiSelectModes MultiSelect
        {
            get { return (TreeViewMultiSelectModes)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }

        private static void OnMultiSelectPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("MultiSelect");
        }

        /// <summary>
        /// Scrolls by the given deltas, closing the overflow tooltip first because it is placed
        /// against header positions that move. The vertical delta is subtracted, so a positive
        /// value scrolls up: offset 100 with delta 20 becomes 80. The horizontal delta is added.
        /// </summary>
        internal void scrollBy(double horizontalDelta, double verticalDelta)
        {
            if (_scrollViewer != null)
            {
                CloseTextOverflowToolTip();
                if (horizontalDelta != 0)
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + horizontalDelta);
                if (verticalDelta != 0)
                    _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - verticalDelta);
            }
        }

        /// <summary>
        /// When true, OnNodeExpanded collapses siblings along the expanded node's path.
        /// </summary>
        public static readonly DependencyProperty ExpandSinglePathProperty = DependencyProperty.Register("ExpandSinglePath", typeof(bool), typeof(TreeView), new PropertyMetadata(false, OnExpandSinglePathPropertyChanged));

        public bool ExpandSinglePath
        {
            get { return (bool)GetValue(ExpandSinglePathProperty); }
            set { SetValue(ExpandSinglePathProperty, value); }
        }

        private static void OnExpandSinglePathPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {
                tv.OnPropertyChanged("ExpandSinglePath");
            }
        }

        public event EventHandler<TreeViewNodeCheckBoxEventArgs> NodeChecked;

        /// <summary>
        /// A node whose IsChecked is null (indeterminate) is added to CheckedNodes just like a
        /// checked one. A node already in CheckedNodes is not added again.
        /// </summary>
        internal void OnNodeChecked(TreeViewNodeCheckBoxEventArgs e)
        {
            if (e.Node.IsChecked == true)
            {
                if (!CheckedNodes.Contains(e.Node))
                    CheckedNodes.Add(e.Node);
            }
            else if (e.Node.IsChecked == false)
                CheckedNodes.Remove(e.Node);
            else if (!CheckedNodes.Contains(e.Node))
                CheckedNodes.Add(e.Node);

            // Raised after CheckedNodes is updated, so handlers see the new state.
            if (NodeChecked != null)
                NodeChecked(this, e);

        }


        /// <summary>
        /// Gets the nodes whose check box has been checked.
        /// </summary>
        public ObservableCollection<TreeViewNode> CheckedNodes { get; private set; }

        #region ImageLoadFailed event and helper method

        public event EventHandler<TreeViewNodeImageFailedEventArgs> ImageFailed;

        /// <summary>
        /// Lets node images report load failures through one tree-level event.
        /// </summary>
        internal void OnImageLoadFailed(TreeViewNodeImageFailedEventArgs e)
        {
            if (ImageFailed != null)
                ImageFailed(this, e);
        }

        #endregion ImageLoadFailed event and helper method

        #region  BeforeNodeEdit event handlers

        public event EventHandler<TreeViewNodeCancelEventArgs> BeforeNodeEdit;

        internal void OnBeforeNodeEdit(TreeViewNodeCancelEventArgs e)
        {
            if (BeforeNodeEdit != null)
                BeforeNodeEdit(this, e);
        }

        #endregion BeforeNodeEdit event handlers

        #region NodeEdited and NodeEditCancelled event handlers

        /// <summary>
        /// Occurs when the node is changed.
        /// </summary>
        public event EventHandler<TreeViewNodeEditEventArgs> NodeEdited;

        /// <summary>
        /// Raises NodeEdited first. With service editing on, it then sends an edit request carrying
        /// the old value as text, which ProcessSoaResponse restores if the service refuses.
        /// </summary>
        internal void OnNodeEdit(TreeViewNodeEditEventArgs e)
        {
            if (NodeEdited != null)
                NodeEdited(this, e);

            if (IsSoaEditingEnabled && isSoaServiceUrlValid)
            {
                ComponentArt.SOA.UI.SoaTreeViewEditRequest soaRequest = new ComponentArt.SOA.UI.SoaTreeViewEditRequest();
                soaRequest.EditedNode = e.Node.SoaData;
                // A null old value is sent as an empty string.
                soaRequest.OldValue = (e.OldValue == null) ? "" : e.OldValue.ToString();
                this.SendSoaRequest(soaRequest);
            }
        }

        /// <summary>
        /// Occurs when the node edit is cancelled.
        /// </summary>
        public event EventHandler<TreeViewNodeEditEventArgs> NodeEditCancelled;

        internal void OnNodeEditCancelled(TreeViewNodeEditEventArgs e)
        {
            if (NodeEditCancelled != null)
                NodeEditCancelled(this, e);
        }

        #endregion NodeEdited and NodeEditCancelled event handlers

        #region Node Mouse event handlers
        /// <summary>
        /// Any left release on the tree ends edit mode for every selected node and clears
        /// isMouseDown, so the next move does not start a drag.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            foreach (TreeViewNode tvn in SelectedNodes)
            {
                tvn.IsInEditMode = false;
            }
            base.OnMouseLeftButtonUp(e);  
            isMouseDown = false;
        }
        #endregion Node Mouse event handlers

        #region TreeView Methods
        /// <summary>
        /// Cancels editing on the selected nodes that are in edit mode; other nodes are untouched.
        /// </summary>
        public void CancelEdit()
        {

            foreach (TreeViewNode tvn in SelectedNodes)
            {
                if (tvn.IsInEditMode)
                    tvn.CancelEdit();
            }
        }
        #endregion TreeView Methods

        #region Header
        public override object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Header is shown in the TreeViewHeader part and exported as text by SoaData.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TreeView), new PropertyMetadata(OnHeaderChangedPropertyCallback));

        /// <summary>
        /// The header content is pushed only once the template part exists; OnApplyTemplate
        /// passes on a Header set before then.
        /// </summary>
        private static void OnHeaderChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs changeArgs)
        {

            TreeView tv = d as TreeView;

            if (tv != null && tv._header != null)
            {
                tv._header.Content = changeArgs.NewValue;
                tv.OnPropertyChanged("Header");
            }
        }
        #endregion Header

        #region ToString
        /// <summary>
        /// Uses the header's text when there is a header, otherwise the type's full name.
        /// </summary>
        public override string ToString()
        {
            if (Header != null)
                return Header.ToString();

            return GetType().FullName;
        }
        #endregion ToString

        #region Theme


        /// <summary>
        /// Applying a theme replaces the tree's Style and NodeStyle with the theme's resource for
        /// each type, where one is found.
        /// </summary>
        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(Theme), typeof(TreeView), new PropertyMetadata(OnThemeChangedPropertyCallback));

        /// <summary>
        /// A theme with a null Source is ignored completely: no style is applied and no property
        /// change is raised. A null theme value is ignored the same way.
        /// </summary>
        private static void OnThemeChangedPropertyCallback(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            TreeView tv = dpObj as TreeView;
            if (tv != null)
            {
                Theme t = (Theme)change.NewValue;
                if (t != null && t.Source != null)
                {
                    // A theme resource missing for a type leaves that style unchanged.
                    Style tvStyle = (Style)Theming.GetResource(t, typeof(TreeView));
                    if (tvStyle != null)
                        tv.Style = tvStyle;

                    Style nodeStyle = (Style)Theming.GetResource(t, typeof(TreeViewNode));
                    if (nodeStyle != null)
                        tv.NodeStyle = nodeStyle;

                    tv.OnPropertyChanged("Theme");

                }

            }
        }

        #endregion Theme
        #region NodeStyle

        private static void OnNodeStylePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("NodeStyle");
        }

        /// <summary>
        /// Read when node containers are prepared. Changing it here only raises a property change,
        /// so nodes already styled keep their style.
        /// </summary>
        public Style NodeStyle
        {
            get { return (Style)GetValue(NodeStyleProperty); }
            set { SetValue(NodeStyleProperty, value); }
        }

        public static readonly DependencyProperty NodeStyleProperty = DependencyProperty.Register("NodeStyle", typeof(Style), typeof(TreeView),
            new PropertyMetadata(new PropertyChangedCallback(OnNodeStylePropertyChanged)));


        #endregion NodeStyle
        #region LoadOnDemand

        /// <summary>
        /// Raised when a Load On Demand request is triggered.
        /// </summary>
        public event EventHandler<TreeViewNodeCancelLoadOnDemandEventArgs> LoadOnDemand;

        /// <summary>
        /// Raised when a Load On Demand request is cancelled
        /// </summary>
        public event EventHandler<TreeViewNodeEventArgs> LoadOnDemandCancelled;

        /// <summary>
        /// Raised by the node-load completion handler when the call was cancelled.
        /// </summary>
        internal void OnLoadOnDemandCancelled(TreeViewNodeEventArgs e)
        {
            if (this.LoadOnDemandCancelled != null)
                this.LoadOnDemandCancelled(this, e);
        }
        /// <summary>
        /// Starts a load on demand for a node, or for the root when e.Node is null. While the
        /// tree's busy indicator is on, further requests are ignored, so only one load runs at a
        /// time. Without any service URL, the LoadOnDemand event supplies the nodes; otherwise a
        /// node request is sent with the node's or the tree's request tag.
        /// </summary>
        internal void OnLoadOnDemand(TreeViewNodeCancelLoadOnDemandEventArgs e)
        {
            if (IsBusyIndicatorVisible)
            {
                return;
            }
            else if ((e.Node == null || string.IsNullOrEmpty(e.Node.SoaServiceUrl)) && string.IsNullOrEmpty(this.SoaServiceUrl))
            {
                if (LoadOnDemand != null)
                    LoadOnDemand(this, e);
                // When the tree itself triggered the load, e.Node is null, so there is no node
                // indicator to reset in that case.
                if (e.Cancel && e.Node != null)
                    e.Node.IsBusyIndicatorVisible = false;
                return;
            }

            // A node load carries the node's data as its parent; a root load carries none, so
            // ProcessSoaResponse fills the root.
            if (e.Node != null)
                this.SendSoaRequest(new ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest { ParentNode = e.Node.SoaData, Tag = e.Node.SoaRequestTag });
            else
                this.SendSoaRequest(new ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest { Tag = SoaRequestTag });
        }

        #endregion
    }
}
