// Part 005: NavBarItem, used by NavBar.cs, HeaderButton.cs and the NavBar event arguments, on the
// pattern of the part's other item controls. A top-level item is a group: its
// header expands it (IsSelected) and its children panel gets a height from the NavBar; a child
// item is a leaf that the NavBar can select.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// An item of a NavBar: a group (top level) or one of a group's items.
    /// </summary>
    [TemplatePart(Name = "Header", Type = typeof(HeaderButton))]
    [TemplatePart(Name = "ChildrenContainer", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "ItemsPresenter", Type = typeof(ItemsPresenter))]
    public class NavBarItem : BaseNavBarItem
    {
        private HeaderButton _header;
        private ItemsPresenter _itemsPresenter;
        private Control _scrollUpChevron;
        private Control _scrollDownChevron;

        /// <summary>
        /// The panel holding the children of a group; the NavBar sets its height.
        /// </summary>
        internal FrameworkElement childrenContainer;

        internal NavBarItemSourceTypes SourceType { get; set; }

        /// <summary>
        /// Initializes a new instance of the NavBarItem class.
        /// </summary>
        public NavBarItem()
        {
            DefaultStyleKey = typeof(NavBarItem);
        }

        #region Tree

        /// <summary>
        /// The NavBar or group that holds this item.
        /// </summary>
        public BaseNavBarItem ParentBaseItem
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as BaseNavBarItem; }
        }

        /// <summary>
        /// The NavBar this item belongs to, or null before it is placed.
        /// </summary>
        public NavBar ParentNavBar
        {
            get
            {
                BaseNavBarItem parent = ParentBaseItem;
                while (parent is NavBarItem)
                {
                    parent = ((NavBarItem)parent).ParentBaseItem;
                }
                return parent as NavBar;
            }
        }

        /// <summary>
        /// Top-level items are groups.
        /// </summary>
        public bool IsGroup
        {
            get { return ParentBaseItem is NavBar; }
        }

        #endregion

        #region Properties

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(NavBarItem), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NavBarItem), null);

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(NavBarItem), null);

        /// <summary>
        /// IconSource combined with the NavBar's BaseIconSource.
        /// </summary>
        public ImageSource EffectiveIconSource
        {
            get
            {
                NavBar navBar = ParentNavBar;
                return Tools.GetEffectiveIconSource(IconSource, navBar != null ? navBar.BaseIconSource : null);
            }
        }

        /// <summary>
        /// Style of the items of this group.
        /// </summary>
        public Style ItemStyle { get; set; }

        /// <summary>
        /// Style of this item's header.
        /// </summary>
        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }
        public static readonly DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(NavBarItem), new PropertyMetadata(new PropertyChangedCallback(OnHeaderStylePropertyChanged)));

        private static void OnHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBarItem item = (NavBarItem)d;
            if (item._header != null && e.NewValue != null)
            {
                item._header.Style = (Style)e.NewValue;
            }
        }

        /// <summary>
        /// Header style of the items of this group.
        /// </summary>
        public Style ItemHeaderStyle { get; set; }

        /// <summary>
        /// For a group: whether it is expanded. For an item: whether it is the NavBar's selected item.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NavBarItem), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBarItem item = (NavBarItem)d;
            item.OnIsSelectedChanged();
            item.OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// The client item as the SOA service sees it: built fresh on each read with no children
        /// and its parent group as a childless copy, so it serializes without cycles.
        /// </summary>
        public SoaNavBarItem SoaData
        {
            get
            {
                SoaNavBarItem soaData = new SoaNavBarItem();
                soaData.self = this;
                soaData.Id = (string)GetValue(NameProperty);
                soaData.Text = Text;
                soaData.IsSelected = IsSelected;
                soaData.IsDisabled = !IsEnabled;
                soaData.SoaServiceUrl = SoaServiceUrl;
                soaData.Tag = Tag;
                BaseNavBarItem parent = ParentBaseItem;
                if (parent != null)
                {
                    soaData.Index = parent.NavBarItems.IndexOf(this);
                }
                if (parent is NavBarItem)
                {
                    soaData.ParentGroup = ((NavBarItem)parent).SoaData;
                }
                NavBar navBar = ParentNavBar;
                if (navBar != null)
                {
                    soaData.ParentNavBar = navBar.SoaData;
                }
                return soaData;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("SoaData", "Parameter cannot be set to NULL");
                }
                value.self = this;
                if (!string.IsNullOrEmpty(value.Id))
                {
                    SetValue(NameProperty, value.Id);
                }
                Text = value.Text;
                Header = value.Text;
                if (!string.IsNullOrEmpty(value.IconSource))
                {
                    IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(value.IconSource, UriKind.RelativeOrAbsolute));
                }
                IsEnabled = !value.IsDisabled;
                SoaServiceUrl = value.SoaServiceUrl;
                Tag = value.Tag;
                SourceType = NavBarItemSourceTypes.SOAUI;
                IsSelected = value.IsSelected;
            }
        }

        #endregion

        #region Sizes

        /// <summary>
        /// Height of the header: the NavBar's header height for this kind of item when set, else
        /// the header's own.
        /// </summary>
        public double HeaderHeight
        {
            get
            {
                double height = NavBarHeaderHeight;
                if (height > 0)
                {
                    return height;
                }
                return _header != null ? _header.ActualHeight : 0;
            }
        }

        private double NavBarHeaderHeight
        {
            get
            {
                NavBar navBar = ParentNavBar;
                if (navBar == null) return 0;
                return IsGroup ? navBar.GroupItemHeaderHeight : navBar.ItemHeaderHeight;
            }
        }

        /// <summary>
        /// The height the children panel needs to show every item.
        /// </summary>
        internal double itemsDesiredHeight
        {
            get
            {
                if (_itemsPresenter == null) return 0;
                _itemsPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return _itemsPresenter.DesiredSize.Height;
            }
        }

        /// <summary>
        /// Grows or shrinks the open children panel by delta, never below 0.
        /// </summary>
        internal void manualResize(double delta)
        {
            if (childrenContainer == null) return;
            double height = double.IsNaN(childrenContainer.Height) ? childrenContainer.ActualHeight : childrenContainer.Height;
            childrenContainer.Height = Math.Max(0, height + delta);
        }

        internal void OnHeaderHeightChanged()
        {
            if (_header != null && NavBarHeaderHeight > 0)
            {
                _header.Height = NavBarHeaderHeight;
            }
            UpdateChildrenHeight();
        }

        /// <summary>
        /// An open group takes the height the NavBar gives it; a closed one none.
        /// </summary>
        private void UpdateChildrenHeight()
        {
            NavBar navBar = ParentNavBar;
            if (childrenContainer == null || navBar == null || !IsGroup) return;
            if (IsSelected)
            {
                childrenContainer.Visibility = Visibility.Visible;
                childrenContainer.Height = navBar.GetPanelHeight(this);
            }
            else
            {
                childrenContainer.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region NavBar settings pushed to the items

        internal void OnTextImageRelationChanged()
        {
            NavBar navBar = ParentNavBar;
            if (navBar != null)
            {
                VisualStateManager.GoToState(this, navBar.TextImageRelation.ToString(), false);
            }
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnTextImageRelationChanged();
            }
        }

        internal void OnHeaderHorizontalAlignmentChanged()
        {
            NavBar navBar = ParentNavBar;
            if (_header != null && navBar != null)
            {
                _header.HorizontalContentAlignment = IsGroup ? navBar.GroupItemHeaderHorizontalAlignment : navBar.ItemHeaderHorizontalAlignment;
            }
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnHeaderHorizontalAlignmentChanged();
            }
        }

        internal void OnScrollUpChevronStyleChanged()
        {
            NavBar navBar = ParentNavBar;
            if (_scrollUpChevron != null && navBar != null && navBar.ScrollUpChevronStyle != null)
            {
                _scrollUpChevron.Style = navBar.ScrollUpChevronStyle;
            }
        }

        internal void OnScrollDownChevronStyleChanged()
        {
            NavBar navBar = ParentNavBar;
            if (_scrollDownChevron != null && navBar != null && navBar.ScrollDownChevronStyle != null)
            {
                _scrollDownChevron.Style = navBar.ScrollDownChevronStyle;
            }
        }

        #endregion

        #region Expand and select

        /// <summary>
        /// A click on the header toggles a group and selects an item, after the NavBar's
        /// cancelable Before... events.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            // The header flips its own check state; the item's IsSelected decides it.
            _header.IsChecked = IsSelected;
            NavBar navBar = ParentNavBar;
            if (navBar == null) return;

            NavBarItemCancelEventArgs args = new NavBarItemCancelEventArgs(this);
            if (IsGroup)
            {
                if (IsSelected) navBar.OnBeforeGroupCollapse(args); else navBar.OnBeforeGroupExpand(args);
                if (!args.Cancel) IsSelected = !IsSelected;
            }
            else if (!IsSelected)
            {
                navBar.OnBeforeItemSelect(args);
                if (!args.Cancel)
                {
                    if (navBar.SelectedNavBarItem != null)
                    {
                        NavBarItemCancelEventArgs unselectArgs = new NavBarItemCancelEventArgs(navBar.SelectedNavBarItem);
                        navBar.OnBeforeItemUnselect(unselectArgs);
                        if (unselectArgs.Cancel) return;
                    }
                    navBar.SelectedNavBarItem = this;
                }
            }
        }

        private void OnIsSelectedChanged()
        {
            if (_header != null)
            {
                _header.IsChecked = IsSelected;
            }
            NavBar navBar = ParentNavBar;
            if (navBar == null) return;

            if (!IsGroup)
            {
                if (IsSelected) navBar.OnItemSelected(new NavBarItemEventArgs(this));
                else navBar.OnItemUnselected(new NavBarItemEventArgs(this));
                return;
            }

            if (IsSelected)
            {
                if (navBar.ExpandSingleGroup)
                {
                    foreach (NavBarItem group in navBar.NavBarItems)
                    {
                        if (group != this) group.IsSelected = false;
                    }
                }
                navBar.selectedGroup = this;
                if (IsLoadOnDemandEnabled && !IsLoadOnDemandCompleted)
                {
                    navBar.OnLoadOnDemand(new NavBarItemCancelLoadOnDemandEventArgs(this));
                }
            }
            else if (navBar.selectedGroup == this)
            {
                navBar.selectedGroup = null;
            }

            // Every open group shares the space again.
            foreach (NavBarItem group in navBar.NavBarItems)
            {
                group.UpdateChildrenHeight();
            }

            if (IsSelected) navBar.OnGroupExpanded(new NavBarItemEventArgs(this));
            else navBar.OnGroupCollapsed(new NavBarItemEventArgs(this));
        }

        #endregion

        #region Overrides

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            NavBarItem child = element as NavBarItem;
            if (child != null)
            {
                if (child.Style == null && ItemStyle != null)
                {
                    child.Style = ItemStyle;
                }
                if (ItemHeaderStyle != null)
                {
                    child.HeaderStyle = ItemHeaderStyle;
                }
                if (item != element)
                {
                    if (ItemsSource == null) child.Header = item;
                    else child.DataContext = item;
                }
            }
        }

        /// <summary>
        /// Header is a required template part; ChildrenContainer and ItemsPresenter are needed for
        /// a group, the chevrons are optional.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_header != null)
            {
                _header.Click -= Header_Click;
            }
            _header = GetTemplateChild("Header") as HeaderButton;
            if (_header == null)
            {
                throw new MissingTemplateException("NavBarItem.Header");
            }
            _header.Click += Header_Click;
            if (HeaderStyle != null)
            {
                _header.Style = HeaderStyle;
            }
            _header.IsChecked = IsSelected;
            childrenContainer = GetTemplateChild("ChildrenContainer") as FrameworkElement;
            _itemsPresenter = GetTemplateChild("ItemsPresenter") as ItemsPresenter;
            _scrollUpChevron = GetTemplateChild("ScrollUpChevron") as Control;
            _scrollDownChevron = GetTemplateChild("ScrollDownChevron") as Control;

            OnHeaderHeightChanged();
            OnTextImageRelationChanged();
            OnHeaderHorizontalAlignmentChanged();
            OnScrollUpChevronStyleChanged();
            OnScrollDownChevronStyleChanged();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            NavBar navBar = ParentNavBar;
            if (navBar != null) navBar.OnItemMouseEnter(new NavBarItemMouseEventArgs(this, e));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            NavBar navBar = ParentNavBar;
            if (navBar != null) navBar.OnItemMouseLeave(new NavBarItemMouseEventArgs(this, e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            NavBar navBar = ParentNavBar;
            if (navBar != null) navBar.OnItemMouseMove(new NavBarItemMouseEventArgs(this, e));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            NavBar navBar = ParentNavBar;
            if (navBar != null) navBar.OnItemMouseLeftButtonDown(new NavBarItemMouseEventArgs(this, e));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            NavBar navBar = ParentNavBar;
            if (navBar != null) navBar.OnItemMouseLeftButtonUp(new NavBarItemMouseEventArgs(this, e));
        }

        #endregion
    }

    /// <summary>
    /// The key of the default style of a NavBarItem's header (HeaderButton).
    /// </summary>
    public class NavBarItemHeader
    {
    }
}
