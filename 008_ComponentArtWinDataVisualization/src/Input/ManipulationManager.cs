/*
 * Turns WPF mouse events and Touch.FrameReported frames on one container element into pointer
 * events (pressed, released, moved, entered, exited, wheel) and gestures: tapped, double-tapped
 * and a pan/zoom/rotate manipulation. A left press records where and when it happened and calls
 * BeginManipulation, which resets the running totals and raises ManipulationStarting. Later moves
 * past a small pixel threshold mark the manipulation as started and feed point sets to
 * DoManipulation, which derives translation, scale and rotation and raises ManipulationStarted
 * once, then ManipulationDelta. A release, or a handler setting IsCompleted, calls
 * EndManipulation, which raises ManipulationCompleted with the totals and clears the gesture state
 * for the next press.
 */
#pragma warning disable 169

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Input
{
    /// <summary>
    /// One instance serves one container; all gesture state lives in instance fields and is only
    /// touched from the element's input handlers and the touch frame handler.
    /// </summary>
    public class ManipulationManager
    {
        /// <summary>
        /// Used as a millisecond gap in DoManipulation: a delta built sooner than this after
        /// lastManipulationDeltaEvent is held back rather than raised.
        /// </summary>
        private const Double MaximumManipulationsPerSecond = 1.0 / 60.0;

        /// <summary>
        /// Distance in device-independent pixels that the pointer must move on the X or Y axis
        /// before a press counts as a drag rather than a tap.
        /// </summary>
        private const Double MouseManipulationThreshold = 6;
        /// <summary>
        /// Milliseconds within which a second left press, close enough to the first, is reported as
        /// a double tap.
        /// </summary>
        private const Double DoubleTappedThreshold = 400;

        /// <summary>
        /// Lock object shared by every instance for access to the static list of managed
        /// containers.
        /// </summary>
        private static object managedMutex = new object();
        /// <summary>
        /// Created lazily by the ManagedObjects getter; entries are weak so a listed container can
        /// still be collected, and dead entries are pruned by IsManaged.
        /// </summary>
        private static volatile List<WeakReference> managedObjects;

        private UIElement container;
        private ManipulationModes manipulationMode = ManipulationModes.All;

        /// <summary>
        /// Makes ManipulationStarted fire only once per gesture; set in DoManipulation and cleared
        /// in EndManipulation.
        /// </summary>
        private Boolean isStartedEventRaised;

        /// <summary>
        /// Start point of the current gesture; translation is measured from here, and
        /// BeginManipulation throws if it is null.
        /// </summary>
        private ManipulationPoint initialPoint;

        private Point lastPosition;
        private Point lastTranslation;
        /// <summary>
        /// Positions passed to the previous DoManipulation call, in the same order, so each point
        /// can be paired with its earlier position for the rotation angle.
        /// </summary>
        private List<Point> lastPoints;
        /// <summary>
        /// Same positions as lastPoints keyed by pointer id; it is replaced on each call but not
        /// read anywhere in this class.
        /// </summary>
        private Dictionary<Int32, Point> lastPointsById;
        /// <summary>
        /// Touch points seen in the current touch sequence by device id, used by Touch_Move to tell
        /// new, moved and lifted fingers apart; null between sequences.
        /// </summary>
        private Dictionary<Int32, TouchPoint> lastTouchPoints;
        /// <summary>
        /// Reference bounding box of the touch points; the current box's diagonal over this one's
        /// gives the cumulative scale.
        /// </summary>
        private Rect touchRect;

        /// <summary>
        /// Starts at 1 in BeginManipulation and is bumped by each scale step, so it always equals
        /// the latest diagonal ratio.
        /// </summary>
        private Double cumulativeScale;
        private Double cumulativeRotation;

        /// <summary>
        /// True once the pointer has moved past the threshold after a press; only then do moves
        /// reach DoManipulation.
        /// </summary>
        private Boolean isManipulationStarted;
        /// <summary>
        /// True from BeginManipulation until EndManipulation; a press while this is set does not
        /// start a new gesture.
        /// </summary>
        private Boolean isManipulationStarting;

        private Boolean isLeftMouseButtonDown;
        /// <summary>
        /// True when the most recent left press was recognised as a double tap; the release then
        /// raises neither a tap nor the end of a manipulation.
        /// </summary>
        private Boolean leftMouseButtonDownWasDoubleTap;

        /// <summary>
        /// Starts at midnight today so the first press of a session is never within the double-tap
        /// window.
        /// </summary>
        private DateTime leftMouseButtonDownTimestamp = DateTime.Today;
        private Point leftMouseButtonDownPosition;

        /// <summary>
        /// Which input started the gesture; null when none is active. Mouse handlers only drive or
        /// end a gesture that the mouse started, and the touch handlers only one that touch
        /// started.
        /// </summary>
        private PointerDeviceType? manipulationDeviceType = null;

        public ManipulationManager(UIElement container)
            : this(container, ManipulationModes.All)
        { }

        /// <summary>
        /// Mode offered to ManipulationStarting handlers in BeginManipulation; a handler may change
        /// it, and the result is kept in manipulationMode.
        /// </summary>
        private ManipulationModes defaultMode = ManipulationModes.All;

        public ManipulationManager(UIElement container, ManipulationModes defaultMode)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            // The container is added even if IsManaged already reports it, so the list can hold
            // the same element more than once.
            ManagedObjects.Add(new WeakReference(container));

            this.container = container;
            this.defaultMode = defaultMode;

           
                // Turns off WPF's own manipulation processing on the element, so gestures come
                // only from the handlers registered below.
                container.IsManipulationEnabled = false;

                // The last argument true makes each handler run even when another handler has
                // already marked the routed event handled; the pointer handlers copy that flag
                // into their args.
                container.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(Container_MouseMove), true);

                container.AddHandler(UIElement.MouseEnterEvent, new MouseEventHandler(Container_MouseEnter), true);
                container.AddHandler(UIElement.MouseLeaveEvent, new MouseEventHandler(Container_MouseLeave), true);

                container.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Container_MouseLeftButtonDown), true);
                container.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Container_MouseLeftButtonUp), true);

                container.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(Container_MouseWheel), true);

                container.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(Container_MouseRightButtonDown), true);
                container.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(Container_MouseRightButtonUp), true);

                // Touch.FrameReported is a static event that reports frames for all touch input in
                // the application; Touch_FrameReported narrows it to frames with a primary point
                // relative to this container. A FrameworkElement container is subscribed only while
                // loaded, so once removed the static event no longer holds it or this manager.
                FrameworkElement element = container as FrameworkElement;
                if (element == null || element.IsLoaded)
                    Touch.FrameReported += Touch_FrameReported;
                if (element != null)
                {
                    element.Loaded += (s, e) => { Touch.FrameReported -= Touch_FrameReported; Touch.FrameReported += Touch_FrameReported; };
                    element.Unloaded += (s, e) => Touch.FrameReported -= Touch_FrameReported;
                }

            
        }

        /// <summary>
        /// Gets the list of weakly referenced objects already managed by this class.
        /// </summary>
        private static List<WeakReference> ManagedObjects
        {
            // Double-checked creation: the unlocked null test skips the lock once the list exists,
            // and the second test inside the lock stops two threads from both creating a list.
            get
            {
                if (managedObjects == null)
                {
                    lock (managedMutex)
                    {
                        if (managedObjects == null)
                        {
                            managedObjects = new List<WeakReference>();
                        }
                    }
                }
                return managedObjects;
            }
        }

        /// <summary>
        /// Gets the container where the pointer gestures will be interpreted.
        /// </summary>
        public UIElement Container
        {
            get { return container; }
        }

        /// <summary>
        /// Returns whether a container element is already managed by this class.
        /// </summary>
        public static bool IsManaged(UIElement container)
        {
            // Load managedObjects into local variable to ensure thread-safety.
            // Although, ManagedObjects property (getter) is thread-safe, ManagedObjects[i] is not thread-safe.
            List<WeakReference> list = ManagedObjects;
            // The same lock guards the walk and the removals, because the list is modified while
            // it is scanned.
            lock (managedMutex)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    WeakReference wr = list[i];
                    if (wr.IsAlive)
                    {
                        if (wr.Target == container)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The index is stepped back after a removal so the entry that moved into
                        // slot i is not skipped.
                        list.RemoveAt(i);
                        i--;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Captures the mouse to the container, so it keeps receiving mouse events while the
        /// pointer is outside it, until ReleasePointer.
        /// </summary>
        public void CapturePointer()
        {
            container.CaptureMouse();
        }

        public void ReleasePointer()
        {
            container.ReleaseMouseCapture();
        }

        public event EventHandler<TappedEventArgs> Tapped;

        public event EventHandler<TappedEventArgs> DoubleTapped;

        public event EventHandler<TappedEventArgs> RightTapped;

        public event EventHandler<HoldingEventArgs> Holding;

        public event EventHandler<ManipulationStartingEventArgs> ManipulationStarting;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<PointerEventArgs> PointerPressed;

        public event EventHandler<PointerEventArgs> PointerReleased;

        public event EventHandler<PointerEventArgs> PointerEntered;

        public event EventHandler<PointerEventArgs> PointerExited;

        public event EventHandler<PointerEventArgs> PointerMoved;

        public event EventHandler<PointerEventArgs> PointerWheelChanged;

        /// <summary>
        /// Each On* method raises its event only when handlers are attached and may be overridden
        /// to intercept the event first.
        /// </summary>
        protected virtual void OnTapped(TappedEventArgs args)
        {
            if (Tapped != null)
                Tapped(this, args);
        }

        protected virtual void OnDoubleTapped(TappedEventArgs args)
        {
            if (DoubleTapped != null)
                DoubleTapped(this, args);
        }

        protected virtual void OnRightTapped(TappedEventArgs args)
        {
            if (RightTapped != null)
                RightTapped(this, args);
        }

        protected virtual void OnHolding(HoldingEventArgs args)
        {
            if (Holding != null)
                Holding(this, args);
        }

        protected virtual void OnManipulationStarting(ManipulationStartingEventArgs args)
        {
            if (ManipulationStarting != null)
                ManipulationStarting(this, args);
        }

        protected virtual void OnManipulationStarted(ManipulationStartedEventArgs args)
        {
            if (ManipulationStarted != null)
                ManipulationStarted(this, args);
        }

        protected virtual void OnManipulationCompleted(ManipulationCompletedEventArgs args)
        {
            if (ManipulationCompleted != null)
                ManipulationCompleted(this, args);
        }

        protected virtual void OnManipulationDelta(ManipulationDeltaEventArgs args)
        {
            if (ManipulationDelta != null)
                ManipulationDelta(this, args);
        }

        protected virtual void OnPointerPressed(PointerEventArgs args)
        {
            if (PointerPressed != null)
                PointerPressed(this, args);
        }

        protected virtual void OnPointerReleased(PointerEventArgs args)
        {
            if (PointerReleased != null)
                PointerReleased(this, args);
        }

        protected virtual void OnPointerEntered(PointerEventArgs args)
        {
            if (PointerEntered != null)
                PointerEntered(this, args);
        }

        protected virtual void OnPointerExited(PointerEventArgs args)
        {
            if (PointerExited != null)
                PointerExited(this, args);
        }

        protected virtual void OnPointerMoved(PointerEventArgs args)
        {
            if (PointerMoved != null)
                PointerMoved(this, args);
        }

        protected virtual void OnPointerWheelChanged(PointerEventArgs args)
        {
            if (PointerWheelChanged != null)
                PointerWheelChanged(this, args);
        }

        /// <summary>
        /// Raises PointerPressed, then decides whether the press is a double tap or the start of a
        /// new gesture.
        /// </summary>
        // ModifierKeys numbers Alt 1 and Control 2, VirtualKeyModifiers Control 1 and Menu (Alt) 2; Shift and Windows agree.
        private static VirtualKeyModifiers CurrentKeyModifiers()
        {
            ModifierKeys keys = Keyboard.Modifiers;
            return (VirtualKeyModifiers)((int)keys & ~3)
                | ((keys & ModifierKeys.Control) != 0 ? VirtualKeyModifiers.Control : VirtualKeyModifiers.None)
                | ((keys & ModifierKeys.Alt) != 0 ? VirtualKeyModifiers.Menu : VirtualKeyModifiers.None);
        }

        private void Container_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PointerPoint pp = GetPointerPoint(e);
            pp.Properties.IsLeftButtonPressed = true;
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, pp);
            // The routed event's Handled flag goes into the args and comes back after the handlers
            // run, so a PointerPressed handler can mark the WPF event handled.
            args.Handled = e.Handled;
            args.KeyModifiers = CurrentKeyModifiers();
            OnPointerPressed(args);
            e.Handled = args.Handled;

            DateTime now = DateTime.Now;
            // A press is a double tap when the previous press was not one, it lies within the
            // threshold of that press, and it comes less than 400 ms later. For touch the
            // threshold is doubled to 12 px. Example: presses at 0, 300 and 500 ms on one spot
            // give false, true, then false, because the third follows a double tap.
            leftMouseButtonDownWasDoubleTap = !leftMouseButtonDownWasDoubleTap && !ManipulationThresholdExceeded(pp.Position, leftMouseButtonDownPosition, (manipulationDeviceType == PointerDeviceType.Touch) ? 2 : 1) && (now - leftMouseButtonDownTimestamp).TotalMilliseconds < DoubleTappedThreshold;

            isLeftMouseButtonDown = true;
            leftMouseButtonDownPosition = pp.Position;
            leftMouseButtonDownTimestamp = now;

            // A double tap raises DoubleTapped only; no gesture is begun, so the next release
            // raises no tap either.
            if (leftMouseButtonDownWasDoubleTap)
            {
                OnDoubleTapped(new TappedEventArgs(e.OriginalSource, pp.Position, manipulationDeviceType ?? PointerDeviceType.Mouse));
            }
            else if (!isManipulationStarted && !isManipulationStarting)
            {
                // An initialPoint already set by Touch_Down is kept, so a touch gesture starts
                // from the touch position.
                if (initialPoint == null)
                {
                    initialPoint =
                        new ManipulationPoint
                        {
                            Id = 0,
                            Position = pp.Position
                        };
                }

                // Touch_Down may already have set Touch; otherwise the press is treated as coming
                // from the mouse.
                if (manipulationDeviceType == null)
                {
                    manipulationDeviceType = PointerDeviceType.Mouse;
                }

                // Begins the gesture at the press point; it becomes started only when a later move
                // passes the threshold.
                BeginManipulation();
            }
        }

        private void Container_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PointerPoint pp = GetPointerPoint(e);
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, pp);
            args.Handled = e.Handled;
            args.KeyModifiers = CurrentKeyModifiers();
            OnPointerReleased(args);
            e.Handled = args.Handled;
            // Cleared first so a later move no longer drives the gesture, whatever the branches
            // below do.
            isLeftMouseButtonDown = false;

            // After a double-tap press nothing else happens here.
            if (!leftMouseButtonDownWasDoubleTap)
            {
                if (isManipulationStarted)
                {
                    if (manipulationDeviceType == PointerDeviceType.Mouse)
                    {
                        EndManipulation();
                    }
                }
                else if (!ManipulationThresholdExceeded(pp.Position, leftMouseButtonDownPosition))
                {
                    // Raises Tapped only when the release is within the threshold of the press and
                    // no mouse drag started; a gesture begun but never passed the threshold ends
                    // here, so the next press begins from its own point.
                    OnTapped(new TappedEventArgs(e.OriginalSource, pp.Position, manipulationDeviceType ?? PointerDeviceType.Mouse));
                    if (isManipulationStarting)
                        EndManipulation();
                }
            }
        }

        /// <summary>
        /// Right presses only raise PointerPressed with the right button flagged; they take no part
        /// in gestures, and RightTapped is never raised from here.
        /// </summary>
        private void Container_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PointerPoint pp = GetPointerPoint(e);
            pp.Properties.IsRightButtonPressed = true;
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, pp);
            args.KeyModifiers = CurrentKeyModifiers();
            args.Handled = e.Handled;
            OnPointerPressed(args);
            e.Handled = args.Handled;
        }

        /// <summary>
        /// Carries the modifier keys default value, unlike the other press and release handlers,
        /// which copy Keyboard.Modifiers.
        /// </summary>
        private void Container_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, GetPointerPoint(e));
            args.Handled = e.Handled;
            OnPointerReleased(args);
            e.Handled = args.Handled;
        }

        private void Container_MouseEnter(object sender, MouseEventArgs e)
        {
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, GetPointerPoint(e));
            OnPointerEntered(args);
        }

        private void Container_MouseLeave(object sender, MouseEventArgs e)
        {
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, GetPointerPoint(e));
            OnPointerExited(args);
        }

        /// <summary>
        /// Every move raises PointerMoved; while the left button is down it also starts and feeds a
        /// mouse gesture.
        /// </summary>
        private void Container_MouseMove(object sender, MouseEventArgs e)
        {
            PointerPoint pp = GetPointerPoint(e);

            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, pp);
            OnPointerMoved(args);

            if (isLeftMouseButtonDown)
            {
                // The started flag is only computed while a gesture is starting, so without a
                // preceding BeginManipulation moves never start one.
                if (!isManipulationStarted && isManipulationStarting)
                {
                    // Measured from the press position: a move of 6 px or more on either axis
                    // starts the drag, e.g. press at (100,100), move to (103,106) starts it
                    // because dy is 6.
                    isManipulationStarted = ManipulationThresholdExceeded(leftMouseButtonDownPosition, pp.Position);
                }

                if (isManipulationStarted)
                {
                    // Feeds a single point with id 0, so lastPoints keeps one entry and
                    // DoManipulation always takes its steady branch for the mouse.
                    if (manipulationDeviceType == PointerDeviceType.Mouse)
                    {
                        DoManipulation(new ManipulationPoint[] { new ManipulationPoint { Id = 0, Position = pp.Position } });
                    }
                }
            }
        }

        /// <summary>
        /// Passes the raw wheel delta through the pointer properties, along with modifier keys and
        /// the Handled flag.
        /// </summary>
        private void Container_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            PointerPoint pp = GetPointerPoint(e);
            // WPF wheel deltas are multiples of 120 per notch for standard wheels; the value is
            // passed through unchanged.
            pp.Properties.MouseWheelDelta = e.Delta;
            PointerEventArgs args = new PointerEventArgs(e.OriginalSource, pp);
            args.KeyModifiers = CurrentKeyModifiers();
            args.Handled = e.Handled;
            OnPointerWheelChanged(args);
            e.Handled = args.Handled;
        }

        /// <summary>
        /// Builds a mouse pointer point with id 0 that is always primary; GetPosition(null) gives
        /// the position relative to the window root, not to the container.
        /// </summary>
        private PointerPoint GetPointerPoint(MouseEventArgs e)
        {
            return new PointerPoint
            {
                PointerDevice = new PointerDevice
                {
                    PointerDeviceType = PointerDeviceType.Mouse
                },

                Position = e.GetPosition(null),
                Properties = new PointerPointProperties
                {
                    IsPrimary = true
                },

                PointerId = 0
            };
        }

        private Boolean ManipulationThresholdExceeded(Point p0, Point p1)
        {
            return ManipulationThresholdExceeded(p0, p1, 1);
        }

        /// <summary>
        /// Scale multiplies the 6 px threshold, e.g. 2 for touch double taps gives 12 px.
        /// </summary>
        private Boolean ManipulationThresholdExceeded(Point p0, Point p1, double scale)
        {
            // Either axis alone is enough and the test is inclusive: a move of (6, 0) exceeds it,
            // a move of (5, 5) does not.
            return Math.Abs(p0.X - p1.X) >= MouseManipulationThreshold * scale || Math.Abs(p0.Y - p1.Y) >= MouseManipulationThreshold * scale;
        }

        /// <summary>
        /// Dispatches each touch frame on the action of its primary point, so one handler runs per
        /// frame, even when several fingers change in it.
        /// </summary>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            
                // Frames with no primary point are ignored.
                TouchPoint tp = e.GetPrimaryTouchPoint(container);
                if (tp == null)
                    return;

                switch (tp.Action)
                {
                    case TouchAction.Down:
                        { Touch_Down(sender, e); } break;
                    case TouchAction.Up:
                        { Touch_Up(sender, e); } break;
                    case TouchAction.Move:
                        { Touch_Move(sender, e); } break;
                    default:
                        break;
                }
            
        }

        /// <summary>
        /// Starts a touch sequence: records every touch point of the frame, raises PointerPressed
        /// for each, and sets the gesture start to the primary finger.
        /// </summary>
        private void Touch_Down(object sender, TouchFrameEventArgs e)
        {
            // A new dictionary drops any points from an earlier sequence.
            lastTouchPoints = new Dictionary<Int32, TouchPoint>();

            // Positions are taken relative to the root visual, the same space mouse positions come
            // from.
            UIElement rootVisual = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(container);

            TouchPoint primaryPoint = e.GetPrimaryTouchPoint(rootVisual);

            foreach (TouchPoint point in e.GetTouchPoints(rootVisual))
            {
                Int32 pointerId = point.TouchDevice.Id;
                // Only the primary finger is flagged primary and reported with the left button
                // pressed.
                Boolean isPrimary = pointerId == primaryPoint.TouchDevice.Id;

                // Add throws if a frame lists the same device id twice.
                lastTouchPoints.Add(pointerId, point);

                PointerPoint pp = GetPointerPoint(point, isPrimary);
                pp.Properties.IsLeftButtonPressed = isPrimary;
                PointerEventArgs args = new PointerEventArgs(point.TouchDevice.DirectlyOver, pp);
                args.KeyModifiers = CurrentKeyModifiers();
                OnPointerPressed(args);
            }

            // While a gesture is running, a new touch leaves its start point and device type
            // alone.
            if (!isManipulationStarted)
            {
                initialPoint =
                    new ManipulationPoint
                {
                    Id = primaryPoint.TouchDevice.Id,
                    Position = primaryPoint.Position
                };

                manipulationDeviceType = PointerDeviceType.Touch;
            }
        }

        /// <summary>
        /// Ends a touch sequence: raises PointerReleased for every point in the frame and ends a
        /// running touch gesture.
        /// </summary>
        private void Touch_Up(object sender, TouchFrameEventArgs e)
        {
            // Clearing the dictionary first means Touch_Move needs a new Down before it can run
            // again.
            lastTouchPoints = null;

            UIElement rootVisual = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(container);

            TouchPoint primaryPoint = e.GetPrimaryTouchPoint(rootVisual);

            foreach (TouchPoint point in e.GetTouchPoints(rootVisual))
            {
                Int32 pointerId = point.TouchDevice.Id;
                Boolean isPrimary = pointerId == primaryPoint.TouchDevice.Id;
                PointerPoint pp = GetPointerPoint(point, isPrimary);
                PointerEventArgs args = new PointerEventArgs(point.TouchDevice.DirectlyOver, pp);
                OnPointerReleased(args);
            }

            // Only a gesture started by touch is ended here; a mouse gesture ends in the mouse
            // button handler.
            if (isManipulationStarted)
            {
                if (manipulationDeviceType == PointerDeviceType.Touch)
                {
                    EndManipulation();
                }
            }
        }

        /// <summary>
        /// Compares the frame with lastTouchPoints: new ids raise PointerPressed and are recorded,
        /// known ids raise PointerMoved when their position differs, and ids missing from the frame
        /// raise PointerReleased and are removed.
        /// </summary>
        private void Touch_Move(object sender, TouchFrameEventArgs e)
        {
            // A sequence whose Down came before this manager listened has no points to compare.
            if (lastTouchPoints == null)
                return;

            // Starts as every known id; each id seen in the frame is removed, so what is left are
            // fingers that were lifted.
            HashSet<Int32> ids = new HashSet<Int32>(lastTouchPoints.Keys);

            UIElement rootVisual = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(container);

            TouchPoint primaryPoint = e.GetPrimaryTouchPoint(rootVisual);

            foreach (TouchPoint point in e.GetTouchPoints(rootVisual))
            {
                Int32 pointerId = point.TouchDevice.Id;
                Boolean isPrimary = pointerId == primaryPoint.TouchDevice.Id;

                PointerPoint pp = GetPointerPoint(point, isPrimary);
                PointerEventArgs args = new PointerEventArgs(point.TouchDevice.DirectlyOver, pp);
                // A finger that lands mid-sequence is treated as a press.
                if (!lastTouchPoints.ContainsKey(pointerId))
                {
                    OnPointerPressed(args);
                    lastTouchPoints.Add(pointerId, point);
                }
                else if (!lastTouchPoints[pointerId].Position.Equals(point.Position))
                {
                    OnPointerMoved(args);
                    lastTouchPoints[pointerId] = point;
                }

                ids.Remove(pointerId);
            }

            // Lifted fingers are reported at their last recorded position and are never flagged
            // primary.
            foreach (Int32 id in ids)
            {
                TouchPoint point = lastTouchPoints[id];
                PointerPoint pp = GetPointerPoint(point, false);
                PointerEventArgs args = new PointerEventArgs(point.TouchDevice.DirectlyOver, pp);
                OnPointerReleased(args);
                lastTouchPoints.Remove(id);
            }

            // All current fingers go to DoManipulation, so a change in finger count resets the
            // scale reference there.
            if (isManipulationStarted)
            {
                if (manipulationDeviceType == PointerDeviceType.Touch)
                {
                    // Keyed by device id; the order follows GetTouchPoints, and DoManipulation
                    // pairs points with the previous call by index.
                    List<ManipulationPoint> mps = new List<ManipulationPoint>();
                    foreach (TouchPoint point in e.GetTouchPoints(rootVisual))
                    {
                        mps.Add(new ManipulationPoint { Id = point.TouchDevice.Id, Position = point.Position });
                    }
                    DoManipulation(mps);
                }
            }
        }

        /// <summary>
        /// Builds a touch pointer point keyed by the touch device id, at the position the touch
        /// point reports.
        /// </summary>
        private PointerPoint GetPointerPoint(TouchPoint ptp, Boolean isPrimary)
        {
            return new PointerPoint
            {
                PointerDevice = new PointerDevice
                {
                    PointerDeviceType = PointerDeviceType.Touch
                },

                Position = ptp.Position,
                Properties = new PointerPointProperties
                {
                    IsPrimary = isPrimary
                },

                PointerId = ptp.TouchDevice.Id
            };
        }

        /// <summary>
        /// Resets all running totals from initialPoint and lets ManipulationStarting handlers
        /// choose the mode; must be called only after initialPoint is set.
        /// </summary>
        private void BeginManipulation()
        {
            // Callers set initialPoint first; a null start would leave translation with no origin.
            if (initialPoint == null) throw new InvalidOperationException();

            // Marks the gesture as starting but not started, so the next moves test the threshold
            // before anything is raised.
            isManipulationStarting = true;
            lastPosition = initialPoint.Position;
            lastTranslation = new Point(0, 0);
            lastPoints = new List<Point> { initialPoint.Position };
            lastPointsById = new Dictionary<Int32, Point>();
            lastPointsById.Add(initialPoint.Id, initialPoint.Position);
            // A zero-size box gives a zero diagonal, so the first scale step is 0 until the touch
            // count changes and resizes the box.
            touchRect = new Rect(initialPoint.Position, new Size(0, 0));

            cumulativeRotation = 0;
            // 1 means no zoom; scale steps are added to it in DoManipulation.
            cumulativeScale = 1;

            isManipulationStarted = false;

            // The container is passed as both source and manipulation container.
            ManipulationStartingEventArgs args = new ManipulationStartingEventArgs(container, container);
            args.Mode = defaultMode;
            OnManipulationStarting(args);
            // The mode a handler chose is kept in manipulationMode.
            manipulationMode = args.Mode;
        }

        /// <summary>
        /// Raises any delta held back by the time gate, then ManipulationCompleted with the totals,
        /// and resets the flags so the next press can begin a new gesture.
        /// </summary>
        private void EndManipulation()
        {
            // Flushes a held-back delta so handlers see the last movement before the completion.
            if (lastManipulationDeltaEventArgs != null)
                OnManipulationDelta(lastManipulationDeltaEventArgs);

            ManipulationCompletedEventArgs args = new ManipulationCompletedEventArgs(container, container, lastPosition, manipulationDeviceType ?? PointerDeviceType.Mouse);
            args.Cumulative.Rotation = cumulativeRotation;
            args.Cumulative.Scale = cumulativeScale;
            args.Cumulative.Translation = lastTranslation;
            OnManipulationCompleted(args);

            // All flags and the start point are cleared so the next left press passes the checks
            // in Container_MouseLeftButtonDown and begins again.
            isManipulationStarting = false;
            isManipulationStarted = false;
            isStartedEventRaised = false;
            manipulationDeviceType = null;
            lastManipulationDeltaEventArgs = null;

            initialPoint = null;
        }

        /// <summary>
        /// Delta held back by the time gate in DoManipulation, raised by EndManipulation if still
        /// pending.
        /// </summary>
        private ManipulationDeltaEventArgs lastManipulationDeltaEventArgs;
        private DateTime lastManipulationDeltaEvent = default(DateTime);

        /// <summary>
        /// From one set of pointer positions, works out the centroid, translation from the start,
        /// change in diagonal scale and mean rotation about the centroid, then raises
        /// ManipulationStarted once and ManipulationDelta. A call whose point count differs from
        /// the last one only resets the references and raises nothing.
        /// </summary>
        private void DoManipulation(ICollection<ManipulationPoint> mps)
        {
            double count = mps.Count;
            double sumX = 0, sumY = 0;
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;

            List<Point> lp = new List<Point>();

            Dictionary<Int32, Point> lpById = new Dictionary<Int32, Point>();

            foreach (ManipulationPoint mp in mps)
            {
                Point position = mp.Position;
                sumX += position.X;
                sumY += position.Y;
                minX = Math.Min(minX, position.X);
                maxX = Math.Max(maxX, position.X);
                minY = Math.Min(minY, position.Y);
                maxY = Math.Max(maxY, position.Y);
                lp.Add(position);
                lpById.Add(mp.Id, position);
            }

            // The centroid is the average of the points, mapped from root-visual space into the
            // container's space. Example: points (0,0) and (10,20) average to (5,10) before the
            // transform.
            GeneralTransform toContainer = ComponentArt.Win.DataVisualization.Utils.Visual.RootVisual(container).TransformToVisual(container);
            Point currentPosition = toContainer.Transform(new Point((double)sumX / count, (double)sumY / count));
            // The start point was taken in root-visual space too.
            Point start = toContainer.Transform(initialPoint.Position);

            // Translation is cumulative, from the start point to the current centroid.
            Point translation = new Point
            {
                X = currentPosition.X - start.X,
                Y = currentPosition.Y - start.Y
            };

            // The per-call delta is the difference between this cumulative translation and the
            // previous one.
            Point deltaTranslation = new Point
            {
                X = translation.X - lastTranslation.X,
                Y = translation.Y - lastTranslation.Y
            };

            lastPosition = currentPosition;
            lastTranslation = translation;

            double scale = 0;
            double rotation = 0;

            Rect current = new Rect(new Point(minX, minY), new Point(maxX, maxY));
            // Comparing counts is the only test for fingers added or lifted; the same number of
            // different fingers is treated as unchanged.
            bool touchPointsChanged = count != lastPoints.Count;

            // On a count change the scale reference is rebuilt so that the new box over it equals
            // the current cumulativeScale, making the zoom continue without a jump.
            if (touchPointsChanged)
            {
                // Example: current box 300 by 400 with cumulativeScale 1.5 gives a reference of
                // 200 by 266.7; its diagonal 333.3 against the current 500 gives 1.5 again.
                touchRect = cumulativeScale != 0
                    ? new Rect(0, 0, current.Width / cumulativeScale, current.Height / cumulativeScale)
                    : current;

                lastPoints = lp;
                lastPointsById = lpById;
                return;
            }
            else
            {
                double prevWidth = touchRect.Width;
                double prevHeight = touchRect.Height;
                double curWidth = current.Width;
                double curHeight = current.Height;
                double prevSize = Math.Sqrt(prevWidth * prevWidth + prevHeight * prevHeight);
                double curSize = Math.Sqrt(curWidth * curWidth + curHeight * curHeight);
                // The step is the new diagonal ratio minus the running total, so cumulativeScale
                // ends equal to curSize / prevSize. Example: reference diagonal 100, current 150,
                // total 1 gives a step of 0.5 and a total of 1.5; Delta.Scale is reported as 1.5.
                scale = prevSize != 0 ? curSize / prevSize - cumulativeScale : 0;
                cumulativeScale += scale;
            }

            // Rotation pairs each point with the point at the same index in the previous call,
            // which needs the counts to match.
            if (!touchPointsChanged)
            {
                for (int i = 0; i < lp.Count; i++)
                {
                    Point prev = lastPoints[i];
                    Point cur = lp[i];

                    // A Rect built from two points has the absolute X and Y distance as its size,
                    // so each diagonal below is the Euclidean distance between those points.
                    Rect r0 = new Rect(currentPosition, prev);
                    Rect r1 = new Rect(currentPosition, cur);
                    Rect r2 = new Rect(prev, cur);

                    // a01 and a02 are the distances from the centroid to the old and new point; aX
                    // is how far the point moved.
                    double a01 = Math.Sqrt(r0.Width * r0.Width + r0.Height * r0.Height);
                    double a02 = Math.Sqrt(r1.Width * r1.Width + r1.Height * r1.Height);
                    double aX = Math.Sqrt(r2.Width * r2.Width + r2.Height * r2.Height);

                    double denominator = 2 * a01 * a02;

                    // Law of cosines gives the angle at the centroid, in radians. Example:
                    // centroid (0,0), old (10,0), new (0,10): a01 = a02 = 10, aX squared = 200, so
                    // the cosine is 0 and the angle is pi/2.
                    double angle = denominator != 0 ? Math.Acos((a01 * a01 + a02 * a02 - aX * aX) / denominator) : 0;

                    // These four cases give the sign: the point stays on one side of the centroid
                    // and moves across that side in one direction, and then the angle is negated.
                    if ((prev.X < currentPosition.X && cur.X < currentPosition.X && cur.Y > prev.Y) ||
                        (prev.X > currentPosition.X && cur.X > currentPosition.X && cur.Y < prev.Y) ||
                        (prev.Y < currentPosition.Y && cur.Y < currentPosition.Y && cur.X < prev.X) ||
                        (prev.Y > currentPosition.Y && cur.Y > currentPosition.Y && cur.X > prev.X))
                    {
                        angle *= -1;
                    }
                    else
                    {
                        // When the point crosses the centroid's vertical line, comparing slopes
                        // decides the sign; a vertical line uses a huge slope with the sign of the
                        // Y difference to avoid dividing by zero.
                        double slopeCur = prev.X - currentPosition.X == 0 ? double.MaxValue * Math.Sign(prev.Y - currentPosition.Y) : (prev.Y - currentPosition.Y) / (prev.X - currentPosition.X);
                        double slopePrev = prev.X - cur.X == 0 ? double.MaxValue * Math.Sign(prev.Y - cur.Y) : (prev.Y - cur.Y) / (prev.X - cur.X);
                        if ((prev.X < currentPosition.X && cur.X > currentPosition.X && slopeCur > slopePrev) ||
                            (prev.X > currentPosition.X && cur.X < currentPosition.X && slopeCur > slopePrev))
                        {
                            angle *= -1;
                        }
                    }

                    rotation += angle;
                }

                // The per-point angles are averaged, so two fingers turning by 0.2 and 0.4 radians
                // give a rotation of 0.3.
                rotation /= count;
                cumulativeRotation += rotation;
            }

            lastPoints = lp;
            lastPointsById = lpById;

            // ManipulationStarted is raised on the first call that gets this far, with the totals
            // so far; a handler can set IsCompleted to end the gesture at once.
            if (!isStartedEventRaised)
            {
                isStartedEventRaised = true;

                ManipulationStartedEventArgs msea = new ManipulationStartedEventArgs(container, container, currentPosition, PointerDeviceType.Touch);
                msea.Cumulative.Rotation = cumulativeRotation;
                msea.Cumulative.Scale = cumulativeScale;
                msea.Cumulative.Translation = lastTranslation;
                OnManipulationStarted(msea);

                // The delta below is still built and raised after an EndManipulation here.
                if (msea.IsCompleted)
                {
                    EndManipulation();
                }
            }

            // The last argument reports whether more than one point took part.
            ManipulationDeltaEventArgs args = new ManipulationDeltaEventArgs(container, container, currentPosition, PointerDeviceType.Touch, count > 1);
            args.Cumulative.Rotation = cumulativeRotation;
            args.Cumulative.Scale = cumulativeScale;
            args.Cumulative.Translation = lastTranslation;
            args.Delta.Rotation = rotation;
            // Delta.Scale is a factor, so 1 plus the step: a step of 0.5 is reported as 1.5 and a
            // step of 0 as 1.
            args.Delta.Scale = 1 + scale;
            args.Delta.Translation = deltaTranslation;

            DateTime now = DateTime.Now;
            // A delta arriving within MaximumManipulationsPerSecond milliseconds of
            // lastManipulationDeltaEvent is stored instead of raised; EndManipulation raises the
            // stored one before completing.
            if ((now - lastManipulationDeltaEvent).TotalMilliseconds < MaximumManipulationsPerSecond)
            {
                lastManipulationDeltaEventArgs = args;
                return;
            }
            lastManipulationDeltaEventArgs = null;

            // A handler can set IsCompleted to end the gesture right after this delta.
            OnManipulationDelta(args);
            if (args.IsCompleted)
            {
                EndManipulation();
            }
        }

        /// <summary>
        /// One pointer's id and position as passed to DoManipulation: 0 for the mouse, the touch
        /// device id for touch.
        /// </summary>
        private class ManipulationPoint
        {
            public Int32 Id { get; set; }
            public Point Position { get; set; }
        }
    }
}
