// Part 005: BreadCrumb, the twin of Menu.cs (BreadCrumbItem is MenuItem's twin), with only
// the members that BreadCrumbItem, BreadcrumbLayout and BreadCrumbCommandEventArgs use. The bar
// shows the path from RootItem to the current item; each crumb drops down the children of its item.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using ComponentArt.Silverlight.UI.Utils;
using Visual = ComponentArt.Silverlight.UI.Utils.Visual;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    ///   Represents a breadcrumb bar: the path from the root item to the current item, each crumb
    ///   dropping down the children of its item.
    /// </summary>
    [TemplatePart(Name = BreadCrumb.Part_LayoutRoot, Type = typeof(Panel))]
    [TemplatePart(Name = BreadCrumb.Part_ItemsRoot, Type = typeof(ItemsPresenter))]
    [TemplatePart(Name = BreadCrumb.Part_Border, Type = typeof(Border))]
    public class BreadCrumb : ItemsControl, INotifyPropertyChanged, IControl, IDisposable
    {
        /// <summary>
        /// These are the names the template elements must carry. OnApplyTemplate looks up the
        /// layout root and the border by these strings, and a missing element leaves the matching
        /// field null.
        /// </summary>
        internal const string Part_LayoutRoot = "LayoutRoot";
        internal const string Part_ItemsRoot = "BreadCrumbItemsRoot";
        internal const string Part_Border = "BreadCrumbBorder";

        /// <summary>
        /// Filled from the template in OnApplyTemplate and null before it runs. The border is where
        /// the license warning is shown.
        /// </summary>
        internal Panel _layoutRoot = null;
        internal Border _breadcrumbBorder = null;

        /// <summary>
        /// Holds the last mouse report from ChildHasMouse, which CheckChildHasMouse reads when the
        /// countdown ends. The crumb is updated only on true reports, so it keeps the last crumb
        /// the mouse was over.
        /// </summary>
        internal bool _childHasMouse = false;
        internal BreadCrumbItem _currentChildWithMouse = null;
        /// <summary>
        /// One timer serves the whole bar. It is made in the constructor without an interval, and
        /// ChildHasMouse sets Interval before each Start.
        /// </summary>
        internal DispatcherTimer _closeDelayTimer = null;

        /// <summary>
        /// True while a drop-down opened by a click is showing (ExpandOnClick mode).
        /// </summary>
        internal bool _isExpanded = false;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        internal virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a handler removed between the null check
            // and the call cannot cause a null dereference.
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public delegate void BeforeItemHideEventHandler(object sender, BreadCrumbCancelEventArgs bcea);
        public event BeforeItemHideEventHandler BeforeItemHide;
        /// <summary>
        /// Hands the caller's args object to the handlers as is, so whatever a handler sets on it
        /// is visible to the caller afterwards.
        /// </summary>
        internal virtual void OnBeforeItemHide(BreadCrumbCancelEventArgs bcea)
        {
            BeforeItemHideEventHandler h = this.BeforeItemHide;
            if (h != null)
            {
                h(this, bcea);
            }
        }

        public delegate void ItemHideEventHandler(object sender, BreadCrumbCommandEventArgs bce);
        public event ItemHideEventHandler ItemHide;
        /// <summary>
        /// Wraps the item with the command string "hide"; the show, click, enter and leave raisers
        /// below do the same with their own strings.
        /// </summary>
        internal virtual void OnItemHide(BreadCrumbItem bi)
        {
            ItemHideEventHandler h = this.ItemHide;
            if (h != null)
            {
                h(this, new BreadCrumbCommandEventArgs(bi, "hide"));
            }
        }

        public delegate void BeforeItemShowEventHandler(object sender, BreadCrumbCancelEventArgs bcea);
        public event BeforeItemShowEventHandler BeforeItemShow;
        internal virtual void OnBeforeItemShow(BreadCrumbCancelEventArgs bcea)
        {
            BeforeItemShowEventHandler h = this.BeforeItemShow;
            if (h != null)
            {
                h(this, bcea);
            }
        }

        public delegate void ItemShowEventHandler(object sender, BreadCrumbCommandEventArgs bce);
        public event ItemShowEventHandler ItemShow;
        internal virtual void OnItemShow(BreadCrumbItem bi)
        {
            ItemShowEventHandler h = this.ItemShow;
            if (h != null)
            {
                h(this, new BreadCrumbCommandEventArgs(bi, "show"));
            }
        }

        public delegate void BreadCrumbClickEventHandler(object sender, BreadCrumbCommandEventArgs bce);
        public event BreadCrumbClickEventHandler BreadCrumbClick;
        /// <summary>
        /// Raised by both click handlers before any rebuild. The args carry the clicked crumb or
        /// drop-down entry, which is a clone rather than the root-tree item.
        /// </summary>
        internal virtual void OnItemClick(BreadCrumbItem bi)
        {
            BreadCrumbClickEventHandler h = this.BreadCrumbClick;
            if (h != null)
            {
                h(this, new BreadCrumbCommandEventArgs(bi, "click"));
            }
        }

        public delegate void ItemMouseEnterEventHandler(object sender, BreadCrumbCommandEventArgs bce);
        public event ItemMouseEnterEventHandler ItemMouseEnter;
        internal virtual void OnItemMouseEnter(BreadCrumbItem bi)
        {
            ItemMouseEnterEventHandler h = this.ItemMouseEnter;
            // A null item raises nothing, as in OnItemMouseLeave.
            if (bi != null && h != null)
            {
                h(this, new BreadCrumbCommandEventArgs(bi, "enter"));
            }
        }

        public delegate void ItemMouseLeaveEventHandler(object sender, BreadCrumbCommandEventArgs bce);
        public event ItemMouseLeaveEventHandler ItemMouseLeave;
        internal virtual void OnItemMouseLeave(BreadCrumbItem bi)
        {
            ItemMouseLeaveEventHandler h = this.ItemMouseLeave;
            if (bi != null && h != null)
            {
                h(this, new BreadCrumbCommandEventArgs(bi, "leave"));
            }
        }

        #endregion

        #region Constructor

        public BreadCrumb()
            : base()
        {
            // DefaultStyleKey points at this type, so the theme's BreadCrumb style supplies the
            // template.
            this.DefaultStyleKey = typeof(BreadCrumb);
            UseLayoutRounding = true;

            // The values set below replace the registered defaults; for example, CollapseDelay is
            // registered with 0 but starts at 350. Each set also runs the change callback, before
            // anyone can have subscribed.
            ExpandSlide = BreadCrumbExpandSlideMode.Decelerate;
            ExpandTransition = BreadCrumbExpandTransitionMode.Fade;
            ExpandDuration = 200;
            ExpandDelay = 150;

            CollapseSlide = BreadCrumbCollapseSlideMode.Accelerate;
            CollapseTransition = BreadCrumbCollapseTransitionMode.Fade;
            CollapseDuration = 100;
            CollapseDelay = 350;

            ShadowBrush = new SolidColorBrush(Visual.GetColorFromHexString("19000000"));
            ShadowEnabled = true;
            ShadowOffsetVertical = 2;
            ShadowOffsetHorizontal = 2;
            ShadowThickness = new Thickness(0);

            _closeDelayTimer = new DispatcherTimer();
        }

        public void Dispose()
        {
            // Disposes each item, empties Items and unsubscribes from the shared MouseRootClick
            // instance. Removing with a new delegate works because delegates compare by target and
            // method. Without the removal, the singleton keeps this bar reachable and keeps
            // calling Root_LeftButtonDown.
            try
            {
                foreach (BreadCrumbItem item in Items)
                {
                    item.Dispose();
                }
                Items.Clear();
                MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the license warning on the border part, which is null until the template is
        /// applied.
        /// </summary>
        void IControl.TreatAsUnlicensed()
        {
            Licensing.ShowWarning(_breadcrumbBorder);
        }

        #endregion

        #region Path

        /// <summary>
        /// The tree the bar navigates. When it is not set, the first item given in Items becomes
        /// the root when the template is applied.
        /// </summary>
        public BreadCrumbItem RootItem
        {
            get { return (BreadCrumbItem)GetValue(RootItemProperty); }
            set { SetValue(RootItemProperty, value); }
        }
        /// <summary>
        /// Registered with only a change callback, so the default is null.
        /// </summary>
        public static readonly DependencyProperty RootItemProperty =
            DependencyProperty.Register("RootItem", typeof(BreadCrumbItem), typeof(BreadCrumb), new PropertyMetadata(OnRootItemPropertyChanged));

        /// <summary>
        /// Every assignment rebuilds the bar with the new root as the current item, so the bar
        /// shows a single crumb whose drop-down lists the root's children. Null empties the bar.
        /// </summary>
        private static void OnRootItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumb bc = (BreadCrumb)d;
            bc.ShowPath((BreadCrumbItem)e.NewValue);
            bc.OnPropertyChanged("RootItem");
        }

        /// <summary>
        /// The item of the root tree whose path the bar shows.
        /// </summary>
        public BreadCrumbItem CurrentItem { get; private set; }

        /// <summary>
        /// Depth-first search of the root tree for the item with the given hash; null if none.
        /// </summary>
        internal BreadCrumbItem SearchRootTree(int itemHash, ItemCollection items)
        {
            // Searches in preorder: an item is checked before its children, and the first match
            // wins if hashes repeat. Entries that are not BreadCrumbItems are skipped along with
            // everything under them. Only the items passed in and their descendants are searched,
            // not their owner.
            foreach (object o in items)
            {
                BreadCrumbItem item = o as BreadCrumbItem;
                if (item == null) continue;
                if (item.ItemHash == itemHash) return item;
                BreadCrumbItem found = SearchRootTree(itemHash, item.Items);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The root-tree item a crumb or drop-down entry stands for.
        /// </summary>
        private BreadCrumbItem FindInRootTree(BreadCrumbItem shown)
        {
            // Crumbs are clones, so they are matched back by ItemHash, which CloneItem copies. The
            // root is checked on its own because SearchRootTree looks only below it. With no
            // RootItem, nothing is found.
            if (RootItem == null) return null;
            if (shown.ItemHash == RootItem.ItemHash) return RootItem;
            return SearchRootTree(shown.ItemHash, RootItem.Items);
        }

        /// <summary>
        /// Rebuilds the bar as one crumb per item on the path from the root to the given item.
        /// </summary>
        internal void ShowPath(BreadCrumbItem item)
        {
            // ClearEverything searches Items for an open crumb, so it has to run before
            // Items.Clear or it would find none.
            ClearEverything();
            Items.Clear();
            CurrentItem = item;
            // A null item leaves the bar empty with CurrentItem null.
            if (item == null) return;

            List<BreadCrumbItem> path = new List<BreadCrumbItem>();
            // Walks up through Parent, inserting at the front so the list runs root first. For R >
            // A > B, ShowPath(B) builds [B], then [A, B], then [R, A, B], and stops at RootItem.
            // An item outside the root tree walks up to its topmost BreadCrumbItem ancestor
            // instead.
            for (BreadCrumbItem i = item; i != null; i = i.Parent as BreadCrumbItem)
            {
                path.Insert(0, i);
                // Breaking after the insert keeps RootItem itself as the first crumb.
                if (i == RootItem) break;
            }
            foreach (BreadCrumbItem node in path)
            {
                BreadCrumbItem crumb = CloneItem(node, this);
                // Each crumb gets clones of its node's direct children only, as its drop-down
                // entries. Grandchildren are not copied, and entries that are not BreadCrumbItems
                // are left out.
                foreach (object child in node.Items)
                {
                    if (child is BreadCrumbItem)
                    {
                        crumb.Items.Add(CloneItem((BreadCrumbItem)child, crumb));
                    }
                }
                Items.Add(crumb);
            }
        }

        private static BreadCrumbItem CloneItem(BreadCrumbItem source, DependencyObject parent)
        {
            // Copies only the fields listed; children, style and other settings are not copied.
            // The copied ItemHash is what FindInRootTree uses to map the clone back to its
            // root-tree item.
            BreadCrumbItem clone = new BreadCrumbItem();
            clone.isClone = true;
            // The parent is the bar for a crumb and the owning crumb for a drop-down entry.
            clone._parentContainer = parent;
            clone.ItemHash = source.ItemHash;
            clone.Text = source.Text;
            clone.Id = source.Id;
            clone.IconSource = source.IconSource;
            clone.Enabled = source.Enabled;
            clone.Tag = source.Tag;
            return clone;
        }

        /// <summary>
        /// A click on the drop part of a crumb: the other crumbs close.
        /// </summary>
        internal void HandleTopItemClick(BreadCrumbItem bi)
        {
            // Collapses every other crumb at once, so only bi's drop-down can stay open.
            ClearChildrenExcept(bi);
        }

        /// <summary>
        /// A click on an entry of a drop-down goes to that item.
        /// </summary>
        internal void HandleSubItemClick(BreadCrumbItem bi)
        {
            OnItemClick(bi);
            // When no root-tree item matches, only the click event is raised.
            BreadCrumbItem target = FindInRootTree(bi);
            if (target != null)
            {
                // ShowPath clears Items, which holds the clicked clone. Queuing the rebuild on the
                // dispatcher makes it run after the current call returns.
                Dispatcher.BeginInvoke(new Action(() => ShowPath(target)));
            }
        }

        /// <summary>
        /// A click on the label of a crumb goes back to that item.
        /// </summary>
        internal void HandleTopItemLabelClick(BreadCrumbItem bi)
        {
            // Raised even when the label belongs to the current crumb.
            OnItemClick(bi);
            BreadCrumbItem target = FindInRootTree(bi);
            // Clicking the last crumb's label changes nothing. For R > A > B, clicking B finds
            // CurrentItem and skips the rebuild, while clicking A rebuilds the bar as R, A.
            if (target != null && target != CurrentItem)
            {
                Dispatcher.BeginInvoke(new Action(() => ShowPath(target)));
            }
        }

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The casts give null when a part is absent, and an element of the wrong type throws.
            _layoutRoot = (Panel)this.GetTemplateChild(Part_LayoutRoot);
            _breadcrumbBorder = (Border)this.GetTemplateChild(Part_Border);

            // Items given in XAML hold the tree: the first becomes the root.
            if (RootItem == null && Items.Count > 0 && Items[0] is BreadCrumbItem && !((BreadCrumbItem)Items[0]).isClone)
            {
                // The isClone test keeps a reapplied template from taking a crumb built by
                // ShowPath as a new root.
                BreadCrumbItem root = (BreadCrumbItem)Items[0];
                // Clearing also drops every given item after the first. Setting RootItem then
                // fills Items again through ShowPath.
                Items.Clear();
                RootItem = root;
            }

            MouseRootClick.Instance.startListening();
            // Removing before adding leaves exactly one subscription, even when the template is
            // applied more than once.
            MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
            MouseRootClick.Instance.RootClick += new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
            Licensing.VerifyLicense(this);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            BreadCrumbItem tempItem = item as BreadCrumbItem;
            // Crumbs are their own containers, so the style lands on the crumb itself, and only
            // when it has no style yet. Since ShowPath makes fresh clones, each rebuild picks up
            // the current ItemStyle. Drop-down entries are not in the bar's Items, so they are not
            // prepared here.
            if (tempItem != null && tempItem.Style == null)
            {
                tempItem.Style = ItemStyle;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // BreadCrumbItems are used directly, so no wrapper container is generated for them.
            return (item is BreadCrumbItem);
        }

        #endregion

        #region Opening and closing

        /// <summary>
        /// Clicks outside the bar close every drop-down.
        /// </summary>
        internal virtual void Root_LeftButtonDown(object sender, RootClickEventArgs e)
        {
            // A click whose hit list includes the bar is left to the crumbs. Any other click
            // resets both flags and collapses the deepest open item.
            if (e.objectsUnderPoint.Contains(this))
            {
                return;
            }
            _childHasMouse = false;
            _isExpanded = false;
            this.ClearEverything();
        }

        /// <summary>
        /// Depth-first search for the deepest opened item, as Menu.GetLowestOpenedItem.
        /// </summary>
        internal BreadCrumbItem GetLowestOpenedItem(ItemCollection ic)
        {
            BreadCrumbItem retVal = null;
            // Scans the whole level and descends into each opened item, so a later opened sibling
            // overrides an earlier one. With X and Y open and Y's child Z open, retVal goes X, Y,
            // Z, and Z is returned. Returns null when nothing at or below this level is opened.
            for (int i = 0; i < ic.Count; i++)
            {
                BreadCrumbItem item = ic[i] as BreadCrumbItem;
                if (item != null && item.IsOpened)
                {
                    retVal = item;
                    BreadCrumbItem deeper = GetLowestOpenedItem(item.Items);
                    if (deeper != null)
                    {
                        retVal = deeper;
                    }
                }
            }
            return retVal;
        }

        internal virtual void ClearEverything()
        {
            // Only the single deepest open item gets Self_Collapse; how far the collapse spreads
            // upward is left to BreadCrumbItem.
            BreadCrumbItem tempItem = GetLowestOpenedItem(this.Items);
            if (tempItem != null)
            {
                tempItem.Self_Collapse();
            }
        }

        /// <summary>
        /// Collapses every crumb except bi at once; null excludes none.
        /// </summary>
        internal void ClearChildrenExcept(BreadCrumbItem bi)
        {
            // Each other crumb collapses through its deepest open entry, or through itself when
            // none of its entries is open, using the immediate Self_Collapse_Now.
            for (int i = this.Items.Count - 1; i > -1; i--)
            {
                BreadCrumbItem item = this.Items[i] as BreadCrumbItem;
                if (item != null && item != bi)
                {
                    BreadCrumbItem lowest = GetLowestOpenedItem(item.Items);
                    (lowest ?? item).Self_Collapse_Now();
                }
            }
        }

        /// <summary>
        /// As Menu.ChildHasMouse: every report restarts the collapse countdown, and a close happens
        /// only if the last report stays "no mouse" for CollapseDelay milliseconds (hover mode).
        /// </summary>
        internal void ChildHasMouse(BreadCrumbItem c, bool tf)
        {
            // Stopping and detaching first makes every report cancel the pending countdown, and
            // keeps Tick from ever holding two subscriptions.
            _closeDelayTimer.Stop();
            _closeDelayTimer.Tick -= new EventHandler(this.CheckChildHasMouse);
            _childHasMouse = tf;

            if (_childHasMouse)
            {
                _currentChildWithMouse = c;
            }

            // Click mode and separators start no new countdown, so a report from either one just
            // cancels any pending close. With CollapseDelay 350, a false report at 0 ms, a true
            // one at 200 and a false one at 300 restart the timer each time, so the bar closes at
            // 650 unless another report comes first.
            if (!ExpandOnClick && !c.IsSeparator)
            {
                // CollapseDelay is read at each report, so a change applies to the next countdown.
                _closeDelayTimer.Interval = TimeSpan.FromMilliseconds(CollapseDelay);
                _closeDelayTimer.Tick += new EventHandler(this.CheckChildHasMouse);
                _closeDelayTimer.Start();
            }
        }

        internal void CheckChildHasMouse(object sender, EventArgs args)
        {
            // Detaching and stopping makes the timer fire once per countdown. A true last report
            // leaves everything open.
            _closeDelayTimer.Tick -= new EventHandler(this.CheckChildHasMouse);
            _closeDelayTimer.Stop();

            if (!_childHasMouse)
            {
                this.ClearEverything();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is the shared change callback; it raises PropertyChanged with the property's
        /// registered name.
        /// </summary>
        private static void OnBreadCrumbPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BreadCrumb)d).OnPropertyChanged(e.Property.Name);
        }

        private static void OnExpandOnClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumb bc = (BreadCrumb)d;
            // Switching modes clears the click-open flag and collapses every crumb at once, so
            // nothing opened under the old mode stays open.
            bc._isExpanded = false;
            bc.ClearChildrenExcept(null);
            bc.OnPropertyChanged("ExpandOnClick");
        }

        public Uri BaseIconSource
        {
            get { return (Uri)GetValue(BaseIconSourceProperty); }
            set { SetValue(BaseIconSourceProperty, value); }
        }
        public static readonly DependencyProperty BaseIconSourceProperty =
            DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(BreadCrumb), new PropertyMetadata(OnBreadCrumbPropertyChanged));

        /// <summary>
        /// The number of milliseconds that hover-mode drop-downs stay open after the last no-mouse
        /// report.
        /// </summary>
        public int CollapseDelay
        {
            get { return (int)GetValue(CollapseDelayProperty); }
            set { SetValue(CollapseDelayProperty, value); }
        }
        public static readonly DependencyProperty CollapseDelayProperty =
            DependencyProperty.Register("CollapseDelay", typeof(int), typeof(BreadCrumb), new PropertyMetadata(0, OnBreadCrumbPropertyChanged));

        public int CollapseDuration
        {
            get { return (int)GetValue(CollapseDurationProperty); }
            set { SetValue(CollapseDurationProperty, value); }
        }
        public static readonly DependencyProperty CollapseDurationProperty =
            DependencyProperty.Register("CollapseDuration", typeof(int), typeof(BreadCrumb), new PropertyMetadata(0, OnBreadCrumbPropertyChanged));

        public BreadCrumbCollapseSlideMode CollapseSlide
        {
            get { return (BreadCrumbCollapseSlideMode)GetValue(CollapseSlideProperty); }
            set { SetValue(CollapseSlideProperty, value); }
        }
        public static readonly DependencyProperty CollapseSlideProperty =
            DependencyProperty.Register("CollapseSlide", typeof(BreadCrumbCollapseSlideMode), typeof(BreadCrumb), new PropertyMetadata(BreadCrumbCollapseSlideMode.None, OnBreadCrumbPropertyChanged));

        public BreadCrumbCollapseTransitionMode CollapseTransition
        {
            get { return (BreadCrumbCollapseTransitionMode)GetValue(CollapseTransitionProperty); }
            set { SetValue(CollapseTransitionProperty, value); }
        }
        public static readonly DependencyProperty CollapseTransitionProperty =
            DependencyProperty.Register("CollapseTransition", typeof(BreadCrumbCollapseTransitionMode), typeof(BreadCrumb), new PropertyMetadata(BreadCrumbCollapseTransitionMode.None, OnBreadCrumbPropertyChanged));

        /// <summary>
        /// Lets a drop-down that does not fit below its crumb shrink and scroll.
        /// </summary>
        public bool EnableScrolling
        {
            get { return (bool)GetValue(EnableScrollingProperty); }
            set { SetValue(EnableScrollingProperty, value); }
        }
        public static readonly DependencyProperty EnableScrollingProperty =
            DependencyProperty.Register("EnableScrolling", typeof(bool), typeof(BreadCrumb), new PropertyMetadata(false, OnBreadCrumbPropertyChanged));

        /// <summary>
        /// The constructor sets this to 150 and ExpandDuration to 200, replacing the registered 0.
        /// </summary>
        public int ExpandDelay
        {
            get { return (int)GetValue(ExpandDelayProperty); }
            set { SetValue(ExpandDelayProperty, value); }
        }
        public static readonly DependencyProperty ExpandDelayProperty =
            DependencyProperty.Register("ExpandDelay", typeof(int), typeof(BreadCrumb), new PropertyMetadata(0, OnBreadCrumbPropertyChanged));

        public int ExpandDuration
        {
            get { return (int)GetValue(ExpandDurationProperty); }
            set { SetValue(ExpandDurationProperty, value); }
        }
        public static readonly DependencyProperty ExpandDurationProperty =
            DependencyProperty.Register("ExpandDuration", typeof(int), typeof(BreadCrumb), new PropertyMetadata(0, OnBreadCrumbPropertyChanged));

        /// <summary>
        /// Drop-downs open on click instead of on hover.
        /// </summary>
        public bool ExpandOnClick
        {
            get { return (bool)GetValue(ExpandOnClickProperty); }
            set { SetValue(ExpandOnClickProperty, value); }
        }
        /// <summary>
        /// Changes go through OnExpandOnClickPropertyChanged rather than the shared callback.
        /// </summary>
        public static readonly DependencyProperty ExpandOnClickProperty =
            DependencyProperty.Register("ExpandOnClick", typeof(bool), typeof(BreadCrumb), new PropertyMetadata(false, OnExpandOnClickPropertyChanged));

        public BreadCrumbExpandSlideMode ExpandSlide
        {
            get { return (BreadCrumbExpandSlideMode)GetValue(ExpandSlideProperty); }
            set { SetValue(ExpandSlideProperty, value); }
        }
        public static readonly DependencyProperty ExpandSlideProperty =
            DependencyProperty.Register("ExpandSlide", typeof(BreadCrumbExpandSlideMode), typeof(BreadCrumb), new PropertyMetadata(BreadCrumbExpandSlideMode.None, OnBreadCrumbPropertyChanged));

        public BreadCrumbExpandTransitionMode ExpandTransition
        {
            get { return (BreadCrumbExpandTransitionMode)GetValue(ExpandTransitionProperty); }
            set { SetValue(ExpandTransitionProperty, value); }
        }
        public static readonly DependencyProperty ExpandTransitionProperty =
            DependencyProperty.Register("ExpandTransition", typeof(BreadCrumbExpandTransitionMode), typeof(BreadCrumb), new PropertyMetadata(BreadCrumbExpandTransitionMode.None, OnBreadCrumbPropertyChanged));

        /// <summary>
        /// Applied only to top-level crumbs that have no Style of their own. Its default is null,
        /// which leaves them unstyled here.
        /// </summary>
        public Style ItemStyle
        {
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }
        public static readonly DependencyProperty ItemStyleProperty =
            DependencyProperty.Register("ItemStyle", typeof(Style), typeof(BreadCrumb), new PropertyMetadata(OnBreadCrumbPropertyChanged));

        /// <summary>
        /// Horizontal offset of a drop-down from its crumb's text.
        /// </summary>
        public double PopupHorizontalOffset
        {
            get { return (double)GetValue(PopupHorizontalOffsetProperty); }
            set { SetValue(PopupHorizontalOffsetProperty, value); }
        }
        public static readonly DependencyProperty PopupHorizontalOffsetProperty =
            DependencyProperty.Register("PopupHorizontalOffset", typeof(double), typeof(BreadCrumb), new PropertyMetadata(0.0, OnBreadCrumbPropertyChanged));

        public Brush ShadowBrush
        {
            get { return (Brush)GetValue(ShadowBrushProperty); }
            set { SetValue(ShadowBrushProperty, value); }
        }
        public static readonly DependencyProperty ShadowBrushProperty =
            DependencyProperty.Register("ShadowBrush", typeof(Brush), typeof(BreadCrumb), new PropertyMetadata(OnBreadCrumbPropertyChanged));

        public bool ShadowEnabled
        {
            get { return (bool)GetValue(ShadowEnabledProperty); }
            set { SetValue(ShadowEnabledProperty, value); }
        }
        /// <summary>
        /// Registered with a default of false, but the constructor turns it on.
        /// </summary>
        public static readonly DependencyProperty ShadowEnabledProperty =
            DependencyProperty.Register("ShadowEnabled", typeof(bool), typeof(BreadCrumb), new PropertyMetadata(false, OnBreadCrumbPropertyChanged));

        public double ShadowOffsetHorizontal
        {
            get { return (double)GetValue(ShadowOffsetHorizontalProperty); }
            set { SetValue(ShadowOffsetHorizontalProperty, value); }
        }
        public static readonly DependencyProperty ShadowOffsetHorizontalProperty =
            DependencyProperty.Register("ShadowOffsetHorizontal", typeof(double), typeof(BreadCrumb), new PropertyMetadata(0.0, OnBreadCrumbPropertyChanged));

        public double ShadowOffsetVertical
        {
            get { return (double)GetValue(ShadowOffsetVerticalProperty); }
            set { SetValue(ShadowOffsetVerticalProperty, value); }
        }
        public static readonly DependencyProperty ShadowOffsetVerticalProperty =
            DependencyProperty.Register("ShadowOffsetVertical", typeof(double), typeof(BreadCrumb), new PropertyMetadata(0.0, OnBreadCrumbPropertyChanged));

        internal Thickness ShadowThickness
        {
            get { return (Thickness)GetValue(ShadowThicknessProperty); }
            set { SetValue(ShadowThicknessProperty, value); }
        }
        internal static readonly DependencyProperty ShadowThicknessProperty =
            DependencyProperty.Register("ShadowThickness", typeof(Thickness), typeof(BreadCrumb), new PropertyMetadata(OnBreadCrumbPropertyChanged));

        public bool UseHandCursor
        {
            get { return (bool)GetValue(UseHandCursorProperty); }
            set { SetValue(UseHandCursorProperty, value); }
        }
        public static readonly DependencyProperty UseHandCursorProperty =
            DependencyProperty.Register("UseHandCursor", typeof(bool), typeof(BreadCrumb), new PropertyMetadata(false, OnBreadCrumbPropertyChanged));

        #endregion
    }
}
