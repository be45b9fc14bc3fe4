/*
 * Shows one reused popup listing the data points found at an x coordinate of an XYChart. Show
 * creates the popup from the chart on first use, then fills its index part from the first point of
 * the chart's cross section. Its value part comes either from DataTemplate bound to the whole
 * cross section or from a stack with one templated element per point, and PopupPosition then
 * places it. Hide clears the popup's Tag and hides it. The template and position properties are
 * read when Show runs, and the only change callback with a body forwards PointerVisibility to an
 * existing popup.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Represents the popup showing the data points at an x coordinate of a chart.
    /// </summary>
    public class XCoordinatePopup : DependencyObject
    {
        /// <summary>
        /// Identifies the RelativePoisitionX dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionXProperty =
            DependencyProperty.Register("RelativePositionX", typeof(double), typeof(XCoordinatePopup),
                new PropertyMetadata(0.5, new PropertyChangedCallback(OnRelativePoisitionXChanged)));

        /// <summary>
        /// Identifies the RelativePoisitionY dependency property.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionYProperty =
            DependencyProperty.Register("RelativePositionY", typeof(double), typeof(XCoordinatePopup),
                new PropertyMetadata(1.0, new PropertyChangedCallback(OnRelativePoisitionYChanged)));    

        /// <summary>
        /// Identifies the XOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty =
            DependencyProperty.Register("XOffset", typeof(double), typeof(XCoordinatePopup),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnXOffsetChanged)));

        /// <summary>
        /// Identifies the YOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register("YOffset", typeof(double), typeof(XCoordinatePopup),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnYOffsetChanged)));

        /// <summary>
        /// Identifies the IndexTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty IndexTemplateProperty =
            DependencyProperty.Register("IndexTemplate", typeof(DataTemplate), typeof(XCoordinatePopup),
                new PropertyMetadata(new PropertyChangedCallback(OnIndexTemplateChanged)));

        /// <summary>
        /// Identifies the DataTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty DataTemplateProperty =
            DependencyProperty.Register("DataTemplate", typeof(DataTemplate), typeof(XCoordinatePopup),
                new PropertyMetadata(new PropertyChangedCallback(OnDataTemplateChanged)));

        /// <summary>
        /// Identifies the SinglePointDataTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty SinglePointDataTemplateProperty =
            DependencyProperty.Register("SinglePointDataTemplate", typeof(DataTemplate), typeof(XCoordinatePopup),
                new PropertyMetadata(new PropertyChangedCallback(OnSinglePointDataTemplateChanged)));

        /// <summary>
        /// Identifies the PointerVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty PointerVisibilityProperty =
            DependencyProperty.Register("PointerVisibility", typeof(Visibility), typeof(XCoordinatePopup),
                new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnPointerVisibilityChanged))); 
        
        /// <summary>
        /// X of the first point in the most recent cross section; PopupPosition anchors the popup
        /// at this data value.
        /// </summary>
        private object currentXCoordinate;

        /// <summary>
        /// Null until the first Show creates it and reused afterwards; Hide and the
        /// PointerVisibility callback check for null.
        /// </summary>
        private DashboardPopup popup;

        /// <summary>
        /// The chart's inner grid, stored when the popup is created and passed as the container on
        /// each Show.
        /// </summary>
        private Grid popupContainer;

        /// <summary>
        /// Initializes a new instance of the XCoordinatePopup class.
        /// </summary>
        public XCoordinatePopup()
        {          
        }

        /// <summary>
        /// Passed with currentXCoordinate to the x axis mapping's Data2Logical in PopupPosition;
        /// the default is 0.5.
        /// </summary>
        public double RelativePositionX
        {
            get
            {
                return (double)this.GetValue(RelativePoisitionXProperty);
            }

            set
            {
                this.SetValue(RelativePoisitionXProperty, value);
            }
        }

        private static void OnRelativePoisitionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Where between the y axis's actual logical minimum (0) and maximum (1) the popup is
        /// anchored; the default 1.0 puts it at the maximum.
        /// </summary>
        public double RelativePositionY
        {
            get
            {
                return (double)this.GetValue(RelativePoisitionYProperty);
            }

            set
            {
                this.SetValue(RelativePoisitionYProperty, value);
            }
        }

        private static void OnRelativePoisitionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Added to the x position after it has been converted into PopupParent coordinates.
        /// </summary>
        public double XOffset
        {
            get
            {
                return (double)this.GetValue(XOffsetProperty);
            }

            set
            {
                this.SetValue(XOffsetProperty, value);
            }
        }

        private static void OnXOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Added to the y position after it has been converted into PopupParent coordinates.
        /// </summary>
        public double YOffset
        {
            get
            {
                return (double)this.GetValue(YOffsetProperty);
            }

            set
            {
                this.SetValue(YOffsetProperty, value);
            }
        }

        private static void OnYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// When this is null, Show uses the chart's DataPointPopupIndex default template instead.
        /// </summary>
        public DataTemplate IndexTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(IndexTemplateProperty);
            }

            set
            {
                this.SetValue(IndexTemplateProperty, value);
            }
        }

        private static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// When set, the whole cross section is shown through this one template; when null, Show
        /// builds a stack with one element per point.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(DataTemplateProperty);
            }

            set
            {
                this.SetValue(DataTemplateProperty, value);
            }
        }

        private static void OnDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Used for each point's element only when DataTemplate is null. When this is null too,
        /// each point uses its series' DefaultDataTemplate.
        /// </summary>
        public DataTemplate SinglePointDataTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(SinglePointDataTemplateProperty);
            }

            set
            {
                this.SetValue(SinglePointDataTemplateProperty, value);
            }
        }

        private static void OnSinglePointDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the PointerVisibility property.
        /// </summary>
        public Visibility PointerVisibility
        {
            get
            {
                return (Visibility)this.GetValue(PointerVisibilityProperty);
            }

            set
            {
                this.SetValue(PointerVisibilityProperty, value);
            }
        }

        private static void OnPointerVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Reaches only a popup that already exists; a popup created later copies this property
            // in Show.
            XCoordinatePopup m = (XCoordinatePopup)o;
            if (m.popup != null)
            {
                m.popup.PointerVisibility = (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// Rebuilds and shows the popup for xCoordinate. currentXCoordinate must be set before
        /// PopupPosition reads it, and the enable and empty checks come after creation, so those
        /// paths hide an existing popup rather than skip creating one.
        /// </summary>
        internal void Show(XYChart chart, object xCoordinate)
        {
            if (this.popup == null)
            {
                this.popup = chart.CreatePopup();
                // Templates are cleared here and then reassigned from this object's properties on
                // every Show.
                this.popup.IndexTemplate = null;
                this.popup.ValueTemplate = null;
                // This Visible is replaced a few statements later by the PointerVisibility
                // property's value.
                this.popup.PointerVisibility = Visibility.Visible;
                this.popup.AlignmentX = AlignmentX.Center;
                this.popup.AlignmentY = AlignmentY.Top;
                this.popupContainer = chart.InnerGrid;
                // With hit testing off, the popup does not take mouse input away from the chart
                // underneath it.
                this.popup.IsHitTestVisible = false;
                this.popup.PointerVisibility = this.PointerVisibility;
            }
            else if (this.popup.Tag == xCoordinate)
            {
                // Skips the rebuild when Tag is the same object as xCoordinate. == on object
                // compares references, so an equal value in a different box does not match.
                return;
            }

            // A disabled chart still gets a popup object, which is hidden here.
            if (!chart.EnableXCoordinatePopup)
            {
                this.Hide();
                return;
            }

            // Points of the root series at this x, keyed by string. With no points the popup is
            // hidden instead of being shown empty.
            SeriesCrossSectionContext cs = chart.RootSeries.CrossSectionAtXCoordinate(xCoordinate);

            if (cs.Count == 0)
            {
                this.Hide();
                return;
            }

            if (this.IndexTemplate == null)
            {
                this.popup.IndexTemplate = chart.DefaultDataTemplates["DataPointPopupIndex"] as DataTemplate;
            }
            else
            {
                this.popup.IndexTemplate = this.IndexTemplate;
            }

            // Advancing the enumerator once makes Current the first entry, which supplies the
            // index content and the x used for positioning. This MoveNext always succeeds because
            // Count > 0 was checked above.
            Dictionary<string, DataPointContext>.Enumerator e = cs.GetEnumerator();
            e.MoveNext();
            this.popup.Index = e.Current.Value;

            this.currentXCoordinate = e.Current.Value.DataPoint.X;

            if (this.DataTemplate == null)
            {
                this.popup.ValueTemplate = null;
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Vertical;

                // The loop begins on the entry already made current above and advances at the end,
                // so every entry, including the first, gets exactly one element.
                bool hasValue = true;
                while (hasValue)
                {
                    KeyValuePair<string, DataPointContext> p = e.Current;
                    DataPoint dataPoint = p.Value.DataPoint;

                    DataTemplate t;

                    if (this.SinglePointDataTemplate != null)
                    {
                        t = this.SinglePointDataTemplate;
                    }
                    else
                    {
                        t = dataPoint.Series.DefaultDataTemplate;
                    }

                    // LoadContent builds a fresh element tree for each point, and each tree is
                    // bound to its own DataPointContext.
                    FrameworkElement element = t.LoadContent() as FrameworkElement;
                    element.DataContext = e.Current.Value;
                    panel.Children.Add(element);

                    hasValue = e.MoveNext();
                }

                this.popup.Value = panel;
            }
            else
            {
                // The whole cross section becomes the value, so the template itself decides how
                // the points are listed.
                this.popup.ValueTemplate = this.DataTemplate;
                this.popup.Value = cs;
            }

            // While the left button is down, the content is still updated, but the popup is hidden
            // at once instead of shown.
            if (chart.LeftMouseButtonDown)
            {
                this.popup.HideNow();
                return;
            }

            this.popup.Show((FrameworkElement)this.popupContainer, this.PopupPosition(chart));
        }

        /// <summary>
        /// After Tag is cleared, the next Show passes the same-object check and rebuilds. This does
        /// nothing before the first Show.
        /// </summary>
        internal void Hide()
        {
            if (this.popup != null)
            {
                this.popup.Tag = null;
                this.popup.Hide();
            }
        }

        private Point PopupPosition(XYChart chart)
        {
            // The x anchor is the first point's data x, converted to a logical value together with
            // RelativePositionX.
            double xData = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(this.currentXCoordinate, this.RelativePositionX);
            double yDataMin = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double yDataMax = chart.YAxis.AxisMapping.ActualLogicalMaxValue;

            // Linear blend over the y axis's logical range: min 0, max 200 and RelativePositionY
            // 0.25 give 0*0.75 + 200*0.25 = 50.
            double yData = yDataMin * (1 - this.RelativePositionY) +
                yDataMax * this.RelativePositionY;

            // The root series mapping's Y mapping is pointed at the chart's Y axis before
            // converting, so yData is read in that axis's scale. The assignment stays on the
            // shared mapping after this call returns.
            chart.RootSeries.CoordinatesMapping.YAxisMapping = chart.YAxis.AxisMapping;

            // Depth 0 puts the anchor on the front plane; the result is in CenterCanvas pixels.
            Point pointLogical = chart.RootSeries.CoordinatesMapping.Logical2Device(xData, yData, 0);
            // Converted into PopupParent coordinates, where the popup is placed.
            GeneralTransform t = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            pointLogical = t.Transform(pointLogical);

            // The offsets shift the final position in pixels of the popup parent.
            return new Point(pointLogical.X + this.XOffset, pointLogical.Y + this.YOffset);
        }
    }
}
