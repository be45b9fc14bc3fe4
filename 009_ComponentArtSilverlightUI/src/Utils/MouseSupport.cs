using System;
using System.Windows.Threading;
namespace ComponentArt.Silverlight.UI.Utils
{
    public static class MouseSupport
    {
        #region Private Static Members
        /// <summary>
        /// Compared with ==, which on Object is by reference. One slot shared by all controls, so a
        /// click on another item replaces it.
        /// </summary>
        private static Object _currentObject =null;
        private static DispatcherTimer _timer;
        private static int _delay;
        #endregion


        #region Static Constructor
        static MouseSupport()
        {
            // Initialize the double click event
            DoubleClick += new EventHandler((d, e) => { return; });
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(_timer_Tick);
            // This must follow the timer's creation, because the Delay setter writes
            // _timer.Interval.
            Delay = 200;
        }
        #endregion
        
        #region Private Static Methods
        private static void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Once the window expires, a later click on the same item counts as a fresh first
            // click.
            _currentObject = null;
        }
        #endregion


        #region Public Static Members
        public static int Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
                _timer.Interval = TimeSpan.FromMilliseconds(_delay);
            }
        }
        public static bool RegisterClick(Object self)
        {
            // In case the parameter has illegal value
            if (self == null)
            {
                return false;
            }
            // If this is the second click on the same object
            if (_currentObject == self)
            {
                // Stop the timer and invoke the doubleclick event
                _timer.Stop();
                OnDoubleClick();
                // This reset must stay after OnDoubleClick, which passes _currentObject as the
                // sender. Clearing it also means a third quick click starts a new pair instead of
                // firing again.
                _currentObject = null;
                return true;
            }
            // We hit a click and there is no doubleclick for now
            _currentObject = self;
            // If an older _timer was running OR not, we need to make sure it is running
            // So stopping it and again starting works
            _timer.Stop();
            // Restarting measures the window from this click, so the earlier item's pending window
            // does not end it early.
            _timer.Start();
            return false;
        }
        #endregion

        #region DoubleClick  Event
        public static event EventHandler DoubleClick;
        private static void OnDoubleClick()
        {
            if (DoubleClick != null)
            {
                DoubleClick(_currentObject, new EventArgs());
            }
        }
        #endregion
    }
}
