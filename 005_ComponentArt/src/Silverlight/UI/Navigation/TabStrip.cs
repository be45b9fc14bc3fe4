/*
 * Shows a row of TabStripTab containers along one edge of the control. The row is always laid out
 * horizontally, and template transforms turn it for the Left, Right and Bottom alignments. Tabs
 * come from Items directly, from an XML file loaded when the template is applied, or from a SOA.UI
 * GetTabs call whose response is turned into new tabs. In Arrows overflow mode, a shared
 * DispatcherTimer scrolls the ScrollViewer at a growing speed while a scroll button is held or a
 * dragged tab hovers over one; in Wrap mode the items panel is sized to the control. A drag runs
 * from StartDrag to the popup's MouseMove handler, which picks the drop target, and ends in the
 * popup's MouseLeftButtonUp handler, which reorders Items and raises TabMoved. OnApplyTemplate
 * must run before the scrolling, alignment and drag code, because it looks up the template parts
 * and creates the timer they use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ComponentArt.Silverlight.UI.Utils;
using WrapPanel = ComponentArt.Silverlight.UI.Utils.WrapPanel;
using ComponentArt.SOA.UI;
using System.ServiceModel;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// Top needs no transform; Update_Alignment rotates and flips the horizontal layout for the
    /// other three values.
    /// </summary>
    public enum TabStripAlignment
    {
        /// <summary>
        /// Top falls into the default case of Update_Alignment, so no transform is changed for it.
        /// </summary>
        Top,
        Left,
        Right,
        Bottom
    }

    /// <summary>
    /// The values are set explicitly; Arrows is 0, which makes it the enum's default value.
    /// </summary>
    public enum TabStripOverflow
    {
        Wrap = 1,
        Arrows = 0
    }

    /// <summary>
    /// Displays a list of tabs along one side of the control.
    /// 
    /// When there is not enough space, the tabs either wrap to multiple rows or
    /// can be scrolled with arrow buttons. Tabs can be reordered via drag-and-drop,
    /// and can be loaded from XML or via the SOA.UI Silverlight API.
    /// </summary>
    public class TabStrip : BaseItemsControl<TabStripTab>, IControl, IDisposable, INotifyPropertyChanged
    {
        #region Private Properties
        /// <summary>
        /// The three transforms are template parts. Update_Alignment writes to them so that the
        /// horizontal tab row appears along the left, right or bottom edge.
        /// </summary>
        RotateTransform _RotateTransform;
        TranslateTransform _TranslateTransform;
        ScaleTransform _ScaleTransform;
        Grid _RootGrid;
        RectangleGeometry _ClipGeometry;
        ScrollViewer _ScrollViewer;
        Image _ScrollRightIcon;
        Image _ScrollLeftIcon;
        /// <summary>
        /// Template part used as the drop indicator. TabDropShow moves it to the target tab's
        /// top-left corner and stores that tab in its Tag.
        /// </summary>
        CommonPopup _TabDropPopup;
        /// <summary>
        /// A new popup is built for each drag by CreateDragPopup. It holds the mouse capture for
        /// the whole drag, and its Tag holds the tab being dragged.
        /// </summary>
        internal CommonPopup _TabDragPopup;
        /// <summary>
        /// Cleared at the start of a drag and on every mouse move, then set to the last tab hit on
        /// that move. oPopup_MouseLeftButtonUp reads it to decide whether to reorder.
        /// </summary>
        TabStripTab _TabDropTarget;
        /// <summary>
        /// Found lazily by Update_Wrap through GetItemsPanel. Until then it is null, and the width
        /// fix-ups in PrepareContainerForItemOverride and _deserializeNewSoaTabs are skipped.
        /// </summary>
        WrapPanel _ItemWrap;
        ItemsPresenter _ItemsRoot;
        Button _ScrollDown;
        Button _ScrollUp;
        /// <summary>
        /// Created, but not started, in OnApplyTemplate. The scroll buttons and the drag hover
        /// logic start and stop it, and the tick handler stops it at either end.
        /// </summary>
        DispatcherTimer _ScrollTimer;
        /// <summary>
        /// Pixels added to the horizontal offset per tick. The sign gives the direction: negative
        /// moves toward offset 0, positive toward the end. Each start sets it to -1 or 1, and the
        /// tick handler then grows it.
        /// </summary>
        double ScrollSpeed;
        /// <summary>
        /// Captured in OnApplyTemplate before Update_Alignment starts changing Width and Height. In
        /// Arrows mode it is the size the control shrinks from and returns to.
        /// </summary>
        double OriginalWidth;
        double OriginalHeight;
        public Dictionary<string, object> Attributes;
        #endregion

        #region Public Properties

        /// <summary>
        /// Provides a BindingCollection of all tabs in the TabStrip.
        /// </summary>
        public BindingCollection<TabStripTab> TabStripTabs { get; private set; }

        /// <summary>
        /// Gets or sets the style for individual tabs in the TabStrip.
        /// </summary>
        public Style TabStyle
        {
            get; set;
        }

        /// <summary>
        /// Specifies whether or not tabs can be reordered via drag-and-drop.
        /// </summary>
        public bool AllowReorder
        {
            get; set;
        }

        /// <summary>
        /// Specifies whether or not TabStrip has any tabs
        /// </summary>
        public new bool HasItems
        {
            get { return base.HasItems; }
        }


        /// <summary>
        /// Specifies whether the user is dragging a tab with the mouse.
        /// </summary>
        public bool IsDragging;
        #endregion


        /// <summary>
        /// Wraps the container list in TabStripTabs and sets the default style key, so the generic
        /// TabStrip template is used.
        /// </summary>
        public TabStrip()
        {

            // The collection is built over ItemContainers, so it reflects the generated
            // TabStripTab containers rather than a separate copy.
            this.TabStripTabs = new BindingCollection<TabStripTab>(this.ItemContainers);

            this.DefaultStyleKey = typeof(TabStrip);

            // PropertyDefaults
            AllowReorder = false;


        }

        /// <summary>
        /// Handles XmlLoaded from the helper created in OnApplyTemplate. The XML is converted into
        /// a temporary TabStrip, and its items are moved into this control.
        /// </summary>
        void xbh_XmlLoaded(object sender, RoutedEventArgs e)
        {
            // The converted result is cast to TabStrip, so the XML must describe a TabStrip or the
            // cast throws.
            TabStrip ts = (TabStrip)((XmlBindingHelper)sender).ConvertXml(null);

            // The count is read once because Items shrinks on each pass. Taking index 0 each time
            // moves every item in its original order; for A, B, C the passes move A, then B, then
            // C.
            for (int i = 0, iCnt = ts.Items.Count; i < iCnt; i++)
            {
                object item = ts.Items[0];
                ts.Items.RemoveAt(0);
                Items.Add(item);
            }
        }

        /// <summary>
        /// Called when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Read before anything else, because Update_Alignment later overwrites Width and
            // Height and compares against these values.
            OriginalHeight = Height;
            OriginalWidth = Width;

            Application app = Application.Current;
            if (app != null)
            {
                Utils.MouseWheel.EnableIScrollableOnly(app.RootVisual);
            }

            // XML loading starts only when XmlBindingSource is set. The two mapping properties are
            // keys into this control's own Resources, and each lookup is cast to its mapping
            // collection type.
            if (XmlBindingSource != null)
            {
                CustomAttributeMappingCollection AttrMap = null;
                if (CustomAttributeMapping != null)
                {
                    AttrMap = (CustomAttributeMappingCollection)base.Resources[CustomAttributeMapping];
                }

                CustomNodeMappingCollection NodeMap = null;
                if (CustomNodeMapping != null)
                {
                    NodeMap = (CustomNodeMappingCollection)base.Resources[CustomNodeMapping];
                }

                XmlBindingHelper xbh = new XmlBindingHelper();
                xbh.NodeMap = NodeMap;
                xbh.AttrMap = AttrMap;
                xbh.XmlLoaded +=new RoutedEventHandler(xbh_XmlLoaded);
                // Tabs from the file arrive later, when XmlLoaded fires and xbh_XmlLoaded moves
                // them into Items.
                xbh.LoadXmlFile(XmlBindingSource);
            }
            base.ApplyTemplate();

            // Apply TabStyle as appropriate.
            foreach (TabStripTab tab in Items)
            {
                if (tab != null)
                {
                    // TabStyle only fills tabs with no Style of their own, so a style set on a tab
                    // directly always wins.
                    if (tab.Style == null)
                    {
                        if (TabStyle != null) { tab.Style = TabStyle; }
                    }
                }
            }


            // Each part is looked up by name, and the explicit casts throw if a part has another
            // type. Update_Alignment and the scroll handlers use _ScrollViewer, the transforms and
            // the buttons without null checks, so the template is expected to provide them.
            this._RootGrid = (Grid)GetTemplateChild("_RootGrid");
            this._ItemsRoot = ((ItemsPresenter)GetTemplateChild("ItemsRoot"));
            this._ScrollViewer = ((ScrollViewer)GetTemplateChild("_ScrollViewer"));
            this._ScrollLeftIcon = ((Image)GetTemplateChild("_ScrollLeftIcon"));
            this._ScrollRightIcon = ((Image)GetTemplateChild("_ScrollRightIcon"));
            this._ClipGeometry = ((RectangleGeometry)GetTemplateChild("_ClipGeometry"));
            this._RotateTransform = (RotateTransform)GetTemplateChild("_RotateTransform");
            this._TranslateTransform = (TranslateTransform)GetTemplateChild("_TranslateTransform");
            this._ScaleTransform = (ScaleTransform)GetTemplateChild("_ScaleTransform");
            this._TabDropPopup = (CommonPopup)GetTemplateChild("_TabDropPopup");
            this._ScrollUp = (Button)GetTemplateChild("_ScrollUp");
            this._ScrollDown = (Button)GetTemplateChild("_ScrollDown");
            // Only _ScrollUp is tested; when it exists, _ScrollDown is taken to exist as well.
            if(_ScrollUp != null)
            {
                this._ScrollUp.Click += new RoutedEventHandler(_ScrollUp_Click);
                this._ScrollDown.Click += new RoutedEventHandler(_ScrollDown_Click);
            }

            // The 25 ms interval gives about 40 ticks a second. Together with the speed growth in
            // _ScrollTimer_Tick, this sets how fast the strip scrolls.
            this._ScrollTimer = new DispatcherTimer();
            this._ScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 25);
            this._ScrollTimer.Tick += new EventHandler(_ScrollTimer_Tick);

            // Update_Alignment runs after every layout pass and Update_Wrap after every size
            // change, so both keep following later changes to Alignment, Overflow and size.
            this.LayoutUpdated += new EventHandler(TabStrip_LayoutUpdated);
            this.SizeChanged += new SizeChangedEventHandler(TabStrip_SizeChanged);
            this.Loaded +=new RoutedEventHandler(TabStrip_Loaded);
            
            // The icon callbacks are called by hand because they do nothing while the template
            // images are null. Calling them now pushes icon sources set before the template
            // existed into _ScrollLeftIcon and _ScrollRightIcon. The callbacks ignore the empty
            // event args.
            ScrollLeftIconSourcePropertyChanged(this,new DependencyPropertyChangedEventArgs());
            ScrollRightIconSourcePropertyChanged(this,new DependencyPropertyChangedEventArgs());

            Licensing.VerifyLicense(this);

            // A GetTabs request is sent once the template is applied, but only when SoaServiceUrl
            // is set. SoaRequestTag travels with it as the request Tag.
            if (!string.IsNullOrEmpty(this.SoaServiceUrl))
            {
                SoaTabStripGetTabsRequest request = new SoaTabStripGetTabsRequest();
                request.Tag = this.SoaRequestTag;
                invokeSoaClient(request, SoaServiceUrl);
            }
        }

        /// <summary>
        /// Runs for each generated container. It applies TabStyle and, outside Wrap mode, resizes
        /// the items panel so that all tabs fit on a single line.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            TabStripTab tab = element as TabStripTab;
            
            if (tab != null)
            {                
                // Apply TabStyle as appropriate.
                if (tab.Style == null)
                {
                    if (TabStyle != null) { tab.Style = TabStyle; }
                }          
                
                // Force ItemWrap to proper width if TOS != wrap
                if (Overflow != TabStripOverflow.Wrap && _ItemWrap != null)
                {
                    // The panel is first made very wide so no tab wraps while being measured.
                    // UpdateLayout then makes each ActualWidth current, and the panel is set to
                    // their sum: tabs 80, 100 and 60 wide give a panel 240 wide.
                    _ItemWrap.Width = 90210; // Set to large width for calculations.
                    UpdateLayout();
                    double sum = 0;
                    // The foreach casts every item to TabStripTab, so in this mode Items must hold
                    // only TabStripTab instances or the loop throws.
                    foreach (TabStripTab t in Items)
                    {
                        sum += t.ActualWidth;
                    }
                    _ItemWrap.Width = sum;
                }
                UpdateLayout();
            }
        }



        #region Scrolling Logic



        /// <summary>
        /// On an interval, scroll the flow panel by the current scroll speed.
        /// </summary>
        void _ScrollTimer_Tick(object sender, EventArgs e)
        {            
            // Moves the ScrollViewer by the current speed. ScrollToHorizontalOffset clamps the
            // offset to the scrollable range.
            _ScrollViewer.ScrollToHorizontalOffset(_ScrollViewer.HorizontalOffset + ScrollSpeed);

            // Accelerate the scroll until the scroll speed reaches its limit.
            if ((ScrollSpeed < 7.5) && (ScrollSpeed > -7.5))
            {
                ScrollSpeed = ScrollSpeed * (1.3);
            }

            // The scroll button states are determined here so it looks like the events are attached to the button.
            if (_ScrollViewer.HorizontalOffset < (_ScrollViewer.ScrollableWidth - 1))
            {
                _ScrollUp.Visibility = Visibility.Visible;
            }
            else
            {
                // The scroll button reached the right side of the scroll area, so stop the timer.
                if (ScrollSpeed > 0)
                {
                    _ScrollTimer.Stop();
                }

                // Hide _Scroll up
                VisualStateManager.GoToState(_ScrollUp, "Normal", true);
                _ScrollUp.Visibility = Visibility.Collapsed;
                _ScrollUp.ClickMode = ClickMode.Press;
            }

            // The mirror of the check above, for the start of the scroll range: at offset 0 the
            // down button is hidden and a backward scroll is stopped.
            if (_ScrollViewer.HorizontalOffset > 0)
            {
                _ScrollDown.Visibility = Visibility.Visible;
            }
            else
            {
                // The scroll button reached the left side of the scroll area, so stop the timer.
                if (ScrollSpeed < 0)
                {
                    _ScrollTimer.Stop();
                }

                VisualStateManager.GoToState(_ScrollDown, "Normal", true);
                _ScrollDown.Visibility = Visibility.Collapsed;
                _ScrollDown.ClickMode = ClickMode.Press;


            }
        }


        /// <summary>
        /// Fired when _ScrollDown is clicked. The first click starts the _ScrollTimer, scrolling
        /// towards the start; a second click stops it.
        /// </summary>
        void _ScrollDown_Click(object sender, RoutedEventArgs e)
        {
            // The press fires Click under ClickMode.Press and starts the timer. Switching to
            // Release makes the button fire Click again when the mouse is released, which takes
            // this branch and stops it, so the strip scrolls for as long as the button is held.
            // The timer is shared, so a click here also stops a scroll started by _ScrollUp.
            if (_ScrollTimer.IsEnabled)
            {
                // if _ScrollDown has already been clicked once, the second click will stop the timer.
                _ScrollTimer.Stop();
                _ScrollDown.ClickMode = ClickMode.Press;
            }
            else
            {
                // Start the _ScrollTimer, which when time expires will increase the Canvases Public Properties (and handle the scrolling).
                _ScrollTimer.Start();
                // Negative speed scrolls toward offset 0; _ScrollTimer_Tick grows it from -1
                // toward its limit.
                ScrollSpeed = (-1);
                _ScrollDown.ClickMode = ClickMode.Release;
            }
        }

        /// <summary>
        /// Fired when _ScrollUp is clicked. The first click starts the _ScrollTimer, scrolling
        /// towards the end; a second click stops it.
        /// </summary>
        void _ScrollUp_Click(object sender, RoutedEventArgs e)
        {
            // Same press-and-hold cycle as _ScrollDown_Click, with ClickMode switching between
            // Press and Release. Here the speed is positive, so the strip scrolls toward the end
            // of the range.
            if (_ScrollTimer.IsEnabled)
            {
                // if _ScrollUp has already been clicked once, the second click will stop the timer.
                _ScrollTimer.Stop();
                _ScrollUp.ClickMode = ClickMode.Press;
            }
            else
            {
                // Start the _ScrollTimer, which when time expires will increase the Canvases Public (and handle the scrolling).
                _ScrollTimer.Start();
                ScrollSpeed = (1);
                _ScrollUp.ClickMode = ClickMode.Release;
            }
        }

        void TabStrip_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        /// <summary>
        /// Builds a new BitmapImage by appending the image's URI string to the base image's URI
        /// string; for example, a base of "img/" and an image of "left.png" give "img/left.png".
        /// With no base, the image is returned unchanged. Both sources must be BitmapImage, or the
        /// casts throw.
        /// </summary>
        internal ImageSource AddImagesSources(ImageSource baseImageSource, ImageSource imageSource)
        {                       
            if (baseImageSource != null)
            {
                return new BitmapImage(new Uri(((BitmapImage)baseImageSource).UriSource.ToString() + ((BitmapImage)imageSource).UriSource.ToString(), UriKind.RelativeOrAbsolute));
            }

            return imageSource;
        }




        #endregion

        #region Tab Management

        /// <summary>
        /// Sizes the items panel according to the overflow mode and alignment.
        /// </summary>
        internal void Update_Wrap()
        {

            // The panel is only available once the ItemsPresenter has generated it. Until then
            // GetItemsPanel returns null, and the next size change tries again. The cast requires
            // the items panel to be this WrapPanel type.
            if (_ItemWrap == null)
            {
                _ItemWrap = (WrapPanel)GetItemsPanel();
            }

            // In Wrap mode the panel takes the control's size. For Left and Right the two values
            // are swapped, because the row is rotated a quarter turn: a control 40 wide and 300
            // tall gets a panel 300 wide and 40 tall.
            if (Overflow == TabStripOverflow.Wrap && _ItemWrap != null)
            {
                if (Alignment == TabStripAlignment.Right || Alignment == TabStripAlignment.Left)
                {
                    _ItemWrap.Width = Height;
                    _ItemWrap.Height = Width;
                }
                else
                {
                    _ItemWrap.Width = Width;
                    _ItemWrap.Height = Height;
                }
            }
            else if (Overflow == TabStripOverflow.Wrap == false && _ItemWrap != null)
            {
                // Rearenge to fit
                _ItemWrap.Width = 90210;
                // Same single-line sizing as in PrepareContainerForItemOverride, but without a
                // forced UpdateLayout. The sum therefore uses the ActualWidth values from the
                // latest layout pass.
                double sum = 0;
                foreach (TabStripTab tab in Items)
                {
                    sum += tab.ActualWidth;
                }
                _ItemWrap.Width = sum;
            }

        }

        #endregion

        #region Dragging

        /// <summary>
        /// Show the popup indicating that the tab can be dropped there.
        /// </summary>
        /// <param name="sender">The TabStripTab the tab is being dragged over</param>
        internal void TabDropShow(TabStripTab sender)
        {
            // Places the indicator at the target tab's top-left corner, converted into the
            // coordinates of the popup's parent and moved 1 px to the right. The popup's Child
            // must be a Control for the height assignment.
            if (_TabDropPopup != null)
            {                
                Point xy = sender.TransformToVisual(_TabDropPopup.Parent as UIElement).Transform(new Point(0, 0));
                _TabDropPopup.VerticalOffset = xy.Y;
                _TabDropPopup.HorizontalOffset = xy.X + 1;
  
                // Set the height of the droppopup to the height of the target.
                ((Control)_TabDropPopup.Child).Height = sender.ActualHeight;
                _TabDropPopup.IsOpen = true;
                // The Tag keeps the tab the indicator was last shown for; TabDropHide closes the
                // popup but leaves the Tag set.
                _TabDropPopup.Tag = sender; //Save the dropTarget in the popup.
            }
        }

        internal void TabDropHide()
        {
            if (_TabDropPopup != null)
            {
                _TabDropPopup.IsOpen = false;
            }
        }




        #endregion

        #region Alignment

        /// <summary>
        /// Updates TabStrip to look correct in various alignments.
        /// </summary>
        internal void Update_Alignment()
        {

            // Runs on every LayoutUpdated. It resizes and transforms the root parts for the
            // current alignment, passes the alignment to every tab, and in Arrows mode fits the
            // control's length to its tabs.
            if (_RootGrid != null)
            {
                // The actual sizes are read before the switch writes any Width or Height, so the
                // Bottom case rotates about the current center.
                double _RootGridActualWidth = _RootGrid.ActualWidth;
                double _RootGridActualHeight = _RootGrid.ActualHeight;

                switch (Alignment)
                {
                    // Left and Right swap the grid and ScrollViewer sizes, so the horizontal row
                    // gets the control's height as its length before it is turned a quarter turn.
                    case TabStripAlignment.Left:
                        _RootGrid.Height = Width;
                        _RootGrid.Width = Height;

                        _ScrollViewer.Height = Width;
                        _ScrollViewer.Width = Height;

                        _ScaleTransform.ScaleY = -1;
                        _RotateTransform.Angle = -90;
                        break;

                    // Bottom turns the row half a turn about its center, mirrors it horizontally,
                    // and shifts it by its width, so the tabs read left to right along the bottom
                    // edge.
                    case TabStripAlignment.Bottom:
                        _RotateTransform.CenterX = _RootGridActualWidth / 2;
                        _RotateTransform.CenterY = _RootGridActualHeight / 2;
                        _RotateTransform.Angle = -180;

                        _TranslateTransform.X = -_RootGridActualWidth;

                        _ScaleTransform.ScaleX = -1;
                        break;

                    case TabStripAlignment.Right:
                        _RootGrid.Height = Width;
                        _RootGrid.Width = Height;

                        _ScrollViewer.Height = Width;
                        _ScrollViewer.Width = Height;

                        // Right shifts the content by the control's Width to bring the rotated row
                        // back into the control's bounds.
                        _TranslateTransform.X = Width;
                        _RotateTransform.Angle = 90;
                        break;

                    default:
                        break;
                }

                
            }

            foreach (TabStripTab tab in this.Items)
            {
                // Each tab adjusts its own appearance for the alignment; this runs on every layout
                // pass, not only when Alignment changes.
                tab.Update_Alignment(Alignment);
            }

            // In Arrows mode the control shrinks to its tabs when they fit, and otherwise returns
            // to its original size and shows the arrows. With OriginalWidth 400, tabs totalling
            // 250 set Width to 250, while tabs totalling 450 set it back to 400.
            if (Overflow == TabStripOverflow.Arrows)
            {
                double itemSum = 0;

                foreach (TabStripTab tab in this.Items)
                {
                    itemSum += tab.ActualWidth;
                }

                // Set Widths as appropriate
                if (Alignment == TabStripAlignment.Top && itemSum < OriginalWidth ||
                    Alignment == TabStripAlignment.Bottom && itemSum < OriginalWidth
                    )
                {
                    // Setting Width or Height here starts another layout pass, which calls this
                    // method again through LayoutUpdated.
                    Width = itemSum;
                }
                else if (Alignment == TabStripAlignment.Top || Alignment == TabStripAlignment.Bottom)
                {
                    // The arrows are only turned visible here; hiding them at either end is done
                    // in _ScrollTimer_Tick.
                    if (_ScrollViewer.ScrollableWidth > 0 && _ScrollViewer.HorizontalOffset < _ScrollViewer.ScrollableWidth)
                    {
                        _ScrollUp.Visibility = Visibility.Visible;
                    }

                    if (_ScrollViewer.ScrollableWidth > 0 && _ScrollViewer.HorizontalOffset > 0)
                    {
                        _ScrollDown.Visibility = Visibility.Visible;
                    }

                    // If the horizontal scrollbar are visible, don't resize.
                    this.Width = OriginalWidth;
                }

                // For Left and Right the row runs along the control's height, so the tab total is
                // compared with OriginalHeight. ScrollableWidth is still used because the
                // ScrollViewer is laid out horizontally before it is rotated.
                if (Alignment == TabStripAlignment.Left && itemSum < OriginalHeight ||
                    Alignment == TabStripAlignment.Right && itemSum < OriginalHeight
                    )
                {
                    {
                        this.Height = itemSum;
                    }
                }
                else if (Alignment == TabStripAlignment.Left || Alignment == TabStripAlignment.Right)
                {
                    if (_ScrollViewer.ScrollableWidth > 0 && _ScrollViewer.HorizontalOffset < _ScrollViewer.ScrollableWidth)
                    {
                        _ScrollUp.Visibility = Visibility.Visible;
                    }

                    if (_ScrollViewer.ScrollableWidth > 0 && _ScrollViewer.HorizontalOffset > 0)
                    {
                        _ScrollDown.Visibility = Visibility.Visible;
                    }

                    // If the horizontal scrollbar are visible, don't resize.
                    this.Height = OriginalHeight;
                }
            }
        }

        
        #endregion

        #region EventHandlers

        void TabStrip_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the items panel sized to the control in Wrap mode, or fitted to the tabs
            // otherwise, whenever the control resizes.
            Update_Wrap();
        }



        void TabStrip_LayoutUpdated(object sender, EventArgs e)
        {
            // This is what keeps the alignment transforms and the Arrows sizing current after
            // every layout pass.
            Update_Alignment();
        }



        #region Events

        #region MouseEvents
        /// <summary>
        /// Fires when the mouse enters a new tab.
        /// </summary>
        public event EventHandler<TabStripTabEventArgs> TabMouseEnter;

        /// <summary>
        /// Fires when the mouse leaves a tab.
        /// </summary>
        public event EventHandler<TabStripTabEventArgs> TabMouseLeave;
        #endregion

        /// <summary>
        /// Fires when a tab is clicked.
        /// </summary>
        public event EventHandler<TabStripTabEventArgs> TabClick;


        
        #region Tab Mouse Events

        /// <summary>
        /// Selects the given tab and unselects all others.
        /// </summary>
        /// <param name="myItem">The tab to select.</param>
        public void SetSelected(TabStripTab myItem)
        {
            // Every tab is moved to Unselected first, so at most one tab, the one passed in, ends
            // up selected. The passed tab is not checked for being in Items.
            foreach (TabStripTab item in Items)
            {
                VisualStateManager.GoToState(item, "Unselected", true);
                item.IsSelected = false;
            }
            VisualStateManager.GoToState(myItem, "Selected", true);
            myItem.IsSelected = true;
        }

        // these functions are called by the TabstripTab class and called when the events are fired
        internal void Tab_MouseEnter(TabStripTab tab, MouseEventArgs e)
        {
            // Raised with the tab wrapped in TabStripTabEventArgs; the mouse arguments are not
            // passed on to handlers.
            if (TabMouseEnter != null)
            {
                TabMouseEnter(this, new TabStripTabEventArgs(tab));
            }
        }

        internal void Tab_MouseLeave(TabStripTab tab, MouseEventArgs e)
        {
            if (TabMouseLeave != null)
            {
                TabMouseLeave(this, new TabStripTabEventArgs(tab));
            }
        }

        /// <summary>
        /// Updates tab state and fires TabClick event.
        /// </summary>
        /// <param name="tab">The clicked tab.</param>
        internal void Tab_Click(TabStripTab tab, MouseEventArgs e)
        {
            // start by setting the state of all the non-clicked tabs to normal
            foreach (TabStripTab item in Items)
            {
                VisualStateManager.GoToState(item, "Unselected", true);
                item.IsSelected = false;
            }
            VisualStateManager.GoToState(tab, "Selected", true);
            tab.IsSelected = true;

            // TabClick is raised after the selection has been updated, so handlers already see the
            // clicked tab with IsSelected set to true.
            if (TabClick != null)
            {
                TabClick(this, new TabStripTabEventArgs(tab));
            }
        }
        #endregion


        /// <summary>
        /// Fires immediately after a tab has been dragged.
        /// </summary>
        public event EventHandler<TabStripTabMovedEventArgs> TabMoved;

        internal void StartDrag(TabStripTab myItem)
        {
            // Nothing happens unless AllowReorder is true, so tabs cannot be dragged by default.
            if (AllowReorder)
            {
                #region Setup the Popup
                // Create a new _TabDragPopup for the tab being dragged.
                IsDragging = true;
                // Both branches build a new popup, so each drag gets a fresh one bound to the tab
                // now being dragged.
                if (_TabDragPopup == null)
                {
                    _TabDragPopup = CreateDragPopup(myItem);
                }
                else
                {
                    _TabDragPopup = null;
                    _TabDragPopup = CreateDragPopup(myItem);
                }

                // Clears a target left from an earlier drag, so a drop without any movement
                // reorders nothing.
                _TabDropTarget = null;
                myItem.ReleaseMouseCapture();
                myItem.ClickMode = ClickMode.Press;
                myItem._IsMouseDown = false;
                // Mouse capture moves from the tab to the popup's child. From here on, the popup's
                // MouseMove and MouseLeftButtonUp handlers receive the rest of the drag, even
                // outside the control.
                _TabDragPopup.Child.CaptureMouse();
               _TabDragPopup.Tag = myItem; // Save in the popup the TabStripTab that is being dragged.
               _TabDragPopup.IsOpen = true;
                #endregion Setup the Popup

            }
        }

        /// <summary>
        /// Builds the drag image. With a DragTemplate, the tab's Attributes are filled in and
        /// turned into an object for that template. Without one, a plain grey rounded border the
        /// size of the tab is used.
        /// </summary>
        internal CommonPopup CreateDragPopup(TabStripTab myItem)
        {
            CommonPopup oPopup = new CommonPopup();
            // generate the popup containing an image of the selected tab
            // Guard Condition
            if (DragTemplate != null)
            {
                // Data Template wants an object with the properties it want, but all we have is a dictionary
                DataTemplate dTemp = DragTemplate;
                if (dTemp != null)
                {
                    // The "Text" key decides which icon key is written. On a tab's first drag
                    // there is no Text entry, so the icon URI goes under IconSource; later drags
                    // find Text and write EffectiveIconSource. The values are written into the
                    // tab's own Attributes and stay there after the drag.
                    if (myItem.Attributes.ContainsKey("Text") == false)
                    {
                        myItem.Attributes["Width"] = Convert.ToString(myItem.ActualWidth);
                        myItem.Attributes["Height"] = Convert.ToString(myItem.ActualHeight);
                        if (myItem.EffectiveIconSource != null)
                        {
                            // The effective icon source must be a BitmapImage, because only its
                            // UriSource string is stored.
                            myItem.Attributes["IconSource"] = ((BitmapImage)myItem.EffectiveIconSource).UriSource.ToString();
                        }
                        myItem.Attributes["Text"] = myItem.Text;
                    }
                    else
                    {           
                        myItem.Attributes["Width"] = Convert.ToString(myItem.ActualWidth);
                        myItem.Attributes["Height"] = Convert.ToString(myItem.ActualHeight);
                        if (myItem.EffectiveIconSource != null)
                        {
                            myItem.Attributes["EffectiveIconSource"] = ((BitmapImage)myItem.EffectiveIconSource).UriSource.ToString();
                        }
                        myItem.Attributes["Text"] = myItem.Text;
                    }

                    // The dictionary is converted to an object under the tab's type name, so the
                    // DataTemplate can bind to its entries as properties.
                    object temp = Utils.DictionaryToObject.ToObject(myItem.Attributes, myItem.GetType().ToString());

                    ContentControl dIcon = new ContentControl()
                    {
                        ContentTemplate = dTemp,
                        Content = temp
                    };

                    oPopup.Child = dIcon;
                }
            }
            else
            {
                Border _myTabCopy = new global::System.Windows.Controls.Border();
                _myTabCopy.Background = new global::System.Windows.Media.SolidColorBrush(global::System.Windows.Media.Color.FromArgb(255, 200, 200, 200));
                // For Left and Right the border's height and width are swapped, so the copy
                // matches how the rotated tab looks on screen.
                if (Alignment == TabStripAlignment.Left || Alignment == TabStripAlignment.Right)
                {
                    _myTabCopy.Height = myItem.ActualWidth;
                    _myTabCopy.Width = myItem.ActualHeight;
                }
                else
                {
                    _myTabCopy.Height = myItem.ActualHeight;
                    _myTabCopy.Width = myItem.ActualWidth;
                }

                _myTabCopy.CornerRadius = new global::System.Windows.CornerRadius(3);
                _myTabCopy.BorderBrush = new global::System.Windows.Media.SolidColorBrush(global::System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
                _myTabCopy.BorderThickness = new global::System.Windows.Thickness(1);
                global::System.Windows.Controls.TextBlock _Text = new global::System.Windows.Controls.TextBlock();
                _myTabCopy.Child = _Text;
                _myTabCopy.Opacity = 0.85;

                oPopup.Child = _myTabCopy;
                
            }

            //Have to hook up mousemove to popup because cant set actualheight/width until after popup is open.
            oPopup.MouseMove += new MouseEventHandler(oPopup_MouseMove);
            // Both handlers are attached to the popup itself because it holds the mouse capture
            // during the drag.
            oPopup.MouseLeftButtonUp += new MouseButtonEventHandler(oPopup_MouseLeftButtonUp);

            // Set the size of the popup to the size of the tab being dragged.
            oPopup.Height = myItem.ActualHeight;
            // The popup keeps the tab's own, unswapped size. oPopup_MouseMove halves these values
            // to center the popup on the pointer.
            oPopup.Width = myItem.ActualWidth;
            return oPopup;
        }

        void oPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The indicator, the capture and the popup are all released before the reorder, so a
            // drop on no target still ends the drag cleanly.
            TabDropHide();
            IsDragging = false;
            _TabDragPopup.Child.ReleaseMouseCapture();
            _TabDragPopup.IsOpen = false;

            // Get the TabStripTab being reordered, and the tab being dropped on.
            if (_TabDropTarget != null && _TabDropTarget != (TabStripTab)_TabDragPopup.Tag)
            {
                TabStripTab reorderTab = (TabStripTab)_TabDragPopup.Tag;
                int oldIndex = Items.IndexOf(reorderTab);

                // Reorder the TabStrip
                Items.Remove(reorderTab);
                Items.Insert(Items.IndexOf(_TabDropTarget), reorderTab);

                int newIndex = Items.IndexOf(reorderTab);

                // TabMoved is raised only after Items has changed, with the index before removal
                // and the index after insertion.
                if (TabMoved != null)
                {
                    TabMoved(this, new TabStripTabMovedEventArgs(reorderTab, oldIndex, newIndex));
                }
            }
        }

        void oPopup_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is in root coordinates, matching the popup offsets and the
            // TransformToVisual calls to the root visual below.
            Point pt = e.GetPosition(null);
 
            // Update the popups position.
            _TabDragPopup.VerticalOffset = pt.Y - Math.Round(_TabDragPopup.Height / 2);
            _TabDragPopup.HorizontalOffset = pt.X - Math.Round(_TabDragPopup.Width / 2);
 
            // Clear the last Droppoint 
            _TabDropTarget = null;
            
            // In overflow state arrows mode, while dragging over the scroll events, start scrolling.
            if (Overflow == TabStripOverflow.Arrows)
            {
                // For Right and Bottom the button positions are moved back by the control's Width
                // or Height before testing the pointer against them, to allow for the rotated
                // layout.
                double _RootGridWidthOffset = 0;

                if (Alignment == TabStripAlignment.Right)
                {
                    _RootGridWidthOffset = -Width;
                }

                double _RootGridHeightOffeset = 0;

                if (Alignment == TabStripAlignment.Bottom)
                {
                    _RootGridHeightOffeset = -Height;
                }

                // A hidden button cannot be hovered, so a backward scroll still running is stopped
                // here as well.
                if (_ScrollDown.Visibility == Visibility.Visible)
                {
                    Point downLocation = _ScrollDown.TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0, 0));
                    if (pt.X > downLocation.X + _RootGridWidthOffset && pt.X < downLocation.X + _ScrollDown.ActualWidth + _RootGridWidthOffset && pt.Y > downLocation.Y + _RootGridHeightOffeset && pt.Y < downLocation.Y + _ScrollDown.ActualHeight + _RootGridHeightOffeset)
                    {
                        if (_ScrollTimer.IsEnabled == false)
                        {
                            // Start the _ScrollTimer, which when time expires will increase the Canvases Public Properties (and handle the scrolling).
                            ScrollSpeed = (-1);
                            _ScrollTimer.Start();
                        }
                    }
                    else if (ScrollSpeed < 0)
                    {
                        // Cancel it since we are no longer over the scroll!
                        _ScrollTimer.Stop();
                    }
                }
                else if (ScrollSpeed < 0)
                {
                    // Cancel it since we are no longer over the scroll!
                    _ScrollTimer.Stop();
                }

                if (_ScrollUp.Visibility == Visibility.Visible)
                {
                    Point upLocation = _ScrollUp.TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0, 0));
                    if (pt.X > upLocation.X + _RootGridWidthOffset && pt.X < upLocation.X + _ScrollUp.ActualWidth + _RootGridWidthOffset && pt.Y > upLocation.Y + _RootGridHeightOffeset && pt.Y < upLocation.Y + _ScrollUp.ActualHeight + _RootGridHeightOffeset)
                    {
                        if (_ScrollTimer.IsEnabled == false)
                        {
                            // Start the _ScrollTimer, which when time expires will increase the Canvases Public Properties (and handle the scrolling).
                            ScrollSpeed = (1);
                            _ScrollTimer.Start();
                        }
                    }
                    else if (ScrollSpeed > 0)
                    {
                        // Cancel it since we are no longer over the scroll!
                        _ScrollTimer.Stop();
                    }
                }
                else if (ScrollSpeed > 0)
                {
                    // Cancel it since we are no longer over the scroll!
                    _ScrollTimer.Stop();
                }
            }

            // Calculate where the droptarget for each tab is.  Once found, TabDropShow
            // is called to show the drop indicator at that tab.

            foreach (TabStripTab tab in Items)
            {
                Point abs = tab.TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0, 0));
                if (Alignment == TabStripAlignment.Right)
                {
                    if (Math.Abs(pt.Y - abs.Y) < 5 && pt.X < abs.X && pt.X > (abs.X - tab.ActualWidth))
                    {
                        _TabDropTarget = tab;
                        TabDropShow(tab);
                    }
                }
                else if (Alignment == TabStripAlignment.Left)
                {
                    if (Math.Abs(pt.Y - abs.Y) < 5 && pt.X < abs.X + Width && pt.X > (abs.X - tab.ActualWidth) + Width)
                    {
                        _TabDropTarget = tab;
                        TabDropShow(tab);
                    }
                }
                else if (Alignment == TabStripAlignment.Bottom)
                {
                    // For Bottom the band runs from the tab's Y minus the strip's ActualHeight up
                    // to the tab's Y, because the rotated tab extends upward from its transformed
                    // origin.
                    if (Math.Abs(pt.X - abs.X) < 5 && pt.Y > abs.Y - ActualHeight && pt.Y < (abs.Y + ActualHeight) - ActualHeight)
                    {
                        _TabDropTarget = tab;
                        TabDropShow(tab);
                    }
                }
                else if (Math.Abs(pt.X - abs.X) < 5 && pt.Y > abs.Y && pt.Y < abs.Y + tab.ActualHeight)
                {
                    _TabDropTarget = tab;
                    TabDropShow(tab);
                }
            }

            // With no tab hit on this move the indicator is closed, so it never points at a stale
            // target.
            if (_TabDropTarget == null)
            {
                TabDropHide();
            }
        }


        #endregion


        public void Dispose()
        {
        }
        #endregion




        /// <summary>
        /// Returns the first FrameworkElement child of the ItemsPresenter, which is the generated
        /// items panel. It returns null when the presenter is missing or has not produced its panel
        /// yet.
        /// </summary>
        private FrameworkElement GetItemsPanel()
        {
            int lvCount = 0;

            if (this._ItemsRoot != null)
            {
                lvCount = VisualTreeHelper.GetChildrenCount(this._ItemsRoot);
            }

            for (int i = 0; i < lvCount; ++i)
            {
                DependencyObject obj = VisualTreeHelper.GetChild(this._ItemsRoot, i);
                if (obj is FrameworkElement)
                {
                    return (FrameworkElement)obj;
                }
            }

            return null;
        }

        #region IControl Members


        public void TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }

        #endregion

        #region SOA.UI

        /// <summary>
        /// Copied into the GetTabs request's Tag when OnApplyTemplate sends it.
        /// </summary>
        public object SoaRequestTag
        {
            get
            {
                return GetValue(SoaRequestTagProperty);
            }
            set
            {
                SetValue(SoaRequestTagProperty, value);
            }
        }

        /// <summary>
        /// Set from the response's Tag just before the returned tabs are added.
        /// </summary>
        public object SoaResponseTag
        {
            get
            {
                return GetValue(SoaResponseTagProperty);
            }
            set
            {
                SetValue(SoaResponseTagProperty, value);
            }
        }

        /// <summary>
        /// Checks the URL and turns a relative address into an absolute one based on the
        /// application host's source. It handles only GetTabs requests; any other request type
        /// returns without doing anything.
        /// </summary>
        internal void invokeSoaClient(SoaTabStripRequest request, string ServiceUrl)
        {
            if (string.IsNullOrEmpty(ServiceUrl))
            {
                throw new ArgumentNullException("SoaServiceUrl", "URL to the SOA.UI web service cannot be empty");
            }

            Uri serviceUri = new Uri(ServiceUrl, UriKind.RelativeOrAbsolute);
            if (!serviceUri.IsAbsoluteUri)
            {
                serviceUri = new Uri(Application.Current.Host.Source, SoaServiceUrl);
            }


            if (request is SoaTabStripGetTabsRequest)
            {

                SoaTabStripGetTabsRequest req = request as SoaTabStripGetTabsRequest;

                // Execute BeforeSoaRequestSent event if there are any registered.

                TabStripSoaRequestCancelEventArgs e = new TabStripSoaRequestCancelEventArgs(req);
                // A BeforeSoaRequestSent handler can inspect the request and set Cancel, in which
                // case no web call is made.
                if (this.BeforeSoaRequestSent != null)
                {
                    this.BeforeSoaRequestSent(this, e);
                }

                //If user set e.Cancel to true scratch off the remote request.
                if (e.Cancel)
                {
                    return;
                }

                // Execute web request.

                BasicHttpBinding binding = new BasicHttpBinding();

                // HTTPS addresses use transport security and all others use none, so the binding
                // matches the URL's scheme.
                if (serviceUri.Scheme.ToLower() == "https")
                {
                    binding.Security.Mode = BasicHttpSecurityMode.Transport;
                }
                else
                {
                    binding.Security.Mode = BasicHttpSecurityMode.None;
                }

                // The message size limit is set to the largest int, so large tab lists are not
                // rejected by the binding's default limit.
                binding.MaxReceivedMessageSize = int.MaxValue;

                EndpointAddress endpoint = new EndpointAddress(serviceUri.AbsoluteUri);

                // A new client is created for each request, and the GetTabs call is asynchronous;
                // tabs appear only when soaClient_GetTabsCompleted runs.
                SoaTabStripServiceClient soaClient = new SoaTabStripServiceClient(binding, endpoint);
                soaClient.GetTabsCompleted += new EventHandler<GetTabsCompletedEventArgs>(soaClient_GetTabsCompleted);
                soaClient.GetTabsAsync(req);

            }


        }

        protected void soaClient_GetTabsCompleted(object sender, GetTabsCompletedEventArgs e)
        {

            // Failed or cancelled calls end here without any event being raised and without
            // changing the tabs.
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            // A BeforeSoaResponseProcessed handler can cancel the response, which leaves both
            // SoaResponseTag and Items unchanged.
            TabStripSoaResponseCancelEventArgs args = new TabStripSoaResponseCancelEventArgs(e.Result);
            if (this.BeforeSoaResponseProcessed != null)
            {
                this.BeforeSoaResponseProcessed(this, args);
            }
            if (args.Cancel)
            {
                return;
            }

            this.SoaResponseTag = e.Result.Tag;
            this._deserializeNewSoaTabs(e.Result.Tabs);

        }

        /// <summary>
        /// Turns each returned SoaTabStripTab into a TabStripTab and appends it to Items; existing
        /// tabs are kept. It then raises SoaResponseProcessed with just the new tabs and refits the
        /// items panel outside Wrap mode.
        /// </summary>
        private void _deserializeNewSoaTabs(ObservableCollection<SoaTabStripTab> Tabs)
        {
            List<TabStripTab> newTabs = new List<TabStripTab>();
            TabStripTab newTab;
            foreach (SoaTabStripTab soaTab in Tabs)
            {
                newTab = new TabStripTab();

                // An empty Id leaves the new tab unnamed instead of giving it an empty Name.
                if (!string.IsNullOrEmpty(soaTab.Id))
                {
                    newTab.Name = soaTab.Id;
                }
                newTab.Text = soaTab.Text;

                if (!string.IsNullOrEmpty(soaTab.IconSource))
                {
                    // The icon string may be relative or absolute; an empty string leaves
                    // IconSource unset.
                    newTab.IconSource = new BitmapImage(new Uri(soaTab.IconSource,UriKind.RelativeOrAbsolute));
                }
                newTab.IsEnabled = soaTab.IsEnabled;
                newTab.IsSelected = soaTab.IsSelected;
                newTab.Tag = soaTab.Tag;

                // TabStyle is applied before the tab is added, so PrepareContainerForItemOverride
                // later finds a Style already set.
                if (TabStyle != null) { newTab.Style = TabStyle; }

                newTabs.Add(newTab);
                Items.Add(newTab);
            }

            if (this.SoaResponseProcessed != null)
            {
                // The event's list holds only the tabs created from this response, in response
                // order, not the whole of Items.
                this.SoaResponseProcessed(this, new TabStripSoaResponseEventArgs(newTabs));
            }

            // Same single-line width fit as in PrepareContainerForItemOverride, with UpdateLayout
            // forced first so the new tabs' ActualWidth values are current.
            if (Overflow == TabStripOverflow.Wrap == false && _ItemWrap != null)
            {
                // Rearenge to fit
                _ItemWrap.Width = 90210;
                UpdateLayout();
                double sum = 0;
                foreach (TabStripTab tab in Items)
                {
                    sum += tab.ActualWidth;
                }
                _ItemWrap.Width = sum;
            }
            UpdateLayout();
        }

        public event EventHandler<TabStripSoaRequestCancelEventArgs> BeforeSoaRequestSent;
        public event EventHandler<TabStripSoaResponseCancelEventArgs> BeforeSoaResponseProcessed;
        public event EventHandler<TabStripSoaResponseEventArgs> SoaResponseProcessed;

        #region SOA.UI DependencyProperties

        #region SoaRequestTag Property


        public static readonly DependencyProperty SoaRequestTagProperty = DependencyProperty.Register(
          "SoaRequestTag", typeof(object), typeof(TabStrip), null);
        #endregion

        #region SoaResponseTag Property


        public static readonly DependencyProperty SoaResponseTagProperty = DependencyProperty.Register(
          "SoaResponseTag", typeof(object), typeof(TabStrip), null);
        #endregion

        #region SoaServiceUrl Property

        /// <summary>
        /// Gets or sets the end point url to retrieve data remotely using the SOA.UI API.
        /// </summary>
        public string SoaServiceUrl
        {
            get { return (string)GetValue(SoaServiceUrlProperty); }
            set 
            {
                // A null or empty value is accepted and clears the URL. Any other value must be a
                // well-formed relative or absolute URI, or the setter throws.
                if (!string.IsNullOrEmpty(value) && !Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                {
                    throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", value), "TabStrip.SoaServiceUrl");
                }

                SetValue(SoaServiceUrlProperty, value);
            }
        }

        public static readonly DependencyProperty SoaServiceUrlProperty = DependencyProperty.Register(
          "SoaServiceUrl", typeof(string), typeof(TabStrip), new PropertyMetadata(OnSoaServiceUrlPropertyChanged));

        /// <summary>
        /// Forwards to the instance method. Values set through SetValue directly skip the CLR
        /// setter, so the URL check is repeated there.
        /// </summary>
        private static void OnSoaServiceUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabStrip current = d as TabStrip;

            if (current != null)
            {
                current.OnSoaServiceUrlChanged();
            }
        }

        private void OnSoaServiceUrlChanged()
        {
            if (!string.IsNullOrEmpty(this.SoaServiceUrl) && !Uri.IsWellFormedUriString(this.SoaServiceUrl, UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", this.SoaServiceUrl), "SoaServiceUrl");
            }

            // Also raises PropertyChanged, so INotifyPropertyChanged listeners see the change as
            // well as dependency property listeners.
            this.OnPropertyChanged("SoaServiceUrl");
        }
        #endregion


        #endregion

        #endregion

        #region DependencyProperties

        #region ScrollRighticon Property

        /// <summary>
        /// Controls the icon used for the tab next to the scroll icons when using Overflow.Arrows.
        /// </summary>
        public ImageSource ScrollRightIconSource
        {
            get { return (ImageSource)GetValue(ScrollRightIconSourceProperty); }
            set { SetValue(ScrollRightIconSourceProperty, value); }
        }

        public static readonly DependencyProperty ScrollRightIconSourceProperty =
            DependencyProperty.Register("ScrollRightIconSource", typeof(ImageSource), typeof(TabStrip), new PropertyMetadata(ScrollRightIconSourcePropertyChanged));

        /// <summary>
        /// Does nothing until the template's left icon exists and a source is set. It then combines
        /// BaseImageSource with the source through AddImagesSources, stores the result as the
        /// effective source, and shows it.
        /// </summary>
        private static void ScrollLeftIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabStrip current = d as TabStrip;

            if (current != null && current._ScrollLeftIcon != null && current.ScrollLeftIconSource != null)
            {
                current.EffectiveScrollLeftIconSource = current.AddImagesSources(current.BaseImageSource, current.ScrollLeftIconSource);
                current._ScrollLeftIcon.Source = current.EffectiveScrollLeftIconSource;
            }
        }
        #endregion

        #region ScrollLeftIcon Property

        /// <summary>
        /// Controls the icon used for the tab to the left of the scroll icons when using Overflow.Arrows.
        /// </summary>
        public ImageSource ScrollLeftIconSource
        {
            get { return (ImageSource)GetValue(ScrollLeftIconSourceProperty); }
            set { SetValue(ScrollLeftIconSourceProperty, value); }
        }

        public static readonly DependencyProperty ScrollLeftIconSourceProperty =
            DependencyProperty.Register("ScrollLeftIconSource", typeof(ImageSource), typeof(TabStrip), new PropertyMetadata(ScrollLeftIconSourcePropertyChanged));

        /// <summary>
        /// The right-icon counterpart of ScrollLeftIconSourcePropertyChanged; OnApplyTemplate also
        /// calls it by hand once the template image exists.
        /// </summary>
        private static void ScrollRightIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabStrip current = d as TabStrip;

            if (current != null && current._ScrollRightIcon != null && current.ScrollRightIconSource != null)
            {
                current.EffectiveScrollRightIconSource = current.AddImagesSources(current.BaseImageSource, current.ScrollRightIconSource);
                current._ScrollRightIcon.Source = current.EffectiveScrollRightIconSource;
            }
        }

        #endregion

        #region EffectiveScrollLeftIconSource Property

        /// <summary>
        /// Controls the icon used for the tab to the left of the scroll icons when using Overflow.Arrows.
        /// </summary>
        public ImageSource EffectiveScrollLeftIconSource
        {
            get { return (ImageSource)GetValue(EffectiveScrollLeftIconSourceProperty); }
            set { SetValue(EffectiveScrollLeftIconSourceProperty, value); }
        }

        public static readonly DependencyProperty EffectiveScrollLeftIconSourceProperty =
            DependencyProperty.Register("EffectiveScrollLeftIconSource", typeof(ImageSource), typeof(TabStrip), new PropertyMetadata(EffectiveScrollLeftIconSourcePropertyChanged));

        private static void EffectiveScrollLeftIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region EffectiveScrollRightIconSource Property

        /// <summary>
        /// Controls the icon used for the tab next to the scroll icons when using Overflow.Arrows.
        /// </summary>
        public ImageSource EffectiveScrollRightIconSource
        {
            get { return (ImageSource)GetValue(EffectiveScrollRightIconSourceProperty); }
            set { SetValue(EffectiveScrollRightIconSourceProperty, value); }
        }

        public static readonly DependencyProperty EffectiveScrollRightIconSourceProperty =
            DependencyProperty.Register("EffectiveScrollRightIconSource", typeof(ImageSource), typeof(TabStrip), new PropertyMetadata(EffectiveScrollRightIconSourcePropertyChanged));

        private static void EffectiveScrollRightIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion




        /// <summary>
        /// Controls the template used when a tab instance is being dragged.
        /// </summary>
        public DataTemplate DragTemplate
        {
            get
            {
                return GetValue(DragTemplateProperty) as DataTemplate;
            }
            set
            {
                SetValue(DragTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty DragTemplateProperty = DependencyProperty.RegisterAttached(
          "DragTemplate", typeof(DataTemplate), typeof(TabStrip), new PropertyMetadata(OnDragTemplatePropertyChanged));
        


        /// <summary>
        /// Controls how the TabStripTabs are displayed when there is not enough space for them all.
        /// If set to wrap, the tabs will wrap to a second row. If set to arrows, left and right scroll
        /// buttons will appear.
        /// </summary>
        public TabStripOverflow Overflow
        {
            get
            {
                return (TabStripOverflow)GetValue(OverflowProperty);
            }
            set
            {
                SetValue(OverflowProperty, value);
            }
        }

        public static readonly DependencyProperty OverflowProperty = DependencyProperty.Register(
          "Overflow", typeof(TabStripOverflow), typeof(TabStrip), new PropertyMetadata(OnOverflowPropertyChanged));


        /// <summary>
        /// Controls whether the TabStrip displays its tabs along the top, left, right or bottom.
        /// </summary>
        public TabStripAlignment Alignment
        {
            get
            {
                return (TabStripAlignment)GetValue(AlignmentProperty);
            }
            set
            {
                SetValue(AlignmentProperty, value);
            }
        }

        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(
          "Alignment", typeof(TabStripAlignment), typeof(TabStrip), new PropertyMetadata(OnAlignmentPropertyChanged));


        /// <summary>
        /// Controls the theme that's used
        /// </summary>
        public Theme Theme
        {
            get
            {
                return GetValue(ThemeProperty) as Theme;
            }
            set
            {
                SetValue(ThemeProperty, value);
            }
        }

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
          "Theme", typeof(Theme), typeof(TabStrip), new PropertyMetadata(OnThemePropertyChanged));

        /// <summary>
        /// Controls the base image used before the scroll icons
        /// </summary>
        public ImageSource BaseImageSource
        {
            get
            {
                return (ImageSource)GetValue(BaseImageSourceProperty);
            }
            set
            {
                SetValue(BaseImageSourceProperty, value);
            }
        }

        public static readonly DependencyProperty BaseImageSourceProperty = DependencyProperty.RegisterAttached(
          "BaseImageSource", typeof(ImageSource), typeof(TabStrip), new PropertyMetadata(OnBaseImageSourcePropertyChanged));






        #region XmlBindingSource Property

        /// <summary>
        /// Get or set the URI used to retrieve the XML data.
        /// </summary>
        public string XmlBindingSource
        {
            get
            {
                return GetValue(XmlBindingSourceProperty) as string;
            }
            set
            {
                SetValue(XmlBindingSourceProperty, value);
            }
        }

        public static readonly DependencyProperty XmlBindingSourceProperty = DependencyProperty.RegisterAttached(
          "XmlBindingSource", typeof(string), typeof(TabStrip), new PropertyMetadata(OnXmlBindingSourcePropertyChanged));

        /// <summary>
        /// Get or set the key of the custom attribute maping collection in Resources used for XML binding.
        /// </summary>
        public string CustomAttributeMapping
        {
            get
            {
                return (string)GetValue(CustomAttributeMappingProperty);
            }
            set
            {
                SetValue(CustomAttributeMappingProperty, value);
            }
        }

        public static readonly DependencyProperty CustomAttributeMappingProperty = DependencyProperty.RegisterAttached(
         "CustomAttributeMapping", typeof(string), typeof(TabStrip), new PropertyMetadata(OnCustomAttributeMappingPropertyChanged));


        /// <summary>
        /// Get or set the key of the custom node maping collection in Resources used for XML binding.
        /// </summary>
        public string CustomNodeMapping
        {
            get
            {
                return (string)GetValue(CustomNodeMappingProperty);
            }
            set
            {
                SetValue(CustomNodeMappingProperty, value);
            }
        }

        public static readonly DependencyProperty CustomNodeMappingProperty = DependencyProperty.RegisterAttached(
          "CustomNodeMapping", typeof(string), typeof(TabStrip), new PropertyMetadata(OnCustomNodeMappingPropertyChanged));

        private static void OnCustomNodeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCustomAttributeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnXmlBindingSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion


        

        #region LocalDependencyPropertyDelegates

        private static void OnDragTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnOverflowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnBaseImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only a theme with a Source changes anything. It replaces the control's Style and
        /// TabStyle with the theme's resources for TabStrip and TabStripTab.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Theme theme = (Theme)e.NewValue;
            TabStrip tabStrip = (TabStrip)d;
            if (theme != null && theme.Source != null)
            {
                tabStrip.Style = (Style)Theming.GetResource(theme, typeof(TabStrip));
                // Tabs that already have a Style keep it, because TabStyle is applied only to tabs
                // whose Style is null.
                tabStrip.TabStyle = (Style)Theming.GetResource(theme, typeof(TabStripTab));
            }
        }


        #endregion
        #endregion


        #region INotifyPropertyChanged support

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Items that are already TabStripTab are used as their own containers; any other item gets
        /// one from GetContainerForItemOverride. The base result is not used.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            base.IsItemItsOwnContainerOverride(item);

            return (item is TabStripTab);
        }

        /// <summary>
        /// Returns the container for an item, creating a new TabStripTab when the base class provides none.
        /// </summary>
        /// <returns>Returns the DependencyObject associated with this TabStrip element.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // The base container is used when it is a TabStripTab; otherwise a new TabStripTab is
            // returned, so every container is a TabStripTab.
            TabStripTab container = base.GetContainerForItemOverride() as TabStripTab;

            if (container != null)
            {
                return container;
            }
            else
            {
                return new TabStripTab();
            }
        }
        #endregion
    }

    #region Event Args

    /// <summary>
    /// Carries the tab for the TabMouseEnter, TabMouseLeave and TabClick events.
    /// </summary>
    public class TabStripTabEventArgs : EventArgs
    {
        public TabStripTabEventArgs(TabStripTab tab)
        {
            Tab = tab;
        }

        public TabStripTab Tab { get; private set; }
    }

    /// <summary>
    /// OldIndex is the tab's position in Items before removal, and NewIndex its position after
    /// insertion before the drop target.
    /// </summary>
    public class TabStripTabMovedEventArgs : EventArgs
    {
        public TabStripTabMovedEventArgs(TabStripTab tab , int oldIndex, int newIndex)
        {
            Tab = tab;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public TabStripTab Tab { get; private set; }
        public int NewIndex { get; private set; }
        public int OldIndex { get; private set; }
    }

    /// <summary>
    /// A handler that sets Cancel stops invokeSoaClient before the web call is made.
    /// </summary>
    public class TabStripSoaRequestCancelEventArgs : EventArgs
    {
        public TabStripSoaRequestCancelEventArgs(SoaTabStripRequest Request)
        {
            this.Request = Request;
        }
        public bool Cancel { get; set; }

        public SoaTabStripRequest Request { get; private set; }
    }

    /// <summary>
    /// A handler that sets Cancel stops the response before SoaResponseTag is set or any tab is
    /// created.
    /// </summary>
    public class TabStripSoaResponseCancelEventArgs : EventArgs
    {
        public TabStripSoaResponseCancelEventArgs(SoaTabStripResponse Response)
        {
            this.Response = Response;
        }
        public bool Cancel { get; set; }

        public SoaTabStripResponse Response { get; private set; }
    }

    /// <summary>
    /// Tabs lists only the tabs built from one response, in the order the service returned them.
    /// </summary>
    public class TabStripSoaResponseEventArgs : EventArgs
    {
        public TabStripSoaResponseEventArgs(List<TabStripTab> Tabs)
        {
            this.Tabs = Tabs;
        }

        public List<TabStripTab> Tabs { get; private set; }
    }

    #endregion
}
