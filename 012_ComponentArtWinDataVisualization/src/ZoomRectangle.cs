/*
 * Lets the user drag a rectangle over the chart's plot area and zooms both axes to the data range
 * it covers, keeping a stack of past zooms for the Home and Back buttons. The chart's
 * coordinate-system mouse events drive everything. Pressing the button records the start corner,
 * and hovering updates the end corner and redraws the crosshairs and the tracker rectangle.
 * Releasing the button applies the range through SetZoomCoordinateRanges and pushes a frame. The
 * corner values are data-space objects shared by the mouse handlers, the stack and the
 * SelectedRectangle property. Setting SelectedRectangle from outside feeds the same fields and the
 * same range update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class ZoomRectangle : MainChartAreaMember, IXYMainChartAreaMember, IDisposable
    {
        /// <summary>
        /// Holds a zoomed range as four data-space values, ordered low to high when it is produced
        /// by SetZoomCoordinateRanges.
        /// </summary>
        public class SelectedZoomRectangle : IEqualityComparer
        {
            public SelectedZoomRectangle() { }

            public SelectedZoomRectangle(object xRangeStart, object xRangeEnd, object yRangeStart, object yRangeEnd)
            {
                XRangeStart = xRangeStart;
                XRangeEnd = xRangeEnd;
                YRangeStart = yRangeStart;
                YRangeEnd = yRangeEnd;
            }

            public object XRangeStart { get; internal set; }
            public object XRangeEnd { get; internal set; }
            public object YRangeStart { get; internal set; }
            public object YRangeEnd { get; internal set; }
            public override bool Equals(object obj)
            {
                if (base.Equals(obj))
                    return true;
                SelectedZoomRectangle ss = obj as SelectedZoomRectangle;
                if (ss == null)
                    return false;
                // The == operator on object compares references, so rectangles are equal only when
                // each range field refers to the same object.
                return ss.XRangeStart == XRangeStart && ss.XRangeEnd == XRangeEnd && ss.YRangeStart == YRangeStart && ss.YRangeEnd == YRangeEnd;
            }

            #region IEqualityComparer Members

            bool IEqualityComparer.Equals(object x, object y)
            {
                // Delegates to the overridden Equals, so a null first argument gives false instead
                // of throwing.
                return x != null && x.Equals(y);
            }

            int IEqualityComparer.GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Gets/sets zoom rectangle template for axis using DataTemplate.
        /// </summary>
        public DataTemplate ZoomRectangleTemplate
        {
            get { return (DataTemplate)GetValue(ZoomRectangleTemplateProperty); }
            set { SetValue(ZoomRectangleTemplateProperty, value); }
        }

        public static readonly DependencyProperty ZoomRectangleTemplateProperty = DependencyProperty.Register("ZoomRectangleTemplate", typeof(DataTemplate), typeof(ZoomRectangle), new PropertyMetadata(null, OnZoomRectangleTemplateChanged));
        static void OnZoomRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { ZoomRectangle tr = (ZoomRectangle)o; }

        /// <summary>
        /// Gets/sets BackButtonEnabledProperty, which controls whether back button will be displayed.
        /// </summary>
        public bool BackButtonEnabled
        {
            get { return (bool)GetValue(BackButtonEnabledProperty); }
            set { SetValue(BackButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty BackButtonEnabledProperty = DependencyProperty.Register("BackButtonEnabled", typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnBackButtonEnabledChanged));
        static void OnBackButtonEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { ZoomRectangle tr = (ZoomRectangle)o; }

        /// <summary>
        /// Gets/sets HomeButtonEnabledProperty, which controls whether Home button will be displayed.
        /// </summary>
        public bool HomeButtonEnabled
        {
            get { return (bool)GetValue(HomeButtonEnabledProperty); }
            set { SetValue(HomeButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty HomeButtonEnabledProperty = DependencyProperty.Register("HomeButtonEnabled", typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnHomeButtonEnabledChanged));
        static void OnHomeButtonEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { ZoomRectangle tr = (ZoomRectangle)o; }

        /// <summary>
        /// Gets/sets XAxisZoomingEnabled, which controls whether horizontal zooming will be possible.
        /// </summary>
        public bool XAxisZoomingEnabled
        {
            get { return (bool)GetValue(XAxisZoomingEnabledProperty); }
            set { SetValue(XAxisZoomingEnabledProperty, value); }
        }

        public static readonly DependencyProperty XAxisZoomingEnabledProperty = DependencyProperty.Register("XAxisZoomingEnabled", typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnXAxisZoomingEnabledChanged));
        static void OnXAxisZoomingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { ZoomRectangle tr = (ZoomRectangle)o; }

        /// <summary>
        /// Gets/sets YAxisZoomingEnabled,which controls whether vertical zooming will be possible.
        /// </summary>
        public bool YAxisZoomingEnabled
        {
            get { return (bool)GetValue(YAxisZoomingEnabledProperty); }
            set { SetValue(YAxisZoomingEnabledProperty, value); }
        }

        public static readonly DependencyProperty YAxisZoomingEnabledProperty = DependencyProperty.Register("YAxisZoomingEnabled", typeof(bool), typeof(ZoomRectangle), new PropertyMetadata(true, OnYAxisZoomingEnabledChanged));
        static void OnYAxisZoomingEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) { ZoomRectangle tr = (ZoomRectangle)o; }

        /// <summary>
        /// Gets/sets SelectedRectangle.These properties PropertyChanged callback can help to zoom to corresponding interval.
        /// </summary>
        /// <value>The selected rectangle.</value>
        public SelectedZoomRectangle SelectedRectangle
        {
            get { return (SelectedZoomRectangle)GetValue(SelectedRectangleProperty); }
            set { SetValue(SelectedRectangleProperty, value); }
        }

        public static readonly DependencyProperty SelectedRectangleProperty = DependencyProperty.Register("SelectedRectangle", typeof(SelectedZoomRectangle), typeof(ZoomRectangle), new PropertyMetadata(null, OnSelectedRectangleChanged));

        /// <summary>
        /// Fills only the non-null ends into the corner fields, so a rectangle that gives just an X
        /// range keeps the current Y corners. SetZoomCoordinateRanges assigns SelectedRectangle
        /// again, which calls this method once more. When the ends are already ordered, that new
        /// rectangle holds the same objects, so the Equals check ends the nested call.
        /// </summary>
        static void OnSelectedRectangleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZoomRectangle zr = (ZoomRectangle)o;
            SelectedZoomRectangle newValue = e.NewValue as SelectedZoomRectangle;
            if (newValue == null || newValue.Equals(e.OldValue)) return;

            if (newValue.XRangeStart != null)
                zr.XMouseDown = newValue.XRangeStart;
            if (newValue.XRangeEnd != null)
                zr.XMouse = newValue.XRangeEnd;
            if (newValue.YRangeStart != null)
                zr.YMouseDown = newValue.YRangeStart;
            if (newValue.YRangeEnd != null)
                zr.YMouse = newValue.YRangeEnd;
            zr.SetZoomCoordinateRanges();
        }

        /// <summary>
        /// Saved corner values of one zoom level; frame 0 is the full axis range recorded when
        /// mouse tracking starts.
        /// </summary>
        struct ZoomStackFrame
        {
            public object XMouseDown { get; set; }
            public object YMouseDown { get; set; }
            public object XMouse { get; set; }
            public object YMouse { get; set; }
        }

        /// <summary>
        /// Entries at index stackDepth and above are stale and are overwritten by the next push
        /// instead of being removed.
        /// </summary>
        readonly Collection<ZoomStackFrame> zoomStack = new Collection<ZoomStackFrame>();

        /// <summary>
        /// Number of valid frames; the frame at stackDepth - 1 is the zoom currently shown.
        /// </summary>
        int stackDepth;

        Canvas canvas;
        StackPanel buttons;
        bool eventHandlersDefined;

        bool mouseDown;
        CrossHair crossHairDown,
                  crossHair;
        Button backButton,
               homeButton;

        /// <summary>
        /// Data-space values taken from axis coordinates, not pixels; the Down pair is where the
        /// drag started and the other pair is where it currently ends.
        /// </summary>
        object XMouseDown,
               YMouseDown;
        object XMouse,
               YMouse;

        /// <summary>
        /// Y axis InScrollingMode as it was before zooming began; restored when the view returns to
        /// the home frame.
        /// </summary>
        bool yInnScrollingMode;

        /// <summary>
        /// Draws dashed guide lines through a point: a vertical line when X zooming is enabled and
        /// a horizontal one when Y zooming is enabled.
        /// </summary>
        class CrossHair
        {
            readonly Canvas canvas;
            readonly Line vLineWhite,
                          vLineDash,
                          hLineWhite,
                          hLineDash;
            readonly double width;
            readonly double height;

            public CrossHair(Canvas canvas, double width, double height, bool hasVertical, bool hasHorizontal)
            {
                this.canvas = canvas;
                this.height = height;
                this.width = width;
                canvas.Width = width;
                canvas.Height = height;
                // Each line is a translucent white solid line under a translucent black dashed
                // line of 1-pixel dashes and gaps, so it stays visible on light and dark plots.
                byte alpha = 192;
                SolidColorBrush whiteLine = new SolidColorBrush(Color.FromArgb(alpha, 255, 255, 255));
                SolidColorBrush darkLine = new SolidColorBrush(Color.FromArgb(alpha, 000, 000, 000));

                double line1 = 1.0;
                double line2 = 1.0;

                if (hasHorizontal)
                {
                    // The horizontal line spans the full width at Y 0 until MoveTo places it.
                    hLineWhite = new Line
                    {
                        Stroke = whiteLine,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = width,
                        Y1 = 0,
                        Y2 = 0
                    };

                    DoubleCollection hcollection = new DoubleCollection();
                    hcollection.Add(line1);
                    hcollection.Add(line2);
                    hLineDash = new Line
                    {
                        Stroke = darkLine,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = width,
                        Y1 = 0,
                        Y2 = 0,
                        StrokeDashArray = hcollection
                    };

                    canvas.Children.Add(hLineWhite);
                    canvas.Children.Add(hLineDash);
                }

                if (hasVertical)
                {
                    vLineWhite = new Line
                    {
                        Stroke = whiteLine,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = 0,
                        Y1 = 0,
                        Y2 = height
                    };

                    DoubleCollection vcollection = new DoubleCollection();
                    vcollection.Add(line1);
                    vcollection.Add(line2);
                    vLineDash = new Line
                    {
                        Stroke = darkLine,
                        StrokeThickness = 1,
                        X1 = 0,
                        X2 = 0,
                        Y1 = 0,
                        Y2 = height,
                        StrokeDashArray = vcollection
                    };
                    canvas.Children.Add(vLineWhite);
                    canvas.Children.Add(vLineDash);
                }
            }

            /// <summary>
            /// Floors and adds 0.5 so a 1-pixel stroke is centred on one pixel row or column; for
            /// example, 10.7 becomes 10.5.
            /// </summary>
            public void MoveTo(Point point)
            {
                point = new Point(Math.Floor(point.X) + 0.5, Math.Floor(point.Y) + 0.5);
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
            /// Removes only the lines this crosshair created, so a crosshair without one axis can
            /// still be removed.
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

        public ZoomRectangle()
        {

        }

        #region IDispose Members

        public void Dispose()
        {
            if (Visual != null) Utils.Detach(Visual);
            if (eventHandlersDefined && Chart != null)
            {
                Chart.MouseLeftButtonDownOnCoordinateSystem -= Chart_MouseLeftButtonDownOnCoordinateSystem;
                Chart.MouseLeftButtonUpOnCoordinateSystem -= Chart_MouseLeftButtonUpOnCoordinateSystem;
                Chart.MouseHoverOverCoordinateSystem -= Chart_MouseHoverOverCoordinateSystem;
                Chart.MouseLeaveCoordinateSystem -= Chart_MouseLeaveCoordinateSystem;
                eventHandlersDefined = false;
            }
        }

        #endregion

        /// <summary>
        /// Sets up tracking only the first time, while Context is still unset.
        /// </summary>
        public override void CreateVisual(object context)
        {
            if (Context == null)
                SetMouseTracking(context);
        }

        /// <summary>
        /// Rebuilds the overlay: a canvas for the crosshairs and tracker, which takes no hit
        /// testing so the chart still gets the mouse, plus a button strip that stays collapsed
        /// until a second zoom frame exists.
        /// </summary>
        void PopulateVisual()
        {
            //clearing
            Visual.Children.Clear();
            if (!Visible) return;

            Visual.UseLayoutRounding = true;

            //inserting canvas
            canvas = new Canvas();
            canvas.Opacity = 1;
            Visual.Children.Add(canvas);
            canvas.IsHitTestVisible = false;

            //inserting buttons
            buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.VerticalAlignment = VerticalAlignment.Top;
            buttons.HorizontalAlignment = HorizontalAlignment.Left;
            Visual.Children.Add(buttons);
            buttons.Visibility = Visibility.Collapsed;
            CreateControlButtons();

            // The crosshair needs the canvas, so it is created after the canvas is added.
            crossHair = CreateCrossHair();
        }

        /// <summary>
        /// Sized to the plot area and drawn on the shared canvas.
        /// </summary>
        CrossHair CreateCrossHair()
        {
            return new CrossHair(canvas, CoordinatesMapping.Width, CoordinatesMapping.Height, XAxisZoomingEnabled, YAxisZoomingEnabled);
        }

        /// <summary>
        /// Subscribes to the chart's mouse events once and seeds the corners with the axes' full
        /// actual range, pushing it as the home frame. StackZoomFrame runs before PopulateVisual
        /// creates the buttons; this works because at depth 1 it does not touch the buttons.
        /// </summary>
        private void SetMouseTracking(object context)
        {
            Context = context as IMainChartAreaMemberContext;

            if (!eventHandlersDefined)
            {
                Chart.MouseLeftButtonDownOnCoordinateSystem += Chart_MouseLeftButtonDownOnCoordinateSystem;
                Chart.MouseLeftButtonUpOnCoordinateSystem += Chart_MouseLeftButtonUpOnCoordinateSystem;
                Chart.MouseHoverOverCoordinateSystem += Chart_MouseHoverOverCoordinateSystem;
                Chart.MouseLeaveCoordinateSystem += Chart_MouseLeaveCoordinateSystem;
                XMouseDown = CoordinatesMapping.XAxisMapping.ActualMinValue;
                XMouse = CoordinatesMapping.XAxisMapping.ActualMaxValue;
                YMouseDown = CoordinatesMapping.YAxisMapping.ActualMinValue;
                YMouse = CoordinatesMapping.YAxisMapping.ActualMaxValue;
                StackZoomFrame();
                eventHandlersDefined = true;

                PopulateVisual();
            }
        }

        /// <summary>
        /// Leaving the plot area cancels a drag in progress, removes the start crosshair and hides
        /// the tracker through HandleTracking.
        /// </summary>
        void Chart_MouseLeaveCoordinateSystem(object sender, EventArgs e)
        {
            if (mouseDown && stackDepth <= 1)
                Chart.YAxis.InScrollingMode = yInnScrollingMode;
            mouseDown = false;
            if (crossHairDown != null)
                crossHairDown.Remove();
            if (crossHair != null)
                HandleTracking();
        }

        private void SetupMouseExitHandling()
        {
            Chart.MouseLeave += Chart_MouseLeave;
        }

        void Chart_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            mouseDown = false;
            HandleTracking();
        }

        /// <summary>
        /// The current crosshair stays in place as the start mark, and a new one follows the mouse.
        /// An axis with zooming disabled keeps its corner values, so the zoom keeps its current
        /// range on that axis. Its pixel start is set to 0, and the hover handler sets the end to
        /// the axis length, so the tracker then spans the whole axis.
        /// </summary>
        void Chart_MouseLeftButtonDownOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible) return;

            if (crossHairDown != null)
                crossHairDown.Remove();
            crossHairDown = crossHair;
            crossHair = CreateCrossHair();
            crossHair.MoveTo(e.MousePosition);

            canvas.Opacity = 1.0;

            mouseDown = true;

            double mouseDownPointX;
            if (XAxisZoomingEnabled)
            {
                XMouse = e.XCoordinate;
                XMouseDown = e.XCoordinate;
                mouseDownPointX = e.MousePosition.X;
            }
            else
            {
                mouseDownPointX = 0;
            }
            double mouseDownPointY;
            if (YAxisZoomingEnabled)
            {
                YMouse = e.YCoordinate;
                YMouseDown = e.YCoordinate;
                mouseDownPointY = e.MousePosition.Y;
            }
            else
            {
                mouseDownPointY = 0;
            }

            mousePosition = new Point(mouseDownPointX, mouseDownPointY);
            mouseDownPosition = mousePosition;

            // Saves the scrolling mode only before the first zoom, so the value forced to true
            // below is never saved as the original.
            if (stackDepth <= 1)
                yInnScrollingMode = Chart.YAxis.InScrollingMode;
            Chart.YAxis.InScrollingMode = true;

            HandleTracking();
        }

        Point mousePosition,
              mouseDownPosition;

        /// <summary>
        /// Updates the end corner. If no start corner exists yet, the current point is used for it
        /// as well. For a disabled axis the pixel position becomes the axis target length. For
        /// example, with a 400-pixel width and a start of 0, the tracker covers 0.5 to 400.5.
        /// </summary>
        void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible) return;

            mousePosition = e.MousePosition;

            if (e.XCoordinate != null && XAxisZoomingEnabled)
            {
                XMouse = e.XCoordinate;
                if (XMouseDown == null)
                {
                    XMouseDown = XMouse;
                }
            }

            if (e.YCoordinate != null && YAxisZoomingEnabled)
            {
                YMouse = e.YCoordinate;
                if (YMouseDown == null)
                {
                    YMouseDown = YMouse;
                }
            }
            double x;
            if (XAxisZoomingEnabled)
            {
                x = mousePosition.X;
            }
            else
            {
                x = CoordinatesMapping.XAxisMapping.TargetLength;
            }

            double y;
            if (YAxisZoomingEnabled)
            {
                y = mousePosition.Y;
            }
            else
            {
                y = CoordinatesMapping.YAxisMapping.TargetLength;
            }
            mousePosition = new Point(x, y);

            HandleTracking();
        }

        public override void OnMouseLeave(Point position)
        {
            Visual.Visibility = Visibility.Collapsed;
        }

        public override void OnMouseEnter(Point position)
        {
            Visual.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Ignores a release that had no press in the plot area. A click without a drag leaves both
        /// corners equal, so SetZoomCoordinateRanges and StackZoomFrame both return early and the
        /// zoom does not change.
        /// </summary>
        void Chart_MouseLeftButtonUpOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!mouseDown) return;

            SetZoomCoordinateRanges();

            mouseDown = false;
            StackZoomFrame();
            if (stackDepth <= 1)
                Chart.YAxis.InScrollingMode = yInnScrollingMode;
            if (crossHairDown != null)
                crossHairDown.Remove();
            HandleTracking();
        }

        /// <summary>
        /// Sorts the corners so a drag in any direction gives a positive size. The +1 includes both
        /// edge pixels. For example, a start at 10.2 and a current point at 4.8 give Left 4.5,
        /// right edge 10.5 and Width 7.
        /// </summary>
        void HandleTracking()
        {
            crossHair.MoveTo(mousePosition);

            if (mouseDown)
            {
                double xx1 = Math.Min(mouseDownPosition.X, mousePosition.X);
                double xx2 = Math.Max(mouseDownPosition.X, mousePosition.X);
                double yy1 = Math.Min(mouseDownPosition.Y, mousePosition.Y);
                double yy2 = Math.Max(mouseDownPosition.Y, mousePosition.Y);

                xx1 = RoundToPixel(xx1);
                xx2 = RoundToPixel(xx2);

                yy1 = RoundToPixel(yy1);
                yy2 = RoundToPixel(yy2);

                Tracker.SetValue(Canvas.LeftProperty, xx1);
                Tracker.SetValue(Canvas.TopProperty, yy1);

                Tracker.Width = xx2 - xx1 + 1;
                Tracker.Height = yy2 - yy1 + 1;
                Tracker.Visibility = Visibility.Visible;
            }
            else
            {
                Tracker.Visibility = Visibility.Collapsed;
            }
        }

        double RoundToPixel(double x)
        {
            return Math.Floor(x) + .5;
        }

        /// <summary>
        /// Created lazily from ZoomRectangleTemplate, or else from the chart's default
        /// "ZoomRectangle" template. It is placed on the canvas with Z index 10, above the
        /// crosshair lines, so the canvas must already exist.
        /// </summary>
        FrameworkElement tracker;
        FrameworkElement Tracker
        {
            get
            {
                if (tracker == null)
                    CreateTracker();
                return tracker;
            }
        }

        private void CreateTracker()
        {
            if (ZoomRectangleTemplate != null)
            {
                tracker = ZoomRectangleTemplate.LoadContent() as FrameworkElement;
                tracker.SetValue(Canvas.ZIndexProperty, 10);
            }
            else
            {
                tracker = ((DataTemplate)Chart.DefaultDataTemplates["ZoomRectangle"]).LoadContent() as FrameworkElement;
                tracker.SetValue(Canvas.ZIndexProperty, 10);
            }

            canvas.Children.Add(tracker);
        }

        private void CreateControlButtons()
        {
            if (HomeButtonEnabled)
            {
                homeButton = ((DataTemplate)Chart.DefaultDataTemplates["ZoomHomeButton"]).LoadContent() as Button;
                homeButton.Click += HomeButtonClick;
                buttons.Children.Add(homeButton);
            }
            if (BackButtonEnabled)
            {
                backButton = ((DataTemplate)Chart.DefaultDataTemplates["ZoomBackButton"]).LoadContent() as Button;
                backButton.Click += BackButtonClick;
                buttons.Children.Add(backButton);
            }
        }

        /// <summary>
        /// Index 0 is the full range recorded when tracking began.
        /// </summary>
        void HomeButtonClick(object sender, RoutedEventArgs e)
        {
            BackToStackFrame(0);
        }

        void BackButtonClick(object sender, RoutedEventArgs e)
        {
            // The current view is frame stackDepth - 1, so the previous one is stackDepth - 2. At
            // depth 1 this gives -1, which BackToStackFrame ignores.
            BackToStackFrame(stackDepth - 2);
        }

        /// <summary>
        /// Restores a saved frame and truncates the stack logically to it; the frames above stay in
        /// the collection until they are overwritten. At the home frame the buttons are hidden and
        /// the Y axis scrolling mode saved before zooming is put back.
        /// </summary>
        private void BackToStackFrame(int index)
        {
            if (0 <= index && index < stackDepth)
            {
                XMouse = zoomStack[index].XMouse;
                YMouse = zoomStack[index].YMouse;
                XMouseDown = zoomStack[index].XMouseDown;
                YMouseDown = zoomStack[index].YMouseDown;

                SetZoomCoordinateRanges();
                stackDepth = index + 1;
                if (stackDepth <= 1)
                {
                    buttons.Visibility = Visibility.Collapsed;
                    Chart.YAxis.InScrollingMode = yInnScrollingMode;
                }
                else
                {
                    buttons.Visibility = Visibility.Visible;
                }
                HandleTracking(); // button might collapse - x tracker position not known earlier
            }
        }

        /// <summary>
        /// Skips a zero-area selection. Otherwise writes the frame at index stackDepth, reusing a
        /// stale slot after Back or Home, and shows the buttons once there is something to go back
        /// to.
        /// </summary>
        void StackZoomFrame()
        {
            if (Object.Equals(XMouse, XMouseDown) || Object.Equals(YMouse, YMouseDown)) return;
            ZoomStackFrame frame = new ZoomStackFrame
            {
                XMouse = XMouse,
                YMouse = YMouse,
                XMouseDown = XMouseDown,
                YMouseDown = YMouseDown
            };

            if (zoomStack.Count > stackDepth)
                zoomStack[stackDepth] = frame;
            else
                zoomStack.Add(frame);
            stackDepth++;
            if (stackDepth > 1)
                buttons.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Requires all four corners and converts them to logical values, because the data values
        /// are plain objects. It stops when either axis has zero extent. Each pair is then ordered
        /// by logical value. For example, dragging right to left from X 50 to X 20 makes XMouse the
        /// lower end. The chart range, the Y axis logical bounds and SelectedRectangle are then
        /// updated, and the coordinate ranges are invalidated.
        /// </summary>
        void SetZoomCoordinateRanges()
        {
            if (XMouse == null || YMouse == null || XMouseDown == null || YMouseDown == null) return;
            double d1 = CoordinatesMapping.XAxisMapping.Data2Logical(XMouseDown);
            double d2 = CoordinatesMapping.XAxisMapping.Data2Logical(XMouse);
            double d3 = CoordinatesMapping.YAxisMapping.Data2Logical(YMouseDown);
            double d4 = CoordinatesMapping.YAxisMapping.Data2Logical(YMouse);
            if (d2 == d1 || d4 == d3) return;
            object xLowerEnd, xHigherEnd;
            if (d1 < d2)
            {
                xLowerEnd = XMouseDown;
                xHigherEnd = XMouse;
            }
            else
            {
                xLowerEnd = XMouse;
                xHigherEnd = XMouseDown;
            }
            object yLowerEnd, yHigherEnd;
            if (d3 < d4)
            {
                yLowerEnd = YMouseDown;
                yHigherEnd = YMouse;
            }
            else
            {
                yLowerEnd = YMouse;
                yHigherEnd = YMouseDown;
            }
            (Chart as XYChart).SetXRange(xLowerEnd, xHigherEnd);
            (Chart as XYChart).SetYRange(yLowerEnd, yHigherEnd);

            CoordinatesMapping.YAxisMapping.ActualLogicalMinValue = CoordinatesMapping.YAxisMapping.Data2Logical(yLowerEnd);
            CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue = CoordinatesMapping.YAxisMapping.Data2Logical(yHigherEnd);
            SelectedRectangle = new SelectedZoomRectangle { XRangeStart = xLowerEnd, XRangeEnd = xHigherEnd, YRangeStart = yLowerEnd, YRangeEnd = yHigherEnd };
            Chart.InvalidateCoordinateRanges("ZoomRectangle");
            CoordinatesMapping.YAxisMapping.UseReferenceValue = false;
        }
    }
}
