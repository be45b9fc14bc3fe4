/*
 * Shows a child element either inside a WPF Popup or, under limited trust or when ForceAdorner is
 * set before initialization, as the content of a PopupAdorner in the adorner layer of the window's
 * shallowest Panel. The constructor picks the mode, and the Initialized handler may switch it to
 * adorner once. From then on every property change callback branches on mode: it either pushes
 * values to the inner Popup or recomputes the adorner's margin, size and content visibility. The
 * root panel and adorner layer are static, looked up once and shared by all instances. Mouse
 * events and open/close notifications from the hosted child are raised again as this control's own
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;

namespace ComponentArt.Win.DataVisualization.Common
{
  /// <summary>
  /// Replacement for Popup, which doesn't honor Silverlight swap-outs, doesn't work in drag-and-drop situations,
  /// and generally appears to be fragile when dealing with keyboard and mouse events
  /// </summary>
  public class CommonPopup : ContentControl, IDisposable
  {
    /// <summary>
    /// Keeps the element captured in OnApplyTemplate until the deferred callback hands it to Child.
    /// </summary>
    private object holder;
    /// <summary>
    /// The real Popup used in Popup mode; null in Adorner mode, including after ForceAdorner
    /// switches an instance over in the Initialized handler.
    /// </summary>
    private Popup innerPopup;

    /// <summary>
    /// Makes the content moves in OnApplyTemplate run only on the first template application.
    /// </summary>
    private bool _templateApplied;

    /// <summary>
    /// Static, so the root panel lookup runs once for all instances; it is set before the lookup,
    /// so a lookup that throws is not retried.
    /// </summary>
    private static bool _initialized = false;
    /// <summary>
    /// Shallowest Panel under the root visual; it is the coordinate space for adorner margins and
    /// the element whose adorner layer is shared.
    /// </summary>
    private static Panel rootPanel;
    private static AdornerLayer rootAdornerLayer;
    /// <summary>
    /// Set once any instance has seen the root visual loaded, so later instances set up their
    /// adorner at once instead of waiting for Loaded.
    /// </summary>
    private static bool _mainWindowLoaded = false;

    /// <summary>
    /// Per-instance overlay used in Adorner mode; only its Content is swapped when opening and
    /// closing.
    /// </summary>
    private PopupAdorner popupAdorner;

    /// <summary>
    /// Cache for IsLimitedTrust; null until the first read, then shared by all instances.
    /// </summary>
    private static bool? _isLimitedTrust;
    /// <summary>
    /// True if running with "HomeNetwork" permissions, false if not
    /// </summary>
    public static bool IsLimitedTrust
    {
      get
      {
        if (_isLimitedTrust.HasValue)
        {
          return _isLimitedTrust.Value;
        }

        // Default before probing, so only a failing probe yields true.
        _isLimitedTrust = false;

        try
        {
          // Creating a Window is the probe: it throws when top-level windows are not permitted,
          // and the instance is closed again at once.
          Window w = new Window();
          w.Close();
        }
        catch (Exception)
        {
          _isLimitedTrust = true;
        }

        return _isLimitedTrust.Value;
      }
    }
    /// <summary>
    /// Indicates whether the popup is implemented with an actual Popup or an PopupAdorner
    /// </summary>
    internal PopupType mode;

    /// <summary>
    /// Similar to the Opened event on a Popup
    /// </summary>
    public event EventHandler Opened;
    /// <summary>
    /// Raised in Popup mode from the IsOpen callback and the inner Popup's Opened event; in Adorner
    /// mode from the first SizeChanged of the shown content.
    /// </summary>
    internal virtual void OnOpened()
    {
      if (Opened!=null)
      {
        Opened(this, new EventArgs());
      }
    }

    /// <summary>
    /// Similar to the Closed event on a Popup
    /// </summary>
    public event EventHandler Closed;
    /// <summary>
    /// Raised in Popup mode from the IsOpen callback and the inner Popup's Closed event; in Adorner
    /// mode whenever setPopupIsOpenForAdorner runs with IsOpen false, including the initial setup
    /// of a closed popup.
    /// </summary>
    internal virtual void OnClosed()
    {
      if (Closed!=null)
      {
        Closed(this, new EventArgs());
      }
    }

    /// <summary>
    /// Default constructor.  This will create a PopupAdorner or a Popup depending on whether full permissions are available
    /// </summary>
    public CommonPopup() : base()
    {
      // Static probe shared by all instances; under limited trust no Popup is ever created.
      if (IsLimitedTrust)
      {
		if (innerPopup != null)
            {
                innerPopup.IsOpen = false;
                innerPopup = null;
            }
        
		mode = PopupType.Adorner;

        // The adorner layer can only be found once the root visual is loaded, so setup waits for
        // its Loaded event unless an earlier instance or the visual itself shows it is already
        // loaded.
        if (!_mainWindowLoaded && !Tools.GetRootVisual().IsLoaded)
        {
          Tools.GetRootVisual().Loaded += new RoutedEventHandler(OnMainWindowAcceptsAdorner);
        }
        else
        {
          _mainWindowLoaded = true;
          SetUpAdornerLayer();
          setPropertiesOnAdorner();
        }
      }
      else
      {
        // Full trust: a real Popup is created now but is only placed into this control's Content
        // in OnApplyTemplate.
        innerPopup = new Popup();
        mode = PopupType.Popup;

        // Copies the current Placement, normally the registered default Relative at this point;
        // later changes arrive through OnPlacementPropertyChanged.
        innerPopup.Placement = Placement;
      }

      // Values set during initialization, such as ForceAdorner, can only be read after the
      // constructor, so the switch is decided in the Initialized handler.
      this.Initialized +=new EventHandler(CommonPopup_Initialized);
    }

    /// <summary>
    /// Switches a full-trust instance to Adorner mode when ForceAdorner was set during
    /// initialization, dropping the Popup made in the constructor and running the same setup path
    /// as limited trust; this is the only place ForceAdorner is read.
    /// </summary>
    void CommonPopup_Initialized(object sender, EventArgs e)
    {
        if (this.ForceAdorner && mode != PopupType.Adorner)
        {

            if (innerPopup != null)
            {
                innerPopup.IsOpen = false;
                innerPopup = null;
            }

            mode = PopupType.Adorner;

            if (!_mainWindowLoaded && !Tools.GetRootVisual().IsLoaded)
            {
                Tools.GetRootVisual().Loaded += new RoutedEventHandler(OnMainWindowAcceptsAdorner);
            }
            else
            {
                _mainWindowLoaded = true;
                SetUpAdornerLayer();
                setPropertiesOnAdorner();
            }
        }
    }
    /// <summary>
    /// This fires when the MainWindow is loaded, and can accept an adorner.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMainWindowAcceptsAdorner(object sender, RoutedEventArgs e)
    {
      _mainWindowLoaded = true;
      Tools.GetRootVisual().Loaded -= new RoutedEventHandler(OnMainWindowAcceptsAdorner);

      SetUpAdornerLayer();
      setPropertiesOnAdorner();
    }

    /// <summary>
    /// Set up the root adorner layer
    /// </summary>
    private void SetUpAdornerLayer()
    {
        // Static and one-time: throws if no Panel exists on the first call; on later calls it
        // returns at once with whatever was found.
        findRootAdornerLayer();

        // rootPanel is null here only when an earlier first lookup threw, because _initialized
        // stays true; such instances get no adorner, and every adorner method then returns early.
        if (rootPanel == null)
        {
          return;
        }

        // Each instance gets its own adorner over the shared rootPanel.
        popupAdorner = new PopupAdorner(rootPanel);
        rootAdornerLayer.Add(popupAdorner);

        // Content given during initialization would otherwise show inline in this control; it is
        // moved to Child, which hands it to the adorner, and then cleared from Content, after the
        // current dispatcher work finishes.
        if (Content != null)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
        
                Child = (UIElement)Content;
                Content = null;

            }));
        }

        // Applies the current IsOpen at once; a closed popup therefore raises Closed during setup.
        setPopupIsOpenForAdorner();
    }

    /// <summary>
    /// Release all resources
    /// </summary>
    public void Dispose()
    {
      // Only Popup mode subscribed these, in OnApplyTemplate; removing a handler that was never
      // added does nothing.
      if (mode==PopupType.Popup)
      {
        innerPopup.Opened -= new EventHandler(innerPopup_Opened);
        innerPopup.Closed -= new EventHandler(innerPopup_Closed);
      }

      // Adorner mode: detaches the content's handlers and clears its content before disposing the
      // adorner.
      if (popupAdorner != null)
      {
        RemoveAdorner();
        popupAdorner.Dispose();
      }
    }

    /// <summary>
    /// When the Popup is opened, fire an Opened event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_Opened(object sender, EventArgs e)
    {
      this.OnOpened();
    }

    /// <summary>
    /// When the popup is closed, fire a Closed event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_Closed(object sender, EventArgs e)
    {
      this.OnClosed();
    }

    /// <summary>
    /// Mouse Enter event handler.  Occurs when the mouse moves onto the Popup
    /// </summary>
    public event MouseEventHandler MouseEnter;
    /// <summary>
    /// The mouse events declared here hide the inherited UIElement events of the same names, so
    /// subscribers holding a CommonPopup reference get these plain events; the overrides also run
    /// when the forwarding handlers below call them for the hosted child.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);

      if (MouseEnter!=null)
      {
        MouseEnter(this, e);
      }
    }

    /// <summary>
    /// Mouse Leave event handler.  Occurs when the mouse moves off the popup
    /// </summary>
    public event MouseEventHandler MouseLeave;
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Raises MouseLeave only when the arguments are non-null.
      if (MouseLeave!=null && e!=null)
      {
        MouseLeave(this, e);
      }
    }

    /// <summary>
    /// Mouse Move event handler, for when the mouse moves over the popup
    /// </summary>
    public event MouseEventHandler MouseMove;
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove (e);

      if (MouseMove!=null)
      {
        MouseMove(this, e);
      }
    }

    /// <summary>
    /// Mouse Left Button Down event handler, for when the left mouse button is clicked over the popup 
    /// </summary>
    public event MouseButtonEventHandler MouseLeftButtonDown;
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      
      if (MouseLeftButtonDown!=null)
      {
        MouseLeftButtonDown(this, e);
      }
    }

    /// <summary>
    /// Mouse Left Button Up event handler, for when the left mouse button is released over the popup
    /// </summary>
    public event MouseButtonEventHandler MouseLeftButtonUp;
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);

      if (MouseLeftButtonUp!=null)
      {
        MouseLeftButtonUp(this, e);
      }
    }

    /// <summary>
    /// When the left mouse button is clicked over the inner Popup, call the OnMouseLeftButtonDown method.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The innerPopup_* handlers are attached to the hosted child (the Popup's Child or the
      // adorner's Content) and pass its mouse activity to the overrides, so the custom events fire
      // with the child's event arguments.
      OnMouseLeftButtonDown(e);
    }

    /// <summary>
    /// When the left mouse button is released over the inner Popup, call the OnMouseLeftButtonUp method
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      OnMouseLeftButtonUp(e);
    }

    /// <summary>
    /// When the mouse moves over the inner Popup, call the OnMouseMove method
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_MouseMove(object sender, MouseEventArgs e)
    {
      OnMouseMove(e);
    }

    /// <summary>
    /// When the mouse enters the inner Popup, call the OnMouseEnter method
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_MouseEnter(object sender, MouseEventArgs e)
    {
      OnMouseEnter(e);
    }

    /// <summary>
    /// When the mouse leaves the inner Popup, call the OnMouseLeave method.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void innerPopup_MouseLeave(object sender, MouseEventArgs e)
    {
      OnMouseLeave(e);
    }

    /// <summary>
    /// Set the properties on the inner Popup
    /// </summary>
    internal void setPropertiesOnPopup()
    {
      // Null in Adorner mode, so the call does nothing there.
      if (innerPopup!=null)
      {
        innerPopup.HorizontalOffset = HorizontalOffset;
        innerPopup.VerticalOffset = VerticalOffset;
      
        // 0 is the registered default and counts as unset, so the Popup keeps its current size;
        // negative values are skipped as well.
        if (Height > 0)
        {
          innerPopup.Height = Height;
        }

        if (Width > 0)
        {
          innerPopup.Width = Width;
        }
      
        innerPopup.Visibility = Visibility;
        innerPopup.IsOpen = IsOpen;

        innerPopup.AllowsTransparency = AllowsTransparency;
        innerPopup.Placement = Placement;
        innerPopup.PlacementTarget = PlacementTarget;
        innerPopup.PopupAnimation = PopupAnimation;
      }
    }

    /// <summary>
    /// Master method to set properties on the adorner: margin, size and the visibility of its content.
    /// </summary>
    internal void setPropertiesOnAdorner()
    {
      if (popupAdorner != null)
      {
        // Margin comes first; it depends on Placement and on where PlacementTarget currently sits
        // in the layout.
        setInnerElementMargin();

        // Same rule as for the Popup: size is applied only when positive.
        if (Height > 0)
        {
          popupAdorner.Height = Height;
        }

        if (Width > 0)
        {
          popupAdorner.Width = Width;
        }

        // The adorner stays in the layer while closed; collapsing its content is what makes it
        // disappear.
        if (popupAdorner.Content!=null)
        {
          if (!IsOpen)
          {
            popupAdorner.Content.Visibility = Visibility.Collapsed;
          }
          else
          {
            popupAdorner.Content.Visibility = Visibility.Visible;
          }
        }
      }
    }

    /// <summary>
    /// Method to set the Margin of the adorner's inner element, to line up the element with the mouse click.
    /// Place an adorner at the top-left corner of the entire object model
    /// </summary>
    internal void setInnerElementMargin()
    {
      if (popupAdorner == null)
      {
        return;
      }

      // Top-left alignment turns the margin into an absolute offset from rootPanel's origin.
      popupAdorner.VerticalAlignment = VerticalAlignment.Top;
      popupAdorner.HorizontalAlignment = HorizontalAlignment.Left;

      double placementOffsetX = 0;
      double placementOffsetY = 0;

      // Only Relative and RelativePoint are measured from the target; every other mode places the
      // adorner by the offsets alone, relative to rootPanel.
      if (Placement == PlacementMode.RelativePoint || Placement == PlacementMode.Relative)
      {
          // Any failure here, such as a missing or non-UIElement parent or a target that does not
          // share a visual tree with rootPanel, leaves both placement offsets at 0.
          try
          {
              if (PlacementTarget == null)
              {
                  // Falls back to the logical parent and stores it in PlacementTarget, so later
                  // calls reuse it.
                  PlacementTarget = (UIElement)this.Parent;
              }
              // Target origin in rootPanel coordinates. Example: a target at (120, 40) with
              // HorizontalOffset 10 and VerticalOffset 5 gives Margin (130, 45, 0, 0).
              Point placementOffset = PlacementTarget.TransformToVisual(rootPanel).Transform(new Point(0, 0));
              placementOffsetX = placementOffset.X;
              placementOffsetY = placementOffset.Y;
          }
          catch (Exception)
          {
          }
      }

      popupAdorner.Margin = new Thickness(HorizontalOffset + placementOffsetX,VerticalOffset + placementOffsetY, 0, 0);
    }

    /// <summary>
    /// Shows or hides the adorner, based on IsOpen
    /// </summary>
    internal void setPopupIsOpenForAdorner()
    {
      // Opened is not raised here; it comes from Content_SizeChanged once the shown content gets a
      // size.
      if (IsOpen)
      {
        AddAdorner();
      }
      else
      {
        RemoveAdorner();
        OnClosed();
      }
    }

    /// <summary>
    /// Hands Child to the adorner as its content and hooks the forwarding handlers. Child must be a
    /// FrameworkElement or null, since the cast throws otherwise. Does nothing until setup has
    /// created the adorner.
    /// </summary>
    private void AddAdorner()
    {
      if (popupAdorner == null)
      {
        return;
      }

      RemoveAdorner();
      popupAdorner.Content = (FrameworkElement)Child;

      if (popupAdorner.Content!=null)
      {
        popupAdorner.Content.MouseMove += new MouseEventHandler(innerPopup_MouseMove);
        popupAdorner.Content.MouseLeftButtonDown += new MouseButtonEventHandler(innerPopup_MouseLeftButtonDown);
        popupAdorner.Content.MouseLeftButtonUp += new MouseButtonEventHandler(innerPopup_MouseLeftButtonUp);
        popupAdorner.Content.MouseEnter += new MouseEventHandler(innerPopup_MouseEnter);
        popupAdorner.Content.MouseLeave += new MouseEventHandler(innerPopup_MouseLeave);
        // One-shot hook that raises Opened after layout gives the content a size.
        popupAdorner.Content.SizeChanged += new SizeChangedEventHandler(Content_SizeChanged);
      }
    }

    /// <summary>
    /// Treats the first size change of the shown content as the moment it opened; it unhooks
    /// itself, so later resizes do not raise Opened again until AddAdorner hooks it anew.
    /// </summary>
    void Content_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        popupAdorner.Content.SizeChanged -= new SizeChangedEventHandler(Content_SizeChanged);
        this.OnOpened();
    }

    /// <summary>
    /// Closes the adorner by detaching the forwarding handlers and clearing its content; the
    /// adorner itself stays in the layer for the next AddAdorner.
    /// </summary>
    private void RemoveAdorner()
    {
      if (popupAdorner == null)
      {
        return;
      }

      if (popupAdorner.Content != null)
      {
        popupAdorner.Content.MouseMove -= new MouseEventHandler(innerPopup_MouseMove);
        popupAdorner.Content.MouseLeftButtonDown -= new MouseButtonEventHandler(innerPopup_MouseLeftButtonDown);
        popupAdorner.Content.MouseLeftButtonUp -= new MouseButtonEventHandler(innerPopup_MouseLeftButtonUp);
        popupAdorner.Content.MouseEnter -= new MouseEventHandler(innerPopup_MouseEnter);
        popupAdorner.Content.MouseLeave -= new MouseEventHandler(innerPopup_MouseLeave);
        // Also drops a pending Opened hook, so closing before the content is laid out means Opened
        // never fires for that opening.
        popupAdorner.Content.SizeChanged -= new SizeChangedEventHandler(Content_SizeChanged);
      }

      popupAdorner.Content = null;
    }

    /// <summary>
    /// Get the highest-level panel in the visual tree; almost always the LayoutRoot
    /// </summary>
    /// <returns></returns>
    private static Panel GetHighestPanel()
    {
      // Returns the root visual if it is a Panel, otherwise the first Panel found breadth-first,
      // which is the shallowest one; null when the tree has no Panel yet.
      FrameworkElement rootElement = Tools.GetRootVisual();
      FrameworkElement panel = null;

      if (rootElement is Panel)
      {
        panel = rootElement;
      }
      else
      {
        foreach (FrameworkElement panelCandidate in ComponentArt.Win.DataVisualization.Utils.Visual.WalkVisualTreeBreadthFirst(rootElement))
        {
          if (panelCandidate is Panel)
          {
            panel = panelCandidate;
            break;
          }
        }
      }
      
      if (panel != null)
      {
        return (Panel) panel;
      }
      else
      {
        return null; // no root element is yet available.
      }
    }

    /// <summary>
    /// Fills the shared rootPanel and rootAdornerLayer once per process. The flag is set before the
    /// lookup, so when no Panel exists the exception is thrown only on this first call, and
    /// rootPanel stays null for all later instances.
    /// </summary>
    private static void findRootAdornerLayer()
    {
      if (_initialized)
      {
        return;
      }

      _initialized = true;

      rootPanel = GetHighestPanel();
      
      if (rootPanel!=null)
      {
        // Returns the first adorner layer above rootPanel, or null if there is none.
        rootAdornerLayer = AdornerLayer.GetAdornerLayer(rootPanel);
      }
      else
      {
        throw new Exception("rootPanel is null.");
      }
    }

    /// <summary>
    /// On the first template application, moves the displayed element into place. In Popup mode the
    /// Popup becomes this control's Content and the earlier Child or Content becomes the Popup's
    /// child. In Adorner mode Content is moved into Child for the adorner.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      if (!_templateApplied && mode==PopupType.Popup)
      {
        _templateApplied = true;

        // A Child set before the template wins over Content.
        if (_child!=null)
        {
          holder = _child;
        }
        else
        {
          holder = this.Content;
        }

        // Set Opacity to zero, to sizzle the initial flicker.  Then restore Opacity
        double myOpacity = this.Opacity;
        // The content swap is deferred to the dispatcher, so the control stays invisible in the
        // meantime; its original Opacity is restored in the same callback.
        this.Opacity = 0;
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          // Putting the Popup in Content places it in this control's tree, so a Popup without a
          // PlacementTarget is positioned from here.
          this.Content = innerPopup;
          // Goes through the Child setter, which assigns innerPopup.Child and hooks the mouse
          // handlers.
          this.Child = holder as UIElement;
          this.Opacity = myOpacity;
        }));

        // Hooked only once because of the _templateApplied guard; Dispose removes them.
        innerPopup.Opened += new EventHandler(innerPopup_Opened);
        innerPopup.Closed += new EventHandler(innerPopup_Closed);
      }

      // Checked after the block above has set _templateApplied, so at most one of the two branches
      // runs.
      if (!_templateApplied && mode==PopupType.Adorner)
      {
        _templateApplied = true;

        if (Content != null)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                Child = (UIElement)Content;
                Content = null;

            }));
        }
      }
    }

    /// <summary>
    /// Backing field for Child; in Popup mode it mirrors innerPopup.Child.
    /// </summary>
    private UIElement _child;

    /// <summary>
    /// The object to show on the Popup or Adorner
    /// </summary>
    public UIElement Child
    {
      get
      {
        return _child;
      }
      set
      {
        _child = value;

        // In Popup mode any value, including null, is passed to innerPopup.Child.
        if (mode == PopupType.Popup)
        {
          innerPopup.Child = _child;

          if (_child!=null)
          {
            innerPopup.Child.MouseMove += new MouseEventHandler(innerPopup_MouseMove);
            innerPopup.Child.MouseLeftButtonDown += new MouseButtonEventHandler(innerPopup_MouseLeftButtonDown);
            innerPopup.Child.MouseLeftButtonUp += new MouseButtonEventHandler(innerPopup_MouseLeftButtonUp);
            innerPopup.Child.MouseEnter += new MouseEventHandler(innerPopup_MouseEnter);
            innerPopup.Child.MouseLeave += new MouseEventHandler(innerPopup_MouseLeave);

            try
            {
                // Measuring with unlimited space gives the child a DesiredSize before the Popup
                // first opens; a failed measure is ignored and the child is still kept.
                innerPopup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            catch (Exception e)
            {
                e.GetHashCode();
            }
          }
        }
        else
        {
          // Adorner mode: a null value leaves the adorner's current content in place; otherwise
          // the child is shown and sized at once, with its visibility following IsOpen.
          if (value!=null)
          {
            AddAdorner();
            setPropertiesOnAdorner();
          }
        }
      }
    }

    public bool ForceAdorner
    {
        get { return (bool)GetValue(ForceAdornerProperty); }
        set { SetValue(ForceAdornerProperty, value); }
    }
    /// <summary>
    /// The change callback does nothing, so ForceAdorner only takes effect when set before the
    /// Initialized event; setting it later leaves the mode unchanged.
    /// </summary>
    public static readonly DependencyProperty ForceAdornerProperty = DependencyProperty.Register("ForceAdorner", typeof(bool), typeof(CommonPopup), new PropertyMetadata(false, OnForceAdornerPropertyChanged));
    private static void OnForceAdornerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        CommonPopup cp = d as CommonPopup;
    }

    public double Height
    {
      get { return (double) GetValue(HeightProperty); }
      set { SetValue(HeightProperty, value); }
    }
    /// <summary>
    /// Registered under the same name as FrameworkElement.Height; this value sizes the Popup or
    /// adorner, not this control. The default 0 means unset.
    /// </summary>
    public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(CommonPopup), new PropertyMetadata(0.0, OnHeightPropertyChanged));
    private static void OnHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        // Unlike setPropertiesOnPopup, this callback pushes every value, so setting 0 passes 0
        // through.
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            commonPopup.innerPopup.Height = commonPopup.Height;
          }
        }
        else if (commonPopup.popupAdorner != null)
        {
          commonPopup.popupAdorner.Height = commonPopup.Height;
        }
      }
    }

    public double Width
    {
      get { return (double) GetValue(WidthProperty); }
      set { SetValue(WidthProperty, value); }
    }
    public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(CommonPopup), new PropertyMetadata(0.0, OnWidthPropertyChanged));
    private static void OnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            commonPopup.innerPopup.Width = commonPopup.Width;
          }
        }
        else if (commonPopup.popupAdorner != null)
        {
          commonPopup.popupAdorner.Width = commonPopup.Width;
        }
      }
    }

    public double HorizontalOffset
    {
      get { return (double) GetValue(HorizontalOffsetProperty); }
      set { SetValue(HorizontalOffsetProperty, value); }
    }
    public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(CommonPopup), new PropertyMetadata(0.0, OnHorizontalOffsetPropertyChanged));
    private static void OnHorizontalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            commonPopup.innerPopup.HorizontalOffset = commonPopup.HorizontalOffset;
          }
        }
        else
        {
          // Adorner mode recomputes the whole margin, which also adds the PlacementTarget origin
          // for relative placements. Example: with a target at x = 120, HorizontalOffset going
          // from 10 to 25 moves Margin.Left from 130 to 145.
          commonPopup.setInnerElementMargin();
        }
      }
    }

    public bool IsOpen
    {
      get { return (bool) GetValue(IsOpenProperty); }
      set { SetValue(IsOpenProperty, value); }
    }
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(CommonPopup), new PropertyMetadata(false, OnIsOpenPropertyChanged));
    private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            // Until the template hooks the Popup's own events, Opened or Closed is raised here as
            // soon as IsOpen is set on the Popup.
            commonPopup.innerPopup.IsOpen = commonPopup.IsOpen;

            if (!commonPopup._templateApplied)
            {
            if (commonPopup.IsOpen)
            {
              commonPopup.OnOpened();
            }
            else
            {
              commonPopup.OnClosed();
            }
            }
          }
        }
        else
        {
          // Adorner mode: attaches or detaches the content first, then sets margin, size and
          // content visibility from the new IsOpen.
          commonPopup.setPopupIsOpenForAdorner();
          commonPopup.setPropertiesOnAdorner();
        }
      }
    }

    public double VerticalOffset
    {
      get { return (double) GetValue(VerticalOffsetProperty); }
      set { SetValue(VerticalOffsetProperty, value); }
    }
    public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(CommonPopup), new PropertyMetadata(0.0, OnVerticalOffsetPropertyChanged));
    private static void OnVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            commonPopup.innerPopup.VerticalOffset = commonPopup.VerticalOffset;
          }
        }
        else
        {
          // Same margin recomputation as for HorizontalOffset.
          commonPopup.setInnerElementMargin();
        }
      }
    }

    public Visibility Visibility
    {
      get { return (Visibility) GetValue(VisibilityProperty); }
      set { SetValue(VisibilityProperty, value); }
    }
    /// <summary>
    /// Hides UIElement.Visibility under the same name; the value goes to the Popup or adorner, and
    /// this control's inherited visibility is left as it is.
    /// </summary>
    public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(CommonPopup), new PropertyMetadata(Visibility.Visible, OnVisibilityPropertyChanged));
    private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null)
      {
        if (commonPopup.mode == PopupType.Popup)
        {
          if (commonPopup.innerPopup != null)
          {
            commonPopup.innerPopup.Visibility = commonPopup.Visibility;
          }
        }
        else if (commonPopup.popupAdorner != null)
        {
          commonPopup.popupAdorner.Visibility = commonPopup.Visibility;
        }
      }
    }

    public bool AllowsTransparency
    {
      get { return (bool) GetValue(AllowsTransparencyProperty); }
      set { SetValue(AllowsTransparencyProperty, value); }
    }
    /// <summary>
    /// Transparency is a Popup-only setting; in Adorner mode it is stored but not read by this
    /// class.
    /// </summary>
    public static readonly DependencyProperty AllowsTransparencyProperty = DependencyProperty.Register("AllowsTransparency", typeof(bool), typeof(CommonPopup), new PropertyMetadata(false, OnAllowsTransparencyPropertyChanged));
    private static void OnAllowsTransparencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null && commonPopup.mode == PopupType.Popup && commonPopup.innerPopup != null)
      {
        commonPopup.innerPopup.AllowsTransparency = commonPopup.AllowsTransparency;
      }
    }

    public PlacementMode Placement
    {
      get { return (PlacementMode) GetValue(PlacementProperty); }
      set { SetValue(PlacementProperty, value); }
    }
    /// <summary>
    /// Default Relative. In Adorner mode nothing is pushed; Placement is read the next time
    /// setInnerElementMargin runs, which happens on an offset or IsOpen change or when Child is
    /// set.
    /// </summary>
    public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(CommonPopup), new PropertyMetadata(PlacementMode.Relative, OnPlacementPropertyChanged));
    private static void OnPlacementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null && commonPopup.mode == PopupType.Popup && commonPopup.innerPopup != null)
      {
        commonPopup.innerPopup.Placement = commonPopup.Placement;
      }
    }

    public UIElement PlacementTarget
    {
      get { return (UIElement) GetValue(PlacementTargetProperty); }
      set { SetValue(PlacementTargetProperty, value); }
    }
    /// <summary>
    /// In Adorner mode PlacementTarget is read only in setInnerElementMargin, so changing it does
    /// not move the adorner until the margin is next recomputed.
    /// </summary>
    public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(CommonPopup), new PropertyMetadata(null, OnPlacementTargetPropertyChanged));
    private static void OnPlacementTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null && commonPopup.mode == PopupType.Popup && commonPopup.innerPopup != null)
      {
        commonPopup.innerPopup.PlacementTarget = commonPopup.PlacementTarget;
      }
    }

    public PopupAnimation PopupAnimation
    {
      get { return (PopupAnimation) GetValue(PopupAnimationProperty); }
      set { SetValue(PopupAnimationProperty, value); }
    }
    /// <summary>
    /// Popup-only; not read in Adorner mode.
    /// </summary>
    public static readonly DependencyProperty PopupAnimationProperty = DependencyProperty.Register("PopupAnimation", typeof(PopupAnimation), typeof(CommonPopup), new PropertyMetadata(PopupAnimation.None, OnPopupAnimationPropertyChanged));
    private static void OnPopupAnimationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      CommonPopup commonPopup = d as CommonPopup;
      if (commonPopup!=null && commonPopup.mode == PopupType.Popup && commonPopup.innerPopup != null)
      {
        commonPopup.innerPopup.PopupAnimation = commonPopup.PopupAnimation;
      }
    }

    /// <summary>
    /// Selects which mechanism every property callback targets; set in the constructor and changed
    /// at most once, to Adorner, in the Initialized handler.
    /// </summary>
    internal enum PopupType
    {
      Popup,
      Adorner
    }
  }
}
