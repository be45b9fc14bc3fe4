/*
 * Lays out one templated label per coordinate range along a chart axis, and finds which range
 * holds a given data value. CreateVisual must run first: it takes the axis stack panel from its
 * context and mounts a private grid and canvas into the inherited Visual, then builds. Until it
 * has run, BuildVisual does nothing. After that, changing Coordinates or Template rebuilds the
 * labels. Each range runs from one coordinate to the next, or to the axis maximum for the last
 * one. BuildVisualFromCoordinates and GetContext compute these ranges in nearly the same way and
 * describe each one with an AxisLabelContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Makes Coordinates the XAML content property, so coordinates written as the element's content
    /// in markup are assigned to it.
    /// </summary>
    [ContentProperty("Coordinates")]

    public class AxisLabels : AxisChartAreaMember
    {
        #region private
        Grid localGrid;
        /// <summary>
        /// Holds one Grid per label range. It is cleared and refilled on each build and sized to
        /// the extent of the labels it holds.
        /// </summary>
        Canvas localCanvas;
        public AxisLabels()
            : base()
        {
            localGrid = new Grid();
            localCanvas = new Canvas();
        }
        #endregion

        #region Coordinates DependencyProperty

        public Coordinates Coordinates
        {
            get
            {
                return (Coordinates)GetValue(CoordinatesProperty);
            }
            set
            {
                SetValue(CoordinatesProperty, value);
            }

        }
        public static readonly DependencyProperty CoordinatesProperty =
            DependencyProperty.Register("Coordinates",
            typeof(Coordinates),
            typeof(AxisLabels),
            new PropertyMetadata(
                new PropertyChangedCallback(
                    OnCoordinatesChanged)
            )
        );

        /// <summary>
        /// A Coordinates change rebuilds at once; BuildVisual returns early if CreateVisual has not
        /// yet supplied an axis stack panel.
        /// </summary>
        private static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels a = (AxisLabels)o;
            a.BuildVisual();
        }

        #endregion

        #region Template DependencyProperty

        public DataTemplate Template
        {
            get
            {
                return (DataTemplate)GetValue(TemplateProperty);
            }
            set
            {
                SetValue(TemplateProperty, value);
            }

        }
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template",
            typeof(DataTemplate),
            typeof(AxisLabels),
            new PropertyMetadata(
                new PropertyChangedCallback(
                    OnTemplateChanged)
            )
        );

        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels a = (AxisLabels)o;
            a.BuildVisual();
        }

        #endregion
                
        #region Popup DependencyProperty

        public XRangePopup Popup
        {
            get
            {
                return (XRangePopup)GetValue(PopupProperty);
            }
            set
            {
                SetValue(PopupProperty, value);
            }

        }
        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup",
            typeof(XRangePopup),
            typeof(AxisLabels),
            new PropertyMetadata(
                new PropertyChangedCallback(
                    OnPopupChanged)
            )
        );

        private static void OnPopupChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisLabels a = (AxisLabels)o;           
        }

        #endregion

        /// <summary>
        /// The context is expected to be a CoordinateAxisStackPanel. Any other type leaves
        /// AxisStackPanel null, so nothing is drawn, although the popup is still initialized.
        /// </summary>
        public override void CreateVisual(object context)
        {
            AxisStackPanel = context as CoordinateAxisStackPanel;
            if (Popup != null)
            {
                Popup.Initialize(this);
            }
            if (AxisStackPanel != null)
            {
                // Visual is emptied and the two private panels are re-added. In WPF, adding an
                // element that still has a visual parent throws, so the Parent checks guard the
                // re-add.
                Visual.Children.Clear();
                if (localGrid.Parent == null) Visual.Children.Add(localGrid);
                if (localCanvas.Parent == null) Visual.Children.Add(localCanvas);
                BuildVisual();
            }
        }

        /// <summary>
        /// Rebuilds the labels only when an axis stack panel exists and Coordinates is set;
        /// otherwise the current canvas content is left as is.
        /// </summary>
        internal override void BuildVisual()
        {
            if (AxisStackPanel == null)
            {
                return;
            }

            if (Coordinates != null)
            {
                // An empty AxisId is replaced by the stack panel's default axis id before the
                // labels are built.
                if (String.IsNullOrEmpty(AxisId)) AxisId = AxisStackPanel.DefaultAxis.Id;
                localCanvas.Children.Clear();
                BuildVisualFromCoordinates(Coordinates);
                // On the first build for an axis that has no annotation, the axis gets one that
                // reuses these coordinates with a single level. An existing annotation is left
                // untouched on later builds.
                if (Axis.ActualAnnotation == null)
                {
                    Axis.ActualAnnotation = new AxisAnnotation(Axis);
                    Axis.ActualAnnotation.LabelCoordinates = Coordinates;
                    Axis.ActualAnnotation.Levels.Add(new AxisAnnotationLevel());
                }
                
            }
        }

        /// <summary>
        /// Returns the label range that contains xCoordinate, or null. The scan goes from the last
        /// coordinate backwards and stops at the first whose logical value is at or below the
        /// point's. For example, with coordinates at logical 0, 10 and 20 on an axis ending at 30,
        /// a point at 15 fails at 20 and matches 10, giving the range from the second coordinate's
        /// value to the third's.
        /// </summary>
        internal AxisLabelContext GetContext(Object xCoordinate)
        {
            DataDimension dim = AxisMapping.Dimension;
            Coordinates.Axis = Axis;
            System.Collections.ObjectModel.Collection<Coordinate> coordinatesCollection = Coordinates.GetCoordinateValues();
            double logicalCoordinate = AxisMapping.Data2Logical(xCoordinate);

            for (int i = coordinatesCollection.Count - 1; i >= 0; i--)
            {
                if (AxisMapping.Data2Logical(coordinatesCollection[i].Value) <= logicalCoordinate)
                {
                    Object start = coordinatesCollection[i].Value;
                    Object end;
                    // The range's logical start is the coordinate's own LogicalMinValue, but never
                    // below the axis minimum.
                    double min = AxisMapping.Data2Logical(AxisMapping.ActualMinValue, 0);
                    double curMin = Math.Max(min, coordinatesCollection[i].LogicalMinValue);
                    // A single coordinate spans the whole axis, from its minimum to its maximum,
                    // whatever its own logical bounds.
                    if (coordinatesCollection.Count == 1)
                    {
                        curMin = min;
                    }
                    double curMax;
                    // A range ends where the next coordinate's range begins; the last range ends
                    // at the axis maximum.
                    if (i < coordinatesCollection.Count - 1)
                    {
                        end = coordinatesCollection[i + 1].Value;
                        curMax = coordinatesCollection[i + 1].LogicalMinValue;
                        // Date ends are pulled back one tick so the reported range excludes the
                        // start of the next range. BuildVisualFromCoordinates does not apply this
                        // shift.
                        if (end is DateTime) end = ((DateTime)end).AddTicks(-1L);
                    }
                    else
                    {
                        end = AxisMapping.ActualMaxValue;
                        curMax = AxisMapping.Data2Logical(end, 1);
                    }
                    if (coordinatesCollection.Count == 1)
                    {
                        curMax = AxisMapping.Data2Logical(AxisMapping.ActualMaxValue, 1);
                    }

                    // An empty or inverted range, such as one clipped away by the axis minimum, is
                    // skipped, and the scan moves on to the previous coordinate.
                    if (curMin < curMax)
                    {
                        // Both ends are formatted with the first coordinate's formatting string
                        // and level, so every range uses the same text format.
                        Coordinate startCoordinate = new Coordinate(start, dim, coordinatesCollection[0].FormattingString);
                        startCoordinate.Level = coordinatesCollection[0].Level;
                        Coordinate endCoordinate = new Coordinate(end, dim, coordinatesCollection[0].FormattingString);
                        endCoordinate.Level = coordinatesCollection[0].Level;

                        AxisLabelContext labelContext = new AxisLabelContext()
                        {
                            RangeStart = start,
                            RangeEnd = end,
                            FormattedStartValue = startCoordinate.Text,
                            FormattedEndValue = endCoordinate.Text,
                            Series = Axis.Chart.RootSeries,
                            Index = Axis.Chart.RootSeries.IndexOfXCoordinate(start),
                            LastIndex = Axis.Chart.RootSeries.IndexOfXCoordinate(end)
                        };

                        return labelContext;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates one template instance per non-empty range and places it on localCanvas across
        /// the range's device span. It then gives all labels the same thickness across the axis.
        /// When Template is null nothing is drawn, but localCanvas is still cleared and sized to
        /// zero.
        /// </summary>
        private void BuildVisualFromCoordinates(Coordinates coordinates, bool breakIfOverlapping)
        {
            double maxWidth = 0;
            double maxHeight = 0;
            localCanvas.Children.Clear();

            DataDimension dim = AxisMapping.Dimension;
            coordinates.Axis = Axis;
            System.Collections.ObjectModel.Collection<Coordinate> coordinatesCollection = coordinates.GetCoordinateValues();
            for (int i = 0; i < coordinatesCollection.Count; i++)
            {
                Object start = coordinatesCollection[i].Value;
                Object end;
                double min = AxisMapping.Data2Logical(AxisMapping.ActualMinValue, 0);
                double curMin = Math.Max(min, coordinatesCollection[i].LogicalMinValue);
                if (coordinatesCollection.Count == 1)
                {
                    curMin = min;
                }
                double curMax;
                if (i < coordinatesCollection.Count - 1)
                {
                    end = coordinatesCollection[i + 1].Value;
                    curMax = coordinatesCollection[i + 1].LogicalMinValue;
                }
                else
                {
                    end = AxisMapping.ActualMaxValue;
                    curMax = AxisMapping.Data2Logical(end, 1);
                }
                if (coordinatesCollection.Count == 1)
                {
                    curMax = AxisMapping.Data2Logical(AxisMapping.ActualMaxValue, 1);
                }

                if (curMin < curMax && Template != null)
                {
                    Grid grid = new Grid();

                    // Each range gets a fresh instance of the template, bound below to an
                    // AxisLabelContext that describes the range.
                    FrameworkElement element = Template.LoadContent() as FrameworkElement;
                    Coordinate startCoordinate = new Coordinate(start, dim, coordinatesCollection[0].FormattingString);
                    startCoordinate.Level = coordinatesCollection[0].Level;
                    Coordinate endCoordinate = new Coordinate(end, dim, coordinatesCollection[0].FormattingString);
                    endCoordinate.Level = coordinatesCollection[0].Level;

                    element.DataContext = new AxisLabelContext()
                    {
                        RangeStart = start,
                        RangeEnd = end,
                        FormattedStartValue = startCoordinate.Text,
                        FormattedEndValue = endCoordinate.Text,
                        Series = Axis.Chart.RootSeries,
                        Index = Axis.Chart.RootSeries.IndexOfXCoordinate(start),
                        LastIndex = Axis.Chart.RootSeries.IndexOfXCoordinate(end)
                    };
                    grid.Children.Add(element);

                    localCanvas.Children.Add(grid);
                    // Measuring against a fixed 1000 by 1000 bound yields the template's desired
                    // size. That size sets the label's thickness across the axis, while its length
                    // along the axis comes from the range.
                    element.Measure(new Size(1000, 1000));
                    Size sizeElement = element.DesiredSize;



                    // Range ends are mapped to device pixels and rounded. They are swapped when
                    // the mapping runs backwards, as on an axis whose device coordinates fall as
                    // values rise, so the width or height set below is never negative.
                    double lowPosition = Math.Round(AxisMapping.Logical2Device(curMin));
                    double highPosition = Math.Round(AxisMapping.Logical2Device(curMax));
                    if (lowPosition > highPosition)
                    {
                        double tmp = lowPosition;
                        lowPosition = highPosition;
                        highPosition = tmp;
                    }

                    // On a horizontal axis the grid spans low to high in x at Canvas.Left;
                    // maxWidth tracks the furthest right edge and maxHeight the tallest label. For
                    // example, a range mapped to 40.3 and 119.6 becomes 40 and 120, giving a grid
                    // 80 wide at x 40.
                    if (AxisMapping.IsHorizontal)
                    {
                        grid.Height = Math.Round(sizeElement.Height);
                        grid.Width = highPosition - lowPosition;
                        grid.SetValue(Canvas.LeftProperty, lowPosition);
                        maxWidth = Math.Max(maxWidth, highPosition);
                        maxHeight = Math.Max(maxHeight, sizeElement.Height);
                    }
                    else
                    {
                        // On a vertical axis the roles swap: the grid spans low to high in y at
                        // Canvas.Top, maxHeight tracks the lowest edge and maxWidth the widest
                        // label.
                        grid.Width = Math.Round(sizeElement.Width);
                        grid.Height = highPosition - lowPosition;

                        grid.SetValue(Canvas.TopProperty, lowPosition);
                        maxWidth = Math.Max(maxWidth, sizeElement.Width);
                        maxHeight = Math.Max(maxHeight, highPosition);
                    }
                }
            }

            // In this second pass every label is stretched to the largest thickness found, so
            // labels in a row line up even when their templates measure differently.
            foreach (UIElement element in localCanvas.Children)
            {
                Grid grid = element as Grid;
                if (grid != null)
                {
                    if (AxisMapping.IsHorizontal)
                    {
                        grid.Height = maxHeight;
                    }
                    else
                    {
                        grid.Width = maxWidth;
                    }
                }
            }

            // The canvas is given the labels' extent, because a Canvas does not size itself to its
            // children.
            localCanvas.Width = maxWidth;
            localCanvas.Height = maxHeight;
        }
        private void BuildVisualFromCoordinates(Coordinates coordinates)
        {
            BuildVisualFromCoordinates(coordinates, false);
        }
    }
}
