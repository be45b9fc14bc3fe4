/*
 * Lets the user drag a rectangle over an XY chart's plot area to zoom both axes to the dragged
 * data range, keeping a stack of past ranges for Back and Home buttons. The first CreateVisual
 * call subscribes to the chart's mouse events, records the current full axis ranges as the home
 * frame, and builds the canvas, button bar and a crosshair. A press anchors one corner and leaves
 * the old crosshair in place as a marker. Hovering stretches the rectangle, and a release applies
 * the ranges through SetZoomCoordinateRanges, pushing a new frame when the range changed. An axis
 * with zooming turned off keeps its current range, and the rectangle spans its full length. While
 * a zoom is shown the Y axis is forced into scrolling mode; its earlier mode comes back on return
 * to the home frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// This class handles ZoomRectangle capabilities for XY Charts. It draws a rectangle and notifies a chart object that
    /// the axis range need to be changes, based on the rectangle area. 
    /// </summary>
    /// <seealso>XY Chart</seealso>
    public class ZoomRectangle : MainChartAreaMember, IXYMainChartAreaMember, IDisposable
    {
        #region class SelectedZoomRectangle
        /// <summary>
        /// Data values of the last applied zoom; on each axis, start holds the lower logical value
        /// and end the higher. A new instance is created for each applied zoom, which is how a
        /// release detects that the range changed.
        /// </summary>
        public class SelectedZoomRectangle
        {
            public object XRangeStart { get; internal set; }
            public object XRangeEnd { get; internal set; }
            public object YRangeStart { get; internal set; }
            public object YRangeEnd { get; internal set; }
        }
        #endregion

        #region struct ZoomStackFrame
        /// <summary>
        /// One zoom state: the data values of the two dragged corners, not necessarily in order.
        /// </summary>
        private struct ZoomStackFrame
        {
            public object XMouseDown { get; set; }
            public object YMouseDown { get; set; }
            public object XMouse { get; set; }
            public object YMouse { get; set; }
        }
        #endregion

        #region class CrossHair

        /// <summary>
        /// Crosshair lines drawn as a solid white line under a black dash of one pixel on and one
        /// off, so each line shows against light and dark backgrounds alike.
        /// </summary>
        private class CrossHair
        {
            private Canvas canvas;
            private Line vLineWhite;
            private Line vLineDash;
            private Line hLineWhite;
            private Line hLineDash;

            private double width;
            private double height;

            public CrossHair(Canvas canvas, double width, double height, bool hasVertical, bool hasHorizontal)
            {
                this.canvas = canvas;

                this.height = height;
                this.width = width;

                // Also sizes the shared canvas to the plot area.
                canvas.Width = width;
                canvas.Height = height;

                // Both brushes share this alpha.
                byte opacity = 0xc0;

                SolidColorBrush whiteBrush = new SolidColorBrush(Color.FromArgb(opacity,0xff, 0xff, 0xff));
                SolidColorBrush blackBrush = new SolidColorBrush(Color.FromArgb(opacity,0x00, 0x00, 0x00));

                double d1 = 1;
                double d2 = 1;

                // The horizontal line marks Y and is built only when hasHorizontal is set; the
                // vertical line likewise follows hasVertical.
                if (hasHorizontal)
                {
                    hLineWhite = new Line()
                    {
                        Stroke = whiteBrush,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = width,
                        Y1 = 0,
                        Y2 = 0
                    };
                    DoubleCollection dashList = new DoubleCollection(); // Don't use constructor parameters here - doesn't compile correctly
                    dashList.Add(d1);
                    dashList.Add(d2);

                    hLineDash = new Line()
                    {
                        Stroke = blackBrush,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = width,
                        Y1 = 0,
                        Y2 = 0,
                        StrokeDashArray = dashList
                    };

                    canvas.Children.Add(hLineWhite);
                    canvas.Children.Add(hLineDash);
                }

                if (hasVertical)
                {
                    vLineWhite = new Line()
                    {
                        Stroke = whiteBrush,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = 0,
                        Y1 = 0,
                        Y2 = height
                    };
                    DoubleCollection dashList = new DoubleCollection(); // Don't use constructor parameters here - doesn't compile correctly
                    dashList.Add(d1);
                    dashList.Add(d2);
                    vLineDash = new Line()
                    {
                        Stroke = blackBrush,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = 0,
                        Y1 = 0,
                        Y2 = height,
                        StrokeDashArray = dashList
                    };

                    canvas.Children.Add(vLineWhite);
                    canvas.Children.Add(vLineDash);
                }
            }

            public void MoveTo(Point point)
            {
                // Snaps to the pixel center so the 1-pixel lines stay sharp: 12.7 becomes 12.5,
                // and 13.0 becomes 13.5.
                point = new Point(Math.Floor(point.X) + 0.5, Math.Floor(point.Y) + 0.5);

                // Only the lines that were built are moved; the white and dashed lines of one
                // direction are always created together.
                if (hLineWhite != null)
                {
                    hLineWhite.Y1 = point.Y;
                    hLineWhite.Y2 = point.Y;
                    hLineDash.Y1 = point.Y;
                    hLineDash.Y2 = point.Y;
                }

                if (vLineWhite != null)
                {
                    vLineWhite.X1 = point.X;
                    vLineWhite.X2 = point.X;
                    vLineDash.X1 = point.X;
                    vLineDash.X2 = point.X;
                }
            }

            /// <summary>
            /// Takes this crosshair's lines off the canvas; used for the anchor marker left at the
            /// previous press.
            /// </summary>
            public void Remove()
            {
                if (hLineWhite != null)
                {
                    canvas.Children.Remove(hLineWhite);
                    canvas.Children.Remove(hLineDash);
                }

                if (vLineWhite != null)
                {
                    canvas.Children.Remove(vLineWhite);
                    canvas.Children.Remove(vLineDash);
                }
            }
        }
        
        #endregion

        #region Dependency properties

        public static readonly DependencyProperty ZoomRectangleTemplateProperty = DependencyProperty.Register(nameof(ZoomRectangleTemplate), typeof(DataTemplate), typeof(ZoomRectangle), new PropertyMetadata(null, OnZoomRectangleTemplateChanged));
        public static readonly DependencyProperty BackButtonEnabledProperty = DependencyProperty.Register(nameof(BackButtonEnabled), typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnBackButtonEnabledChanged));
        public static readonly DependencyProperty HomeButtonEnabledProperty = DependencyProperty.Register(nameof(HomeButtonEnabled), typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnHomeButtonEnabledChanged));
        public static readonly DependencyProperty XAxisZoomingEnabledProperty = DependencyProperty.Register(nameof(XAxisZoomingEnabled), typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnXAxisZoomingEnabledChanged));
        public static readonly DependencyProperty YAxisZoomingEnabledProperty = DependencyProperty.Register(nameof(YAxisZoomingEnabled), typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnYAxisZoomingEnabledChanged));
        public static readonly DependencyProperty SelectedRectangleProperty = DependencyProperty.Register(nameof(SelectedRectangle), typeof(SelectedZoomRectangle), typeof(ZoomRectangle), new PropertyMetadata(OnSelectedRectangleChanged));

        /// <summary>
        /// Number of valid frames in zoomStack; the top valid frame, at stackDepth - 1, is the
        /// range currently shown. Entries past it are left over after Back and are overwritten by
        /// the next pushed frame.
        /// </summary>
        private int stackDepth = 0;
        private Canvas canvas;
        private StackPanel buttons;
        private bool eventHandlersDefined = false;
        private bool mouseDown = false;
        /// <summary>
        /// Crosshair left at the press point to mark the anchor corner, while crossHair follows the
        /// pointer.
        /// </summary>
        private CrossHair crossHairDown;
        private CrossHair crossHair;
        private Button backButton;
        private Button homeButton;

        private Collection<ZoomStackFrame> zoomStack = new Collection<ZoomStackFrame>();

        /// <summary>
        /// Data values of the anchor corner and the current corner. SetZoomCoordinateRanges orders
        /// them, so a drag in any direction works.
        /// </summary>
        private object XMouseDown = null;
        private object YMouseDown = null;
        private object XMouse = null;
        private object YMouse = null;

        /// <summary>
        /// Y axis scrolling mode saved before the first zoom, restored when the view returns to the
        /// home frame.
        /// </summary>
        private bool yInnScrollingMode = false;
        private FrameworkElement tracker = null;
        /// <summary>
        /// Device positions of the current and anchor corners. For an axis with zooming off, they
        /// hold the axis length and 0 instead.
        /// </summary>
        private Point mousePosition;
        private Point mouseDownPosition;
        public DataTemplate ZoomRectangleTemplate
        {
            get { return (DataTemplate)GetValue(ZoomRectangleTemplateProperty); }
            set { SetValue(ZoomRectangleTemplateProperty, value); }
        }

        private static void OnZoomRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }

        public bool BackButtonEnabled
        {
            get { return (bool)GetValue(BackButtonEnabledProperty); }
            set { SetValue(BackButtonEnabledProperty, value); }
        }

        private static void OnBackButtonEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }

        public bool HomeButtonEnabled
        {
            get { return (bool)GetValue(HomeButtonEnabledProperty); }
            set { SetValue(HomeButtonEnabledProperty, value); }
        }

        private static void OnHomeButtonEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }

        public bool XAxisZoomingEnabled
        {
            get { return (bool)GetValue(XAxisZoomingEnabledProperty); }
            set { SetValue(XAxisZoomingEnabledProperty, value); }
        }

        private static void OnXAxisZoomingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }

        public bool YAxisZoomingEnabled
        {
            get { return (bool)GetValue(YAxisZoomingEnabledProperty); }
            set { SetValue(YAxisZoomingEnabledProperty, value); }
        }

        private static void OnYAxisZoomingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }
        public SelectedZoomRectangle SelectedRectangle
        {
            get { return (SelectedZoomRectangle)GetValue(SelectedRectangleProperty); }
            private set { SetValue(SelectedRectangleProperty, value); }
        }

        private static void OnSelectedRectangleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle ZoomRectangle = (ZoomRectangle)o; // Required
        }
        #endregion

        public ZoomRectangle()
        {
        }

        public void Dispose()
        {
            if (eventHandlersDefined)
            {
                this.Chart.MouseLeftButtonDownOnCoordinateSystem -= Chart_MouseLeftButtonDownOnCoordinateSystem;
                this.Chart.MouseLeftButtonUpOnCoordinateSystem -= Chart_MouseLeftButtonUpOnCoordinateSystem;
                this.Chart.MouseHoverOverCoordinateSystem -= Chart_MouseHoverOverCoordinateSystem;
                this.Chart.MouseLeave -= Chart_MouseLeave;
            }
            if (Visual != null)
                Utils.Detach(Visual);
        }

        private void PopulateVisual()
        {
            // Rebuilds the overlay from scratch; when not visible, the visual is left empty.
            Visual.Children.Clear();
            if (Visible)
            {
                Visual.UseLayoutRounding = true;
                canvas = new Canvas();
                canvas.Opacity = 1;
                Visual.Children.Add(canvas);
                // The canvas ignores hit tests so the chart keeps getting mouse events; the button
                // panel is a separate child and stays clickable.
                canvas.IsHitTestVisible = false;

                buttons = new StackPanel() { Orientation = Orientation.Horizontal };
                buttons.VerticalAlignment = VerticalAlignment.Top;
                buttons.HorizontalAlignment = HorizontalAlignment.Left;

                Visual.Children.Add(buttons);
                // Collapsed until a zoom adds a second frame.
                buttons.Visibility = Visibility.Collapsed;
                CreateControlButtons();

                crossHair = CreateCrossHair();
            }
        }

        private CrossHair CreateCrossHair()
        {
            // X zooming gives the vertical line, and Y zooming the horizontal one.
            return new CrossHair(canvas, this.CoordinatesMapping.Width, this.CoordinatesMapping.Height, XAxisZoomingEnabled, YAxisZoomingEnabled);
        }

        public override void CreateVisual(object context)
        {
            // Only the first call does anything.
            if (this.Context == null)
                this.SetMouseTracking(context);
        }

        private void SetMouseTracking(object context)
        {
            this.Context = context as IMainChartAreaMemberContext;

            if (!eventHandlersDefined)
            {
                this.Chart.MouseLeftButtonDownOnCoordinateSystem += Chart_MouseLeftButtonDownOnCoordinateSystem;
                this.Chart.MouseLeftButtonUpOnCoordinateSystem += Chart_MouseLeftButtonUpOnCoordinateSystem;
                this.Chart.MouseHoverOverCoordinateSystem += Chart_MouseHoverOverCoordinateSystem;
                this.Chart.MouseLeave += Chart_MouseLeave;

                // The full actual axis ranges become frame 0, the target of the Home button.
                this.XMouseDown = this.CoordinatesMapping.XAxisMapping.ActualMinValue;
                this.XMouse = this.CoordinatesMapping.XAxisMapping.ActualMaxValue;
                this.YMouseDown = this.CoordinatesMapping.YAxisMapping.ActualMinValue;
                this.YMouse = this.CoordinatesMapping.YAxisMapping.ActualMaxValue;
                // This runs before PopulateVisual creates the button panel. That works only
                // because StackZoomFrame does not touch the buttons at depth 1.
                this.StackZoomFrame();

                this.eventHandlersDefined = true;
                this.PopulateVisual();
            }
        }

        
        private void Chart_MouseLeftButtonDownOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible)
                return;

            // Drops the anchor marker of the previous press, if any.
            if (crossHairDown != null)
                this.crossHairDown.Remove();

            // The crosshair that was following the pointer stays at the press point as the anchor
            // marker, and a fresh one follows from here.
            this.crossHairDown = this.crossHair;
            this.crossHair = CreateCrossHair();
            this.crossHair.MoveTo(e.MousePosition);
            canvas.Opacity = 1;
            mouseDown = true;
            double x;
            double y;

            // For an axis with zooming off, the stored data values keep the current range and the
            // anchor position is 0, the start of that axis.
            if (XAxisZoomingEnabled)
            {
                XMouse = e.XCoordinate;
                XMouseDown = e.XCoordinate;
               

                x = e.MousePosition.X;
            }
            else
                x = 0;

            if (YAxisZoomingEnabled)
            {
                YMouse = e.YCoordinate;
                YMouseDown = e.YCoordinate;
             
                y = e.MousePosition.Y;
            }
            else
                y = 0;

            mousePosition = new Point(x, y);
            mouseDownPosition = mousePosition;

            // Saved only at the home frame, so a mode already forced to true by an earlier zoom
            // never overwrites the original.
            if (stackDepth <= 1)
                yInnScrollingMode = this.Chart.YAxis.InScrollingMode;

            // Stays true while a zoom is being made or shown.
            this.Chart.YAxis.InScrollingMode = true;

            HandleTracking();
        }

        private void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible)
                return;

            mousePosition = e.MousePosition;
            // Coordinates update even with no button down, so a press that reported no coordinate
            // picks up the first one here.
            if (e.XCoordinate != null && XAxisZoomingEnabled)
            {
                XMouse = e.XCoordinate;
                if (XMouseDown == null)
                    XMouseDown = XMouse;
            }
            if (e.YCoordinate != null && YAxisZoomingEnabled)
            {
                YMouse = e.YCoordinate;
                if (YMouseDown == null)
                    YMouseDown = YMouse;
            }

            // An axis with zooming off uses its full target length, so with the anchor at 0 the
            // rectangle covers that whole axis. For example, with Y off and a target length of
            // 300, the rectangle runs from 0 to 300 vertically.
            double x = XAxisZoomingEnabled ? mousePosition.X : this.CoordinatesMapping.XAxisMapping.TargetLength;
            double y = YAxisZoomingEnabled ? mousePosition.Y : this.CoordinatesMapping.YAxisMapping.TargetLength;
            
            mousePosition = new Point(x, y);
            HandleTracking();
        }

        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Visible)
                return;

            // Cancels the drag without zooming; at the home frame the saved scrolling mode is put
            // back, since nothing was applied.
            if (mouseDown && stackDepth <= 1)
                this.Chart.YAxis.InScrollingMode = yInnScrollingMode;
            mouseDown = false;
            HandleTracking();
        }

        public override void OnMouseLeave(Point position)
        {
            // Hides the whole overlay, buttons and crosshair included, while the pointer is
            // outside. Chart_MouseLeave, by contrast, only cancels a drag.
            Visual.Visibility = Visibility.Collapsed;
        }

        public override void OnMouseEnter(Point position)
        {
            Visual.Visibility = Visibility.Visible;
        }

        private void Chart_MouseLeftButtonUpOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {

            // A release with no press on the plot area, or after leaving cancelled the drag, is
            // ignored.
            if (!mouseDown)
            {
                return;
            }
            // Kept for comparison, because SetZoomCoordinateRanges assigns a new instance only
            // when it applies a range.
            SelectedZoomRectangle previousRectangle = SelectedRectangle;
            SetZoomCoordinateRanges();

            mouseDown = false;
            // A changed reference means a zoom was applied, and it becomes a new frame. Otherwise,
            // as after a click with no drag, the saved scrolling mode is put back if still at
            // home.
            if (SelectedRectangle != previousRectangle)
                StackZoomFrame();
            else if (stackDepth <= 1)
                this.Chart.YAxis.InScrollingMode = yInnScrollingMode;

            if (crossHairDown != null)
                this.crossHairDown.Remove();

            HandleTracking();
        }

        private void HandleTracking()
        {
            // The crosshair follows the pointer with or without a drag.
            this.crossHair.MoveTo(mousePosition);

            if (mouseDown)
            {
                // Normalizes the two corners so the rectangle can be dragged in any direction.
                double left = Math.Min(mouseDownPosition.X, mousePosition.X);
                double right = Math.Max(mouseDownPosition.X, mousePosition.X);
                double top = Math.Min(mouseDownPosition.Y, mousePosition.Y);
                double bottom = Math.Max(mouseDownPosition.Y, mousePosition.Y);

                left = RoundToPixel(left);
                right = RoundToPixel(right);
                top = RoundToPixel(top);
                bottom = RoundToPixel(bottom);

                Tracker.SetValue(Canvas.LeftProperty, left);
                Tracker.SetValue(Canvas.TopProperty, top);
                // The +1 covers both edge pixels: corners at 10.2 and 40.9 round to 10.5 and 40.5,
                // giving a width of 31.
                Tracker.Width = right - left + 1;
                Tracker.Height = bottom - top + 1;
                Tracker.Visibility = Visibility.Visible;
            }
            else
                Tracker.Visibility = Visibility.Collapsed;
        }

        private double RoundToPixel(double x)
        {
            // Floor plus 0.5 puts the edge on a pixel center, matching the crosshair lines.
            return Math.Floor(x) + 0.5;
        }

        private FrameworkElement Tracker
        {
            get
            {
                if (tracker == null)
                {
                    CreateTracker();
                }
                return tracker;
            }
        }

        private void CreateTracker()
        {
            if (ZoomRectangleTemplate != null)
            {
                tracker = ZoomRectangleTemplate.LoadContent() as FrameworkElement;
                // Z-index 10 puts the rectangle above the crosshair lines in the same canvas.
                tracker.SetValue(Panel.ZIndexProperty, 10);
            }
            else
            {
                tracker = ((DataTemplate)(Chart.DefaultDataTemplates["ZoomRectangle"])).LoadContent() as FrameworkElement;
                tracker.SetValue(Panel.ZIndexProperty, 10);
            }

            canvas.Children.Add(tracker);
        }

        private void CreateControlButtons()
        {
            // The enabled flags are read only here, when the visual is built; changing them later
            // does not add or remove buttons.
            if (HomeButtonEnabled)
            {
                homeButton = ((DataTemplate)(Chart.DefaultDataTemplates["ZoomHomeButton"])).LoadContent() as Button;
                homeButton.Click += HomeButtonClick;
                buttons.Children.Add(homeButton);
            }
            
            if (BackButtonEnabled)
            {
                backButton = ((DataTemplate)(Chart.DefaultDataTemplates["ZoomBackButton"])).LoadContent() as Button;
                backButton.Click += BackButtonClick;
                buttons.Children.Add(backButton);
            }
        }

        private void HomeButtonClick(object sender, RoutedEventArgs e)
        {
            BackToStackFrame(0);
        }

        private void BackButtonClick(object sender, RoutedEventArgs e)
        {
            // The top frame is the current view, so the previous zoom is the frame below it, at
            // stackDepth - 2. With three frames this goes to index 1 and leaves two; at the home
            // frame the index is -1 and the click does nothing.
            BackToStackFrame(stackDepth - 2);
        }

        private void BackToStackFrame(int index)
        {
            // Frames above the index stay in the list but fall outside stackDepth.
            if (0 <= index && index < stackDepth)
            {
                XMouse = zoomStack[index].XMouse;
                YMouse = zoomStack[index].YMouse;
                XMouseDown = zoomStack[index].XMouseDown;
                YMouseDown = zoomStack[index].YMouseDown;

                // Reapplies the stored ranges, then cuts the depth so the restored frame is on
                // top.
                SetZoomCoordinateRanges();
                stackDepth = index + 1;
                // Back at the home frame: the buttons are hidden and the saved Y axis scrolling
                // mode is put back.
                if (stackDepth <= 1)
                {
                    this.buttons.Visibility = Visibility.Collapsed;
                    this.Chart.YAxis.InScrollingMode = yInnScrollingMode;
                }
                else
                    this.buttons.Visibility = Visibility.Visible;
                this.HandleTracking();
            }
        }

        private void StackZoomFrame()
        {
            ZoomStackFrame frame = new ZoomStackFrame()
                {
                    XMouse = this.XMouse,
                    YMouse = this.YMouse,
                    XMouseDown = this.XMouseDown,
                    YMouseDown = this.YMouseDown
                };

            // Overwrites a leftover entry past the depth instead of appending, so the list does
            // not grow after Back.
            if (zoomStack.Count > stackDepth)
                zoomStack[stackDepth] = frame;
            else
                zoomStack.Add(frame);

            stackDepth++;

            // The buttons appear once there is a frame to go back to.
            if (stackDepth > 1)
                buttons.Visibility = Visibility.Visible;
        }

        private void SetZoomCoordinateRanges()
        {
            // Nothing is applied until all four corner values are known.
            if (XMouse != null && YMouse != null && XMouseDown != null && YMouseDown != null)
            {
                double xDataMouseDown = this.CoordinatesMapping.XAxisMapping.Data2Logical(XMouseDown);
                double xDataMouse = this.CoordinatesMapping.XAxisMapping.Data2Logical(XMouse);
                double yDataMouseDown = this.CoordinatesMapping.YAxisMapping.Data2Logical(YMouseDown);
                double yDataMouse = this.CoordinatesMapping.YAxisMapping.Data2Logical(YMouse);

                // A zero-width span on either axis, such as a click without a drag, applies no
                // zoom and leaves SelectedRectangle unchanged.
                if (xDataMouse == xDataMouseDown || yDataMouse == yDataMouseDown)
                    return;

                object xx0;
                object xx1;
                object yy0;
                object yy1;
                // Corners are ordered by logical value so each range is passed from low to high.
                if (xDataMouseDown < xDataMouse)
                {
                    xx0 = XMouseDown;
                    xx1 = XMouse;
                }
                else
                {
                    xx0 = XMouse;
                    xx1 = XMouseDown;
                }
                
                if (yDataMouseDown < yDataMouse)
                {
                    yy0 = YMouseDown;
                    yy1 = YMouse;
                }
                else
                {
                    yy0 = YMouse;
                    yy1 = YMouseDown;
                }


                (Chart as XYChart).SetXRange(xx0, xx1);
                (Chart as XYChart).SetYRange(yy0, yy1);
                // The Y logical bounds are set on the mapping directly, as well as through
                // SetYRange.
                this.CoordinatesMapping.YAxisMapping.ActualLogicalMinValue = this.CoordinatesMapping.YAxisMapping.Data2Logical(yy0);
                this.CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue = this.CoordinatesMapping.YAxisMapping.Data2Logical(yy1);

                // A new instance on every applied zoom; the release handler compares it by
                // reference with the previous one.
                SelectedRectangle = new SelectedZoomRectangle()
                {
                    XRangeStart = xx0,
                    XRangeEnd = xx1,
                    YRangeStart = yy0,
                    YRangeEnd = yy1
                };

                Chart.InvalidateCoordinateRanges("ZoomRectangle");

                this.CoordinatesMapping.YAxisMapping.UseReferenceValue = false;
            }
        }
    }
}
