/*
 * Raises RootClick once per left-button press anywhere inside a chosen visual tree, through one
 * shared instance. startListening stores the tree root and starts a background thread whose only
 * work is to post SubscribeRootClick to the UI dispatcher. That walk hooks CatchRootClick onto the
 * MouseLeftButtonDown event of each UIElement it reaches and records the element in
 * _registeredListeners. Because the press event bubbles through nested hooked elements,
 * CatchRootClick lets only the first handler through until the repeat timer clears _repeatFlag.
 * stopListening posts UnSubscribeRootClick, which unhooks every recorded element and empties the
 * map.
 */
namespace ComponentArt.Silverlight.UI.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Threading;  //delayed running
    using System.ComponentModel;

    public class MouseRootClick : IDisposable
    {
        #region Events
        public delegate void RootClickEventHandler(object sender, RootClickEventArgs mce);
        public event RootClickEventHandler RootClick;

        #endregion Events

        #region Ctors

        static MouseRootClick()
        {
            // The only instance is built here; the constructor is private, so Instance is the way
            // to reach it.
            instance = new MouseRootClick();
        }

        //Class is singleton
        private MouseRootClick()
        {

            // Weak references keep this map from holding elements alive. Keys start from hash
            // codes, and each element is subscribed once.
            _registeredListeners = new Dictionary<int, WeakReference>();  // For controls which register for feedback
            // The thread is created unstarted. startListening starts it, and replaces it once it
            // has finished, because a finished Thread cannot be started again.
            th = new Thread(new ThreadStart(startListeningBW));

            //Define DispatcherTimer  data handlers etc
            repeatDelay = new System.Windows.Threading.DispatcherTimer();
            repeatDelay.Tick += new EventHandler(repeatDelay_Tick);
            repeatDelay.Interval = new TimeSpan(0, 0, 0, 0, 100);  //run every 100ms in a Silverlight event
            _repeatFlag = false;

        }

        private void repeatDelay_Tick(object sender, EventArgs e)
        {
            _repeatFlag = false;
        }

        #endregion Ctors

        #region Singleton structure
        private static readonly MouseRootClick instance;

        //Thread
        private System.Threading.Thread th;

        public static MouseRootClick Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion Singleton structure

        #region Properties

        private bool _isListening;
        public bool IsListening
        {
            get { return _isListening; }
        }

        private DependencyObject _usingRootVisual;

        private Dictionary<int, WeakReference> _registeredListeners;

        #endregion Properties

        #region Methods

        public void Dispose()
        {
            // Instance is this object, since no other can be created. Disposing only schedules the
            // unhooking, and the object stays usable afterwards.
            Instance.stopListening();
        }

        #region Consumer methods
        public bool startListening()
        {
            _usingRootVisual = Tools.GetRootVisual();

          // In a designer nothing is hooked and false is returned.
          if (DesignerProperties.GetIsInDesignMode(_usingRootVisual))
          {
                  return false;
             }

            // True means a subscription walk was scheduled; while an earlier thread is still
            // running, the call does nothing and returns false.
            if (th.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                th.IsBackground = true;
                th.Start();
                return true;
            }
            else if (th.ThreadState == System.Threading.ThreadState.Stopped)
            {
                th = new System.Threading.Thread(new ThreadStart(startListeningBW));
                th.IsBackground = true;
                th.Start();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Unlike the other overload, this one walks the given tree, throws on null and skips the
        /// designer check.
        /// </summary>
        public bool startListening(DependencyObject VisualTree )
        {
            if (VisualTree  == null)
            {
                throw new Exception("Argument cannot be null.");
            }

            _usingRootVisual = VisualTree;

            if (th.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                th.IsBackground = true;
                th.Start();
                return true;
            }
            else if (th.ThreadState == System.Threading.ThreadState.Stopped)
            {
                th = new System.Threading.Thread(new ThreadStart(startListeningBW));
                th.IsBackground = true;
                th.Start();
                return true;
            }
            return false;
        }
        #endregion Consumer methods

        #region Listeners
        private void startListeningBW()
        {
            // Both branches post the same walk. The first run also sets _isListening, which
            // happens on this thread before the walk itself has run on the UI thread.
            if (!_isListening)  // being added the first time
            {

                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    SubscribeRootClick(_usingRootVisual);
                });
                _isListening = true;
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(delegate
                                                    {
                                                        SubscribeRootClick(_usingRootVisual);
                                                    });
        }

        public void stopListening()
        {
            // UnSubscribeRootClick works from the recorded map and does not use this root, so
            // whatever tree was hooked is unhooked.
            _usingRootVisual = Tools.GetRootVisual();
            Deployment.Current.Dispatcher.BeginInvoke(delegate
                                                    {
                                                        stopListeningBW();
                                                    });
        }

        private void stopListeningBW()
        {
            UnSubscribeRootClick(_usingRootVisual);

            _isListening = false;
        }

        private void SubscribeRootClick(DependencyObject o)
        {
            if (o == null)
                return;

            UIElement uie = o as UIElement;

            // A non-UIElement ends the walk at this node, so none of its descendants are hooked.
            if (uie != null)
            {
                //Control reached a UIElement -> RootVisual or Content

                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {

                    // Keys are probed linearly from the hash code to handle collisions. The loop
                    // stops at the first unused key, and along the way it ends early if it meets
                    // this element, or remembers the first slot whose element was collected. For
                    // example, with hash 40, key 40 holding another live element, 41 a dead one
                    // and 42 unused, the element is stored at 41.
                    int key = uie.GetHashCode();
                    int freeKey = key;
                    bool freeFound = false;
                    bool registered = false;
                    WeakReference existing;
                    while (_registeredListeners.TryGetValue(key, out existing))
                    {
                        object target = existing.Target;
                        if (object.ReferenceEquals(target, uie))
                        {
                            registered = true;
                            break;
                        }
                        if (target == null && !freeFound)
                        {
                            freeKey = key;
                            freeFound = true;
                        }
                        key = unchecked(key + 1);
                    }
                    if (!registered)
                    {
                        uie.MouseLeftButtonDown +=
                            new MouseButtonEventHandler(CatchRootClick);
                        _registeredListeners[freeFound ? freeKey : key] = new WeakReference(uie);
                    }
                });
            }
            else
            {
                return;
            }

            int i;
            DependencyObject oi;

            // The registration above is only posted, so children are walked before their parent is
            // hooked. A null child stops the walk of its remaining siblings.
            for (i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                oi = VisualTreeHelper.GetChild(o, i);
                if (oi != null)
                {
                    SubscribeRootClick(oi);
                }
                else
                {
                    return;
                }
            }
        }

        private void UnSubscribeRootClick(DependencyObject o)
        {
            // unsubscribe for all items
            foreach (WeakReference wr in _registeredListeners.Values)
            {
                UIElement target = wr.Target as UIElement;
                if (target != null)
                {
                    target.MouseLeftButtonDown -=
                        new MouseButtonEventHandler(CatchRootClick);
                }
            }
            // Clearing the map lets a later startListening hook every element again instead of
            // finding them already registered.
            _registeredListeners.Clear();
        }

        private DispatcherTimer repeatDelay;   // avoid feedback repeats in DispatcherCallback threads running concurrently
        private bool _repeatFlag; // avoid feedback repeats in Threads running concurrently
        /// <summary>
        /// The event handler which generates the RootClick event when a click is detected
        /// on a subscribed UIElement.
        /// </summary>
        /// <param name="sender">Object that triggers this event.</param>
        /// <param name="e">Details of the event.</param>
        private void CatchRootClick(object sender, MouseButtonEventArgs e)
        {
            // A press on a nested element reaches each hooked ancestor in turn. Only the first
            // passes, and the flag stays set until the repeat timer's next tick, at most 100 ms
            // later.
            if (!_repeatFlag)
            {
                _repeatFlag = true;
                repeatDelay.Start();

                // The point is taken relative to the application's root visual, even when a
                // different tree was passed to startListening.
                OnRootClick(e.GetPosition(Application.Current.RootVisual));
            }
        }

        #endregion Listeners




        #region Dispatching
        public virtual void OnRootClick(Point clickPoint)
        {
            // Copying the delegate first means a handler removed after the null check cannot turn
            // the call into a null invocation.
            RootClickEventHandler rch = RootClick;

            RootClickEventArgs mce = new RootClickEventArgs(clickPoint);

            if (rch != null)
            {
                rch(this, mce);
            }
        }
        #endregion Dispatching
        #endregion Methods
    }
}
