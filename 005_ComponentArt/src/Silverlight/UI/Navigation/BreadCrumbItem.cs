using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Navigation
{
    // These attributes declare the part and state names a control template for this item is
    // expected to supply. OnApplyTemplate looks parts up by these constant names and
    // ChangeVisualState moves between these states, so renaming a constant changes what the
    // template must contain.
    [TemplatePart(Name = Part_LayoutRoot, Type=typeof(System.Windows.Controls.Grid))]
    [TemplateVisualState(Name = StateFocusNormal, GroupName = GroupFocus)]
    [TemplateVisualState(Name = StateFocusFocused, GroupName = GroupFocus)]
    [TemplateVisualState(Name = StateFocusNormalTopLevel, GroupName = GroupFocus)]
    [TemplateVisualState(Name = StateFocusedTopLevel, GroupName = GroupFocus)]
    [TemplateVisualState(Name = StateFocusedSelectedTopLevel, GroupName = GroupFocus)]
    [TemplateVisualState(Name = StateFocusedSplitOnlyTopLevel, GroupName = GroupFocus)]

    [TemplateVisualState(Name = StateLeftNormal, GroupName = GroupLeftRect)]
    [TemplateVisualState(Name = StateLeftCheckBox, GroupName = GroupLeftRect)]

    [TemplateVisualState(Name = StateControlOpened, GroupName = GroupControl)]

    [TemplateVisualState(Name = StateRightNormal, GroupName = GroupRightRect)]
    [TemplateVisualState(Name = StateRightExpanded, GroupName = GroupRightRect)]

    [TemplateVisualState(Name = StateIconNone, GroupName = GroupIcon)]
    [TemplateVisualState(Name = StateIconEnabled, GroupName = GroupIcon)]

    [TemplateVisualState(Name = StateDropButtonNormal, GroupName = GroupDropButton)]
    [TemplateVisualState(Name = StateDropButtonHidden, GroupName = GroupDropButton)]

    [TemplateVisualState(Name = StateRootNavigatorNormal, GroupName = GroupRootNavigator)]
    [TemplateVisualState(Name = StateRootNavigatorCollapsed, GroupName = GroupRootNavigator)]

    [TemplateVisualState(Name = StateLevelTop, GroupName = GroupLevel)]
    [TemplatePart(Name = Part_ItemsRoot, Type=typeof(System.Windows.Controls.ItemsPresenter))]
    [TemplatePart(Name = Part_ItemsPopup, Type=typeof(ComponentArt.Silverlight.UI.Utils.CommonPopup))]
    [TemplatePart(Name = Part_ItemGrid, Type=typeof(System.Windows.Controls.Grid))]
    [TemplatePart(Name = Part_LabelGrid, Type=typeof(System.Windows.Controls.Grid))]
    [TemplatePart(Name = Part_ItemsLabel, Type=typeof(System.Windows.Controls.TextBlock))]
    [TemplatePart(Name = Part_SubmenuIndicator, Type=typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = Part_Icon, Type=typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = Part_Radio, Type=typeof(System.Windows.Controls.RadioButton))]
    [TemplatePart(Name = Part_CheckBox, Type = typeof(System.Windows.Controls.CheckBox))]
    [TemplatePart(Name = Part_ItemsBorder, Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = Part_PresenterBorder, Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = Part_ShadowBorder, Type = typeof(System.Windows.Controls.Border))]
    [TemplatePart(Name = Part_ItemsBorderTranslate, Type = typeof(System.Windows.Media.TranslateTransform))]
    [TemplatePart(Name = Part_ItemsGridClipRect, Type = typeof(System.Windows.Media.RectangleGeometry))]

    [TemplateVisualState(Name = StateLeftRadio, GroupName = GroupLeftRect)]
    [TemplateVisualState(Name = StateLevelSub, GroupName = GroupLevel)]
    [TemplateVisualState(Name = StateLevelSeparator, GroupName = GroupLevel)]
    [TemplateVisualState(Name = StateLevelCustom, GroupName = GroupLevel)]
    [TemplateVisualState(Name = StateLevelDisabled, GroupName = GroupLevel)]
    [TemplateVisualState(Name = StateLevelCollapsed, GroupName = GroupLevel)]
    [TemplateVisualState(Name = StateControlClosed, GroupName = GroupControl)]
    public class BreadCrumbItem : ItemsControl, INotifyPropertyChanged, IDisposable
    {

        #region Constants

        // Assigned to the popup's HorizontalOffset in OnIsOpenedChanged just before the deferred
        // ShowItemsPopup call, and again in the close-completed handler after the popup is told to
        // close.
        private const int Popup_RenderOffset = 12000;

        #endregion


        #region Constants: Visual States

        // Level group: ChangeVisualState picks one of Top, Sub, Separator, Custom or Disabled on
        // each refresh; when IsCollapsed is set it then goes to LevelCollapsed, which replaces
        // that pick because both states belong to the same group.
        internal const string StateLevelTop = "LevelTop";

        internal const string StateLevelSub = "LevelSub";

        internal const string StateLevelSeparator = "LevelSeparator";

        internal const string StateLevelCustom = "LevelCustom";

        internal const string StateLevelDisabled = "LevelDisabled";

        internal const string StateLevelCollapsed = "LevelCollapsed";

        // ChangeVisualState does not enter the two control states; OnApplyTemplate pulls their
        // storyboards out of the template, and HideItemsPopup and ShowItemsPopup begin those
        // storyboards directly.
        internal const string StateControlClosed = "ControlClosed";

        internal const string StateControlOpened = "ControlOpened";

        // Focus group: the two plain focus states serve nested and custom-template items, while
        // the TopLevel variants are chosen for items placed directly in the BreadCrumb, depending
        // on hover, label hover and open state.
        internal const string StateFocusNormal = "FocusNormal";

        internal const string StateFocusFocused = "FocusFocused";

        internal const string StateFocusNormalTopLevel = "FocusNormalTopLevel";

        internal const string StateFocusedTopLevel = "FocusFocusedTopLevel";

        internal const string StateFocusedSelectedTopLevel = "FocusedSelectedTopLevel";

        internal const string StateFocusedSplitOnlyTopLevel = "FocusedSplitOnlyTopLevel";

        // Left-rectangle group: LeftNormal for items that are not checkable, LeftCheckBox when
        // IsCheckable and RadioGroupName is null or empty, LeftRadio when a group name is set.
        internal const string StateLeftNormal = "LeftNormal";

        internal const string StateLeftCheckBox = "LeftCheckBox";

        internal const string StateLeftRadio = "LeftRadio";
        
        internal const string StateRightNormal = "RightNormal";
        
        internal const string StateRightExpanded = "RightExpanded";

        // Icon group: IconEnabled whenever the IconSource string is non-null, IconNone otherwise;
        // the choice does not depend on whether the image actually loads.
        internal const string StateIconNone = "IconNone";

        internal const string StateIconEnabled = "IconEnabled";

        // Drop-button group, used for top-level items only: hidden when the item has no children
        // or HideSplitButton is set.
        internal const string StateDropButtonNormal = "DropButtonNormal";

        internal const string StateDropButtonHidden = "DropButtonHidden";

        // Root-navigator group, used for top-level items only and driven by IconOnly.
        internal const string StateRootNavigatorNormal = "RootNavigatorNormal";

        internal const string StateRootNavigatorCollapsed = "RootNavigatorCollapsed";

        #endregion

        #region Constants: Visual State Groups

        // Group names must match the VisualStateGroup names in the template; OnApplyTemplate
        // searches the LayoutRoot groups for GroupControl by this exact name and reads its States
        // without a null check.
        internal const string GroupLevel = "ItemLevelStates";

        internal const string GroupControl = "ItemControlStates";

        internal const string GroupFocus = "ItemFocusStates";

        internal const string GroupLeftRect = "ItemLeftRectStates";

        internal const string GroupRightRect = "ItemRightRectStates";

        internal const string GroupIcon = "IconSourceStates";

        internal const string GroupDropButton = "DropButtonStates";

        internal const string GroupRootNavigator = "RootNavigatorStates";

        #endregion

        #region Constants: Visual Elements

        // Names passed to GetTemplateChild in OnApplyTemplate; most results are cast and used
        // without a null check, so a template that omits a part fails there.
        internal const string Part_LayoutRoot = "LayoutRoot";

        internal const string Part_ItemsGrid = "ItemsGrid";

        internal const string Part_ItemsPopup = "ItemsPopup";

        internal const string Part_ItemsBorder = "ItemsBorder";

        internal const string Part_PresenterBorder = "PresenterBorder";

        internal const string Part_ShadowBorder = "ShadowBorder";

        internal const string Part_ItemsRoot = "ItemsRoot";

        // The value "Text" also serves as the Attributes key for the item text when a custom
        // template is built and as the property name raised when Text changes.
        internal const string Part_ItemsLabel = "Text";

        internal const string Part_ItemGrid = "ItemGrid";

        internal const string Part_SubmenuIndicator = "SubmenuIndicator";

        internal const string Part_IndicatorControl = "IndicatorControl";

        internal const string Part_Icon = "Icon";

        internal const string Part_Radio = "Radio";

        internal const string Part_CheckBox = "CheckBox";

        internal const string Part_seg1 = "ClipFigure";
       
        internal const string Part_Segment2 = "seg2";

        internal const string Part_Segment3 = "seg3";

        internal const string Part_Segment4 = "seg4";

        internal const string Part_LabelGrid = "LabelGrid";

        // The scroll buttons and the scroll viewer are needed by the dropdown scrolling handlers,
        // which move the viewer's vertical offset on a repeating timer.
        internal const string Part_ScrollUpButton = "ScrollUpButton";

        internal const string Part_ScrollDownButton = "ScrollDownButton";

        internal const string Part_ItemsScrollViewer = "ItemsScrollViewer";

        internal const string Part_ItemsBorderTranslate = "ItemsBorderTranslateTransform";
        
        internal const string Part_ItemsGridClipRect = "ItemsGridClipRect";
        #endregion


        #region Blocky Visual Element References

        // References to template parts, all filled in OnApplyTemplate and null before it runs.
        internal Grid _layoutRoot;

        internal ComponentArt.Silverlight.UI.Utils.CommonPopup __itemsPopup;
        // Property over the __itemsPopup field; the open and close paths and Dispose all reach the
        // popup through it.
        internal ComponentArt.Silverlight.UI.Utils.CommonPopup _itemsPopup
        {
            get
            {
                var dummy = __itemsPopup;
                return __itemsPopup;
            }
            set
            {
                __itemsPopup = value;
            }
        }

        internal Border _itemsBorder;
        
        internal Border _presenterBorder;

        internal Border _shadowBorder;
        
        // The ItemsPresenter that hosts the child items inside the popup; its first SizeChanged is
        // used to locate the StackPanel panel.
        internal ItemsPresenter _itemsRoot;

        // Set by ItemsRoot_SizeChanged to the last StackPanel found among the presenter's direct
        // visual children.
        internal StackPanel _itemsPanel;

        internal Grid _itemGrid;

        internal Image _icon;

        internal RadioButton _radio;

        internal CheckBox _checkbox;

        internal TextBlock _itemsLabel;

        private Grid _labelGrid;

        internal Border _submenuIndicator;

        // The IndicatorControl part, fetched in OnApplyTemplate by the Part_IndicatorControl name.
        internal ContentControl _indicatorControl;

        #endregion

        internal double _topLevelWidth;

        #region scrolling

        internal ContentControl _scrollUpButton;

        internal ContentControl _scrollDownButton;

        internal ScrollViewer _itemsScrollViewer;

        internal TranslateTransform _itemsBorderTranslate;

        internal RectangleGeometry _itemsGridClipRect;
        #endregion


        #region Private instance members


        // Nearest logical ancestor that is a BreadCrumbItem or a BreadCrumb, found in
        // OnApplyTemplate unless already set; ClearSiblings and the opening guard in
        // OnIsOpenedChanged use it, and GetParentItem uses it for clones.
        internal System.Windows.DependencyObject _parentContainer;

        // The BreadCrumb that owns this item's tree; nearly every handler calls into it, so
        // handlers assume OnApplyTemplate has found it.
        internal BreadCrumb _breadcrumbControl;

        // Total height and widest width of the child items, recomputed by MeasureItems;
        // OnIsOpenedChanged zeroes both before opening the popup.
        internal double _popupHeight;
        internal double _popupWidth;

        // Number of child items at the moment the dropdown was last opened.
        private int _childCount;

        // True while the pointer is over this item's dropdown or one of its nested items, as
        // reported by ChildHasMouse and Sub_MouseEnter/Leave.
        internal bool _childHasMouse;

        // The item last reported by ChildHasMouse as holding the pointer, cleared when the pointer
        // leaves.
        private BreadCrumbItem _currentChildWithMouse;

        internal Point _contextStartPoint;

        // Content control created in OnApplyTemplate when CustomTemplate names a DataTemplate; it
        // replaces the children of the label grid.
        internal BreadCrumbItemContent _customContentControl;

        // The DataTemplate found by name for CustomTemplate; looked up once and reused on later
        // template applications.
        internal DataTemplate _newContent;

        internal bool isRootItem;

        // When set, GetParentItem returns _parentContainer instead of the logical Parent.
        internal bool isClone;

        // The item's hash code captured in the constructor.
        public int ItemHash; 

        #endregion


        #region Timers

        // One-shot delay timers used by SetIsOpened: the open timer waits ExpandDelay and the
        // close timer waits CollapseDelay before IsOpened receives _isOpenedProxy.
        internal DispatcherTimer _openDelayTimer;

        internal DispatcherTimer _closeDelayTimer;

        // Repeats scrollByAmount while the pointer is over a scroll button.
        private DispatcherTimer _scrollRepeatTimer;

        #endregion

        // The open state that SetIsOpened has requested and that SetIsOpenedForSubBreadcrumb
        // copies into IsOpened when a delay timer fires.
        private bool _isOpenedProxy;

        // True from the start of the open storyboard until its completion handler runs; a nested
        // item whose parent is still opening does not start its own open.
        internal bool _isOpening;

        // _isClosing is true while the close storyboard runs, which lets a reopen cut in;
        // _isClosingWaiting is true while a close delay is pending.
        private bool _isClosing;
        private bool _isClosingWaiting;

        // Set on the first open so that the extra MeasureItems call in OnIsOpenedChanged runs only
        // once per item.
        private bool _hasMeasured;

        // Storyboards of the ControlOpened and ControlClosed states, stopped after retrieval in
        // OnApplyTemplate and begun directly by ShowItemsPopup and HideItemsPopup.
        internal Storyboard _popupStoryboardOpen;

        internal Storyboard _popupStoryboardClose;

        #region Clipping

  

        // Children 0 and 2 of the close (_sc_) and open (_se_) storyboards; the key-frame
        // animations are passed to BreadcrumbLayout.CalculateClipAnimation.
        internal DoubleAnimationUsingKeyFrames _sc_daukf;
        internal DoubleAnimation _sc_da;
        internal DoubleAnimationUsingKeyFrames _se_daukf;
        internal DoubleAnimation _se_da;
        #endregion

        // Point list created in ShowItemsPopup, passed to the clip calculation there, and handed
        // on to the same calculation in HideItemsPopup.
        private List<Point> _collapseRect;

        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;

        // Raises PropertyChanged with the given name; every dependency property callback below
        // ends up here.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        // Internal event raised by OnItemClick.
        internal

        event SelectionChangedEventHandler ItemClick;


        // Raises ItemClick with empty removed and added lists, so handlers learn only that a click
        // happened, with this item as sender.
        protected virtual void OnItemClick(BreadCrumbItem mi)
        {
            if (ItemClick != null)
                ItemClick(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new object[0], new object[0]));
        }

        // Empty hook called after the checkbox or radio part is clicked and IsChecked has been
        // copied.
        protected virtual void OnClick()
        {
        }

        // Shared BreadcrumbLayout instance that computes the clip animations and reports through
        // willScroll whether the dropdown will scroll.
        internal BreadcrumbLayout _BreadcrumbLayout = BreadcrumbLayout.Instance;
        #region Static Consts
        // Pairs of points handed to CalculateClipAnimation; HideItemsPopup and ShowItemsPopup pick
        // the accelerate, decelerate or linear pair from the breadcrumb's slide mode, with linear
        // for any other mode.
        private Point _splinePointAccel1 = new Point(.8, .1);
        private Point _splinePointAccel2 = new Point(.9, .2);
        private Point _splinePointDecel1 = new Point(.1, .8);
        private Point _splinePointDecel2 = new Point(.2, .9);
        
        private Point _splinePointLinear1 = new Point(.1, .1);
        private Point _splinePointLinear2 = new Point(.9, .9);
        #endregion

        // True while the pointer is over the label grid of a top-level item; ChangeVisualState
        // uses it to tell a label hover from a split hover.
        internal bool IsMouseOverLabel;
        private double _scrollAmount;

        // Actual heights of the scroll buttons, captured once by _scrollDownButton_SizeChanged.
        internal double _scrollDownHeight;

        internal double _scrollUpHeight;

        // Set at the end of OnApplyTemplate; ChangeVisualState does nothing until then, so
        // property changes made before the template is applied do not touch visual states.
        internal bool _initialized;

        #region scrolling scrolling

        // Offsets added per timer tick: SmallScrollAmount while hovering a scroll button and
        // LargeScrollAmount while it is pressed, negated for the up button.
        private double SmallScrollAmount = 1;

        private double LargeScrollAmount = 5;

        #endregion

        #region Constructors

        // Sets up the default style key, a fresh Attributes dictionary and the three timers; the
        // delay timers get their intervals and tick handlers later in SetIsOpened.
        public BreadCrumbItem()
            : base()
        {
            DefaultStyleKey = typeof(BreadCrumbItem);
            UseLayoutRounding = true;
            var foo = new BitmapImage();

            // Each item gets its own dictionary; OnApplyTemplate may add Id, Text and Tag entries
            // to it.
            Attributes = new Dictionary<string, string>();

            _openDelayTimer = new DispatcherTimer();
            _closeDelayTimer = new DispatcherTimer();
            _scrollRepeatTimer = new DispatcherTimer();
            // 100000 ticks of 100 ns each is 10 ms, so hovering moves 1 unit per tick, about 100
            // per second, and pressing moves 5 per tick, about 500 per second.
            _scrollRepeatTimer.Interval = TimeSpan.FromTicks(100000);
            _scrollRepeatTimer.Tick += new EventHandler(scrollByAmount);

            // IsSeparator and IsCollapsed start false; CustomTemplateHighlight starts true, so
            // custom-template items highlight on hover unless it is turned off.
            IsSeparator = false;
            CustomTemplateHighlight = true;
            IsCollapsed = false;

            _BreadcrumbLayout = BreadcrumbLayout.Instance;
            ItemHash = GetHashCode(); 
        }

        // Runs the default constructor first, then replaces its empty dictionary with the
        // caller's, which OnApplyTemplate may add to.
        public  BreadCrumbItem(Dictionary<string, string> id)
            : this()
        {
            Attributes = id;
        }

        #endregion

        //This is needed to remove all event handlers so everything gets GC-ed properly
        public void Dispose()
        {
            // Stops both delay timers and detaches their tick handler, disposes every child item
            // in turn and then the popup; any exception along the way is caught and ignored.
            try
            {

                _closeDelayTimer.Stop();
                _openDelayTimer.Stop();

                _openDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
                _closeDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;


                // Recursion through Items tears down the whole subtree; OnItemsChanged calls
                // Dispose for removed items, so removing a branch also stops its descendants'
                // timers.
                foreach (BreadCrumbItem item in Items)
                {
                    item.Dispose();
                }

                if (this._itemsPopup != null)
                {
                    this._itemsPopup.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Inner Actions

        // Marking the press handled stops it from bubbling to containing elements; the click
        // itself is acted on in Split_MouseUp.
        internal void Split_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        // Handles a click on the item grid: an enabled top-level item toggles its dropdown and
        // records the new state as the breadcrumb's expanded flag, while any other item reports a
        // sub-item click and closes.
        internal void Split_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IsMouseOverLabel = false;

            // The open state is captured before SetIsOpened runs, because SetIsOpened can change
            // IsOpened at once and the expanded flag must be the inverse of the state before the
            // click.
            var wasOpened = IsOpened;
            if (IsTopLevel && Enabled)
            {
                    // In both cases the top-level item reports the click, toggles its open state,
                    // collapses its siblings and stores the new state in _isExpanded, which later
                    // lets hovering another top-level item open it in click mode.
                    if (_breadcrumbControl._isExpanded && _breadcrumbControl.ExpandOnClick)
                    {
                        _breadcrumbControl.HandleTopItemClick(this);
                        SetIsOpened(!wasOpened);
                           ClearSiblings();
                        _breadcrumbControl._isExpanded = !wasOpened;

                    }
                    else
                    {

                            _breadcrumbControl.HandleTopItemClick(this);
                            SetIsOpened(!wasOpened);
                            ClearSiblings();
                            _breadcrumbControl._isExpanded = !wasOpened;

                    }

            }
            else
            {



                // Nested or disabled top-level items report a sub-item click and clear the
                // expanded flag, so hovering other top-level items stops opening them.
                _breadcrumbControl.HandleSubItemClick(this);
                _breadcrumbControl._isExpanded = false;
                SetIsOpened(false);
                
             
            }

            // After either path the breadcrumb's ClearEverything runs, then the visual state is
            // refreshed.
            _breadcrumbControl.ClearEverything();
            ChangeVisualState(true);
        }

        // In hover mode, when ExpandOnClick is false, entering and leaving the split part requests
        // open and close through the delay timers.
        internal void Split_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOver = true;
            if (!_breadcrumbControl.ExpandOnClick) SetIsOpened(true);
            ChangeVisualState(true);
        }

        internal void Split_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOver = false;
            if (!_breadcrumbControl.ExpandOnClick) SetIsOpened(false);

            ChangeVisualState(true);
        }

        // A press on a top-level label reports a label click and requests the dropdown closed,
        // clearing the expanded flag and collapsing siblings.
        internal void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {

            _breadcrumbControl.HandleTopItemLabelClick(this);
            SetIsOpened(false);
            _breadcrumbControl._isExpanded = false;
            ClearSiblings();
        }

        internal void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        // Label hover only changes IsMouseOverLabel and the visual state; it does not open
        // anything.
        internal void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOverLabel = true;
            ChangeVisualState(true);
        }

        internal void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverLabel = false;

            ChangeVisualState(true);
        }

        // In click mode, once one top-level dropdown has been expanded, entering another top-level
        // item opens it; siblings are collapsed on every enter.
        private void AllTop_MouseEnter(object sender, MouseEventArgs e)
        {

            if (_breadcrumbControl._isExpanded && _breadcrumbControl.ExpandOnClick)
            {
               SetIsOpened(true);
            }
            ClearSiblings();
            
        }

        private void AllTop_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverLabel = false;
            IsMouseOver = false;

            //added so that if expandonclick is true 
            //the menu will close if you are not currently
            //focused on the the popup
            if (!_breadcrumbControl._isExpanded && _breadcrumbControl.ExpandOnClick)
            {
                SetIsOpened(false);
            }

            // Items with children refresh their visuals through the IsOpened and IsMouseOver
            // callbacks; a childless item refreshes here.
            if (Items.Count < 1) ChangeVisualState(true);

        }
        // Hover on a nested item sets IsMouseOver, tells the breadcrumb that a child holds the
        // pointer, refreshes visuals and raises the breadcrumb's item mouse-enter notification.
        internal void Sub_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOver = true;
            _breadcrumbControl.ChildHasMouse(this, IsMouseOver);
            _childHasMouse = true;
            ChangeVisualState(true);

            _breadcrumbControl.OnItemMouseEnter(this);

        }

        // Mirror of Sub_MouseEnter: clears IsMouseOver and the child flag, refreshes, and raises
        // the mouse-leave notification.
        internal void Sub_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOver = false;
            _breadcrumbControl.ChildHasMouse(this, IsMouseOver);
            _childHasMouse = IsMouseOver;
            ChangeVisualState(true);
             _breadcrumbControl.OnItemMouseLeave(this);
        }

        // The pointer entering the dropdown border reports to the breadcrumb and to this item;
        // ChildHasMouse(true) calls SetIsOpened(true), which stops a pending close timer so the
        // dropdown stays open.
        internal void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            _breadcrumbControl.ChildHasMouse(this, true);
            ChildHasMouse(this, true);
        }

        // Leaving the dropdown border clears the child-mouse flags on the breadcrumb and on this
        // item without requesting a close.
        internal void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            _breadcrumbControl.ChildHasMouse(this, false);
            ChildHasMouse(this, false); 
        }

        // Wired to the checkbox Click event; a null IsChecked is stored as false.
        internal void _checkbox_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = ((CheckBox)sender).IsChecked ?? false;
            OnClick();
        }

        // Same as the checkbox handler, for the radio part.
        internal void _radio_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = ((RadioButton)sender).IsChecked ?? false;
            OnClick();
        }
        #endregion


        // Stops the timer that raised it, then requests this item open and collapses its siblings.
        void scrollTimer_Tick(object sender, EventArgs args)
        {
            ((DispatcherTimer)sender).Stop();

            this.SetIsOpened(true);
            this.ClearSiblings();
        }

        #region Referenced Events

        // Any breadcrumb property whose name contains "Shadow", such as ShadowBrush or
        // ShadowOffsetVertical, makes the item recopy all mirrored breadcrumb properties.
        internal void BreadcrumbControl_PropertyChanged(object sender, PropertyChangedEventArgs pcea)
        {
            if (pcea.PropertyName.IndexOf("Shadow") > -1)
                SetLocalCopiesOfBreadcrumbControlProperties();
        }

        // Scans the presenter's direct visual children for a StackPanel; by the first size change
        // the items panel exists, and if several match the last one found is kept.
        internal void ItemsRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var count = 0;

            if (_itemsRoot != null)
                count = VisualTreeHelper.GetChildrenCount(_itemsRoot);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(_itemsRoot, i);
                if (child is StackPanel) _itemsPanel = (StackPanel)child;
            }
            // Unsubscribes itself so the scan runs once per subscription; OnApplyTemplate
            // subscribes again on each template application.
            _itemsRoot.SizeChanged -= ItemsRoot_SizeChanged;

        }

        internal void CustomTemplateSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        // Pressing a scroll button switches to the large step and starts the repeat timer; the up
        // button uses negative steps.
        void _scrollUpButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(_scrollUpButton, "Pressed", true);

            _scrollAmount = -LargeScrollAmount;
            _scrollRepeatTimer.Start();
        }

        void _scrollDownButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(_scrollDownButton, "Pressed", true);

            _scrollAmount = LargeScrollAmount;
            _scrollRepeatTimer.Start();
        }

        // Hovering a scroll button starts scrolling at the small step without a press.
        void _scrollUpButton_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(_scrollUpButton, "MouseOver", true);

            _scrollAmount = -SmallScrollAmount;
            _scrollRepeatTimer.Start();
        }

        void _scrollDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(_scrollDownButton, "MouseOver", true);

            _scrollAmount = SmallScrollAmount;
            _scrollRepeatTimer.Start();
        }

        // Releasing the press keeps scrolling, at the small step, as long as the pointer stays
        // over the button.
        void _scrollUpButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(_scrollUpButton, "MouseOver", true);

            _scrollAmount = -SmallScrollAmount;
        }

        // Leaving a scroll button is what stops the repeat timer.
        void _scrollUpButton_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(_scrollUpButton, "Normal", true);
            _scrollRepeatTimer.Stop();
        }

        void _scrollDownButton_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(_scrollDownButton, "Normal", true);
            _scrollRepeatTimer.Stop();
        }

        void _scrollDownButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(_scrollDownButton, "MouseOver", true);
            _scrollAmount = SmallScrollAmount;
        }

        // Each tick adds the current step to the scroll viewer's vertical offset; for example an
        // offset of 40 becomes 35 after one tick with the up button pressed.
        void scrollByAmount(object sender, EventArgs args)
        {
            _itemsScrollViewer.ScrollToVerticalOffset(_itemsScrollViewer.VerticalOffset + _scrollAmount);
        }

        #endregion


        #region Referential Integrity Methods

        // Returns the parent item, taken from _parentContainer for clones and from the logical
        // Parent otherwise; an item without a parent item gets itself back, which SetIsOpened
        // relies on for top-level items.
        public BreadCrumbItem GetParentItem()
        {
            if (this.isClone)
            {
                if (this._parentContainer is BreadCrumbItem) { return (BreadCrumbItem)_parentContainer; }
                else { return this; }
            }

            if (this.Parent is BreadCrumbItem) { return (BreadCrumbItem)this.Parent; }
            else { return this; }
        }

        // Returns the breadcrumb found in OnApplyTemplate, null before that.
        public BreadCrumb GetParentBreadcrumb()
        {
            return _breadcrumbControl;
        }
        #endregion
        // Records whether a child holds the pointer; on true it remembers the child and requests
        // this item open, which also stops a pending close.
        internal void ChildHasMouse(BreadCrumbItem c, bool tf)
        {
            _childHasMouse = tf;
            if (_childHasMouse)
            {
                _currentChildWithMouse = c;
                SetIsOpened(true);
            }
            else
            {
                _currentChildWithMouse = null;
            }
        }







        #region Child Control Actions

        // Requests an open-state change. Items that have children and a breadcrumb, and whose
        // parent item is open or top-level, raise the cancelable before-show or before-hide event
        // and apply the change after the expand or collapse delay; every other item sets IsOpened
        // at once.
        internal void SetIsOpened(bool tf)
        {
            if (Items.Count > 0 && _breadcrumbControl != null)
            {
                    // For a top-level item GetParentItem returns the item itself, so this test
                    // passes through its own IsTopLevel; items two levels down pass because their
                    // parent is top-level; deeper items pass only while their parent is open.
                    if (GetParentItem().IsOpened || GetParentItem().IsTopLevel)
                    {
                        _isOpenedProxy = tf;

                        // A close request cancels a pending open and arms the close timer; a
                        // cancel from OnBeforeItemHide returns before any timer is touched and
                        // skips the visual refresh.
                        if (!tf)
                        {
                            var args = new BreadCrumbCancelEventArgs(this);
                            _breadcrumbControl.OnBeforeItemHide(args);
                            if (args.Cancel) return;

                            _openDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
                            _openDelayTimer.Stop();

                            // For example with CollapseDelay 300, IsOpened takes _isOpenedProxy
                            // about 300 ms later, unless a SetIsOpened(true) in between stops this
                            // timer first.
                            _closeDelayTimer.Interval = TimeSpan.FromMilliseconds(_breadcrumbControl.CollapseDelay);
                            _closeDelayTimer.Tick += SetIsOpenedForSubBreadcrumb;

                            _isClosingWaiting = true;

                            _closeDelayTimer.Start();
                        }
                        else
                        {
                            // An open request cancels a pending close and arms the open timer with
                            // ExpandDelay; a cancel from OnBeforeItemShow returns before either
                            // timer is touched.
                            var e = new BreadCrumbCancelEventArgs(this);
                            _breadcrumbControl.OnBeforeItemShow(e);
                            if (e.Cancel) return;

                            _closeDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
                            _isClosingWaiting = false;
                            _closeDelayTimer.Stop();

                            _openDelayTimer.Interval = TimeSpan.FromMilliseconds(_breadcrumbControl.ExpandDelay);
                            _openDelayTimer.Tick += SetIsOpenedForSubBreadcrumb;

                            _openDelayTimer.Start();

                        }
                    }
                    else IsOpened = tf;

                }
                else IsOpened = tf;

            ChangeVisualState(true);

        }

        // Collapses every child except the given one, walking from the last index down; passing
        // null collapses them all.
        internal void ClearChildrenExcept(BreadCrumbItem mi)
        {
            for (int i = Items.Count - 1; i > -1; i--)
            {
                if (Items[i] != mi) ((BreadCrumbItem)Items[i]).Self_Collapse();
            }
        }

        // Collapses this item and, recursively, its children, unless the pointer is over it or its
        // label; the close itself goes through the delayed SetIsOpened path.
        internal void Self_Collapse()
        {
            if (IsMouseOver || IsMouseOverLabel) { return; }//don't collapse what the mouse is over
            ClearChildrenExcept(null);
            SetIsOpened(false);
            IsMouseOver = false;
        }

        // Collapses at once without the mouse check or the delay: children are cleared, the
        // before-hide event may still cancel, and otherwise IsOpened is set false and visuals
        // change without transitions.
        internal void Self_Collapse_Now()
        {
            ClearChildrenExcept(null);
            if (Items.Count > 0 && _breadcrumbControl != null)
            {
                    var args = new BreadCrumbCancelEventArgs(this);
                    _breadcrumbControl.OnBeforeItemHide(args);
                    if (args.Cancel) return;

            }
            IsOpened = false;
            IsMouseOver = false;
            ChangeVisualState(false);
        }

        #endregion

        // Looks a name up in the breadcrumb's resources, then the application's resources, then by
        // element name from the root visual; delete removes the entry only when it was found in
        // one of the two resource dictionaries.
        internal object FindResource(String name, bool delete)
        {
            var value = new Object();

            //search local resources first
            if (_breadcrumbControl.Resources.Contains(name))
            {
                value = _breadcrumbControl.Resources[name];
                if (delete) { _breadcrumbControl.Resources.Remove(name); }
                return value;
            }

            //search application resources
            if (Application.Current.Resources.Contains(name))
            {
                value = Application.Current.Resources[name];
                if (delete) { Application.Current.Resources.Remove(name); }
                return value;
            }

            //search the whole control tree:
            FrameworkElement root = Tools.GetRootVisual() as FrameworkElement;
            value = root.FindName(name);

            return value;
        }

        #region Delay Timers

        // Tick handler shared by both delay timers: detaches itself from both, stops both, clears
        // the waiting flag and applies the requested state, which runs OnIsOpenedChanged.
        private void SetIsOpenedForSubBreadcrumb(object sender, EventArgs args)
        {
            _openDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
            _openDelayTimer.Stop();

            _closeDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
            _closeDelayTimer.Stop();

            _isClosingWaiting = false;

            IsOpened = _isOpenedProxy;
        }

        #endregion

        #region Links

        // Asks the parent container, item or breadcrumb, to collapse all its children except this
        // one; an item with no parent container does nothing.
        internal void ClearSiblings()
        {
            if (this._parentContainer != null && this._parentContainer is BreadCrumbItem)
            {
                ((BreadCrumbItem)this._parentContainer).ClearChildrenExcept(this);
            }
            else if (this._parentContainer != null && this._parentContainer is BreadCrumb)
            {
                ((BreadCrumb)this._parentContainer).ClearChildrenExcept(this);
            }
        }

        #endregion


        #region Non-Dependency Methods

        // Copies the icon base path and shadow settings from the breadcrumb into the item's own
        // properties; it is a no-op until the breadcrumb is known.
        internal void SetLocalCopiesOfBreadcrumbControlProperties()
        {
            if (_breadcrumbControl == null) return;

            BaseIconSource = _breadcrumbControl.BaseIconSource;
            ShadowBrush = _breadcrumbControl.ShadowBrush;
            ShadowEnabled = _breadcrumbControl.ShadowEnabled;
            ShadowOffsetVertical = _breadcrumbControl.ShadowOffsetVertical;
            ShadowOffsetHorizontal = _breadcrumbControl.ShadowOffsetHorizontal;
            ShadowThickness = _breadcrumbControl.ShadowThickness;

            // The hand cursor goes only on nested items when the breadcrumb asks for it.
            if (_breadcrumbControl.UseHandCursor && (!this.IsTopLevel))
            { Cursor = System.Windows.Input.Cursors.Hand; }
        }

        // Binds the item to its containers and template: finds parents, mirrors breadcrumb
        // settings, fetches parts, wires handlers by level, pulls the open and close storyboards,
        // builds any custom content, and finally allows visual state changes.
        public override void OnApplyTemplate()
        {
            if (_parentContainer == null)
            {
                FrameworkElement p = this;
                // Walks the logical Parent chain until it meets an item or the breadcrumb; an item
                // not yet in such a tree returns below without touching its template.
                do { p = (FrameworkElement)p.Parent; } while (p != null && !(p is BreadCrumbItem || p is BreadCrumb));
                if (p != null) { _parentContainer = p; }
            }

            if (_parentContainer == null) return;

            //this sets the breadcrumb containing the items.

            if (_breadcrumbControl == null && !(_parentContainer is BreadCrumb))
            {
                // For a nested item the walk goes on until the BreadCrumb itself is reached; an
                // item whose parent is the breadcrumb takes it directly.
                FrameworkElement p = this;
                do { p = (FrameworkElement)p.Parent; } while (p != null && !(p is BreadCrumb));
                if (p != null) { _breadcrumbControl = (BreadCrumb)p; }
            }
            else if (_parentContainer is BreadCrumb)
            {
                _breadcrumbControl = (BreadCrumb)_parentContainer;
            }

            _breadcrumbControl = _breadcrumbControl;

            SetLocalCopiesOfBreadcrumbControlProperties();

            _layoutRoot = (Grid)GetTemplateChild(Part_LayoutRoot);
            // Without a LayoutRoot part nothing else is wired and _initialized stays false, so
            // ChangeVisualState keeps doing nothing.
            if (_layoutRoot == null) return;

            _itemGrid = (Grid)GetTemplateChild(Part_ItemGrid);
            _labelGrid = (Grid)GetTemplateChild(Part_LabelGrid);

            // Level is decided by the logical Parent: items placed directly in the BreadCrumb
            // become top-level, copy Text into LabelText and get split, label and whole-item
            // handlers.
            if (Parent is BreadCrumb)
            {
                LabelText = Text;
                IsTopLevel = true;
                // Each handler is removed before being added so that repeated template
                // applications leave exactly one subscription.
                _itemGrid.MouseEnter -= Split_MouseEnter;
                _itemGrid.MouseLeave -= Split_MouseLeave;
                _itemGrid.MouseEnter += Split_MouseEnter;
                _itemGrid.MouseLeave += Split_MouseLeave;

                _labelGrid.MouseEnter -= Label_MouseEnter;
                _labelGrid.MouseLeave -= Label_MouseLeave;
                _labelGrid.MouseEnter += Label_MouseEnter;
                _labelGrid.MouseLeave += Label_MouseLeave;

                _layoutRoot.MouseEnter -= AllTop_MouseEnter;
                _layoutRoot.MouseEnter += AllTop_MouseEnter;

                _layoutRoot.MouseLeave -= AllTop_MouseLeave;
                _layoutRoot.MouseLeave += AllTop_MouseLeave;

                _labelGrid.MouseLeftButtonDown -= Label_MouseDown;
                _labelGrid.MouseLeftButtonDown += Label_MouseDown;

                _labelGrid.MouseLeftButtonUp -= Label_MouseUp;
                _labelGrid.MouseLeftButtonUp += Label_MouseUp;

                _itemGrid.MouseLeftButtonDown -= Split_MouseDown;
                _itemGrid.MouseLeftButtonDown += Split_MouseDown;

                _itemGrid.MouseLeftButtonUp -= Split_MouseUp;
                _itemGrid.MouseLeftButtonUp += Split_MouseUp;

            }
            else
            {
                // Nested items get only the sub-item hover handlers and the shared split click
                // handlers.
                IsTopLevel = false;
                _itemGrid.MouseEnter -= Sub_MouseEnter;
                _itemGrid.MouseLeave -= Sub_MouseLeave;
                _itemGrid.MouseEnter += Sub_MouseEnter;
                _itemGrid.MouseLeave += Sub_MouseLeave;

                _itemGrid.MouseLeftButtonDown -= Split_MouseDown;
                _itemGrid.MouseLeftButtonDown += Split_MouseDown;

                _itemGrid.MouseLeftButtonUp -= Split_MouseUp;
                _itemGrid.MouseLeftButtonUp += Split_MouseUp;

            }

            _itemsRoot = (ItemsPresenter)GetTemplateChild(Part_ItemsRoot);

            _itemsRoot.SizeChanged -= ItemsRoot_SizeChanged;
            _itemsRoot.SizeChanged += ItemsRoot_SizeChanged;

            _itemsPopup = (ComponentArt.Silverlight.UI.Utils.CommonPopup)GetTemplateChild(Part_ItemsPopup);

            _itemsBorder = (Border)GetTemplateChild(Part_ItemsBorder);

            _presenterBorder = (Border)GetTemplateChild(Part_PresenterBorder);

            _shadowBorder = (Border)GetTemplateChild(Part_ShadowBorder);
            
            _submenuIndicator = (Border)GetTemplateChild(Part_SubmenuIndicator);

            _indicatorControl = (ContentControl)GetTemplateChild(Part_IndicatorControl);

            _itemsLabel = (TextBlock)GetTemplateChild(Part_ItemsLabel);

            _itemsScrollViewer = (ScrollViewer)GetTemplateChild(Part_ItemsScrollViewer);


            // The scroll-button handlers are added without removal first, and both buttons are
            // made visible here.
            _scrollUpButton = (ContentControl)GetTemplateChild(Part_ScrollUpButton);
            _scrollUpButton.MouseEnter += _scrollUpButton_MouseEnter;
            _scrollUpButton.MouseLeftButtonDown += _scrollUpButton_MouseLeftButtonDown;
            _scrollUpButton.MouseLeave += _scrollUpButton_MouseLeave;
            _scrollUpButton.MouseLeftButtonUp += _scrollUpButton_MouseLeftButtonUp;


            _scrollDownButton = (ContentControl)GetTemplateChild(Part_ScrollDownButton);
            _scrollDownButton.MouseEnter += _scrollDownButton_MouseEnter;
            _scrollDownButton.MouseLeftButtonDown += _scrollDownButton_MouseLeftButtonDown;
            _scrollDownButton.MouseLeftButtonUp += _scrollDownButton_MouseLeftButtonUp;
            _scrollDownButton.MouseLeave += _scrollDownButton_MouseLeave;
            _scrollDownButton.SizeChanged += _scrollDownButton_SizeChanged;

            _scrollUpButton.Visibility = Visibility.Visible;
            _scrollDownButton.Visibility = Visibility.Visible;


            // For checkable items both the checkbox and the radio parts get the current check
            // state and click handlers; which one shows is chosen by ChangeVisualState.
            _checkbox = (CheckBox)GetTemplateChild(Part_CheckBox);
            _radio = (RadioButton)GetTemplateChild(Part_Radio);
            if (IsCheckable)
            {
                if (IsChecked)
                {
                    _checkbox.IsChecked = true;
                    _radio.IsChecked = true;
                }
                _radio.GroupName = RadioGroupName;
                _checkbox.Click -= _checkbox_Checked;
                _radio.Click -= _radio_Checked;
                _checkbox.Click += _checkbox_Checked;
                _radio.Click += _radio_Checked;
            }

            _icon = (Image)GetTemplateChild(Part_Icon);

            _itemsBorderTranslate = (TranslateTransform)GetTemplateChild(Part_ItemsBorderTranslate);
            _itemsGridClipRect = (RectangleGeometry)GetTemplateChild(Part_ItemsGridClipRect);

            {
                // Finds the GroupControl group on LayoutRoot and takes the ControlOpened
                // storyboard, stopping it so it only plays when ShowItemsPopup begins it.
                var controlGroups = from stateGroup in VisualStateManager.GetVisualStateGroups(_layoutRoot).Cast<VisualStateGroup>()
                                  where stateGroup.Name == GroupControl
                                  select stateGroup;
                var openedStates = from state in controlGroups.FirstOrDefault().States.Cast<VisualState>() where state.Name == StateControlOpened select state;
                _popupStoryboardOpen = openedStates.First().Storyboard;
                _popupStoryboardOpen.Stop();

                // The template's storyboards must hold a key-frame animation at index 0 and
                // DoubleAnimations at indices 1 and 2; index 1 is later retuned as the opacity
                // fade.
                _se_daukf = (DoubleAnimationUsingKeyFrames)_popupStoryboardOpen.Children[0];
                _se_da = (DoubleAnimation)_popupStoryboardOpen.Children[2];
                // The key-frame animation targets Y for top-level items, whose dropdown opens
                // downward, and X for nested items.
                if (IsTopLevel == true)
                {
                    var prop = new PropertyPath("Y");
                    ((DoubleAnimationUsingKeyFrames)_popupStoryboardOpen.Children[0]).SetValue(Storyboard.TargetPropertyProperty, prop);
                }
                else
                {
                    var prop = new PropertyPath("X");
                    ((DoubleAnimationUsingKeyFrames)_popupStoryboardOpen.Children[0]).SetValue(Storyboard.TargetPropertyProperty, prop);
                }
              
            }
            {
                // Same lookup for the ControlClosed storyboard, with the same child layout and the
                // same Y or X target.
                var controlGroups = from stateGroup in VisualStateManager.GetVisualStateGroups(_layoutRoot).Cast<VisualStateGroup>()
                                  where stateGroup.Name == GroupControl
                                  select stateGroup;
                var closedStates = from state in controlGroups.FirstOrDefault().States.Cast<VisualState>() where state.Name == StateControlClosed select state;
                _popupStoryboardClose = closedStates.First().Storyboard;
                _popupStoryboardClose.Stop();

                _sc_daukf = (DoubleAnimationUsingKeyFrames)_popupStoryboardClose.Children[0];
                _sc_da = (DoubleAnimation)_popupStoryboardClose.Children[2];
                if (IsTopLevel == true)
                {
                    var prop = new PropertyPath("Y");
                    ((DoubleAnimationUsingKeyFrames)_popupStoryboardClose.Children[0]).SetValue(Storyboard.TargetPropertyProperty, prop);
                }
                else
                {
                    var prop = new PropertyPath("X");
                    ((DoubleAnimationUsingKeyFrames)_popupStoryboardClose.Children[0]).SetValue(Storyboard.TargetPropertyProperty, prop);
                }
            }
            // HasSubMenu is set here only when children exist at template time; it is not cleared
            // when there are none.
            if ((Items.Count > 0)) { HasSubMenu = true; }

            // The shadow border follows ShadowEnabled as mirrored from the breadcrumb at template
            // time; later changes to that property do not reach this line.
            if (!ShadowEnabled) _shadowBorder.Visibility = Visibility.Collapsed;
            else { _shadowBorder.Visibility = Visibility.Visible; }


            _presenterBorder.SizeChanged -= _presenterBorder_SizeChanged;
            _presenterBorder.SizeChanged += _presenterBorder_SizeChanged;

            // When CustomTemplate names a DataTemplate, the label grid's children are replaced by
            // a content control that renders it.
            if (this.CustomTemplate != null)
            {
                StackPanel sp = (StackPanel)GetTemplateChild("RectMiddleStack");
                //hopefully the App holds the resource!
                if (_newContent == null) _newContent = (DataTemplate)this.FindResource(CustomTemplate, false);
                if (_newContent != null)
                {
                    object content;
                    // Without a DataContext the content is built from Attributes after adding Id,
                    // Text and Tag when they are set and not already present; with a DataContext
                    // that object is used as is.
                    if (DataContext == null)
                    {
                        if (Id != null && !Attributes.Keys.Contains("Id")) Attributes.Add("Id", Id);
                        if (Text != null && !Attributes.Keys.Contains(Part_ItemsLabel)) Attributes.Add(Part_ItemsLabel, Text);
                        if (this.Tag != null && !Attributes.Keys.Contains("Tag")) Attributes.Add("Tag", Tag.ToString());
                        content = DictionaryToObject.ToObject(Attributes, CustomTemplate);
                    }
                    else
                    {
                        content = DataContext;
                    }

                    _customContentControl = new BreadCrumbItemContent() {ContentTemplate = _newContent, Content = content};



                    // Clearing the label grid removes the template's default label before the
                    // custom content is added.
                    _labelGrid.Children.Clear();

                   
                    _labelGrid.Children.Add(_customContentControl);

                    _customContentControl.ApplyTemplate();

                }
                else
                {
                    // Reached when the lookup yields null, for instance when no resource or
                    // element carries that name.
                    throw new ArgumentNullException("Can't find resource named " + this.CustomTemplate);
                }
            }

            // The handler is removed then added so the breadcrumb keeps one subscription per item
            // across template applications.
            _breadcrumbControl.PropertyChanged -= BreadcrumbControl_PropertyChanged;
            _breadcrumbControl.PropertyChanged += BreadcrumbControl_PropertyChanged;

            // From here on ChangeVisualState is allowed to run; the first call uses no
            // transitions.
            _initialized = true;

            ChangeVisualState(false);
        }

        // One-shot: by the first size change of the down button both scroll buttons are measured,
        // and their heights are kept.
        private void _scrollDownButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _scrollDownButton.SizeChanged -= _scrollDownButton_SizeChanged;
            _scrollDownHeight = _scrollDownButton.ActualHeight;
            _scrollUpHeight = _scrollUpButton.ActualHeight;
        }

        // The shadow is resized on a later dispatcher pass, after the presenter border has its new
        // actual size.
        private void _presenterBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      _shadowBorder.Width = _presenterBorder.ActualWidth;
                                                      _shadowBorder.Height = _presenterBorder.ActualHeight;
                                                  }
                                     ));
        }

        // Child items that have no style of their own get the breadcrumb's ItemStyle; objects that
        // are not BreadCrumbItem keep the default treatment.
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var container = item as BreadCrumbItem;
            if (container == null)
                return;

            if (container.Style == null)
                container.Style = _breadcrumbControl.ItemStyle;
        }

        // BreadCrumbItem children are used directly as their own containers; other objects are
        // wrapped in the container ItemsControl creates by default.
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is BreadCrumbItem);
        }

        // Removed items are disposed; every removed object must be a BreadCrumbItem for the cast
        // to succeed, and other actions are ignored.
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        ((BreadCrumbItem)item).Dispose();
                    }
                    break;
                default:
                    break;
            }

        }
        #endregion

        // Maps the item's flags onto one state per template group, with an early return until the
        // template has been applied.
        internal void ChangeVisualState(bool useTransitions)
        {
            if (!_initialized) return;

            if (IsTopLevel)
            {
                VisualStateManager.GoToState(this, StateLevelTop, false);
                // Worked cases for an item that is not a separator: opened with children and not
                // closing gives FocusedSelectedTopLevel; hover over the split part gives
                // FocusedSplitOnlyTopLevel; hover over the label gives FocusedTopLevel; a custom
                // template with highlighting off gives FocusNormal.
                if (IsMouseOver || ((IsOpened && Items.Count > 0) || (IsMouseOverLabel)))
                {
                    if (!IsSeparator)
                    {


                        if (IsOpened && !_isClosing)
                            VisualStateManager.GoToState(this, StateFocusedSelectedTopLevel, useTransitions);
                        else if (CustomTemplate != null && !CustomTemplateHighlight)
                            VisualStateManager.GoToState(this, StateFocusNormal, useTransitions);

                        else if (!IsMouseOverLabel) VisualStateManager.GoToState(this, StateFocusedSplitOnlyTopLevel, useTransitions);
                        else VisualStateManager.GoToState(this, StateFocusedTopLevel, useTransitions);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, StateFocusNormalTopLevel, false);
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, StateFocusNormalTopLevel, false);
                }

                // IconOnly picks the collapsed root-navigator state; it is read here rather than
                // refreshed by its own callback.
                if (IconOnly) VisualStateManager.GoToState(this, StateRootNavigatorCollapsed, false);
                else VisualStateManager.GoToState(this, StateRootNavigatorNormal, false);

                // Childless top-level items, or those with HideSplitButton set, hide the drop
                // button.
                if (Items.Count < 1 || HideSplitButton) VisualStateManager.GoToState(this, StateDropButtonHidden, false);
                else VisualStateManager.GoToState(this, StateDropButtonNormal, false);

            }
            else if (IsSeparator)
            {
                // Separators skip focus handling entirely.
                VisualStateManager.GoToState(this, StateLevelSeparator, false);
            }
            else if (CustomTemplate != null && Enabled)
            {
                // Custom-template items highlight on hover or open only while
                // CustomTemplateHighlight is true.
                VisualStateManager.GoToState(this, StateLevelCustom, false);
                if (IsMouseOver || IsOpened)
                {
                    if (CustomTemplateHighlight) VisualStateManager.GoToState(this, StateFocusFocused, useTransitions);
                    else VisualStateManager.GoToState(this, StateFocusNormal, useTransitions);
                }
                else VisualStateManager.GoToState(this, StateFocusNormal, useTransitions);
            }
            else if (Enabled)
            {
                VisualStateManager.GoToState(this, StateLevelSub, useTransitions);
                if (IsOpened) VisualStateManager.GoToState(this, StateFocusFocused, useTransitions);
                else if (IsMouseOver) VisualStateManager.GoToState(this, StateFocusFocused, useTransitions);
                else VisualStateManager.GoToState(this, StateFocusNormal, useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, StateLevelDisabled, false);
            }

            // Applied after the level state, so it replaces it within the level group.
            if (IsCollapsed)
            {
                VisualStateManager.GoToState(this, StateLevelCollapsed, false);
            }
            
            if (IconSource != null) { VisualStateManager.GoToState(this, StateIconEnabled, useTransitions); }
            else { VisualStateManager.GoToState(this, StateIconNone, useTransitions); }

            if (IsCheckable)
            {
                // Empty or null group name means a checkbox; any other name means a radio, and the
                // matching part's check state is synced before the state change.
                if ((RadioGroupName == "") || (RadioGroupName == null))
                {
                    if (_checkbox != null) _checkbox.IsChecked = IsChecked;
                    VisualStateManager.GoToState(this, StateLeftCheckBox, false);
                }
                else
                {
                    if (_radio != null) _radio.IsChecked = IsChecked;
                    VisualStateManager.GoToState(this, StateLeftRadio, false);
                }
            }
            else { VisualStateManager.GoToState(this, StateLeftNormal, useTransitions); }
        }

        #region Dependency Property Handling

        #region Attributes

        // Key/value pairs that feed DictionaryToObject when a custom template has no DataContext.
        public Dictionary<string, string> Attributes
        {
            get
            {
                return (Dictionary<string, string>)GetValue(AttributesProperty);
            }
            set
            {
                SetValue(AttributesProperty, value);
            }
        }

        public static readonly DependencyProperty AttributesProperty = DependencyProperty.Register("Attributes", typeof(Dictionary<string, string>), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnAttributesPropertyChanged)));

        private static void OnAttributesPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnAttributesChanged(new RoutedEventArgs());
        }

        internal void OnAttributesChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("Attributes");

        }
        #endregion


        #region BaseIconSource

        // Prefix joined with IconSource to form the icon address; when unset on the item,
        // AssembleEffectiveIconSource fills it from the breadcrumb.
        public Uri BaseIconSource
        {
            get
            {
                return (Uri)GetValue(BaseIconSourceProperty);
            }
            set
            {
                SetValue(BaseIconSourceProperty, value);
            }
        }

        public static readonly DependencyProperty BaseIconSourceProperty = DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnBaseIconSourcePropertyChanged)));

        private static void OnBaseIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnBaseIconSourceChanged(new RoutedEventArgs());
        }

        // Recomputes the effective icon before raising the change.
        internal void OnBaseIconSourceChanged(RoutedEventArgs e)
        {
            EffectiveIconSource = AssembleEffectiveIconSource();
            OnPropertyChanged("BaseIconSource");

        }
        #endregion

        #region CustomTemplate

        // Name of a DataTemplate resource that OnApplyTemplate looks up through FindResource; a
        // name that cannot be found throws there.
        public string CustomTemplate
        {
            get
            {
                return (string)GetValue(CustomTemplateProperty);
            }
            set
            {
                SetValue(CustomTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty CustomTemplateProperty = DependencyProperty.Register("CustomTemplate", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnCustomTemplatePropertyChanged)));

        private static void OnCustomTemplatePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnCustomTemplateChanged(new RoutedEventArgs());
        }

        internal void OnCustomTemplateChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CustomTemplate");

        }
        #endregion

        #region CustomTemplateHighlight

        // Read by ChangeVisualState for custom-template items; the constructor sets it to true.
        public bool CustomTemplateHighlight
        {
            get
            {
                return (bool)GetValue(CustomTemplateHighlightProperty);
            }
            set
            {
                SetValue(CustomTemplateHighlightProperty, value);
            }
        }

        public static readonly DependencyProperty CustomTemplateHighlightProperty = DependencyProperty.Register("CustomTemplateHighlight", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnCustomTemplateHighlightPropertyChanged)));

        private static void OnCustomTemplateHighlightPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnCustomTemplateHighlightChanged(new RoutedEventArgs());
        }

        internal void OnCustomTemplateHighlightChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CustomTemplateHighlight");

        }
        #endregion

        #region EffectiveIconSource

        // The getter assembles a new image on every read instead of returning the stored value;
        // the stored value is written only by OnBaseIconSourceChanged and OnIconSourceChanged.
        public ImageSource EffectiveIconSource
        {
            get
            {
                return AssembleEffectiveIconSource();
            }
            set
            {
                SetValue(EffectiveIconSourceProperty, value);
            }
        }

        public static readonly DependencyProperty EffectiveIconSourceProperty = DependencyProperty.Register("EffectiveIconSource", typeof(ImageSource), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnEffectiveIconSourcePropertyChanged)));

        private static void OnEffectiveIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnEffectiveIconSourceChanged(new RoutedEventArgs());
        }

        internal void OnEffectiveIconSourceChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("EffectiveIconSource");

        }

        #endregion

        // Builds the icon image: base prefix plus IconSource when a base exists, IconSource alone
        // otherwise, or null when IconSource is null or empty or the breadcrumb is not yet known.
        private ImageSource AssembleEffectiveIconSource()
        {
            if (_breadcrumbControl == null) return null;
            // Setting BaseIconSource here fires its callback, which assembles once more; that
            // nested call finds BaseIconSource already set and does not recurse further.
            if (BaseIconSource == null && _breadcrumbControl.BaseIconSource != null)
                BaseIconSource = _breadcrumbControl.BaseIconSource;


            ImageSource source;
            if (BaseIconSource != null)
            {
                // The two strings are joined without a separator: base "images/" and icon
                // "home.png" give "images/home.png", while base "images" would give
                // "imageshome.png".
                if ((IconSource != "") && (IconSource != null))
                    source = new BitmapImage(new Uri(BaseIconSource.OriginalString + IconSource, UriKind.RelativeOrAbsolute));
                else source = null;
            }
            else if ((IconSource != "") && (IconSource != null)) { source = new BitmapImage(new Uri((IconSource), UriKind.RelativeOrAbsolute)); }
            else source = null;
            return source;
        }

        #region Enabled

        public bool Enabled
        {
            get
            {
                return (bool)GetValue(EnabledProperty);
            }
            set
            {
                SetValue(EnabledProperty, value);
            }
        }

        // Enabled defaults to true; a change refreshes visuals, and while false OnIsOpenedChanged
        // stops the delay timers and returns without showing or hiding.
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(true, new PropertyChangedCallback(OnEnabledPropertyChanged)));

        private static void OnEnabledPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnEnabledChanged(new RoutedEventArgs());
        }

        internal void OnEnabledChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("Enabled");

        }
        #endregion

        #region HasSubMenu

        // Set by OnApplyTemplate when the item has children at that time; a change refreshes
        // visuals.
        public bool HasSubMenu
        {
            get
            {
                return (bool)GetValue(HasSubMenuProperty);
            }
            set
            {
                SetValue(HasSubMenuProperty, value);
            }
        }

        public static readonly DependencyProperty HasSubMenuProperty = DependencyProperty.Register("HasSubMenu", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnHasSubMenuPropertyChanged)));

        private static void OnHasSubMenuPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnHasSubMenuChanged(new RoutedEventArgs());
        }

        internal void OnHasSubMenuChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("HasSubMenu");

        }
        #endregion

        #region HideSplitButton

        // Read by ChangeVisualState for top-level items; a change takes effect at the next visual
        // refresh.
        public bool HideSplitButton
        {
            get
            {
                return (bool)GetValue(HideSplitButtonProperty);
            }
            set
            {
                SetValue(HideSplitButtonProperty, value);
            }
        }

        public static readonly DependencyProperty HideSplitButtonProperty = DependencyProperty.Register("HideSplitButton", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(false, new PropertyChangedCallback(OnHideSplitButtonPropertyChanged)));

        private static void OnHideSplitButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumbItem source = d as BreadCrumbItem;
        }
        #endregion


        #region IconSource

        // Relative or absolute icon address, combined with BaseIconSource; a change reassembles
        // the icon and refreshes the icon state.
        public string IconSource
        {
            get
            {
                return (string)GetValue(IconSourceProperty);
            }
            set
            {
                SetValue(IconSourceProperty, value);
            }
        }

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIconSourcePropertyChanged)));

        private static void OnIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIconSourceChanged(new RoutedEventArgs());
        }

        internal void OnIconSourceChanged(RoutedEventArgs e)
        {
            EffectiveIconSource = AssembleEffectiveIconSource();
            OnPropertyChanged("IconSource");
            ChangeVisualState(true);
        }
        #endregion

        #region Id

        public string Id
        {
            get
            {
                return (string)GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIdPropertyChanged)));

        private static void OnIdPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIdChanged(new RoutedEventArgs());
        }

        internal void OnIdChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("Id");

        }

        #endregion


        #region IsCheckable

        // Turns on the checkbox or radio part; a change refreshes the left-rectangle state.
        public bool IsCheckable
        {
            get
            {
                return (bool)GetValue(IsCheckableProperty);
            }
            set
            {
                SetValue(IsCheckableProperty, value);
            }
        }

        public static readonly DependencyProperty IsCheckableProperty = DependencyProperty.Register("IsCheckable", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckablePropertyChanged)));

        private static void OnIsCheckablePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsCheckableChanged(new RoutedEventArgs());
        }

        internal void OnIsCheckableChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsCheckable");

        }
        #endregion

        #region IsChecked

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

        // The item's own refresh and PropertyChanged run only once the checkbox part exists, that
        // is after OnApplyTemplate; both parts are then given the new value.
        private static void OnIsCheckedPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {

            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source._checkbox != null)
            {
                source.OnIsCheckedChanged(new RoutedEventArgs());
                source._checkbox.IsChecked = (bool)change.NewValue;

            }
            if (source._radio != null)
            {
                source._radio.IsChecked = (bool)change.NewValue;
            }
        }

        internal void OnIsCheckedChanged(RoutedEventArgs e)
        {
            var t = Text;
            ChangeVisualState(true);
            OnPropertyChanged("IsChecked");

        }
        #endregion


        #region IsCollapsed

        // When true, ChangeVisualState ends on LevelCollapsed in place of the level picked before.
        public bool IsCollapsed
        {
            get
            {
                return (bool)GetValue(IsCollapsedProperty);
            }
            set
            {
                SetValue(IsCollapsedProperty, value);
            }
        }

        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsCollapsedPropertyChanged)));

        private static void OnIsCollapsedPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsCollapsedChanged(new RoutedEventArgs());
        }

        internal void OnIsCollapsedChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsCollapsed");

        }
        #endregion

        #region IsMouseOver

        // Set by the mouse handlers; every change refreshes the visual state.
        public bool IsMouseOver
        {
            get
            {
                return (bool)GetValue(IsMouseOverProperty);
            }
            set
            {
                SetValue(IsMouseOverProperty, value);
            }
        }

        public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsMouseOverPropertyChanged)));

        private static void OnIsMouseOverPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsMouseOverChanged(new RoutedEventArgs());
        }

        internal void OnIsMouseOverChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsMouseOver");

        }
        #endregion

        #region IsOpened

        // Setting this directly skips the delay timers and before-show or before-hide events;
        // SetIsOpened is the delayed path.
        public bool IsOpened
        {
            get
            {
                return (bool)GetValue(IsOpenedProperty);
            }
            set
            {
                SetValue(IsOpenedProperty, value);
            }
        }

        public static readonly DependencyProperty IsOpenedProperty = DependencyProperty.Register("IsOpened", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsOpenedPropertyChanged)));

        private static void OnIsOpenedPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsOpenedChanged(new RoutedEventArgs());
        }

        // Starts the dropdown animation for the new open state: childless items return at once,
        // pending delay timers are cancelled, disabled items stop there, a close runs
        // HideItemsPopup, and an open either reverses a running close or opens the popup and shows
        // it on the next dispatcher pass.
        internal void OnIsOpenedChanged(RoutedEventArgs e)
        {
            if (Items.Count < 1) return;
            _openDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
            _openDelayTimer.Stop();

            _closeDelayTimer.Tick -= SetIsOpenedForSubBreadcrumb;
            _closeDelayTimer.Stop();

            _isClosingWaiting = false;


            // A disabled item returns after its delay timers have been cancelled, without raising
            // PropertyChanged or refreshing visuals.
            if (!Enabled) return;

            if (!IsOpened)
            {
                // A close during the open animation first runs the open-completion work now,
                // raising OnItemShow and detaching that handler, so the finished open storyboard
                // does not report again.
                if (_isOpening)
                {
                    _popupStoryboardOpen.Completed -= _popupStoryboardClose_Completed;
                    _popupStoryboardOpen_Completed(this, new EventArgs());
                    _isOpening = false;
                }

                IsMouseOverLabel = false;

                HideItemsPopup();

            }
            else if (IsOpened || this.IsMouseOver || this.IsMouseOverLabel)
            {
                // An open during the close animation detaches the close completion, so the popup
                // is neither closed nor reported hidden, and starts the open animation on the
                // popup that is still open.
                if (_isClosing)
                {
                    _popupStoryboardClose.Completed -= _popupStoryboardClose_Completed;
                    _isClosing = false;
                    _isClosingWaiting = false;
                    _isOpenedProxy = false;
                    ShowItemsPopup();
                }
                else
                {
                    // A nested item whose parent is still animating open returns here without
                    // raising PropertyChanged or refreshing visuals.
                    if (_parentContainer is BreadCrumbItem && ((BreadCrumbItem)_parentContainer)._isOpening) { return; }

                    // An already open popup is closed first so that it opens afresh below.
                    if (_itemsPopup.IsOpen) { _itemsPopup.IsOpen = false; }

                    // ShowItemsPopup subscribes these border handlers again, so they are detached
                    // here first.
                    _itemsBorder.MouseEnter -= Border_MouseEnter;
                    _itemsBorder.MouseLeave -= Border_MouseLeave;

                    _childCount = Items.Count;

                    _popupHeight = 0;
                    _popupWidth = 0;
                    _itemsPopup.IsOpen = true;

                    // Only the first open runs this extra measurement right after the popup opens;
                    // ShowItemsPopup measures again on every show.
                    if (!_hasMeasured)
                    {
                        _hasMeasured = true;
                        MeasureItems();

                    }

                    _itemsPopup.HorizontalOffset = Popup_RenderOffset;
                    // The show runs on a later dispatcher pass, after the popup has been opened
                    // and its offset set.
                    Dispatcher.BeginInvoke(() =>
                    {
                        ShowItemsPopup();
                    });

                }

            }
            OnPropertyChanged("IsOpened");
            ChangeVisualState(true);
        }

        // Sets up and begins the close storyboard: duration and curve points from the breadcrumb's
        // collapse settings, a clip animation from the layout helper, and either a fade or a
        // steady opacity; completion closes the popup.
        private void HideItemsPopup()
        {
            if (_itemsPopup != null && _popupStoryboardClose != null)
            {
                // Milliseconds become ticks: a CollapseDuration of 250 gives 250 × 10000 =
                // 2,500,000 ticks for the opacity animation.
                long duration = _breadcrumbControl.CollapseDuration * System.TimeSpan.TicksPerMillisecond;

                Point p1;
                Point p2;
            
                if (_breadcrumbControl.CollapseSlide == BreadCrumbCollapseSlideMode.Accelerate)
                {
                    p1 = _splinePointAccel1;
                    p2 = _splinePointAccel2;
                }
                else if (_breadcrumbControl.CollapseSlide == BreadCrumbCollapseSlideMode.Decelerate)
                {
                    p1 = _splinePointDecel1;
                    p2 = _splinePointDecel2;
                }
                else
                {
                    p1 = _splinePointLinear1;
                    p2 = _splinePointLinear2;
                }


                // The close clip is computed into the close storyboard's key-frame animation,
                // using the point list gathered during the last show.
                _BreadcrumbLayout.CalculateClipAnimation(this, BreadcrumbLayout.Direction.Expand, Orientation.Horizontal , _itemsBorder.Margin.Top, _itemsBorder.Margin.Left, _sc_daukf, p1, p2, duration, _collapseRect);
                // Fade runs opacity from 0.82 to 0 over the duration; otherwise it holds at 1 for
                // the same duration.
                if (_breadcrumbControl.CollapseTransition == BreadCrumbCollapseTransitionMode.Fade)
                {
                    _itemsBorder.Opacity = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).Duration = new Duration(new TimeSpan(duration));
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).To = 0;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).From = .82;
                }
                else
                {
                    _itemsBorder.Opacity = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).Duration = new Duration(new TimeSpan(duration));
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).From = 1;                }


                // _isClosing is raised while the storyboard runs so that a reopen can cut in.
                if (_popupStoryboardClose != null) { _popupStoryboardClose.Completed += _popupStoryboardClose_Completed; }
                _isClosing = true;

                _popupStoryboardClose.Begin();
            }
        }


        // After the close animation: detach this handler, close the popup on a later dispatcher
        // pass, clear the closing flag, reset the offset, and report OnItemHide before refreshing
        // visuals.
        void _popupStoryboardClose_Completed(object sender, EventArgs e)
        {
            if (_popupStoryboardClose != null)
            {
                _popupStoryboardClose.Completed -= _popupStoryboardClose_Completed;
            }

            if (_itemsPopup != null)
            {
                Dispatcher.BeginInvoke(() =>
                                           {
                                               _itemsPopup.IsOpen = false;
                                           });
            }
            _isClosing = false;
            _itemsPopup.HorizontalOffset = Popup_RenderOffset;
            _breadcrumbControl.OnItemHide(this);
            
            ChangeVisualState(true);

        }

        // Measures each child with unlimited space, sums the heights and keeps the widest width:
        // children of 20×80 and 24×120 give a height of 44 and a width of 120.
        private void MeasureItems()
        {
            _popupHeight = _popupWidth = 0;

            foreach (FrameworkElement item in Items)
            {
                // A child whose Measure throws still contributes whatever DesiredSize it holds
                // afterwards.
                try
                {
                    item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
                catch (Exception)
                {
                }
                _popupHeight += item.DesiredSize.Height;
                if (item.DesiredSize.Width > _popupWidth)
                {
                    _popupWidth = item.DesiredSize.Width;
                }
            }

        }

        // Collapses siblings, measures the children, then sets up and begins the open storyboard
        // with duration, curve points, clip and opacity from the breadcrumb's expand settings.
        private void ShowItemsPopup()
        {
            // Opening one dropdown always asks the parent to collapse the other children first.
            ClearSiblings();

            if (_itemsPopup != null && _popupStoryboardOpen != null)
            {
                MeasureItems();

                long duration = _breadcrumbControl.ExpandDuration * System.TimeSpan.TicksPerMillisecond;

                Point p1;
                Point p2;
         
                if (_breadcrumbControl.ExpandSlide == BreadCrumbExpandSlideMode.Accelerate)
                {
                    p1 = _splinePointAccel1;
                    p2 = _splinePointAccel2;
                }
                else if (_breadcrumbControl.ExpandSlide == BreadCrumbExpandSlideMode.Decelerate)
                {
                    p1 = _splinePointDecel1;
                    p2 = _splinePointDecel2;
                }
                else
                {
                    p1 = _splinePointLinear1;
                    p2 = _splinePointLinear2;
                }


                // A new point list per show; for top-level items the clip calculation fills it and
                // HideItemsPopup uses it later.
                _collapseRect = new List<Point>();
 
                // Only top-level items get a clip computed here; nested items keep whatever their
                // open key-frame animation already holds.
                if (IsTopLevel)
                {
                    _BreadcrumbLayout.CalculateClipAnimation(this, BreadcrumbLayout.Direction.Expand, Orientation.Horizontal,  _itemsBorder.Margin.Top, _itemsBorder.Margin.Left, _se_daukf, p1, p2, duration, _collapseRect);
                }

                _shadowBorder.Width = _presenterBorder.ActualWidth;
                _shadowBorder.Height = _presenterBorder.ActualHeight;

                // The border starts transparent; Fade animates opacity from 0.18 to 1, otherwise
                // the animation holds at 1 for the whole duration.
                if (_breadcrumbControl.ExpandTransition == BreadCrumbExpandTransitionMode.Fade)
                {
                     _itemsBorder.Opacity = 0;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).Duration = new Duration(new TimeSpan(duration));
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).From = .18;
                }
                else
                {
                    _itemsBorder.Opacity = 0;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).Duration = new Duration(new TimeSpan(duration));
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).From = 1;
                }


                 // Border hover keeps the dropdown open through ChildHasMouse while the pointer is
                 // inside it.
                 _itemsBorder.MouseEnter += Border_MouseEnter;
                 _itemsBorder.MouseLeave += Border_MouseLeave;

                _popupStoryboardOpen.Completed +=_popupStoryboardOpen_Completed;
                _isOpening = true;



                // When the layout helper reports the content will scroll, both scroll buttons are
                // made visible.
                if (_BreadcrumbLayout.willScroll)
                {
                    _scrollDownButton.Visibility = Visibility.Visible;
                    _scrollUpButton.Visibility = Visibility.Visible;
                }


                _popupStoryboardOpen.Begin();

            }
        }

                // After the open animation: detach this handler, report OnItemShow and clear the
                // opening flag, which lets nested items open.
                void _popupStoryboardOpen_Completed(object sender, EventArgs e)
        {
            if (_popupStoryboardOpen != null)
            {
                _popupStoryboardOpen.Completed -= _popupStoryboardOpen_Completed;
            }

            _breadcrumbControl.OnItemShow(this);
            _isOpening = false;

        }
        #endregion


        #region IsSelected

        // A change only refreshes visuals and raises PropertyChanged; ChangeVisualState does not
        // read it.
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public static readonly DependencyProperty IsSelectedProperty = System.Windows.DependencyProperty.Register("IsSelected", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        private static void OnIsSelectedPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsSelectedChanged(new RoutedEventArgs());
        }

        internal void OnIsSelectedChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsSelected");

        }
        #endregion


        #region IsSeparator

        // Separators take the separator level state, and top-level separators keep the plain focus
        // state even on hover.
        public bool IsSeparator
        {
            get
            {
                return (bool)GetValue(IsSeparatorProperty);
            }
            set
            {
                SetValue(IsSeparatorProperty, value);
            }
        }

        public static readonly DependencyProperty IsSeparatorProperty = DependencyProperty.Register("IsSeparator", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsSeparatorPropertyChanged)));

        private static void OnIsSeparatorPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsSeparatorChanged(new RoutedEventArgs());
        }

        internal void OnIsSeparatorChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsSeparator");

        }
        #endregion


        #region IsTopLevel

        // Set by OnApplyTemplate from the logical parent; it decides handler wiring, the animated
        // axis and the visual state branch.
        public bool IsTopLevel
        {
            get
            {
                return (bool)GetValue(IsTopLevelProperty);
            }
            set
            {
                SetValue(IsTopLevelProperty, value);
            }
        }

        public static readonly DependencyProperty IsTopLevelProperty = DependencyProperty.Register("IsTopLevel", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnIsTopLevelPropertyChanged)));

        private static void OnIsTopLevelPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnIsTopLevelChanged(new RoutedEventArgs());
        }

        internal void OnIsTopLevelChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("IsTopLevel");

        }

        #region Text
        // The item's text; it feeds LabelText for top-level items and the "Text" attribute for
        // custom templates.
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnTextPropertyChanged)));

        private static void OnTextPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnTextChanged(new RoutedEventArgs());
        }

        internal void OnTextChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            // The PropertyChanged name raised is the value of Part_ItemsLabel, "Text", which
            // matches this property's name.
            OnPropertyChanged(Part_ItemsLabel);

        }

        #endregion

        #region NavigateUrl

        // A change only raises PropertyChanged; nothing here navigates.
        public string NavigateUrl
        {
            get
            {
                return (string)GetValue(NavigateUrlProperty);
            }
            set
            {
                SetValue(NavigateUrlProperty, value);
            }
        }

        public static readonly DependencyProperty NavigateUrlProperty = DependencyProperty.Register("NavigateUrl", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnNavigateUrlPropertyChanged)));

        private static void OnNavigateUrlPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnNavigateUrlChanged(new RoutedEventArgs());
        }

        internal void OnNavigateUrlChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("NavigateUrl");

        }

        #endregion

        #region RadioGroupName

        // Empty or null means checkbox mode; any other name puts the radio part into that group at
        // template time.
        public string RadioGroupName
        {
            get
            {
                return (string)GetValue(RadioGroupNameProperty);
            }
            set
            {
                SetValue(RadioGroupNameProperty, value);
            }
        }

        public static readonly DependencyProperty RadioGroupNameProperty = DependencyProperty.Register("RadioGroupName", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnRadioGroupNamePropertyChanged)));

        private static void OnRadioGroupNamePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnRadioGroupNameChanged(new RoutedEventArgs());
        }

        internal void OnRadioGroupNameChanged(RoutedEventArgs e)
        {
            ChangeVisualState(true);
            OnPropertyChanged("RadioGroupName");

        }
        #endregion


        #region ShadowBrush

        // Mirrored from the breadcrumb by SetLocalCopiesOfBreadcrumbControlProperties and
        // refreshed when the breadcrumb raises a change whose name contains "Shadow".
        public System.Windows.Media.Brush ShadowBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(ShadowBrushProperty);
            }
            set
            {
                SetValue(ShadowBrushProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowBrushProperty = DependencyProperty.Register("ShadowBrush", typeof(Brush), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnShadowBrushPropertyChanged)));

        private static void OnShadowBrushPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnShadowBrushChanged(new RoutedEventArgs());
        }

        internal void OnShadowBrushChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowBrush");

        }

        #endregion

        #region ShadowEnabled

        // Read by OnApplyTemplate to show or collapse the shadow border.
        public bool ShadowEnabled
        {
            get
            {
                return (bool)GetValue(ShadowEnabledProperty);
            }
            set
            {
                SetValue(ShadowEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowEnabledProperty = DependencyProperty.Register("ShadowEnabled", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnShadowEnabledPropertyChanged)));

        private static void OnShadowEnabledPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnShadowEnabledChanged(new RoutedEventArgs());
        }

        internal void OnShadowEnabledChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowEnabled");

        }

        #endregion

        #region ShadowOffsetHorizontal

        public double ShadowOffsetHorizontal
        {
            get
            {
                return (double)GetValue(ShadowOffsetHorizontalProperty);
            }
            set
            {
                SetValue(ShadowOffsetHorizontalProperty, value);
            }
        }

        // Both shadow offsets default to 2 until the breadcrumb's values are copied in.
        public static readonly DependencyProperty ShadowOffsetHorizontalProperty = DependencyProperty.Register("ShadowOffsetHorizontal", typeof(double), typeof(BreadCrumbItem), new PropertyMetadata((double)2, new PropertyChangedCallback(OnShadowOffsetHorizontalPropertyChanged)));

        private static void OnShadowOffsetHorizontalPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnShadowOffsetHorizontalChanged(new RoutedEventArgs());
        }

        internal void OnShadowOffsetHorizontalChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowOffsetHorizontal");

        }

        #endregion

        #region ShadowOffsetVertical

        public double ShadowOffsetVertical
        {
            get
            {
                return (double)GetValue(ShadowOffsetVerticalProperty);
            }
            set
            {
                SetValue(ShadowOffsetVerticalProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowOffsetVerticalProperty = DependencyProperty.Register("ShadowOffsetVertical", typeof(double), typeof(BreadCrumbItem), new PropertyMetadata((double)2, new PropertyChangedCallback(OnShadowOffsetVerticalPropertyChanged)));

        private static void OnShadowOffsetVerticalPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnShadowOffsetVerticalChanged(new RoutedEventArgs());
        }

        internal void OnShadowOffsetVerticalChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowOffsetVertical");

        }

        #endregion

        #region ShadowThickness

        public System.Windows.Thickness ShadowThickness
        {
            get
            {
                return (Thickness)GetValue(ShadowThicknessProperty);
            }
            set
            {
                SetValue(ShadowThicknessProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowThicknessProperty = DependencyProperty.Register("ShadowThickness", typeof(Thickness), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnShadowThicknessPropertyChanged)));

        private static void OnShadowThicknessPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            BreadCrumbItem source = dpObj as BreadCrumbItem;
            if (source != null)
                source.OnShadowThicknessChanged(new RoutedEventArgs());
        }

        internal void OnShadowThicknessChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowThickness");

        }

        #endregion
        #region store clip values

        // Set from Text when a top-level item's template is applied.
        public string LabelText
        {
            get
            {
                return (string)GetValue(LabelTextProperty);
            }
            set
            {
                SetValue(LabelTextProperty, value);
            }
        }

        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnLabelTextPropertyChanged)));

        private static void OnLabelTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumbItem source = d as BreadCrumbItem;
        }
        #endregion
        #region hide label

        // Read by ChangeVisualState for top-level items to pick the collapsed root-navigator
        // state; a change takes effect at the next visual refresh.
        public bool IconOnly
        {
            get
            {
                return (bool)GetValue(IconOnlyProperty);
            }
            set
            {
                SetValue(IconOnlyProperty, value);
            }
        }

        public static readonly DependencyProperty IconOnlyProperty = DependencyProperty.Register("IconOnly", typeof(bool), typeof(BreadCrumbItem), new PropertyMetadata(false, new PropertyChangedCallback(OnIconOnlyPropertyChanged)));

        private static void OnIconOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumbItem source = d as BreadCrumbItem;
        }
        #endregion
        #endregion
        #endregion
        #region dropdown measurements
        // A plain double dependency property whose change callback only casts the sender to
        // BreadCrumbItem.
        public double DropDownHeight
        {
            get
            {
                return (double)GetValue(DropDownHeightProperty);
            }
            set
            {
                SetValue(DropDownHeightProperty, value);
            }
        }

        public static readonly DependencyProperty DropDownHeightProperty = DependencyProperty.Register("DropDownHeight", typeof(double), typeof(BreadCrumbItem), new PropertyMetadata(new PropertyChangedCallback(OnDropDownHeightPropertyChanged)));

        private static void OnDropDownHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BreadCrumbItem source = d as BreadCrumbItem;
                }
        #endregion
    }
}
