/*
 * A templated range control that looks up named horizontal and vertical parts in its template and
 * shows only the set that matches Orientation. It keeps the thumb's size and the large-decrease
 * track's length in step with Minimum, Maximum, Value, ViewportSize and the control's size. Button
 * clicks move Value by SmallChange or LargeChange, clamped to the range, and thumb drags turn
 * pointer movement into a value change; both raise Scroll carrying the new Value. Every change
 * that could move or resize the thumb ends in UpdateTrackLayout, which works from the track length
 * measured off the visible template root. Loading and changes to Theme or ThemeVariant hand the
 * control to Theming.UpdateTheme.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;

    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// Specifies the base class for scroll bar.
    /// </summary>
    [TemplatePart(Name = "HorizontalSmallIncrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "HorizontalRoot", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "HorizontalLargeDecrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "HorizontalSmallDecrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "HorizontalThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "VerticalRoot", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "VerticalLargeIncrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "VerticalLargeDecrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "VerticalSmallIncrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "VerticalSmallDecrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "VerticalThumb", Type = typeof(Thumb))]
    [ContentProperty("Content")]
    [TemplatePart(Name = "HorizontalLargeIncrease", Type = typeof(RepeatButton))]
    public class ScrollBar : RangeBase, IThemable
    {
        /// <summary>
        /// Template parts found by name in OnApplyTemplate, one set per orientation. Any of them
        /// stays null when the template has no part of that name and type, which is why every use
        /// below checks for null first.
        /// </summary>
        protected FrameworkElement horizontalTemplate;
        protected RepeatButton horizontalLargeIncrease;
        protected RepeatButton horizontalLargeDecrease;
        protected RepeatButton horizontalSmallIncrease;
        protected RepeatButton horizontalSmallDecrease;
        protected Thumb horizontalThumb;
        protected FrameworkElement verticalTemplate;
        protected RepeatButton verticalLargeIncrease;
        protected RepeatButton verticalLargeDecrease;
        protected RepeatButton verticalSmallIncrease;
        protected RepeatButton verticalSmallDecrease;
        protected Thumb verticalThumb;

        /// <summary>
        /// The Value cached at the start of a thumb drag and updated while dragging.
        /// </summary>
        protected double actualValue;

        /// <summary>
        /// Identifies the Dependency Property field for the Orientation.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollBar),
                new PropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the ViewportSize.
        /// </summary>
        public static readonly DependencyProperty ViewportSizeProperty =
            DependencyProperty.Register("ViewportSize", typeof(double), typeof(ScrollBar),
                new PropertyMetadata(0.0, OnViewportSizeChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the SmallChangeVisibility.
        /// </summary>
        public static readonly DependencyProperty SmallChangeVisibilityProperty =
            DependencyProperty.Register("SmallChangeVisibility", typeof(Visibility), typeof(ScrollBar),
                new PropertyMetadata(Visibility.Visible, OnSmallChangeVisibilityChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the Content.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ScrollBar), new PropertyMetadata(null, OnContentChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the Theme.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(ScrollBar), new PropertyMetadata(null, OnThemePropertyChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the EffectiveTheme.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(ScrollBar), new PropertyMetadata(null, OnEffectiveThemeChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the ThemeVariant.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(ScrollBar), new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        /// <summary>
        /// Identifies the Dependency Property field for the EffectiveThemeVariant.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(ScrollBar), new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        /// <summary>
        /// Initializes static members of the <see cref="ScrollBar"/> class.
        /// </summary>
        static ScrollBar()
        {
            // Makes WPF look up the default style keyed by this type, so the control's template
            // comes from a ScrollBar style rather than from RangeBase.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollBar), new FrameworkPropertyMetadata(typeof(ScrollBar)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollBar"/> class.
        /// </summary>
        public ScrollBar()
        {
            // Loaded applies the theme once the control is in the tree. SizeChanged rebuilds the
            // track layout, since the thumb's length and the decrease track's length depend on
            // measured sizes.
            this.Loaded += new RoutedEventHandler(this.ScrollBar_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(this.ScrollBar_SizeChanged);
        }

        /// <summary>
        /// Occurs when a ScrollBar event is raised by interaction with the ScrollBar or through code.
        /// </summary>
        public event ScrollEventHandler Scroll;

        /// <summary>
        /// Raises the Scroll event.
        /// </summary>
        /// <param name="type">The type of scroll event that occurred.</param>
        protected void RaiseScrollEvent(ScrollEventType type)
        {
            // Raise the Scroll event
            if (this.Scroll != null)
            {
                // Every caller sets Value before raising this, so handlers read the new position
                // from the args; with no subscribers nothing happens.
                this.Scroll(this, new ScrollEventArgs(type, this.Value));
            }
        }

        /// <summary>
        /// Specifies whether the ScrollBar is displayed horizontally or vertically.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return (Orientation)this.GetValue(ScrollBar.OrientationProperty);
            }

            set
            {
                this.SetValue(ScrollBar.OrientationProperty, value);
            }
        }

        /// <summary>
        /// Static callback required by the property metadata; it forwards to the virtual instance
        /// method so that derived classes can override the reaction.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar source = (ScrollBar)o;
            source.OnOrientationChanged();
        }

        /// <summary>
        /// An estimate of the portion of the scrollable content that can be shown in the viewable area of a ScrollViewer.
        /// </summary>
        public double ViewportSize
        {
            get
            {
                return (double)this.GetValue(ScrollBar.ViewportSizeProperty);
            }

            set
            {
                this.SetValue(ScrollBar.ViewportSizeProperty, value);
            }
        }

        private static void OnViewportSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar source = (ScrollBar)o;
            source.OnViewportSizeChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Gets or sets a value indicating whether track buttons are visible.
        /// </summary>
        public Visibility SmallChangeVisibility
        {
            get
            {
                return (Visibility)this.GetValue(ScrollBar.SmallChangeVisibilityProperty);
            }

            set
            {
                this.SetValue(ScrollBar.SmallChangeVisibilityProperty, value);
            }
        }

        private static void OnSmallChangeVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar source = (ScrollBar)o;
        }

        /// <summary>
        /// The content of a ScrollBar.
        /// </summary>
        public object Content
        {
            get
            {
                return this.GetValue(ScrollBar.ContentProperty);
            }

            set
            {
                this.SetValue(ScrollBar.ContentProperty, value);
            }
        }

        private static void OnContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar source = (ScrollBar)o;
            source.OnContentChanged(e.OldValue, e.NewValue);
        }

        private void OnContentChanged(object oldContent, object newContent)
        {
        }

        /// <summary>
        /// Transitions to the thumbs' "Glowing" state if thumbs are visible.
        /// </summary>
        public void ShowGlow()
        {
            // Both thumbs are sent to the state regardless of Orientation.
            // VisualStateManager.GoToState returns false and changes nothing when a thumb's
            // template has no such state, so templates need not define it.
            if (this.verticalThumb != null)
            {
                VisualStateManager.GoToState(this.verticalThumb, "Glowing", true);
            }

            if (this.horizontalThumb != null)
            {
                VisualStateManager.GoToState(this.horizontalThumb, "Glowing", true);
            }
        }

        /// <summary>
        /// Transitions to the thumbs' "NotGlowing" state if thumbs are visible.
        /// </summary>
        public void HideGlow()
        {
            // Reverses ShowGlow on the same pair of thumbs.
            if (this.verticalThumb != null)
            {
                VisualStateManager.GoToState(this.verticalThumb, "NotGlowing", true);
            }

            if (this.horizontalThumb != null)
            {
                VisualStateManager.GoToState(this.horizontalThumb, "NotGlowing", true);
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each as cast leaves its field null when the part is missing or has another type, so
            // a template may omit any part, for example all the parts of one orientation.
            this.horizontalTemplate = this.GetTemplateChild("HorizontalRoot") as FrameworkElement;
            this.horizontalLargeIncrease = this.GetTemplateChild("HorizontalLargeIncrease") as RepeatButton;
            this.horizontalLargeDecrease = this.GetTemplateChild("HorizontalLargeDecrease") as RepeatButton;
            this.horizontalSmallIncrease = this.GetTemplateChild("HorizontalSmallIncrease") as RepeatButton;
            this.horizontalSmallDecrease = this.GetTemplateChild("HorizontalSmallDecrease") as RepeatButton;
            this.horizontalThumb = this.GetTemplateChild("HorizontalThumb") as Thumb;
            this.verticalTemplate = this.GetTemplateChild("VerticalRoot") as FrameworkElement;
            this.verticalLargeIncrease = this.GetTemplateChild("VerticalLargeIncrease") as RepeatButton;
            this.verticalLargeDecrease = this.GetTemplateChild("VerticalLargeDecrease") as RepeatButton;
            this.verticalSmallIncrease = this.GetTemplateChild("VerticalSmallIncrease") as RepeatButton;
            this.verticalSmallDecrease = this.GetTemplateChild("VerticalSmallDecrease") as RepeatButton;
            this.verticalThumb = this.GetTemplateChild("VerticalThumb") as Thumb;

            // Handlers are attached to the parts of both orientations, so a later Orientation
            // change needs no rewiring. The track length is measured off the root, and the root
            // can be resized without the control's own size changing, for example when it becomes
            // visible.
            if (this.horizontalTemplate != null)
            {
                this.horizontalTemplate.SizeChanged += new SizeChangedEventHandler(this.Template_SizeChanged);
            }

            if (this.horizontalLargeIncrease != null)
            {
                this.horizontalLargeIncrease.Click += new RoutedEventHandler(this.LargeIncrease_Click);
            }

            if (this.horizontalLargeDecrease != null)
            {
                this.horizontalLargeDecrease.Click += new RoutedEventHandler(this.LargeDecrease_Click);
            }

        if (this.horizontalSmallIncrease != null)
        {
            this.horizontalSmallIncrease.Click += new RoutedEventHandler(this.SmallIncrease_Click);
        }

        if (this.horizontalSmallDecrease != null)
        {
            this.horizontalSmallDecrease.Click += new RoutedEventHandler(this.SmallDecrease_Click);
        }

            // DragStarted caches Value, each DragDelta moves it, and DragCompleted raises
            // EndScroll. Both thumbs share these handlers, since a collapsed element takes no
            // input and only the visible thumb can be dragged.
            if (this.horizontalThumb != null)
            {
                this.horizontalThumb.DragStarted += new DragStartedEventHandler(this.Thumb_DragStarted);
                this.horizontalThumb.DragDelta += new DragDeltaEventHandler(this.Thumb_DragDelta);
                this.horizontalThumb.DragCompleted += new DragCompletedEventHandler(this.Thumb_DragCompleted);
                this.horizontalThumb.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Thumb_MouseEnter);
            }

            if (this.verticalTemplate != null)
            {
        this.verticalTemplate.SizeChanged += new SizeChangedEventHandler(this.Template_SizeChanged);
            }

            if (this.verticalLargeIncrease != null)
            {
        this.verticalLargeIncrease.Click += new RoutedEventHandler(this.LargeIncrease_Click);
            }

            if (this.verticalLargeDecrease != null)
            {
        this.verticalLargeDecrease.Click += new RoutedEventHandler(this.LargeDecrease_Click);
            }

        if (this.verticalSmallIncrease != null)
        {
            this.verticalSmallIncrease.Click += new RoutedEventHandler(this.SmallIncrease_Click);
        }

        if (this.verticalSmallDecrease != null)
        {
            this.verticalSmallDecrease.Click += new RoutedEventHandler(this.SmallDecrease_Click);
        }

            if (this.verticalThumb != null)
            {
                this.verticalThumb.DragStarted += new DragStartedEventHandler(this.Thumb_DragStarted);
                this.verticalThumb.DragDelta += new DragDeltaEventHandler(this.Thumb_DragDelta);
                this.verticalThumb.DragCompleted += new DragCompletedEventHandler(this.Thumb_DragCompleted);
                this.verticalThumb.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Thumb_MouseEnter);
            }

            // Sets part visibility for the current Orientation and lays out the track now that the
            // parts exist. Before the template is applied, every layout call finds null parts,
            // measures a zero track and changes nothing.
            this.OnOrientationChanged();
        }

        /// <summary>
        /// Called when the Maximum property changes.
        /// </summary>
        /// <param name="oldValue">Old value of the property.</param>
        /// <param name="newValue">New value of the property.</param>
        protected override void OnMaximumChanged(double oldValue, double newValue)
        {
            // Value, Minimum and Maximum all feed the thumb's length and the decrease track's
            // length, so each change reruns the layout.
            base.OnMaximumChanged(oldValue, newValue);
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        /// <summary>
        /// Called when the Minimum property changes.
        /// </summary>
        /// <param name="oldValue">Old value of the property.</param>
        /// <param name="newValue">New value of the property.</param>
        protected override void OnMinimumChanged(double oldValue, double newValue)
        {
            base.OnMinimumChanged(oldValue, newValue);
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        /// <summary>
        /// Called when the Value property changes.
        /// </summary>
        /// <param name="oldValue">Old value of the property.</param>
        /// <param name="newValue">New value of the property.</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Runs on every Value change, whether from clicks, drags or code, so the thumb also
            // follows values set programmatically.
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        private void SmallIncrement()
        {
            // Clamped to Maximum: with Value 9.5, SmallChange 1 and Maximum 10 the result is 10.
            // When Value is already at Maximum, newValue equals Value and no event is raised, so a
            // button held at the end fires nothing.
            double newValue = Math.Min(this.Maximum, this.Value + this.SmallChange);
            if (this.Value != newValue)
            {
                this.Value = newValue;
                this.RaiseScrollEvent(ScrollEventType.SmallIncrement);
            }
        }

        private void SmallDecrement()
        {
            // Mirror of SmallIncrement, clamped to Minimum instead.
            double newValue = Math.Max(this.Minimum, this.Value - this.SmallChange);
            if (this.Value != newValue)
            {
                this.Value = newValue;
                this.RaiseScrollEvent(ScrollEventType.SmallDecrement);
            }
        }

        private void LargeIncrement()
        {
            // Pages by LargeChange, not by ViewportSize: with Value 0, LargeChange 1 and Maximum
            // 10, each click moves one unit up to 10.
            double newValue = Math.Min(this.Maximum, this.Value + this.LargeChange); ;
            if (this.Value != newValue)
            {
                this.Value = newValue;
                this.RaiseScrollEvent(ScrollEventType.LargeIncrement);
            }
        }

        private void LargeDecrement()
        {
            double newValue = Math.Max(this.Minimum, this.Value - this.LargeChange);
            if (this.Value != newValue)
            {
                this.Value = newValue;
                this.RaiseScrollEvent(ScrollEventType.LargeDecrement);
            }
        }

        /// <summary>
        /// Called when the Orientation changes.
        /// </summary>
        protected virtual void OnOrientationChanged()
        {
            if (this.horizontalTemplate != null)
            {
                // Only the matching root is shown. Collapsed takes the other root out of layout,
                // so its parts get no input and do not affect the track length.
                this.horizontalTemplate.Visibility = (this.Orientation == Orientation.Horizontal) ? Visibility.Visible : Visibility.Collapsed;
            }

            if (this.verticalTemplate != null)
            {
                this.verticalTemplate.Visibility = (this.Orientation == Orientation.Vertical) ? Visibility.Visible : Visibility.Collapsed;
            }
            
            // The track length differs per orientation, so the layout is recomputed.
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        /// <summary>
        /// Called when the ViewportSize changes.
        /// </summary>
        /// <param name="oldValue">Old value of the property.</param>
        /// <param name="newValue">New value of the property.</param>
        protected virtual void OnViewportSizeChanged(double oldValue, double newValue)
        {
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        /// <summary>
        /// How long the track is (different for a vertical or horizontal ScrollBar).
        /// </summary>
        protected double GetTrackLength()
        {
            // Any Orientation other than Horizontal is measured as vertical. Before the template
            // supplies a root the result is 0.
            return (this.Orientation != System.Windows.Controls.Orientation.Horizontal) ? this.GetVerticalTrackLength() : this.GetHorizontalTrackLength();
        }

        /// <summary>
        /// Gets the minimum thumb size for the current orientation
        /// </summary>
        /// <returns>The minimum thumb size.</returns>
        public virtual double GetThumbMin()
        {
            // The thumb's MinWidth or MinHeight is the smallest thumb length, which
            // GetViewportLength adds to the proportional part. With no thumb for the current
            // orientation this returns 0, and the thumb length becomes purely proportional.
            if ((this.Orientation == Orientation.Horizontal) && (this.horizontalThumb != null))
            {
                return this.horizontalThumb.MinWidth;
            }
            else if ((this.Orientation == Orientation.Vertical) && (this.verticalThumb != null))
            {
                return this.verticalThumb.MinHeight;
            }

            return 0;
        }

        private double GetVerticalTrackLength()
        {
            if (this.verticalTemplate == null)
            {
                return 0;
            }

            // The track is the root's height minus both small buttons including their vertical
            // margins. With a root of 200 and buttons of 16 with a margin of 1 above and below:
            // 200 - 18 - 18 = 164. The result can drop to zero or below when the buttons fill the
            // root.
            double result = this.verticalTemplate.ActualHeight;
            if (this.verticalSmallIncrease != null)
            {
                result -= this.verticalSmallIncrease.ActualHeight +
                        this.verticalSmallIncrease.Margin.Top + this.verticalSmallIncrease.Margin.Bottom;
            }

            if (this.verticalSmallDecrease != null)
            {
                result -= this.verticalSmallDecrease.ActualHeight +
                        this.verticalSmallDecrease.Margin.Top + this.verticalSmallDecrease.Margin.Bottom;
            }

            return result;
        }

        private double GetHorizontalTrackLength()
        {
            if (this.horizontalTemplate == null)
            {
                return 0;
            }

            // Same measure along the width, subtracting the buttons' left and right margins.
            double result = this.horizontalTemplate.ActualWidth;
            if (this.horizontalSmallIncrease != null)
            {
                result -= this.horizontalSmallIncrease.ActualWidth +
                        this.horizontalSmallIncrease.Margin.Left + this.horizontalSmallIncrease.Margin.Right;
            }

            if (this.horizontalSmallDecrease != null)
            {
                result -= this.horizontalSmallDecrease.ActualWidth +
                        this.horizontalSmallDecrease.Margin.Left + this.horizontalSmallDecrease.Margin.Right;
            }

            return result;
        }

        /// <summary>
        /// Resize the thumb to represent how much of the range is in view.
        /// </summary>
        /// <param name="trackLength">The value of the TrackLength property.</param>
        /// <returns>The new size of the thumb.</returns>
        protected virtual double UpdateThumbSize(double trackLength)
        {
            // The result stays NaN only when the track is positive but the current orientation has
            // no thumb part; UpdateTrackLayout then sets nothing, because it also requires the
            // thumb.
            double length = double.NaN;
            double maximum = this.Maximum;
            double minimum = this.Minimum;

            // A track of zero or less, as before layout or when the small buttons fill the root,
            // skips the sizing and hides both thumbs.
            bool needThumbResize = trackLength > 0;
            if (needThumbResize)
            {
                if ((this.Orientation == Orientation.Horizontal) && (this.horizontalThumb != null))
                {
                    if (maximum - minimum != 0)
                    {
                        length = this.GetViewportLength(trackLength);
                    }

                    // The thumb is hidden when the range is empty, or when the computed length is
                    // not positive or does not fit the control or the track. For example, a
                    // ViewportSize larger than the range gives a length beyond trackLength.
                    if ((maximum - minimum == 0) || (length > this.ActualWidth) || (length > trackLength) || (length <= 0))
                    {
                        needThumbResize = false;
                    }
                    else
                    {
                        this.horizontalThumb.Visibility = Visibility.Visible;
                        // Example: track 164, MinWidth 10, range 0 to 90, ViewportSize 10 give 10
                        // + 10/90 × 154 ≈ 27.1.
                        this.horizontalThumb.Width = length;
                    }
                }
                else if ((this.Orientation == Orientation.Vertical) && (this.verticalThumb != null))
                {
                    if (maximum - minimum != 0)
                    {
                        length = this.GetViewportLength(trackLength);
                    }

                    if ((maximum - minimum == 0) || (length > this.ActualHeight) || (length > trackLength) || (length <= 0))
                    {
                        needThumbResize = false;
                    }
                    else
                    {
                        this.verticalThumb.Visibility = Visibility.Visible;
                        this.verticalThumb.Height = length;
                    }
                }
            }

            if (!needThumbResize)
            {
                // Only a track of exactly zero forces a result of 0. A negative track returns NaN,
                // and a rejected length returns that length, even though the thumb is hidden.
                if (0 == trackLength)
                {
                    length = 0;
                }

                // Hide the thumb.
                if (this.horizontalThumb != null)
                {
                    this.horizontalThumb.Visibility = Visibility.Collapsed;
                }

                if (this.verticalThumb != null)
                {
                    this.verticalThumb.Visibility = Visibility.Collapsed;
                }
            }

            return length;
        }

        /// <summary>
        /// Computes the viewport length of the track.
        /// </summary>
        /// <param name="trackLength">The track length.</param>
        /// <returns> The viewport length.</returns>
        protected double GetViewportLength(double trackLength)
        {
            // Uses the current ViewportSize.
            return this.GetViewportLength(trackLength, this.ViewportSize);
        }

        /// <summary>
        /// Computes the viewport length of the track.
        /// </summary>
        /// <param name="trackLength">The track length.</param>
        /// <param name="viewportSize">Viewport size.</param>
        /// <returns> The viewport length.</returns>
        protected double GetViewportLength(double trackLength, double viewportSize)
        {
            // The thumb grows linearly from its minimum: length = min + (viewport / range) ×
            // (track - min). A ViewportSize of zero gives exactly the minimum, and a ViewportSize
            // equal to the range fills the track. UpdateThumbSize calls this only for a non-empty
            // range, since the division would otherwise give an infinity or NaN.
            double minLength = this.GetThumbMin();
            
            return minLength + ((viewportSize / (this.Maximum - this.Minimum)) * (trackLength - minLength));
        }

        /// <summary>
        /// Update the state of the other parts of the track based on the size of the thumb.
        /// </summary>
        /// <param name="trackLength">The value of the TrackLength property.</param>
        protected virtual void UpdateTrackLayout(double trackLength)
        {
            double maximum = this.Maximum;
            double minimum = this.Minimum;
            // The thumb is sized first because the decrease track's length depends on the space
            // left beside it.
            double length = this.UpdateThumbSize(trackLength);

            // Set the length of the LargeDecreaseTrack
            double valueLength = Math.Max(0, ((this.Value - minimum) / (maximum - minimum)) * (trackLength - length));
            // valueLength sets the decrease track in proportion to Value within the free track.
            // With track 164, thumb 27.1, range 0 to 90 and Value 45: 0.5 × 136.9 ≈ 68.4. Math.Max
            // keeps the length from going negative when the thumb is longer than the track.
            if ((this.Orientation == Orientation.Horizontal) && (this.horizontalLargeDecrease != null) && (this.horizontalThumb != null))
            {
                this.horizontalLargeDecrease.Width = valueLength;
            }
            else if ((this.Orientation == Orientation.Vertical) && (this.verticalLargeDecrease != null) && (this.verticalThumb != null))
            {
                this.verticalLargeDecrease.Height = valueLength;
            }
        }

        private void ScrollBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the theme when the control loads, in addition to the updates triggered by
            // changes to Theme and ThemeVariant.
            Theming.UpdateTheme(this);
        }

        private void ScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.OnSizeChanged(e.PreviousSize, e.NewSize);
        }

        /// <summary>
        /// Called when the size of the scroll bar is changed.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnSizeChanged(Size oldValue, Size newValue)
        {
            // Both sizes are ignored; the layout is rebuilt from the parts' current measured
            // sizes.
            this.UpdateTrackLayout(this.GetTrackLength());
        }

        private void Template_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize of the template root is passed on as a size change with equal old and new
            // sizes, so overrides of OnSizeChanged run even when the control itself kept its size.
            Size size = new Size(this.ActualWidth, this.ActualHeight);
            this.OnSizeChanged(size, size);
        }

        private void Thumb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ComponentArt.Win.DataVisualization.Utils.Visual.CancelDrag(sender as Thumb);
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Cache the Value at the start of the drag.
            this.actualValue = this.Value;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // EndScroll is raised on every completed drag, even if Value never changed, and it
            // carries the final Value.
            this.RaiseScrollEvent(ScrollEventType.EndScroll);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The track and thumb are measured again on each delta, so a resize during the drag
            // uses the current sizes.
            double trackLength = this.GetTrackLength();

            // Update the Thumb's position along the Track
            double thumbLength = this.UpdateThumbSize(trackLength);

            // Compute the current Value of the ScrollBar
            if (trackLength - thumbLength <= 0)
            {
                // The thumb fills the track, so there is no free length to map movement onto; this
                // also avoids dividing by zero below.
                return;
            }

            // Movement maps to value through the free track length. With a free length of 136.9
            // and a range of 90, a change of 10 adds 90 × 10 / 136.9 ≈ 6.6 to actualValue.
            double pct = ((this.Orientation == Orientation.Horizontal) ? e.HorizontalChange : e.VerticalChange) / (trackLength - thumbLength);

            double minimum = this.Minimum;
            double maximum = this.Maximum;
            // actualValue keeps the unclamped total. After the pointer is dragged past an end, it
            // must come back past that end before Value leaves the limit.
            this.actualValue += (maximum - minimum) * pct;
            double newValue = Math.Max(minimum, Math.Min(maximum, this.actualValue));
            if (this.Value != newValue)
            {
                this.Value = newValue;

                // ThumbTrack is raised only for a finite result.
                if (!(double.IsNaN(newValue) || double.IsInfinity(newValue)))
                {
                    this.RaiseScrollEvent(ScrollEventType.ThumbTrack);
                }
            }
        }

        /// <summary>
        /// The buttons of both orientations share these handlers. A RepeatButton raises Click
        /// repeatedly while held, so each repetition is one step.
        /// </summary>
        private void SmallIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.SmallIncrement();
        }

        private void SmallDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.SmallDecrement();
        }

        private void LargeIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.LargeIncrement();
        }

        private void LargeDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.LargeDecrement();
        }

        /// <summary>
        /// Gets or sets the Theme for the control.
        /// </summary>
        public string Theme
        {
            get
            {
                return this.GetValue(ThemeProperty) as string;
            }

            set
            {
                this.SetValue(ThemeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the EffectiveTheme for the control.
        /// </summary>
        public string EffectiveTheme
        {
            get
            {
                return (string)this.GetValue(EffectiveThemeProperty);
            }

            set
            {
                this.SetValue(EffectiveThemeProperty, value);
            }
        }

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar target = (ScrollBar)o;
            target.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Gets or sets the ThemeVariant to use for the control.
        /// </summary>
        public ThemeVariant ThemeVariant
        {
            get
            {
                return (ThemeVariant)this.GetValue(ThemeVariantProperty);
            }

            set
            {
                this.SetValue(ThemeVariantProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ThemeVariant that was computed based on the Theme and ThemeVariant properties.
        /// </summary>
        public ThemeVariant EffectiveThemeVariant
        {
            get
            {
                return (ThemeVariant)this.GetValue(EffectiveThemeVariantProperty);
            }

            set
            {
                this.SetValue(EffectiveThemeVariantProperty, value);
            }
        }

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollBar target = (ScrollBar)o;
            target.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

    private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
    {
    }

        /// <summary>
        /// Any Theme change, including a reset to null, asks Theming.UpdateTheme to recompute. The
        /// IThemable check passes for every ScrollBar, since the class implements that interface.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable themeObject = d as IThemable;
            if (themeObject != null)
            {
                Theming.UpdateTheme(themeObject);
            }
        }

        /// <summary>
        /// Same update path as Theme, so a change to either property triggers a full recompute.
        /// </summary>
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable themeObject = d as IThemable;
            if (themeObject != null)
            {
                Theming.UpdateTheme(themeObject);
            }
        }
    }
}
