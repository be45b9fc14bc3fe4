/*
 * Implements a two-thumb range selector whose geometry comes from an ISliderAxis, which maps axis
 * values (SelectionStart, SelectionEnd, Minimum, Maximum) to and from pixel positions along the
 * track. The control keeps parallel pixel state: _selectionStart and _selectionEnd hold the
 * selected positions, and _leftValue and _rightValue hold where the thumbs actually sit.
 * OnApplyTemplate picks the H_ or V_ named template parts and wraps them in OrientExpress so that
 * width/height and X/Y follow Orientation. It then hooks drag handling for the start, end and
 * centre thumbs, using Thumb drag events or raw mouse events. Nothing moves until _loadingComplete
 * and _axisInitialized are both true; Axis_AxisChanged (which validates the axis and normalises
 * the selection) and the axis container's first SizeChanged set them. Drags, wheel steps and
 * selection property changes are funnelled into moveThumb, which clamps, snaps to major ticks
 * within SnapThreshold and sizes the two curtain elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;
using Visual = ComponentArt.Silverlight.UI.Utils.Visual;

namespace ComponentArt.Silverlight.UI.Input
{
  #region RangeSlider
  /// <summary>
  /// RangeSlider offers a sliding interface for controlling a range of values. What values are available to select, and how they're displayed, is determined by a 
  /// RangeSlider's Axis property, which specifies an axis for mapping a range of pixels to a range of numeric values. 
  /// Three implementations of the ISliderAxis interface (DateTimeSliderAxis, NumericSliderAxis and StringSliderAxis) make it easy to use a RangeSlider to select from arrays and ranges 
  /// of strings, integers, floats, range integers and floats, and dates and times.
  /// </summary>
  /// <seealso cref="RangeSlider.Axis">RangeSlider.Axis</seealso>
  /// <seealso cref="ISliderAxis">ISliderAxis</seealso>
  /// <seealso cref="DateTimeSliderAxis">DateTimeSliderAxis</seealso>
  /// <seealso cref="NumericSliderAxis">NumericSliderAxis</seealso>
  /// <seealso cref="StringSliderAxis">StringSliderAxis</seealso>
  public class RangeSlider : Control, 
    IScrollable,
    IControl,
    IDisposable
  {

    #region Constructor
    /// <summary>
    /// Construct and initialize a RangeSlider instance.
    /// </summary>
    public RangeSlider()
      : base()
    {
      // DefaultStyleKey makes the platform apply the RangeSlider default style and template, and
      // OnApplyTemplate looks up its H_ and V_ named parts from that template.
      this.DefaultStyleKey = typeof(RangeSlider);
      BaseRangeSlider();
    }
    /// <summary>
    /// The double-click tracker is fed by OnMouseLeftButtonUp through Mouse.RegisterClick, and
    /// Mouse_DoubleClick narrows the shared event down to this instance before raising
    /// MouseDoubleClick.
    /// </summary>
    void BaseRangeSlider()
    {
      // Mouse.DoubleClick is static, so it holds a reference to this instance until Dispose.
      ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClick += new EventHandler<ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClickEventArgs>(Mouse_DoubleClick);
    }
    #endregion

    #region HIP properties
    #region StartThumbStyle property
    /// <summary>
    /// Identifies the StartThumb dependency property. This property's value indicates the composition of the sizing elements at each end of a RangeSlider.
    /// </summary>
    public static readonly DependencyProperty StartThumbStyleProperty = DependencyProperty.Register(
        "StartThumbStyle",
        typeof(Style),
        typeof(RangeSlider),
        new PropertyMetadata(
            null,
            new PropertyChangedCallback(OnStartThumbStylePropertyChanged)));

		/// <summary>
		/// Gets or sets the composition of the sizing elements at each end of a RangeSlider.
		/// </summary>
		public Style StartThumbStyle
		{
			get { return (Style)GetValue(StartThumbStyleProperty); }
			set { SetValue(StartThumbStyleProperty, value); }
		}

		/// <summary>
		/// The static callback forwards to the instance so the new style is pushed onto the current
		/// start thumb and change notification is raised.
		/// </summary>
		private static void OnStartThumbStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnStartThumbStyleChanged();
				c.OnPropertyChanged("StartThumbStyle");
			}
		}

		private void OnStartThumbStyleChanged()
		{
      // Before OnApplyTemplate has run, LeftSlider is null and the style is only stored.
      // OnApplyTemplate calls this method again after wiring a Thumb-based start thumb, so a style
      // set early is applied at that point.
      if (LeftSlider != null && StartThumbStyle != null)
      {
        if (LeftSlider.HostControl is Thumb)
        {
          LeftSlider.HostControl.Style = StartThumbStyle;
        }
        else
        {
          // A start thumb that is a plain element (the mouse-event path) cannot take a Thumb
          // style, so a non-null StartThumbStyle with such a template throws instead of being
          // applied.
          throw new MissingTemplateException("RangeSlider.StartThumbStyle property requires a newer version of the RangeSlider control template. Please update your custom template.", true);
        }
      }
		}
    #endregion

    #region EndThumbStyle property
    /// <summary>
    /// Identifies the EndThumb dependency property. This property's value indicates the composition of the sizing elements at each end of a RangeSlider.
    /// </summary>
    public static readonly DependencyProperty EndThumbStyleProperty = DependencyProperty.Register(
        "EndThumbStyle",
        typeof(Style),
        typeof(RangeSlider),
        new PropertyMetadata(
        null,
            new PropertyChangedCallback(OnEndThumbStylePropertyChanged)));

		/// <summary>
		/// Gets or sets the composition of the sizing elements at each end of a RangeSlider.
		/// </summary>
		public Style EndThumbStyle
		{
			get { return (Style)GetValue(EndThumbStyleProperty); }
			set { SetValue(EndThumbStyleProperty, value); }
		}

		private static void OnEndThumbStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnEndThumbStyleChanged();
				c.OnPropertyChanged("EndThumbStyle");
			}
		}

    private void OnEndThumbStyleChanged()
    {
      // Mirrors OnStartThumbStyleChanged for the end thumb: it waits until RightSlider exists, is
      // re-run from OnApplyTemplate, and throws when the end thumb is not a Thumb.
      if (RightSlider != null && EndThumbStyle != null)
      {
        if (RightSlider.HostControl is Thumb)
        {
          RightSlider.HostControl.Style = EndThumbStyle;
        }
        else
        {
          throw new MissingTemplateException("RangeSlider.EndThumbStyle property requires a newer version of the RangeSlider control template. Please update your custom template.", true);
        }
      }
    }
    #endregion

    #region Orientation
    /// <summary>
    /// Identifies the Orientation dependency property.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
        "Orientation",
        typeof(Orientation),
        typeof(RangeSlider),
        new PropertyMetadata(
            Orientation.Horizontal,
            new PropertyChangedCallback(OnOrientationPropertyChanged)));

		/// <summary>
		/// Gets or sets the orientation.
		/// </summary>
		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

    private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RangeSlider c = d as RangeSlider;
      if (c != null)
      {
        c.OnOrientationChanged();
        c.OnPropertyChanged("Orientation");
      }
    }

    /// <summary>
    /// Changing orientation re-runs template setup so that the V_ or H_ parts replace the current
    /// ones, then re-inserts the axis and pushes the new AxisOrientation to it.
    /// </summary>
    private void OnOrientationChanged()
    {
      // The axis is removed from the current container first, because an element can have only one
      // visual parent and OnAxisChanged is about to place it into the other orientation's
      // container.
      if (this.AxisContainer != null) // if we're not at least this far loaded, there's nothing to do.
      {
        (AxisContainer.HostControl as ContentControl).Content = null;
        this.OnApplyTemplate();
        this.OnAxisChanged();
      }
    }
    private void BaseSlider_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }
    #endregion
    #endregion
    #region IControl implementation
    /// <summary>
    /// For unlicensed product use only. 
    /// </summary>
    public virtual void TreatAsUnlicensed()
    {
      // Delegates to the licensing helper, which shows its warning against this control.
      ComponentArt.Silverlight.UI.Licensing.ShowWarning(this);
    }
    #endregion
    #region ITheme implementation
    /// <summary>
    /// Identifies the Theme dependency property.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme",
        typeof(Theme),
        typeof(RangeSlider),
        new PropertyMetadata(new PropertyChangedCallback(OnThemeChangedPropertyCallback)));
		/// <summary>
		/// Gets or sets the theme for the control.
		/// </summary>
		public Theme Theme
		{
			get
			{
				return (Theme)GetValue(ThemeProperty);
			}
			set
			{
				SetValue(ThemeProperty, value);
			}
		}

    /// <summary>
    /// Only a theme with a Source has any effect. The RangeSlider style is looked up from it and
    /// replaces Style only when one is found; a null theme leaves the current Style in place.
    /// </summary>
    private static void OnThemeChangedPropertyCallback(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
    {
      RangeSlider c = dpObj as RangeSlider;
      if (c != null)
      {
        Theme t = (Theme)change.NewValue;
        if (t != null && t.Source != null)
        {
          Style sf = Theming.GetResource(t, typeof(RangeSlider)) as Style;
          if (sf != null)
          {
            c.Style = sf;
          }
          c.OnPropertyChanged("Theme");
        }
      }
    }
    #endregion
    #region IDisposable implementation
    /// <summary>
    /// Renders this instance available for the Garbage Collector in the event that programmtic instantiations are no longer referenced.
    /// </summary>
    public void Dispose()
    {
      // A delegate built from the same method and target compares equal to the one added in
      // BaseRangeSlider, so this removes that subscription.
      ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClick -= new EventHandler<ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClickEventArgs>(Mouse_DoubleClick);
      // The axis is unhooked from AxisChanged before it is disposed. Setting Axis to null then
      // runs OnAxisPropertyChanged, which clears the cached extrema and empties the axis
      // container.
      if (Axis != null)
      {
        Axis.AxisChanged -= new EventHandler(Axis_AxisChanged);
        if (Axis is IDisposable)
        {
          (Axis as IDisposable).Dispose();
        }
        Axis = null;
      }
    }
    #endregion

    #region Property change notification
    internal void OnPropertyChanged(string propertyName)
    {
    }
    #endregion

    #region Value navigation
    /// <summary>
    /// Gets the axis value following the given value, or null if there is none.
    /// </summary>
    public object GetNextValue(object o)
    {
      // Returns null before the axis has been validated and for a null input. When the axis
      // returns a value at the same rounded pixel as the input, that counts as no movement and
      // null is returned. A null from the axis also comes back as null, because compareAxisValues
      // gives -1 for it.
      if (!this._axisInitialized || o == null)
        return null;
      object next = this.Axis.GetAxisValue(o, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major);
      if (this.compareAxisValues(o, next) != 0)
        return next;
      return null;
    }

    /// <summary>
    /// Gets the axis value preceding the given value, or null if there is none.
    /// </summary>
    public object GetPreviousValue(object o)
    {
      if (!this._axisInitialized || o == null)
        return null;
      object previous = this.Axis.GetAxisValue(o, SliderTickMarkTraversalDirection.Previous, SliderTickMarkKind.Major);
      if (this.compareAxisValues(o, previous) != 0)
        return previous;
      return null;
    }

    /// <summary>
    /// Gets whether the given value lies within the currently selected range.
    /// </summary>
    public bool IsValueSelected(object value)
    {
      // A value whose pixel is off the axis (negative, NaN or infinite) is never selected. The
      // comparison uses rounded pixels, and both ends are inclusive. For example, with the start
      // at pixel 40 and the end at 120, a value at 39.6 rounds to 40 and is selected, while one at
      // 121 is not.
      if (value == null || !this._axisInitialized || !RangeSlider.isValidPosition(this.Axis.GetPositionForAxisValue(value, SliderAxisValueRangeEdges.Center)))
        return false;
      int startComparison = this.compareAxisValues(value, this.SelectionStart);
      if (startComparison == -1)
        return false;
      if (startComparison == 0)
        return true;
      int endComparison = this.compareAxisValues(value, this.SelectionEnd);
      if (endComparison == 1)
        return false;
      return true;
    }
    #endregion

    #region OnApplyTemplate()
    /// <summary>
    /// Every part name is prefixed H_ or V_ according to Orientation, and the other orientation's
    /// layout grid is collapsed so that only one layout shows.
    /// </summary>
    private void BaseOnApplyTemplate()
    {
      base.OnApplyTemplate();
      Licensing.VerifyLicense(this);
      this.SizeChanged += new SizeChangedEventHandler(BaseSlider_SizeChanged);
      string pred = "H_";
      Grid horizontalLayout = (Grid)GetTemplateChild("H_Layout");
      Grid verticalLayout = (Grid)GetTemplateChild("V_Layout");
      Grid layout;
      if (this.Orientation == Orientation.Horizontal)
      {
        if (verticalLayout != null)
        {
          verticalLayout.Visibility = Visibility.Collapsed;
        }
        layout = horizontalLayout;
      }
      else
      {
        pred = "V_";
        if (horizontalLayout != null)
        {
          horizontalLayout.Visibility = Visibility.Collapsed;
        }
        layout = verticalLayout;
      }
      if (layout != null)
      {
        layout.Visibility = Visibility.Visible;
        // MainGrid wraps the visible layout grid. Its ActualSize is the track length that
        // moveThumb and animateThumb use to size the right curtain.
        MainGrid = new OrientExpress(this, layout);
      }
      // The curtains are the elements whose length moveThumb sets so that they reach from the
      // track ends to the thumbs' selection points.
      FrameworkElement leftCurtain = (FrameworkElement)GetTemplateChild(pred + "SelectionStart_Curtain");
      FrameworkElement rightCurtain = (FrameworkElement)GetTemplateChild(pred + "SelectionEnd_Curtain");
      if (leftCurtain != null)
      {
        LeftCurtain = new OrientExpress(this, leftCurtain);
      }
      if (rightCurtain != null)
      {
        RightCurtain = new OrientExpress(this, rightCurtain);
      }
      ContentControl axisContainer = (ContentControl)GetTemplateChild(pred + "AxisContainer");
      if (axisContainer != null)
      {
        // AxisContainer and AxisControl first wrap the same content control. OnAxisChanged then
        // repoints AxisControl at the axis itself when the axis is a FrameworkElement, so pixel
        // offsets are measured against the axis element.
        AxisContainer = new OrientExpress(this, axisContainer);
        AxisControl = new OrientExpress(this, axisContainer);
        this.OnAxisChanged();
      }
      FrameworkElement thumb = (FrameworkElement)GetTemplateChild(pred + "Thumb");
      if (thumb != null)
      {
        Thumb = new OrientExpress(this, thumb);
      }
      // The resizing storyboard is optional; without it, animateThumb falls back to moveThumb.
      // Removing the handler before adding it keeps repeated template applications from stacking
      // Completed handlers.
      ResizingAnimation = (Storyboard)GetTemplateChild(pred + "ResizingAnimation");
      if (ResizingAnimation != null)
      {
        ResizingAnimation.Completed -= new EventHandler(sb_Completed);
        ResizingAnimation.Completed += new EventHandler(sb_Completed);
      }
      // The tooltip popup comes from the template when present; otherwise displayTooltip creates
      // one on first use and adds it to the main grid.
      _tooltip = (CommonPopup)GetTemplateChild("ToolTipPopup");
      if (_tooltip != null)
      {
        _tooltip.ApplyTemplate();
      }
      // A fadeOut storyboard in the popup's resources makes hideTooltip animate, and its Completed
      // handler performs the actual close.
      if (_tooltip != null && _tooltip.Resources["fadeOut"] != null)
      {
        TooltipFadeOutAnimation = (Storyboard)_tooltip.Resources["fadeOut"];
        TooltipFadeOutAnimation.Completed += new EventHandler(TooltipFadeOutAnimation_Completed);
      }
      // Applies the current TooltipTemplate to a popup that already has a ContentControl child.
      this.OnTooltipTemplateChanged();
      this.OnAxisChanged();
    }

    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      BaseOnApplyTemplate();
      FrameworkElement start_thumb;
      FrameworkElement end_thumb;
      // Image_SizeChanged seeds _leftValue and _rightValue on the container's first size change,
      // so this handler must be attached for the thumbs to start at the selection.
      if (AxisContainer != null)
      {
        AxisContainer.HostControl.SizeChanged -= new SizeChangedEventHandler(Image_SizeChanged);
        AxisContainer.HostControl.SizeChanged += new SizeChangedEventHandler(Image_SizeChanged);
      }
      string pred = "H_";
      if (this.Orientation == Orientation.Vertical)
      {
        pred = "V_";
      }
      // Start and end thumbs may be Thumb controls, driven by drag events, or plain elements,
      // driven by raw mouse events with capture. Both paths end in the same LeftDrag*, RightDrag*
      // and CentreDrag* methods.
      start_thumb = (FrameworkElement)GetTemplateChild(pred + "SelectionStart_Slider");
      end_thumb = (FrameworkElement)GetTemplateChild(pred + "SelectionEnd_Slider");
      // These key frames belong to the resizing storyboard; animateThumb fills them from the
      // current curtain sizes and the target positions before it calls Begin.
      LeftEndFrame = (SplineDoubleKeyFrame)GetTemplateChild(pred + "SelectionStart_EndFrame");
      RightEndFrame = (SplineDoubleKeyFrame)GetTemplateChild(pred + "SelectionEnd_EndFrame");
      LeftStartFrame = (SplineDoubleKeyFrame)GetTemplateChild(pred + "SelectionStart_StartFrame");
      RightStartFrame = (SplineDoubleKeyFrame)GetTemplateChild(pred + "SelectionEnd_StartFrame");

      FrameworkElement leftSelectionPoint = null;
      FrameworkElement rightSelectionPoint = null;
      if (start_thumb != null)
      {
        LeftSlider = new OrientExpress(this, start_thumb);
        if (start_thumb is Thumb)
        {
          (start_thumb as Thumb).DragStarted -= new DragStartedEventHandler(LeftSlider_DragStarted);
          (start_thumb as Thumb).DragDelta -= new DragDeltaEventHandler(LeftSlider_DragDelta);
          (start_thumb as Thumb).DragCompleted -= new DragCompletedEventHandler(LeftSlider_DragCompleted);
          (start_thumb as Thumb).DragStarted += new DragStartedEventHandler(LeftSlider_DragStarted);
          (start_thumb as Thumb).DragDelta += new DragDeltaEventHandler(LeftSlider_DragDelta);
          (start_thumb as Thumb).DragCompleted += new DragCompletedEventHandler(LeftSlider_DragCompleted);
          (start_thumb as Thumb).ApplyTemplate();
          // In a Thumb-based template the selection point lives inside the thumb's own template,
          // so ApplyTemplate must run before FindElementByName can find it. Plain-element
          // templates expose it as a top-level part instead.
          leftSelectionPoint = (FrameworkElement)Visual.FindElementByName(start_thumb, "SelectionPoint");
          // Applies a StartThumbStyle that was set before this thumb existed.
          this.OnStartThumbStyleChanged();
        }
        else
        {
          start_thumb.MouseLeftButtonDown -= new MouseButtonEventHandler(oldstyleLeftSlider_MouseLeftButtonDown);
          start_thumb.MouseMove -= new MouseEventHandler(oldstyleLeftSlider_MouseMove);
          start_thumb.MouseLeftButtonUp -= new MouseButtonEventHandler(oldstyleLeftSlider_MouseLeftButtonUp);
          start_thumb.MouseLeftButtonDown += new MouseButtonEventHandler(oldstyleLeftSlider_MouseLeftButtonDown);
          start_thumb.MouseMove += new MouseEventHandler(oldstyleLeftSlider_MouseMove);
          start_thumb.MouseLeftButtonUp += new MouseButtonEventHandler(oldstyleLeftSlider_MouseLeftButtonUp);
          leftSelectionPoint = (FrameworkElement)GetTemplateChild(pred + "SelectionStart_SelectionPoint");
        }
      }

      if (end_thumb != null)
      {
        RightSlider = new OrientExpress(this, end_thumb);
        if (end_thumb is Thumb)
        {
          (end_thumb as Thumb).DragStarted -= new DragStartedEventHandler(RightSlider_DragStarted);
          (end_thumb as Thumb).DragDelta -= new DragDeltaEventHandler(RightSlider_DragDelta);
          (end_thumb as Thumb).DragCompleted -= new DragCompletedEventHandler(RightSlider_DragCompleted);
          (end_thumb as Thumb).DragStarted += new DragStartedEventHandler(RightSlider_DragStarted);
          (end_thumb as Thumb).DragDelta += new DragDeltaEventHandler(RightSlider_DragDelta);
          (end_thumb as Thumb).DragCompleted += new DragCompletedEventHandler(RightSlider_DragCompleted);
          (end_thumb as Thumb).ApplyTemplate();
          rightSelectionPoint = (FrameworkElement)Visual.FindElementByName(end_thumb, "SelectionPoint");
          this.OnEndThumbStyleChanged();
        }
        else
        {
          end_thumb.MouseLeftButtonDown -= new MouseButtonEventHandler(oldstyleRightSlider_MouseLeftButtonDown);
          end_thumb.MouseMove -= new MouseEventHandler(oldstyleRightSlider_MouseMove);
          end_thumb.MouseLeftButtonUp -= new MouseButtonEventHandler(oldstyleRightSlider_MouseLeftButtonUp);
          end_thumb.MouseLeftButtonDown += new MouseButtonEventHandler(oldstyleRightSlider_MouseLeftButtonDown);
          end_thumb.MouseMove += new MouseEventHandler(oldstyleRightSlider_MouseMove);
          end_thumb.MouseLeftButtonUp += new MouseButtonEventHandler(oldstyleRightSlider_MouseLeftButtonUp);
          rightSelectionPoint = (FrameworkElement)GetTemplateChild(pred + "SelectionEnd_SelectionPoint");
        }
      }
      // The whole-range drag handle may be named CenterSlider or, failing that, ThumbDrag;
      // whichever is found drives the CentreDrag* methods.
      FrameworkElement middle = (FrameworkElement)GetTemplateChild(pred + "CenterSlider");
      if (middle == null)
      {
        middle = (FrameworkElement)GetTemplateChild(pred + "ThumbDrag");
      }
      if (middle != null)
      {
        CentreSlider = new OrientExpress(this, middle);

        if (middle is Thumb)
        {
          (middle as Thumb).DragStarted -= new DragStartedEventHandler(CentreSlider_DragStarted);
          (middle as Thumb).DragDelta -= new DragDeltaEventHandler(CentreSlider_DragDelta);
          (middle as Thumb).DragCompleted -= new DragCompletedEventHandler(CentreSlider_DragCompleted);
          (middle as Thumb).DragStarted += new DragStartedEventHandler(CentreSlider_DragStarted);
          (middle as Thumb).DragDelta += new DragDeltaEventHandler(CentreSlider_DragDelta);
          (middle as Thumb).DragCompleted += new DragCompletedEventHandler(CentreSlider_DragCompleted);
        }
        else
        {
          middle.MouseLeftButtonDown -= new MouseButtonEventHandler(oldstyleCentreSlider_MouseLeftButtonDown);
          middle.MouseLeftButtonUp -= new MouseButtonEventHandler(oldstyleCentreSlider_MouseLeftButtonUp);
          middle.MouseMove -= new MouseEventHandler(oldstyleCentreSlider_MouseMove);
          middle.MouseLeftButtonDown += new MouseButtonEventHandler(oldstyleCentreSlider_MouseLeftButtonDown);
          middle.MouseLeftButtonUp += new MouseButtonEventHandler(oldstyleCentreSlider_MouseLeftButtonUp);
          middle.MouseMove += new MouseEventHandler(oldstyleCentreSlider_MouseMove);
        }
      }
      
      // The selection points mark where in each thumb the selected value sits.
      // leftSelectionPadding and rightSelectionPadding read them, and moveThumb, animateThumb and
      // the drag code read those paddings.
      if (leftSelectionPoint != null)
      {
        LeftSelectionPoint = new OrientExpress(this, leftSelectionPoint);
      }
      if (rightSelectionPoint != null)
      {
        RightSelectionPoint = new OrientExpress(this, rightSelectionPoint);
      }

    }
    #endregion
    #region Left and Right (and Centre) Thumb drags
    #region HIP public events & properties
    #region Minimum & Maximum degeneracies
    /// <summary>
    /// -1 marks "not computed". A computed position of 0 or more is reused until
    /// resetCachedAxisData runs; a negative result is not kept and is recomputed on every read.
    /// </summary>
    double __priv_cached_minimum = -1;
    double __priv_cached_maximum = -1;
    /// <summary>
    /// Pixel of the centre of the axis Minimum. With no axis it reads 0 and nothing is cached.
    /// </summary>
    internal double _minimumPosition
    {
      get
      {
        if (__priv_cached_minimum < 0)
        {
          if (Axis != null)
          {
            __priv_cached_minimum = Axis.GetPositionForAxisValue(this.Minimum, SliderAxisValueRangeEdges.Center);
            return __priv_cached_minimum;
          }
          else
            return 0;
        }
        else
          return __priv_cached_minimum;
      }
    }
    /// <summary>
    /// Pixel of the centre of the axis Maximum, cached and reset on the same terms as
    /// _minimumPosition.
    /// </summary>
    internal double _maximumPosition
    {
      get
      {
        if (__priv_cached_maximum < 0)
        {
          if (Axis != null)
          {
            __priv_cached_maximum = Axis.GetPositionForAxisValue(this.Maximum, SliderAxisValueRangeEdges.Center);
            return __priv_cached_maximum;
          }
          else
            return 0;
        }
        else
          return __priv_cached_maximum;
      }
    }

    /// <summary>
    /// Runs whenever the axis is replaced or reports a change, so Minimum, Maximum and their pixels
    /// are recomputed from the current axis on next read.
    /// </summary>
    private void resetCachedAxisData()
    {
      __priv_cached_minimum = -1;
      __priv_cached_maximum = -1;
      __priv_cached_minimumValue = null;
      __priv_cached_maximumValue = null;
    }
    #endregion
    #region Minimum
		object __priv_cached_minimumValue = null;
		/// <summary>
		/// Gets the minimum value of the range of selectable values.
		/// </summary>
		public object Minimum
		{
      get
      {
        // Null means "not yet read", so an axis whose GetAxisMinimum returns null is asked again
        // on every access.
        if (__priv_cached_minimumValue == null)
        {
          if (Axis != null)
          {
            __priv_cached_minimumValue = Axis.GetAxisMinimum();
            return __priv_cached_minimumValue;
          }
          else
          {
            return null;
          }
        }
        else
        {
          return __priv_cached_minimumValue;
        }
      }
		}
    #endregion
    #region Maximum
		object __priv_cached_maximumValue = null;
		/// <summary>
		/// Gets the maximum value of the range of selectable values.
		/// </summary>
		public object Maximum
		{
      get
      {
        // Same caching as Minimum: a null from GetAxisMaximum is not remembered.
        if (__priv_cached_maximumValue == null)
        {
          if (Axis != null)
          {
            __priv_cached_maximumValue = Axis.GetAxisMaximum();
            return __priv_cached_maximumValue;
          }
          else
          {
            return null;
          }
        }
        else
        {
          return __priv_cached_maximumValue;
        }
      }
		}
    #endregion
    #region Events
    #region SelectionChanged
    /// <summary>
    /// Occurs after a value has been changed on the RangeSlider. 
    /// </summary>
    public event EventHandler<RangeSliderSelectionChangedEventArgs> SelectionChanged;
    #endregion
    #region SelectionChanging
    /// <summary>
    /// Occurs whenever the range of selected values changes.
    /// </summary>
    /// <remarks>
    /// If the IsSelectionChangedWhileDragging property is set to false, this event is not generated until a user has completed a drag operation.
    /// </remarks>
    public event EventHandler<RangeSliderSelectionChangedEventArgs> SelectionChanging;
    #endregion
    #region BeforeTooltipShown
    /// <summary>
    /// Occurs before the display of a tooltip in response to the user's changing the SelectionStart and/or the SelectionEnd.
    /// </summary>
    public event EventHandler<RangeSliderBeforeTooltipShownEventArgs> BeforeTooltipShown;
    #endregion
    #region Mouse events
    /// <summary>
    /// Occurs when the user double-clicks the left mouse button while the mouse pointer is over the range slider.
    /// </summary>
    public event EventHandler<ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClickEventArgs> MouseDoubleClick;
    #endregion
    #endregion
    #region Event-raising methods
    /// <summary>
    /// Handlers run synchronously, inside the drag step, wheel step or axis update that raised the
    /// event, before that step continues.
    /// </summary>
    internal void FireSelectionChangedEvent(RangeSliderSelectionChangedEventArgs e)
    {
      if (this.SelectionChanged != null)
        SelectionChanged(this, e);
    }
    internal void FireSelectionChangingEvent(RangeSliderSelectionChangedEventArgs e)
    {
      if (this.SelectionChanging != null)
        SelectionChanging(this, e);
    }

    internal void FireBeforeTooltipShownEvent(RangeSliderBeforeTooltipShownEventArgs e)
    {
      if (this.BeforeTooltipShown != null)
        BeforeTooltipShown(this, e);
    }
    #endregion
    #region SelectionStart
    /// <summary>
    /// Pixel position of the selected start. Once the axis is valid, a write maps the pixel to an
    /// axis value and assigns SelectionStart, whose callback recomputes the pixel from that value
    /// and may move the thumb. If the axis maps the pixel to null, the write is dropped and the old
    /// pixel is kept. Before validation only the pixel is stored.
    /// </summary>
    internal double _selectionStart
    {
      get { return __priv_selectionStart; }
      set
      {
        // Skipping equal pixels stops the write-back from OnSelectionStartChanged from reassigning
        // SelectionStart when nothing moved.
        if (__priv_selectionStart != value)
        {

          if (this._axisInitialized)
          {
            object axisStart = this.Axis.GetAxisValue(value);
            if (axisStart != null)
            {
              __priv_selectionStart = value;
              SelectionStart = axisStart;
            }
          }
          else
          {
            __priv_selectionStart = value;
          }
        }
      }
    }
    double __priv_selectionStart = 0;
    /// <summary>
    /// Becomes true once SelectionStart is assigned by any path, internal or external.
    /// Image_SizeChanged uses it to choose between _selectionStart and the axis minimum as the left
    /// thumb's starting place.
    /// </summary>
    internal bool localValueForSelectionStart = false;

    /// <summary>
    /// Identifies the SelectionStart dependency property. This property's value mark the left of the range of the RangeSlider's currently selected values.
    /// </summary>
    public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register(
        "SelectionStart",
        typeof(object),
        typeof(RangeSlider),
        new PropertyMetadata(
            new PropertyChangedCallback(OnSelectionStartPropertyChanged)));
		/// <summary>
		/// Gets the left of the range of the RangeSlider's currently selected values. 
		/// </summary>
		public object SelectionStart
		{
			get { return GetValue(SelectionStartProperty); }
			set { SetValue(SelectionStartProperty, value); }
		}

		private static void OnSelectionStartPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
        c.localValueForSelectionStart = true;
				c.OnSelectionStartChanged();
				c.OnPropertyChanged("SelectionStart");
			}
		}
	
    /// <summary>
    /// Does nothing until loading and axis validation are done; Axis_AxisChanged calls it
    /// explicitly afterwards to catch up. A value with an invalid pixel is replaced by Minimum,
    /// which re-enters this callback with a valid value.
    /// </summary>
    internal void OnSelectionStartChanged()
    {
      if (this._loadingComplete && this._axisInitialized)
      {
        double position = this.Axis.GetPositionForAxisValue(this.SelectionStart, SliderAxisValueRangeEdges.Center);
        if (!RangeSlider.isValidPosition(position))
        {
          this.SelectionStart = this.Minimum;
          return;
        }
        this._selectionStart = position;
        // The thumbs move only when the rounded selection pixel differs from the left thumb's
        // position. For example, a selection at 80.4 with the thumb at 79.8 rounds to 80 on both
        // sides, so nothing moves. Both ends are passed so the right side stays where it is.
        if (Math.Round(this._selectionStart) != Math.Round(this._leftValue))
        {
          this.moveThumb(this._selectionStart, this._selectionEnd);
        }
      }
    }
    #endregion
    /// <summary>
    /// Accepts finite pixels of zero or more. Callers treat negative or non-finite values as off
    /// the axis or as "no such tick", which is how GetNextTickMarkFrom reports running out of ticks
    /// (NaN).
    /// </summary>
    internal static bool isValidPosition(double pixel)
    {
      return (((!double.IsNaN(pixel)) && (!double.IsInfinity(pixel)) && (!double.IsNegativeInfinity(pixel)) && (!double.IsPositiveInfinity(pixel)) && pixel >= 0));
    }

    /// <summary>
    /// Orders two axis values by their rounded centre pixels, so values on the same pixel compare
    /// equal; for example, 40.4 and 39.6 both round to 40 and give 0. A null value or an
    /// unvalidated axis gives -1, the same result as "x before y", so SelectedTickMarksCount stops
    /// on null separately.
    /// </summary>
    internal int compareAxisValues(object x, object y)
    {
      if (!this._axisInitialized)
        return -1;
      if (x == null || y == null)
        return -1;
      return Math.Round(this.Axis.GetPositionForAxisValue(x, SliderAxisValueRangeEdges.Center)).CompareTo(Math.Round(this.Axis.GetPositionForAxisValue(y, SliderAxisValueRangeEdges.Center)));
    }
    #region SelectionEnd
    /// <summary>
    /// Pixel of the selected end, kept in step with SelectionEnd on the same terms as
    /// _selectionStart.
    /// </summary>
    internal double _selectionEnd
    {
      get { return __priv_selectionEnd; }
      set
      {
        if (__priv_selectionEnd != value)
        {
          if (this._axisInitialized)
          {
            object axisEnd = this.Axis.GetAxisValue(value);
            if (axisEnd != null)
            {
              __priv_selectionEnd = value;
              SelectionEnd = axisEnd;
            }
          }
          else
          {
            __priv_selectionEnd = value;
          }
        }
      }
    }
    double __priv_selectionEnd = 0;
    /// <summary>
    /// Becomes true once SelectionEnd is assigned. Image_SizeChanged uses it to choose between
    /// _selectionEnd and the axis maximum as the right thumb's starting place.
    /// </summary>
    internal bool localValueForSelectionEnd = false;
    /// <summary>
    /// Identifies the SelectionEnd dependency property. This property's value mark the right of the range of the RangeSlider's currently selected values.
    /// </summary>
    public static readonly DependencyProperty SelectionEndProperty = DependencyProperty.Register(
        "SelectionEnd",
        typeof(object),
        typeof(RangeSlider),
        new PropertyMetadata(
            new PropertyChangedCallback(OnSelectionEndPropertyChanged)));
		/// <summary>
		/// Gets the right of the range of the RangeSlider's currently selected values.
		/// </summary>
		public object SelectionEnd
		{
			get { return GetValue(SelectionEndProperty); }
			set { SetValue(SelectionEndProperty, value); }
		}

		private static void OnSelectionEndPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
        c.localValueForSelectionEnd = true;
				c.OnSelectionEndChanged();
				c.OnPropertyChanged("SelectionEnd");
			}
    }

    /// <summary>
    /// Same as OnSelectionStartChanged for the end. An end with an invalid pixel falls back to
    /// Maximum, and the thumbs move only when the rounded end pixel differs from the right thumb's
    /// position.
    /// </summary>
    internal void OnSelectionEndChanged()
    {
      if (this._loadingComplete && this._axisInitialized)
      {
        double position = this.Axis.GetPositionForAxisValue(this.SelectionEnd, SliderAxisValueRangeEdges.Center);

        if (!RangeSlider.isValidPosition(position))
        {
          this.SelectionEnd = this.Maximum;
          return;
        }
        this._selectionEnd = position;
        if (Math.Round(this._selectionEnd) != Math.Round(this._rightValue))
        {
          this.moveThumb(this._selectionStart, this._selectionEnd);
        }
      }
    }
    #endregion
    #region ShowTooltip
    /// <summary>
    /// Holds either the template's ToolTipPopup or a popup that displayTooltip creates on first
    /// use.
    /// </summary>
    internal ComponentArt.Silverlight.UI.Utils.CommonPopup _tooltip = null;
    /// <summary>
    /// Identifies the ShowTooltip dependency property. This property's value indicates whether tooltips are enabled.
    /// </summary>
    public static readonly DependencyProperty ShowTooltipProperty = DependencyProperty.Register(
        "ShowTooltip",
        typeof(bool),
        typeof(RangeSlider),
        new PropertyMetadata(
            false,
            new PropertyChangedCallback(OnShowTooltipPropertyChanged)));
		/// <summary>
		/// Gets whether tooltips are enabled.
		/// </summary>
		public bool ShowTooltip
		{
			get { return (bool)GetValue(ShowTooltipProperty); }
			set { SetValue(ShowTooltipProperty, value); }
		}

		private static void OnShowTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnPropertyChanged("ShowTooltip");
			}
		}

    /// <summary>
    /// Null content or ShowTooltip off hides the tooltip instead of showing it. The default
    /// position is centred 10 pixels above the thumb when horizontal, or 10 pixels to its left and
    /// vertically centred when vertical. BeforeTooltipShown may then cancel the tooltip, move it,
    /// or replace its content or template.
    /// </summary>
    internal void displayTooltip(object content, System.Windows.Point thumbCenterPos, System.Windows.Point mousePos, RangeSliderDragPoint dragPoint)
    {
      if (content == null || !this.ShowTooltip)
      {
        this.hideTooltip();
        return;
      }
      //hide the popup fadeout animation if we have to
      if (TooltipFadeOutAnimation != null && TooltipFadeOutAnimation.GetCurrentState() == ClockState.Active)
      {
        // A fade-out still running would close the popup when it completes, so it is stopped
        // before the popup is reused.
        TooltipFadeOutAnimation.Stop();
      }

      if (this._tooltip == null)
      {
        _tooltip = ComponentArt.Silverlight.UI.Utils.Tools.CreatePopup();
        (this.MainGrid.HostControl as Grid).Children.Add(this._tooltip);
      }
      ContentControl tooltipContentControl;
      // A popup without a child gets a default ContentControl with a fixed background, which later
      // shows the content through TooltipTemplate.
      if (this._tooltip.Child == null)
      {
        tooltipContentControl = new ContentControl();
        tooltipContentControl.Background = new SolidColorBrush(Color.FromArgb(0xFF, 255, 255, 128));
        this._tooltip.Child = tooltipContentControl;
      }
      else
      {
        tooltipContentControl = this._tooltip.Child as ContentControl;
      }

      tooltipContentControl.ContentTemplate = this.TooltipTemplate;
      tooltipContentControl.Content = content;
      // Measured after both content and template are set, since the size depends on them.
      Size desiredTooltipSize = getTooltipSize(this._tooltip);

      Point defPos = new Point();
      if (this.Orientation == Orientation.Horizontal)
      {
        // For example, a 60×20 tooltip over a thumb centred at (200, 50) gets a default position
        // of (170, 20).
        defPos.X = thumbCenterPos.X - (desiredTooltipSize.Width / 2);
        defPos.Y = thumbCenterPos.Y - desiredTooltipSize.Height - 10;
      }
      else
      {
        defPos.X = thumbCenterPos.X - desiredTooltipSize.Width - 10;
        defPos.Y = thumbCenterPos.Y - (desiredTooltipSize.Height / 2);
      }

      RangeSliderBeforeTooltipShownEventArgs args = new RangeSliderBeforeTooltipShownEventArgs(content, new Point(defPos.X, defPos.Y), mousePos, dragPoint);

      FireBeforeTooltipShownEvent(args);
      if (args.Cancel || args.TooltipContent == null)
      {
        hideTooltip();
        return;
      }

      // Callers take the thumb centre relative to the root (PositionRelativeTo with null), while
      // popup offsets are relative to the main grid, so the grid's root position is subtracted.
      Point RangeSliderPos = Visual.PositionRelativeTo(this.MainGrid.HostControl, null);
      _tooltip.HorizontalOffset = args.Position.X - RangeSliderPos.X;
      _tooltip.VerticalOffset = args.Position.Y - RangeSliderPos.Y;

      // If the handler swapped content or template, the default offsets were computed for the old
      // size and may need redoing.
      bool adjustCenterAlign = false;

      if (args.TooltipContent != content)
      {
        tooltipContentControl.Content = args.TooltipContent;
        // A Control given as content has its template applied so that its size can be measured.
        if (tooltipContentControl.Content is Control)
        {
          (tooltipContentControl.Content as Control).ApplyTemplate();
        }
        adjustCenterAlign = true;
      }
      if (args.TooltipTemplate != null)
      {
        tooltipContentControl.ContentTemplate = args.TooltipTemplate;
        adjustCenterAlign = true;
      }
      // orientationPoint compares only X when horizontal or only Y when vertical, so centring is
      // redone only when the handler left that coordinate at its default. The cross-axis offset is
      // recomputed only if that coordinate was also untouched, so a handler that moved the tooltip
      // keeps its position.
      if (adjustCenterAlign && orientationPoint(args.Position) == orientationPoint(defPos))
      {
        //need to recalculate the offsets and re-patch them on
        desiredTooltipSize = getTooltipSize(this._tooltip);
        if (this.Orientation == Orientation.Horizontal)
        {
          this._tooltip.HorizontalOffset = thumbCenterPos.X - (desiredTooltipSize.Width / 2) - RangeSliderPos.X;
          if (defPos.Y == args.Position.Y)
          {
            this._tooltip.VerticalOffset = thumbCenterPos.Y - desiredTooltipSize.Height - 10 - RangeSliderPos.Y;
          }
        }
        else
        {
          this._tooltip.VerticalOffset = thumbCenterPos.Y - (desiredTooltipSize.Height / 2) - RangeSliderPos.Y;
          if (defPos.X == args.Position.X)
          {
            this._tooltip.HorizontalOffset = thumbCenterPos.X - desiredTooltipSize.Width - 10 - RangeSliderPos.X;
          }
        }
      }
      _tooltip.IsOpen = true;
    }

    /// <summary>
    /// If the popup measures narrower than 10 pixels, the size is estimated instead from the
    /// content's ToString drawn in the slider's font.
    /// </summary>
    private Size getTooltipSize(CommonPopup p)
    {
      Size z = popupSize(p);
      if (z.Width < 10)
      {
        return MeasureString(((p.Child as ContentControl).Content).ToString());
      }
      return z;

    }
    /// <summary>
    /// Builds an unattached TextBlock with this control's font family and size, and returns its
    /// ActualWidth and ActualHeight as the text size.
    /// </summary>
    Size MeasureString(string text)
    {
      TextBlock textCtl = new TextBlock() { FontFamily = this.FontFamily, FontSize = this.FontSize, Text = text };
      return new Size(textCtl.ActualWidth, textCtl.ActualHeight);
    }
    /// <summary>
    /// The popup is briefly opened while collapsed so its child can be measured with unbounded
    /// space, then closed and made visible again. It is left closed; displayTooltip opens it at the
    /// end.
    /// </summary>
    internal Size popupSize(CommonPopup popup)
    {
      if (popup == null || popup.Child == null)
        return new Size(0, 0);
      FrameworkElement el = popup.Child as FrameworkElement;

      popup.Visibility = Visibility.Collapsed;
      popup.IsOpen = true;
      el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      Size s = el.DesiredSize;
      popup.IsOpen = false;
      popup.Visibility = Visibility.Visible;

      return s;
    }

    /// <summary>
    /// Forces a layout pass and returns the laid-out size. An element that still has zero width and
    /// zero height is measured with unbounded space instead, and null gives 0×0.
    /// </summary>
    internal Size getElementSize(FrameworkElement el)
    {
      if (el == null)
      {
        return new Size(0.0, 0.0);
      }
      el.UpdateLayout();
      if (el.ActualHeight == 0 && el.ActualWidth == 0)
      {
        el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return el.DesiredSize;
      }
      return new Size(el.ActualWidth, el.ActualHeight);
    }

    /// <summary>
    /// With a fade-out storyboard, the close is deferred to the storyboard's Completed handler;
    /// without one, the popup closes at once.
    /// </summary>
    internal void hideTooltip()
    {
      if (TooltipFadeOutAnimation != null)
      {
        TooltipFadeOutAnimation.Begin();
      }
      else
      {
        realHideTooltip();
      }
    }

    /// <summary>
    /// Besides closing the popup, it clears the content and sets the child's Opacity back to 1.
    /// </summary>
    internal void realHideTooltip()
    {
      if (_tooltip != null)
      {
        _tooltip.IsOpen = false;
        if (this._tooltip.Child is ContentControl)
        {
          (this._tooltip.Child as ContentControl).Content = null;
        }
        if (this._tooltip.Child is FrameworkElement)
        {
          (this._tooltip.Child as FrameworkElement).Opacity = 1;
        }
      }
    }

    /// <summary>
    /// SpeedRatio is reset here because the mouse-wheel path slows the fade to 0.35 for its brief
    /// tooltip.
    /// </summary>
    private void TooltipFadeOutAnimation_Completed(object sender, EventArgs e)
    {
      realHideTooltip();
      if (TooltipFadeOutAnimation != null)
        TooltipFadeOutAnimation.SpeedRatio = 1;
    }
    #endregion
    #region TooltipTemplate
    /// <summary>
    /// Identifies the TooltipTemplate dependency property.
    /// </summary>
    public static readonly DependencyProperty TooltipTemplateProperty = DependencyProperty.Register(
        "TooltipTemplate",
        typeof(DataTemplate),
        typeof(RangeSlider),
        new PropertyMetadata(
            new PropertyChangedCallback(OnTooltipTemplatePropertyChanged)));
		/// <summary>
		/// Gets the tooltip's template.
		/// </summary>
		public DataTemplate TooltipTemplate
		{
			get { return (DataTemplate)GetValue(TooltipTemplateProperty); }
			set { SetValue(TooltipTemplateProperty, value); }
		}

		private static void OnTooltipTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnTooltipTemplateChanged();
				c.OnPropertyChanged("TooltipTemplate");
			}
		}

		/// <summary>
		/// Only affects an existing ContentControl child; a popup created later gets
		/// TooltipTemplate from displayTooltip.
		/// </summary>
		private void OnTooltipTemplateChanged()
		{
      if (this._tooltip != null && this._tooltip.Child is ContentControl)
      {
        (this._tooltip.Child as ContentControl).ContentTemplate = TooltipTemplate;
      }
		}
    #endregion
    #region IsSelectionChangedWhileDragging
    /// <summary>
    /// Identifies the IsSelectionChangedWhileDragging dependency property. This property's value indicates whether to respond to drag events which may change SelectionStart or SelectionEnd.
    /// </summary>
    public static readonly DependencyProperty IsSelectionChangedWhileDraggingProperty = DependencyProperty.Register(
        "IsSelectionChangedWhileDragging",
        typeof(bool),
        typeof(RangeSlider),
        new PropertyMetadata(
        true,
            new PropertyChangedCallback(OnIsSelectionChangedWhileDraggingPropertyChanged)));
		/// <summary>
		/// Gets or sets whether to respond to drag events which may change SelectionStart or SelectionEnd.
		/// </summary>
		public bool IsSelectionChangedWhileDragging
		{
			get { return (bool)GetValue(IsSelectionChangedWhileDraggingProperty); }
			set { SetValue(IsSelectionChangedWhileDraggingProperty, value); }
		}
		private static void OnIsSelectionChangedWhileDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnPropertyChanged("IsSelectionChangedWhileDragging");
			}
		}
    #endregion
    #region SnapThreshold
    /// <summary>
    /// Identifies the SnapThreshold dependency property.
    /// </summary>
    public static readonly DependencyProperty SnapThresholdProperty = DependencyProperty.Register(
        "SnapThreshold",
        typeof(double),
        typeof(RangeSlider),
        new PropertyMetadata(
            10.0));

		/// <summary>
		/// Determines what to do to a tick mark's value if a RangeSlider thumb has been dragged into the neighborhood of the tick mark.
		/// </summary>
		public double SnapThreshold
		{
			get { return (double)GetValue(SnapThresholdProperty); }
			set { SetValue(SnapThresholdProperty, value); }
		}

    /// <summary>
    /// Counts major-tick steps from the value at leftValue until it reaches or passes the value at
    /// rightValue, comparing by rounded pixel. For example, with ticks at 0, 20, 40 and 60,
    /// leftValue 20 and rightValue 60 give 2, because 20 and 40 compare below 60. The loop also
    /// stops if the axis runs out of ticks.
    /// </summary>
    internal int SelectedTickMarksCount(double leftValue, double rightValue)
    {
      if (!this._axisInitialized)
        return 0;
      object l = this.Axis.GetAxisValue(leftValue);
      object r = this.Axis.GetAxisValue(rightValue);
      int i = 0;
      for (object cur = l; cur != null && this.compareAxisValues(cur, r) == -1; cur = this.Axis.GetAxisValue(cur, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major))
        i++;
      return i;
    }

    /// <summary>
    /// Walks distance major ticks in the given direction from the value at from and returns the
    /// centre pixel of the tick reached. NaN means the axis is not ready, the start cannot be
    /// mapped, or the walk ran past an end. Distance 0 returns the snapped centre of from's own
    /// value. For example, with ticks every 20 pixels, from 40 with Next and distance 2 gives 80.
    /// </summary>
    internal double GetNextTickMarkFrom(double from, SliderTickMarkTraversalDirection direction, int distance)
    {
      if (!this._axisInitialized)
        return Double.NaN;
      object value = this.Axis.GetAxisValue(from);
      if (value == null)
        return Double.NaN;
      for (int i = 0; i < distance; i++)
      {
        value = this.Axis.GetAxisValue(value, direction, SliderTickMarkKind.Major);
        if (value == null)
          return Double.NaN;

      }
      return this.Axis.GetPositionForAxisValue(value, SliderAxisValueRangeEdges.Center);
    }

    internal double NextTickMark(double point)
    {
      return this.GetNextTickMarkFrom(point, SliderTickMarkTraversalDirection.Next, 1);
    }

    /// <summary>
    /// Snaps a pixel to the centre of the axis value it maps to, then clamps the result. Negative
    /// or NaN results become _minimumPosition, and results past _maximumPosition or infinite become
    /// _maximumPosition. NaN is returned only when the axis is not ready or cannot map the pixel.
    /// </summary>
    internal double GetNearestTickMark(double x)
    {
      if (this._axisInitialized)
      {
        object axisx = this.Axis.GetAxisValue(x);
        if (axisx == null)
          return Double.NaN;

        double pos = this.Axis.GetPositionForAxisValue(axisx, SliderAxisValueRangeEdges.Center);
        if (pos < 0 || double.IsNegativeInfinity(pos) || Double.IsNaN(pos))
          return this._minimumPosition;
        if (pos > this._maximumPosition || double.IsPositiveInfinity(pos) || double.IsInfinity(pos))
          return this._maximumPosition;
        return pos;
      }
      return Double.NaN;
    }
    /// <summary>
    /// Inclusive test: with SnapThreshold 10, a point at 48 snaps to a tick at 58 but not to one at
    /// 58.5.
    /// </summary>
    internal bool IsWithinSnapThreshold(double point, double snapPoint)
    {
      bool isWithinSnapThreshold = Math.Abs(point - snapPoint) <= this.SnapThreshold;
      return isWithinSnapThreshold;
    }
    #endregion
    #region Positioning methods
    /// <summary>
    /// Core positioning step. It takes the desired left and right pixels, rejects impossible
    /// ranges, snaps each changed side to its nearest tick when within SnapThreshold, and resizes
    /// the curtains. It does nothing until loading and axis validation have completed.
    /// </summary>
    internal void moveThumb(double newLeftValue, double newRightValue)
    {
      if (!this._loadingComplete || !this._axisInitialized)
        return;


      // The whole move is dropped when the range is narrower than one tick step from the new left
      // (allowing 0.4 pixels for rounding), narrower than minSliderSize, or inverted. Unless
      // needForSpeed, it is also dropped when both ends map to the same or crossed axis values.
      // For example, with ticks 20 apart, a 19.7-pixel range passes the step test and a 19.5-pixel
      // range fails it.
      if (newLeftValue < _minimumPosition)
        newLeftValue = _minimumPosition;
      //do we have a bad range? (size range or negative range)
      if ((newRightValue - newLeftValue) < (minThumbSelectionFrom(newLeftValue) - 0.4) || (newRightValue - newLeftValue < this.minSliderSize) ||
           newLeftValue > newRightValue || ((!needForSpeed) && (this.compareAxisValues(this.Axis.GetAxisValue(newLeftValue), this.Axis.GetAxisValue(newRightValue)) >= 0)))
        return;

      double newLeftPosition = newLeftValue;
      double snapLeft;
      // A side counts as changed only if its rounded pixel moved, so sub-pixel jitter neither
      // snaps nor resizes: a move from 79.6 to 80.4 rounds to 80 both times.
      bool leftThumbChanged = (Math.Abs(Math.Round(this._leftValue) - Math.Round(newLeftValue)) > 0.1);
      if (leftThumbChanged && !needForSpeed)
      {
        // With IsSelectionChangedWhileDragging on, the selection pixel takes the nearest tick even
        // when the thumb is beyond SnapThreshold and stays at the raw position. SelectionStart
        // therefore tracks ticks while the thumb follows the mouse.
        snapLeft = this.GetNearestTickMark(newLeftValue);
        if (snapLeft < _minimumPosition)
          snapLeft = _minimumPosition;
        if (this.IsWithinSnapThreshold(newLeftValue, snapLeft))
          newLeftPosition = snapLeft;
        if (this.IsSelectionChangedWhileDragging && snapLeft != this._selectionStart)
          this._selectionStart = snapLeft;
      }
      if (newRightValue > _maximumPosition)
        newRightValue = _maximumPosition;
      double newRightPosition = newRightValue;
      bool rightThumbChanged = (Math.Abs(Math.Round(this._rightValue) - Math.Round(newRightValue)) > 0.1);
      if (rightThumbChanged && !needForSpeed)
      {
        // Same as the left side for the right end; the variable snapLeft is reused to hold the
        // right snap point.
        snapLeft = this.GetNearestTickMark(newRightValue);
        if (snapLeft > _maximumPosition)
          snapLeft = _maximumPosition;
        if (this.IsWithinSnapThreshold(newRightValue, snapLeft))
          newRightPosition = snapLeft;
        if (this.IsSelectionChangedWhileDragging && snapLeft != this._selectionEnd)
          this._selectionEnd = snapLeft;
      }
      if (rightThumbChanged)
      {
        // The right curtain spans from the right selection point to the far end of the grid: grid
        // length minus the axis element's offset in the grid, the thumb pixel and the right
        // padding. It is floored at its size with the thumb at _maximumPosition, and at 0. For
        // example, grid 300, offset 10, position 250 and padding 5 give 35.
        double secondMinimumWidth = Math.Max(0, this.MainGrid.ActualSize - orientationPoint(ComponentArt.Silverlight.UI.Utils.Visual.PositionRelativeTo(this.AxisControl.HostControl, MainGrid.HostControl)) - this._maximumPosition - this.rightSelectionPadding);
        RightCurtain.Size = Math.Max(secondMinimumWidth, (MainGrid.ActualSize - orientationPoint(ComponentArt.Silverlight.UI.Utils.Visual.PositionRelativeTo(this.AxisControl.HostControl, MainGrid.HostControl)) - newRightPosition - this.rightSelectionPadding));
        // Records the thumb's actual position, snapped or not, which later moves and drag-end
        // snapping compare against.
        this._rightValue = newRightPosition;
      }
      if (leftThumbChanged)
      {
        this._leftValue = newLeftPosition;
        // The left curtain is the axis offset plus the thumb pixel minus the left padding, floored
        // at its size with the thumb at _minimumPosition. For example, offset 10, position 40 and
        // padding 6 give 44.
        double firstMinimumWidth = Math.Max(0, orientationPoint(ComponentArt.Silverlight.UI.Utils.Visual.PositionRelativeTo(this.AxisControl.HostControl, MainGrid.HostControl)) + _minimumPosition - this.leftSelectionPadding);

        LeftCurtain.Size = Math.Max(firstMinimumWidth, orientationPoint(ComponentArt.Silverlight.UI.Utils.Visual.PositionRelativeTo(this.AxisControl.HostControl, MainGrid.HostControl)) + newLeftPosition - this.leftSelectionPadding);
      }
    }
    /// <summary>
    /// Distance from the right selection point to the far end of the Thumb part. Subtracting it
    /// lets the right curtain meet the selection point rather than the thumb's outer edge; for
    /// example, a 100-pixel Thumb with the point at 92 gives 8.
    /// </summary>
    internal double rightSelectionPadding
    {
      get
      {
        return this.Thumb.ActualSize - orientationPoint(Visual.PositionRelativeTo(this.RightSelectionPoint.HostControl, Thumb.HostControl));
      }
    }

    /// <summary>
    /// Smallest pixel span allowed between the ends: both thumbs' lengths minus the parts lying
    /// outside the selection points. For example, thumbs of 12 each with paddings of 6 and 6 give
    /// 12.
    /// </summary>
    internal double minSliderSize
    {
      get
      {
        return this.LeftSlider.ActualSize + this.RightSlider.ActualSize - this.leftSelectionPadding - this.rightSelectionPadding;
      }
    }
    /// <summary>
    /// Offset of the left selection point from the start of the Thumb part, subtracted so the left
    /// curtain ends at that point.
    /// </summary>
    internal double leftSelectionPadding
    {
      get
      {
        return orientationPoint(Visual.PositionRelativeTo(this.LeftSelectionPoint.HostControl, Thumb.HostControl));
      }
    }
    #endregion
    #region Animation
    /// <summary>
    /// Default duration in milliseconds of a resize animation; AnimationTimeForConstantSpeed
    /// shortens it for short moves.
    /// </summary>
    private const int dN_minAnimationMS = 200;
    private int AnimationLength = dN_minAnimationMS;

    private void OnAnimationLengthChanged()
    {
    }
    #region SelectionBackground
    /// <summary>
    /// Identifies the SelectionBackground dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectionBackgroundProperty = DependencyProperty.Register(
        "SelectionBackground",
        typeof(Brush),
        typeof(RangeSlider),
        new PropertyMetadata(
            new PropertyChangedCallback(OnSelectionBackgroundPropertyChanged)));
		/// <summary>
		/// Gets the brush to sue for the background of the selected values on the RangeSlider.
		/// </summary>
		public Brush SelectionBackground
		{
			get { return (Brush)GetValue(SelectionBackgroundProperty); }
			set { SetValue(SelectionBackgroundProperty, value); }
		}

		private static void OnSelectionBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnSelectionBackgroundChanged();
				c.OnPropertyChanged("SelectionBackground");
			}
		}
		private void OnSelectionBackgroundChanged()
		{

		}

    #endregion
    private void sb_Completed(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Animated counterpart of moveThumb, used for the drag-end snap when AnimateSnaps is set;
    /// without a ResizingAnimation it simply calls moveThumb. A running storyboard is stopped first
    /// so the new key frames start from the current curtain sizes.
    /// </summary>
    internal void animateThumb(double newLeftValue, double newRightValue, bool snap)
    {
      if (!this._loadingComplete || !this._axisInitialized)
        return;
      if (ResizingAnimation == null)
      {
        moveThumb(newLeftValue, newRightValue);
        return;
      }
      if (ResizingAnimation.GetCurrentState() == ClockState.Active) // make sure the animation is stopped before we start another one
      {
        ResizingAnimation.Stop();
      }
      if (snap)
      {
        newLeftValue = this.GetNearestTickMark(newLeftValue);
        newRightValue = this.GetNearestTickMark(newRightValue);
      }



      // End frames get the target curtain sizes and start frames the current ones; the right
      // target is grid length minus position minus padding. This method itself does not update
      // _leftValue or _rightValue.
      LeftEndFrame.Value = newLeftValue - this.leftSelectionPadding;
      LeftEndFrame.KeyTime = AnimationTimeForConstantSpeed(_leftValue, newLeftValue);


      LeftStartFrame.Value = LeftCurtain.ActualSize;
      RightStartFrame.Value = RightCurtain.ActualSize;

      RightEndFrame.Value = this.MainGrid.ActualSize - newRightValue - this.rightSelectionPadding;
      RightEndFrame.KeyTime = AnimationTimeForConstantSpeed(this._rightValue, newRightValue);

      ResizingAnimation.Begin();
    }

    /// <summary>
    /// Moves shorter than half a tick step get time = AnimationLength × distance ÷ step ÷ 1.5. For
    /// example, a 6-pixel move with 20-pixel steps gives 200×6/20/1.5 = 40 ms, while a move of 10
    /// pixels or more, or no move, gets the full 200 ms.
    /// </summary>
    private KeyTime AnimationTimeForConstantSpeed(double startValue, double endValue)
    {
      // if the slider has only moved a short distance, close to constant speed is desirable.
      // assume constant speed is maintained when slider goes from current position to next tick mark in AnimationLength milliseconds.
      // if the slider has moved less than 50% of that distance, cut the animation time accordingly.
      if ((startValue != endValue) && Math.Abs(startValue - endValue) < this.minThumbSelectionFrom(this._leftValue) / 2)
      {
        return KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds((int)(AnimationLength * Math.Abs(startValue - endValue) / this.minThumbSelectionFrom(this._leftValue) / 1.5)));
      }
      return KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(this.AnimationLength));
    }
    /// <summary>
    /// Width of one tick step starting at the tick nearest leftValue; for example, ticks at 40 and
    /// 60 with leftValue 43 give 20. With needForSpeed it is 0. At the last tick the result is NaN,
    /// and moveThumb's less-than test against NaN is false, so the step minimum does not apply
    /// there.
    /// </summary>
    internal double minThumbSelectionFrom(double leftValue)
    {
      if (!needForSpeed)
      {
        leftValue = this.GetNearestTickMark(leftValue);
        return GetNextTickMarkFrom(leftValue, SliderTickMarkTraversalDirection.Next, 1) - leftValue;
      }
      else
      {
        return 0;
      }
    }
    /// <summary>
    /// True only when SnapThreshold is below 1, tooltips are off and the selection is committed
    /// only at drag end. moveThumb then skips tick lookups and axis comparisons, and CentreDragging
    /// moves both ends directly.
    /// </summary>
    private bool needForSpeed
    {
      get
      {
        return ((this.SnapThreshold < 1 && !this.ShowTooltip) && (!this.IsSelectionChangedWhileDragging));
      }
    }
    #endregion
    #region Private helper methods
    /// <summary>
    /// Picks the coordinate along the slider: X when horizontal, Y when vertical.
    /// </summary>
    internal double orientationPoint(Point p)
    {
      if (this.Orientation == Orientation.Horizontal)
        return p.X;
      return p.Y;
    }
    /// <summary>
    /// Compares raw pixels after rounding, so 20.4 and 19.6 both round to 20 and compare equal.
    /// </summary>
    internal static int comparePixels(double x, double y)
    {
      return Math.Round(x).CompareTo(Math.Round(y));
    }
    #endregion
    #region IScrollable implementation
    /// <summary>
    /// Reached through the wheel helper that loading enables for IScrollable elements. Wheel up
    /// (positive Delta) shifts both ends one major tick back and wheel down one tick forward; if
    /// either end has no such neighbour, nothing moves.
    /// </summary>
    void IScrollable.Scroll(ComponentArt.Silverlight.UI.Utils.MouseWheelEventArgs e)
    {
      if (!this.MouseWheelEnabled || !this._axisInitialized)
        return;
      // The wheel event is marked handled before the neighbour checks, so wheel input over the
      // slider is consumed even when the range cannot shift.
      e.Handled = true;
      object newLeft = (e.Delta > 0 ? this.Axis.GetAxisValue(this.SelectionStart, SliderTickMarkTraversalDirection.Previous, SliderTickMarkKind.Major) : this.Axis.GetAxisValue(this.SelectionStart, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major));
      if (newLeft == null)
      {
        return;
      }
      object newRight = (e.Delta > 0 ? this.Axis.GetAxisValue(this.SelectionEnd, SliderTickMarkTraversalDirection.Previous, SliderTickMarkKind.Major) : this.Axis.GetAxisValue(this.SelectionEnd, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major));
      if (newRight == null)
      {
        return;
      }
      object oldStart = this.SelectionStart;
      object oldEnd = this.SelectionEnd;
      // moveThumb places both thumbs. With IsSelectionChangedWhileDragging on, it also writes the
      // snapped pixels into _selectionStart and _selectionEnd, and so into SelectionStart and
      // SelectionEnd.
      moveThumb(this.Axis.GetPositionForAxisValue(newLeft, SliderAxisValueRangeEdges.Center), this.Axis.GetPositionForAxisValue(newRight, SliderAxisValueRangeEdges.Center));

      // Moving back assigns the start first and moving forward assigns the end first, so at no
      // point between the two assignments does the start lie past the end.
      if (!this.IsSelectionChangedWhileDragging) // if drag events are not being handled, we need to update these value changes
      {
        if (e.Delta > 0)
        {
          this.SelectionStart = newLeft;
          this.SelectionEnd = newRight;
        }
        else
        {
          this.SelectionEnd = newRight;
          this.SelectionStart = newLeft;
        }
      }
      // This path raises SelectionChanged only, not SelectionChanging.
      if (this.SelectionChanged != null)
      {
        this.SelectionChanged(this, new RangeSliderSelectionChangedEventArgs(oldStart, newLeft, oldEnd, newRight));
      }
      // Deferred with BeginInvoke so it runs after the current wheel handling, once the thumb has
      // moved. It needs both ShowTooltip and a fade-out storyboard, shows the range briefly and
      // fades at 0.35 speed.
      this.Dispatcher.BeginInvoke(ComponentArt.Silverlight.UI.Utils.Tools.Action(delegate()
      {
        if (ShowTooltip && this.TooltipFadeOutAnimation != null)
        {
          Point p = Visual.PositionRelativeTo(this.Thumb.HostControl, null);
          if (this.Orientation == Orientation.Horizontal)
          {
            p.X += this.Thumb.ActualSize / 2;
          }
          else
            p.Y += this.Thumb.ActualSize / 2;

          displayTooltip(String.Format("{0} – {1}", newLeft, newRight), p, e.Position, RangeSliderDragPoint.WholeSlider);
          TooltipFadeOutAnimation.SpeedRatio = .35;
          hideTooltip();
        }
      }));
    }
    #endregion

    #endregion
    #endregion
		#region Axis
		/// <summary>
		/// Identifies the Axis dependency property.
		/// </summary>
		public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
      "Axis",
      typeof(ISliderAxis),
      typeof(RangeSlider),
      new PropertyMetadata(
        new PropertyChangedCallback(OnAxisPropertyChanged)));

		/// <summary>
		/// Gets or sets the axis which translates axis numeric position values to the type of values displayed on the RangeSlider, or vice-versa.
		/// </summary>
		public ISliderAxis Axis
		{
			get { return (ISliderAxis)GetValue(AxisProperty); }
			set { SetValue(AxisProperty, value); }
		}

		/// <summary>
		/// Unhooks the old axis before OnAxisChanged hooks the new one, so a replaced axis no
		/// longer drives this slider.
		/// </summary>
		private static void OnAxisPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
        if (e.OldValue != null)
          (e.OldValue as ISliderAxis).AxisChanged -= new EventHandler(c.Axis_AxisChanged);
        c.OnAxisChanged();
        c.OnPropertyChanged("Axis");
			}
		}
		/// <summary>
		/// Clears cached extrema, places the axis as the container's content and subscribes to
		/// AxisChanged; removing before adding avoids double subscription when this runs
		/// repeatedly. The slider's Orientation is pushed to the axis, and a FrameworkElement axis
		/// becomes the reference element for pixel offsets. Validation happens later, in
		/// Axis_AxisChanged.
		/// </summary>
		private void OnAxisChanged()
		{
      resetCachedAxisData();
      if (AxisContainer != null) //apparently this can be null if we're early in the loading process.
      {
        (AxisContainer.HostControl as ContentControl).Content = Axis;
      }
      if (Axis != null)
      {
        Axis.AxisChanged -= new EventHandler(Axis_AxisChanged);
        Axis.AxisChanged += new EventHandler(Axis_AxisChanged);
        Axis.AxisOrientation = this.Orientation;
        if (Axis is FrameworkElement)
        {
          AxisControl = new OrientExpress(this, Axis as FrameworkElement);
        }
      }
		}
    #region HIP Events & methods related to Axis
    /// <summary>
    /// Responds to the axis reporting a change: it revalidates the axis, completes loading on the
    /// first call, and normalises the selection so both ends are valid, distinct axis values.
    /// </summary>
    private void Axis_AxisChanged(object sender, EventArgs e)
    {
      resetCachedAxisData();
      // The axis counts as usable only if it has a minimum and a maximum, the minimum maps to a
      // valid pixel, and mapping that pixel back does not throw. Any exception marks the axis
      // unusable instead of propagating.
      bool axisInitialized = true;
      try
      {
        object min = Axis.GetAxisMinimum();
        if (min == null || Axis.GetAxisMaximum() == null)
        {
          axisInitialized = false;
        }
        else
        {
          double minPixel = Axis.GetPositionForAxisValue(min, SliderAxisValueRangeEdges.Center);
          if (!RangeSlider.isValidPosition(minPixel))
          {
            axisInitialized = false;
          }
          Axis.GetAxisValue(minPixel);
        }
      }
      catch
      {
        axisInitialized = false;
      }
      this._axisInitialized = axisInitialized;
      // The first AxisChanged can arrive before the container's first SizeChanged; whichever comes
      // first sets _loadingComplete and enables wheel handling.
      if (!_loadingComplete)
      {
        _loadingComplete = true;
        if (Application.Current != null)
          ComponentArt.Silverlight.UI.Utils.MouseWheel.EnableIScrollableOnly(Application.Current.RootVisual);
        OnAnimationLengthChanged();
      }
      object oldSelectionStart;
      object oldSelectionEnd;
      if (this._axisInitialized)
      {
        bool requiresChange = false;
        oldSelectionStart = this.SelectionStart;
        oldSelectionEnd = this.SelectionEnd;
        // A missing or off-axis end falls back to Maximum and a missing or off-axis start to
        // Minimum. In that case the rounding and widening below are skipped.
        if (this.SelectionEnd == null || !RangeSlider.isValidPosition(this.Axis.GetPositionForAxisValue(this.SelectionEnd, SliderAxisValueRangeEdges.Center)))
        {
          this.SelectionEnd = this.Maximum;
          requiresChange = true;
        }
        if (this.SelectionStart == null || !RangeSlider.isValidPosition(this.Axis.GetPositionForAxisValue(this.SelectionStart, SliderAxisValueRangeEdges.Center)))
        {
          this.SelectionStart = this.Minimum;
          requiresChange = true;
        }

        if (!requiresChange)
        {
          object newStart = null;
          object newEnd = null;
          double endPos=-1;
          double startPos=-1;
          // Round-trips each end through its pixel so that both become exact axis values, namely
          // whatever the axis returns for that pixel.
          endPos = Axis.GetPositionForAxisValue(this.SelectionEnd, SliderAxisValueRangeEdges.Center);
          startPos = Axis.GetPositionForAxisValue(this.SelectionStart, SliderAxisValueRangeEdges.Center);
          newEnd = Axis.GetAxisValue(endPos);
          newStart = Axis.GetAxisValue(startPos);
          // When both ends land on the same value, the range is widened by one tick: the end
          // nearer that tick's centre stays, and the other moves one tick outward. At an axis end
          // the widening goes the other way, falling back to the axis extremum. For example, with
          // start at 38, end at 41 and a shared tick at 40, |40−38| > |40−41|, so the start moves
          // to the previous tick.
          if (this.compareAxisValues(newStart, newEnd) == 0)
          {
            double middle = Axis.GetPositionForAxisValue(newStart, SliderAxisValueRangeEdges.Center);
            if (Math.Abs(middle - startPos) > Math.Abs(middle - endPos))
            {
              newStart = Axis.GetAxisValue(newStart, SliderTickMarkTraversalDirection.Previous, SliderTickMarkKind.Major);
              if (newStart == null)
              {
                newStart = newEnd;
                newEnd = Axis.GetAxisValue(newStart, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major);
                if (newEnd == null)
                {
                  newEnd = this.Axis.GetAxisMaximum();
                }
              }
            }
            else
            {
              newEnd = Axis.GetAxisValue(newStart, SliderTickMarkTraversalDirection.Next, SliderTickMarkKind.Major);
              if (newEnd == null)
              {
                newEnd = newStart;
                newStart = Axis.GetAxisValue(newStart, SliderTickMarkTraversalDirection.Previous, SliderTickMarkKind.Major);
                if (newStart == null)
                {
                  newStart = this.Axis.GetAxisMinimum();
                }
              }
            }
            requiresChange = true;
          }
          if (!requiresChange)
          {
            requiresChange = (this.compareAxisValues(this.SelectionStart, newStart) != 0 || this.compareAxisValues(this.SelectionEnd, newEnd) != 0);
          }

          this.SelectionEnd = newEnd;
          this.SelectionStart = newStart;
        }

        // SelectionChanged is raised on every usable axis change. The two change methods are
        // called explicitly because assigning an equal value may raise no property callback, yet
        // the thumbs may still need moving for the new axis scale.
        this.FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(oldSelectionStart, this.SelectionStart, oldSelectionEnd, this.SelectionEnd));
        this.OnSelectionEndChanged();
        this.OnSelectionStartChanged();
      }

    }
    #endregion
    #region Mouse Wheel Event Methods
    #region MouseWheelEnabled
    /// <summary>
    /// Identifies the MouseWheelEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty MouseWheelEnabledProperty = DependencyProperty.Register(
        "MouseWheelEnabled",
        typeof(bool),
        typeof(RangeSlider),
        new PropertyMetadata(
        true,
            new PropertyChangedCallback(OnMouseWheelEnabledPropertyChanged)));
		/// <summary>
		/// Determines whether to enable movement of the extrema of the RangeSlider via the mouse wheel.
		/// </summary>
		public bool MouseWheelEnabled
		{
			get { return (bool)GetValue(MouseWheelEnabledProperty); }
			set { SetValue(MouseWheelEnabledProperty, value); }
		}
		private static void OnMouseWheelEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeSlider c = d as RangeSlider;
			if (c != null)
			{
				c.OnPropertyChanged("MouseWheelEnabled");
			}
		}
	#endregion
    #endregion
    #endregion
    #region Event Handlers
    private void Mouse_DoubleClick(object sender, ComponentArt.Silverlight.UI.Utils.Mouse.DoubleClickEventArgs e)
    {
      // Mouse.DoubleClick is raised for every registered element; only this slider's own
      // clicks are passed on.
      if (sender == this && MouseDoubleClick != null)
        MouseDoubleClick(this, e);
    }

    /// <summary>
    /// Registers a click with the double-click tracker when the left mouse button is released.
    /// </summary>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // Every left-button release is passed to the click tracker with its root-relative position.
      ComponentArt.Silverlight.UI.Utils.Mouse.RegisterClick(this, e.GetPosition(null));
    }
    #endregion
    #region Fields
    /// <summary>
    /// _loadingComplete is set by the first AxisChanged or axis-container SizeChanged and gates
    /// moveThumb and the selection callbacks. _axisInitialized holds the result of the last
    /// validation in Axis_AxisChanged and gates axis lookups.
    /// </summary>
    bool _loadingComplete = false;
    internal bool _axisInitialized = false;
    #endregion
    #region Internal variables
    /// <summary>
    /// Last known mouse position during a drag. The Thumb path builds it from the drag start
    /// offsets plus each change, and the mouse path from GetPosition(null). It is passed to
    /// displayTooltip as the mouse position.
    /// </summary>
    Point absoluteMouseDraggingPosition;
    /// <summary>
    /// Pixel limit for a single-thumb drag, one tick short of the opposite selected end, so a
    /// dragged thumb cannot close the range.
    /// </summary>
    double minPositionForSingleSliderMove;
    /// <summary>
    /// Running mouse position along the slider in axis-element coordinates, advanced by each drag
    /// delta.
    /// </summary>
    double prevMouseDragPosition;
    #region dragging variables
    #region LeftThumb variables
    /// <summary>
    /// Thumb pixel at drag start; CentreDragCompleted compares it with the final left pixel to
    /// decide whether to raise SelectionChanged and to rebuild the old values.
    /// </summary>
    internal double startingValue;
    #endregion
    #endregion
    internal bool LeftSliderMouseDown = false;
    internal bool RightSliderMouseDown = false;
    #region OldStyle variables
    #region Centre Thumb variables
    bool scrubberMouseDown = false;
    /// <summary>
    /// Offset of the grab point from the selection point. It is subtracted from the running mouse
    /// position so that the selection point keeps its distance from the cursor.
    /// </summary>
    internal double thumbMousePos;
    /// <summary>
    /// Length of the Thumb part when a centre drag starts, used to derive the right end from the
    /// left.
    /// </summary>
    double draggedThumbSize;
    private RangeSlider.OrientExpress AxisControl;
    /// <summary>
    /// Current thumb positions in pixels, updated only by moveThumb. During a drag they can differ
    /// from the selection pixels, which follow ticks.
    /// </summary>
    internal double _leftValue = 0;
    internal double _rightValue = 0;
    double prevMousePos;
    /// <summary>
    /// Chooses animateThumb over moveThumb for the drag-end snap.
    /// </summary>
    bool AnimateSnaps = false;
    /// <summary>
    /// Number of tick steps the range spanned when the centre drag started; CentreDragging keeps
    /// the range at this width.
    /// </summary>
    int startingSelectedTickMarkCount = 0;
    #endregion
    #endregion
    #endregion
    #region Drag Event Handling
    #region Drag for the left thumb
    /// <summary>
    /// Records start-thumb drag state: the mouse position along the axis element, the grab offset
    /// from the left selection point, and the furthest pixel the start may reach.
    /// </summary>
    private void LeftDragStarted(Point mousePosition)
    {
      if (!_axisInitialized)
      {
        return;
      }
      startingValue = _leftValue;
      prevMouseDragPosition = orientationPoint(Visual.PointRelativeTo(mousePosition, AxisControl.HostControl));
      // For example, with ticks every 20 pixels and _selectionEnd at 120, the limit is 100. When
      // there is no previous tick the result is NaN, which LeftDragging ignores through its
      // isValidPosition check.
      minPositionForSingleSliderMove = this.GetNextTickMarkFrom(_selectionEnd, SliderTickMarkTraversalDirection.Previous, 1);
      thumbMousePos = orientationPoint(Visual.PointRelativeTo(mousePosition, LeftSelectionPoint.HostControl));
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(LeftSlider.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += LeftSlider.ActualSize / 2;
        else
          pos.Y += LeftSlider.ActualSize / 2;
        displayTooltip(String.Format("{0}", this.SelectionStart), pos, mousePosition, RangeSliderDragPoint.SelectionStart);
      }
    }

    /// <summary>
    /// Turns each delta into a desired start pixel, clamps it between _minimumPosition and the
    /// single-thumb limit, and moves only the left thumb while the right stays at _selectionEnd.
    /// Events fire only when the axis value under the thumb changes.
    /// </summary>
    private void LeftDragging(double delta, Point absoluteMousePosition)
    {
      if (!_axisInitialized)
      {
        return;
      }
      object oldStart = this.Axis.GetAxisValue(_leftValue);
      prevMouseDragPosition += delta;
      // For example, a grab offset of 4 and a running position of 61 moved by +3 to 64 give a
      // desired pixel of 60.
      double pixelValue = prevMouseDragPosition - thumbMousePos;
      if (pixelValue < this._minimumPosition) { pixelValue = this._minimumPosition; }
      if (isValidPosition(minPositionForSingleSliderMove) && pixelValue > minPositionForSingleSliderMove) { pixelValue = minPositionForSingleSliderMove; }
      moveThumb(pixelValue, _selectionEnd);
      object axisValue = this.Axis.GetAxisValue(_leftValue);
      // SelectionChanging is raised on each change, and SelectionChanged as well when
      // IsSelectionChangedWhileDragging is on; otherwise SelectionChanged waits for
      // LeftDragCompleted.
      if (compareAxisValues(oldStart, axisValue) != 0)
      {
        FireSelectionChangingEvent(new RangeSliderSelectionChangedEventArgs(oldStart, axisValue, SelectionEnd, SelectionEnd));
        if (this.IsSelectionChangedWhileDragging)
        {
          FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(oldStart, axisValue, SelectionEnd, SelectionEnd));
        }
      }
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(LeftSlider.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += LeftSlider.ActualSize / 2;
        else
          pos.Y += LeftSlider.ActualSize / 2;
        displayTooltip(String.Format("{0}", axisValue), pos, absoluteMousePosition, RangeSliderDragPoint.SelectionStart);
      }
    }

    /// <summary>
    /// Snaps the start thumb to its nearest tick, animated when AnimateSnaps is set. When the
    /// selection was not updated during the drag, it commits _leftValue through the _selectionStart
    /// setter and raises the deferred SelectionChanged. The tooltip is hidden last.
    /// </summary>
    private void LeftDragCompleted()
    {
      double pixelValue = GetNearestTickMark(_leftValue);
      if (pixelValue != _leftValue)
      {
        if (this.AnimateSnaps)
        {
          animateThumb(pixelValue, _selectionEnd, true);
        }
        else
        {
          this.moveThumb(pixelValue, _selectionEnd);
        }
      }
      if (!IsSelectionChangedWhileDragging)
      {
        object oldStart = SelectionStart;
        _selectionStart = _leftValue;
        FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(oldStart, SelectionStart, SelectionEnd, SelectionEnd));
      }
      hideTooltip();

    }
    #endregion
    #region Drag for the right thumb
    /// <summary>
    /// Mirror of LeftDragStarted for the end thumb: the limit is one tick after _selectionStart,
    /// and the grab offset is measured from the right selection point.
    /// </summary>
    private void RightDragStarted(Point mousePosition)
    {
      if (!_axisInitialized)
      {
        return;
      }
      startingValue = _rightValue;
      prevMouseDragPosition = orientationPoint(Visual.PointRelativeTo(mousePosition, AxisControl.HostControl));
      minPositionForSingleSliderMove = this.GetNextTickMarkFrom(_selectionStart, SliderTickMarkTraversalDirection.Next, 1);
      thumbMousePos = orientationPoint(Visual.PointRelativeTo(mousePosition, RightSelectionPoint.HostControl));
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(RightSlider.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += RightSlider.ActualSize / 2;
        else
          pos.Y += RightSlider.ActualSize / 2;
        displayTooltip(String.Format("{0}", this.SelectionEnd), pos, mousePosition, RangeSliderDragPoint.SelectionEnd);
      }
    }

    /// <summary>
    /// Mirror of LeftDragging with the clamps reversed: at most _maximumPosition and at least the
    /// single-thumb limit, moving only the right thumb while the left stays at _selectionStart.
    /// </summary>
    private void RightDragging(double delta, Point absoluteMousePosition)
    {
      object oldEnd = this.Axis.GetAxisValue(_rightValue);
      prevMouseDragPosition += delta;
      double pixelValue = prevMouseDragPosition - thumbMousePos;
      if (pixelValue > this._maximumPosition) { pixelValue = this._maximumPosition; }
      if (isValidPosition(minPositionForSingleSliderMove) && pixelValue < minPositionForSingleSliderMove) { pixelValue = minPositionForSingleSliderMove; }
      moveThumb(_selectionStart, pixelValue);
      object axisValue = this.Axis.GetAxisValue(_rightValue);
      if (compareAxisValues(oldEnd, axisValue) != 0)
      {
        FireSelectionChangingEvent(new RangeSliderSelectionChangedEventArgs(this.SelectionStart, this.SelectionStart, oldEnd, axisValue));
        if (this.IsSelectionChangedWhileDragging)
        {
          FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(this.SelectionStart, this.SelectionStart, oldEnd, axisValue));
        }
      }
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(RightSlider.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += RightSlider.ActualSize / 2;
        else
          pos.Y += RightSlider.ActualSize / 2;
        displayTooltip(String.Format("{0}", axisValue), pos, absoluteMousePosition, RangeSliderDragPoint.SelectionEnd);
      }
    }

    /// <summary>
    /// Mirror of LeftDragCompleted for the end: it snaps the right thumb, then commits _rightValue
    /// and raises SelectionChanged if that was deferred.
    /// </summary>
    private void RightDragCompleted()
    {
      double pixelValue = this.GetNearestTickMark(this._rightValue);
      if (pixelValue != this._rightValue)
      {
        if (AnimateSnaps)
        {
          animateThumb(this._selectionStart, pixelValue, true);
        }
        else
        {
          this.moveThumb(this._selectionStart, pixelValue);
        }

      }
      if (!IsSelectionChangedWhileDragging)
      {
        object oldEnd = SelectionEnd;
        _selectionEnd = _rightValue;
        FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(this.SelectionStart, this.SelectionStart, oldEnd, SelectionEnd));
      }
      hideTooltip();
    }
    #endregion
    #region Drag for the centre thumb
    /// <summary>
    /// Starts a whole-range drag. It saves the Thumb part's length, the grab offset from the left
    /// selection point, the running mouse position, the starting left pixel, and the number of tick
    /// steps the range spans, which CentreDragging keeps constant.
    /// </summary>
    private void CentreDragStarted(Point mousePosition)
    {
      if (!_axisInitialized)
      {
        return;
      }
      draggedThumbSize = Thumb.ActualSize;
      thumbMousePos = orientationPoint(Visual.PointRelativeTo(mousePosition, LeftSelectionPoint.HostControl));
      prevMouseDragPosition = orientationPoint(Visual.PointRelativeTo(mousePosition, this.AxisControl.HostControl));
      startingValue = _leftValue;
      startingSelectedTickMarkCount = this.SelectedTickMarksCount(_leftValue, _rightValue);
      prevMousePos = orientationPoint(Visual.PointRelativeTo(mousePosition, this.AxisControl.HostControl));
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(Thumb.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += Thumb.ActualSize / 2;
        else
          pos.Y += Thumb.ActualSize / 2;
        displayTooltip(String.Format("{0} – {1}", this.SelectionStart, this.SelectionEnd), pos, mousePosition, RangeSliderDragPoint.WholeSlider);
      }
    }

    /// <summary>
    /// Moves both ends together: the left pixel follows the mouse and the right is derived from it.
    /// When the right end would pass _maximumPosition, the whole range is shifted back.
    /// </summary>
    private void CentreDragging(double delta, Point absoluteMousePosition)
    {
      prevMouseDragPosition += delta;
      double pixelValue = prevMouseDragPosition - thumbMousePos;
      if (pixelValue < this._minimumPosition) { pixelValue = this._minimumPosition; }
      // For example, left 50, thumb length 100 and paddings of 6 and 8 give a right end of
      // 50+100−6−8 = 136.
      double rightOffset = pixelValue + draggedThumbSize - this.leftSelectionPadding - this.rightSelectionPadding;
      if (rightOffset > this._maximumPosition)
      {
        pixelValue -= rightOffset - this._maximumPosition;
        rightOffset = this._maximumPosition;
      }
      // Without snapping or tick bookkeeping, both pixels go straight to moveThumb.
      if (needForSpeed)
      {
        moveThumb(pixelValue, rightOffset);
        return;
      }
      double snapPoint = this.GetNearestTickMark(pixelValue);



      // we don't want to jump rapidly around across a large space just because we're drawing near to some new increment location.

      if (IsWithinSnapThreshold(pixelValue, snapPoint))
      {
        // Near a tick, the left end snaps to it and the right end goes the starting number of
        // ticks further on. Past the axis end, the right end is pinned to the maximum and the left
        // end is counted back from it. If the tick count then differs, this delta is ignored and a
        // later one is awaited.
        rightOffset = GetNextTickMarkFrom(snapPoint, SliderTickMarkTraversalDirection.Next, startingSelectedTickMarkCount);
        if (!isValidPosition(rightOffset))
        {
          rightOffset = this._maximumPosition;
          snapPoint = GetNextTickMarkFrom(rightOffset, SliderTickMarkTraversalDirection.Previous, startingSelectedTickMarkCount);
        }
        if (this.SelectedTickMarksCount(snapPoint, rightOffset) != startingSelectedTickMarkCount)
        {
          return; // need to wait until the lines up the same width as where it started
        }

      }
      // now we need to do some transitions between ticks to make sure the widths of the sliders don't jump around and maintain a constant range.
      else
      {
        #region calculate desired precise ticks
        // here's the (quite effective) way we're performing the transition without requiring quite so many jarring transitions
        // thumb goes from: left tick a1, right tick a1+n --> (no tick) --> left tick a2, right tick a2+n
        //                                           ^        ^
        // such that, order a1, a1+n, a2, a2+n is preserved and thumb follows ^
        // tick placement goes more or less like so: a1, a2, a2+n, a1+n at the same time

        double leftTick = GetNextTickMarkFrom(snapPoint, SliderTickMarkTraversalDirection.Previous, 1);
        // Between ticks, leftTick is the tick before the snap point. With no earlier tick, the
        // drag continues only when the snap point is the minimum itself.
        if (!isValidPosition(leftTick))
        {
          if (comparePixels(snapPoint, this._minimumPosition) == 0)
          {
            leftTick = _minimumPosition;
            snapPoint = GetNextTickMarkFrom(leftTick, SliderTickMarkTraversalDirection.Next, startingSelectedTickMarkCount);
          }
          else
            return; // no valid position backward - can't do anything until then
        }
        // rightTick lies the starting number of ticks after leftTick, and lowerPrecise and
        // upperPrecise are the ticks just after leftTick and rightTick. If any of them is missing,
        // the delta is ignored.
        double rightTick = GetNextTickMarkFrom(leftTick, SliderTickMarkTraversalDirection.Next, startingSelectedTickMarkCount);
        if (!isValidPosition(rightTick))
        {
          return; // we are trying to skip ahead by x ticks, there are not x ticks past this left tick, so we can't respond to the drag
        }

        double lowerPrecise = NextTickMark(leftTick);
        if (!isValidPosition(lowerPrecise))
        {
          return; // we are trying to skip ahead by x ticks, there are not x+1 ticks past this left tick, so we can't respond to the drag
        }

        double upperPrecise = NextTickMark(rightTick);
        if (!isValidPosition(upperPrecise))
        {
          return;
        }
        // still necessary!!
        if (SelectedTickMarksCount(lowerPrecise, upperPrecise) != startingSelectedTickMarkCount)
        {
          return; // need to wait until the lines up the same width as where it started
        }
        #endregion calculate desired precise ticks
        // snap point is in the direction of the new left value its fractional distance into its bracket
        double designedFactor = (pixelValue - leftTick) / (lowerPrecise - leftTick);
        // map rightOffset across the equivalent bracket on the right scale
        rightOffset = rightTick + (upperPrecise - rightTick) * designedFactor;

        // The right end moves through its bracket by the same fraction the left has moved through
        // its own. For example, leftTick 40, lowerPrecise 60 and pixelValue 45 give 0.25, so with
        // rightTick 100 and upperPrecise 120 the right end goes to 105. An overshoot past the
        // maximum shifts both ends back.
        if (rightOffset > this._maximumPosition)
        {
          // we're going too far, so correct for this by shifting the whole thumb back
          pixelValue -= (rightOffset - this._maximumPosition);
          rightOffset = this._maximumPosition;
        }
      }

      // Old values are captured before the move so the events can report the change: the old start
      // comes from the thumb pixel and the old end from SelectionEnd.
      object oldLeftValue = this.Axis.GetAxisValue(_leftValue);
      object oldEndValue = this.SelectionEnd;
      moveThumb(pixelValue, rightOffset);

      object axisValue = this.Axis.GetAxisValue(_leftValue);
      object axisEndValue = this.Axis.GetAxisValue(_rightValue);
      // Events depend only on a change of the start value. SelectionChanged reports SelectionStart
      // and SelectionEnd, which moveThumb has already updated when IsSelectionChangedWhileDragging
      // is on.
      if (compareAxisValues(oldLeftValue, axisValue) != 0)
      {
        FireSelectionChangingEvent(new RangeSliderSelectionChangedEventArgs(oldLeftValue, axisValue, oldEndValue, axisEndValue));
        if (this.IsSelectionChangedWhileDragging)
        {
          FireSelectionChangedEvent(new RangeSliderSelectionChangedEventArgs(oldLeftValue, this.SelectionStart, oldEndValue, this.SelectionEnd));
        }
      }
      if (ShowTooltip)
      {
        Point pos = Visual.PositionRelativeTo(Thumb.HostControl, null);
        if (Orientation == Orientation.Horizontal)
          pos.X += Thumb.ActualSize / 2;
        else
          pos.Y += Thumb.ActualSize / 2;
        displayTooltip(String.Format("{0} – {1}", axisValue, axisEndValue), pos, absoluteMousePosition, RangeSliderDragPoint.WholeSlider);
      }
    }

    /// <summary>
    /// Snaps both ends to their nearest ticks. If the start snaps backward while the end snaps
    /// forward, the end is pulled back a tick, and vice versa, so the snapped range keeps its tick
    /// count instead of gaining or losing one.
    /// </summary>
    private void CentreDragCompleted()
    {
      double pixelValue = GetNearestTickMark(_leftValue);
      double endPixelValue = GetNearestTickMark(_rightValue);
      if (pixelValue != _leftValue)
      {
        if (pixelValue < _leftValue && endPixelValue > _rightValue)
        {
          endPixelValue = GetNextTickMarkFrom(endPixelValue, SliderTickMarkTraversalDirection.Previous, 1);
        }
        else if (pixelValue > _leftValue && endPixelValue < _rightValue)
        {
          endPixelValue = GetNextTickMarkFrom(endPixelValue, SliderTickMarkTraversalDirection.Next, 1);
        }
        moveThumb(pixelValue, endPixelValue);
      }
      // When the selection was not updated during the drag, both pixels are committed now.
      // SelectionChanged fires only if the start moved by at least a rounded pixel, and the old
      // end is rebuilt from the starting pixel plus the current width: start 40, left 80, right
      // 140 gives an old end at 100.
      if (!IsSelectionChangedWhileDragging)
      {
        _selectionStart = _leftValue;
        _selectionEnd = _rightValue;
        if (this.SelectionChanged != null && ComponentArt.Silverlight.UI.Input.RangeSlider.comparePixels(startingValue, _leftValue) != 0)
        {
          SelectionChanged(this, new RangeSliderSelectionChangedEventArgs(this.Axis.GetAxisValue(startingValue), this.SelectionStart, this.Axis.GetAxisValue(_rightValue - _leftValue + startingValue), this.SelectionEnd));
        }
      }
      hideTooltip();
    }
    #endregion

    #region Thumb Drag Events
    private void LeftSlider_DragStarted(object sender, DragStartedEventArgs e)
    {
      absoluteMouseDraggingPosition = new Point(e.HorizontalOffset, e.VerticalOffset);
      // Only an enabled start Thumb runs the drag-start bookkeeping in LeftDragStarted.
      if ((this.LeftSlider.HostControl as Thumb).IsEnabled)
      {
        LeftDragStarted(absoluteMouseDraggingPosition);
      }
    }

    private void LeftSlider_DragDelta(object sender, DragDeltaEventArgs e)
    {
      // Only the change along the slider's orientation moves the thumb; both components update the
      // tracked mouse position used for tooltips.
      double change = Orientation == Orientation.Horizontal ? e.HorizontalChange : e.VerticalChange;
      absoluteMouseDraggingPosition = new Point(absoluteMouseDraggingPosition.X + e.HorizontalChange, absoluteMouseDraggingPosition.Y + e.VerticalChange);
      LeftDragging(change, absoluteMouseDraggingPosition);
    }

    private void LeftSlider_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      LeftDragCompleted();
    }

    private void RightSlider_DragStarted(object sender, DragStartedEventArgs e)
    {

      absoluteMouseDraggingPosition = new Point(e.HorizontalOffset, e.VerticalOffset);
      // Only an enabled end Thumb runs the drag-start bookkeeping in RightDragStarted.
      if ((this.RightSlider.HostControl as Thumb).IsEnabled)
      {
        RightDragStarted(absoluteMouseDraggingPosition);
      }
    }

    private void RightSlider_DragDelta(object sender, DragDeltaEventArgs e)
    {
      double change = Orientation == Orientation.Horizontal ? e.HorizontalChange : e.VerticalChange;
      absoluteMouseDraggingPosition = new Point(absoluteMouseDraggingPosition.X + e.HorizontalChange, absoluteMouseDraggingPosition.Y + e.VerticalChange);
      RightDragging(change, absoluteMouseDraggingPosition);
    }

    private void RightSlider_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      RightDragCompleted();
    }

    private void CentreSlider_DragStarted(object sender, DragStartedEventArgs e)
    {
      absoluteMouseDraggingPosition = new Point(e.HorizontalOffset, e.VerticalOffset);
      CentreDragStarted(absoluteMouseDraggingPosition);
    }

    private void CentreSlider_DragDelta(object sender, DragDeltaEventArgs e)
    {
      double change = Orientation == Orientation.Horizontal ? e.HorizontalChange : e.VerticalChange;
      absoluteMouseDraggingPosition = new Point(absoluteMouseDraggingPosition.X + e.HorizontalChange, absoluteMouseDraggingPosition.Y + e.VerticalChange);
      CentreDragging(change, absoluteMouseDraggingPosition);
    }
    private void CentreSlider_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      CentreDragCompleted();
    }
    #endregion
    #region Old Style Thumb Events
    /// <summary>
    /// For plain-element thumbs, mouse down captures the mouse so that moves and the release keep
    /// arriving here even off the element, marks the event handled, and starts the drag from the
    /// root-relative position.
    /// </summary>
    private void oldstyleLeftSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!_axisInitialized)
      {
        return;
      }
      e.Handled = true;
      this.LeftSliderMouseDown = true;
      LeftSlider.HostControl.CaptureMouse();
      absoluteMouseDraggingPosition = e.GetPosition(null);
      LeftDragStarted(absoluteMouseDraggingPosition);
    }

    private void oldstyleLeftSlider_MouseMove(object sender, MouseEventArgs e)
    {
      if (LeftSliderMouseDown)
      {
        // The delta is measured between the previous and current root-relative positions along the
        // orientation, and the current position then becomes the new reference.
        double pixelValue = orientationPoint(Visual.PointRelativeTo(e.GetPosition(null), absoluteMouseDraggingPosition));
        absoluteMouseDraggingPosition = e.GetPosition(null);
        LeftDragging(pixelValue, absoluteMouseDraggingPosition);
      }
    }

    private void oldstyleLeftSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {

      // Release clears the flag and the capture before the shared completion step.
      this.LeftSliderMouseDown = false;
      LeftSlider.HostControl.ReleaseMouseCapture();
      e.Handled = true;
      LeftDragCompleted();
    }


    /// <summary>
    /// Same as the start-thumb mouse-down path, for the end thumb.
    /// </summary>
    private void oldstyleRightSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!_axisInitialized)
      {
        return;
      }
      RightSliderMouseDown = true;
      RightSlider.HostControl.CaptureMouse();
      e.Handled = true;
      absoluteMouseDraggingPosition = e.GetPosition(null);
      RightDragStarted(absoluteMouseDraggingPosition);
    }

    private void oldstyleRightSlider_MouseMove(object sender, MouseEventArgs e)
    {
      if (RightSliderMouseDown)
      {
        double pixelValue = orientationPoint(Visual.PointRelativeTo(e.GetPosition(null), absoluteMouseDraggingPosition));
        absoluteMouseDraggingPosition = e.GetPosition(null);
        RightDragging(pixelValue, absoluteMouseDraggingPosition);
      }
    }

    private void oldstyleRightSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.RightSliderMouseDown = false;
      this.RightSlider.HostControl.ReleaseMouseCapture();
      e.Handled = true;
      RightDragCompleted();
    }

    /// <summary>
    /// Same mouse-capture path for the whole-range handle; scrubberMouseDown gates its moves.
    /// </summary>
    internal void oldstyleCentreSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!_axisInitialized)
      {
        return;
      }
      scrubberMouseDown = true;
      CentreSlider.HostControl.CaptureMouse();
      e.Handled = true;
      absoluteMouseDraggingPosition = e.GetPosition(null);
      CentreDragStarted(absoluteMouseDraggingPosition);
    }

    internal void oldstyleCentreSlider_MouseMove(object sender, MouseEventArgs e)
    {
      if (scrubberMouseDown)
      {
        double pixelValue = orientationPoint(Visual.PointRelativeTo(e.GetPosition(null), absoluteMouseDraggingPosition));
        absoluteMouseDraggingPosition = e.GetPosition(null);
        CentreDragging(pixelValue, absoluteMouseDraggingPosition);
      }
    }

    internal void oldstyleCentreSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      scrubberMouseDown = false;
      CentreSlider.HostControl.ReleaseMouseCapture();
      e.Handled = true;
      CentreDragCompleted();
    }
    #endregion
    #region OrientExpress
    /// <summary>
    /// Wraps a template element so callers can read and set its length along the slider without
    /// branching on orientation. ActualSize reads the laid-out width or height, and Size the
    /// declared Width or Height.
    /// </summary>
    internal class OrientExpress
    {
      public OrientExpress(RangeSlider parent, FrameworkElement host)
      {
        HostControl = host;
        ParentSlider = parent;
      }
      public FrameworkElement HostControl;
      /// <summary>
      /// Orientation is read on every access, so an existing wrapper follows later orientation
      /// changes.
      /// </summary>
      public double ActualSize { get { return ParentSlider.Orientation == Orientation.Horizontal ? HostControl.ActualWidth : HostControl.ActualHeight; } }
      /// <summary>
      /// Setting Size writes an explicit Width or Height; moveThumb sizes the curtains this way.
      /// </summary>
      public double Size
      {
        get
        {
          if (ParentSlider.Orientation == Orientation.Horizontal)
          {
            return HostControl.Width;
          }
          else
          {
            return HostControl.Height;
          }
        }
        set
        {
          if (ParentSlider.Orientation == Orientation.Horizontal)
          {
            HostControl.Width = value;
          }
          else
          {
            HostControl.Height = value;
          }
        }
      }
      public RangeSlider ParentSlider;
    }
    #endregion
    /// <summary>
    /// The axis container's first size change completes loading if AxisChanged has not already done
    /// so. When the axis is valid, it places the thumbs at the selection pixels if SelectionStart
    /// or SelectionEnd were ever assigned, or otherwise at the axis extremes. Later size changes do
    /// nothing here.
    /// </summary>
    private void Image_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {

      if (!_loadingComplete)
      {
        _loadingComplete = true;
        if (Application.Current != null && Application.Current.RootVisual != null)
          ComponentArt.Silverlight.UI.Utils.MouseWheel.EnableIScrollableOnly(Application.Current.RootVisual);
        if (this._axisInitialized)
        {
          if (this.localValueForSelectionStart)
            this._leftValue = this._selectionStart;
          else
            _leftValue = _minimumPosition;
          if (this.localValueForSelectionEnd)
            this._rightValue = this._selectionEnd;
          else
            _rightValue = _maximumPosition;
        }
      }
    }

    #endregion
    #region Variable ResizingAnimation<Storyboard>
    /// <summary>
    /// Template storyboard that animates the curtain sizes for animateThumb; null when the template
    /// has none.
    /// </summary>
    internal System.Windows.Media.Animation.Storyboard ResizingAnimation;
    #endregion
    #region Variable TooltipFadeOutAnimation<Storyboard>
    /// <summary>
    /// Fade storyboard from the popup's resources; its completion closes the popup and resets its
    /// speed.
    /// </summary>
    internal System.Windows.Media.Animation.Storyboard TooltipFadeOutAnimation;
    #endregion
    #region Variable Thumb<OrientExpress>
    /// <summary>
    /// The whole selection thumb part. The paddings, the centre-drag width and tooltip placement
    /// are measured against it.
    /// </summary>
    internal OrientExpress Thumb;
    #endregion
    #region Variable MainGrid<OrientExpress>
    /// <summary>
    /// Wrapped visible layout grid; its length bounds the right curtain and it hosts a popup
    /// created by displayTooltip.
    /// </summary>
    internal OrientExpress MainGrid;
    #endregion
    #region Variable AxisContainer<OrientExpress>
    /// <summary>
    /// Wrapped content control that displays the axis.
    /// </summary>
    internal OrientExpress AxisContainer;
    #endregion
    #region Variable LeftCurtain<OrientExpress>
    /// <summary>
    /// Curtain before the start thumb, sized by moveThumb.
    /// </summary>
    internal OrientExpress LeftCurtain;
    #endregion
    #region Variable RightCurtain<OrientExpress>
    internal OrientExpress RightCurtain;
    #endregion
    #region Variable LeftSlider<OrientExpress>
    internal OrientExpress LeftSlider;
    #endregion
    #region Variable RightSlider<OrientExpress>
    internal OrientExpress RightSlider;
    #endregion
    #region Variable CentreSlider<OrientExpress>
    internal OrientExpress CentreSlider;
    #endregion
    #region Variable LeftSelectionPoint<OrientExpress>
    /// <summary>
    /// Selection points inside the start and end thumbs, which mark where each selected value lies.
    /// </summary>
    internal OrientExpress LeftSelectionPoint;
    #endregion
    #region Variable RightSelectionPoint<OrientExpress>
    internal OrientExpress RightSelectionPoint;
    #endregion
    #region Variable LeftEndFrame<SplineDoubleKeyFrame>
    /// <summary>
    /// Key frames of ResizingAnimation that animateThumb fills before starting it.
    /// </summary>
    internal System.Windows.Media.Animation.SplineDoubleKeyFrame LeftEndFrame;
    #endregion
    #region Variable RightEndFrame<SplineDoubleKeyFrame>
    internal System.Windows.Media.Animation.SplineDoubleKeyFrame RightEndFrame;
    #endregion
    #region Variable LeftStartFrame<SplineDoubleKeyFrame>
    internal System.Windows.Media.Animation.SplineDoubleKeyFrame LeftStartFrame;
    #endregion
    #region Variable RightStartFrame<SplineDoubleKeyFrame>
    internal System.Windows.Media.Animation.SplineDoubleKeyFrame RightStartFrame;
    #endregion
  }
  #endregion
}
