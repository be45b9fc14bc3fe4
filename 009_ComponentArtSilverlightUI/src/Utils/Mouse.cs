namespace ComponentArt.Silverlight.UI.Utils
{
	using System;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
	using System.Windows;
    using ComponentArt.Silverlight.UI.Utils;

	/// <summary>
	/// Tracks a single pending click shared by all elements. A second click on the same element, at
	/// nearly the same point and within DoubleClickDelay, raises DoubleClick.
	/// </summary>
	public static class Mouse
	{
		#region Members

		/// <summary>
		/// Identifies the <see cref="P:Mouse.DoubleClickEnabled"/> attached property.
		/// </summary>
		public static readonly DependencyProperty DoubleClickEnabledProperty;

		#endregion

		#region Constructors

		/// <summary>
		/// Static constructor.
		/// </summary>
		static Mouse()
        {
            _currentObject = null;
            // The default metadata is true, but GetDoubleClickEnabled reports only local values,
            // so an element without a local value reads as null.
            DoubleClickEnabledProperty = DependencyProperty.RegisterAttached("DoubleClickEnabled", typeof(bool), typeof(Mouse), new PropertyMetadata(true));
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(_timer_Tick);
            // This goes through the setter so the timer interval is applied. It must come after
            // the timer is created, or the setter would dereference a null _timer.
            DoubleClickDelay = 350;
            // No first click can match this position, because RegisterClick also requires
            // _currentObject, which is null here.
            _currentPosition = new Point(-1, -1);
		}

		#endregion

		#region Private Members
        private static UIElement _currentObject;
        private static int _delay;
        private static DispatcherTimer _timer;
        private static Point _currentPosition;

		private static void _timer_Tick(object sender, EventArgs e)
		{
			// The delay ran out without a second click, so the next click starts a new pair.
			_timer.Stop();
			_currentObject = null;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the delay (in miliseconds) used when detecting double clicks.
		/// </summary>
		/// <remarks>Do not set this property within <see cref="E:Mouse.DoubleClick"/> even handler;
		/// double clicks might not be registered due to troubles with internall timer usage.
		/// </remarks>
		public static int DoubleClickDelay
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

		#endregion

		#region Methods

		/// <summary>
		/// Registers a mouse click on a <see cref="T:UIElement"/> and returns true if the click actually performed
		/// a double click action.
		/// </summary>
		/// <param name="self">The registering <see cref="T:UIElement"/></param>
		/// <param name="mousePosition">Position of the mouse when the click was performed.</param>
		/// <returns>A <see cref="T:Boolean"/> value indicating whether the click performed a `DoubleClick` action or not.</returns>
		public static bool RegisterClick(UIElement self, Point mousePosition)
		{
			if (self == null)
			{
				return false;
			}

			// Both axes must differ by less than 1 unit. For example, (10,10) then (10.5,10.9) is
			// a double click, but (10,10) then (11,10) starts a new pair.
			if (_currentObject == self &&
				  Math.Abs(mousePosition.X - _currentPosition.X) < 1 &&
				  Math.Abs(mousePosition.Y - _currentPosition.Y) < 1)
			{
				_timer.Stop();
				fireDoubleClick(_currentObject, _currentPosition);
				// Cleared so that a third quick click starts a new pair instead of raising a
				// second double click.
				_currentObject = null;

				return true;
			}

			_currentObject = self;
			_currentPosition = new Point(mousePosition.X, mousePosition.Y);
			// Stopping before starting restarts the full delay from this click.
			_timer.Stop();
			_timer.Start();

			return false;
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a double click is performed on a registered element.
		/// </summary>
		public static event EventHandler<DoubleClickEventArgs> DoubleClick;

		/// <summary>
		/// Fires the <see cref="E:Mouse.DoubleClick"/> event.
		/// </summary>
		/// <param name="sender">The double-clicked <see cref="T:UIElement"/>.</param>
		/// <param name="mousePosition">The mouse cursor position at the time of the double-click.</param>
		private static void fireDoubleClick(UIElement sender, Point mousePosition)
		{
			if (DoubleClick != null)
			{
				DoubleClick(sender, new DoubleClickEventArgs(mousePosition));
			}
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Contains information about the mouse cursor position for the purpose of the <see cref="E:Mouse.DoubleClick"/> event.
		/// </summary>
		public class DoubleClickEventArgs : EventArgs
		{
			#region Properties

			/// <summary>
			/// Gets the position of the mouse cursor at the time double click was detected.
			/// </summary>
			public Point Position { get; private set; }

			#endregion

			#region Constructors

			/// <summary>
			/// Constructs a new instance of <see cref="T:DoubleClickEventArgs"/> class.
			/// </summary>
			/// <param name="mousePosition">The position of the mouse cursor to initialize the <see cref="P:DoubleClickEventArgs.Position"/> property with.</param>
			public DoubleClickEventArgs(Point mousePosition)
				: base()
			{
				Position = new Point(mousePosition.X, mousePosition.Y);
			}

			#endregion
		}

		#endregion

        #region Properties

        /// <summary>
        /// Only UIElements are accepted. Null clears the local value and detaches the listener, the
        /// same as false except that no local value remains.
        /// </summary>
        public static void SetDoubleClickEnabled(DependencyObject obj, bool? newValue)
        {
            if (!(obj is System.Windows.UIElement))
            {
                throw new ArgumentException("Mouse.DoubleCLickEnabled can be attached to UIElements only.");
            }
            if (newValue == null)
            {
                obj.ClearValue(Mouse.DoubleClickEnabledProperty);
                Mouse.removeDoubleClickListener(obj as UIElement);
                return;
            }
            obj.SetValue(Mouse.DoubleClickEnabledProperty, newValue.Value);
            if (newValue.Value)
            {
                Mouse.addDoubleClickListener(obj as UIElement);
            }
            else
            {
                Mouse.removeDoubleClickListener(obj as UIElement);
            }
        }

        public static bool? GetDoubleClickEnabled(DependencyObject obj)
        {
            if (obj.ReadLocalValue(Mouse.DoubleClickEnabledProperty) is bool)
            {
                return new bool?((bool)obj.ReadLocalValue(Mouse.DoubleClickEnabledProperty));
            }
            return null;
        }

        #endregion

        #region Private members

        private static void removeDoubleClickListener(UIElement el)
        {
            if (el != null)
            {
                el.MouseLeftButtonUp -= new MouseButtonEventHandler(Mouse.mouseUpListener);
            }
        }

        private static void addDoubleClickListener(UIElement el)
        {
            if (el != null)
            {
                // Removing first keeps at most one handler attached, however often this is called.
                el.MouseLeftButtonUp -= new MouseButtonEventHandler(Mouse.mouseUpListener);
                el.MouseLeftButtonUp += new MouseButtonEventHandler(Mouse.mouseUpListener);
            }
        }

        private static void mouseUpListener(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                // The listener is attached to MouseLeftButtonUp. Positions are taken relative to
                // the root visual, so clicks on different elements are compared in one coordinate
                // space.
                Mouse.RegisterClick(sender as UIElement, e.GetPosition(Tools.GetRootVisual()));
            }
        }
        #endregion
    }

}
