/*
 * Places one templated label per coordinate range along a chart axis, each label stretched over
 * the pixels its range covers. CreateVisual receives the axis stack panel. After that, BuildVisual
 * runs again whenever Coordinates or Template change: it replaces the grid and canvas inside
 * Visual and fills the canvas through BuildVisualFromCoordinates. Both that method and GetContext
 * cut the axis into the same ranges: each coordinate runs to the next one, the last runs to the
 * axis maximum, and starts are clamped at the axis minimum. GetContext returns the label data for
 * the range that holds a given x value, so callers can get it without a rendered label.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Marks Coordinates as the XAML content property, so a Coordinates element written directly
    /// inside AxisLabels sets it.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Coordinates")]
    public class AxisLabels : AxisChartAreaMember
    {
        public static readonly DependencyProperty CoordinatesProperty =
     DependencyProperty.Register("Coordinates", typeof(Coordinates), typeof(AxisLabels), new PropertyMetadata(null, OnCoordinatesChanged));

        public static readonly DependencyProperty TemplateProperty =
DependencyProperty.Register("Template", typeof(DataTemplate), typeof(AxisLabels), new PropertyMetadata(null, OnTemplateChanged));

        public static readonly DependencyProperty PopupProperty =
DependencyProperty.Register("Popup", typeof(XRangePopup), typeof(AxisLabels), new PropertyMetadata(null, OnPopupChanged));

        /// <summary>
        /// The constructor fills these so they are not null before the first build; BuildVisual
        /// replaces both with fresh instances each time.
        /// </summary>
        Grid localGrid;
        Canvas localCanvas;

        public AxisLabels()
            : base()
        {
            this.localGrid = new Grid();
            this.localCanvas = new Canvas();
        }

        public Coordinates Coordinates
        {
            get { return (Coordinates)GetValue(CoordinatesProperty); }
            set { SetValue(CoordinatesProperty, value); }
        }

        /// <summary>
        /// Rebuilds at once, but BuildVisual returns without doing anything until CreateVisual has
        /// stored the stack panel.
        /// </summary>
        static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels obj = (AxisLabels)o;
            obj.BuildVisual();
        }

        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels obj = (AxisLabels)o;
            obj.BuildVisual();
        }


        public XRangePopup Popup
        {
            get { return (XRangePopup)GetValue(PopupProperty); }
            set { SetValue(PopupProperty, value); }
        }

        static void OnPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels obj = (AxisLabels)o;
        }

        /// <summary>
        /// When context is not a CoordinateAxisStackPanel, AxisStackPanel becomes null and no
        /// labels are built. The popup is initialized with this instance before the first build.
        /// </summary>
        public override void CreateVisual(object context)
        {
            this.AxisStackPanel = context as CoordinateAxisStackPanel;
            if(this.Popup != null)
                this.Popup.Initialize(this);
            if (this.AxisStackPanel != null)
                this.BuildVisual();
        }

        internal override void BuildVisual()
        {
            if (this.AxisStackPanel == null)
                return;
            // Each build starts from scratch: both containers are new and are added to Visual grid
            // first, canvas second.
            Visual.Children.Clear();

            this.localGrid = new Grid();
            this.Visual.Children.Add(this.localGrid);

            this.localCanvas = new Canvas();
            this.Visual.Children.Add(this.localCanvas);

            if (this.Coordinates != null)
            {
                // An empty AxisId is filled with the id of the panel's default axis before the
                // labels are laid out.
                if (string.IsNullOrEmpty(this.AxisId))
                    this.AxisId = this.AxisStackPanel.DefaultAxis.Id;

                this.localCanvas.Children.Clear();

                BuildVisualFromCoordinates(this.Coordinates);

                // An annotation is created only when the axis has none, and it gets these label
                // coordinates and a single level; an existing annotation is left untouched.
                if (this.Axis.ActualAnnotation == null)
                {
                    this.Axis.ActualAnnotation = new AxisAnnotation(this.Axis)
                    {
                        LabelCoordinates = this.Coordinates
                    };
                    this.Axis.ActualAnnotation.Levels.Add(new AxisAnnotationLevel());
                }
            }
        }

        /// <summary>
        /// Scans the coordinates from last to first and takes the first one whose logical position
        /// is at or before xCoordinate, which is the range holding it. It then builds the same
        /// AxisLabelContext a label for that range receives. Example: coordinates at logical 0, 10
        /// and 20 with x at 14 pick index 1, the range from 10 to 20. Returns null when x lies
        /// before every coordinate or every candidate range is empty.
        /// </summary>
        internal AxisLabelContext GetContext(object xCoordinate)
        {
            DataDimension dimension = this.AxisMapping.Dimension;
            // The Coordinates object is given the axis before its values are read.
            this.Coordinates.Axis = this.Axis;
            var coordinates = this.Coordinates.GetCoordinateValues();
            double xCoordinateValueLogical = this.AxisMapping.Data2Logical(xCoordinate);
            for (int i = coordinates.Count - 1; i >= 0; i--)
            {
                if (this.AxisMapping.Data2Logical(coordinates[i].Value) <= xCoordinateValueLogical)
                {
                    object value = coordinates[i].Value;

                    object end;
                    // Logical position of the axis minimum from the two-argument Data2Logical with
                    // 0; range starts are clamped to it, so a coordinate before the axis start
                    // begins at the axis edge.
                    double epsilon = this.AxisMapping.Data2Logical(this.AxisMapping.ActualMinValue, 0);
                    double currentStart = Math.Max(epsilon, coordinates[i].LogicalMinValue);
                    // A single coordinate spans the whole axis, from this minimum to the maximum
                    // set below.
                    if (coordinates.Count == 1)
                        currentStart = epsilon;

                    double currentEnd;
                    if (i < coordinates.Count - 1)
                    {
                        end = coordinates[i + 1].Value;
                        currentEnd = coordinates[i + 1].LogicalMinValue;
                        // A DateTime end is moved back one tick, so the end value, its formatted
                        // text and LastIndex refer to the instant just before the next coordinate.
                        if (end is DateTime)
                            end = ((DateTime)end).AddTicks(-1);
                    }
                    else
                    {
                        end = this.AxisMapping.ActualMaxValue;
                        currentEnd = this.AxisMapping.Data2Logical(end, 1);
                    }
                    if (coordinates.Count == 1)
                        currentEnd = this.AxisMapping.Data2Logical(this.AxisMapping.ActualMaxValue, 1);

                    // An empty or reversed range, such as one ending before the axis minimum, is
                    // skipped and the scan continues with the previous coordinate.
                    if (currentStart < currentEnd)
                    {
                        // Both ends are formatted with the first coordinate's formatting string
                        // and level, so every range shares one format.
                        Coordinate startCoordinateObject = new Coordinate(value, dimension, coordinates[0].FormattingString)
                                                               {Level = coordinates[0].Level};
                        Coordinate endCoordinateObject = new Coordinate(end, dimension, coordinates[0].FormattingString)
                                                             {Level = coordinates[0].Level};

                        return new AxisLabelContext
                                   {
                                       RangeStart = value,
                                       RangeEnd = end,
                                       FormattedStartValue = startCoordinateObject.Text,
                                       FormattedEndValue = endCoordinateObject.Text,
                                       Series = this.Axis.Chart.RootSeries,
                                       Index = this.Axis.Chart.RootSeries.IndexOfXCoordinate(value),
                                       LastIndex = this.Axis.Chart.RootSeries.IndexOfXCoordinate(end),
                                   };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lays out one label per non-empty range in two passes. The first pass places and sizes
        /// each label along the axis and records the largest extents. The second pass gives every
        /// label the same thickness across the axis.
        /// </summary>
        void BuildVisualFromCoordinates(Coordinates coordinates, bool breakIfOverlapping)
        {
            double maximumWidth = 0;
            double maximumHeight = 0;

            this.localCanvas.Children.Clear();

            DataDimension dimension = this.AxisMapping.Dimension;
            coordinates.Axis = this.Axis;
            var coordinateValues = coordinates.GetCoordinateValues();
            for (int i = 0; i < coordinateValues.Count; i++)
            {
                var value = coordinateValues[i].Value;
                // Range bounds follow the same rules as GetContext, except that a DateTime end is
                // not shifted back a tick here.
                double eps = this.AxisMapping.Data2Logical(this.AxisMapping.ActualMinValue, 0);
                double currentStart = Math.Max(eps, coordinateValues[i].LogicalMinValue);
                if (coordinateValues.Count == 1)
                    currentStart = eps;

                object end;
                double currentEnd;
                if (i < coordinateValues.Count - 1)
                {
                    end = coordinateValues[i + 1].Value;
                    currentEnd = coordinateValues[i + 1].LogicalMinValue;
                }
                else
                {
                    end = this.AxisMapping.ActualMaxValue;
                    currentEnd = this.AxisMapping.Data2Logical(end, 1);
                }
                if (coordinateValues.Count == 1)
                    currentEnd = this.AxisMapping.Data2Logical(this.AxisMapping.ActualMaxValue, 1);

                if (currentStart < currentEnd && this.Template != null)
                {
                    Grid labelGrid = new Grid();

                    // Each label gets its own instance of the template, with the range data as its
                    // DataContext, so template bindings can show the formatted ends or the
                    // RootSeries indexes.
                    var content = this.Template.LoadContent() as FrameworkElement;

                    Coordinate startCoordinateObject = new Coordinate(value, dimension, coordinateValues[0].FormattingString)
                                                           {Level = coordinateValues[0].Level};
                    Coordinate endCoordinateObject = new Coordinate(end, dimension, coordinateValues[0].FormattingString)
                                                         {Level = coordinateValues[0].Level};
                    content.DataContext = new AxisLabelContext
                                              {
                                                  RangeStart = value,
                                                  RangeEnd = end,
                                                  FormattedStartValue = startCoordinateObject.Text,
                                                  FormattedEndValue = endCoordinateObject.Text,
                                                  Series = this.Axis.Chart.RootSeries,
                                                  Index = this.Axis.Chart.RootSeries.IndexOfXCoordinate(value),
                                                  LastIndex = this.Axis.Chart.RootSeries.IndexOfXCoordinate(end),
                                              };

                    labelGrid.Children.Add(content);
                    this.localCanvas.Children.Add(labelGrid);

                    // Measured against a fixed 1000 by 1000 bound to learn the size the template
                    // wants; only the dimension across the axis is used from it.
                    content.Measure(new Size(1000, 1000));
                    Size desiredSize = content.DesiredSize;

                    // Ends are rounded to whole pixels and swapped when the mapping runs in
                    // reverse, so the label's left or top is always the smaller device value and
                    // its length is never negative.
                    double startDevieValue = Math.Round(this.AxisMapping.Logical2Device(currentStart));
                    double endDeviceValue = Math.Round(this.AxisMapping.Logical2Device(currentEnd));
                    if (startDevieValue > endDeviceValue)
                    {
                        double temp = startDevieValue;
                        startDevieValue = endDeviceValue;
                        endDeviceValue = temp;
                    }

                    // On a horizontal axis the width covers the range and the height is the
                    // template's. maximumWidth tracks the furthest right edge, not the widest
                    // label. Example: ranges at 0 to 120 and 120 to 240 pixels with template
                    // heights 14 and 18 give maximumWidth 240 and maximumHeight 18.
                    if (this.AxisMapping.IsHorizontal)
                    {
                        labelGrid.Height = Math.Round(desiredSize.Height);
                        labelGrid.Width = endDeviceValue - startDevieValue;
                        labelGrid.SetValue(Canvas.LeftProperty, startDevieValue);
                        maximumWidth = Math.Max(maximumWidth, endDeviceValue);
                        maximumHeight = Math.Max(maximumHeight, desiredSize.Height);
                    }
                    else
                    {
                        labelGrid.Width = Math.Round(desiredSize.Width);
                        labelGrid.Height = endDeviceValue - startDevieValue;
                        labelGrid.SetValue(Canvas.TopProperty, startDevieValue);
                        maximumWidth = Math.Max(maximumWidth, desiredSize.Width);
                        maximumHeight = Math.Max(maximumHeight, endDeviceValue);
                    }
                }
            }

            // Every label takes the tallest height on a horizontal axis or the widest width on a
            // vertical one, so labels line up as one band; in the example above both grids become
            // 18 tall.
            foreach (UIElement uiElement in this.localCanvas.Children)
            {
                Grid grid = uiElement as Grid;
                if (grid != null)
                {
                    if (this.AxisMapping.IsHorizontal)
                    {
                        grid.Height = maximumHeight;
                    }
                    else
                    {
                        grid.Width = maximumWidth;
                    }
                }
            }

            // The canvas is sized explicitly because a Canvas reports no size from its children;
            // in the example it becomes 240 by 18.
            this.localCanvas.Width = maximumWidth;
            this.localCanvas.Height = maximumHeight;
        }

        /// <summary>
        /// Overload used by BuildVisual, which passes false for breakIfOverlapping.
        /// </summary>
        void BuildVisualFromCoordinates(Coordinates coordinates)
        {
            BuildVisualFromCoordinates(coordinates, false);
        }
    }
}
