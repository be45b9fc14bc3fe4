using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using ComponentArt.Silverlight.UI.Utils;
using Mouse = ComponentArt.Silverlight.UI.Utils.Mouse;
using Visual = ComponentArt.Silverlight.UI.Utils.Visual;

namespace ComponentArt.Silverlight.UI.Layout
{
    /// <summary>
    /// Represents a user interface element that splits screen
    /// space between parts of a Grid Panel.
    ///
    /// Usage: used inside a Grid, it will resize the previously
    /// specified columns or rows, and possible collapse into one of them.
    /// The <see cref="Splitter"/> associates with different items defined
    /// in the Grid layout depending on what its alignment properties are.
    /// This has to be set with some care. Set the Splitter vertical alignment
    /// to <see cref="VerticalAlignment.Stretch"/>, and it will associate itself
    /// with the columns (widths) of the containing grid. Set it's horizontal
    /// alignment properties to <see cref="HorizontalAlignment.Stretch"/> and it
    /// will be associated with the height properties of the two rows it shares
    /// the border of. This way a horizontal splitter can be made to resize
    /// columns and vertical splitter to resize rows.
    /// </summary>
    [TemplatePart(Name="VerticalCollapseButton", Type=typeof(System.Windows.Controls.Button))]
    [TemplatePart(Name="HorizontalCollapseButton", Type=typeof(System.Windows.Controls.Button))]
    #region Public Class Splitter
    public partial class Splitter
        : Control, INotifyPropertyChanged, IControl, IDisposable
    {
        #region Members
        private const string VerticalCollapseButtonElement = "VerticalCollapseButton";
        private const string HorizontalCollapseButtonElement = "HorizontalCollapseButton";
        /// <summary>
        /// The template button that matches the movement axis; null when the template lacks it.
        /// </summary>
        private Button ActiveCollapseButton;
        private Control PreviewControl;
        /// <summary>
        /// Null while no drag is active. Otherwise this splitter or the preview, whichever holds
        /// the capture.
        /// </summary>
        private Control _draggedControl;
        private object defaultCollapseArrow = null;
        private object defaultExpandArrow = null;
        private bool dragButtonInsteadClick;
        private MouseEventArgs lastButtonMouseEventArgs;
        /// <summary>
        /// NaN means no drag origin has been recorded yet.
        /// </summary>
        private double collapseButtonStartingDragPoint = double.NaN;
        /// <summary>
        /// Minimum pointer travel, in pixels, before a press on the collapse button becomes a drag.
        /// </summary>
        private static readonly double minCollapseButtonDragDistance = 4.0;
        private static SplitterCollapseActivationMode DefaultCollapseButtonActivationMode = SplitterCollapseActivationMode.Click;
        private static SplitterCollapseActivationMode DefaultCollapseActivationMode = SplitterCollapseActivationMode.None;
        #endregion // Members

        #region Construction
        /// <summary>
        /// Initializes an instance of the Splitter class.
        /// </summary>
        public Splitter()
        {
            this.DefaultStyleKey = typeof(Splitter);
            // SizeChanged serves as the signal that the template and layout are ready; see
            // Splitter_SizeChanged.
            this.SizeChanged += new SizeChangedEventHandler(Splitter_SizeChanged);
        }
        #endregion // Construction

        #region Events
        public event EventHandler<SplitterCancelEventArgs> CollapseButtonClick;
        public event EventHandler<SplitterCancelEventArgs> ResizeStart;
        public event EventHandler<SplitterResizedEventArgs> ResizeEnd;
        public event EventHandler<SplitterResizedEventArgs> Resizing;

        /// <summary>
        /// Occurs when the splitter has collapsed.
        /// </summary>
        public event EventHandler Collapsed;

        /// <summary>
        /// Occures when a splitter is expanded after being collapsed.
        /// </summary>
        public event EventHandler Expanded;
        #endregion // Events

        #region Collapse Button Methods
        /// <summary>
        /// Event handler for the collapse button.
        /// </summary>
        /// <param name="sender">The sender of the event to handle.</param>
        /// <param name="e">The RoutedEventArgs for the event to handle.</param>
        private void OnCollapseButtonClick(object sender, RoutedEventArgs e)
        {
            // The button starts in ClickMode.Press, so this handler runs twice per press. It runs
            // first on the press, where the mode switches to Release, and again on the release.
            // Capturing the mouse between the two keeps MouseMove arriving so
            // OnCollapseButtonMouseMove can turn the press into a drag.
            if (ActiveCollapseButton.ClickMode == ClickMode.Press)
            {
                // The button has just been pressed: capture the mouse so that a drag
                // can start from the button, and wait for the release to decide.
                ActiveCollapseButton.CaptureMouse();

                if (lastButtonMouseEventArgs != null)
                {
                    // The drag origin comes from the last MouseMove seen over the button. It stays
                    // as it was when no move has arrived yet.
                    collapseButtonStartingDragPoint = getCurrentMousePosition(lastButtonMouseEventArgs);
                }
                ActiveCollapseButton.ClickMode = ClickMode.Release;

                return;
            }

            // Release half of the cycle: restore Press so the next press starts a new cycle.
            ActiveCollapseButton.ClickMode = ClickMode.Press;
            ActiveCollapseButton.ReleaseMouseCapture();

            // A drag has already started from this press, so the release must not toggle the
            // collapsed state. The flag is cleared so the next click works again.
            if (dragButtonInsteadClick)
            {
                dragButtonInsteadClick = false;

                return;
            } // MouseCaptureLost dragButton

            // If there is a registered event handler then follow whatever cancel is returned
            if (CollapseButtonClick != null)
            {
                SplitterCancelEventArgs cancel = new SplitterCancelEventArgs();

                CollapseButtonClick(this, cancel);
                if (cancel.Cancel)
                {
                    return;
                }
            }

            // Going through the property setter runs OnIsCollapsedChanged, which animates the
            // collapse or the expansion.
            this.IsCollapsed = !this.IsCollapsed;
        }


        /// <summary>
        /// Event handler for the collapse button's MouseMove event. This is the only way to have a dragging event during a MouseDown.
        /// </summary>
        /// <param name="sender">The sender of the event to handle.</param>
        /// <param name="e">The RoutedEventArgs for the event to handle.</param>
        private void OnCollapseButtonMouseMove(object sender, MouseEventArgs e)
        {
            lastButtonMouseEventArgs = e;

            if (double.IsNaN(collapseButtonStartingDragPoint))
            {
                collapseButtonStartingDragPoint = getCurrentMousePosition(e);
            }

            // A drag starts only while the button is held, no other drag is active, and the
            // pointer has moved at least minCollapseButtonDragDistance along the movement axis.
            // With an origin of 200, a pointer at 203 is still a click and 204 starts a drag.
            if (isCollapseButtonPressed()
                && null == _draggedControl
                && Math.Abs(getCurrentMousePosition(e) - collapseButtonStartingDragPoint) >= minCollapseButtonDragDistance
            ) {
                // Just setting ClickMode to Press will not release the capture...
                dragButtonInsteadClick = true;

                // Press mode and released capture end the button's click cycle, so the splitter
                // can take the capture in ProcessMouseDown.
                ActiveCollapseButton.ClickMode = ClickMode.Press;
                ActiveCollapseButton.ReleaseMouseCapture();

                // Passing the press origin rather than the current pointer makes the splitter
                // catch up by the distance already moved on the next MouseMove.
                ProcessMouseDown(this.collapseButtonStartingDragPoint);

                return;
            }
        }

        /// <summary>
        /// The button counts as held exactly while ClickMode is Release, which is between the press
        /// Click and the release Click.
        /// </summary>
        private bool isCollapseButtonPressed()
        {
            return ActiveCollapseButton != null && ActiveCollapseButton.ClickMode != ClickMode.Press;
        }
        #endregion // Collapse Button Methods

        #region Mouse Event Handlers
        /// <summary>
        /// The argument is the pointer coordinate along the movement axis, relative to ParentGrid.
        /// A ResizeStart handler can cancel, and then no capture is taken and no state changes.
        /// </summary>
        private void ProcessMouseDown(double currentMouseDistanceFromParentGrid)
        {
            // If there is a registered event handler then follow whatever cancel is returned
            if (ResizeStart != null)
            {
                SplitterCancelEventArgs cancel = new SplitterCancelEventArgs();

                ResizeStart(this, cancel);
                if (cancel.Cancel)
                {
                    return;
                }
            }

            this.mouseDown = true;
            // Offset between the pointer and the splitter position, kept so the splitter does not
            // jump to the pointer. Position 150 pressed at 153 gives a delta of 3, and the pointer
            // at 180 then gives 177. Only differences are used, so any constant gap between the
            // grid origin and the first row or column cancels out.
            this.mousePositionDelta = currentMouseDistanceFromParentGrid - this.CurrentPosition;

            if (this.ShowsPreview)
            {
                this.showPreview();
                this._draggedControl = this.PreviewControl;
                if (null == this._draggedControl)
                {
                    throw new Exception("Splitter Preview element cannot be displayed.");
                }
            }
            else
            {
                this._draggedControl = this;
            }

            // Capture keeps move and button-up events coming while the pointer leaves the dragged
            // element.
            this._draggedControl.CaptureMouse();

            // The preview control forwards its mouse events to the splitter while dragging
            if (this._draggedControl != this)
            {
                // The preview holds the capture, so its events are forwarded to the splitter. They
                // are detached in ProcessMouseUp, where newly created delegates with the same
                // target and method compare equal.
                this._draggedControl.MouseLeftButtonUp += new MouseButtonEventHandler(this._draggedControl_MouseLeftButtonUp);
                this._draggedControl.MouseMove += new MouseEventHandler(this._draggedControl_MouseMove);
            }

            // Sizes are recorded only while expanded, so a drag that starts from the collapsed
            // state keeps the sizes saved before collapsing for the later expand.
            if (false == this.IsCollapsed)
            {
                GridResizingData data = new GridResizingData(this);

                // Save valuable Sizes for full collapse
                this.OriginalSize1 = data.RowOrColumn1.Size;
                this.OriginalSize2 = data.RowOrColumn2.Size;

                this.OriginalPosition = this.CurrentPosition;
            }
        }

        /// <summary>
        /// Runs on every left-button release, even with no drag. The rest of the work and ResizeEnd
        /// happen only when a drag was active.
        /// </summary>
        private void ProcessMouseUp()
        {
            this.mouseDown = false;
            dragButtonInsteadClick = false;

            if (null != this._draggedControl)
            {
                this._draggedControl.ReleaseMouseCapture();
                if (this._draggedControl != this)
                {
                    this._draggedControl.MouseLeftButtonUp -= new MouseButtonEventHandler(this._draggedControl_MouseLeftButtonUp);
                    this._draggedControl.MouseMove -= new MouseEventHandler(this._draggedControl_MouseMove);

                    if (this.IsHorizontalMovement)
                    {
                        // In preview mode the rows or columns are resized once, here, from the
                        // preview's leading margin.
                        this.CurrentPosition = this.PreviewControl.Margin.Left;
                    }
                    else
                    {
                        this.CurrentPosition = this.PreviewControl.Margin.Top;
                    }

                    this.hidePreview();
                }
                this._draggedControl = null;

                // Returns the collapse button to its Normal visual state after a drag that may
                // have started on it.
                if (ActiveCollapseButton != null)
                {
                    VisualStateManager.GoToState(ActiveCollapseButton, "Normal", true);
                }

                if (ResizeEnd != null)
                {
                    ResizeEnd(this, new SplitterResizedEventArgs(OriginalPosition, CurrentPosition));
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.mouseDown)
            {
                GridResizingData data = new GridResizingData(this);

                double mousePosition = getCurrentMousePosition(e);
                double newPosition = mousePosition - this.mousePositionDelta;
                double oldPosition;

                bool sendResizing = true;

                // Direct mode: setting CurrentPosition applies its own clamping, so comparing
                // after the write raises no Resizing when the splitter is already held at a limit.
                if (this._draggedControl == this)
                {
                    oldPosition = this.CurrentPosition;
                    this.CurrentPosition = newPosition;

                    sendResizing = (oldPosition != this.CurrentPosition);
                }
                else
                {
                    // Keep the preview within the range of the two rows or columns
                    if (newPosition < 0.0)
                    {
                        newPosition = 0.0;
                    }
                    else if (newPosition > this.MaxPosition)
                    {
                        newPosition = this.MaxPosition;
                    }

                    if (this.IsHorizontalMovement)
                    {
                        if (newPosition != this.PreviewControl.Margin.Left)
                        {
                            this.PreviewControl.Margin = new Thickness(newPosition, 0, 0, 0);
                        }
                        else
                        {
                            sendResizing = false;
                        }
                    }
                    else
                    {
                        if (newPosition != this.PreviewControl.Margin.Top)
                        {
                            this.PreviewControl.Margin = new Thickness(0, newPosition, 0, 0);
                        }
                        else
                        {
                            sendResizing = false;
                        }
                    }
                }

                // In direct mode newPosition is the requested value before CurrentPosition's
                // clamping. In preview mode it is already clamped.
                if (sendResizing && this.Resizing != null)
                {
                    this.Resizing(this, new SplitterResizedEventArgs(OriginalPosition, newPosition));
                }
            }
        }

        /// <summary>
        /// Gets the current position of the mouse from the mouse event arguments.
        /// </summary>
        /// <param name="e">The mouse event arguments.</param>
        /// <returns>The current position of the mouse in pixels relative to the parent grid, along the direction of movement.</returns>
        private double getCurrentMousePosition(MouseEventArgs e)
        {
            if (false == this.IsHorizontalMovement)
            {
                Point p = e.GetPosition(this.ParentGrid);
                return p.Y;
            }
            else
            {
                return e.GetPosition(this.ParentGrid).X;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            Mouse.RegisterClick(e.OriginalSource as UIElement, e.GetPosition(null));

            this.ProcessMouseUp();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // A press on the splitter body starts a drag at once, with no minimum distance as
            // there is for the button.
            this.ProcessMouseDown(this.getCurrentMousePosition(e));
        }

        private void _draggedControl_MouseMove(object sender, MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }

        private void _draggedControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ProcessMouseUp();
        }
        #endregion // Mouse Event Handlers

        #region Collapse Methods
        private bool _isCollapsed;
        /// <summary>
        /// Set or get if the splitter is collapsed or not.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }
            set
            {
                // Only a real change runs the collapse or expand logic.
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    this.OnIsCollapsedChanged();
                }
            }
        }

        private void OnIsCollapsedChanged()
        {
            if (this.IsCollapsed)
            {
                // Snapshot taken before collapsing so that expanding can restore these sizes and
                // this position.
                GridResizingData data = new GridResizingData(this);

                // Save valuable Sizes for full collapse
                this.OriginalSize1 = data.RowOrColumn1.Size;
                this.OriginalSize2 = data.RowOrColumn2.Size;

                this.OriginalPosition = this.CurrentPosition;

                Storyboard sb = getFullCollapseAnimation();
                if (sb != null)
                {
                    this._collapseAnimation.Begin();
                }
                else
                {
                    CurrentPosition = data.IsCollapseShrinking() ? 0.0 : (this.MaxPosition);
                    this.collapseAnimation_Completed(this, new EventArgs());
                }
            }
            else
            {
                // Expanding needs a remembered position above 0. At 0, IsCollapsed becomes false
                // but nothing moves.
                if (this.OriginalPosition > 0.0)
                {
                    Storyboard sb = getCollapseAnimation(this.OriginalPosition);
                    if (sb != null)
                    {
                        this._collapseAnimation.Begin();
                    }
                    else
                    {
                        this.CurrentPosition = this.OriginalPosition;
                        this.collapseAnimation_Completed(this, new EventArgs());
                    }
                }
            }
        }
        #endregion // Collapse Methods

        #region DepProp: CollapseDirection
        public static readonly DependencyProperty CollapseDirectionProperty =
            DependencyProperty.Register("CollapseDirection", typeof(SplitterCollapseDirection), typeof(Splitter),
                                        new PropertyMetadata(SplitterCollapseDirection.Down, OnCollapseDirectionPropertyChanged));

        /// <summary>
        /// Set which direction the splitter will attempt to collapse.
        /// </summary>
        public SplitterCollapseDirection CollapseDirection
        {
            get
            {
                return (SplitterCollapseDirection)GetValue(CollapseDirectionProperty);
            }
            set
            {
                SetValue(CollapseDirectionProperty, value);
            }
        }
        private static void OnCollapseDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnCollapseDirectionChanged();
                sender.OnPropertyChanged("CollapseDirection");
            }
        }
        private void OnCollapseDirectionChanged()
        {
            // Alignment is adjusted only after the first SizeChanged, and Splitter_SizeChanged
            // replays this call then.
            if (this._loadingComplete)
            {
                // The cross axis is set to Stretch. A Stretch on the movement axis becomes Center,
                // which GridResizingData maps to the same rows or columns, since Center and
                // Stretch share its default branch.
                if (false == this.IsHorizontalMovement)
                {
                    this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    if (System.Windows.VerticalAlignment.Stretch == this.VerticalAlignment)
                    {
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    }
                }
                else
                {
                    this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    if (System.Windows.HorizontalAlignment.Stretch == this.HorizontalAlignment)
                    {
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    }
                }
            }
        }
        #endregion // DepProp: CollapseDirection

        #region DepProp: CollapseAnimationDuration
        private static void OnCollapseAnimationDurationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Splitter s = sender as Splitter;
            if (s != null)
            {
                s.OnPropertyChanged("CollapseAnimationDuration");
            }
        }
        /// <summary>
        /// Default is 600 ms.
        /// </summary>
        public static readonly DependencyProperty CollapseAnimationDurationProperty = DependencyProperty.Register("CollapseAnimationDuration", typeof(int), typeof(Splitter), new PropertyMetadata(600, Splitter.OnCollapseAnimationDurationPropertyChanged));
        /// <summary>
        /// The duration, in milliseconds, of the animation that collapses or expands the splitter.
        /// </summary>
        public int CollapseAnimationDuration
        {
            get
            {
                return (int)GetValue(CollapseAnimationDurationProperty);
            }
            set
            {
                SetValue(CollapseAnimationDurationProperty, value);
            }
        }
        #endregion // DepProp: CollapseAnimationDuration

        #region Animation Methods

        #region Animation Members
        private Storyboard _collapseAnimation = null;
        #endregion // Animation Members
        /// <summary>
        /// Builds a two-key-frame animation of CurrentPosition from its present value to
        /// finalPosition over CollapseAnimationDuration. The spline control points (0,1) and (1,1)
        /// make most of the change happen early and ease into the end. Returns null when there is
        /// no parent grid.
        /// </summary>
        private Storyboard getCollapseAnimation(double finalPosition)
        {
            Grid grid = ParentGrid;

            if (grid != null)
            {
                _gridData = new GridResizingData(this);
                Storyboard sb = new Storyboard();
                DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();

                SplineDoubleKeyFrame kf_begin = new SplineDoubleKeyFrame();
                kf_begin.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.0, 1.0), ControlPoint2 = new Point(1.0, 1.0) };
                kf_begin.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0.0));
                kf_begin.Value = CurrentPosition;
                animation.KeyFrames.Add(kf_begin);

                SplineDoubleKeyFrame kf_end = new SplineDoubleKeyFrame();
                kf_end.KeySpline = new KeySpline() { ControlPoint1 = new Point(0.0, 1.0), ControlPoint2 = new Point(1.0, 1.0) };
                kf_end.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(CollapseAnimationDuration));
                kf_end.Value = finalPosition;
                animation.KeyFrames.Add(kf_end);

                sb.Children.Add(animation);

                Storyboard.SetTarget(animation, this);
                // Animating the CurrentPosition property sends each frame through
                // OnCurrentPositionChanged, so the grid resizes live.
                Storyboard.SetTargetProperty(animation, new PropertyPath(CurrentPositionProperty));

                // Adding a key that already exists throws, so any earlier storyboard under this
                // key is removed first.
                if (grid.Resources.Contains("ComponentArt_Splitter_Resizing_Animation"))
                {
                    grid.Resources.Remove("ComponentArt_Splitter_Resizing_Animation");
                }
                grid.Resources.Add("ComponentArt_Splitter_Resizing_Animation", sb);

                if (_collapseAnimation != null)
                {
                    // Detached so that a replaced storyboard no longer runs the completion logic.
                    _collapseAnimation.Completed -= collapseAnimation_Completed;
                }
                _collapseAnimation = sb;
                _collapseAnimation.Completed += new EventHandler(collapseAnimation_Completed);

                return sb;
            }

            return null;
        }

        /// <summary>
        /// Left and Up collapse toward 0, Right and Down toward MaxPosition.
        /// </summary>
        private Storyboard getFullCollapseAnimation()
        {
            _gridData = new GridResizingData(this);

            if (_gridData.IsCollapseShrinking())
            {
                return getCollapseAnimation(0.0);
            }
            else
            {
                return getCollapseAnimation(MaxPosition);
            }
        }

        private void collapseAnimation_Completed(object sender, EventArgs e)
        {
            GridResizingData data = new GridResizingData(this);

            // The held end value becomes CurrentPosition's own value before the animation is
            // stopped, so the stop changes nothing and later drags are no longer hidden by it.
            this.CurrentPosition = (double)GetValue(CurrentPositionProperty);
            _collapseAnimation.Stop();

            // After expanding, the saved GridLengths, with their original star or pixel units,
            // replace the values the animation wrote. This is skipped when a star row or column
            // outside the pair exists, and the animated sizes are kept.
            if (false == this.IsCollapsed)
            {
                System.Collections.IEnumerable cols;

                if (data.IsColumn())
                {
                    cols = this.ParentGrid.ColumnDefinitions;
                }
                else
                {
                    cols = this.ParentGrid.RowDefinitions;
                }

                bool hasStarRowsAndColumns = false;
                foreach (DependencyObject innerColumn in cols)
                {
                    RowOrColumn roc = new RowOrColumn(innerColumn);
                    if (
                        roc.Size.IsStar
                        && false == roc.Equals(data.RowOrColumn1)
                        && false == roc.Equals(data.RowOrColumn2)
                    )
                    {
                        // Expanding an old size 'shorten' can cause the Grid box to exceed its parent's boundaries.
                        hasStarRowsAndColumns = true;
                        break;
                    }
                }

                // For fancy layouts with lots of splitters this messes things up
                if (false == hasStarRowsAndColumns)
                {
                    data.RowOrColumn1.Size = this.OriginalSize1;
                    data.RowOrColumn2.Size = this.OriginalSize2;
                }

                if (this.Expanded != null)
                {
                    this.Expanded(this, new EventArgs());
                }
            }
            else
            {
                // After collapsing, the button shows the collapsed content, if any was given.
                if (CollapseButtonCollapsedContent != null)
                {
                    if (ActiveCollapseButton != null)
                    {
                        ActiveCollapseButton.Content = CollapseButtonCollapsedContent;
                    }
                }

                if (this.Collapsed != null)
                {
                    this.Collapsed(this, new EventArgs());
                }
            }
        }
        #endregion // Animation Methods

        private SplitterCollapseDirection oppositeDirection(SplitterCollapseDirection d)
        {
            SplitterCollapseDirection dopposite;
            switch (d)
            {
                case SplitterCollapseDirection.Left:
                    dopposite = SplitterCollapseDirection.Right;
                    break;
                case SplitterCollapseDirection.Right:
                    dopposite = SplitterCollapseDirection.Left;
                    break;
                case SplitterCollapseDirection.Up:
                    dopposite = SplitterCollapseDirection.Down;
                    break;
                case SplitterCollapseDirection.Down:
                // Down and any value not listed map to Up.
                default:
                    dopposite = SplitterCollapseDirection.Up;
                    break;
            }
            return dopposite;
        }

        #region DepProp: CollapseButtonVisibility
        public static readonly DependencyProperty CollapseButtonVisibilityProperty =
            DependencyProperty.Register("CollapseButtonVisibility", typeof(Visibility), typeof(Splitter),
                                        new PropertyMetadata(Visibility.Visible, OnCollapseButtonVisibilityPropertyChanged));
        /// <summary>
        /// Controls whether the collapse button is visible or not.
        /// </summary>
        public Visibility CollapseButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(CollapseButtonVisibilityProperty);
            }
            set
            {
                SetValue(CollapseButtonVisibilityProperty, value);
            }
        }
        private static void OnCollapseButtonVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnCollapseButtonVisibilityChanged();
                sender.OnPropertyChanged("CollapseButtonVisibility");
            }
        }
        private void OnCollapseButtonVisibilityChanged()
        {
            if (this.ActiveCollapseButton != null)
            {
                if (this.CollapseButtonVisibility == Visibility.Visible)
                {
                    this.ActiveCollapseButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.ActiveCollapseButton.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion // DepProp: CollapseButtonVisibility

        #region DepProp: PreviewStyle
        public static readonly DependencyProperty PreviewStyleProperty =
            DependencyProperty.Register("PreviewStyle", typeof(Style), typeof(Splitter),
                                        new PropertyMetadata(OnPreviewStylePropertyChanged));
        /// <summary>
        /// Controls the style of the splitter preview. The style will
        /// apply to a contentcontrol in code so the TargetType of the 
        /// style should be set to "ContentControl"
        /// </summary>
        public Style PreviewStyle
        {
            get
            {
                return (Style)GetValue(PreviewStyleProperty);
            }
            set
            {
                SetValue(PreviewStyleProperty, value);
            }
        }

        #region Property Methods
        private static void OnPreviewStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnPreviewStyleChanged();
                sender.OnPropertyChanged("PreviewStyle");
            }
        }
        private void OnPreviewStyleChanged()
        {
        }
        #endregion // Property Methods
        #endregion // DepProp: PreviewStyle

        #region DepProp: ShowsPreview
        public static readonly DependencyProperty ShowsPreviewProperty =
            DependencyProperty.Register("ShowsPreview", typeof(bool), typeof(Splitter),
                                        new PropertyMetadata(false, OnShowsPreviewPropertyChanged));
        /// <summary>
        /// Gets or sets a value indicating whether a splitter should show a preview
        /// bar instead of instantly resizing its attached rows or columns.
        /// </summary>
        public bool ShowsPreview
        {
            get
            {
                return (bool)GetValue(ShowsPreviewProperty);
            }
            set
            {
                SetValue(ShowsPreviewProperty, value);
            }
        }

        #region Property Methods
        private static void OnShowsPreviewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnShowsPreviewChanged();
                sender.OnPropertyChanged("ShowsPreview");
            }
        }
        private void OnShowsPreviewChanged()
        {
        }
        #endregion // Property Methods
        #endregion // DepProp: ShowsPreview

        #region Preview Methods
        private void showPreview()
        {
            // A new preview is created for each drag and hidden again in ProcessMouseUp. It is
            // aligned top-left and moved by its margin, so the margin holds its position.
            Control previewControl = new ContentControl();
            if (this.PreviewStyle != null)
            {
                previewControl.Style = this.PreviewStyle;
            }
            this.ParentGrid.Children.Add(previewControl);

            if (this.ParentGrid.ColumnDefinitions.Count > 0)
            {
                // Spanning every row and column lets the margin move the preview across the whole
                // grid.
                previewControl.SetValue(Grid.ColumnSpanProperty, this.ParentGrid.ColumnDefinitions.Count);
            }
            if (this.ParentGrid.RowDefinitions.Count > 0)
            {
                previewControl.SetValue(Grid.RowSpanProperty, this.ParentGrid.RowDefinitions.Count);
            }
            previewControl.Cursor = this.Cursor;
            previewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            previewControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            if (this.IsHorizontalMovement)
            {
                previewControl.Margin = new Thickness(this.CurrentPosition, 0, 0, 0);
            }
            else
            {
                previewControl.Margin = new Thickness(0, this.CurrentPosition, 0, 0);
            }

            // Apply the template so that its parts can be looked up
            previewControl.ApplyTemplate();

            FrameworkElement otherSplitterTemplate;
            FrameworkElement thisSplitterTemplate;
            if (this.IsHorizontalMovement)
            {
                // Left or right movement uses the vertical bar, so the VerticalTemplate part is
                // shown and HorizontalTemplate hidden, as in OnApplyTemplate.
                otherSplitterTemplate = Visual.FindElementByName(previewControl, "VerticalTemplate") as FrameworkElement;
                thisSplitterTemplate = Visual.FindElementByName(previewControl, "HorizontalTemplate") as FrameworkElement;
            }
            else
            {
                otherSplitterTemplate = Visual.FindElementByName(previewControl, "HorizontalTemplate") as FrameworkElement;
                thisSplitterTemplate = Visual.FindElementByName(previewControl, "VerticalTemplate") as FrameworkElement;
            }
            if (otherSplitterTemplate != null)
            {
                otherSplitterTemplate.Visibility = System.Windows.Visibility.Visible;
            }
            if (thisSplitterTemplate != null)
            {
                thisSplitterTemplate.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Account for both if no template was found, or width/height value was found in a template and NaN got overrided.
            if (this.IsHorizontalMovement)
            {
                // The cross-axis size is copied from the splitter. The size along the movement
                // axis is copied only when the template gives none.
                previewControl.Height = this.ActualHeight;
                if (null == otherSplitterTemplate || double.IsNaN(otherSplitterTemplate.Width))
                {
                    previewControl.Width = this.ActualWidth;
                }
            }
            else
            {
                previewControl.Width = this.ActualWidth;
                if (null == otherSplitterTemplate || double.IsNaN(otherSplitterTemplate.Height))
                {
                    previewControl.Height = this.ActualHeight;
                }
            }

            this.PreviewControl = previewControl;
        }

        private void hidePreview()
        {
            // The Contains check lets this run when the preview is already gone.
            if (null != this.PreviewControl && this.ParentGrid.Children.Contains(PreviewControl))
            {
                this.ParentGrid.Children.Remove(this.PreviewControl);
            }
            this.PreviewControl = null;
        }
        #endregion // Preview Methods

        #region Resize Properties
        /// <summary>
        /// Gets the parent grid that this splitter is within.
        /// </summary>
        public Grid ParentGrid
        {
            get { return Visual.ParentOfType<Grid>(this); }
        }

        #region Animation Members
        private GridResizingData _gridData;
        #endregion // Animation Members
        #region DepProp: CurrentPosition
        public static readonly DependencyProperty CurrentPositionProperty =
            DependencyProperty.Register("CurrentPosition", typeof(double), typeof(Splitter),
                                        new PropertyMetadata(OnCurrentPositionPropertyChanged));
        /// <summary>
        /// Gets or sets the position, in pixels, of the splitter between
        /// two columns or rows within a Grid.
        /// 
        /// Measured along the distance between the parent Grid.
        /// This value will be adjusted to match the position of the splitter
        /// every time one of the 
        /// <see cref="LeftColumn"/>,
        /// <see cref="RightColumn"/>,
        /// <see cref="RowAbove"/>,
        /// <see cref="RowBelow"/>
        /// are resized.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                // ReadLocalValue gives a Double only after a local value has been set. Before
                // that, the position is the actual size of the first row or column, so a left
                // column 200 wide gives 200.
                if (ReadLocalValue(CurrentPositionProperty) is Double)
                {
                    return (Double)GetValue(CurrentPositionProperty);
                }
                else
                {
                    return new GridResizingData(this).RowOrColumn1.AbsoluteSize;
                }
            }
            set
            {
                SetValue(CurrentPositionProperty, value);
            }
        }

        #region Property Methods
        private static void OnCurrentPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                double oldPosition = 0.0;
                double newPosition = 0.0;
                // The old and new values go through a string round trip. A value that does not
                // parse leaves 0.
                double.TryParse("" + e.OldValue, out oldPosition);
                double.TryParse("" + e.NewValue, out newPosition);
                sender.OnCurrentPositionChanged(oldPosition, newPosition);
                sender.OnPropertyChanged("CurrentPosition");
            }
        }
        /// <summary>
        /// Handles every position write: the user's, the animation's each frame, and its own
        /// clamping writes. A negative value set while not dragging counts from the far end, so
        /// with MaxPosition 500 a value of -100 becomes 400. A negative value set while dragging
        /// clamps to 0, and anything above MaxPosition clamps to MaxPosition. Each corrected write
        /// re-enters this method with the new value, so the early returns stop the old value from
        /// being applied as well.
        /// </summary>
        private void OnCurrentPositionChanged(double oldPosition, double newPosition)
        {
            // Tolerance in pixels for treating the splitter as sitting at an edge. With
            // MaxPosition 500, a position of 0.6 counts as collapsed toward the start and 499.5 as
            // collapsed toward the end.
            const double edgeTolerance = 1;

            if (newPosition < 0.0)
            {
                if (false == this.mouseDown)
                {
                    // A negative position is measured from the far end
                    this.CurrentPosition = this.MaxPosition + newPosition;
                    return;
                }
                // While dragging, clamp to the start
                this.CurrentPosition = 0.0;
                return;
            }
            else if (newPosition > this.MaxPosition)
            {
                this.CurrentPosition = this.MaxPosition;
                return;
            }
            else if (Math.Abs(newPosition) < edgeTolerance)
            {
                // Collapse
                _isCollapsed = true;
                if (CollapseButtonCollapsedContent != null && ActiveCollapseButton != null)
                {
                    if (CollapseDirection == SplitterCollapseDirection.Left || CollapseDirection == SplitterCollapseDirection.Up)
                    {
                        ActiveCollapseButton.Content = CollapseButtonCollapsedContent;
                    }
                }
            }
            else if (newPosition > this.MaxPosition - edgeTolerance)
            {
                _isCollapsed = true;

                if (CollapseButtonCollapsedContent != null && ActiveCollapseButton != null)
                {
                    if (CollapseDirection == SplitterCollapseDirection.Right || CollapseDirection == SplitterCollapseDirection.Down)
                    {
                        ActiveCollapseButton.Content = CollapseButtonCollapsedContent;
                    }
                }
            }
            else
            {
                // Expand
                _isCollapsed = false;
                if (ActiveCollapseButton != null)
                {
                    ActiveCollapseButton.Content = CollapseButtonContent;
                }
            }

            // Set the values for display.
            GridResizingData data = new GridResizingData(this);

            double oldPosition1 = data.RowOrColumn1.AbsoluteSize;
            double newPosition1 = newPosition;
            // Keeps the sum of the two sizes constant. With sizes 200 and 300 and a new position
            // of 250, the second becomes 250.
            double newPosition2 = data.RowOrColumn2.AbsoluteSize - (newPosition1 - oldPosition1);

            // If we're using star sizes, we should allow all to stretch with the parent
            if (data.RowOrColumn1.Size.IsStar && data.RowOrColumn2.Size.IsStar)
            {
                System.Collections.IEnumerable cols;

                if (data.IsColumn())
                {
                    cols = this.ParentGrid.ColumnDefinitions;
                }
                else
                {
                    cols = this.ParentGrid.RowDefinitions;
                }

                foreach (DependencyObject innerColumn in cols)
                {
                    RowOrColumn roc = new RowOrColumn(innerColumn);
                    if (roc.Equals(data.RowOrColumn1))
                    {
                        roc.Size = new GridLength(newPosition1, GridUnitType.Star);
                    }
                    else if (roc.Equals(data.RowOrColumn2))
                    {
                        roc.Size = new GridLength(newPosition2, GridUnitType.Star);
                    }
                    else if(roc.Size.IsStar)
                    {
                        // Preserve star measurements across the grid so that layout sizes don't blow up
                        roc.Size = new GridLength(roc.AbsoluteSize, GridUnitType.Star);
                    }
                }
            }
            else
            {
                // Does not help aspect ratios with fixed sizes vs stretch ratios
                if (!data.RowOrColumn1.Size.IsStar)
                {
                    data.RowOrColumn1.Size = new GridLength(newPosition1);
                }

                if (!data.RowOrColumn2.Size.IsStar)
                {
                    data.RowOrColumn2.Size = new GridLength(newPosition2);
                }
            }
        }
        #endregion // Property Methods

        /// <summary>
        /// Whether the splitter moves horizontally, that is, collapses
        /// to the left or to the right and resizes columns.
        /// </summary>
        private bool IsHorizontalMovement
        {
            get
            {
                // Left and Right resize columns, Up and Down resize rows.
                return SplitterCollapseDirection.Left == CollapseDirection || SplitterCollapseDirection.Right == CollapseDirection;
            }
        }
        #endregion // DepProp: CurrentPosition
        #endregion Resize Properties

        #region Resize Calculations

        /// <summary>
        /// Gets the maximum value of <see cref="CurrentPosition"/>
        /// </summary>
        public double MaxPosition
        {
            get
            {
                GridResizingData data = new GridResizingData(this);

                // Sum of the actual sizes of the two resized rows or columns, so 200 and 300 give
                // 500. A row or column holding the splitter itself is not included.
                return data.RowOrColumn1.AbsoluteSize + data.RowOrColumn2.AbsoluteSize;
            }
        }

        #region Resizing Column Properties
        /// <summary>
        /// Gets the column to the left of the splitter. This property
        /// will be null if the splitter does not resize the width of
        /// columns.
        /// </summary>
        public ColumnDefinition LeftColumn
        {
            get
            {
                GridResizingData data = new GridResizingData(this);
                return data.RowOrColumn1.AsColumn;
            }
        }

        /// <summary>
        /// Gets the column to the right of the splitter. This property
        /// will be null if the splitter does not resize the width of
        /// columns.
        /// </summary>
        public ColumnDefinition RightColumn
        {
            get
            {
                GridResizingData data = new GridResizingData(this);
                return data.RowOrColumn2.AsColumn;
            }
        }
        #endregion // Resizing Column Properties

        #region Resizing Row Properties
        /// <summary>
        /// Gets the row above the splitter. This property
        /// will be null if the splitter does not resize the height of
        /// rows.
        /// </summary>
        public RowDefinition RowAbove
        {
            get
            {
                GridResizingData data = new GridResizingData(this);
                return data.RowOrColumn1.AsRow;
            }
        }
        /// <summary>
        /// Gets the row below the splitter. This property
        /// will be null if the splitter does not resize the height of
        /// rows.
        /// </summary>
        public RowDefinition RowBelow
        {
            get
            {
                GridResizingData data = new GridResizingData(this);
                return data.RowOrColumn2.AsRow;
            }
        }
        #endregion // Resizing Row Properties
        #endregion // Resize Calculations

        #region Resize Enforcement
        private GridLength OriginalSize1 = new GridLength();
        private GridLength OriginalSize2 = new GridLength();

        private double OriginalPosition = 0.0;
        private double mousePositionDelta = 0.0;

        private bool mouseDown = false;
        #endregion // Resize Enforcement

        #region Template Elements
        #region DepProp: CollapseButtonContent
        public static readonly DependencyProperty CollapseButtonContentProperty =
            DependencyProperty.Register("CollapseButtonContent", typeof(object), typeof(Splitter),
                                        new PropertyMetadata(OnCollapseButtonContentPropertyChanged));
        /// <summary>
        /// Content shown on the collapse button while the splitter is expanded.
        /// 
        /// Could be a DataTemplate
        /// </summary>
        public object CollapseButtonContent
        {
            get
            {
                return GetValue(CollapseButtonContentProperty);
            }
            set
            {
                SetValue(CollapseButtonContentProperty, value);
            }
        }

        #region Property Methods
        private static void OnCollapseButtonContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnCollapseButtonContentChanged();
                sender.OnPropertyChanged("CollapseButtonContent");
            }
        }
        private void OnCollapseButtonContentChanged()
        {
            if (this._loadingComplete)
            {
                if (ActiveCollapseButton != null)
                {
                    // Custom expanded content paired with the default collapsed arrow drops the
                    // arrow, leaving no collapsed content. The defaults are recognised by
                    // reference.
                    if (CollapseButtonContent != defaultCollapseArrow && CollapseButtonCollapsedContent == defaultExpandArrow)
                    {
                        CollapseButtonCollapsedContent = null;
                    }
                    ActiveCollapseButton.Content = CollapseButtonContent;
                }
            }
        }
        #endregion // Property Methods
        #endregion // DepProp: CollapseButtonContent

        #region DepProp: CollapseButtonCollapsedContent
        public static readonly DependencyProperty CollapseButtonCollapsedContentProperty =
            DependencyProperty.Register("CollapseButtonCollapsedContent", typeof(object), typeof(Splitter),
                                        new PropertyMetadata(OnCollapseButtonCollapsedContentPropertyChanged));
        /// <summary>
        /// Provide a secondary content mode for when the Grid is collapsed and <see cref="CollapseButtonContent"/> loses
        /// its symbolic meanings. This can also be anything, but left null it assumes the default minimize/maximize contents.
        /// 
        /// Could be a DataTemplate
        /// </summary>
        public object CollapseButtonCollapsedContent
        {
            get
            {
                return GetValue(CollapseButtonCollapsedContentProperty);
            }
            set
            {
                SetValue(CollapseButtonCollapsedContentProperty, value);
            }
        }

        #region Property Methods
        private static void OnCollapseButtonCollapsedContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnCollapseButtonCollapsedContentChanged();
                sender.OnPropertyChanged("CollapseButtonCollapsedContent");
            }
        }
        private void OnCollapseButtonCollapsedContentChanged()
        {
            // While expanded, the collapsed content is only stored and is shown on the next
            // collapse.
            if (this._loadingComplete && this.IsCollapsed)
            {
                if (ActiveCollapseButton != null)
                {
                    ActiveCollapseButton.Content = CollapseButtonCollapsedContent;
                }
            }
        }
        #endregion // Property Methods
        #endregion // DepProp: CollapseButtonCollapsedContent

        #region DepProp: CollapseButtonStyle
        public static readonly DependencyProperty CollapseButtonStyleProperty =
            DependencyProperty.Register("CollapseButtonStyle", typeof(Style), typeof(Splitter),
                                        new PropertyMetadata(OnCollapseButtonStylePropertyChanged));
        /// <summary>
        /// Style applied to the collapse button when the button has no style of its own.
        /// </summary>
        public Style CollapseButtonStyle
        {
            get
            {
                return (Style)GetValue(CollapseButtonStyleProperty);
            }
            set
            {
                SetValue(CollapseButtonStyleProperty, value);
            }
        }

        #region Property Methods
        private static void OnCollapseButtonStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnCollapseButtonStyleChanged();
                sender.OnPropertyChanged("CollapseButtonStyle");
            }
        }
        private void OnCollapseButtonStyleChanged()
        {
            // A style the button already has takes precedence over CollapseButtonStyle.
            if (this.CollapseButtonStyle != null && ActiveCollapseButton != null && ActiveCollapseButton.Style == null)
            {
                ActiveCollapseButton.Style = CollapseButtonStyle;
            }
        }
        #endregion // Property Methods
        #endregion // DepProp: CollapseButtonStyle
        #endregion // Template Elements

        #region Licensing
        public void TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }
        #endregion // Licensing

        #region Theming
        #region DepProp: Theme
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(Theme), typeof(Splitter),
                                        new PropertyMetadata(OnThemePropertyChanged));
        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set
            {
                SetValue(ThemeProperty, value);
            }
        }

        #region Property Methods
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Splitter sender = d as Splitter;
            if (sender != null)
            {
                sender.OnThemeChanged();
                sender.OnPropertyChanged("Theme");
            }
        }
        private void OnThemeChanged()
        {
            // A theme without a Source is ignored. A theme style replaces the whole Style of the
            // splitter.
            if (this.Theme != null && this.Theme.Source != null)
            {
                Style themeStyle = (Style)Theming.GetResource(this.Theme, typeof(Splitter));
                if (themeStyle != null)
                {
                    this.Style = themeStyle;
                }
            }
        }
        #endregion // Property Methods
        #endregion // DepProp: Theme
        #endregion // Theming

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called when a property has changed. Allows subscribers
        /// to changes using the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged Members

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion // IDisposable Members
        
        #region Template Methods
        #region Load Completion Properties

        /// <summary>
        /// Flag for whether or not the layout is initialized.
        ///
        /// Visual State changes cause the measure pass to change
        /// for some reason, which causes a visual state change,
        /// which starts the measure pass over again at which time there
        /// are no template pieces, this is where the exception is thrown.
        /// </summary>
        private bool _loadingComplete = false;
        #endregion // Load Completion Methods

        /// <summary>
        /// The first SizeChanged marks the template and layout as ready. The deferred setup runs
        /// once, applying the button style before direction, content and visibility.
        /// </summary>
        private void Splitter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this._loadingComplete)
            {
                this._loadingComplete = true;

                // Setup the style and content depending on the collapse direction
                this.OnCollapseButtonStyleChanged();
                this.OnCollapseDirectionChanged();
                this.OnCollapseButtonContentChanged();
                this.OnCollapseButtonVisibilityChanged();
            }
        }

        /// <summary>
        /// Applies the template, picks the collapse button for the collapse direction
        /// and sets up its default content and the resize cursor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In design mode no button is wired and no direction is inferred.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            Licensing.VerifyLicense(this);

            // Map all the template pieces
            FrameworkElement LayoutRoot = (FrameworkElement)GetTemplateChild("LayoutRoot");
            Button VerticalCollapseButton = GetTemplateChild(VerticalCollapseButtonElement) as Button;
            Button HorizontalCollapseButton = GetTemplateChild(HorizontalCollapseButtonElement) as Button;

            // Users don't have to select a direction. For convenience the alignment properties match the obvious collapse
            // direction.
            if (false == (ReadLocalValue(Splitter.CollapseDirectionProperty) is SplitterCollapseDirection))
            {
                // Only a local CollapseDirection counts; a value from a style is overridden here.
                // Horizontal Stretch alone gives a row splitter collapsing Up, and vertical
                // Stretch alone gives a column splitter collapsing Left. Both or neither make the
                // axis ambiguous and throw.
                if (System.Windows.HorizontalAlignment.Stretch == this.HorizontalAlignment
                    && System.Windows.VerticalAlignment.Stretch != this.VerticalAlignment
                )
                {
                    CollapseDirection = SplitterCollapseDirection.Up;
                }
                else if (System.Windows.HorizontalAlignment.Stretch != this.HorizontalAlignment
                    && System.Windows.VerticalAlignment.Stretch == this.VerticalAlignment
                )
                {
                    CollapseDirection = SplitterCollapseDirection.Left;
                }
                else
                {
                    // Throw an InvalidLayoutConfiguration exception if setting the alignment properties
                    throw new InvalidLayoutConfiguration("Splitter direction is not properly set. Please use CollapseDirection, HorizontalAlignment=\"Stretch\" or VerticalAlignment=\"Stretch\" properties.");
                }
            }

            // A part with one of these names that is not a Grid throws on the cast. A missing part
            // is null and is skipped.
            Grid HorizontalTemplate = (Grid)GetTemplateChild("HorizontalTemplate");
            Grid VerticalTemplate = (Grid)GetTemplateChild("VerticalTemplate");

            // Get the proper collapsing button
            string directionResourceKey = null;
            string expansionResourceKey = null;

            if (this.IsHorizontalMovement)
            {
                // A column splitter is a vertical bar, so it uses VerticalCollapseButton.
                this.ActiveCollapseButton = VerticalCollapseButton;

                if (null != VerticalTemplate)
                {
                    VerticalTemplate.Visibility = Visibility.Visible;
                }
                if (null != HorizontalTemplate)
                {
                    HorizontalTemplate.Visibility = Visibility.Collapsed;
                }

                // Default arrows are used only when no CollapseButtonContent is given and
                // LayoutRoot exists. The arrow for the collapse direction shows while expanded and
                // the opposite arrow shows while collapsed.
                if (null == CollapseButtonContent && null != LayoutRoot)
                {
                    if (CollapseDirection == SplitterCollapseDirection.Left)
                    {
                        directionResourceKey = "LeftArrow";
                        expansionResourceKey = "RightArrow";
                    }
                    else
                    {
                        directionResourceKey = "RightArrow";
                        expansionResourceKey = "LeftArrow";
                    }
                }
            }
            else
            {
                this.ActiveCollapseButton = HorizontalCollapseButton;

                if (null != VerticalTemplate)
                {
                    VerticalTemplate.Visibility = Visibility.Collapsed;
                }
                if (null != HorizontalTemplate)
                {
                    HorizontalTemplate.Visibility = Visibility.Visible;
                }

                if (null == CollapseButtonContent && null != LayoutRoot)
                {
                    if (SplitterCollapseDirection.Up == CollapseDirection)
                    {
                        directionResourceKey = "UpArrow";
                        expansionResourceKey = "DownArrow";
                    }
                    else
                    {
                        directionResourceKey = "DownArrow";
                        expansionResourceKey = "UpArrow";
                    }
                }
            }

            if (this.ActiveCollapseButton != null)
            {
                this.ActiveCollapseButton.Click += new RoutedEventHandler(this.OnCollapseButtonClick);
                this.ActiveCollapseButton.MouseMove += new MouseEventHandler(this.OnCollapseButtonMouseMove);

                // For dragging functionality on each button
                ActiveCollapseButton.ClickMode = ClickMode.Press;
            }

            // CollapseButtonCollapsedContent will be assigned default as the expansion key if there is a directionResourceKey and no collapsed content was set.
            if (directionResourceKey != null && LayoutRoot.Resources.Contains(directionResourceKey))
            {
                // The default arrows are kept so OnCollapseButtonContentChanged can tell them
                // apart from user content. Collapsed content is taken from the resources only when
                // none was set.
                defaultCollapseArrow = LayoutRoot.Resources[directionResourceKey];
                LayoutRoot.Resources.Remove(directionResourceKey);
                CollapseButtonContent = defaultCollapseArrow;

                if (null == CollapseButtonCollapsedContent && LayoutRoot.Resources.Contains(expansionResourceKey))
                {
                    defaultExpandArrow = LayoutRoot.Resources[expansionResourceKey];
                    LayoutRoot.Resources.Remove(expansionResourceKey);
                    CollapseButtonCollapsedContent = defaultExpandArrow;
                }
            }

            // A resize cursor is set only when no cursor is given.
            if (null == Cursor)
            {
                if (this.IsHorizontalMovement)
                {
                    base.Cursor = Cursors.SizeWE;
                }
                else
                {
                    base.Cursor = Cursors.SizeNS;
                }
            }

        }
        #endregion //Template Methods
    }
    #endregion // Public Class Splitter
}
