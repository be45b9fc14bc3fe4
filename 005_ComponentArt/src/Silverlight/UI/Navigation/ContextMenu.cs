using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Resources;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// Represents a ContextMenu control.
    /// </summary>
    [TemplatePart(Name = "MenuBorder", Type = typeof(Border))]
    [TemplateVisualState(Name = "ControlClosed", GroupName = "ContextMenuStates")]
    [TemplateVisualState(Name = "ControlOpened", GroupName = "ContextMenuStates")]
    [TemplateVisualState(Name = "FlyLineMove", GroupName = "ContextMenuFlyLineStates")]
    [TemplateVisualState(Name = "FlyLineFade", GroupName = "ContextMenuFlyLineStates")]
    [TemplatePart(Name = "PresenterBorder", Type = typeof(Border))]
    [TemplatePart(Name = "ShadowBorder", Type = typeof(Border))]
    [TemplatePart(Name = "FlyLine", Type = typeof(Line))]
    [TemplatePart(Name = "ItemsBorderTranslateTransform", Type = typeof(TranslateTransform))]
    [TemplatePart(Name = "ItemsGridClipRect", Type = typeof(RectangleGeometry))]
    [TemplatePart(Name = "LinePopup", Type = typeof(System.Windows.Controls.Primitives.Popup))]
    [TemplatePart(Name = "TopPopup", Type = typeof(System.Windows.Controls.Primitives.Popup))]
    public class ContextMenu : Menu, IControl, IDisposable
    {
        #region Template Parts and States
        //Template parts and states
        private const string Part_LinePopup = "LinePopup";
        private const string Part_TopPopup = "TopPopup";
        private const string Part_MenuBorder = "MenuBorder";
        private const string Part_PresenterBorder = "PresenterBorder";
        private const string Part_ShadowBorder = "ShadowBorder";
        private const string Part_FlyLine = "FlyLine";
        private const string Part_ItemsBorderTranslate = "ItemsBorderTranslateTransform";
        private const string Part_ItemsGridClipRect = "ItemsGridClipRect";

        private const string StateControlClosed = "ControlClosed";
        private const string StateControlOpened = "ControlOpened";
        private const string GroupControl = "ContextMenuStates";

        private const string GroupFlyLine = "ContextMenuFlyLineStates";
        private const string StateFlyLineMove = "FlyLineMove";
        private const string StateFlyLineFade = "FlyLineFade";
        #endregion

        #region Local Members

        // uiElt we've right-clicked on
        private UIElement _contextTarget;
        // ContextMenu's Popup Control
        private CommonPopup _linePopup, _topPopup;
        // border around the entire contextmenu
        internal Border _menuBorder;
        // border around itemspresenter (for shadow)
        internal Border _presenterBorder;
        // border for shadow
        internal Border _shadowBorder;
        // used to position popup
        private TranslateTransform _panelTransform;
        // flying line reference
        private Line _flyLine;
        // popup to show about_license_info
        private Popup _unlicensedPopup;
        // translate transform for items border
        internal TranslateTransform _itemsBorderTranslate;
        // clip rectangle for items grid
        internal RectangleGeometry _itemsGridClipRect;
        // layout manager used to help position contextmenu popup
        internal MenuLayout _menuLayout = MenuLayout.Instance;

        // storyboard to make popup open animation
        private Storyboard _popupStoryboardOpen;
        // storyboard to make popup close animation
        private Storyboard _popupStoryboardClose;
        // update control animation to set keyframes
        internal DoubleAnimationUsingKeyFrames _sc_daukf;
        // update open animation to set keyframes
        internal DoubleAnimationUsingKeyFrames _se_daukf;
        // fly line animation
        internal DoubleAnimation _flyLineAnimation;
        // fly line manager
        internal Storyboard _flyLineStoryboard;

        // points used for clip animation
        private List<Point> _collapseRect = new List<Point> { };
        
        // points used for slide animation
        Point _splinePointAccel1 = new Point(0.8, 0.1);
        /// <summary>
        /// Spline control points for the easing curves: accelerate starts slow, decelerate starts
        /// fast, and the linear pair sits near the diagonal.
        /// </summary>
        Point _splinePointAccel2 = new Point(0.9, 0.2);
        Point _splinePointDecel1 = new Point(0.1, 0.8);
        Point _splinePointDecel2 = new Point(0.2, 0.9);
        Point _splinePointLinear1 = new Point(0.1, 0.1);
        Point _splinePointLinear2 = new Point(0.9, 0.9);

        // current mouse point
        private Point _currentXY;
        
        // don't reopen, might be a double right-click
        private Boolean _dontReOpen;
        // support stuff when unlicensed.
        Boolean _treatAsUnlicensed;
        Boolean _openAfterHide;
        Point _proxyPoint;
        // holder item used for layout calculations
        private MenuItem dummy;
        #endregion
        #region Static Density Members
        // density of itempresenter height
        internal double _popupHeight;   
        // density of itempresenter width
        internal double _popupWidth;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ContextMenu control.
        /// </summary>
        public ContextMenu()
        {
            // These defaults give a Simple, right-click-triggered menu that slides open in 250 ms
            // and closes with no collapse animation.
            DefaultStyleKey = typeof(ContextMenu);

            // propagate defaults
            DetectRightClick = true;
            CollapseTransition = MenuCollapseTransitionMode.None;
            ExpandTransition = MenuExpandTransitionMode.None;
            ExpandDuration = 250;
            ExpandDelay = 150;
            CollapseDelay = 150;
            CollapseDuration = 0;
            ShowType = ContextMenuShowTypeMode.Slide;
            IsShowing = false;
            ContextType = ContextMenuTypeMode.Simple;

        }
        #endregion
        #region IDisposable Interface
        /// <summary>
        /// Dispose function for cleanup
        /// </summary>
        public void Dispose()
        {
            // Any exception during teardown is swallowed, so Dispose never throws.
            try
            {
                // stop the global listener
                ComponentArt.Silverlight.UI.Utils.MouseRightClick.Instance.RightClick -= new MouseRightClick.RightClickEventHandler(OnRightClick);
                ComponentArt.Silverlight.UI.Utils.MouseRightClick.Instance.RightClick -= new MouseRightClick.RightClickEventHandler(OnRightClickClose);
                MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
                
                // The popups are fetched again from the template rather than taken from the
                // fields, and each is closed before it is disposed.
                _topPopup = GetPartTopPopup();
                if (_topPopup != null)
                {
                    _topPopup.IsOpen = false;
                    _topPopup.Dispose();
                }

                _linePopup = GetPartLinePopup();
                if (_linePopup != null)
                {
                    _linePopup.IsOpen = false;
                    _linePopup.Dispose();
                }

              
                base.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ThemeProperty
        /// <summary>
        /// Gets or sets the Caml string that specifies item templates and styles.
        /// </summary>
        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        /// <summary>
        /// Dependency property for the Theme attribute attached
        /// to the caml file the events are defined in.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
          DependencyProperty.Register("Theme", typeof(Theme), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnThemePropertyChanged)));
        /// <summary>
        /// ThemePropertyChanged event will be fired for every theming property that changes
        /// </summary>
        /// <param name="dpObj">DependencyObject</param>
        /// <param name="change">DependencyPropertyChangedEventArgs</param>
        private static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cont = dpObj as ContextMenu;
            if (cont != null)
            {
                Theme th = (Theme)change.NewValue;
                // A theme without a Source leaves the current styles unchanged.
                if (th != null && th.Source != null)
                {
                    cont.Style = (Style)Theming.GetResource(th, typeof(ContextMenu));
                    cont.ItemStyle = (Style)Theming.GetResource(th, typeof(MenuItem));
                }
            }
        }
        #endregion
        void IControl.TreatAsUnlicensed()
        {
            _treatAsUnlicensed = true;
        }
        #region Events

        /// <summary>
        /// Occurs when a context menu is hidden.
        /// </summary>
        public event RoutedEventHandler Hide;
        /// <summary>
        /// Raises the ContextMenu.Hide event.
        /// </summary>
        internal virtual void OnHide()
        {
            RoutedEventHandler hideEvt = Hide;
            RoutedEventArgs cmEA = new RoutedEventArgs();
            if (hideEvt != null)
                hideEvt(this, cmEA);
        }

        /// <summary>
        /// Occurs when a context menu is closing.
        /// </summary>
        public event BeforeContextHideEventHandler BeforeContextHide;
        /// <summary>
        /// The BeforeContextHideEventHandler 
        /// </summary>
        public delegate void BeforeContextHideEventHandler(object sender, ContextMenuCancelEventArgs cmcea);
        /// <summary>
        /// Raises the ContextMenu.BeforeContextHide event.
        /// </summary>
        internal virtual void OnBeforeContextHide(ContextMenuCancelEventArgs cmcea)
        {
            BeforeContextHideEventHandler hideEvt = BeforeContextHide;
            if (hideEvt != null)
                hideEvt(this, cmcea);
        }

        /// <summary>
        /// Occurs when a context menu is opening.
        /// </summary>
        public event BeforeContextShowEventHandler BeforeContextShow;
        /// <summary>
        /// The BeforeContextShowEventHandler 
        /// </summary>
        public delegate void BeforeContextShowEventHandler(object sender, ContextMenuCancelEventArgs cmcea);
        /// <summary>
        /// Raises the ContextMenu.BeforeContextShow event.
        /// </summary>
        internal virtual void OnBeforeContextShow(ContextMenuCancelEventArgs cmcea)
        {
            BeforeContextShowEventHandler showEvt = BeforeContextShow;
            if (showEvt != null)
                showEvt(this, cmcea);
        }
        /// <summary>
        /// Occurs when a context menu is displayed.
        /// </summary>
        public event RoutedEventHandler Show;
        /// <summary>
        /// Raises the ContextMenu.Show event.
        /// </summary>
        internal virtual void OnShow()
        {
            RoutedEventHandler showEvt = Show;
            RoutedEventArgs cmEA = new RoutedEventArgs();
            if (showEvt != null)
                showEvt(this, cmEA);
        }
        /// <summary>
        /// Generic Right click handler, checks context type and acts appropriately
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="rce">Argument that describes the right click that occurred</param>
        void OnRightClick(object sender, ComponentArt.Silverlight.UI.Utils.RightClickEventArgs rce)
        {
            // we only care for right clicks if we have been added to the visual tree - only applies if contextmenu
            // was added to a grid in runtime.
            if (Parent == null)
            {
                return;
            }
            // what type of menu is it?
            switch (ContextType)
            {
                // in CS, if user right clicks in our target, active this context menu
                // else close the menu.
                case ContextMenuTypeMode.ControlSpecific:
                    // check the target name and find it on the canvas
                    if (ContextTarget != "" && ContextTarget != null)
                    {
                        // The target is looked up again on every click. If ContextTarget is null
                        // or empty, the element found by an earlier lookup is still used.
                        _contextTarget = (UIElement)ControlHelper.FindName(this, ContextTarget);
                    }
                    // check if it's on the element we right clicked on.
                    if (rce.objectsUnderPoint.Contains(_contextTarget))
                    {
                        // Deferred so that the show runs after the global right-click notification
                        // has returned, rather than inside it.
                        Dispatcher.BeginInvoke(() => ShowContextMenu(rce.clientPoint));
                    }
                    else
                    {
                        // close, our target wasn't under the mouse.
                        _topPopup = GetPartTopPopup();
                        // Any right click outside the target closes the menu. Showing only happens
                        // when the target is among the elements under the pointer.
                        Dispatcher.BeginInvoke(() => HideContextMenu());
                    }
                    break;
                // in simple - active if right click
                case ContextMenuTypeMode.Simple:
                    Dispatcher.BeginInvoke(() => ShowContextMenu(rce.clientPoint));
                    break;
                // Custom mode never reacts to right clicks. The host must call ShowContextMenu
                // itself.
                case ContextMenuTypeMode.Custom:
                    // do nothing, user will call show himself
                    break;
            }
        }
        /// <summary>
        /// Right click handler used when right-click detection is off; closes the menu
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="rce">Argument that describes the right click that occurred</param>
        void OnRightClickClose(object sender, ComponentArt.Silverlight.UI.Utils.RightClickEventArgs rce)
        {
           // When right-click detection is off, any right click only closes an open menu and never
           // opens one.
           HideContextMenu(rce);
        }
        /// <summary>
        /// Shows the context menu at the specified location.
        /// </summary>
        /// <param name="xy">Point XY representing a location on the page where context menu should appear</param>
        public void ShowContextMenu(Point xy)
        {
            ContextMenuCancelEventArgs cmcea = new ContextMenuCancelEventArgs();
            OnBeforeContextShow(cmcea);
            if (!cmcea.Cancel)
            {
                // Deferred to the dispatcher so that the show runs after the current input event
                // has finished. BeforeContextShow is raised synchronously before that, so a
                // handler that sets Cancel stops the show completely.
                Dispatcher.BeginInvoke(()=> tsShowContextMenu(xy));
            }
        }
        /// <summary>
        /// Thread-safety: method to show the context.
        /// </summary>
        /// <param name="xy"></param>
        private void tsShowContextMenu(Point xy)
        {
            // Cleared on every entry so that a reopen request lasts for one hide/show cycle only.
            _openAfterHide = false;
            // check if already open, if so, re-launch it after it's closed
            if (_topPopup.IsOpen)
            {
                _openAfterHide = true;
                _proxyPoint = xy;
                HideContextMenu();
                return;
            }
            // fixes silverlight issue: alternating heights aren't measured properly, reset it to nothing.
            _popupHeight = 0;
            try{
                _dontReOpen = false;
                _currentXY = xy;
                // Both popups must be open before ShowPopup, because positioning calls
                // TransformToVisual on the top popup and reads the presenter's actual size.
                _linePopup.IsOpen = true;
                _topPopup.IsOpen = true;
                //show the popup and animate it
                ShowPopup();
                OnShow();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the right-click handler for ContextType Simple
        /// </summary>
        public void ResetRightClickHandler()
        {
            MouseRootClick.Instance.startListening();
        }
        /// <summary>
        /// Hides the context menu.
        /// </summary>
        public void HideContextMenu()
        {
            // clear everything
            ClearEverything();
            // close a menu that's showing
            if (_topPopup != null && _topPopup.IsOpen)
            {
                // cancel event?
                ContextMenuCancelEventArgs cmcea = new ContextMenuCancelEventArgs();
                OnBeforeContextHide(cmcea);
                if (!cmcea.Cancel)
                {
                    HidePopup();
                }
            }
        }

        /// <summary>
        /// Hides the context menu.
        /// </summary>
        internal void HideContextMenu(ComponentArt.Silverlight.UI.Utils.RightClickEventArgs rce)
        {
            // close a menu that's showing
            if (_topPopup != null && _topPopup.IsOpen){
                // Cancel?
                ContextMenuCancelEventArgs cmcea = new ContextMenuCancelEventArgs(rce);
                OnBeforeContextHide(cmcea);
                if (!cmcea.Cancel)
                {
                    HidePopup();
                }
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Creates a dummy item to use in functions.
        /// </summary>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        private MenuItem CreateDummyItem(Point startPoint)
        {
            // The holder item is rebuilt on every call. It copies the current sizes and parts, so
            // it reflects the state at call time, not at later changes.
            dummy = new MenuItem();
            dummy._menuControl = this;
            dummy.IsTopLevel = false;
            dummy.Id = "caContextMenuHolder";
            dummy._contextStartPoint = startPoint;
            // The layout helpers read the size through the holder item, so MeasureItems must run
            // before any call that creates one.
            dummy._popupHeight = _popupHeight;
            dummy._popupWidth = _popupWidth;
            dummy._itemsPopup = _topPopup;
            dummy._itemsGridClipRect = _itemsGridClipRect;
            dummy._itemsBorderTranslate = _itemsBorderTranslate;
            dummy._shadowBorder = _shadowBorder;
            dummy._presenterBorder = _presenterBorder;
            return dummy;
        }

        /// <summary>
        /// used to collapse, call clearevrything and contextmenu.HIDE
        /// </summary>
        internal void Self_Collapse_Now()
        {
            ClearEverything();
            HideContextMenu();

        }

        /// <summary>
        /// Loop through all the ContextMenuItems and measure/update their height and width
        /// </summary>
        private void MeasureItems()
        {
            // Get the width and height of the contextmenu.
            _popupHeight = _popupWidth = 0;
            // Loop through all the ContextMenuItems and measure them
           foreach (FrameworkElement child in Items){
                // A failed measure is ignored, and the item still adds its last DesiredSize plus
                // the 2-pixel gap.
                try{
                    child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
                catch (Exception)
                {
                }

               // Update the containing contextmenu and item width & height.
               _popupHeight += 2;
               _popupHeight += child.DesiredSize.Height;
               if (child.DesiredSize.Width > _popupWidth){
                   _popupWidth = child.DesiredSize.Width;
               }
           }
        }

        /// <summary>
        /// Positions the popups top-left corner
        /// </summary>
        private void PositionTopPopup()
        {
            // grab current mouse position
            Point current = new Point();
            current.X = _currentXY.X; current.Y = _currentXY.Y;
            // create a translation for the contextmenu_layoutRoot
            Point zeroPosition = new Point(0, 0);
            // The transform fails while the control is not connected to the root visual. In that
            // case both popups are closed and nothing is positioned.
            try
            {
                zeroPosition = TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0, 0));
            }
            catch (Exception)
            {
                _topPopup.IsOpen = false;
                _linePopup.IsOpen = false;
                return;
            }

            _panelTransform = new TranslateTransform();
            // The pointer point is page-relative, and the transform is relative to this control.
            // The control's own page offset is subtracted: a pointer at (300,200) over a control
            // at (100,50) gives (200,150).
            _panelTransform.X = current.X - zeroPosition.X;
            _panelTransform.Y = current.Y - zeroPosition.Y;
            Point zeroAlignment;
            // When set, the origin is computed from the control-relative point. Otherwise it is
            // computed from the raw page point. Note that the call takes the host height before
            // the host width.
            if (_dontReOpen){
                zeroAlignment = _menuLayout.CalculateContextMenuOrigin(CreateDummyItem(new Point(_panelTransform.X, _panelTransform.Y)), _popupWidth, _popupHeight, 0, 0, Application.Current.Host.Content.ActualHeight, Application.Current.Host.Content.ActualWidth);
            }
            else{
                zeroAlignment = _menuLayout.CalculateContextMenuOrigin(CreateDummyItem(new Point(current.X, current.Y)), _popupWidth, _popupHeight, 0, 0, Application.Current.Host.Content.ActualHeight, Application.Current.Host.Content.ActualWidth);
            }
            
            // The origin returned by the layout helper is added as a correction that keeps the
            // menu inside the host area.
            _panelTransform.X += zeroAlignment.X;
            _panelTransform.Y += zeroAlignment.Y;            
            _layoutRoot.RenderTransform = _panelTransform;
            // create a translation for _topPopup
            TranslateTransform popupTranslate = new TranslateTransform();

            try{
                // The top popup is then offset by its own position inside _layoutRoot, which was
                // just moved.
                zeroPosition = _topPopup.TransformToVisual(_layoutRoot).Transform(new Point(0, 0));
            }
            catch (Exception)
            {
                _topPopup.IsOpen = false;
                _linePopup.IsOpen = false;
                return;
            }

            popupTranslate.X = zeroPosition.X;
            popupTranslate.Y = zeroPosition.Y;
            _topPopup.RenderTransform = popupTranslate;
        }
        /// <summary>
        /// Shows the popup of the top contextmenuitem
        /// </summary>
        private void ShowPopup()
        {
            MeasureItems();
            PositionTopPopup();

            // figure stroke data
            if (ShowType == ContextMenuShowTypeMode.FlyLine){
                // starts a fly line
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).Duration = new TimeSpan(750000);
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).To = _popupWidth - 5;
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).From = 5;
                // The close handler is detached before the open handler is attached, so that
                // finishing this run starts the menu opening rather than the fly-line teardown.
                _flyLineStoryboard.Completed -= new EventHandler(_flyLineStoryboardClose_Completed);
                _flyLine.TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0,0));
                

                _flyLineStoryboard.Completed += new EventHandler(_flyLineStoryboardOpen_Completed);

                _flyLine.Visibility = Visibility.Visible;
                _flyLineStoryboard.Begin();
            }
            else{
                // Without a fly line, the open step is called directly, so every show type goes
                // through the same open path.
                _flyLineStoryboardOpen_Completed(new object(), new EventArgs());
            }
            // Set as soon as the open starts, not when the animation ends. It is cleared only when
            // the close animation completes.
            IsShowing = true;
        }

        void _flyLineStoryboardOpen_Completed(object sender, EventArgs e){
            // The duration is scaled into animation time. Fade then sets the multiplier to 1, so
            // every other show type passes the full expand duration to the clip animation.
            long multiplier = ExpandDuration * NSPerMS;
            if (ShowType == ContextMenuShowTypeMode.FlyLine){
                // Both fly-line handlers are detached, so this run cannot trigger a second open or
                // a teardown.
                _flyLineStoryboard.Completed -= new EventHandler(_flyLineStoryboardOpen_Completed);
                _flyLineStoryboard.Completed -= new EventHandler(_flyLineStoryboardClose_Completed);
                VisualStateManager.GoToState(this, StateFlyLineFade, true);
            }

            if (_topPopup != null && _popupStoryboardOpen != null)
            {
                // adapt shadow border to size of presenterborder
                _shadowBorder.Width = _presenterBorder.ActualWidth;
                _shadowBorder.Height = _presenterBorder.ActualHeight;
                Point firstpos, secondpos;
                firstpos = new Point();
                secondpos = new Point();
                // The two spline control points pick the easing: accelerate, decelerate, or the
                // default near-linear curve.
                if (ExpandSlide == MenuExpandSlideMode.Accelerate){
                    firstpos = _splinePointAccel1;
                    secondpos = _splinePointAccel2;
                }
                else if (ExpandSlide == MenuExpandSlideMode.Decelerate){
                    firstpos = _splinePointDecel1;
                    secondpos = _splinePointDecel2;
                }
                else{
                    firstpos = _splinePointLinear1;
                    secondpos = _splinePointLinear2;
                }
                // A fresh list is created on every open. The clip helper fills it, and the close
                // animation later reads the same list.
                _collapseRect = new List<Point>{};


                // Fade uses the full duration on the opacity animation, from 0.18 up to 1. The
                // starting opacity is set to 0 so that nothing flashes before the storyboard
                // begins.
                if (ShowType == ContextMenuShowTypeMode.Fade){
                    _menuBorder.Opacity = 0;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).Duration = new TimeSpan(multiplier);
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).From = 0.18;
                    multiplier = 1;
                   
                }
                else if (ShowType == ContextMenuShowTypeMode.Slide)
                {
                    // Slide sets an instant 1→1 opacity animation, so that the clip slide is the
                    // only visible effect.
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).Duration = new TimeSpan(0);
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardOpen.Children[1]).From = 1;
                }

                _menuLayout.CalculateClipAnimation(CreateDummyItem(new Point(_panelTransform.X, _panelTransform.Y)), MenuLayout.Direction.Expand, Orientation.Vertical, -3, 0, _se_daukf, firstpos, secondpos, multiplier, _collapseRect);
                // expand first, contract after.
                double[] ofs = _menuLayout.CalculateMenuClipOverflow(_presenterBorder, _shadowBorder);
                ((Canvas)_presenterBorder.Parent).Height = _popupHeight + ofs[1];
                ((Canvas)_presenterBorder.Parent).Width = _popupWidth + ofs[0];
                // Attached on every open. The completion handler detaches itself, so it fires only
                // once per open.
                _popupStoryboardOpen.Completed += new EventHandler(_popupStoryboardOpen_Completed);
                _popupStoryboardOpen.Begin();


            }
        }

        void _popupStoryboardOpen_Completed(object sender, EventArgs e)
        {
            _popupStoryboardOpen.Completed -= _popupStoryboardOpen_Completed;
            // The notice popup is replaced each time the open finishes, so that at most one is
            // ever shown.
            if (_treatAsUnlicensed)
            {
                if (_unlicensedPopup != null)
                {
                    _unlicensedPopup.IsOpen = false;
                }
                _unlicensedPopup = null;
                _unlicensedPopup = (Popup)Licensing.ShowWarning(_presenterBorder);
            }
        }

        /// <summary>
        /// Hide the popup of the top contextmenuitem
        /// </summary>
        internal void HidePopup()
        {

            // The line is made visible again, because the close sequence is about to run its
            // reverse sweep.
            if (ShowType == ContextMenuShowTypeMode.FlyLine){
                _flyLineStoryboard.Completed -= new EventHandler(_flyLineStoryboardClose_Completed);
                _flyLine.Visibility = Visibility.Visible;
            }


            // close it
            if (_topPopup != null && _popupStoryboardClose != null)
            {

                // Unlike opening, the collapse duration is always passed in full to the clip
                // animation.
                long multiplier = CollapseDuration * NSPerMS;
                Point firstpos, secondpos;
                firstpos = new Point();
                secondpos = new Point();
                if (CollapseSlide == MenuCollapseSlideMode.Accelerate)
                {
                    firstpos = _splinePointAccel1;
                    secondpos = _splinePointAccel2;
                }
                else if (CollapseSlide == MenuCollapseSlideMode.Decelerate)
                {
                    firstpos = _splinePointDecel1;
                    secondpos = _splinePointDecel2;
                }
                else
                {
                    firstpos = _splinePointLinear1;
                    secondpos = _splinePointLinear2;
                }
                _menuLayout.CalculateClipAnimation(CreateDummyItem(new Point(_panelTransform.X, _panelTransform.Y)), MenuLayout.Direction.Collapse, Orientation.Vertical, -3, 2, _sc_daukf, firstpos, secondpos, multiplier, _collapseRect);

                // The opacity animation has zero duration in both branches. Fade jumps from 0.82
                // to 0, and every other mode holds at 1.
                if (CollapseTransition == MenuCollapseTransitionMode.Fade)
                {
                    _menuBorder.Opacity = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).Duration = new TimeSpan(0);
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).To = 0;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).From = 0.82;
                }
                else
                {
                    _menuBorder.Opacity = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).Duration = new TimeSpan(0);
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).To = 1;
                    ((DoubleAnimation)_popupStoryboardClose.Children[1]).From = 1;
                }

                if (_popupStoryboardClose != null)
                {
                    // Detached and reattached so that repeated hides leave exactly one completion
                    // handler on the storyboard.
                    _popupStoryboardClose.Completed -= new EventHandler(_popupStoryboardClose_Completed);
                    _popupStoryboardClose.Completed += new EventHandler(_popupStoryboardClose_Completed);
                }
                _popupStoryboardClose.Begin();
                // The notice popup is closed when the close starts, not when it ends.
                if(_unlicensedPopup!=null)
                    _unlicensedPopup.IsOpen = false;
            }
        }

        void _popupStoryboardClose_Completed(object sender, EventArgs e)
        {
            // Hide is raised only after the close animation finishes, not when the hide is
            // requested.
            OnHide();
            IsShowing = false;
            if (_popupStoryboardClose != null)
            {
                _popupStoryboardClose.Completed -= new EventHandler(_popupStoryboardClose_Completed);
            }
            if (_topPopup != null) // precautionary null check
            {
                // Popups close only after the animation, so the collapse stays visible while it
                // plays.
                _topPopup.IsOpen = false;
                _linePopup.IsOpen = false;
            }
            // With a fly line, the reopen is left to the fly-line completion handler, so that the
            // line finishes its reverse sweep first. Other show types reopen here directly.
            if (ShowType == ContextMenuShowTypeMode.FlyLine)
            {
                _flyLine.Opacity = 1;
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).Duration = new TimeSpan(0);
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).To = 5;
                ((DoubleAnimation)_flyLineStoryboard.Children[0]).From = _popupWidth - 5;
                _flyLineStoryboard.Completed += new EventHandler(_flyLineStoryboardClose_Completed);
                _flyLineStoryboard.Begin();
            }
            else if(_openAfterHide){
                tsShowContextMenu(_proxyPoint);
            }
            // The sizes are zeroed only while the menu stays closed, so that a show run
            // synchronously from here keeps its measured sizes.
            if (_topPopup == null || !_topPopup.IsOpen)
                _popupHeight = _popupWidth = 0;
        }

        void _flyLineStoryboardClose_Completed(object sender, EventArgs e)
        {
            // The line is hidden only when the menu stayed closed. If it was reopened meanwhile,
            // the line must stay visible.
            if (!_topPopup.IsOpen)
            {
                _flyLineStoryboard.Completed -= new EventHandler(_flyLineStoryboardClose_Completed);
                _flyLine.Visibility = Visibility.Collapsed;
            }
            if (_openAfterHide)
            {
                tsShowContextMenu(_proxyPoint);
            }
        }
        #endregion
        #region Silverlight Control Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In the designer, no popups, listeners or storyboards are wired.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            //get refs
           
            _linePopup = GetPartLinePopup();
            _topPopup = GetPartTopPopup();
            // Both popups start closed, so the menu is hidden until a show request.
            _topPopup.IsOpen = false;
            _linePopup.IsOpen = false;
            // initialize right-click context (if needed)
            if (DetectRightClick)
            {
                MouseRightClick.Instance.startListening();
                // Removing before adding keeps exactly one subscription when the template is
                // applied more than once. Delegates to the same instance method compare equal, so
                // the removal matches.
                MouseRightClick.Instance.RightClick -= new MouseRightClick.RightClickEventHandler(OnRightClick);
                MouseRightClick.Instance.RightClick += new MouseRightClick.RightClickEventHandler(OnRightClick);
            }
            else{
                // Even without right-click detection, the global listener is started so that any
                // right click closes an open menu.
                MouseRightClick.Instance.startListening();
                MouseRightClick.Instance.RightClick -= new MouseRightClick.RightClickEventHandler(OnRightClickClose);
                MouseRightClick.Instance.RightClick += new MouseRightClick.RightClickEventHandler(OnRightClickClose);
            }
            // add the translatetransform to itemsBorder           
            _itemsBorderTranslate = (TranslateTransform)GetTemplateChild(Part_ItemsBorderTranslate);
            _itemsGridClipRect = (RectangleGeometry)GetTemplateChild(Part_ItemsGridClipRect);
            // The template must define the ContextMenuStates group with ControlOpened and
            // ControlClosed states. If either is missing, these lookups throw.
            _popupStoryboardOpen = VisualStateManager.GetVisualStateGroups(_layoutRoot).Cast<VisualStateGroup>().Where(stateGroup => stateGroup.Name == GroupControl).FirstOrDefault().States.Cast<VisualState>().Where(state => state.Name == StateControlOpened).First().Storyboard;
            _se_daukf = (DoubleAnimationUsingKeyFrames)_popupStoryboardOpen.Children[0];
            // The first child of each storyboard must be a key-frame animation. It is retargeted
            // to Y, which the clip animation fills with key frames.
            Storyboard.SetTargetProperty(((DoubleAnimationUsingKeyFrames)_popupStoryboardOpen.Children[0]), new PropertyPath("Y"));
            _popupStoryboardClose = VisualStateManager.GetVisualStateGroups(_layoutRoot).Cast<VisualStateGroup>().Where(stateGroup => stateGroup.Name == GroupControl).FirstOrDefault().States.Cast<VisualState>().Where(state => state.Name == StateControlClosed).First().Storyboard;
            _sc_daukf = (DoubleAnimationUsingKeyFrames)_popupStoryboardClose.Children[0];
            Storyboard.SetTargetProperty(((DoubleAnimationUsingKeyFrames)_popupStoryboardClose.Children[0]), new PropertyPath("Y"));

            _menuBorder = (Border)GetTemplateChild(Part_MenuBorder);
            _shadowBorder = (Border)GetTemplateChild(Part_ShadowBorder);
            _presenterBorder = (Border)GetTemplateChild(Part_PresenterBorder);
            
            // These three borders are required. Without them, the open, close and shadow steps
            // could not run.
            if (_menuBorder == null || _shadowBorder == null || _presenterBorder == null){
                throw new Exception("Required XAML element is null.");
            }

            // register presenterborder on topmost (outermost) mouse entry. if its within the control, its within the children or sublevels
            _presenterBorder.MouseEnter -= _topPopup_MouseEnter;
            _presenterBorder.MouseEnter += _topPopup_MouseEnter;
            _presenterBorder.SizeChanged -= _presenterBorder_SizeChanged;
            _presenterBorder.SizeChanged += _presenterBorder_SizeChanged;
            _flyLine = (Line)GetTemplateChild(Part_FlyLine);
            if (_flyLine != null){
                _flyLine.StrokeStartLineCap = PenLineCap.Square;
                _flyLine.StrokeEndLineCap = PenLineCap.Square;
                // The fly-line storyboard is looked up only when the line part exists. It must
                // hold a DoubleAnimation as its first child.
                _flyLineStoryboard = VisualStateManager.GetVisualStateGroups(_layoutRoot).Cast<VisualStateGroup>().Where(stateGroup => stateGroup.Name == GroupFlyLine).FirstOrDefault().States.Cast<VisualState>().Where(state => state.Name == StateFlyLineMove).First().Storyboard;
                _flyLineAnimation = ((DoubleAnimation)_flyLineStoryboard.Children[0]);
                _flyLine.Visibility = Visibility.Collapsed;
            }
            else{
                // Without a fly line part, the show type is forced to None, so that later code
                // never touches the missing line or storyboard. This also runs the ShowType change
                // handler, which hides the menu.
                ShowType = ContextMenuShowTypeMode.None;
            }
            // close it when we click root.
            MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
            MouseRootClick.Instance.RootClick += new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
            // A click at the root closes the menu, unless a child item has the mouse or a reopen
            // is pending.
            MouseRootClick.Instance.startListening();

            LostMouseCapture += Self_LostMouseCapture;

        }

        void _presenterBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Deferred so that ActualWidth and ActualHeight hold the new size when the shadow is
            // resized.
            Dispatcher.BeginInvoke(() =>
            {
                _shadowBorder.Width = _presenterBorder.ActualWidth;
                _shadowBorder.Height = _presenterBorder.ActualHeight;
            });
        }
        /// <summary>
        /// Mouse Enter helper method
        /// </summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event arguments</param>
        void _topPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse entry on the presenter is forwarded as mouse entry on the menu, so that the
            // base menu's hover logic applies to the popup content.
            OnMouseEnter(e);
        }
        /// <summary>
        /// Returns the popup that holds the fly line
        /// </summary>
        /// <returns></returns>
        private CommonPopup GetPartLinePopup()
        {
            return (CommonPopup)GetTemplateChild(Part_LinePopup);
        }
        /// <summary>
        /// Returns the parent popup to create the clip region
        /// </summary>
        /// <returns></returns>
        internal CommonPopup GetPartTopPopup(){
            return (CommonPopup)GetTemplateChild(Part_TopPopup);
        }
        #endregion
        #region Overrides and event methods
        internal override void OnItemClick(MenuItem mi)
        {
            base.OnItemClick(mi);
            // hide context menu only if a leaf
            if (!mi.IsCheckable && mi.Items.Count < 1){
                HideContextMenu();
            }
        }
        /// <summary>
        /// Utility method to react to mouse capture release - overrides a helper method that reacts to same priority mouse capture release for the base control
        /// </summary>
        /// <param name="sender">Object that sends the event</param>
        /// <param name="e">Event that was sent - ignored, since context menu items handle routing that event</param>
        internal override void Self_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // do nothing. The popups take place and as such propagate events.
        }
        /// <summary>
        /// Utility method to handle root clicks - overrides a helper method about how a root click affects the base control
        /// </summary>
        /// <param name="sender">Object that sends the event</param>
        /// <param name="e">Event that was sent - ignored since it does not hold information about hidden/covered elements on visual tree</param>
        internal override void Root_LeftButtonDown(object sender, RootClickEventArgs e)
        {
            // don't close it, we just clicked on a submenu.
            if(_childHasMouse){
                return;
            }
            // ignore if we already have a delegate pending;
            if (_openAfterHide)
                return;
            // dont closechain - else we get a null ref in itempresenter since chainitem is null at the bottom.
            _childHasMouse = false;
            HideContextMenu();
        }
        /// <summary>
        /// Determines whether the item is its own container.
        /// </summary>
        /// <param name="item">The item to check</param>
        /// <returns>True if the item is a MenuItem</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Only a MenuItem counts as its own container. Any other item gets a generated
            // container.
            return item is MenuItem;
        }
        #endregion
        #region Silverlight Dependency Property Wrappers
        /// <summary>
        /// Gets or sets the active context type of the contextmenu
        /// </summary>
        public ContextMenuTypeMode ContextType
        {
            get { return (ContextMenuTypeMode)GetValue(ContextTypeProperty); }
            set { SetValue(ContextTypeProperty, value); }
        }
        /// <summary>
        /// Dependency Property definition for ContextType.
        /// </summary>
        public static readonly DependencyProperty ContextTypeProperty =
            DependencyProperty.Register("ContextType", typeof(ContextMenuTypeMode), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnContextTypePropertyChanged)));
        /// <summary>
        /// Dependency Property Changed handler for ContextType.
        /// </summary>
        /// <param name="dpObj">The dependency object that is transmitting the changed event</param>
        /// <param name="change">The change event information that describes the change that has occurred</param>
        private static void OnContextTypePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cme = dpObj as ContextMenu;
            if (cme != null)
            {
                cme.OnContextTypeChanged(new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raises the ContextType Property Changed Event - triggers property changed delegate
        /// </summary>
        /// <param name="e">The routed event argument containing the old and new change options</param>
        internal void OnContextTypeChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ContextType");
        }
        /// <summary>
        /// Gets or sets the name of the element who's right-click event will show the parent contextmenu
        /// </summary>
        public string ContextTarget
        {
            get { return (string)GetValue(ContextTargetProperty); }
            set { SetValue(ContextTargetProperty, value); }
        }
        /// <summary>
        /// Dependency Property definition for ContextTarget.
        /// </summary>
        public static readonly DependencyProperty ContextTargetProperty =
            DependencyProperty.Register("ContextTarget", typeof(string), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnContextTargetPropertyChanged)));
        /// <summary>
        /// Dependency Property Changed handler for ContextTarget.
        /// </summary>
        /// <param name="dpObj">The dependency object that is transmitting the changed event</param>
        /// <param name="change">The change event information that describes the change that has occurred</param>
        private static void OnContextTargetPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cme = dpObj as ContextMenu;
            if (cme != null)
            {
                cme.OnContextTargetChanged(new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raises the ContextTarget Property Changed Event - triggers property changed delegate
        /// </summary>
        /// <param name="e">The routed event argument containing the old and new change options</param>
        internal void OnContextTargetChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ContextTarget");
        }
        /// <summary>
        /// Gets or sets the whether the right-click actually looks for the right-click event, or takes a monitor pattern
        /// </summary>
        public bool DetectRightClick
        {
            get { return (bool)GetValue(DetectRightClickProperty); }
            set { SetValue(DetectRightClickProperty, value); }
        }
        /// <summary>
        /// Dependency Property definition for DetectRightClick.
        /// </summary>
        public static readonly DependencyProperty DetectRightClickProperty =
            DependencyProperty.Register("DetectRightClick", typeof(bool), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnDetectRightClickPropertyChanged)));
        /// <summary>
        /// Dependency Property Changed handler for DetectRightClick.
        /// </summary>
        /// <param name="dpObj">The dependency object that is transmitting the changed event</param>
        /// <param name="change">The change event information that describes the change that has occurred</param>
        private static void OnDetectRightClickPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cme = dpObj as ContextMenu;
            if (cme != null)
            {
                cme.OnDetectRightClickChanged(new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raises the DetectRightClick Property Changed Event - triggers property changed delegate
        /// </summary>
        /// <param name="e">The routed event argument containing the old and new change options</param>
        internal void OnDetectRightClickChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("DetectRightClick");
        }
        /// <summary>
        /// Gets or sets the whether the context menu is currently showing itself
        /// </summary>
        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }
        /// <summary>
        /// Dependency Property definition for IsShowing.
        /// </summary>
        public static readonly DependencyProperty IsShowingProperty =
            DependencyProperty.Register("IsShowing", typeof(bool), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnIsShowingPropertyChanged)));
        /// <summary>
        /// Dependency Property Changed handler for IsShowing.
        /// </summary>
        /// <param name="dpObj">The dependency object that is transmitting the changed event</param>
        /// <param name="change">The change event information that describes the change that has occurred</param>
        private static void OnIsShowingPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cme = dpObj as ContextMenu;
            if (cme != null)
            {
                cme.OnIsShowingChanged(new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raises the IsShowing Property Changed Event - triggers property changed delegate
        /// </summary>
        /// <param name="e">The routed event argument containing the old and new change options</param>
        internal void OnIsShowingChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("IsShowing");
        }
        /// <summary>
        /// Gets or sets the animation used when the context menu is shown
        /// </summary>
        public ContextMenuShowTypeMode ShowType
        {
            get { return (ContextMenuShowTypeMode)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }
        /// <summary>
        /// Dependency Property definition for ShowType.
        /// </summary>
        public static readonly DependencyProperty ShowTypeProperty =
            DependencyProperty.Register("ShowType", typeof(ContextMenuShowTypeMode), typeof(ContextMenu), new PropertyMetadata(new PropertyChangedCallback(OnShowTypePropertyChanged)));
        /// <summary>
        /// Dependency Property Changed handler for ShowType.
        /// </summary>
        /// <param name="dpObj">The dependency object that is transmitting the changed event</param>
        /// <param name="change">The change event information that describes the change that has occurred</param>
        private static void OnShowTypePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            ContextMenu cme = dpObj as ContextMenu;
            if (cme != null)
            {
                // Leaving FlyLine hides the line at once, because the new show type will not hide
                // it.
                if ((ContextMenuShowTypeMode)(change.OldValue) == ContextMenuShowTypeMode.FlyLine && cme._flyLine != null)
                {
                    cme._flyLine.Visibility = Visibility.Collapsed;
                }
                // Any show type change closes an open menu, so that an animation set up for the
                // old type does not finish under the new one.
                cme.HideContextMenu();
                cme.OnShowTypeChanged(new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Raises the ShowType Property Changed Event - triggers property changed delegate
        /// </summary>
        /// <param name="e">The routed event argument containing the old and new change options</param>
        internal void OnShowTypeChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShowType");
        }

        #endregion
    }
}
