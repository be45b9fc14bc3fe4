/*
 * Extends a scroll bar so that two extra thumbs at the ends of the main thumb resize the viewport
 * instead of moving it. OnApplyTemplate fetches those handles and wires their drag events.
 * DragStarted seeds the shared actualValue and actualViewportSize fields, each DragDelta turns
 * pixel movement into a new ViewportSize and Value, and DragCompleted raises EndScroll.
 * UpdateThumbSize and GetThumbMin shrink the central thumb by the handles' footprint, so the
 * handles and the thumb together span the computed viewport length. Every ViewportSize change,
 * including each drag step, is forwarded to the ViewportSizeChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Represents a standard Windows scroll bar with added support to modify
    /// the size of the viewport itself.    
    /// </summary>
    [ContentProperty("Content")]
	[TemplatePart(Name = "HorizontalThumb", Type = typeof(Thumb))]
	[TemplatePart(Name = "HorizontalLargeIncrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "HorizontalLargeDecrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "HorizontalSmallIncrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "HorizontalSmallDecrease", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "VerticalThumbTop", Type = typeof(Thumb))]
    [TemplatePart(Name = "HorizontalRoot", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "HorizontalThumbRight", Type = typeof(Thumb))]
    [TemplatePart(Name = "VerticalRoot", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "VerticalLargeIncrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "VerticalLargeDecrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "VerticalSmallIncrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "VerticalSmallDecrease", Type = typeof(RepeatButton))]
	[TemplatePart(Name = "VerticalThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "HorizontalThumbLeft", Type = typeof(Thumb))]
    [TemplatePart(Name = "VerticalThumbBottom", Type = typeof(Thumb))]
	public class ResizableScrollBar : ScrollBar
	{
        /// <summary>
        /// Resize handles at the two ends of the horizontal thumb. A field is null when the
        /// template has no part with the fetched name, and every use below then skips it.
        /// </summary>
        private Thumb horizontalThumbDecrease;
        private Thumb horizontalThumbIncrease;
        /// <summary>
        /// Vertical counterparts of the horizontal handles; GetResizeMin measures only the pair
        /// that matches Orientation.
        /// </summary>
        private Thumb verticalThumbIncrease;
        private Thumb verticalThumbDecrease;
        /// <summary>
        /// Unclamped viewport size accumulated over one drag, seeded from ViewportSize at
        /// DragStarted. Limits are applied to a copy, so after dragging past a limit the viewport
        /// changes again only once the pointer comes back inside it. Example: with
        /// MaximumViewportSize 50, a running total of 60 still yields 50, and dragging back by 5
        /// units gives 55, which still yields 50.
        /// </summary>
        private double actualViewportSize;

		static ResizableScrollBar()
		{
            // NaN defaults for the two viewport limits mean no limit; the drag handlers then use 0
            // and Maximum minus Minimum in their place.
            ResizeHandleVisibilityProperty = DependencyProperty.Register("ResizeHandleVisibility", typeof(Visibility), typeof(ResizableScrollBar), new PropertyMetadata(Visibility.Visible, OnResizeHandleVisibilityChanged));
            MinimumViewportSizeProperty = DependencyProperty.Register("MinimumViewportSize", typeof(double), typeof(ResizableScrollBar), new PropertyMetadata(double.NaN, OnMinimumViewportSizeChanged));
            MaximumViewportSizeProperty = DependencyProperty.Register("MaximumViewportSize", typeof(double), typeof(ResizableScrollBar), new PropertyMetadata(double.NaN, OnMaximumViewportSizeChanged));

			// Points the default style lookup at this type, so its own template with the resize
			// handles is used rather than the base scroll bar's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizableScrollBar), new FrameworkPropertyMetadata(typeof(ResizableScrollBar)));
		}

        public ResizableScrollBar()
        {
            this.MouseEnter += ResizableScrollBar_PointerEntered;
            this.MouseLeave += ResizableScrollBar_PointerExited;
        }

        private void ResizableScrollBar_PointerExited(object sender, object e)
        {
            VisualStateManager.GoToState(this, "RS_Normal", true);
            VisualStateManager.GoToState(horizontalThumb, "RS_Normal", true);
            VisualStateManager.GoToState(verticalThumb, "RS_Normal", true);
        }

        private void ResizableScrollBar_PointerEntered(object sender, object e)
        {
            VisualStateManager.GoToState(this, "RS_MouseOver", true);
            VisualStateManager.GoToState(horizontalThumb, "RS_MouseOver", true);
            VisualStateManager.GoToState(verticalThumb, "RS_MouseOver", true);
        }

        /// <summary>
        /// Occurs when the viewport size changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ViewportSizeChanged;

        /// <summary>
        /// Raises the <see cref="ViewportSizeChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The value of the Value property before the event occurred.</param>
        /// <param name="newValue">The value of the Value property after the event occurred.</param>
        private void RaiseViewportSizeChangedEvent(double oldValue, double newValue)
        {
            // Invokes the handlers directly with this control as sender; this is a plain CLR
            // event, not one routed through the element tree, even though the argument type is the
            // routed one.
            if (ViewportSizeChanged != null)
            {
                ViewportSizeChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the resize scroll bar dragger.
        /// </summary>
        public Visibility ResizeHandleVisibility
        {
            get { return (Visibility)GetValue(ResizeHandleVisibilityProperty); }
            set { SetValue(ResizeHandleVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ResizeHandleVisibilityProperty;

        private static void OnResizeHandleVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var control = (ResizableScrollBar)o;
        }


        /// <summary>
        /// Gets or sets the minimum viewport size.  Specify NaN for no minimum size
        /// (use zero instead).
        /// </summary>
        public double MinimumViewportSize
        {
            get { return (double)GetValue(MinimumViewportSizeProperty); }
            set { SetValue(MinimumViewportSizeProperty, value); }
        }
        public static readonly DependencyProperty MinimumViewportSizeProperty;

        private static void OnMinimumViewportSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var control = (ResizableScrollBar)o;
            control.OnMinimumViewportSizeChanged((double)e.OldValue, (double)e.NewValue);
        }
        private void OnMinimumViewportSizeChanged(double oldValue, double newValue)
        {
            // Both limit callbacks take the same OnOrientationChanged path that OnApplyTemplate
            // ends with, so a limit change triggers the same refresh as a template change; the old
            // and new values are not used.
            OnOrientationChanged();
        }

        /// <summary>
        /// Gets or sets the maximum viewport size.  Specify NaN for no maximum size (use
        /// Maximum-Minimum instead).
        /// </summary>
        public double MaximumViewportSize
        {
            get { return (double)GetValue(MaximumViewportSizeProperty); }
            set { SetValue(MaximumViewportSizeProperty, value); }
        }
        public static readonly DependencyProperty MaximumViewportSizeProperty;

        private static void OnMaximumViewportSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var control = (ResizableScrollBar)o;
            control.OnMaximumViewportSizeChanged((double)e.OldValue, (double)e.NewValue);

        }
        private void OnMaximumViewportSizeChanged(double oldValue, double newValue)
        {
            OnOrientationChanged();
        }


        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal 
        /// processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this 
        /// means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // fetch the resize thumb template pieces if template applied
            this.horizontalThumbIncrease = GetTemplateChild("HorizontalThumbIncrease") as Thumb;
            this.horizontalThumbDecrease = GetTemplateChild("HorizontalThumbDecrease") as Thumb;
            this.verticalThumbIncrease = GetTemplateChild("VerticalThumbIncrease") as Thumb;
            this.verticalThumbDecrease = GetTemplateChild("VerticalThumbDecrease") as Thumb;


            // attach to drag delta events
            if (this.horizontalThumbIncrease != null)
            {
                // Horizontal and vertical handles share the same handlers, so drag state lives in
                // the shared fields rather than per handle; a handle missing from the template is
                // simply not wired.
                this.horizontalThumbIncrease.DragStarted += new DragStartedEventHandler(ThumbIncrease_DragStarted);
                this.horizontalThumbIncrease.DragDelta += new DragDeltaEventHandler(ThumbIncrease_DragDelta);
                this.horizontalThumbIncrease.DragCompleted += new DragCompletedEventHandler(ThumbIncrease_DragCompleted);
                this.horizontalThumbIncrease.MouseEnter += new MouseEventHandler(ThumbIncrease_MouseEnter);
            }
            if (this.horizontalThumbDecrease != null)
            {
                this.horizontalThumbDecrease.DragStarted += new DragStartedEventHandler(ThumbDecrease_DragStarted);
                this.horizontalThumbDecrease.DragDelta += new DragDeltaEventHandler(ThumbDecrease_DragDelta);
                this.horizontalThumbDecrease.DragCompleted += new DragCompletedEventHandler(ThumbDecrease_DragCompleted);
                this.horizontalThumbDecrease.MouseEnter += new MouseEventHandler(ThumbDecrease_MouseEnter);
            }
            if (this.verticalThumbIncrease != null)
            {
                this.verticalThumbIncrease.DragStarted += new DragStartedEventHandler(ThumbIncrease_DragStarted);
                this.verticalThumbIncrease.DragDelta += new DragDeltaEventHandler(ThumbIncrease_DragDelta);
                this.verticalThumbIncrease.DragCompleted += new DragCompletedEventHandler(ThumbIncrease_DragCompleted);
                this.verticalThumbIncrease.MouseEnter += new MouseEventHandler(ThumbIncrease_MouseEnter);
            }
            if (this.verticalThumbDecrease != null)
            {
                this.verticalThumbDecrease.DragStarted += new DragStartedEventHandler(ThumbDecrease_DragStarted);
                this.verticalThumbDecrease.DragDelta += new DragDeltaEventHandler(ThumbDecrease_DragDelta);
                this.verticalThumbDecrease.DragCompleted += new DragCompletedEventHandler(ThumbDecrease_DragCompleted);
                this.verticalThumbDecrease.MouseEnter += new MouseEventHandler(ThumbDecrease_MouseEnter);
            }

            // Called after the handles are fetched, so anything it triggers that reaches
            // GetResizeMin or GetThumbMin already sees them.
            OnOrientationChanged();
        }

        /// <summary>
        /// Occurs when the viewport size changes.  Raises the ViewportSizeChanged event.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnViewportSizeChanged(double oldValue, double newValue)
        {
            // Runs after the base handling and fires for every ViewportSize change, including each
            // step of a handle drag.
            base.OnViewportSizeChanged(oldValue, newValue);

            // raise event
            this.RaiseViewportSizeChangedEvent(oldValue, newValue);
        }

        /// <summary>
        /// Calculates the combined size of the resize thumbs including their margins.
        /// </summary>
        /// <returns></returns>
        private double GetResizeMin()
        {
            // Sums the width plus left and right margins of each handle, or the height plus top
            // and bottom margins when vertical. A collapsed or missing handle adds nothing, while
            // a Hidden one still counts. Example: two 8-wide handles with 1-pixel margins on each
            // side give 20.
            double resizeMin = 0;
            if (this.Orientation == Orientation.Horizontal)
            {
                if ((this.horizontalThumbIncrease != null) &&
                    (this.horizontalThumbIncrease.Visibility != Visibility.Collapsed))
                {
                    resizeMin += this.horizontalThumbIncrease.ActualWidth;
                    resizeMin += this.horizontalThumbIncrease.Margin.Left;
                    resizeMin += this.horizontalThumbIncrease.Margin.Right;
                }

                if ((this.horizontalThumbDecrease != null) &&
                    (this.horizontalThumbDecrease.Visibility != Visibility.Collapsed))
                {
                    resizeMin += horizontalThumbDecrease.ActualWidth;
                    resizeMin += horizontalThumbDecrease.Margin.Left;
                    resizeMin += horizontalThumbDecrease.Margin.Right;
                }
            }
            else
            {
                if ((this.verticalThumbIncrease != null) &&
                    (this.verticalThumbIncrease.Visibility != Visibility.Collapsed))
                {
                    resizeMin += this.verticalThumbIncrease.ActualHeight;
                    resizeMin += this.verticalThumbIncrease.Margin.Top;
                    resizeMin += this.verticalThumbIncrease.Margin.Bottom;
                }

                if ((this.verticalThumbDecrease != null) &&
                    (this.verticalThumbDecrease.Visibility != Visibility.Collapsed))
                {
                    resizeMin += this.verticalThumbDecrease.ActualHeight;
                    resizeMin += this.verticalThumbDecrease.Margin.Top;
                    resizeMin += this.verticalThumbDecrease.Margin.Bottom;
                }
            }

            return resizeMin;
        }

        /// <summary>
        /// Calculates the minimum size of the scroll bar thumb based on the 
        /// margin of the resize thumb.
        /// </summary>
        /// <returns>System.Double</returns>
        public override double GetThumbMin()
        {
            // Adds the handles' footprint to the base minimum, so the whole thumb assembly never
            // shrinks below the space the handles need; the drag handlers subtract this from the
            // track to get the usable length.
            return base.GetThumbMin() + this.GetResizeMin();
        }

        /// <summary>
        /// Updates the scroll bar thumb size.
        /// </summary>
        /// <param name="trackLength"></param>
        /// <returns>Thumb size.</returns>
        protected override double UpdateThumbSize(double trackLength)
        {
            // NaN is returned when no length is computed: for a negative track, a zero range, or a
            // missing thumb for the current orientation. A zero track returns 0 instead.
            double thumbSize = double.NaN;
            double maximum = this.Maximum;
            double minimum = this.Minimum;
            bool thumbfit = trackLength > 0.0;

            if (thumbfit)
            {
                if (this.Orientation == Orientation.Horizontal && horizontalThumb != null)
                {
                    if (maximum - minimum != 0.0)
                    {
                        // The length from GetViewportLength is treated as the span of the central
                        // thumb plus both handles, as the width set below shows.
                        thumbSize = this.GetViewportLength(trackLength);
                    }

                    // A length wider than the control or the track, or one that is not positive,
                    // cannot be drawn, so control falls through to the hiding step below.
                    if (maximum - minimum == 0.0 ||
                       (thumbSize > this.ActualWidth || thumbSize > trackLength || thumbSize <= 0.0))
                    {
                        thumbfit = false;
                    }
                    else
                    {
                        this.horizontalThumb.Visibility = Visibility.Visible;
                        // The central thumb gets what the handles leave: a computed length of 60
                        // with 20 taken by the handles gives a width of 40.
                        this.horizontalThumb.Width = thumbSize - GetResizeMin();
                    }
                }
                else if (this.Orientation == Orientation.Vertical && verticalThumb != null)
                {
                    if (maximum - minimum != 0.0)
                    {
                        thumbSize = this.GetViewportLength(trackLength);
                    }

                    if (maximum - minimum == 0.0 ||
                       (thumbSize > this.ActualHeight || thumbSize > trackLength || thumbSize <= 0.0))
                    {
                        thumbfit = false;
                    }
                    else
                    {
                        this.verticalThumb.Visibility = Visibility.Visible;
                        this.verticalThumb.Height = thumbSize - GetResizeMin();
                    }
                }
            }

            // Both orientation thumbs are collapsed, not only the current one, so a thumb of the
            // other orientation never stays visible.
            if (!thumbfit)
            {
                if (trackLength == 0.0)
                    thumbSize = 0.0;

                if (horizontalThumb != null)
                    this.horizontalThumb.Visibility = Visibility.Collapsed;
                if (verticalThumb != null)
                    this.verticalThumb.Visibility = Visibility.Collapsed;
            }

            return thumbSize;
        }

        #region Thumb event handlers

        /// <summary>
        /// Cancels drag.
        /// </summary>
        private void ThumbIncrease_MouseEnter(object sender, MouseEventArgs e)
        {
            Utils.Visual.CancelDrag(sender as Thumb);
        }

        /// <summary>
        /// Starting point for drags using in the increase thumb handler.
        /// </summary>
        private void ThumbIncrease_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Seeds the running value and viewport so the DragDelta steps accumulate from where
            // this drag began; the increase and decrease handles share these fields.
            actualValue = Value;
            actualViewportSize = ViewportSize;
        }

        /// <summary>
        /// Raises an event when the scroll bar was scrolled.
        /// </summary>
        private void ThumbIncrease_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Only the end of a drag raises EndScroll; the intermediate steps raise ThumbPosition,
            // and only when the value moves.
            this.RaiseScrollEvent(ScrollEventType.EndScroll);
        }

        /// <summary>
        /// Receives the drag delta events from the right increase thumb.
        /// 
        /// Drags to the right should make the viewport size larger and push the 
        /// decrease thumb to the left.  Hence at the limit, the trackLength
        /// must be reduced by the decrease thumb.
        /// </summary>
        private void ThumbIncrease_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // UpdateThumbSize runs first to refresh the thumb for the current viewport; its
            // returned full pixel length is needed by the upper-bound formula below.
            double trackLength = GetTrackLength();

            double thumbSize = this.UpdateThumbSize(trackLength);

            // subtract the offset for the thumb size from the track length.
            trackLength -= this.GetThumbMin();

            // When the handles leave no usable track, the drag is ignored, which also keeps the
            // division below away from a zero or negative length.
            if (trackLength <= 0.0)
                return;

            // Converts pixels to a fraction of the usable track and then to data units. Example:
            // with range 100, a 200-pixel track and 20 pixels of handles, an 18-pixel drag to the
            // right gives 0.1 and grows the running viewport by 10.
            double amount = ((this.Orientation == Orientation.Horizontal)
                    ? e.HorizontalChange
                    : e.VerticalChange) / trackLength;

            double min = this.Minimum;
            double max = this.Maximum;
            double range = max - min;
            double viewportSize = this.ViewportSize;

            actualViewportSize += (range * amount);

            // compute viewport min
            double vmin = (!double.IsNaN(this.MinimumViewportSize)
                        ? this.MinimumViewportSize
                        : 0);

            // compute viewport max
            double vmax = !double.IsNaN(this.MaximumViewportSize)
                    ? this.MaximumViewportSize
                    : range;

            // Caps the viewport so the far edge stays inside the track at the current position.
            // Example: with min 0, range 100, actualValue 50, usable track 180, thumbSize 60 and
            // thumb minimum 20, the cap is 100 − 50 × (180 − 40) / 180 ≈ 61.1, unless
            // MaximumViewportSize is lower.
            double ubound = Math.Min(vmax,
                    (range-(actualValue-min)*(trackLength-(thumbSize-this.GetThumbMin()))/trackLength)
                );
            // Clamps the running total into [vmin, ubound]; actualViewportSize itself stays
            // unclamped.
            double newViewport = Math.Max(vmin, Math.Min(ubound,actualViewportSize));

            // Rescales the position so (actualValue − min) × (1 − viewport/range) stays constant.
            // Example: growing the viewport from 20 to 30 of 100 turns a value of 50 into 50 × 0.8
            // / 0.7 ≈ 57.1. A viewport equal to the whole range makes newRatio zero, and the value
            // is then set to Maximum instead of dividing by it.
            double oldRatio = 1.0 - viewportSize / range;
            double newRatio = 1.0 - newViewport / range;

            actualValue = (newRatio == 0)
                            ? max
                            : min + (actualValue - min) * oldRatio / newRatio;


            // limit the 'thumb' position value
            double adjustedValue = Math.Max(min, Math.Min(max, this.actualValue));

            // indicator if value changed
            bool valueChanged = (this.Value != adjustedValue);

            // The clamped value is applied before the viewport. A zero range can yield NaN, and
            // the finite check below keeps such a value from raising a scroll event.
            this.Value = adjustedValue;
            this.ViewportSize = newViewport;

            // raise event
            if (valueChanged)
            {
                if (!double.IsNaN(adjustedValue) && !double.IsInfinity(adjustedValue))
                    this.RaiseScrollEvent(ScrollEventType.ThumbPosition);
            }
        }

        /// <summary>
        /// Cancels drag.
        /// </summary>
        private void ThumbDecrease_MouseEnter(object sender, MouseEventArgs e)
        {
            Utils.Visual.CancelDrag(sender as Thumb);
        }

        /// <summary>
        /// Starting point for drags using in the decrease thumb handler.
        /// </summary>
        private void ThumbDecrease_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The actualValue seeded here is overwritten on the first delta, because the decrease
            // handler recomputes it from Value each step; only actualViewportSize carries across
            // steps.
            actualValue = Value;
            actualViewportSize = ViewportSize;
        }

        /// <summary>
        /// Raises an event when the scroll bar was scrolled.
        /// </summary>
        private void ThumbDecrease_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.RaiseScrollEvent(ScrollEventType.EndScroll);
        }

        /// <summary>
        /// Receives the drag delta events from the left decrease thumb.
        /// 
        /// Drags to the left should make the viewport size larger, and push the 
        /// decrease thumb to the left.  
        /// </summary>
        private void ThumbDecrease_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // trackLength keeps the full length for the position formulas, while trackmax becomes
            // the usable length after the handles.
            double trackLength = GetTrackLength();
            double trackmax = trackLength;

            // make sure thumb is in proper position
            double thumbSize = UpdateThumbSize(trackmax);
            double thumbmin = GetThumbMin();

            // compute track length
            trackmax -= thumbmin;

            // Same guard as in the increase handler, for a track fully taken by the handles.
            if (trackmax <= 0.0)
                return;

            double min = this.Minimum;
            double max = this.Maximum;
            double range = max - min;

            // Pixel position of the thumb's far edge, which this drag keeps fixed. Example: Value
            // 50, range 100, track 200 and thumb 60 give 50 × 140 / 100 + 60 = 130.
            double pos = (this.Value - min) * (trackLength - thumbSize) / range + thumbSize;

            // The sign is flipped so a drag toward the start grows the viewport: −18 pixels over a
            // usable 180 gives +0.1, which adds 10 units for a range of 100.
            double amount = (-1.0) * ((this.Orientation == Orientation.Horizontal)
                        ? e.HorizontalChange
                        : e.VerticalChange) / trackmax;

            actualViewportSize += (range * amount);

            // compute viewport min
            double vmin = (!double.IsNaN(this.MinimumViewportSize)
                        ? this.MinimumViewportSize
                        : 0);

            // compute viewport max
            double vmax = (!double.IsNaN(this.MaximumViewportSize)
                        ? this.MaximumViewportSize
                        : range);

            // The viewport may grow only until the near edge reaches the start of the track.
            // Example: with pos 130, thumb minimum 20 and track 200, the cap is 100 × 110 / 180 ≈
            // 61.1.
            double maxViewport = Math.Min(
                 vmax,
                 (range * (pos - thumbmin)) / (trackLength - thumbmin)
                 );

            double newViewport = Math.Max(vmin, Math.Min(maxViewport, actualViewportSize));
            // Converts the clamped viewport back to pixels, and the value is then solved from the
            // pos formula so the far edge stays at pos. Example: if this length were 70, the value
            // becomes 100 × (130 − 70) / (200 − 70) ≈ 46.2.
            double avpSize = GetViewportLength(trackLength, newViewport);

            // A viewport length equal to the track would make the divisor zero, so the value is
            // pinned to Minimum instead.
            if (trackLength == avpSize)
            {
                actualValue = min;
            }
            else
            {
                actualValue = min + range * (pos - avpSize) / (trackLength - avpSize);
            }

            // limit the 'thumb' position value
            double adjustedValue = Math.Max(min, Math.Min(max, this.actualValue));

            // indicator if value changed
            bool valueChanged = (this.Value != adjustedValue);

            // Same clamping and event rule as in the increase handler.
            this.Value = adjustedValue;
            this.ViewportSize = newViewport;

            // raise event
            if (valueChanged)
            {
                if (!double.IsNaN(adjustedValue) && !double.IsInfinity(adjustedValue))
                    this.RaiseScrollEvent(ScrollEventType.ThumbPosition);
            }
        }

        #endregion
    }

    /// <summary>
    /// ScrollBar event argument.
    /// </summary>
    public class ScrollBarEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ScrollBarEventArgs class.
        /// </summary>
        public ScrollBarEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ScrollBarEventArgs class using the specified 
        /// event type and new value.
        /// </summary>
        /// <param name="scrollEventType">The ScrollEventType.</param>
        /// <param name="newValue">The new value</param>
        public ScrollBarEventArgs(ScrollEventType scrollEventType, double newValue)
        {
            this.ScrollEventType = scrollEventType;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Initializes a new instance of the ScrollBarEventArgs class using the specified 
        /// event type and new value.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="scrollEventType">The ScrollEventType.</param>
        /// <param name="newValue">The new value</param>
        public ScrollBarEventArgs(Object sender, ScrollEventType scrollEventType, double newValue)
        {
            // Only this overload records a source; the other constructors leave OriginalSource
            // null, and the parameterless one also leaves NewValue at 0.
            OriginalSource = sender;
            this.ScrollEventType = scrollEventType;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Gets the ScrollEventType.
        /// </summary>
        public ScrollEventType ScrollEventType { get; set; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public Double NewValue { get; set; }

        /// <summary>
        /// Gets the original source.
        /// </summary>
        public object OriginalSource { get; set; }
    }
}
