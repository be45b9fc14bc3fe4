/*
 * Wraps a Silverlight Popup inside a ContentControl so the popup can be declared and configured
 * like ordinary content. In Popup mode, the first OnApplyTemplate moves the control's content into
 * the inner Popup and puts the Popup in its place. From then on, the Popup's Opened and Closed
 * events are re-raised as this control's own. Its own Height, Width, offset, Visibility and IsOpen
 * dependency properties are copied to the inner Popup whenever they change. Mouse events from the
 * popup's child are relayed as this control's events, because the child lives in the Popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class CommonPopup : ContentControl, IDisposable
    {
        /// <summary>
        /// Keeps the original content between OnApplyTemplate and the dispatcher callback that
        /// hands it to the popup as Child.
        /// </summary>
        private object holder;

        internal enum PopupType
        {
            Popup,
            Adorner
        };

        /// <summary>
        /// Created in the constructor and used for the life of the control. All forwarding and
        /// event relaying target it.
        /// </summary>
        public Popup innerPopup;
  
        /// <summary>
        /// Set once by the first OnApplyTemplate in Popup mode. It prevents a second content swap
        /// and decides whether OnIsOpenPropertyChanged raises Opened and Closed itself.
        /// </summary>
        private bool _templateApplied = false;
        /// <summary>
        /// Set to Popup by the constructor. Every forwarding path checks for Popup, so in Adorner
        /// mode none of them touch innerPopup.
        /// </summary>
        internal PopupType mode;


        public CommonPopup()
            : base()
        {
            mode = PopupType.Popup;
            innerPopup = new Popup();
        }

        /// <summary>
        /// Detaches only the Opened and Closed handlers that OnApplyTemplate attached.
        /// </summary>
        public void Dispose()
        {

            if (mode == PopupType.Popup)
            {
                innerPopup.Opened -= innerPopup_Opened;
                innerPopup.Closed -= innerPopup_Closed;
            }
        }

        #region Opened event
        public event EventHandler Opened;
        internal virtual void OnOpened()
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            EventHandler handler = Opened;
            EventArgs e = new EventArgs();
            if (handler != null) handler(this, e);

        }
        #endregion


        #region Closed event
        public event EventHandler Closed;
        internal virtual void OnClosed()
        {
            EventHandler handler = Closed;
            EventArgs e = new EventArgs();
            if (handler != null) handler(this, e);

        }
        #endregion


        /// <summary>
        /// Attached in OnApplyTemplate, so popup open and close notifications only reach Opened and
        /// Closed after the template swap.
        /// </summary>
        private void innerPopup_Opened(object sender, EventArgs e)
        {
            OnOpened();
        }


        private void innerPopup_Closed(object sender, EventArgs e)
        {
            OnClosed();
        }

        public event MouseEventHandler MouseEnter;
        /// <summary>
        /// Calls the base first and then raises this class's own MouseEnter. That event hides the
        /// inherited one, so it is what a CommonPopup reference subscribes to.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {


            base.OnMouseEnter(e);

            if (MouseEnter != null) MouseEnter(this, e); 

        }


        public event MouseEventHandler MouseLeave;
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Raises MouseLeave only when there are subscribers and an event args object exists.
            if (MouseLeave != null && e != null) MouseLeave(this, e);


        }

        public event MouseEventHandler MouseMove;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (MouseMove != null) MouseMove(this, e);
        }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e);

        }

        public event MouseButtonEventHandler MouseLeftButtonUp;
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e);

        }



        /// <summary>
        /// The child is hosted in the Popup, so these relays pass its mouse input through the
        /// control's own On* overrides and on to subscribers.
        /// </summary>
        private void innerPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
        }

        private void innerPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonUp(e);
        }

        private void innerPopup_MouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void innerPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            OnMouseEnter(e);
        }

        private void innerPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            OnMouseLeave(e);
        }

        /// <summary>
        /// Copies every forwarded property onto the popup in one call, with IsOpen last so the
        /// popup opens with its offsets, size and visibility already applied.
        /// </summary>
        internal void setPropertiesOnPopup()
        {
            if (innerPopup != null)
            {
                innerPopup.HorizontalOffset = this.HorizontalOffset;
                innerPopup.VerticalOffset = this.VerticalOffset;

                // A zero or negative Height or Width is not copied, so the popup keeps its own
                // size in that case.
                if (this.Height > 0) innerPopup.Height = this.Height;

                if (this.Width > 0) innerPopup.Width = this.Width;

                innerPopup.Visibility = this.Visibility;




                innerPopup.IsOpen = this.IsOpen;
            }

        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!_templateApplied && mode == PopupType.Popup)
            {
                _templateApplied = true;


                // A Child assigned before the template wins over Content as the element to move
                // into the popup.
                if (_child != null) holder = _child;
                else holder = base.Content;


                // The swap runs later on the dispatcher, outside the template pass. The popup
                // replaces Content first, and the held content then becomes the popup's Child.
                Dispatcher.BeginInvoke(() =>
                {
                    base.Content = innerPopup;
                    // Content that is not a UIElement becomes a null Child, so the popup shows
                    // nothing.
                    Child = holder as UIElement;
                });
                // Attached right away rather than in the deferred callback, since _templateApplied
                // is already true and OnIsOpenPropertyChanged no longer raises these events
                // itself.
                innerPopup.Opened += innerPopup_Opened;
                innerPopup.Closed += innerPopup_Closed;
            }
        }


        private UIElement _child;
        /// <summary>
        /// Setting Child in Popup mode also sets the popup's child, hooks that child's mouse events
        /// to this control, and measures it. Outside Popup mode the value is only stored.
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

                if (mode == PopupType.Popup)
                {
                    innerPopup.Child = _child;

                    if (_child != null)
                    {

                        // Each assignment of a non-null child adds these subscriptions to that
                        // child.
                        innerPopup.Child.MouseMove += innerPopup_MouseMove;
                        innerPopup.Child.MouseLeftButtonDown += innerPopup_MouseLeftButtonDown;
                        innerPopup.Child.MouseLeftButtonUp += innerPopup_MouseLeftButtonUp;
                        innerPopup.Child.MouseEnter += innerPopup_MouseEnter;
                        innerPopup.Child.MouseLeave += innerPopup_MouseLeave;



                        try
                        {
                            // Measuring with unlimited space gives the child a DesiredSize before
                            // the popup lays it out. Any exception from measuring is caught and
                            // ignored.
                            innerPopup.Child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        }
                        catch (System.Exception ee)
                        {
                            ee.GetHashCode();
                        }
                    }
                }
            }
        }


        #region ForceAdorner


        public bool ForceAdorner
        {
            get
            {
                return (bool)GetValue(ForceAdornerProperty);
            }
            set
            {
                SetValue(ForceAdornerProperty, value);
            }
        }

        public static readonly DependencyProperty ForceAdornerProperty =
             DependencyProperty.Register("ForceAdorner", typeof(bool), typeof(CommonPopup),
             new PropertyMetadata(false,
                 new PropertyChangedCallback(OnForceAdornerPropertyChanged)));

        private static void OnForceAdornerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;
  
        }

        #endregion ForceAdorner

        #region Height


        /// <summary>
        /// Hides the inherited Height with its own dependency property. Through a CommonPopup
        /// reference, the value sizes the inner popup rather than this control. Width and
        /// Visibility below hide their inherited members the same way.
        /// </summary>
        public double Height
        {
            get
            {
                return (double)GetValue(HeightProperty);
            }
            set
            {
                SetValue(HeightProperty, value);
            }
        }

        public static readonly DependencyProperty HeightProperty =
             DependencyProperty.Register("Height", typeof(double), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnHeightPropertyChanged)));

        /// <summary>
        /// Like the other change callbacks in this class, this only forwards the new value when in
        /// Popup mode and the inner popup exists.
        /// </summary>
        private static void OnHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if(c.innerPopup != null) c.innerPopup.Height = c.Height;
                
            }
        }

        #endregion Height

        #region Width


        public double Width
        {
            get
            {
                return (double)GetValue(WidthProperty);
            }
            set
            {
                SetValue(WidthProperty, value);
            }
        }

        public static readonly DependencyProperty WidthProperty =
             DependencyProperty.Register("Width", typeof(double), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnWidthPropertyChanged)));

        private static void OnWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if (c.innerPopup != null) c.innerPopup.Width = c.Width;
            }
               

            
        }

        #endregion Width

        #region HorizontalOffset


        public double HorizontalOffset
        {
            get
            {
                return (double)GetValue(HorizontalOffsetProperty);
            }
            set
            {
                SetValue(HorizontalOffsetProperty, value);
            }
        }

        public static readonly DependencyProperty HorizontalOffsetProperty =
             DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnHorizontalOffsetPropertyChanged)));

        private static void OnHorizontalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if (c.innerPopup != null) c.innerPopup.HorizontalOffset = c.HorizontalOffset;
            }
        }

        #endregion HorizontalOffset

        #region IsOpen

        /// <summary>
        /// Pushes straight through to the inner popup's IsOpen whenever it changes, as the change
        /// callback shows.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }
            set
            {
                SetValue(IsOpenProperty, value);
            }
        }


        public static readonly DependencyProperty IsOpenProperty =
             DependencyProperty.Register("IsOpen", typeof(bool), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnIsOpenPropertyChanged)));

        private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if (c.innerPopup != null)
                {
                    // OnOpened and OnClosed are raised here until OnApplyTemplate attaches the
                    // popup's own Opened and Closed handlers, which raise them from then on.
                    c.innerPopup.IsOpen = c.IsOpen;

                    if (!c._templateApplied)
                    {
                    if (c.IsOpen)
                    {
                        c.OnOpened();
                    }
                    else
                    {
                        c.OnClosed();
                    }
                    }
                }
            }
 
        }

        #endregion IsOpen
        
        #region VerticalOffset


        public double VerticalOffset
        {
            get
            {
                return (double)GetValue(VerticalOffsetProperty);
            }
            set
            {
                SetValue(VerticalOffsetProperty, value);
            }
        }



        public static readonly DependencyProperty VerticalOffsetProperty =
             DependencyProperty.Register("VerticalOffset", typeof(double), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnVerticalOffsetPropertyChanged)));

        private static void OnVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if (c.innerPopup != null) c.innerPopup.VerticalOffset = c.VerticalOffset;
            }
        }

        #endregion VerticalOffset

        #region Visibility


        public Visibility Visibility
        {
            get
            {
                return (Visibility)GetValue(VisibilityProperty);
            }
            set
            {
                SetValue(VisibilityProperty, value);
            }
        }

        public static readonly DependencyProperty VisibilityProperty =
             DependencyProperty.Register("Visibility", typeof(Visibility), typeof(CommonPopup),
             new PropertyMetadata(new PropertyChangedCallback(OnVisibilityPropertyChanged)));




        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommonPopup c = d as CommonPopup;

            if (c == null) return;

            if (c.mode == PopupType.Popup)
            {
                if(c.innerPopup != null) c.innerPopup.Visibility = c.Visibility;
            }
        }

        #endregion Visibility


    }
}
