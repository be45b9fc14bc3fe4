/*
 * Turns mouse wheel input into a delta counted in notches plus a pointer position, then scrolls
 * the elements under the pointer. The input comes from either the Silverlight root element's
 * MouseWheel or browser DOM wheel events. The static constructor registers the Ignore attached
 * property and, inside a browser, attaches the DOM handlers. EnableIScrollableOnly or Enable then
 * hooks the root's MouseMove and MouseWheel once. The first native wheel event detaches the DOM
 * path. Both paths offer BeforeScrolling a veto, then raise Moved, whose built-in handler walks
 * the hit-tested elements until one marks the event handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// Scrolls the control under the mouse pointer when the mouse wheel is turned.
    /// Only IScrollable controls are scrolled by default;
    /// Enable() also includes ScrollViewer controls.
    /// </summary>
    public static class MouseWheel
    {

        static MouseWheel()
        {
            // The default is true, but GetIgnore only honours a locally set value, so an element
            // opts out only when Ignore is set on it directly.
            IgnoreProperty = DependencyProperty.RegisterAttached(
                "Ignore",
                typeof(bool),
                typeof(MouseWheel),
                new PropertyMetadata(true, new PropertyChangedCallback(IgnorePropertyChanged)));


            // Starts on the DOM path and becomes true on the first native wheel event that gets
            // past the switch-over in OnMouseWheelEvent.
            IsNativeMouseWheelEnabled = false;

            // Register for HTML events if
            // the application is running inside a browser.
            if (HtmlPage.IsEnabled)
            {
                isHtmlMouseWheelEnabled = true;
                // All three registrations feed HandleMouseWheel, which brings wheelDelta and
                // detail values to one scale.
                HtmlPage.Window.AttachEvent("DOMMouseScroll", HandleMouseWheel);
                HtmlPage.Window.AttachEvent("onmousewheel", HandleMouseWheel);
                HtmlPage.Document.AttachEvent("onmousewheel", HandleMouseWheel);
            }

            // The built-in scroller is just one subscriber of Moved, and handlers added later run
            // as well.
            MouseWheel.Moved += new EventHandler<MouseWheelEventArgs>
                                    (MouseWheel_Moved);

            mousePosition = new Point(0, 0);
        }

        private static void OnMouseWheelEvent(object sender,
            System.Windows.Input.MouseWheelEventArgs e)
        {
            // If the application is running within a browser, disable the HTML
            // event model, because the events work differently.
            if (!IsNativeMouseWheelEnabled && isHtmlMouseWheelEnabled)
            {
                HtmlPage.Window.DetachEvent("DOMMouseScroll", HandleMouseWheel);
                HtmlPage.Window.DetachEvent("onmousewheel", HandleMouseWheel);
                HtmlPage.Document.DetachEvent("onmousewheel", HandleMouseWheel);

                if(Application.Current != null && Tools.GetRootVisual() != null)
                {
                Tools.GetRootVisual().MouseMove -=TrackMousePosition;
                }

                isHtmlMouseWheelEnabled = false;
                // When a DOM event was already seen, this native event is dropped after the
                // switch. The next one finds the DOM path off and is processed.
                if (htmlEventSeen)
                {
                    return;  // Allows switch to native mouse wheel
                }
            }

            // Remember that native mouse wheel was called
            IsNativeMouseWheelEnabled = true;

            // Delta is 120 per notch, so 240 gives 2.0 and -120 gives -1.0.
            double delta = (double)e.Delta / 120;
            mousePosition = e.GetPosition(Tools.GetRootVisual());

            if (delta != 0)
            {
                // Raise the MouseWheel event for the handled control.
                MouseWheelEventArgs args = new MouseWheelEventArgs(delta, mousePosition);
                // Handled starts as true for BeforeScrolling. A subscriber clears it to veto, and
                // the native event is then still marked handled.
                args.Handled = true;
                if (BeforeScrolling != null)
                {
                    BeforeScrolling(sender, args);
                    if (!args.Handled)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // Reset so Moved subscribers report whether anything scrolled, and that result is
                // copied back to the native event.
                args.Handled = false;
                Moved(sender, args);

                e.Handled = args.Handled;
            }
        }

        public static event EventHandler<MouseWheelEventArgs> Moved;
        /// <summary>
        /// Uses the position last stored by TrackMousePosition, because DOM events carry no
        /// Silverlight coordinates.
        /// </summary>
        private static void HandleMouseWheel(object sender, HtmlEventArgs args)
        {
            if (IsNativeMouseWheelEnabled)
            {
                return;  // Native wheel takes over completely
            }

            htmlEventSeen = true;
            double delta = 0;
            ScriptObject e = args.EventObject;


            if (e.GetProperty("wheelDelta") != null)
            {
                // wheelDelta also counts 120 per notch, so 120 becomes 1.0, the same scale as the
                // native path.
                delta = (double)e.GetProperty("wheelDelta") / 120;

                // Opera has the values reversed
                if (HtmlPage.Window.GetProperty("opera") != null)
                    delta = -delta;
            }
            else if (e.GetProperty("detail") != null)
            {
                // detail is divided by 3 and negated, so detail 3 gives -1.0. With a Macintosh
                // user agent the result is tripled, giving -3.0.
                delta = -(double)e.GetProperty("detail") / 3;

                if (HtmlPage.BrowserInformation.UserAgent.IndexOf("Macintosh") != -1)
                    delta = delta * 3;
            }

            if (delta != 0)
            {
                // Raise the MouseWheel event for the handled control.
                MouseWheelEventArgs args2 = new MouseWheelEventArgs(delta, mousePosition);
                args2.Handled = true;
                if (BeforeScrolling != null)
                {
                    BeforeScrolling(sender, args2);

                    if (!args2.Handled)
                    {
                        // A veto still prevents the browser's default action, as the native path
                        // marks its event handled.
                        args.PreventDefault();
                        return;
                    }
                }

                args2.Handled = false;
                Moved(sender, args2);
                if (args2.Handled)
                {
                    // The browser's default action is prevented only when a control reported that
                    // it scrolled.
                    args.PreventDefault();
                }

            }
        }


        /// <summary>
        /// Units moved per notch in moveScrollViewer: delta 2 from offset 100 gives 100 - 2 * 20 =
        /// 60.
        /// </summary>
        public static int ScrollIncrement = 20;

        private static bool isHtmlMouseWheelEnabled = false;
        private static bool htmlEventSeen = false;


        public static event EventHandler<MouseWheelEventArgs> BeforeScrolling;

        //////////////////////////////////////////////////
        //
        // This code handles sending the mouse wheel events,
        // either generically to unhandled controls (the Moved
        // event), or specifically to controls (via the Ignore
        // DependencyProperty).
        //////////////////////////////////////////////////


        private static void MouseWheel_Moved(object sender, MouseWheelEventArgs e)
        {
            IEnumerable<UIElement> elements;

            // Every element under the pointer is visited in the order the hit test returns them.
            // The first one that marks the event handled ends the walk.
            elements = Visual.FindElementsInHostCoordinates<UIElement>(e.Position, null);
            List<UIElement> eList = elements.ToList();

            bool oldHandled;

            foreach (UIElement element in eList)
            {
                // IScrollable elements always qualify. ScrollViewer elements qualify only after
                // Enable has cleared _IScrollableOnly.
                if (!(element is IScrollable) && !(!_IScrollableOnly && element is ScrollViewer))
                {
                    continue; // Only scroll controls of thes typesd
                }

                if (GetIgnore(element))
                {
                    continue; // This control has explicitly opted out
                }

                if (BeforeScrolling != null)
                {
                    // Handled is set to true for the veto check and restored afterwards, so a veto
                    // never leaks into the flag that ends the walk.
                    oldHandled = e.Handled;
                    e.Handled = true;
                    BeforeScrolling(element, e);
                    if (!e.Handled)
                    {
                        e.Handled = oldHandled;
                        continue; // This control has cancelled the event
                    }
                    else
                    {
                        e.Handled = oldHandled;
                    }
                }

                if (element is IScrollable)
                {

                    moveIScrollable((IScrollable)element, e);
                }
                else
                {
                    moveScrollViewer((ScrollViewer)element, e);

                }
                // A ScrollViewer with nothing to scroll leaves Handled false, so the walk moves
                // on, for example to an outer scroller.
                if (e.Handled)
                {
                    return;
                }


            }



        }
        private static System.Windows.Point mousePosition;

        private static void TrackMousePosition(object sender, MouseEventArgs e)
        {
            mousePosition = e.GetPosition(Tools.GetRootVisual());
        }
        
        public static bool IsNativeMouseWheelEnabled { get; private set; }

        private static bool _IScrollableOnly = true;
        private static bool _eventsAttached = false;
        
        public static void Enable(UIElement rootControl)
        {
            EnableIScrollableOnly(rootControl);
            // Set after attaching and independent of it, so calling Enable after
            // EnableIScrollableOnly still widens scrolling to ScrollViewer.
            _IScrollableOnly = false;
        }
        public static void EnableIScrollableOnly(UIElement rootControl)
        {
            if (rootControl == null)
            {
                // Falls back to the root visual. If that is null too, _eventsAttached stays false,
                // so a later call can still attach.
                rootControl = Tools.GetRootVisual();
            }
            if (rootControl == null)
            {
                return;

            }

            // MouseMove and MouseWheel are attached only once, to the first root found. Later calls
            // with another root attach nothing.
            if (!_eventsAttached)
            {
                _eventsAttached = true;
                // Track mouse position for HTML events
                if (rootControl != null)
                {
                    rootControl.MouseMove += new MouseEventHandler(TrackMousePosition);
                    rootControl.MouseWheel += new MouseWheelEventHandler(OnMouseWheelEvent);

                }
            }

        }
        /// <summary>
        /// Vertical scrolling takes priority, and horizontal is used only when the content fits
        /// vertically but not horizontally. Overflow marks the event handled even with zero delta.
        /// Example: viewport 200, extent 500, offset 100, delta 1 scrolls to 80.
        /// </summary>
        public static void moveScrollViewer(ScrollViewer host, MouseWheelEventArgs e)
        {
            if (host != null)
            {
                if (host.ViewportHeight < host.ExtentHeight)
                {
                    e.Handled = true;
                    if (e.Delta != 0)
                    {
                        host.ScrollToVerticalOffset(
                            host.VerticalOffset - e.Delta * ScrollIncrement);
                    }
                }
                else if (host.ViewportWidth < host.ExtentWidth)
                {
                    e.Handled = true;
                    if (e.Delta != 0)
                    {
                        host.ScrollToHorizontalOffset(
                            host.HorizontalOffset - e.Delta * ScrollIncrement);
                    }
                }
            }
        }
        internal static void moveIScrollable(IScrollable host, MouseWheelEventArgs e)
        {
            if (host != null)
            {
                host.Scroll(e);
            }

        }
        public static void SetIgnore(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreProperty, value);
        }
        /// <summary>
        /// Returns false unless a bool was set directly on the object, which sidesteps the true
        /// default in the metadata.
        /// </summary>
        public static bool GetIgnore(DependencyObject obj)
        {
            bool value = false;
            if (obj.ReadLocalValue(IgnoreProperty) is bool)
            {
                value = (bool)obj.GetValue(IgnoreProperty);
            }
            return value;
        }
        private static void IgnorePropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Setting false is accepted on any object. Setting true throws unless the object is
            // IScrollable or a ScrollViewer.
            if (!(sender is IScrollable)
                && !(sender is System.Windows.Controls.ScrollViewer)
                && (bool)e.NewValue)
            {
                throw new ArgumentException
                ("DragDrop.Ignore attached dependency property " +
                "can only be set on IScrollable or ScrollViewer controls.");
            }

        }
        public static readonly DependencyProperty IgnoreProperty;
    }
}
