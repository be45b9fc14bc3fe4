/*
 * Shows a value, with an optional index, inside a WPF Popup that is positioned relative to this
 * control, then moved and faded by storyboards. Callers pass a target element, a mouse event or a
 * point. Each one is turned into a point relative to this control, stored as the last point, and
 * animated to once the popup grid's size is known. The grid's SizeChanged handler runs the show
 * again when that size first arrives or changes. Hiding starts a fade after HideDelay, and a
 * thread-pool timer later sends the final collapse back to the dispatcher. The Popup and PopupGrid
 * template parts must exist before anything can show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;
namespace ComponentArt.Win.DataVisualization.Common
{
    ///<summary>
    ///Represents a mouseover popup that shows a tile value in a detached element.
    ///</summary>
    public partial class DashboardPopup : Control, IControl, IDisposable, IThemable
    {
        /// <summary>
        /// True while the mouse is over the popup grid, kept up to date by the grid's MouseEnter
        /// and MouseLeave handlers. HideCallback reads it from the timer thread.
        /// </summary>
        private bool _isMouseOver;
        /// <summary>
        /// Set by HideCallback when a hide was put off because the mouse was over the popup. The
        /// next MouseLeave clears it and calls Hide again, which restarts the delay and the fade.
        /// </summary>
        private bool _hideOnMouseLeave;
        private Popup _containerPopup;
        private Grid _containerGrid;
        private ContentControl _valueContentControl;
        /// <summary>
        /// Last measured size of the popup grid. It stays empty until the first SizeChanged. Show
        /// will not animate while either dimension is zero, because AnimateTo needs this size to
        /// align the popup around the point.
        /// </summary>
        private Size _contentSize = new Size();
        private AlignmentX _alignmentX = AlignmentX.Center;
        /// <summary>
        /// Left at the enum default, which for AlignmentY is Top, so by default the popup sits
        /// above the point. AlignmentX instead starts at Center.
        /// </summary>
        private AlignmentY _alignmentY;
        /// <summary>
        /// Records that OnApplyTemplate has run, so Show does not apply the template again.
        /// </summary>
        private bool bTemplateApplied;
        private int _hideDelay = 500;
        private int _hideDuration = 300;
        private int _showDelay = 400;
        private int _showDuration = 300;
        private bool _showChrome = true;
        private Thickness? _originalPointerMargin = null;
        /// <summary>
        /// Created on the first Hide and reused after that through Change. Show and HideNow disarm
        /// it by setting both due time and period to Infinite.
        /// </summary>
        private System.Threading.Timer _hideTimer;
        /// <summary>
        /// Point, in this control's coordinates, of the most recent Show. The size-changed handler
        /// shows again at this point, and Hide fades out toward it, or toward (0,0) when there is
        /// none.
        /// </summary>
        private Point? _lastPoint = null;
        private bool _showLastPointOnSizeChanged;
        ///<summary>
        ///Initializes a new DashboardPopup instance.
        ///</summary>
        public DashboardPopup()
        {
            DefaultStyleKey = typeof(DashboardPopup);
            // The theme is updated once, on first load.
            Loaded += new RoutedEventHandler(DashboardPopup_Loaded);
        }

        void DashboardPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so a later reload does not run the theme update again.
            // Unlike DashboardTile, theme changes made before load still update at once through
            // OnThemePropertyChanged.
            Loaded -= new RoutedEventHandler(DashboardPopup_Loaded);
            Theming.UpdateTheme(this);
        }

        #region "Properties"



        ///<summary>
        ///Gets or sets the horizontal alignment of the popup relative to the target element.
        ///</summary>
        public AlignmentX AlignmentX
        {
            get
            {
                return _alignmentX;
            }

            set
            {
                _alignmentX = value;
            }
        }

        ///<summary>
        ///Gets or sets the vertical alignment of the popup relative to the target element.
        ///</summary>
        public AlignmentY AlignmentY
        {
            get
            {
                return _alignmentY;
            }

            set
            {
                _alignmentY = value;
            }
        }

        ///<summary>
        ///Gets or sets if the window is forbidden from hiding until the mouse leaves the popup.
        ///</summary>
        public bool DeferHideUntilMouseLeave { get; set; }

        ///<summary>
        ///Gets or sets the number of milliseconds before the popup starts its hide animation.
        ///</summary>      
        public int HideDelay
        {
            get
            {
                return _hideDelay;
            }

            set
            {
                _hideDelay = value;
            }
        }

        ///<summary>
        ///Gets or sets the duration in milliseconds to run the hide animation.
        ///</summary>      
        public int HideDuration
        {
            get
            {
                return _hideDuration;
            }

            set
            {
                _hideDuration = value;
            }
        }

        ///<summary>
        ///Gets or sets the number of milliseconds before the popup starts its show animation.
        ///</summary>
        public int ShowDelay
        {
            get
            {
                return _showDelay;
            }

            set
            {
                _showDelay = value;
            }
        }

        ///<summary>
        ///Gets or sets the duration in milliseconds to run the show animation.
        ///</summary>
        public int ShowDuration
        {
            get
            {
                return _showDuration;
            }

            set
            {
                _showDuration = value;
            }
        }

        ///<summary>
        ///Gets or sets whether the visual chrome is shown around the popup window containing the Value.
        ///</summary>
        public bool ShowChrome
        {
            get
            {
                return _showChrome;
            }

            set
            {
                _showChrome = value;
            }
        }

        ///<summary>
        ///Gets or sets the name of the target element associated with this popup instance.
        ///</summary>
        public string TargetElementName { get; set; }

        // Using a DependencyProperty as the backing store for Index.  This enables animation, styling, binding, etc...
        ///<summary>
        ///Identifies the Index property.
        ///</summary>
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.Register(
                "Index",
                typeof(object),
                typeof(DashboardPopup),
                null);

        ///<summary>
        ///Identifies the IndexTemplate property.
        ///</summary>
        public static readonly DependencyProperty IndexTemplateProperty =
            DependencyProperty.Register(
                "IndexTemplate",
                typeof(DataTemplate),
                typeof(DashboardPopup),
                null);

        ///<summary>
        ///Gets or sets the content displayed above the popup value as its index.
        ///</summary>
        public object Index
        {
            get { return GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
        }

        ///<summary>
        ///Gets or sets the DataTemplate used to display the Index property of the popup.
        ///</summary>
        public DataTemplate IndexTemplate
        {
            get { return GetValue(IndexTemplateProperty) as DataTemplate; }
            set { SetValue(IndexTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PointerMargin.  This enables animation, styling, binding, etc...
        ///<summary>
        ///Identifies the PointerMargin property.
        ///</summary>
        public static readonly DependencyProperty PointerMarginProperty =
            DependencyProperty.Register(
                "PointerMargin",
                typeof(Thickness),
                typeof(DashboardPopup),
                new PropertyMetadata(new Thickness(0)));

        ///<summary>
        ///Gets or sets the popup pointer's margin.
        ///</summary>
        public Thickness PointerMargin
        {
            get { return (Thickness) GetValue(PointerMarginProperty); }
            set { SetValue(PointerMarginProperty, value); }
        }

        ///<summary>
        ///Identifies the PointerVisibility property.
        ///</summary>
        public static readonly DependencyProperty PointerVisibilityProperty =
            DependencyProperty.Register(
                "PointerVisibility",
                typeof(Visibility),
                typeof(DashboardPopup),
                new PropertyMetadata(Visibility.Visible));
        ///<summary>
        ///Gets or sets if the popup pointer is visible.
        ///</summary>
        public Visibility PointerVisibility
        {
            get { return (Visibility) GetValue(PointerVisibilityProperty); }
            set { SetValue(PointerVisibilityProperty, value); }
        }

        #endregion
        #region "Dependency Properties"

        ///<summary>
        ///Identifies the Value property.
        ///</summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(DashboardPopup),
                new PropertyMetadata(null, OnValueChanged));

        ///<summary>
        ///Gets or sets the value shown in the popup.
        ///</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPopup popup = (DashboardPopup)o;
            // Each new Value goes straight into the ValueContent part when it is a bare element
            // with no template.
            popup.UpdateContent();
        }

        ///<summary>
        ///Identifies the ValueTemplate property.
        ///</summary>
        public static readonly DependencyProperty ValueTemplateProperty =
            DependencyProperty.Register(
                "ValueTemplate",
                typeof(DataTemplate),
                typeof(DashboardPopup),
                null);

        ///<summary>
        ///Gets or sets the DataTemplate used to display the Value property of the popup.
        ///</summary>
        public DataTemplate ValueTemplate
        {
            get { return GetValue(ValueTemplateProperty) as DataTemplate; }
            set { SetValue(ValueTemplateProperty, value); }
        }

        #endregion
        #region "Framework"
        ///<summary>
        ///Called when the object's template has been applied and child elements are available.
        ///</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When the template is applied again, the old popup is closed and its grid emptied
            // first. This releases the Value and Index elements, which can then be parented under
            // the new template.
            if (_containerPopup != null) _containerPopup.IsOpen = false;

            if (_containerGrid != null)
            {
                _containerGrid.Children.Clear();
                _containerGrid.SizeChanged -= new SizeChangedEventHandler(_containerGrid_SizeChanged);
                (Value as FrameworkElement).DetachFromVisualTree();
                (Index as FrameworkElement).DetachFromVisualTree();
            }

            _containerPopup = GetTemplateChild("Popup") as Popup;
            _containerGrid = GetTemplateChild("PopupGrid") as Grid;
            _valueContentControl = GetTemplateChild("ValueContent") as ContentControl;

            // Both parts are required. Without them there is nothing to open or to measure, so
            // applying the template fails outright.
            if (_containerPopup == null || _containerGrid == null) throw new Exception("Missing core template elements!");

            // Relative placement against this control makes HorizontalOffset and VerticalOffset
            // measure from this control's top-left corner. That is the same space as
            // GetPosition(this) and TransformToVisual(this), which Show uses.
            _containerPopup.Placement = PlacementMode.Relative;
            _containerPopup.PlacementTarget = this;
            // The popup must allow transparency, or fading the grid's opacity would not show
            // through.
            _containerPopup.AllowsTransparency = true;

            // SizeChanged supplies _contentSize, which the first animation waits for. The mouse
            // handlers feed the mouse-leave deferral of hiding.
            _containerGrid.SizeChanged += new SizeChangedEventHandler(_containerGrid_SizeChanged);
            _containerGrid.MouseEnter += new MouseEventHandler(_containerGrid_MouseEnter);
            _containerGrid.MouseLeave += new MouseEventHandler(_containerGrid_MouseLeave);
            bTemplateApplied = true;

            // Without chrome, the grid's background and effects, and this control's, are removed.
            // The grid's children are replaced by one ContentControl that shows Value through
            // ValueTemplate, dropping any other template content.
            if (!ShowChrome)
            {
                _containerGrid.Background = null;
                _containerGrid.Effect = null;
                this.Effect = null;
                this.Background = null;
                (Value as FrameworkElement).DetachFromVisualTree();
                _containerGrid.Children.Clear();
                _containerGrid.Children.Add(new ContentControl { Content = Value, ContentTemplate = ValueTemplate });
            }

            UpdateContent();

            // Only the pointer on the side facing the anchor point is shown. For example, Center
            // with Bottom puts the popup below the point, so TopPointer is visible. Left or Right
            // shows the side pointer whatever AlignmentY is. All pointers are also hidden when
            // PointerVisibility is not Visible.
            SetPointerVisibility("TopPointer", AlignmentX == AlignmentX.Center && AlignmentY == AlignmentY.Bottom);
            SetPointerVisibility("BottomPointer", AlignmentX == AlignmentX.Center && AlignmentY == AlignmentY.Top);
            SetPointerVisibility("RightPointer", AlignmentX == AlignmentX.Left);
            SetPointerVisibility("LeftPointer", AlignmentX == AlignmentX.Right);

            // The popup may open here, but at zero opacity, so nothing appears until a Show
            // animation fades it in. Hit testing is turned off on the Popup itself.
            if (_containerGrid != null) _containerGrid.Opacity = 0;
            if (_containerPopup != null)
            {
                _containerPopup.IsHitTestVisible = false;
                _containerPopup.IsOpen = (Visibility == Visibility.Visible);
            }
        }

        void _containerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            // Finishes a hide that HideCallback put off while the pointer was over the popup.
            if(_hideOnMouseLeave)
            {
                _hideOnMouseLeave=false;
                Hide();
            }
        }

        void _containerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
        }

        void _containerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size sizeValue = e.NewSize;
            // Moves smaller than one pixel in both dimensions are ignored, so layout rounding does
            // not restart the show animation. For example, 120x40 to 120.4x40 is ignored, while
            // 120x40 to 122x40 updates the size and runs Show at the last point with the new size.
            if (!sizeValue.IsEmpty)
            {
                if (Math.Abs(_contentSize.Width - e.NewSize.Width) >= 1 || Math.Abs(_contentSize.Height - e.NewSize.Height) >= 1)
                {
                    _contentSize = e.NewSize;
                    if(_lastPoint.HasValue)Show(_lastPoint.Value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Only a FrameworkElement value with no ValueTemplate is pushed into the ValueContent
        /// part. It is detached from its current parent first, because an element can have only one
        /// visual parent. Other values are left to the template.
        /// </summary>
        private void UpdateContent()
        {
            if (this.Value is FrameworkElement && this.ValueTemplate == null)
            {
                FrameworkElement elem = Value as FrameworkElement;
                elem.DetachFromVisualTree();
                if (_valueContentControl != null) _valueContentControl.Content = elem;
            }
        }

        /// <summary>
        /// Builds one storyboard, starting after delay, that fades the grid to the target opacity.
        /// For a show (opacity 1) it also slides the popup's offsets so the content lines up around
        /// p. For example, with Center and Top, width 120, height 40 and p = (200, 100), the popup
        /// goes to (140, 60). Any opacity other than 1 is treated as a fade to 0.
        /// </summary>
        private void AnimateTo(Point p, double opacity, int duration, int delay)
        {            
            bool animateIn = opacity == 1;
            TimeSpan actualDuration = TimeSpan.FromMilliseconds(duration);
            TimeSpan startTime = TimeSpan.FromMilliseconds(delay);
            // The storyboard lasts as long as the delay plus the animation, so every child can
            // finish.
            Storyboard sb = new Storyboard { Duration = startTime + actualDuration };

            if (animateIn)
            {
                Point adjustedPoint = new Point();
                if (AlignmentX == AlignmentX.Left)
                    adjustedPoint.X = Math.Round(p.X - _contentSize.Width);
                else if (AlignmentX == AlignmentX.Right)
                    adjustedPoint.X = Math.Round(p.X);
                else
                    adjustedPoint.X = Math.Round(p.X - (_contentSize.Width / 2));

                if (AlignmentY == AlignmentY.Top)
                    adjustedPoint.Y = Math.Round(p.Y - _contentSize.Height);
                else if (AlignmentY == AlignmentY.Bottom)
                    adjustedPoint.Y = Math.Round(p.Y);
                else
                    adjustedPoint.Y = Math.Round(p.Y - (_contentSize.Height / 2));

                // PointerMargin moves the popup away from the point: Left and Top push it left and
                // up, Right and Bottom push it right and down. This makes room for the pointer
                // shape.
                adjustedPoint.X -= PointerMargin.Left;
                adjustedPoint.X += PointerMargin.Right;
                adjustedPoint.Y -= PointerMargin.Top;
                adjustedPoint.Y += PointerMargin.Bottom;

                // A fully transparent grid means the popup is not visible yet. The duration is set
                // to zero so it jumps to the new point instead of sliding in from its old offset.
                // The opacity animation below uses the same actualDuration.
                bool animateContainer = _containerGrid.Opacity > 0;
                if(!animateContainer)
                {
                    animateContainer=true;
                    actualDuration = TimeSpan.Zero;
                }

                if (animateContainer)
                {
                    // The animation starts from the popup's current offsets, so a visible popup
                    // glides from where it is to the new point.
                    Point originalOffset = new Point(_containerPopup.HorizontalOffset, _containerPopup.VerticalOffset);
                    DoubleAnimation da1 = new DoubleAnimation
                    {
                        From = originalOffset.X,
                        To = adjustedPoint.X,
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
                        Duration = actualDuration,
                        BeginTime = startTime
                    };
                    Storyboard.SetTarget(da1, _containerPopup);
                    Storyboard.SetTargetProperty(da1, new PropertyPath(Popup.HorizontalOffsetProperty));
                    sb.Children.Add(da1);

                    DoubleAnimation da2 = new DoubleAnimation
                    {
                        From = originalOffset.Y,
                        To = adjustedPoint.Y,
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
                        Duration = actualDuration,
                        BeginTime = startTime
                    };
                    Storyboard.SetTarget(da2, _containerPopup);
                    Storyboard.SetTargetProperty(da2, new PropertyPath(Popup.VerticalOffsetProperty));
                    sb.Children.Add(da2);
                }
                else
                {
                    _containerPopup.VerticalOffset = adjustedPoint.Y;
                    _containerPopup.HorizontalOffset = adjustedPoint.X;
                }

            }

            DoubleAnimation da3 = new DoubleAnimation
            {
                Duration = actualDuration,
                BeginTime = startTime,
                From = _containerGrid.Opacity
            };
            if (opacity == 1)
                da3.To = 1;
            else
                da3.To = 0;
            Storyboard.SetTarget(da3, _containerGrid);
            Storyboard.SetTargetProperty(da3, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(da3);

            // Each storyboard is kept in Resources under a unique GUID-based key. Resources are
            // cleared only in HideNow, and in Show when the popup was closed.
            if (sb.Children.Count > 0)
            {
                string animationKey = "Animation_" + Guid.NewGuid().ToString().Replace("-", "_");
                Resources.Add(animationKey, sb);
                sb.Begin();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the hide timer fires, HideDelay plus HideDuration
        /// after Hide. With the defaults that is 500 + 300 = 800 ms. The fade itself was already
        /// started by Hide; this callback only decides whether to collapse now.
        /// </summary>
        private void HideCallback(object state)
        {
            // When deferral is on and the mouse is over the popup, the collapse waits. The
            // MouseLeave handler then calls Hide again.
            if (_isMouseOver && DeferHideUntilMouseLeave)
            {
                _hideOnMouseLeave = true;
                return;
            }
            // HideNow changes UI state, so it is sent to the control's dispatcher instead of
            // running on the timer thread.
            this.Dispatcher.BeginInvoke(new Action(() => HideNow()));
        }

        ///<summary>
        ///Hides the popup after the hide delay, running the hide animation.
        ///</summary>
        public void Hide()
        {
            // A collapsed popup is already hidden, so no fade or timer is started.
            if (Visibility == Visibility.Collapsed) return;

            // The fade starts HideDelay from now and lasts HideDuration. The timer below is set to
            // fire right after it ends.
            if (_containerGrid != null) AnimateTo(_lastPoint ?? new Point(), 0, HideDuration, HideDelay);

            if (_hideTimer == null)
                _hideTimer = new System.Threading.Timer(new System.Threading.TimerCallback(HideCallback), null, HideDelay + HideDuration, System.Threading.Timeout.Infinite);
            else
                _hideTimer.Change(HideDelay + HideDuration, System.Threading.Timeout.Infinite);
        }
        ///<summary>
        ///Hides the popup immediately.
        ///</summary>
        public void HideNow()
        {
            // Disarms any pending hide, closes the popup, and resets opacity and visibility. It
            // also drops all stored storyboards, so the next Show starts from a closed,
            // transparent popup.
            if(_hideTimer != null) _hideTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            if (_containerPopup != null) _containerPopup.IsOpen = false;
            if (_containerGrid != null) _containerGrid.Opacity = 0;

            Visibility = Visibility.Collapsed;
            Resources.Clear();
        }

        /// <summary>
        /// Sets the visibility of up to four template parts per pointer: the base name and the same
        /// name ending in 0, 1 or 2. Parts the template lacks are skipped.
        /// </summary>
        private void SetPointerVisibility(string elementName, bool condition)
        {
            string[] suffixes = { "", "0", "1", "2" };
            foreach (string suffix in suffixes)
            {
                FrameworkElement el = GetTemplateChild(elementName + suffix) as FrameworkElement;
                if(el != null) el.Visibility = PointerVisibility == Visibility.Visible && condition ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cancels any pending hide before showing. If the popup was closed, it is reopened fully
        /// transparent and the old storyboards are cleared.
        /// </summary>
        private void Show(Point p)
        {
            if(_hideTimer != null) _hideTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            if (!bTemplateApplied)
            {
                ApplyTemplate();
                bTemplateApplied = true;
            }

            if (_containerPopup == null || _containerGrid == null) return;

            if (!_containerPopup.IsOpen)
            {
                Resources.Clear();
                _containerPopup.IsOpen = true;
                _containerGrid.Opacity = 0;
            }
            Visibility = Visibility.Visible;
            _lastPoint = p;
            // The point is stored even when the grid has not been measured. The first SizeChanged
            // then calls this method again with that point and a known size.
            if (_contentSize.Height == 0 || _contentSize.Width == 0) return;
            // The animation is queued on the dispatcher so it runs after the pass that opened the
            // popup. There is no delay when the popup is already visible and only moving. From a
            // hidden state it waits ShowDelay.
            this.Dispatcher.BeginInvoke(new Action(() =>
                AnimateTo(p, 1, ShowDuration, (_containerGrid.Opacity > 0 ? 0 : ShowDelay))));
        }

        ///<summary>
        ///Shows the popup near the specified FrameworkElement target element.
        ///</summary>
        ///<param name="targetElement">The element to anchor the popup's location around.</param>
        ///<param name="relativePoint">A point relative to the target element at which the popup should show; the element's center when null.</param>
        public void Show(FrameworkElement targetElement,Point? relativePoint)
        {
            // A null target is ignored. The default point is the element's centre: a 100x50
            // element shows at its (50, 25), mapped into this control's space.
            if (targetElement != null)
            {
                try
                {
                    GeneralTransform transform = targetElement.TransformToVisual(this);
                    Point screenPoint = relativePoint.HasValue?transform.Transform(relativePoint.Value): transform.Transform(new Point(targetElement.ActualWidth / 2, targetElement.ActualHeight / 2));
                    Show(screenPoint);
                }
                catch
                {
                    // TransformToVisual throws when the two elements share no visual ancestor. In
                    // that case the popup is hidden instead of shown at a wrong place.
                    Hide();
                }
            }
        }
        ///<summary>
        ///Shows the popup near the specified FrameworkElement target element.
        ///</summary>
        ///<param name="targetElement">The element to anchor the popup's location around.</param>
        public void Show(FrameworkElement targetElement)
        {
            Show(targetElement, null);

        }
        ///<summary>
        ///Shows the popup at the current mouse position.
        ///</summary>
        public void Show(MouseEventArgs mouseEvent)
        {
            // The mouse position is taken relative to this control, which matches the popup's
            // relative placement.
            Show(mouseEvent.GetPosition(this));
        }
        #region "IThemable"

        ///<summary>
        ///Gets or sets the arbitrary theme to use when resolving templates. A free-form string value in which arbitrary themes can be stored. Recognized theme names will also apply a built-in 
        ///template-based appearance in controls with support for such themes. Also, if there's a dependency property with a name of this control name immediately followed by a nine-digit theme code, 
        ///this control's theme will default to the value of the dependency property. For example, for the Aero theme and version, a control named Control will use the Control001002 property value as its theme,
        ///where Control001002 is a dependency property containing a string of 'Control' plus '001002'. If this naming convention is followed by theme developers, future  control improvements can made without 
        ///requiring code changes to selected individual controls, since they will automatically pick up on new theming dependency properties.
        ///</summary>
        public string Theme
        {
            get { return GetValue(ThemeProperty) as string; }
            set { SetValue(ThemeProperty, value); }
        }

        ///<summary>
        ///Identifies the Theme property.
        ///</summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(DashboardPopup), new PropertyMetadata(null, OnThemePropertyChanged));

        ///<summary>
        ///Gets the effective theme being used to resolve templates. This comes from this or a parent control's Theme property. If the Theme property is unset, 
        ///this property's value will derive from the nearest parent control that has some Theme selected, or for a specific theme variant if applicable.
        ///</summary>
        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        ///<summary>
        ///Identifies the EffectiveTheme property.
        ///</summary>
        public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(DashboardPopup), new PropertyMetadata(null, OnEffectiveThemeChanged));

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPopup c = (DashboardPopup)o;
            c.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        ///<summary>
        ///Gets or sets the ThemeVariant to use for the control. A variant specifies opaque or translucent versions of controls (such as translucent Aero); 
        ///as well as specific resolution-dependent versions of theme templates (such as a scaled-down version of Aero for low-resolution monitors, 
        ///designed to be easier to see and to keep the window size within reasonable bounds). Some theme engines may not use this property at all, while others my use a 
        ///compound string in place of this property; and others may still implement themeing using multiple ThemeEngineSettings instances.
        ///<remarks>For example, for the Aero theme and version, a control named Control will use the Control001002 property value as its 
        ///theme variant, where Control001002 is a dependency property containing a ThemeVariant. If this naming convention is followed by theme 
        ///developers, future theme variants can made without requiring code changes to selected individual controls, 
        ///since they will automatically pick up on new theming dependency properties.</remarks>
        ///</summary>
        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        ///<summary>
        ///Identifies the ThemeVariant property.
        ///</summary>
        public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(DashboardPopup), new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        ///<summary>
        ///Gets theeffective theme variant being used to select a template variant for the control. (such as opaque vs. translucent Aero, 
        ///or low-resolution versus high-resolution versions of check boxes). This comes from this or a parent control's ThemeVariant property. 
        ///If the ThemeVariant property is unset, 
        ///this property's value will derive from the nearest parent control that has some theme variant selected. When set, this value will allow a 
        ///child control to selectively reject themes from a parent control and select a version of the child control tempilate for that different theme. 
        ///Note that combining dissimilar themes for parent and child controls may not always yield desirable or consistent appearances. 
        ///</summary>
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        ///<summary>
        ///Identifies the EffectiveThemeVariant property.
        ///</summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(DashboardPopup), new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPopup c = (DashboardPopup)o;
            c.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {

        }
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Every Theme change updates the theme at once, whether or not the control has loaded
            // yet.
            IThemable control = d as IThemable;
            if (control != null)
            {
                Theming.UpdateTheme(control);
            }
        }
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable control = d as IThemable;
            if (control != null)
            {
                Theming.UpdateTheme(control);
            }
        }

        #endregion

        #region IDisposable Members

        ///<summary>
        ///Releases all resources used by this DashboardPopup.
        ///</summary>
        public void Dispose()
        {
            if (_hideTimer != null)
            {
                _hideTimer.Dispose();
                _hideTimer = null;
            }
        }

        #endregion
    }
}
