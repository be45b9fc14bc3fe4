using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Threading;

// ##(#PURPOSE) Core of the ComponentArt.DragDrop shared component.
namespace ComponentArt.Silverlight.UI
{
  public class DragDrop : DependencyObject
  {
    /// <summary>
    /// Keyed by the dragged object, or by the source control when it was added through
    /// Add(ContentControl).
    /// </summary>
    private Dictionary<object, DragDropItem> _items;
    internal ComponentArt.Silverlight.UI.Utils.CommonPopup _popup;
    private DispatcherTimer _hoverTimer;

    private static int static_instanceId = 0;
    //---

    // ##(#PURPOSE) Multiple instances of the DragDrop class are not currently supported.
    public static DragDrop Instance { get; set; }


    private int instanceId;
    // ##(#PURPOSE) The name of the Popup control that's used by DragDrop. It is necessary for running multiple DragDrop instances.
    internal static string ControlName = "DragControl";

    /// <summary>
    /// The grab point relative to the popup's top-left.
    /// </summary>
    private Point _mouseOffset;
    private Point _lastDragPosition;
    private UIElement _lastTarget;
    private DragEventArgs _lastDragEventArgs;

    #region EVENTS
    // ##(#PURPOSE) The DragCancelled event is raised by the DragDrop class whenever dragging ends without a successful drop onto a target. This event can be cancelled by setting the DragEventArgs.Cancel property to <code>true</code>.
    public static event EventHandler<DragEventArgs> DragCancelled;

    private static void OnDragCancelled(object sender, DragEventArgs e)
    {
      // Null args are ignored, and no event is raised.
      if (e == null) return;
      if (DragCancelled != null)
      {
        DragCancelled(sender, e);
      }
    }

    // ##(#PURPOSE) The BeforeAutoScroll event is raised by the DragDrop class before each successive auto-scroll of the containing ScrollViewer.
    public static event EventHandler<ComponentArt.Silverlight.UI.BeforeAutoScrollCancelEventArgs> BeforeAutoScroll;

    private object _scrollSender;
    private MouseEventArgs _scrollMouseEventArgs;
    #endregion

    #region AUTOSCROLL
    private DispatcherTimer _scrollTimer;
    private DispatcherTimer _scrollFirstPauseTimer;
    private FrameworkElement _scrollingScrollViewer;
    private bool _scrollFirstPauseExpired = false;
    #endregion

    private void popup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // The overlay is removed before the drop or cancel animation plays.
      this.Overlay = null;

      var args = EventArgsFactory(Target);

      if (Target != null && Target is IDropTarget)
      {

        // A target that is still current and set Cancel during its last DragEnter or DragOver gets
        // no OnDrop; the preview animates back instead.
        if (_lastTarget != Target || !_lastDragEventArgs.Cancel)
        {

          (Target as IDropTarget).OnDrop(this, args);

          // The drop counts as accepted only when the target set Handled and left Cancel false.
          // Otherwise the cancel animation runs, and DragCancelled follows when it completes.
          if (!args.Cancel && args.Handled)
          {
            VisualControl.GotoState(DragDropVisualStates.Drop, true);
          }
          else
          {
            // Sends the preview back to where the drag began. The popup sits at mouse minus
            // MouseOffset, so this works out to StartPosition minus the current mouse position.
            // For example, with start (100,50), mouse (300,200) and offset (10,5), the popup is at
            // (290,195) and the translation is (-200,-150).
            VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateX", this.StartPosition.X - this.DragPopup.HorizontalOffset - MouseOffset.X);
            VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateY", this.StartPosition.Y - this.DragPopup.VerticalOffset - MouseOffset.Y);
            VisualControl.GotoState(DragDropVisualStates.CancelDrop, true);
          }

        }
        else
        {
          VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateX", this.StartPosition.X - this.DragPopup.HorizontalOffset - MouseOffset.X);
          VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateY", this.StartPosition.Y - this.DragPopup.VerticalOffset - MouseOffset.Y);
          VisualControl.GotoState(DragDropVisualStates.CancelDrop, true);
        }
      }
      else
      {
        VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateX", this.StartPosition.X - this.DragPopup.HorizontalOffset - MouseOffset.X);
        VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.CancelDrop, "CancelDropTranslateY", this.StartPosition.Y - this.DragPopup.VerticalOffset - MouseOffset.Y);
        VisualControl.GotoState(DragDropVisualStates.CancelDrop, true);
      }
    }

    /// <summary>
    /// Sets the defaults before any instance constructor copies them.
    /// </summary>
    static DragDrop()
    {
      DefaultAutoScroll = true;
      DefaultAutoScrollMargin = new Thickness(20);
    }

    // ##(#PURPOSE) Creates an instance of the DragDrop class.
    public DragDrop()
    {
      _items = new Dictionary<object, DragDropItem>();
      // Setting HoverDelay creates _hoverTimer, which popup_MouseMove uses without a null check.
      HoverDelay = DefaultHoverDelay;
      _mouseOffset = new Point(0, 0);

      AutoScroll = DefaultAutoScroll;
      AutoScrollMargin = DefaultAutoScrollMargin;

      instanceId = static_instanceId;
      static_instanceId++;

      _popup = createPopup();
    }
    // ##(#PURPOSE) Creates an instance of the DragDrop class.
    public DragDrop(FrameworkElement source, Point startPosition)
      : this()
    {
      this.Source = source;
      this.StartPosition = new Point(startPosition.X, startPosition.Y);
      _lastDragPosition = new Point(startPosition.X, startPosition.Y);
      // Position starts at StartPosition, so args built before the first move report the start
      // point.
      this.Position = new Point(startPosition.X, startPosition.Y);
    }

    // ##(#PURPOSE) Creates an instance of the DragDrop class.
    public DragDrop(FrameworkElement source, Point startPosition, DataTemplate dataTemplate, IList draggedItems)
      : this(source, startPosition)
    {
      // Duplicate and null items are skipped by Add.
      foreach (var i in draggedItems)
      {
        this.Add(i, dataTemplate);
      }
    }
    // ##(#PURPOSE) Gets the control in which drag-and-drop has been initiated.
    public FrameworkElement Source { get; private set; }
    // ##(#PURPOSE) Gets the position at which drag-and-drop has been initiated.
    public Point StartPosition { get; private set; }

    // ##(#PURPOSE) Gets or sets an overlay to be placed above a target given all appropriate conditions.
    public FrameworkElement Overlay
    {
      get
      {
        if (VisualControl != null)
          return VisualControl.Overlay;
        return null;
      }
      set
      {
        if (VisualControl != null)
          VisualControl.Overlay = value;
      }
    }

    // ##(#PURPOSE) Gets the current drop target control.
    public FrameworkElement Target { get; private set; }

    // ##(#PURPOSE) Gets the collection of dragged data items.
    public ReadOnlyCollection<object> Items
    {
      get
      {
        // Each call returns a new snapshot, so later Adds do not appear in a collection already
        // handed out.
        return new ReadOnlyCollection<object>(_items.Keys.ToList());
      }
    }
    // ##(#PURPOSE) Adds a data item and its DataTemplate to the DragDrop instance for display in the drag popup.
    public DragDropItem Add(object item, System.Windows.DataTemplate dataTemplate)
    {
      // Null items are ignored. A duplicate returns the existing entry and keeps its first
      // template.
      if (item == null)
        return null;
      if (_items.ContainsKey(item))
        return _items[item];
      var value = new DragDropItem(item, dataTemplate);
      _items.Add(item, value);
      return value;

    }
    // ##(#PURPOSE) Adds a data item and its DataTemplate (which is determined implicity by the DataTemplateSelector instance which is attached to the data item's host control) to the DragDrop instance for display in the drag popup.
    public DragDropItem Add(object item, FrameworkElement visualControl)
    {
      if (item == null)
        return null;
      if (_items.ContainsKey(item))
        return _items[item];

      var value = new DragDropItem(item, visualControl);
      _items.Add(item, value);

      return value;

    }
    // ##(#PURPOSE) Adds a ContentControl (which has a non-null ContentTemplate) to the DragDrop instance; its Content is displayed in the drag popup using its ContentTemplate.
    public DragDropItem Add(ContentControl clonableItem)
    {
      if (clonableItem == null)
        return null;

      // The preview renders Content through ContentTemplate, so the template is required. Entries
      // are keyed by the control, not by its Content.
      if (clonableItem.ContentTemplate == null)
        throw new Exception(string.Format("Item {0} doesn't have a valid DataTemplate", clonableItem));

      if (_items.ContainsKey(clonableItem))
        return _items[clonableItem];

      var value = new DragDropItem(clonableItem.Content, clonableItem.ContentTemplate);

      _items.Add(clonableItem, value);

      return value;
    }
    // ##(#PURPOSE) Gets the drag popup.
    public ComponentArt.Silverlight.UI.Utils.CommonPopup DragPopup
    {
      get { return _popup; }
      private set { _popup = value; }
    }
    // ##(#PURPOSE) Gets the current position of the drag-and-drop operation (in terms of screen coordinates).
    public Point Position { get; private set; }

    // ##(#PURPOSE) Shows a visual representation of the items collection that can be dragged. Also captures mouse input.
    public void Show()
    {
      try
      {
        // hide other drag popups, if any
        if (Instance != null)
          Instance.Hide();

        instanceId++;

        foreach (var item in _items)
        {
          ((_popup.Child as ContentControl).Content as Panel).Children.Add(item.Value.VisualControl as System.Windows.UIElement);
        }

        Instance = this;
        _popup.SetValue(FrameworkElement.NameProperty, ControlName);

        _popup.IsOpen = true;

        // Forces layout so the preview's size is known before it is positioned.
        _popup.UpdateLayout();

        var mousePosition = StartPosition;
        // When the first key is an element, as with Add(ContentControl), the preview is laid over
        // it and the grab point is kept. For example, an element at (40,60) grabbed at (55,70)
        // gives an offset of (15,10).
        var draggedItem = _items.Keys.FirstOrDefault();
        if (draggedItem != null && draggedItem is FrameworkElement)
        {
          var visualControl = (draggedItem as FrameworkElement);
          var visualControlPosition = visualControl.PositionRelativeTo(null);
          _popup.VerticalOffset = visualControlPosition.Y;
          _popup.HorizontalOffset = visualControlPosition.X;
          _mouseOffset = new Point(this.StartPosition.X - visualControlPosition.X, this.StartPosition.Y - visualControlPosition.Y);
        }
        else if (VisualControl != null)
        {
          // Otherwise the preview is centred on the mouse. This is deferred so the preview has an
          // ActualWidth and ActualHeight. Math.Round rounds half to even, so a width of 81 gives
          // an offset of 40.
          VisualControl.Dispatcher.BeginInvoke(Utils.Tools.Action(() =>
          {
            if (_popup != null && VisualControl != null)
            {
              _popup.VerticalOffset = mousePosition.Y - Math.Round(VisualControl.ActualHeight / 2);
              _popup.HorizontalOffset = mousePosition.X - Math.Round(VisualControl.ActualWidth / 2);
              _mouseOffset = new Point(Math.Round(VisualControl.ActualWidth / 2), Math.Round(VisualControl.ActualHeight / 2));
            }
          }));
        }



        // capture mouse

        var captureSuccessful = _popup.Child.CaptureMouse();
        // Capture is required so MouseMove and MouseLeftButtonUp reach the popup even outside it.
        // Buttons in Source commonly hold capture from the press, so those are released first,
        // then every element in Source; if capture still fails, the drag is cancelled.
        if (!captureSuccessful)
        {
          FreeMouseCapture();
          captureSuccessful = _popup.Child.CaptureMouse();
          if (!captureSuccessful)
          {
            NuclearFreeMouseCapture();
            captureSuccessful = _popup.Child.CaptureMouse();
            if (!captureSuccessful)
            {
              this.CancelDrag();
              return;
            }
          }
        }
        // Templates without a DragStarted state go straight to Dragging.
        if (VisualControl != null)
          VisualControl.Dispatcher.BeginInvoke(Utils.Tools.Action(() =>
          {
            if (VisualControl != null)
              if (!VisualControl.GotoState(DragDropVisualStates.DragStarted, true))
                VisualControl.GotoState(DragDropVisualStates.Dragging, true);
          }));
      }
      catch (Exception)
      {
        // Any failure while showing abandons the drag, removing the popup and clearing the items.
        Hide();
      }
    }

    // ##(#PURPOSE) Releases mouse capture that was previously taken by child controls of the Source control.
    protected void FreeMouseCapture()
    {


      if (this.Source != null)
        foreach (var element in this.Source.WalkVisualTreeBreadthFirst().OfType<System.Windows.Controls.Primitives.ButtonBase>())
        {
          element.ReleaseMouseCapture();
        }
    }
    /// <summary>
    /// Releases mouse capture that was ALL child UIElements of the Source control.
    /// </summary>
    private void NuclearFreeMouseCapture()
    {


      if (this.Source != null)
        foreach (System.Windows.UIElement element in this.Source.WalkVisualTreeBreadthFirst())
          element.ReleaseMouseCapture();
    }
    // ##(#PURPOSE) Hides the internal popup which has been showing the DragDrop instance's item's visual representation.
    protected void Hide()
    {
      // _popup is null afterwards, so this instance cannot show a preview again.
      removePopup();
      _items.Clear();
    }

    // ##(#PURPOSE) Gets the offset of mouse position in use, from the position of the DragDrop popup.
    public Point MouseOffset
    {
      get { return new Point(_mouseOffset.X, _mouseOffset.Y); }
      // Applied through the dispatcher, and ignored when VisualControl is null. The popup shifts
      // by the difference so the preview moves under a stationary mouse; for example, changing the
      // offset from (10,5) to (20,5) moves the popup 10 px left. The getter returns the old value
      // until then.
      set
      {
        if (VisualControl != null)
          VisualControl.Dispatcher.BeginInvoke(Utils.Tools.Action(() =>
          {
            if (value.X != _mouseOffset.X || value.Y != _mouseOffset.Y)
            {
              if (_popup != null)
              {
                _popup.HorizontalOffset += _mouseOffset.X - value.X;
                _popup.VerticalOffset += _mouseOffset.Y - value.Y;
              }
              _mouseOffset = new Point(value.X, value.Y);
            }
          }));
      }

    }
    // ##(#PURPOSE) Creates the popup which is used for showing the drag-and-drop visual item representation.
    // ##(#RELATED DragPopup)
    protected Utils.CommonPopup createPopup()
    {
      var p = new Utils.CommonPopup();
      p.Child = new DragDropVisualControl { ParentDragControl = this, Content = new StackPanel() };
      // Removing the handlers before adding them prevents double subscription.
      p.Child.MouseMove -= new MouseEventHandler(popup_MouseMove);
      p.Child.MouseLeftButtonUp -= new MouseButtonEventHandler(popup_MouseLeftButtonUp);

      p.Child.MouseMove += new MouseEventHandler(popup_MouseMove);
      p.Child.MouseLeftButtonUp += new MouseButtonEventHandler(popup_MouseLeftButtonUp);

      p.Opacity = 0.1;
      return p;
    }
    // ##(#PURPOSE) Returns the internal visual component that represents the drag component in the popup.
    public DragDropVisualControl VisualControl
    {
      get
      {
        if (_popup != null && _popup.Child != null && _popup.Child is DragDropVisualControl)
          return _popup.Child as DragDropVisualControl;

        return null;
      }
    }
    /// <summary>
    /// Releases capture and detaches the handlers before the child is disposed, then clears
    /// Instance.
    /// </summary>
    private void removePopup()
    {
      if (_popup != null)
      {
        _popup.IsOpen = false;

        if (_popup.Child != null)
        {
          _popup.Child.ReleaseMouseCapture();
          _popup.Child.MouseMove -= new MouseEventHandler(popup_MouseMove);
          _popup.Child.MouseLeftButtonUp -= new MouseButtonEventHandler(popup_MouseLeftButtonUp);

          (_popup.Child as DragDropVisualControl).Dispose();


          _popup.Child = null;
        }
      }
      _popup = null;
      Instance = null;
    }

    internal void OnAnimationCompleted(ComponentArt.Silverlight.UI.DragDropVisualStates state)
    {
      switch (state)
      {
        case DragDropVisualStates.Drop: Hide(); break;
        // DragCancelled is raised before Hide because Hide clears _items, and handlers should
        // still see the dragged Items.
        case DragDropVisualStates.CancelDrop: OnDragCancelled(this, EventArgsFactory(this.Target)); Hide(); break;
        // Templates that define a DragStarted transition reach Dragging from here, once that
        // animation ends.
        case DragDropVisualStates.DragStarted: VisualControl.GotoState(DragDropVisualStates.Dragging, true); break;
      }
    }

    // ##(#CATEGORY Operations) Cancels the current drag-and-drop operation and deletes the visual DD proxy.
    public void CancelDrag()
    {
      Hide();
    }
    // ##(#CATEGORY Operations)
    public bool AutoScroll
    {
      get;
      set;
    }

    // ##(#CATEGORY Default values) Default value of the AutoScroll property when DragDrop instances are created.
    public static bool DefaultAutoScroll
    {
      get;
      set;
    }

    // ##(#CATEGORY Operations) Thickness parameter specifying the study area (desribed as a frame with thickness specified by this property in which at least one corner must be in order for auto-scroll to produce effect); modifying this property causes automatic recalculation of the study area.
    public Thickness AutoScrollMargin
    {
      get;
      set;
    }
    // ##(#CATEGORY Default values) Default value of the AutoScrollMargin property when DragDrop instances are created.
    public static Thickness DefaultAutoScrollMargin
    {
      get;
      set;
    }

    #region DragStarted wireup
    // ##(#PURPOSE) This attached (static) property is used to manage the XAML-defined event handler script for the DragStarted event.
    public static readonly DependencyProperty DragStartedProperty =
        DependencyProperty.RegisterAttached("DragStarted", typeof(string), typeof(DragDrop), new PropertyMetadata("", new PropertyChangedCallback(OnDragStartedPropertyChanged))); // ##(#RELATED SetDragStarted), ##(#RELATED GetDragStarted) 

    private static void OnDragStartedPropertyChanged(
        DependencyObject obj,
        DependencyPropertyChangedEventArgs e)
    {
      // Empty. Called by the silverlight property-X-changed mechanism. NOT part of the public API.
    }

    // PART OF PUBLIC API
    // ##(#PURPOSE) Sets the DragStartedProperty to the specified event handler (described by the name of the fucntion that handles the event).
    public static void SetDragStarted(DependencyObject obj, string handler)
    {
      obj.SetValue(DragStartedProperty, handler);

      Utils.EventSupport.AttachEvent(obj, handler, new Type[] { typeof(object), typeof(DragEventArgs) }, (sender, target, info) =>
      {
        RegisterDragSource(sender as FrameworkElement, (sender2, e2) => info.Invoke(target, new object[] { sender2, e2 }));
      });
    }

    // PART OF PUBLIC API
    // ##(#PURPOSE) Gets the DragStarted event handler (described by the name of the fucntion that handles the event) currently set on the DragStartedProperty.
    public static string GetDragStarted(DependencyObject obj)
    {
      return (string)obj.GetValue(DragStartedProperty);
    }

    // PART OF PUBLIC API
    // ##(#PURPOSE) Registers a FrameworkElement as a valid drag-and-drop source (a required step for drag-and-drop to work)..
    public static void RegisterDragSource(FrameworkElement e, EventHandler<ComponentArt.Silverlight.UI.DragEventArgs> eventHandler)
    {
      if (e != null)
      {
        // The listener subscribes to the element's mouse-down event as soon as it is constructed.
        var l = new elementListeners(e, eventHandler);
        if (!_listeners.Contains(l))
          _listeners.Add(l);
      }
    }


    // PART OF PUBLIC API
    // ##(#PURPOSE) Unregisters a FrameworkElement as a valid drag-and-drop source.
    public static void UnregisterDragSource(FrameworkElement e)
    {
      if (e != null)
        foreach (var l in _listeners.Where(n => n.Element == e).ToList())
        {
          e.RemoveHandler(FrameworkElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(l.OnMouseDown));
          _listeners.Remove(l);
        }
    }

    private static Collection<elementListeners> _listeners = new Collection<elementListeners>();

    // ##(#PURPOSE) This (private) class exists to help with automatic wireup of DragStarted handlers (which is necessary but not sufficient).
    private class elementListeners
    {
      public FrameworkElement Element;

      public elementListeners(FrameworkElement e, EventHandler<ComponentArt.Silverlight.UI.DragEventArgs> eventHandler)
      {
        if (e == null)
          return;

        DragStarted += eventHandler;
        Element = e;
        // handledEventsToo is true, so drags can start from elements that mark MouseLeftButtonDown
        // as handled, such as buttons.
        e.AddHandler(FrameworkElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
      }

      public event EventHandler<ComponentArt.Silverlight.UI.DragEventArgs> DragStarted;

      // ##(#PURPOSE) Internal event handler mandated by the registration process.
      internal void OnMouseDown(object sender, MouseButtonEventArgs e)
      {
        var src = sender as FrameworkElement;
        if (src == null)
          return;

        // A press arms a single MouseMove listener. Removing it first keeps it from being added
        // twice.
        src.MouseMove -= new MouseEventHandler(OnMouseMove);
        src.MouseMove += new MouseEventHandler(OnMouseMove);
        src.AddHandler(FrameworkElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
      }
      /// <summary>
      /// Releasing before any move disarms the listener, so a plain click never starts a drag.
      /// </summary>
      private void OnMouseUp(object sender, MouseButtonEventArgs e)
      {
        var src = sender as FrameworkElement;
        if (src == null)
          return;

        src.MouseMove -= new MouseEventHandler(OnMouseMove);
        src.RemoveHandler(FrameworkElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseUp));
      }

      // ##(#PURPOSE) Internal event handler mandated by the registration process.
      void OnMouseMove(object sender, MouseEventArgs e)
      {
        var src = sender as FrameworkElement;
        if (src == null)
          return;

        // The first move after a press disarms both handlers and starts the drag, so each press
        // starts at most one drag, with no distance threshold.
        src.MouseMove -= new MouseEventHandler(OnMouseMove);
        src.RemoveHandler(FrameworkElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseUp));

        // Root-visual coordinates are the same space used for popup offsets and hit testing.
        OnDragStarted(src, e.GetPosition(Utils.Tools.GetRootVisual()));
      }

      // ##(#PURPOSE) First-time drag is initiated by firing this event.
      private void OnDragStarted(FrameworkElement sender, Point mousePosition)
      {
        var dd = new DragDrop(sender, mousePosition);
        // important to pass the mouse position rather than the element position, because elements are often resizable/scalable and the mouse position is a consistent measure of the true position.

        try
        {
          // The DragStarted handler receives args with a null target and can add items or set
          // Cancel.
          var args = dd.EventArgsFactory(null);

          if (DragStarted != null)
            DragStarted(sender, args);

          // Exceptions from the handler or from showing are swallowed, so the drag simply does not
          // happen.
          if (args.Cancel)
            dd.Hide();
          else
            dd.Show();
        }
        catch (Exception)
        {
        }
      }

      public override bool Equals(object obj)
      {
        if (Element != null) return Element.Equals(obj);
        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        if (Element != null)
          return Element.GetHashCode();
        return base.GetHashCode();
      }
    }
    // ##(#PURPOSE) Category of parameter used by auto-wireup code to assist with attaching the DragDrop event handler, as specified in the XAML.
    protected delegate void ListenerAttacher(object sender, DragEventArgs e);
    #endregion



    /// <summary>
    /// Each tick is one-shot: the timer stops and unsubscribes. Replaying the stored move keeps
    /// scrolling while the mouse is still. The replay stops once a move clears
    /// _scrollMouseEventArgs.
    /// </summary>
    private void scrollTImer_Tick(object sender, EventArgs e)
    {
      var timer = sender as DispatcherTimer;
      if (timer != null)
      {
        timer.Stop();
        timer.Tick -= new EventHandler(scrollTImer_Tick);

        // cont scrolling if we're scrolling under the constraints of the first pause being over
        if (_scrollMouseEventArgs != null && _popup != null)
          popup_MouseMove(_scrollSender, _scrollMouseEventArgs);
      }
    }

    /// <summary>
    /// Scrolling begins only after this first pause, so briefly crossing an edge zone does not
    /// scroll.
    /// </summary>
    private void scrollFirstPauseTimer_Tick(object sender, EventArgs e)
    {
      var timer = sender as DispatcherTimer;
      if (timer != null)
      {
        timer.Stop();
        timer.Tick -= new EventHandler(scrollFirstPauseTimer_Tick);

        _scrollFirstPauseExpired = true;

        // resume scrolling if we're scrolling under the constraints of the first pause being over
        if (_scrollMouseEventArgs != null && _popup != null)
          popup_MouseMove(_scrollSender, _scrollMouseEventArgs);
      }
    }

    // ##(#PURPOSE) Moves the drag popup with the mouse, raises the drag events on the drop targets under the cursor, and auto-scrolls the closest-encapsulating ScrollViewer objects.
    private void popup_MouseMove(object sender, MouseEventArgs e)
    {

      // Moves are ignored during the Drop and CancelDrop animations, so the preview does not jump
      // while it animates.
      if (VisualControl != null)
        if (VisualControl.CurrentState == DragDropVisualStates.Drop || VisualControl.CurrentState == DragDropVisualStates.CancelDrop)
          return;

      // This is cleared on every move and set again only while a viewer is being auto-scrolled.
      // Pending timers therefore stop replaying once the mouse leaves the edge zone.
      _scrollMouseEventArgs = null;

      var position = e.GetPosition(ComponentArt.Silverlight.UI.Utils.Tools.GetRootVisual());

      // The popup's top-left is kept at mouse minus MouseOffset, so the grab point stays under the
      // cursor.
      _popup.HorizontalOffset = position.X - _mouseOffset.X;
      _popup.VerticalOffset = position.Y - _mouseOffset.Y;

      Utils.Tools.DebugPrint("DD pos {0}; {1}", position, e.GetPosition(null));


      _lastDragPosition = position;
      this.Position = position;

      // sets a new target if a dragged object is over a drop target here 


      DragEventArgs args;

      // auto-scroll height/width
      bool autoScrolled = false;
      int autoScrollInterval = 50; // milliseconds
      double autoScrollAmountY = 0;
      double autoScrollAmountX = 0;

      // test only the ScrollViewers that are directly (in the front view) under the tip of the mouse

      ScrollViewer autoScrolledScrollViewer = null;
      bool noScrollViewers = true;

      // get the ScrollViewers under the cursor in host coordinates
      foreach (ScrollViewer scrollViewer in Utils.Visual.FindElementsInHostCoordinates<ScrollViewer>(position, null))
      {
        if (scrollViewer != null)
        {
          noScrollViewers = false;

          // Moving onto a different ScrollViewer restarts the first pause.
          if (_scrollingScrollViewer == null || _scrollingScrollViewer != scrollViewer)
          {
            _scrollingScrollViewer = null;
            _scrollFirstPauseExpired = false;
          }

          // Edges are measured on the ScrollContentPresenter, the visible content area, rather
          // than on the whole ScrollViewer.
          var scrollContentPresenter = (from c in scrollViewer.WalkVisualTreeBreadthFirst() where c is System.Windows.Controls.ScrollContentPresenter select c).FirstOrDefault();
          if (scrollContentPresenter != null)
          {
            var contentPresenter = scrollContentPresenter as System.Windows.Controls.ScrollContentPresenter;
            autoScrolledScrollViewer = scrollViewer;

            // how close is the drag to the top?
            var locationInVisual = contentPresenter.PositionRelativeTo(null);
            var visualBounds = new Rect(locationInVisual, new Size(contentPresenter.ActualWidth, contentPresenter.ActualHeight));

            // direction
            int directionY = 0;
            int directionX = 0;

            double scrollAmountY = 0.0;
            double scrollAmountX = 0.0;

            // check if scrolling is possible at all, in the desired direction
            if (this.AutoScrollMargin.Top > 0)
              if (position.Y - visualBounds.Top <= this.AutoScrollMargin.Top && contentPresenter.VerticalOffset > 0)
              {
                directionY = -1;

                // This is the depth into the zone. With a margin of 20 and the mouse 5 px below
                // the top edge, the depth is 15.
                scrollAmountY = this.AutoScrollMargin.Top - position.Y + visualBounds.Top;
              }
            if (this.AutoScrollMargin.Bottom > 0)
              if (visualBounds.Bottom - position.Y <= this.AutoScrollMargin.Bottom && contentPresenter.VerticalOffset + contentPresenter.ViewportHeight < contentPresenter.ExtentHeight)
              {
                directionY = 1;

                scrollAmountY = this.AutoScrollMargin.Bottom - visualBounds.Bottom + position.Y;
              }

            // leftward, rightward scroll
            if (this.AutoScrollMargin.Left > 0)
              if (position.X - visualBounds.Left <= this.AutoScrollMargin.Left && contentPresenter.HorizontalOffset > 0)
              {
                directionX = -1;

                scrollAmountX = this.AutoScrollMargin.Left - position.X + visualBounds.Left;
              }
            if (this.AutoScrollMargin.Right > 0)
              if (visualBounds.Right - position.X <= this.AutoScrollMargin.Right && contentPresenter.HorizontalOffset + contentPresenter.ViewportWidth < contentPresenter.ExtentWidth)
              {
                directionX = 1;

                scrollAmountX = this.AutoScrollMargin.Right - visualBounds.Right + position.X;
              }


            if (directionY != 0 && autoScrolledScrollViewer.ScrollableHeight > 0)
            {
              // vertical scrolling
              double scrollMagnitudeY = 1.0;

              // The scroll speed grows with how deep the mouse is in the zone. Below 2.1 px it
              // moves 1 px per 50 ms, and below 4.1 px it moves 1 px per 10 ms. Deeper than that,
              // it moves Math.Round(Math.Round(depth)/2 - 1) px per 10 ms; for example, a depth of
              // 20 gives 9 px.
              if (scrollAmountY < 2.1)
              {
                scrollMagnitudeY = 1;
                autoScrollInterval = 50 /* miliseconds */;
              }
              else
                if (scrollAmountY < 4.1)
                {
                  scrollMagnitudeY = 1;
                  autoScrollInterval = 10 /* milliseconds */;
                }
                else
                {
                  scrollMagnitudeY = Math.Round(Math.Round(scrollAmountY) / 2 - 1);

                  autoScrollInterval = 10 /* milliseconds */;
                }

              autoScrollAmountY = ((double)directionY) * scrollMagnitudeY;
              autoScrolled = true;


            }
            // autoScrollInterval is shared by both axes, so when both scroll, the interval chosen
            // for the horizontal axis wins.
            if (directionX != 0 && autoScrolledScrollViewer.ScrollableWidth > 0)
            {
              // horizontal
              double scrollMagnitudeX = 1.0;

              if (scrollAmountX < 2.1)
              {
                scrollMagnitudeX = 1;
                autoScrollInterval = 50 /* miliseconds */;
              }
              else
                if (scrollAmountX < 4.1)
                {
                  scrollMagnitudeX = 1;
                  autoScrollInterval = 10 /* milliseconds */;
                }
                else
                {
                  scrollMagnitudeX = Math.Round(Math.Round(scrollAmountX) / 2 - 1);
                  autoScrollInterval = 10 /* milliseconds */;
                }

              autoScrollAmountX = ((double)directionX) * scrollMagnitudeX;
              autoScrolled = true;
            }

            // A viewer that cannot scroll at this point is passed over, so an enclosing viewer
            // further down the hit list can scroll instead.
            if (autoScrolled)
              break;
            // done testing the first (topmost) scrollable
          }
        }
      }

      if (noScrollViewers)
      {
        _scrollingScrollViewer = null;
        _scrollFirstPauseExpired = false;
      }

      bool IDropTargetFound = false;

      // get ALL UIElements under the cursor in host coordinates; keep only the ones that have the IDropTarget interface on them
      foreach (UIElement uie in position.FindElementsInHostCoordinates<UIElement>(ComponentArt.Silverlight.UI.Utils.Tools.GetRootVisual() /* all elements */))
      {
        // Every IDropTarget under the cursor is offered the drag, not only the front one.
        // IDropTargetFound ends up holding the Handled value of the last one visited.
        if (uie is IDropTarget)
        {
          var potentialTarget = uie as IDropTarget;


          args = this.EventArgsFactory(potentialTarget as FrameworkElement);

          if (this.Target == potentialTarget)
          {
            // The previous Cancel is carried forward, so a refusal given in DragEnter persists
            // through DragOver unless the target changes it.
            args.Cancel = this._lastDragEventArgs.Cancel;
            // calling drag-over on the same target as last time
            potentialTarget.OnDragOver(this, args);
            _lastTarget = this.Target;
            _lastDragEventArgs = args;
          }
          else
          {
            // we have a different dest.

            // firstly, hide any overlay on the old target
            this.Overlay = null;

            // next, send the DragLeave to the previous target 
            if (this.Target != null) (Target as IDropTarget).OnDragLeave(this, EventArgsFactory(Target));

            _hoverTimer.Stop();
            _lastTarget = null;

            // secondly, enter the new target
            potentialTarget.OnDragEnter(this, args);

            // An element becomes Target only if it sets Handled in OnDragEnter.
            if (args.Handled)
            {
              this.Target = potentialTarget as FrameworkElement;

              // only start a "hover" event if a new target has been acquired, and we're not auto-scrolling right now
              _lastTarget = this.Target;
              _lastDragEventArgs = args;

              // The hover countdown restarts only when the target changes, and it does not start
              // while auto-scrolling.
              if (!autoScrolled)
                _hoverTimer.Start();
              else
                _hoverTimer.Stop();
            }
            else
            {
              this.Target = null;
            }
          }

          IDropTargetFound = args.Handled;

        }
      }

      // if at this time no drop target has been found, it means there's nothing under the mouse cursor > send a DragLeave event to the last target on which the mouse has been floating, until just now

      if (!IDropTargetFound)
      {
        args = this.EventArgsFactory(null);

        // Nothing handled the drag here, so the previous target gets DragLeave and the hover
        // countdown stops.
        if (this.Target != null) (Target as IDropTarget).OnDragLeave(this, EventArgsFactory(Target));
        this.Target = null;
        _lastTarget = null;
        this.Overlay = null;
        _hoverTimer.Stop();
      }



      // Auto-scroll runs in three phases. On a new viewer, the event is stored and a 350 ms first
      // pause starts. On the same viewer before the pause ends, only the stored event is
      // refreshed. After the pause, BeforeAutoScroll is raised, the viewer scrolls, and the stored
      // move is replayed after autoScrollInterval.
      if (autoScrolled)
      {
        // auto scroll; perform scrolling in a time-delayed fashion so we can capture mouse position before/after the scroll and figure out what's the difference
        if (_scrollingScrollViewer == null || _scrollingScrollViewer != autoScrolledScrollViewer)
        {
          // restart scrolling
          _scrollingScrollViewer = autoScrolledScrollViewer;
          _scrollFirstPauseExpired = false;

          _scrollSender = sender;
          _scrollMouseEventArgs = e;

          // first pause; a pause still running for the previous viewer is stopped
          if (_scrollFirstPauseTimer != null) _scrollFirstPauseTimer.Stop();
          _scrollFirstPauseTimer = new DispatcherTimer();
          _scrollFirstPauseTimer.Interval = new TimeSpan(0, 0, 0, 0, 350);
          _scrollFirstPauseTimer.Tick -= new EventHandler(scrollFirstPauseTimer_Tick);
          _scrollFirstPauseTimer.Tick += new EventHandler(scrollFirstPauseTimer_Tick);
          _scrollFirstPauseTimer.Start();

          // The popup position and target notifications for this move have already happened, so
          // returning here only skips scrolling.
          return;
        }
        else if (_scrollingScrollViewer == autoScrolledScrollViewer && !_scrollFirstPauseExpired)
        {
          _scrollMouseEventArgs = e;
          return;
        }


        else if (_scrollingScrollViewer == autoScrolledScrollViewer && _scrollFirstPauseExpired)
        {
          // second and third onwards
          if (BeforeAutoScroll != null)
          {
            var cancelArgs = new BeforeAutoScrollCancelEventArgs(autoScrolledScrollViewer, autoScrollAmountX, autoScrollAmountY);
            BeforeAutoScroll(this, cancelArgs);
            // Cancelling skips this step and stops the replay; the next real move re-evaluates.
            if (cancelArgs.Cancel)
            {
              _scrollMouseEventArgs = null;
              return;
            }
          }

          if (autoScrollAmountY != 0) autoScrolledScrollViewer.ScrollToVerticalOffset(autoScrolledScrollViewer.VerticalOffset + autoScrollAmountY);
          if (autoScrollAmountX != 0) autoScrolledScrollViewer.ScrollToHorizontalOffset(autoScrolledScrollViewer.HorizontalOffset + autoScrollAmountX);

          _scrollSender = sender;
          _scrollMouseEventArgs = e;

          // continue; the previous replay timer is stopped so only one chain runs
          if (_scrollTimer != null) _scrollTimer.Stop();
          _scrollTimer = new DispatcherTimer();
          _scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, autoScrollInterval);
          _scrollTimer.Tick -= new EventHandler(scrollTImer_Tick);
          _scrollTimer.Tick += new EventHandler(scrollTImer_Tick);
          _scrollTimer.Start();

          return;
        }

      }
      else
        _scrollMouseEventArgs = null;


    }

    // ##(#PURPOSE) Creates the event arguments that describe the current drag-and-drop operation for the given target.
    public DragEventArgs EventArgsFactory(FrameworkElement target)
    {
      // Built fresh on each call, with a new Items snapshot and the current Position.
      return new DragEventArgs(Source, target, Items, StartPosition, Position, this);
    }

    // ##(#CATEGORY Operations)
    private void hoverTimerOnTick(object sender, EventArgs args)
    {
      // DragHover goes only to a target that has stayed current since it accepted DragEnter.
      if (Target != null && _lastTarget != null && Target == _lastTarget)
      {
        (Target as IDropTarget).OnDragHover(this, _lastDragEventArgs);
        Utils.Tools.DebugPrint("DragHover over {0}", Target);
      }
      _hoverTimer.Stop();
    }
    // ##(#CATEGORY Operations)
    // ##(#PURPOSE) Gets or sets the delay (in milliseconds) after which the DragHover notification is sent to the current drop target.
    public int HoverDelay
    {
      get { return _hoverDelay; }
      // Changing the delay stops a running timer, so any pending hover is dropped.
      set
      {
        _hoverDelay = value;
        // restart the timer

        if (_hoverTimer != null)
        {
          _hoverTimer.Stop();
        }
        else
        {
          _hoverTimer = new DispatcherTimer();
          _hoverTimer.Tick += new EventHandler(hoverTimerOnTick);
        }
        _hoverTimer.Interval = TimeSpan.FromMilliseconds(_hoverDelay);

      }
    }
    private int _hoverDelay;

    /// <summary>
    /// The default HoverDelay
    /// </summary>
    static readonly int DefaultHoverDelay = 800;
  }
}
