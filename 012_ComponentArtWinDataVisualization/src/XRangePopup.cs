/*
 * Shows a popup and a highlight rectangle for the horizontal range under the mouse in a chart.
 * Display settings are dependency properties, and Initialize must be called once with AxisLabels
 * before anything appears. Initialize creates a DashboardPopup in the chart's LayoutRoot and a
 * highlight element in the chart's InnerGrid, then subscribes to the chart's mouse events. On
 * hover, the X coordinate is resolved to an AxisLabelContext, and when its Index differs from the
 * one shown, the popup moves to a point inside that range. The highlight then spans the range
 * across the full Y axis height. Leaving the inner grid, the coordinate system or the plot bounds
 * hides both. Templates and ShowChrome are read once in Initialize, and only PointerVisibility
 * changes are forwarded afterwards.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A popup that appears for a XRange series. 
    /// A highlight rectangle is used to show the range selection.  
    /// </summary>
    public class XRangePopup : DependencyObject
    {
        public XRangePopup() { }

        #region RelativePositionX

        /// <summary>
        /// Identifies the <see cref="RelativePositionX"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionXProperty =
            DependencyProperty.Register(
                "RelativePositionX",
                typeof(double),
                typeof(XRangePopup),
                new PropertyMetadata(.5, OnRelativePoisitionXChanged));

        /// <summary>
        /// Gets or sets the relative horizontal position of the popup within the range.
        /// </summary>
        public double RelativePositionX
        {
            get { return (double)GetValue(RelativePoisitionXProperty); }
            set { SetValue(RelativePoisitionXProperty, value); }
        }

        /// <summary>
        /// RelativePositionXProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its RelativePositionX.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnRelativePoisitionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }

        #endregion

        #region RelativePositionY

        /// <summary>
        /// Identifies the <see cref="RelativePositionY"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionYProperty =
            DependencyProperty.Register(
                "RelativePositionY",
                typeof(double),
                typeof(XRangePopup),
                new PropertyMetadata(1d, OnRelativePoisitionYChanged));

        /// <summary>
        /// Gets or sets the relative vertical position of the popup within the Y axis range.
        /// </summary>
        public double RelativePositionY
        {
            get { return (double)GetValue(RelativePoisitionYProperty); }
            set { SetValue(RelativePoisitionYProperty, value); }
        }

        /// <summary>
        /// RelativePositionYProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its RelativePositionY.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnRelativePoisitionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }

        #endregion

        #region XOffset

        /// <summary>
        /// Identifies the <see cref="XOffset"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty =
            DependencyProperty.Register(
                "XOffset",
                typeof(double),
                typeof(XRangePopup),
                new PropertyMetadata(0.0, OnXOffsetChanged));

        /// <summary>
        /// Gets or sets the horizontal offset of the popup relative to the RelativePositionX.
        /// </summary>
        public double XOffset
        {
            get { return (double)GetValue(XOffsetProperty); }
            set { SetValue(XOffsetProperty, value); }
        }

        /// <summary>
        /// XOffsetProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its XOffset.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnXOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }
        #endregion

        #region YOffset

        /// <summary>
        /// Identifies the <see cref="YOffset"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register(
                "YOffset",
                typeof(double),
                typeof(XRangePopup),
                new PropertyMetadata(0.0, OnYOffsetChanged));

        /// <summary>
        /// Gets or sets the vertical offset of the popup relative to the RelativePositionY.
        /// </summary>
        public double YOffset
        {
            get { return (double)GetValue(YOffsetProperty); }
            set { SetValue(YOffsetProperty, value); }
        }

        /// <summary>
        /// YOffsetProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its YOffset.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }
        #endregion

        #region IndexTemplate

        /// <summary>
        /// Identifies the <see cref="IndexTemplate"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty IndexTemplateProperty =
            DependencyProperty.Register(
                "IndexTemplate",
                typeof(DataTemplate),
                typeof(XRangePopup),
                new PropertyMetadata(null, OnIndexTemplateChanged));

        /// <summary>
        /// Gets or sets the IndexTemplate.
        /// This property can be data bound.
        /// </summary>
        public DataTemplate IndexTemplate
        {
            get { return (DataTemplate)GetValue(IndexTemplateProperty); }
            set { SetValue(IndexTemplateProperty, value); }
        }

        /// <summary>
        /// IndexTemplateProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its IndexTemplate.</param>
        /// <param name="e">DataTemplate arguments.</param>
        private static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }

        #endregion

        #region DataTemplate

        /// <summary>
        /// Identifies the <see cref="DataTemplate"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register(
                "DataTemplate",
                typeof(DataTemplate),
                typeof(XRangePopup),
                new PropertyMetadata(null, OnDataTemplateChanged));

        /// <summary>
        /// Gets or sets the DataTemplate.
        /// This property can be data bound.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(DataTemplateProperty); }
            set { SetValue(DataTemplateProperty, value); }
        }

        /// <summary>
        /// DataTemplateProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its DataTemplate.</param>
        /// <param name="e">DataTemplate arguments.</param>
        private static void OnDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }
        #endregion

        #region ShowChrome

        /// <summary>
        /// Identifies the <see cref="ShowChrome"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty ShowChromeProperty =
            DependencyProperty.Register(
                "ShowChrome",
                typeof(bool),
                typeof(XRangePopup),
                new PropertyMetadata(true, OnShowChromeChanged));

        /// <summary>
        /// Gets or sets the ShowChrome.
        /// This property can be data bound.
        /// </summary>      
        public bool ShowChrome
        {
            get { return (bool)GetValue(ShowChromeProperty); }
            set { SetValue(ShowChromeProperty, value); }
        }

        /// <summary>
        /// ShowChromeProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its ShowChrome.</param>
        /// <param name="e">Boolean arguments.</param>
        private static void OnShowChromeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }
        #endregion

        #region RectangleTemplate

        /// <summary>
        /// Identifies the <see cref="RectangleTemplate"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty RectangleTemplateProperty =
            DependencyProperty.Register(
                "RectangleTemplate",
                typeof(DataTemplate),
                typeof(XRangePopup),
                new PropertyMetadata(null, OnRectangleTemplateChanged));

        /// <summary>
        /// Gets or sets the RectangleTemplate.
        /// This property can be data bound.
        /// </summary>      
        public DataTemplate RectangleTemplate
        {
            get { return (DataTemplate)GetValue(RectangleTemplateProperty); }
            set { SetValue(RectangleTemplateProperty, value); }
        }

        /// <summary>
        /// RectangleTemplateProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its RectangleTemplate.</param>
        /// <param name="e">DataTemplate arguments.</param>
        private static void OnRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
        }
        #endregion

        #region PointerVisibility

        /// <summary>
        /// Identifies the <see cref="PointerVisibility"/> <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty PointerVisibilityProperty =
            DependencyProperty.Register(
                "PointerVisibility",
                typeof(Visibility),
                typeof(XRangePopup),
                new PropertyMetadata(Visibility.Visible, OnPointerVisibilityChanged));

        /// <summary>
        /// Gets or sets the PointerVisibility.
        /// </summary>
        public Visibility PointerVisibility
        {
            get { return (Visibility)GetValue(PointerVisibilityProperty); }
            set { SetValue(PointerVisibilityProperty, value); }
        }

        /// <summary>
        /// PointerVisibilityProperty property changed handler. 
        /// </summary>
        /// <param name="o">Popup that changed its PointerVisibility.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnPointerVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup registry = (XRangePopup)o;
            if (registry.popup != null)
                registry.popup.PointerVisibility = (Visibility)e.NewValue;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Order matters here: popupContainer must be assigned before CreateHighlight, which adds
        /// the highlight to it. Each call adds another popup to LayoutRoot and subscribes all
        /// handlers again.
        /// </summary>
        internal void Initialize(AxisLabels axisLabels)
        {
            this.axisLabels = axisLabels;
            this.chart = axisLabels.Chart;
            this.popup = new DashboardPopup();

            chart.LayoutRoot.Children.Add(popup);
            popup.IndexTemplate = null;
            popup.ValueTemplate = null;
            popup.PointerVisibility = Visibility.Visible;
            popup.AlignmentX = AlignmentX.Center;
            popup.AlignmentY = AlignmentY.Top;
            popupContainer = chart.InnerGrid;

            // With hit testing off, the mouse passes through the popup to the chart beneath, so
            // hover events keep arriving while the popup sits under the cursor.
            popup.IsHitTestVisible = false;
            popup.PointerVisibility = this.PointerVisibility;

            // Templates are only overwritten when set, so a null template leaves the popup with
            // the null assigned above.
            if (this.IndexTemplate != null)
                this.popup.IndexTemplate = this.IndexTemplate;
            if (this.DataTemplate != null)
                this.popup.ValueTemplate = this.DataTemplate;

            this.popup.ShowChrome = this.ShowChrome;

            // Enter and leave on the inner grid maintain the inside flag, which gates the hover
            // handler.
            chart.InnerGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(InnerGrid_MouseLeave);
            chart.InnerGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(InnerGrid_MouseEnter);
            CreateHighlight();

            chart.MouseHoverOverCoordinateSystem += new EventHandler<CoordinateSystemPointEventArgs>(Chart_MouseHoverOverCoordinateSystem);
            chart.MouseLeaveCoordinateSystem += new EventHandler<EventArgs>(chart_MouseLeaveCoordinateSystem);
        }

        void InnerGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            inside = true;
        }

        void InnerGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The inside flag starts true, so the first leave hides the popup even if no enter
            // event was seen. Repeated leaves do nothing until the next enter.
            if (inside)
            {
                context = null;
                HidePopup(true);
                inside = false;
            }
        }
      
        /// <summary>
        /// Created once; later calls return at once. The template root must be a FrameworkElement,
        /// or the "as" cast yields null and the next line throws.
        /// </summary>
        private void CreateHighlight()
        {
            if (highlight == null)
            {
                if (this.RectangleTemplate != null)
                {
                    highlight = this.RectangleTemplate.LoadContent() as FrameworkElement;
                }
                else
                {
                    highlight = ((DataTemplate)chart.DefaultDataTemplates["XRangeSelectorRectangle"]).LoadContent() as FrameworkElement;
                }
                // Top-left alignment makes the Margin set in ShowPopup act as a plain offset.
                // Opacity 0 keeps the element in layout but invisible until a range is shown.
                highlight.Opacity = 0;
                highlight.HorizontalAlignment = HorizontalAlignment.Left;
                highlight.VerticalAlignment = VerticalAlignment.Top;
                popupContainer.Children.Add(highlight);
            }
        }

        void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!inside)
                return;

            // Bounds are checked in the coordinate mapping's device space: any point outside the
            // range 0 to Width or 0 to Height counts as outside the plot.
            if (e.MousePosition.X >= 0 && e.MousePosition.X <= chart.CoordinatesMapping.Width &&
                e.MousePosition.Y >= 0 && e.MousePosition.Y <= chart.CoordinatesMapping.Height)
            {
                if (e.XCoordinate != null)
                {
                    // Contexts are compared by Index, so moving within the same range does
                    // nothing. The popup only moves and redraws when the mouse crosses into a
                    // different range.
                    AxisLabelContext newContext = axisLabels.GetContext(e.XCoordinate);
                    if (context == null || newContext == null ||
                        context.Index != newContext.Index)
                    {
                        this.context = newContext;
                        this.popup.Index = context;
                        this.popup.Value = context;
                        // A null context here means the point lies in no range; with both old and
                        // new null the condition above still holds, so hiding repeats harmlessly
                        // on each move.
                        if (context == null)
                        {
                            HidePopup(false);
                        }
                        else
                        {
                            ShowPopup();
                        }
                    }
                }
                else
                {
                    // A missing X coordinate hides both elements and clears the context.
                    context = null;
                    HidePopup(true);
                }
            }
            else
            {
                // Clearing the context when leaving the plot bounds makes the condition above true
                // again. Re-entering the same range therefore shows the popup again.
                context = null;
                HidePopup(true);
            }
        }

        void chart_MouseLeaveCoordinateSystem(object sender, EventArgs e)
        {
            context = null;
            HidePopup(true);
        }

        /// <summary>
        /// Needs Initialize to have run, since both popup and highlight are used unguarded. The
        /// highlight is only made transparent, not removed.
        /// </summary>
        void HidePopup(bool toHideNow)
        {
            popup.HideNow();                  
            highlight.Opacity = 0;
        }

        /// <summary>
        /// Requires a non-null context, because PopupPosition and HighlightRect read its RangeStart
        /// and RangeEnd.
        /// </summary>
        void ShowPopup()
        {          
            popup.Show(chart.PopupParent, PopupPosition());
            popup.Visibility = Visibility.Visible;
            Rect rect = HighlightRect();
            highlight.Margin = new Thickness(rect.X, rect.Y, 0, 0);
            highlight.Width = rect.Width;
            highlight.Height = rect.Height;
            highlight.Opacity = 1;
        }

        /// <summary>
        /// Interpolates between the range ends. With xStart 2, xEnd 6 and RelativePositionX 0.5, x
        /// = 0.5*6 + 0.5*2 = 4; with 0.25, x = 0.25*6 + 0.75*2 = 3.
        /// </summary>
        Point PopupPosition()
        {         
            // Calculate popup position in center of x and end of y
            double xStart = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeStart, 0);
            // The range start is mapped with argument 0 and the end with argument 1, the same
            // pairing HighlightRect uses, so the popup and highlight agree on the range.
            double xEnd = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeEnd, 1);
            double x = RelativePositionX * xEnd + (1 - RelativePositionX) * xStart;

            double yMin = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double yMax = chart.YAxis.AxisMapping.ActualLogicalMaxValue;

            // With yMin 0, yMax 100 and RelativePositionY 1, y = 0*0 + 100*1 = 100; with 0.5, y =
            // 50.
            double y = yMin * (1 - RelativePositionY) + yMax * RelativePositionY;

            // Logical2Device yields a point in CenterCanvas space, which is converted into
            // PopupParent space before the offsets are added.
            Point p = chart.RootSeries.CoordinatesMapping.Logical2Device(x, y, 0);

            //transformation from CenterCanvas to popup Parent
            GeneralTransform transFormFrom = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            p = transFormFrom.Transform(p);
           
            return new Point(p.X + XOffset, p.Y + YOffset);
        }

        /// <summary>
        /// Builds the highlight from the device points of the range's two ends. Only their X values
        /// are used; the vertical extent is fixed to the whole Y axis.
        /// </summary>
        Rect HighlightRect()
        {
            double xStart = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeStart, 0);
            double xEnd = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeEnd, 1);
            double yMin = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double yMax = chart.YAxis.AxisMapping.ActualLogicalMaxValue;

            Point p1 = chart.RootSeries.CoordinatesMapping.Logical2Device(xStart, yMin, 0);
            Point p2 = chart.RootSeries.CoordinatesMapping.Logical2Device(xEnd, yMax, 0);

            //transformation from CenterCanvas to popup Parent
            GeneralTransform transFormFrom = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            p1 = transFormFrom.Transform(p1);
            p2 = transFormFrom.Transform(p2);

            // Min and Abs keep the width positive when the start lies right of the end: p1.X 300
            // and p2.X 180 give X 180 and Width 120.
            return new Rect
            {
                X = Math.Min(p1.X, p2.X),
                Y = 0,
                Width = Math.Abs(p2.X - p1.X),
                Height = chart.YAxis.AxisMapping.TargetLength
            };
        }

        private object currentXCoordinate;
        private DashboardPopup popup;
        private Grid popupContainer;
        /// <summary>
        /// The context currently shown, or null when nothing is shown. Only its Index is compared
        /// to decide whether to redraw.
        /// </summary>
        private AxisLabelContext context;
        private AxisLabels axisLabels;
        private ChartBase chart;
        private FrameworkElement highlight;
        /// <summary>
        /// Starts true so hover works before any MouseEnter on the inner grid has been seen.
        /// </summary>
        private bool inside = true;
        #endregion
    }
}
