/*
 * Groups the items of a data source into a tree of nodes, one tree level per TreeMapLevel, and
 * draws the nodes as rectangles on a canvas inside the template's RootBorder. Changes to
 * DataSource, ValuePath or Levels rebuild the tree through ProcessDataSource and BuildTree. Size,
 * visibility and palette changes only redraw it, through InvalidateTreeVisual, which queues a
 * single BuildVisual on the dispatcher. Pointer input is hit-tested against the leaf nodes, and
 * the template's Popup keeps the node under the pointer in its Tag. That Tag is the state used to
 * raise the enter and leave events and to show the popup.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Collections;
using ComponentArt.Win.DataVisualization.Utils;
    using System.Reflection;
    using System.Windows.Input;
    using ComponentArt.Win.DataVisualization.Common;
    using System.Windows.Threading;
    using System.ComponentModel;

    /// <summary>
    /// Child elements given in XAML go into the Levels collection, so each TreeMapLevel listed
    /// inside the element becomes one grouping level, in document order.
    /// </summary>
    [ContentProperty("Levels")]
    public class TreeMap : Control, IThemable, IPalettizable
    {
        /// <summary>
        /// Filled by PrepareColors just before each redraw, with one color per first-level group of
        /// the current tree.
        /// </summary>
        internal Color[] PaletteColors;
        /// <summary>
        /// This and the next four templates are read from embedded resources in the constructor.
        /// The two popup templates are used by HandlePopupAt whenever PopupIndexTemplate or
        /// PopupValueTemplate is null.
        /// </summary>
        internal DataTemplate firstLevelAnnotationTemplate;
        internal DataTemplate secondLevelAnnotationTemplate;
        internal DataTemplate secondLevelAnnotationTemplateFull;
        internal DataTemplate dataPointPopupIndexTemplate;
        internal DataTemplate dataPointPopupTemplate;
        /// <summary>
        /// Template part fetched in OnApplyTemplate. Its Tag holds the leaf node last found under
        /// the pointer, or null, and HandlePopupAt and OnMouseLeave compare against it to detect
        /// node changes.
        /// </summary>
        internal DashboardPopup Popup;

        #region Events
        /// <summary>
        /// The button and move events are raised only when the pointer is over a leaf node; enter
        /// and leave are raised on node transitions by HandlePopupAt.
        /// </summary>
        public event EventHandler<TreeMapNodeEventArgs> MouseEnterTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseLeaveTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseMoveOverTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseLeftButtonDownAtTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseLeftButtonUpAtTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseRightButtonDownAtTreeMapNode;
        public event EventHandler<TreeMapNodeEventArgs> MouseRightButtonUpAtTreeMapNode;
        #endregion

        #region DependencyProperty declarations

        /// <summary>
        /// Identifies the <see cref="TreeMap.HighlightTreeNodeOnHover"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightTreeNodeOnHoverProperty =
            DependencyProperty.Register("HighlightTreeNodeOnHover", typeof(bool), typeof(TreeMap),
            new PropertyMetadata(true, OnHighlightTreeNodeOnHoverChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.DataSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(Object), typeof(TreeMap), new PropertyMetadata(OnDataSourceChanged));
        /// <summary>
        /// Identifies the <see cref="TreeMap.ValuePath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValuePathProperty =
            DependencyProperty.Register("ValuePath", typeof(string), typeof(TreeMap), new PropertyMetadata(OnValuePathChanged));
        /// <summary>
        /// Identifies the <see cref="TreeMap.Levels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LevelsProperty =
            DependencyProperty.Register("Levels", typeof(TreeMapLevelCollection), typeof(TreeMap),
            new PropertyMetadata(OnLevelsChanged));
        /// <summary>
        /// Identifies the <see cref="TreeMap.PathSeparator"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathSeparatorProperty =
            DependencyProperty.Register("PathSeparator", typeof(string), typeof(TreeMap),
            new PropertyMetadata("/", OnPathSeparatorChanged));
        /// <summary>
        /// Identifies the <see cref="TreeMap.EnablePopup"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnablePopupProperty =
            DependencyProperty.Register("EnablePopup", typeof(bool), typeof(TreeMap),
            new PropertyMetadata(true, OnEnablePopupChanged));
        /// <summary>
        /// Identifies the <see cref="TreeMap.Appearance"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AppearanceProperty =
            DependencyProperty.Register("Appearance", typeof(TreeMapAppearance), typeof(TreeMap),
            new PropertyMetadata(new TreeMapAppearance(), OnAppearanceChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.PopupIndexTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupIndexTemplateProperty =
            DependencyProperty.Register("PopupIndexTemplate", typeof(DataTemplate), typeof(TreeMap),
            new PropertyMetadata(OnPopupIndexTemplateChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.PopupValueTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupValueTemplateProperty =
            DependencyProperty.Register("PopupValueTemplate", typeof(DataTemplate), typeof(TreeMap),
            new PropertyMetadata(OnPopupValueTemplateChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.Theme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(TreeMap),
            new PropertyMetadata(OnThemeChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.ThemeVariant"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(TreeMap),
            new PropertyMetadata(default(ThemeVariant), OnThemeVariantChanged));

        /// <summary>
        /// Registered without metadata, so a change to this value runs no callback in this class.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(TreeMap), null);

        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(TreeMap),
            new PropertyMetadata(default(ThemeVariant)));

        /// <summary>
        /// Identifies the <see cref="TreeMap.Palette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(TreeMap),
            new PropertyMetadata(OnPaletteChanged));

        /// <summary>
        /// Identifies the <see cref="TreeMap.EffectivePalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty =
            DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(TreeMap),
            new PropertyMetadata(OnEffectivePaletteChanged));
        #endregion

        #region Internal DependencyProperty declarations

        /// <summary>
        /// Kept in a field for the life of the control; it binds the control's own Visibility into
        /// InternalVisibility.
        /// </summary>
        Binding internalVisibilityBinding;

        /// <summary>
        /// Identifies the <see cref="TreeMap.InternalVisibility"/> dependency property.
        /// </summary>
        internal static readonly DependencyProperty InternalVisibilityProperty =
            DependencyProperty.Register("InternalVisibility", typeof(System.Windows.Visibility), typeof(TreeMap),
            new PropertyMetadata(OnInternalVisibilityChanged));
        #endregion

        static TreeMap()
        {
            // Points the default style key at TreeMap, so the theme's default style supplies the
            // template whose RootBorder and Popup parts OnApplyTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeMap), new FrameworkPropertyMetadata(typeof(TreeMap)));
        }

        #region CLR Properties

        /// <summary>
        /// Layout size used by BuildVisual. It stays Size.Empty, and nothing is drawn, until
        /// SizeChanged reports a positive finite size or the control becomes visible.
        /// </summary>
        private Size size = Size.Empty;

        #region HighlightTreeNodeOnHover
        /// <summary>
        /// Determines whether the <see cref="TreeMapNode"/> is highlighted when you hover the mouse over it.
        /// </summary>
        public bool HighlightTreeNodeOnHover
        {
            get { return (bool)GetValue(HighlightTreeNodeOnHoverProperty); }
            set { SetValue(HighlightTreeNodeOnHoverProperty, value); }
        }
        private static void OnHighlightTreeNodeOnHoverChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }

        /// <summary>
        /// Gets or sets the data source of the tree map.
        /// </summary>
        public Object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        /// <summary>
        /// Any new data source rebuilds the whole tree; ProcessDataSource returns early while
        /// DataSource is null or Levels is empty.
        /// </summary>
        private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            treeMap.ProcessDataSource();
        }
        public string ValuePath
        {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }
        /// <summary>
        /// A new ValuePath also rebuilds the tree, because leaf values are summed from that
        /// property during BuildTree.
        /// </summary>
        private static void OnValuePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            treeMap.ProcessDataSource();
        }

        public TreeMapLevelCollection Levels
        {
            get { return (TreeMapLevelCollection)GetValue(LevelsProperty); }
            set { SetValue(LevelsProperty, value); }
        }
        /// <summary>
        /// Replacing the collection rebuilds the tree. Adding to or removing from the current
        /// collection only runs Levels_CollectionChanged, which relinks the levels without
        /// rebuilding.
        /// </summary>
        private static void OnLevelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            treeMap.ProcessDataSource();
        }

        public string PathSeparator
        {
            get { return (string)GetValue(PathSeparatorProperty); }
            set { SetValue(PathSeparatorProperty, value); }
        }
        private static void OnPathSeparatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }

        public bool EnablePopup
        {
            get { return (bool)GetValue(EnablePopupProperty); }
            set { SetValue(EnablePopupProperty, value); }
        }
        private static void OnEnablePopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }


        public TreeMapAppearance Appearance
        {
            get { return (TreeMapAppearance)GetValue(AppearanceProperty); }
            set { SetValue(AppearanceProperty, value); }
        }
        private static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }

        public DataTemplate PopupIndexTemplate
        {
            get { return (DataTemplate)GetValue(PopupIndexTemplateProperty); }
            set { SetValue(PopupIndexTemplateProperty, value); }
        }
        private static void OnPopupIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }

        public DataTemplate PopupValueTemplate
        {
            get { return (DataTemplate)GetValue(PopupValueTemplateProperty); }
            set { SetValue(PopupValueTemplateProperty, value); }
        }
        private static void OnPopupValueTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
        }

        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            // Theme and ThemeVariant both go through Theming.UpdateTheme, which receives the whole
            // control.
            Theming.UpdateTheme(treeMap);
        }

        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }
        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            Theming.UpdateTheme(treeMap);
        }

        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }
        /// <summary>
        /// Recomputes the effective palette, then queues a redraw. If that also changes
        /// EffectivePalette, the second InvalidateTreeVisual call is absorbed while the first
        /// redraw is still queued.
        /// </summary>
        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            Palette.UpdateEffectivePalette(treeMap);
            treeMap.InvalidateTreeVisual();
        }

        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }
        /// <summary>
        /// Only redraws, because colors are taken from EffectivePalette in PrepareColors and the
        /// tree itself is unchanged.
        /// </summary>
        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            treeMap.InvalidateTreeVisual();
        }
        #endregion

        #region Internal CLR Properties
        /// <summary>
        /// Template part that hosts the canvas; null until OnApplyTemplate runs, and BuildVisual
        /// draws nothing while it is null.
        /// </summary>
        internal Border RootBorder { get; set; }
        /// <summary>
        /// Unnamed root of the grouped tree; its children are the first-level groups. It is null
        /// until the first BuildTree and replaced by each rebuild.
        /// </summary>
        internal TreeMapNode RootMapNode { get; set; }
        internal System.Windows.Visibility InternalVisibility
        {
            get { return (System.Windows.Visibility)GetValue(InternalVisibilityProperty); }
            set { SetValue(InternalVisibilityProperty, value); }
        }
        private static void OnInternalVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TreeMap treeMap = (TreeMap)o;
            // On becoming Visible, the current ActualWidth and ActualHeight are taken as the
            // layout size and a redraw is queued. Unlike TreeMap_SizeChanged, no zero or NaN check
            // is made here, so a 0 by 0 size can be stored.
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                treeMap.size = new Size(treeMap.ActualWidth, treeMap.ActualHeight);
                treeMap.InvalidateTreeVisual();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Constructs a new TreeMap.
        /// </summary>
        public TreeMap()
        {
            // Setting Levels here runs OnLevelsChanged, which returns at once because DataSource
            // is still null. The collection's change handler is attached after that assignment, so
            // it watches this instance only.
            SizeChanged += TreeMap_SizeChanged;
            Levels = new TreeMapLevelCollection();
            LoadDefaultTemplates();
            // The control subscribes to its own enter and leave events so highlighting follows the
            // same events outside subscribers see. Because these handlers are attached, the null
            // checks on these two events in the mouse overrides pass for as long as they stay
            // attached.
            MouseEnterTreeMapNode += TreeMap_MouseEnterTreeMapNode;
            MouseLeaveTreeMapNode += TreeMap_MouseLeaveTreeMapNode;
            Levels.CollectionChanged += Levels_CollectionChanged;
            SetupInternalVisibility();
        }

        void Levels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every level, not just the added ones, is pointed back at this control on each
            // collection change.
            foreach (TreeMapLevel level in Levels)
            {
                level.TreeMap = this;
            }
        }

        void TreeMap_MouseLeaveTreeMapNode(object sender, TreeMapNodeEventArgs e)
        {
            // Leaving always clears the highlight, even when HighlightTreeNodeOnHover is false, so
            // turning the option off while a node is lit still lets it go dark.
            if (e.TreeMapNode != null)
            {
                e.TreeMapNode.Highlighted = false;
            }
        }

        void TreeMap_MouseEnterTreeMapNode(object sender, TreeMapNodeEventArgs e)
        {
            // A null node can arrive from OnMouseEnter when the pointer is over no leaf, so it is
            // skipped here.
            if (e.TreeMapNode != null && HighlightTreeNodeOnHover)
            {
                e.TreeMapNode.Highlighted = true;
            }
        }

        /// <summary>
        /// Loads the default data templates from the embeded resources.
        /// </summary>
        void LoadDefaultTemplates()
        {
            // If the resource does not load as a ResourceDictionary the cast yields null and the
            // indexer throws in the constructor. A missing key only leaves that template null.
            ResourceDictionary resourceDictionary = Utils.LoadFromEmbededResources("TreeMap.DefaultDataTemplates.xaml") as ResourceDictionary;
            firstLevelAnnotationTemplate = resourceDictionary["FirstLevelAnnotation"] as DataTemplate;
            secondLevelAnnotationTemplate = resourceDictionary["SecondLevelAnnotation"] as DataTemplate;
            secondLevelAnnotationTemplateFull = resourceDictionary["SecondLevelAnnotationFull"] as DataTemplate;
            dataPointPopupIndexTemplate = resourceDictionary["DataPointPopupIndex"] as DataTemplate;
            dataPointPopupTemplate = resourceDictionary["DataPointPopup"] as DataTemplate;
        }

        void TreeMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;
            // Only a positive, finite width and height are stored; any other size keeps the
            // previous one and triggers no redraw.
            if (size.Width > 0 && !Double.IsInfinity(size.Width) && !double.IsNaN(size.Width) &&
                size.Height > 0 && !Double.IsInfinity(size.Height) && !double.IsNaN(size.Height))
            {
                this.size = size;
                InvalidateTreeVisual();
            }
        }


        public override void OnApplyTemplate()
        {
            // The effective palette is resolved before the template parts are fetched, so the
            // first PrepareColors already has it.
            Licensing.VerifyLicense(this);
            Palette.UpdateEffectivePalette(this);
            base.OnApplyTemplate();

            RootBorder = this.GetTemplateChild("RootBorder") as Border;

            Popup = this.GetTemplateChild("Popup") as DashboardPopup;
            if (Popup != null)
            {
                Popup.Hide();
            }
            // Building here covers a DataSource that was set before the template existed: that
            // earlier build could not draw, because RootBorder was still null.
            ProcessDataSource();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (MouseEnterTreeMapNode != null)
            {
                // The enter event may carry a null node when the pointer enters over no rectangle,
                // or before a data source has built the tree.
                // The highlight handler checks for this. A node entered is raised by HandlePopupAt.
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt == null)
                {
                    MouseEnterTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
            // Raises the enter event for the node under the pointer and shows its popup.
            HandlePopupAt(e.GetPosition(this), e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // A leave event is raised only if a node was recorded in Popup.Tag. Clearing Tag
            // afterwards makes the next entry count as a node change.
            if (MouseLeaveTreeMapNode != null && Popup.Tag != null)
            {
                MouseLeaveTreeMapNode(this, new TreeMapNodeEventArgs(Popup.Tag as TreeMapNode, e));
            }
            Popup.Tag = null;
            Popup.Hide();
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The move event fires on every move over a leaf, not only on a change of node. Enter
            // and leave transitions are handled by HandlePopupAt below.
            if (MouseMoveOverTreeMapNode != null)
            {
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt != null)
                {
                    MouseMoveOverTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
            HandlePopupAt(e.GetPosition(this), e);
        }

        /// <summary>
        /// Presses and releases over empty space, or before any tree is built, raise no node event;
        /// the base handler still runs first in each case.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (MouseLeftButtonDownAtTreeMapNode != null)
            {
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt != null)
                {
                    MouseLeftButtonDownAtTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
        }

        /// <summary>
        /// Same hit test as the press handler; the release may land on a different leaf from the
        /// press.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (MouseLeftButtonUpAtTreeMapNode != null)
            {
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt != null)
                {
                    MouseLeftButtonUpAtTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
        }

        /// <summary>
        /// Right-button presses follow the same rule: an event only when the hit test finds a leaf.
        /// </summary>
        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (MouseRightButtonDownAtTreeMapNode != null)
            {
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt != null)
                {
                    MouseRightButtonDownAtTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
        }

        /// <summary>
        /// Right-button release raises its event only over a leaf, like the other button handlers.
        /// </summary>
        protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (MouseRightButtonUpAtTreeMapNode != null)
            {
                TreeMapNode leafNodeAt = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(e.GetPosition(this));
                if (leafNodeAt != null)
                {
                    MouseRightButtonUpAtTreeMapNode(this, new TreeMapNodeEventArgs(leafNodeAt, e));
                }
            }
        }

        /// <summary>
        /// Keeps Popup.Tag in step with the leaf under the pointer. When the node differs from Tag,
        /// leave is raised for the old node and enter for the new one. The popup is then re-shown
        /// only when the node changes, so moves within one node do not reposition it.
        /// </summary>
        private void HandlePopupAt(Point point, MouseEventArgs e)
        {
            TreeMapNode node = RootMapNode == null ? null : RootMapNode.GetLeafNodeAt(point);
            if (!object.Equals(node, Popup.Tag))
            {
                if (Popup.Tag is TreeMapNode && MouseLeaveTreeMapNode != null)
                {
                    MouseLeaveTreeMapNode(this, new TreeMapNodeEventArgs(Popup.Tag as TreeMapNode, e));
                }
                if (node != null && MouseEnterTreeMapNode != null)
                {
                    MouseEnterTreeMapNode(this, new TreeMapNodeEventArgs(node, e));
                }
            }
            // With EnablePopup off, the node is still recorded so that leave fires for it.
            if (node == null || !EnablePopup)
            {
                Popup.Tag = node;
                Popup.Hide();
                return;
            }
            double index;
            double value;
            // The popup is anchored at the center of the node's rectangle, not at the pointer. For
            // a Rect of left 10, top 20, width 100 and height 40, the anchor is (60, 40).
            index = node.Rect.Left + node.Rect.Width * 0.5;
            value = node.Rect.Top + node.Rect.Height * 0.5;
            if (Popup.Tag != node)
            {
                // Templates are picked again on each node change, so a template set at runtime
                // applies from the next node entered.
                if (PopupIndexTemplate != null)
                {
                    Popup.IndexTemplate = PopupIndexTemplate;
                }
                else
                {
                    Popup.IndexTemplate = this.dataPointPopupIndexTemplate;
                }
                if (PopupValueTemplate != null)
                {
                    Popup.ValueTemplate = PopupValueTemplate;
                }
                else
                {
                    Popup.ValueTemplate = this.dataPointPopupTemplate;
                }

                // We should bind to the real indices and values, but using this hack because we don't want an additional of list TreeMapNodes.
                Popup.Index = new TreeMapNodeContext() { Node = node };
                Popup.Value = new TreeMapNodeContext() { Node = node };
                Popup.Tag = node;
                Popup.Show(this, new Point(index, value));
            }
        }

        /// <summary>
        /// Returns null before the first successful build; each rebuild replaces the instance, so a
        /// held reference goes stale.
        /// </summary>
        public TreeMapNode GetRootNode()
        {
            return RootMapNode;
        }

        private void SetupInternalVisibility()
        {
            // Setup a binding to force a refresh when we are shown.
            internalVisibilityBinding = new Binding("Visibility");
            // With the control itself as Source, the Visibility path is read from this TreeMap
            // rather than from its DataContext.
            internalVisibilityBinding.Source = this;
            this.SetBinding(InternalVisibilityProperty, internalVisibilityBinding);
        }

        #region Data building

        private void ProcessDataSource()
        {
            // Any exception from the build, such as an unknown GroupPath or ValuePath, ends the
            // update with no redraw. Because BuildTree replaces RootMapNode before it reads items,
            // the root may by then be a new, partly filled tree.
            try
            {
                if (DataSource == null || Levels == null || Levels.Count == 0)
                {
                    return;
                }

                if (Popup != null)
                {
                    // Clears the recorded node so the popup and leave logic do not refer to a node
                    // from the old tree.
                    Popup.Tag = null;
                }
                BuildTree();
                InvalidateTreeVisual();
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Walks each item down the levels, reusing a child whose Group matches or adding one, and
        /// adds the item's value to the leaf it reaches. With levels Region and City, ValuePath
        /// Sales and items (A, X, 5), (A, X, 3), (A, Y, 2), the result is root, then A, then X with
        /// 8 and Y with 2.
        /// </summary>
        private void BuildTree()
        {
            PropertyInfo propertyInfo = null;
            var enumerable = DataSource as IEnumerable;
            // An IListSource, such as a DataTable, is unwrapped to its list; any other
            // non-enumerable source leaves the existing tree in place.
            if (DataSource is IListSource)
                enumerable = (DataSource as IListSource).GetList();

            if (enumerable == null)
                return;
            RootMapNode = new TreeMapNode();

            System.Collections.IEnumerator enumerator = enumerable.GetEnumerator();
            foreach (TreeMapLevel treeMapLevel in Levels)
            {
                // Cached property lookups are cleared so that a new data source of another item
                // type resolves them again.
                treeMapLevel.CategoryPropertyInfo = null;
            }
            while (enumerator.MoveNext())
            {
                object current = enumerator.Current;
                TreeMapNode parentNode = RootMapNode;
                TreeMapNode childNode = null;
                for (int i = 0; i < Levels.Count; i++)
                {
                    // Properties are looked up by name on the first item's runtime type and reused
                    // for every later item. A later item of a different type makes GetValue throw,
                    // which ends the build.
                    if (Levels[i].CategoryPropertyInfo == null)
                    {
                        Levels[i].CategoryPropertyInfo = current.GetType().GetProperty(Levels[i].GroupPath);
                        if (Levels[i].CategoryPropertyInfo == null)
                        {
                            throw new Exception("GroupPath = '" + Levels[i].GroupPath + "' is not a public property of '" + current.GetType().ToString() + "'.");
                        }
                        if (propertyInfo == null)
                        {
                            // The value property is resolved once, on the first level lookup; a
                            // null or empty ValuePath fails at once.
                            if (String.IsNullOrEmpty(ValuePath))
                            {
                                throw new Exception("ValuePath is not known.");
                            }
                            propertyInfo = current.GetType().GetProperty(ValuePath);
                        }
                        if (propertyInfo == null)
                        {
                            throw new Exception("ValuePath = '" + ValuePath + "' is not a public property of '" + current.GetType().ToString() + "'.");
                        }
                    }
                    // Groups are compared by their ToString text, so values such as 1 and "1" fall
                    // into one node; a null property value throws here.
                    string group = Levels[i].CategoryPropertyInfo.GetValue(current, null).ToString();
                    childNode = null;
                    // Siblings are searched one by one, so finding a group costs time in
                    // proportion to the number of siblings.
                    foreach (TreeMapNode node in parentNode.Children)
                    {
                        if (node.Group == group)
                        {
                            childNode = node;
                            break;
                        }
                    }
                    if (childNode == null)
                    {
                        childNode = new TreeMapNode() { Level = Levels[i], Group = group, ParentNode = parentNode };
                        parentNode.Children.Add(childNode);
                    }
                    parentNode = childNode;
                }
                // Levels is non-empty here, because ProcessDataSource checks it, so childNode is
                // the leaf. Items sharing a leaf sum their values, and InputData keeps only the
                // last such item.
                childNode.InputData = current;
                childNode.Value += Convert.ToDouble(propertyInfo.GetValue(current, null));
            }

            // These passes run only after every item has been added, so they see the final leaf
            // sums.
            RootMapNode.ComputeActualValue();
            RootMapNode.SortNodes();
            RootMapNode.ComputeIndicesAndDepth(this);
        }
        #endregion

        #region Building the visual
        /// <summary>
        /// True while a BuildVisual is waiting on the dispatcher, so that several invalidations in
        /// one pass cause one redraw.
        /// </summary>
        bool isVisualUpdateQueued = false;
        internal void InvalidateTreeVisual()
        {
            // In the designer the visual is built at once, with no queuing.
            if (DesignMode.Active)
            {
                BuildVisual();
                return;
            }
            if (isVisualUpdateQueued)
            {
                return;
            }
            isVisualUpdateQueued = true;
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.BuildVisual();
            }));
        }

        internal void BuildVisual()
        {
            // The flag is cleared first, so an invalidation raised during this build queues a
            // fresh redraw instead of being dropped.
            isVisualUpdateQueued = false;
            if (RootMapNode == null)
            {
                return;
            }
            PrepareColors();
            // All three preconditions are needed: a built tree, the template's RootBorder, and a
            // recorded size. Otherwise nothing is drawn and the previous canvas stays.
            if (RootMapNode != null && RootBorder != null && !size.IsEmpty)
            {
                double left, top, width, height;
                left = Padding.Left;
                top = Padding.Top;
                // Border and padding are removed from the size while the origin is offset by
                // padding only. For 300 by 200 with border 1 and padding 5, the root rect is (5,
                // 5, 288, 188).
                width = size.Width - BorderThickness.Left - BorderThickness.Right - Padding.Left - Padding.Right;
                height = size.Height - BorderThickness.Top - BorderThickness.Bottom - Padding.Top - Padding.Bottom;
                RootMapNode.Rect = new Rect(left, top, width, height);

                RootMapNode.Dump(0);

                // A new canvas replaces the old one each time, so every redraw rebuilds all node
                // visuals from scratch.
                Canvas canvas = new Canvas();
                RootBorder.Child = canvas;
                RootMapNode.CreateVisual(canvas);
            }
        }

        /// <summary>
        /// Computes the needed colors, based on the current color theme and the alpha.
        /// </summary>
        private void PrepareColors()
        {
            // Without an effective palette the palette returned by Palette.GetPalette(null) is
            // used.
            Palette p = EffectivePalette;
            if (p == null)
            {
                p = Palette.GetPalette(null);
            }
            // One color is requested per first-level group; with four regions at the top level,
            // four colors are requested.
            PaletteColors = p.GetColors("Charting", "DataPoints", RootMapNode.Children.Count);
        }
        #endregion


    }
}
