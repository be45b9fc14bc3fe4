/*
 * Shows one shared popup that lists every series' point at a given X coordinate of an XYChart. The
 * first Show creates the popup from the chart and reuses it afterwards. Show skips all work when
 * the popup's Tag still holds the same coordinate object, and Hide clears that Tag so the next
 * Show rebuilds. Content is either DataTemplate applied to the whole cross-section or a grid with
 * one templated element per point. PopupPosition then maps the first point's X, and a blend of the
 * Y axis's logical range, into popup-parent coordinates. Only PointerVisibility is pushed to an
 * existing popup when it changes; the other settings are read on the next Show.
 */
using ComponentArt.Win.DataVisualization.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Holds the popup settings as dependency properties, plus the single popup instance, its
    /// container and the X value of the point being shown.
    /// </summary>
    public class XCoordinatePopup : DependencyObject
    {
        /// <summary>
        /// Default 0.5; PopupPosition passes it to Data2Logical together with the shown X
        /// coordinate.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionXProperty = DependencyProperty.Register("RelativePositionX", typeof(double), typeof(XCoordinatePopup), new PropertyMetadata(0.5, OnRelativePoisitionXChanged));
        /// <summary>
        /// Default 1.0 anchors the popup at the Y axis's logical maximum, and 0 anchors it at the
        /// minimum; values in between blend linearly in PopupPosition.
        /// </summary>
        public static readonly DependencyProperty RelativePoisitionYProperty = DependencyProperty.Register("RelativePositionY", typeof(double), typeof(XCoordinatePopup), new PropertyMetadata(1.0, OnRelativePoisitionYChanged));
        /// <summary>
        /// Both offsets are added after the transform into PopupParent space, so they shift the
        /// popup by fixed device units.
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register("XOffset", typeof(double), typeof(XCoordinatePopup), new PropertyMetadata(0.0, OnXOffsetChanged));
        public static readonly DependencyProperty YOffsetProperty = DependencyProperty.Register("YOffset", typeof(double), typeof(XCoordinatePopup), new PropertyMetadata(0.0, OnYOffsetChanged));
        /// <summary>
        /// When this is null, Show falls back to the chart's "DataPointPopupIndex" default
        /// template.
        /// </summary>
        public static readonly DependencyProperty IndexTemplateProperty = DependencyProperty.Register("IndexTemplate", typeof(DataTemplate), typeof(XCoordinatePopup), new PropertyMetadata(null, OnIndexTemplateChanged));
        /// <summary>
        /// When set, this template receives the whole cross-section, no per-point grid is built,
        /// and SinglePointDataTemplate is ignored.
        /// </summary>
        public static readonly DependencyProperty DataTemplateProperty = DependencyProperty.Register("DataTemplate", typeof(DataTemplate), typeof(XCoordinatePopup), new PropertyMetadata(null, OnDataTemplateChanged));
        /// <summary>
        /// Used for every row of the built grid; when null, each row uses its own series'
        /// DefaultDataTemplate.
        /// </summary>
        public static readonly DependencyProperty SinglePointDataTemplateProperty = DependencyProperty.Register("SinglePointDataTemplate", typeof(DataTemplate), typeof(XCoordinatePopup), new PropertyMetadata(null, OnSinglePointDataTemplateChanged));
        public static readonly DependencyProperty PointerVisibilityProperty = DependencyProperty.Register("PointerVisibility", typeof(Visibility), typeof(XCoordinatePopup), new PropertyMetadata(Visibility.Visible, OnPointerVisibilityChanged));

        public XCoordinatePopup()
        {
        }

        public double RelativePositionX
        {
            get
            {
                return (double)GetValue(RelativePoisitionXProperty);
            }
            set
            {
                SetValue(RelativePoisitionXProperty, value);
            }
        }

        static void OnRelativePoisitionXChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public double RelativePositionY
        {
            get
            {
                return (double)GetValue(RelativePoisitionYProperty);
            }
            set
            {
                SetValue(RelativePoisitionYProperty, value);
            }
        }

        static void OnRelativePoisitionYChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public double XOffset
        {
            get
            {
                return (double)GetValue(XOffsetProperty);
            }
            set
            {
                SetValue(XOffsetProperty, value);
            }
        }

        static void OnXOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public double YOffset
        {
            get
            {
                return (double)GetValue(YOffsetProperty);
            }
            set
            {
                SetValue(YOffsetProperty, value);
            }
        }

        static void OnYOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public DataTemplate IndexTemplate
        {
            get
            {
                return (DataTemplate)GetValue(IndexTemplateProperty);
            }
            set
            {
                SetValue(IndexTemplateProperty, value);
            }
        }

        static void OnIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public DataTemplate DataTemplate
        {
            get
            {
                return (DataTemplate)GetValue(DataTemplateProperty);
            }
            set
            {
                SetValue(DataTemplateProperty, value);
            }
        }

        static void OnDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public DataTemplate SinglePointDataTemplate
        {
            get
            {
                return (DataTemplate)GetValue(SinglePointDataTemplateProperty);
            }
            set
            {
                SetValue(SinglePointDataTemplateProperty, value);
            }
        }

        static void OnSinglePointDataTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
        }

        public Visibility PointerVisibility
        {
            get
            {
                return (Visibility)GetValue(PointerVisibilityProperty);
            }
            set
            {
                SetValue(PointerVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Before the first Show there is no popup, so the value is copied when the popup is
        /// created instead.
        /// </summary>
        static void OnPointerVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var pop = (XCoordinatePopup)o;
            if (pop.popup != null)
                pop.popup.PointerVisibility = (Visibility)e.NewValue;
        }

        /// <summary>
        /// Created by the first Show; its Tag records the coordinate last shown.
        /// </summary>
        DashboardPopup popup;
        /// <summary>
        /// The chart's PopupParent, the element PopupPosition's point is relative to, captured once
        /// when the popup is created and used for every later Show.
        /// </summary>
        Grid popupContainer;
        /// <summary>
        /// Written by Show before PopupPosition reads it, so the popup is placed at the first
        /// point's actual X rather than at the requested coordinate.
        /// </summary>
        object currentXCoordinate;
        internal void Show(XYChart chart, object xCoordinate)
        {
            if (popup == null)
            {
                popup = chart.CreatePopup();
                popup.IndexTemplate = null;
                popup.ValueTemplate = null;
                popup.PointerVisibility = Visibility.Visible;
                popup.AlignmentX = System.Windows.Media.AlignmentX.Center;
                popup.AlignmentY = System.Windows.Media.AlignmentY.Top;
                popupContainer = chart.PopupParent;
                popup.IsHitTestVisible = false;
                popup.PointerVisibility = PointerVisibility;
            }
            else
            {
                // Both operands are object, so this is a reference comparison; the same instance
                // returns without rebuilding or repositioning.
                if (popup.Tag == xCoordinate)
                    return;
            }

            // The Tag is recorded before the enabled and empty checks; those paths call Hide,
            // which clears it again so a later call with the same coordinate is not skipped.
            popup.Tag = xCoordinate;

            if (!chart.EnableXCoordinatePopup)
            {
                Hide();
                return;
            }

            var crossSection = chart.RootSeries.CrossSectionAtXCoordinate(xCoordinate);
            if (crossSection.Count == 0)
            {
                Hide();
                return;
            }

            if (IndexTemplate == null)
                popup.IndexTemplate = chart.DefaultDataTemplates["DataPointPopupIndex"] as DataTemplate;
            else
                popup.IndexTemplate = IndexTemplate;

            // Count is greater than zero here, so the first MoveNext lands on an entry; that entry
            // supplies the index display and the placement X.
            var e = crossSection.GetEnumerator();
            e.MoveNext();
            popup.Index = e.Current.Value;

            currentXCoordinate = e.Current.Value.DataPoint.X;

            if (DataTemplate == null)
            {
                popup.ValueTemplate = null;
                // Builds one row per entry, in enumeration order; for example, three series give
                // rows 0, 1 and 2, each with its DataContext set to that entry's Value.
                var grid = new Grid();
                var hasMore = true;
                int rowNr = 0;
                // The enumerator already points at the first entry, so the loop reads Current
                // before advancing and stops when MoveNext returns false.
                while (hasMore)
                {
                    var ee = e.Current;
                    var dataPoint = ee.Value.DataPoint;
                    DataTemplate template;
                    if (SinglePointDataTemplate != null)
                        template = SinglePointDataTemplate;
                    else
                        template = dataPoint.Series.DefaultDataTemplate;
                    // LoadContent creates a fresh element tree on each call, so every row gets its
                    // own instance.
                    var uie = template.LoadContent() as FrameworkElement;
                    uie.DataContext = e.Current.Value;
                    grid.Children.Add(uie);
                    grid.RowDefinitions.Add(new RowDefinition());
                    uie.SetValue(Grid.RowProperty, rowNr);
                    rowNr++;
                    hasMore = e.MoveNext();
                }

                popup.Value = grid;
            }
            else
            {
                popup.ValueTemplate = DataTemplate;
                popup.Value = crossSection;
            }

            // Copied so the templated content formats values with the chart's language.
            popup.Language = chart.Language;

            // The content and Tag are still updated, but the popup is hidden immediately while the
            // left button is held.
            if (chart.LeftMouseButtonDown)
            {
                popup.HideNow();
                return;
            }

            popup.Show(popupContainer, PopupPosition(chart));
        }

        /// <summary>
        /// Worked example: with a = 0, b = 200 and RelativePositionY = 0.25, y = 0 * 0.75 + 200 *
        /// 0.25 = 50 in the Y axis's logical units.
        /// </summary>
        Point PopupPosition(XYChart chart)
        {
            double x = chart.RootSeries.CoordinatesMapping.XAxisMapping.Data2Logical(currentXCoordinate, RelativePositionX);
            double a = chart.YAxis.AxisMapping.ActualLogicalMinValue;
            double b = chart.YAxis.AxisMapping.ActualLogicalMaxValue;
            double y = a * (1 - RelativePositionY) + b * RelativePositionY;

            // Assigning the Y axis mapping makes Logical2Device interpret y in the same logical
            // range that a and b came from.
            chart.RootSeries.CoordinatesMapping.YAxisMapping = chart.YAxis.AxisMapping;
            var pt = chart.RootSeries.CoordinatesMapping.Logical2Device(x, y, 0);
            // Logical2Device yields a point in CenterCanvas space, so it is converted into
            // PopupParent space before the offsets are applied.
            var t = chart.CenterCanvas.TransformToVisual(chart.PopupParent);
            pt = t.Transform(pt);
            return new Point(pt.X + XOffset, pt.Y + YOffset);
        }

        /// <summary>
        /// Clearing the Tag makes the next Show with any coordinate, including the previous one,
        /// rebuild and show the popup.
        /// </summary>
        internal void Hide()
        {
            if (popup != null)
            {
                popup.Tag = null;
                popup.Hide();
            }
        }
    }
}
