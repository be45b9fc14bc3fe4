/*
 * Shows a popup and a highlight rectangle over the x-axis range under the mouse pointer in a
 * chart. Initialize must run first: it creates the popup in the chart's layout root, copies the
 * template and chrome settings onto it, and adds the highlight to the chart's inner grid. It also
 * subscribes to the chart's hover event and the grid's enter and leave events. On each hover
 * inside the plot bounds the x coordinate is resolved to an axis-label context, and the popup
 * moves and the highlight resizes only when that context's index changes. Leaving the grid or the
 * plot bounds hides both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Derives only from DependencyObject, so it is not displayed itself; its properties configure
    /// the popup and highlight that Initialize creates.
    /// </summary>
    public class XRangePopup : DependencyObject
    {
        /// <summary>
        /// Fraction across the highlighted range where the popup is anchored: 0 at range start, 1
        /// at range end, default 0.5.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionXProperty =
            DependencyProperty.Register("RelativePositionX",
                                        typeof(double),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(0.5d, OnRelativePoisitionXChanged));

        /// <summary>
        /// Fraction from the y axis's logical minimum (0) to its logical maximum (1); the default
        /// of 1 anchors at the maximum.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionYProperty =
            DependencyProperty.Register("RelativePositionY",
                                        typeof(double),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(1d, OnRelativePoisitionYChanged));

        /// <summary>
        /// Added to the anchor after it has been transformed into the popup parent's coordinates.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty =
            DependencyProperty.Register("XOffset",
                                        typeof(double),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(0d, OnXOffsetChanged));

        public static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register("YOffset",
                                        typeof(double),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(0d, OnYOffsetChanged));

        /// <summary>
        /// These templates and ShowChrome are copied to the popup only inside Initialize; changes
        /// made later are not passed on.
        /// </summary>
        public static readonly DependencyProperty IndexTemplateProperty =
            DependencyProperty.Register("IndexTemplate",
                                        typeof(DataTemplate),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(OnIndexTemplateChanged));

        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register("DataTemplate",
                                        typeof(DataTemplate),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(OnDataTemplateChanged));

        public static readonly DependencyProperty ShowChromeProperty =
            DependencyProperty.Register("ShowChrome",
                                        typeof(bool),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(true, OnShowChromeChanged));

        /// <summary>
        /// Template for the highlight; when null the chart's default "XRangeSelectorRectangle"
        /// template is used, and it is read only when the highlight is first created.
        /// </summary>
        public static readonly DependencyProperty RectangleTemplateProperty =
            DependencyProperty.Register("RectangleTemplate",
                                        typeof(DataTemplate),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(OnRectangleTemplateChanged));

        public static readonly DependencyProperty PointerVisibilityProperty =
            DependencyProperty.Register("PointerVisibility",
                                        typeof(Visibility),
                                        typeof(XRangePopup),
                                        new PropertyMetadata(Visibility.Visible, OnPointerVisibilityChanged));

        private object currentXCoordinate;
        private DashboardPopup popup;
        private Grid popupContainer;
        /// <summary>
        /// Context of the range currently shown, or null when hidden; its Index is compared to skip
        /// redrawing while the pointer stays in one range.
        /// </summary>
        private AxisLabelContext context;

        AxisLabels axisLabels;
        ChartBase chart;

        FrameworkElement highlight;

        /// <summary>
        /// Starts true so hovering works before the first MouseEnter; set false on leaving the
        /// inner grid so hover events are ignored until the pointer re-enters.
        /// </summary>
        Boolean inside = true;

        public XRangePopup()
        {
        }

        public double RelativePositionX
        {
            get { return (double)GetValue(RelativePoisitionXProperty); }
            set { SetValue(RelativePoisitionXProperty, value); }
        }

        private static void OnRelativePoisitionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public double RelativePositionY
        {
            get { return (double)GetValue(RelativePoisitionYProperty); }
            set { SetValue(RelativePoisitionYProperty, value); }
        }

        private static void OnRelativePoisitionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public double XOffset
        {
            get { return (double)GetValue(XOffsetProperty); }
            set { SetValue(XOffsetProperty, value); }
        }

        private static void OnXOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public double YOffset
        {
            get { return (double)GetValue(YOffsetProperty); }
            set { SetValue(YOffsetProperty, value); }
        }

        private static void OnYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public DataTemplate IndexTemplate
        {
            get { return (DataTemplate)GetValue(IndexTemplateProperty); }
            set { SetValue(IndexTemplateProperty, value); }
        }

        private static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(DataTemplateProperty); }
            set { SetValue(DataTemplateProperty, value); }
        }

        private static void OnDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowChrome
        {
            get { return (bool)GetValue(ShowChromeProperty); }
            set { SetValue(ShowChromeProperty, value); }
        }

        private static void OnShowChromeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public DataTemplate RectangleTemplate
        {
            get { return (DataTemplate)GetValue(RectangleTemplateProperty); }
            set { SetValue(RectangleTemplateProperty, value); }
        }

        private static void OnRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        public Visibility PointerVisibility
        {
            get { return (Visibility)GetValue(PointerVisibilityProperty); }
            set { SetValue(PointerVisibilityProperty, value); }
        }

        /// <summary>
        /// Unlike the other settings, a change here is passed straight to a popup that already
        /// exists.
        /// </summary>
        private static void OnPointerVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangePopup These = (XRangePopup)o;

            if (These.popup != null)
                These.popup.PointerVisibility = (Visibility)e.NewValue;
        }

        /// <summary>
        /// Sets up state that the handlers depend on, so it must run before any hover event. The
        /// hover subscription comes last, after the highlight exists, because the hover handler
        /// changes the highlight's opacity.
        /// </summary>
        internal void Initialize(AxisLabels axisLabels)
        {
            this.axisLabels = axisLabels;
            chart = axisLabels.Chart;

            popup = new DashboardPopup();
            chart.LayoutRoot.Children.Add(popup);
            popup.IndexTemplate = null;
            popup.ValueTemplate = null;
            popup.PointerVisibility = Visibility.Visible;

            popup.AlignmentX = AlignmentX.Center;
            popup.AlignmentY = AlignmentY.Top;

            // The highlight goes into the chart's inner grid, while the popup sits in the layout
            // root.
            popupContainer = chart.InnerGrid;

            // With hit testing off, the popup takes no mouse input over the plot.
            popup.IsHitTestVisible = false;
            popup.PointerVisibility = PointerVisibility;

            if (null != IndexTemplate)
                popup.IndexTemplate = IndexTemplate;

            if (null != DataTemplate)
                popup.ValueTemplate = DataTemplate;

            popup.ShowChrome = ShowChrome;

            chart.InnerGrid.MouseLeave += InnerGrid_MouseLeave;
            chart.InnerGrid.MouseEnter += InnerGrid_MouseEnter;

            CreateHighlight();

            chart.MouseHoverOverCoordinateSystem += Chart_MouseHoverOverCoordinateSystem;
        }

        private void InnerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            inside = true;
        }

        /// <summary>
        /// The flag makes only the first leave after entering hide the popup; repeated leave events
        /// do nothing.
        /// </summary>
        private void InnerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (inside)
            {
                context = null;
                HidePopup(true);
                inside = false;
            }
        }

        /// <summary>
        /// Created once; it starts transparent and aligned top-left so that its Margin works as an
        /// absolute position inside the grid.
        /// </summary>
        private void CreateHighlight()
        {
            if (highlight == null)
            {
                if (RectangleTemplate != null)
                {
                    highlight = RectangleTemplate.LoadContent() as FrameworkElement;
                }
                else
                {
                    highlight = ((DataTemplate)chart.DefaultDataTemplates["XRangeSelectorRectangle"]).LoadContent() as FrameworkElement;
                }

                highlight.Opacity = 0;
                highlight.HorizontalAlignment = HorizontalAlignment.Left;
                highlight.VerticalAlignment = VerticalAlignment.Top;
                popupContainer.Children.Add(highlight);
            }
        }

        private void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!inside)
                return;

            // Points outside 0..Width by 0..Height of the coordinate mapping hide the popup even
            // while the pointer is still over the grid.
            if (e.MousePosition.X < 0 || e.MousePosition.X > chart.CoordinatesMapping.Width || e.MousePosition.Y < 0 || e.MousePosition.Y > chart.CoordinatesMapping.Height)
            {
                context = null;
                HidePopup(true);
                return;
            }

            if (e.XCoordinate == null)
            {
                context = null;
                HidePopup(true);
            }
            else
            {
                AxisLabelContext newContext = axisLabels.GetContext(e.XCoordinate);
                // Redraws when no context was shown, when the lookup returns null, or when the
                // range index changes; moving within one range does nothing. A null lookup clears
                // the popup's index and value and hides it.
                if (context == null || newContext == null || context.Index != newContext.Index)
                {
                    context = newContext;

                    popup.Index = context;
                    popup.Value = context;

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
        }

        /// <summary>
        /// Hides the popup at once and makes the highlight transparent.
        /// </summary>
        private void HidePopup(bool toHideNow)
        {
            popup.HideNow();
            highlight.Opacity = 0;
        }

        private void ShowPopup()
        {
            popup.Show(chart.PopupParent, PopupPosition());
            popup.Visibility = Visibility.Visible;

            var rect = HighlightRect();
            highlight.Margin = new Thickness(rect.X, rect.Y, 0, 0);
            highlight.Width = rect.Width;
            highlight.Height = rect.Height;
            highlight.Opacity = 1;
        }

        /// <summary>
        /// x interpolates between the logical start and end of the range: with x1 = 10, x2 = 30 and
        /// RelativePositionX 0.5, x = 0.5*30 + 0.5*10 = 20. y does the same over the y axis: yMin
        /// 0, yMax 100 and RelativePositionY 1 give 100. The point is mapped to device coordinates
        /// of the center canvas, then moved into the popup parent's space before the offsets are
        /// added.
        /// </summary>
        private Point PopupPosition()
        {
            double x1 = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeStart, 0);
            double x2 = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeEnd, 1);
            double x = RelativePositionX * x2 + (1 - RelativePositionX) * x1;

            double yMin = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double yMax = chart.YAxis.AxisMapping.ActualLogicalMaxValue;
            double y = yMin * (1 - RelativePositionY) + yMax * RelativePositionY;

            var p = chart.RootSeries.CoordinatesMapping.Logical2Device(x, y, 0);

            var t = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            p = t.Transform(p);

            return new Point(p.X + XOffset, p.Y + YOffset);
        }

        /// <summary>
        /// Spans the device x of range start and end, with Min and Abs keeping the width positive
        /// whichever end lies further left. Only the X of the mapped points is used: the top is 0
        /// and the height is the y axis target length.
        /// </summary>
        private Rect HighlightRect()
        {
            double x1 = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeStart, 0);
            double x2 = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(context.RangeEnd, 1);

            double yMin = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double yMax = chart.YAxis.AxisMapping.ActualLogicalMaxValue;
            var p1 = chart.RootSeries.CoordinatesMapping.Logical2Device(x1, yMin, 0);
            var p2 = chart.RootSeries.CoordinatesMapping.Logical2Device(x2, yMax, 0);

            var t = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            p1 = t.Transform(p1);
            p2 = t.Transform(p2);

            return new Rect
            {
                X = Math.Min(p1.X, p2.X),
                Y = 0,
                Width = Math.Abs(p2.X - p1.X),
                Height = chart.YAxis.AxisMapping.TargetLength
            };
        }
    }
}
