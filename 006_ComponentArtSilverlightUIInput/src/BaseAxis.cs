using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;
namespace ComponentArt.Silverlight.UI.Input {
    [TemplateVisualState(GroupName = "OrientationStates",Name="Horizontal")]
    [TemplateVisualState(GroupName = "OrientationStates", Name = "Vertical")]
    public abstract class BaseAxis : ContentControl, ISliderAxis, IDisposable {
        public BaseAxis() {
            this.DefaultStyleKey = typeof(BaseAxis);
        }

        #region events
        public event EventHandler<SliderAxisBeforeTickMarkShown> BeforeTickMarkShown;

        public event EventHandler AxisChanged;

        internal void fireBeforeTickMarkShown(SliderAxisBeforeTickMarkShown e)
        {
            if (this.BeforeTickMarkShown != null)
            {
                BeforeTickMarkShown(this, e);
            }
        }


        internal void fireAxisChangedEvent()
        {
            // AxisChanged is held back until the template has been applied and the axis line has
            // reported its first size, so listeners never query an axis that has no measured
            // length.
            if(AxisChanged != null && this.MainGrid!= null && _loadingComplete) AxisChanged(this, new EventArgs());
        }
        #endregion

        #region visual_elements
        /// <summary>
        /// Top canvas containing tick-marks above the axis line.
        /// </summary>
        internal Canvas elTopCanvas;
        /// <summary>
        /// Bottom canvas containing tick-marks below the axis line.
        /// </summary>
        internal Canvas elBottomCanvas;
        /// <summary>
        /// AxisOrientExpress wrapper for the host control representing the top canvas.
        /// </summary>
        internal AxisOrientExpress topCanvas;
        /// <summary>
        /// AxisOrientExpress wrapper for the host control representing the bottom canvas.
        /// </summary>
        internal AxisOrientExpress bottomCanvas;
        /// <summary>
        /// AxisOrientExpress wrapper for the host control representing the outermost grid of the template.
        /// </summary>
        internal AxisOrientExpress MainGrid;
        /// <summary>
        /// AxisOrientExpress wrapper for the host control representing the axis line.
        /// </summary>
        internal AxisOrientExpress AxisLine;
        /// <summary>
        /// The host control representing the outermost grid of the template.
        /// </summary>
        internal Grid elMainGrid;
        /// <summary>
        /// The host control representing the axis line.
        /// </summary>
        internal Border elAxisLine;
        #endregion
        #region DependencyProperty_declarations
        /// <summary>
        /// Identifies the ShowAnnotations dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAnnotationsProperty =
            DependencyProperty.Register("ShowAnnotations", typeof(Boolean), typeof(BaseAxis), 
            new PropertyMetadata(true, OnShowAnnotationsPropertyChanged));

        /// <summary>
        /// Identifies the ShowEndTickMarks dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowEndTickMarksProperty =
            DependencyProperty.Register("ShowEndTickMarks", typeof(Boolean), typeof(BaseAxis),
            new PropertyMetadata(true, OnShowEndTickMarksPropertyChanged));

        /// <summary>
        /// Identifies the TopLeftTickMarkTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty TopLeftTickMarkTemplateProperty =
            DependencyProperty.Register("TopLeftTickMarkTemplate", typeof(DataTemplate), typeof(BaseAxis), 
            new PropertyMetadata(OnTopLeftTickMarkTemplatePropertyChanged));

        /// <summary>
        /// Identifies the BottomRightTickMarkTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty BottomRightTickMarkTemplateProperty =
            DependencyProperty.Register("BottomRightTickMarkTemplate", typeof(DataTemplate), typeof(BaseAxis), 
            new PropertyMetadata(OnBottomRightTickMarkTemplatePropertyChanged));

        /// <summary>
        /// Identifies the IsDirectionReversed dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDirectionReversedProperty =
            DependencyProperty.Register("IsDirectionReversed", typeof(Boolean), typeof(BaseAxis), 
            new PropertyMetadata(false, OnIsDirectionReversedPropertyChanged));

        /// <summary>
        /// Identifies the TickMarkPosition dependency property.
        /// </summary>
        public static readonly DependencyProperty TickMarkPositionProperty =
            DependencyProperty.Register("TickMarkPosition", typeof(SliderAxisTickMarkPositions), typeof(BaseAxis), 
            new PropertyMetadata(SliderAxisTickMarkPositions.None, OnTickMarkPositionPropertyChanged));
        #endregion
        #region properties
        /// <summary>
        /// Gets or sets a value indicating whether to show the annotations for
        /// the axis.
        /// </summary>
        public Boolean ShowAnnotations
        {
            get { return (Boolean)GetValue(ShowAnnotationsProperty); }
            set { SetValue(ShowAnnotationsProperty, value); }
        }


        private static void OnShowAnnotationsPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnShowAnnotationsChanged();
            }
        }

        private void OnShowAnnotationsChanged()
        {
            drawTickMarks();
        }



        public Boolean ShowEndTickMarks
        {
            get { return (Boolean)GetValue(ShowEndTickMarksProperty); }
            set { SetValue(ShowEndTickMarksProperty, value); }
        }

        private static void OnShowEndTickMarksPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnShowEndTickMarksChanged();
            }
        }

        private void OnShowEndTickMarksChanged()
        {
            drawTickMarks();
        }

        public DataTemplate TopLeftTickMarkTemplate
        {
            get { return (DataTemplate)GetValue(TopLeftTickMarkTemplateProperty); }
            set { SetValue(TopLeftTickMarkTemplateProperty, value); }
        }
        
        private static void OnTopLeftTickMarkTemplatePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnTopLeftTickMarkTemplateChanged();
            }
        }

        private void OnTopLeftTickMarkTemplateChanged()
        {
            drawTickMarks();
        }


        public DataTemplate BottomRightTickMarkTemplate
        {
            get { return (DataTemplate)GetValue(BottomRightTickMarkTemplateProperty); }
            set { SetValue(BottomRightTickMarkTemplateProperty, value); }
        }

        private static void OnBottomRightTickMarkTemplatePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnBottomRightTickMarkTemplateChanged();
            }
        }

        private void OnBottomRightTickMarkTemplateChanged()
        {
            drawTickMarks();
        }

        public Boolean IsDirectionReversed
        {
            get { return (Boolean)GetValue(IsDirectionReversedProperty); }
            set { SetValue(IsDirectionReversedProperty, value); }
        }

        private static void OnIsDirectionReversedPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnIsDirectionReversedChanged();
            }
        }

        private void OnIsDirectionReversedChanged()
        {
            // Redraw first so the tick marks reflect the new direction before listeners re-query
            // positions.
            drawAxis();
            fireAxisChangedEvent();
        }

        public SliderAxisTickMarkPositions TickMarkPosition
        {
            get { return (SliderAxisTickMarkPositions)GetValue(TickMarkPositionProperty); }
            set { SetValue(TickMarkPositionProperty, value); }
        }

        private static void OnTickMarkPositionPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            BaseAxis target = d as BaseAxis;
            if (target != null)
            {
                target.OnTickMarkPositionChanged();
            }
        }

        private void OnTickMarkPositionChanged()
        {
            drawTickMarks();
        }
        #endregion


        #region orientation_restricted_virtual_methods

        /// <summary>
        /// Gets the axis value for the given physical pixel unit.
        /// </summary>
        /// <param name="pixel">The pixel.</param>
        /// <returns>An Object representing the axis value.</returns>
        /// <remarks>
        /// <para>Axes which support this operation should expose the return 
        /// value's type through the DependencyProperties object.</para>
        /// </remarks>
        public abstract Object GetAxisValue(Double pixel);

        /// <summary>
        /// Gets the physical pixel position for the axis value.
        /// </summary>
        /// <param name="o">The axis value object.</param>
        /// <param name="edge">LeftOrTop for the position of the left or top edge. RightOrBottom for the position of the right or bottom edge.</param>        
        /// <returns>A Double representing the physical pixel.</returns>
        public abstract Double GetPositionForAxisValue(Object o,
            SliderAxisValueRangeEdges edge);

        /// <summary>
        /// Traverses the axis.
        /// </summary>
        /// <param name="fromObj">The value object from which to step along the axis.</param>
        /// <param name="direction">Optional. The direction in which to return the next axis value. 
        /// If the direction is Increasing, the axis for the increasing value in the domain should be 
        /// returned; similarly, if the TraversalDirection is Decreasing, the axis for the decreasing 
        /// value in the domain should be returned.
        /// </param>
        /// <param name="step">Optional. The size of the step. Valid values are SingleMajorTickMark, SingleMinorTickMark.</param>
        /// <returns>The axis value object for the new position along the axis, or nothing to indicate 
        /// that the axis traversal in the indicated direction is invalid.</returns>
        public abstract Object GetAxisValue(Object fromObj,
            SliderTickMarkTraversalDirection direction,
            SliderTickMarkKind step);
        /// <summary>
        /// Gets the value object for the minimum value of the axis.
        /// </summary>
        /// <remarks>
        /// <para>Axes which support this operation should expose the return 
        /// value's type through the DependencyProperties object.</para>
        /// <para>A null return value specifies that the axis has no defined minimum value.</para>
        /// </remarks>
        /// <returns>Axis value object representing the minimum value of the axis.</returns>
        public abstract Object GetAxisMinimum();

        /// <summary>
        /// Gets the value object for the maximum value of the axis.
        /// </summary>
        /// <remarks>
        /// <para>Axes which support this operation should expose the return 
        /// value's type through the DependencyProperties object.</para>
        /// <para>A null return value specifies that the axis has no defined maximum value.</para>
        /// </remarks>
        /// <returns>Axis value object representing the maximum value of the axis.</returns>
        public abstract Object GetAxisMaximum();
        #endregion
        #region virtual_drawing_methods
        /// <summary>
        /// Draws tickmarks on the canvas according to tickmark properties.
        /// </summary>
        internal virtual void drawTickMarks()
        {
            // Before the template is applied and the axis line has been sized, there is nothing to
            // draw on and no length to map positions onto.
            if (this.MainGrid == null) return;
            if (!_loadingComplete) return;

            // The base class only clears the canvases; overrides are expected to call this first
            // and then add marks through drawSingleTickMark.
            if (this.topCanvas != null)
            {
                Canvas moldCanvas = this.topCanvas.HostControl as Canvas;
                 moldCanvas.Children.Clear();
            }
            if (this.bottomCanvas != null)
            {
                Canvas moldCanvas = this.bottomCanvas.HostControl as Canvas;
                moldCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// Draws a tick mark given the axis position and annotation string. In this case, the magnitude of the pixel is the producer of the axis value.
        /// </summary>
        /// <param name="dataPoint">The data point.</param>
        /// <param name="position">The position.</param>
        /// <param name="annotationText">The annotation text.</param>
        internal void drawSingleTickMark(object dataPoint, double position, string annotationText)
        {
            // A NaN position means the value has no place on the axis, so no mark is drawn rather
            // than one placed at an undefined coordinate.
            if(Double.IsNaN(position))return;
            // BothSides passes both checks, so one call can add a mark to each canvas.
            if (isTopLeftCanvas(this.TickMarkPosition))
            {
                this.drawPartialTickMark(dataPoint, position, SliderAxisTickMarkPositions.TopLeft, annotationText);
            }

            if (isBottomRightCanvas(this.TickMarkPosition))
            {
                this.drawPartialTickMark(dataPoint, position, SliderAxisTickMarkPositions.BottomRight, annotationText);
            }
        }

        /// <summary>
        /// Draws a single canvas tick mark.
        /// </summary>
        /// <param name="dataPoint">The given data point.</param>
        /// <param name="position">The pixel position of the tick mark along the axis.</param>
        /// <param name="tickmarkPosition">Tick mark position.</param>
        /// <param name="annotationText">The String to use for annotation.</param>
        /// <returns>True if the tick mark was drawn; false if it was skipped or cancelled.</returns>
        private Boolean drawPartialTickMark(object dataPoint, double position, 
            SliderAxisTickMarkPositions tickmarkPosition, String annotationText)
        {
            // Returns false when the position is None or when a BeforeTickMarkShown handler
            // cancels. It throws when the needed canvas part is missing from the template, or when
            // no template is available from either the event arguments or the property.
            if(tickmarkPosition == SliderAxisTickMarkPositions.None)return false;
            FrameworkElement mtb = null; //mtb indicates major ticks bottom
            SliderAxisBeforeTickMarkShown myargs = null; 
            if (isTopLeftCanvas(tickmarkPosition))
            {
                if (this.topCanvas == null)
                {
                    // The part name includes the orientation prefix, matching what OnApplyTemplate
                    // looked for.
                    if (this.AxisOrientation == Orientation.Horizontal) throw new MissingTemplateException("H_TopLeft_TickMarks");
                    else throw new MissingTemplateException("V_TopLeft_TickMarks");
                }
                myargs = new SliderAxisBeforeTickMarkShown(dataPoint, 
                    SliderAxisTickMarkPositions.TopLeft, annotationText);
            }
            else
            {
                if (this.bottomCanvas == null)
                {
                    if (this.AxisOrientation == Orientation.Horizontal) throw new MissingTemplateException("H_BottomRight_TickMarks");
                    else throw new MissingTemplateException("V_BottomRight_TickMarks");
                }
                myargs = new SliderAxisBeforeTickMarkShown(dataPoint, 
                    SliderAxisTickMarkPositions.BottomRight, annotationText);
            }
            // Handlers may cancel the mark, supply their own template or change DisplayText before
            // anything is created.
            this.fireBeforeTickMarkShown(myargs);
            if (myargs.Cancel) return false;

            // A template from the event arguments takes precedence over the control's TopLeft or
            // BottomRight template property.
            if (myargs.TickMarkTemplate != null)
            {
                mtb = myargs.TickMarkTemplate.LoadContent() as FrameworkElement;
            }
            else if (isTopLeftCanvas(tickmarkPosition))
            {
                if (TopLeftTickMarkTemplate == null)
                    throw new ArgumentNullException("TopLeftTickMarkTemplate", 
                        "TopLeftTickMarkTemplate is null.");
                mtb = TopLeftTickMarkTemplate.LoadContent() as FrameworkElement;
            }
            else
            {
                if (BottomRightTickMarkTemplate == null)
                    throw new ArgumentNullException("BottomRightTickMarkTemplate", 
                        "BottomRightTickMarkTemplate is null.");
                mtb = BottomRightTickMarkTemplate.LoadContent() as FrameworkElement;
            }
            // The annotation reaches the template only through DataContext; with ShowAnnotations
            // off, the element keeps whatever context it inherits.
            if (ShowAnnotations)  
                mtb.DataContext = myargs.DisplayText;

            Canvas moldCanvas;
            if (isTopLeftCanvas(tickmarkPosition))
            {
                moldCanvas = this.topCanvas.HostControl as Canvas;
            }
            else
            {
                moldCanvas = this.bottomCanvas.HostControl as Canvas;
            }

            // The element is added and measured before positioning, because DesiredSize is needed
            // to centre it on the position.
            moldCanvas.Children.Add(mtb);
            mtb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            if (this.AxisOrientation == Orientation.Horizontal)
            {
                // Centre on the position. Example: position 100 with width 21 gives Left =
                // Math.Round(89.5) = 90, the nearest whole pixel.
                Canvas.SetLeft(mtb, Math.Round(position - mtb.DesiredSize.Width / 2));
                if(isTopLeftCanvas(tickmarkPosition))
                {
                    // A negative top margin equal to the height lifts the mark above the canvas
                    // edge, so top marks grow away from the axis line instead of overlapping it.
                    mtb.Margin = new Thickness(mtb.Margin.Left, -mtb.DesiredSize.Height + mtb.Margin.Top, mtb.Margin.Right, mtb.Margin.Bottom);
                }
            }
            else
            {
                Canvas.SetTop(mtb, Math.Round(position - mtb.DesiredSize.Height / 2));
                if (isTopLeftCanvas(tickmarkPosition))
                {
                    // The vertical counterpart: the mark is shifted left by its own width, so
                    // left-side marks extend away from the axis line.
                    mtb.Margin = new Thickness(-mtb.DesiredSize.Width + mtb.Margin.Left, mtb.Margin.Top, mtb.Margin.Right, mtb.Margin.Bottom);
                }
            }
            return true;
        }

        private Boolean isTopLeftCanvas(SliderAxisTickMarkPositions tickMarkPosition)
        {
            return tickMarkPosition == SliderAxisTickMarkPositions.TopLeft || tickMarkPosition == SliderAxisTickMarkPositions.BothSides;
        }

        private Boolean isBottomRightCanvas(SliderAxisTickMarkPositions tickMarkPosition)
        {
            return tickMarkPosition == SliderAxisTickMarkPositions.BottomRight || tickMarkPosition == SliderAxisTickMarkPositions.BothSides;
        }

        internal virtual void drawAxis()
        {
            ContentChanged();
        }
        #endregion
        internal void ContentChanged()
        {
            // With custom Content, the axis line is hidden and tick marks are switched off;
            // otherwise the line is shown and the marks are redrawn.
            if (this.AxisLine == null) return;
            if (this.Content != null)
            {
                this.AxisLine.HostControl.Opacity = 0;
                // Setting TickMarkPosition raises its change handler, which redraws, and any
                // position the caller chose is overwritten with None.
                TickMarkPosition = SliderAxisTickMarkPositions.None;
            }
            else
            {
                this.AxisLine.HostControl.Opacity = 1;
                drawTickMarks();
            }
        }


        #region AxisOrientation
        /// <summary>
        /// A plain field rather than a dependency property, so it cannot be bound or styled, and
        /// setting it always re-runs template wiring.
        /// </summary>
        private Orientation __orientation;

        public Orientation AxisOrientation
        {
            get { return this.__orientation; }
            set { this.__orientation = value; OnAxisOrientationChanged(); }
        }

        private void OnAxisOrientationChanged()
        {
            // Re-applying the template switches to the other orientation's part set; before the
            // first template pass there is nothing to rewire.
            if(MainGrid!=null) this.OnApplyTemplate();
        }
        #endregion
        #region ISliderAxis_implementation

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ContentChanged();
        }

        internal bool _loadingComplete;

        /// <summary>
        /// The first size change of the axis line is what marks loading as complete. Both tick
        /// canvases are stretched to the line's length along the axis, so positions line up.
        /// </summary>
        internal virtual void myBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._loadingComplete = true;
            this.topCanvas.Size = this.AxisLine.ActualSize;
            this.bottomCanvas.Size = this.AxisLine.ActualSize;
            drawAxis();
            fireAxisChangedEvent();
        }
        #endregion

        #region IDisposable_implementation
        public virtual void Dispose()
        {
        }
        #endregion

        private DataTemplate _defaultTopLeftTickMarkTemplate;
        private DataTemplate _defaultBottomRightTickMarkTemplate;

        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();
            // Every template part name is built from this prefix, so templates must provide both
            // the "H_" and the "V_" names.
            string HoV = "H_";
            if (this.AxisOrientation == Orientation.Vertical)
            {
                HoV = "V_";
            }
            this.elMainGrid = this.GetTemplateChild(HoV + "Layout") as Grid;
            if (this.elMainGrid != null)
            {
                this.MainGrid = new AxisOrientExpress(this, this.elMainGrid);
                // A template set explicitly by the user wins; otherwise the defaults come from the
                // layout grid's resources, keyed by orientation.
                if (this.TopLeftTickMarkTemplate == null || this.TopLeftTickMarkTemplate == this._defaultTopLeftTickMarkTemplate)
                {
                    this._defaultTopLeftTickMarkTemplate =
                        this.MainGrid.HostControl
                        .Resources[HoV + "TopLeftTickMarkTemplate"]
                        as DataTemplate;
                    this.TopLeftTickMarkTemplate = this._defaultTopLeftTickMarkTemplate;
                }
                if (this.BottomRightTickMarkTemplate == null || this.BottomRightTickMarkTemplate == this._defaultBottomRightTickMarkTemplate)
                {
                    this._defaultBottomRightTickMarkTemplate =
                        this.MainGrid.HostControl
                        .Resources[HoV + "BottomRightTickMarkTemplate"]
                        as DataTemplate;
                    this.BottomRightTickMarkTemplate = this._defaultBottomRightTickMarkTemplate;
                }
                // The layout for the other orientation is collapsed, so only one layout is visible
                // after a change of orientation.
                Grid otherLayout = this.GetTemplateChild((this.AxisOrientation == Orientation.Horizontal ? "V_" : "H_") + "Layout") as Grid;
                if (otherLayout != null)
                {
                    otherLayout.Visibility = Visibility.Collapsed;
                }
                elMainGrid.Visibility = Visibility.Visible;
            }
            this.elAxisLine = this.GetTemplateChild(HoV + "AxisLine") as Border;
            if (this.elAxisLine != null)
            {
                this.AxisLine = new AxisOrientExpress(this, this.elAxisLine);
                // Unsubscribe before subscribing, so re-applying the template does not attach the
                // handler twice.
                this.elAxisLine.SizeChanged -= myBorder_SizeChanged;
                this.elAxisLine.SizeChanged += myBorder_SizeChanged;
            }
            this.elTopCanvas = this.GetTemplateChild(HoV + "TopLeft_TickMarks") as Canvas;
            if (this.elTopCanvas != null)
            {
                this.topCanvas = new AxisOrientExpress(this, this.elTopCanvas);
            }
            this.elBottomCanvas = this.GetTemplateChild(HoV + "BottomRight_TickMarks") as Canvas;
            if (this.elBottomCanvas != null)
            {
                this.bottomCanvas = new AxisOrientExpress(this, this.elBottomCanvas);
            }
        }
    }
}
