/*
 * Lets the user drag across the plot area of an XY chart to pick a horizontal band, and publishes
 * through Selection the data points whose X falls inside that band. A press on the coordinate
 * system starts a drag, hover events stretch it, and a release ends it. Before the rectangle
 * moves, each step widens the band to the full slots of the first and last X values under the
 * pointer. On release, every data point of one series is tested against the band, and the matching
 * input items go into a new collection; that collection has the chart's data-source type when
 * reflection can build and fill one. A small close button near the band's top right hides the band
 * and publishes an empty selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// This class provides a selector capability on an XRange chart. It draws a rectangle and notifies a chart object that
    /// a number of data points have been selected based on the rectangle area.
    /// </summary>
    /// <seealso>XRange Chart</seealso>
    public class XRangeDataPointSelector : MainChartAreaMember, IXYMainChartAreaMember, IDisposable
    {
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register(nameof(Selection), typeof(IEnumerable), typeof(XRangeDataPointSelector), new PropertyMetadata(OnSelectionChanged));
        public static readonly DependencyProperty SelectingRectangleTemplateProperty = DependencyProperty.Register(nameof(SelectingRectangleTemplate), typeof(DataTemplate), typeof(XRangeDataPointSelector), new PropertyMetadata(null, OnSelectingRectangleTemplateChanged));
        /// <summary>
        /// Holds the selection rectangle and the close button. The constructor adds it to Visual,
        /// and OnVisibleChanged adds it again whenever visibility turns back on.
        /// </summary>
        private Canvas canvas = new Canvas();
        private Button closeButton = null;
        /// <summary>
        /// True once the four chart mouse handlers are attached, so SetMouseTracking subscribes
        /// only once and Dispose unsubscribes only what was attached.
        /// </summary>
        private bool eventHandlersDefined = false;
        /// <summary>
        /// Type of the chart's data source, remembered from the last non-empty selection, so that
        /// closing the band later publishes an empty collection of that same type.
        /// </summary>
        private Type dataSourceType = null;

        private bool mouseDown = false;
        /// <summary>
        /// Data-space X values under the pointer at the press and at the latest hover or release;
        /// both must be non-null before the band can be drawn.
        /// </summary>
        private object mouseDownX = null;
        private Point mouseDownPosition;
        private object mouseUpX = null;
        private Point mouseUpPosition;
        private FrameworkElement tracker = null;
        /// <summary>
        /// Device-space left and right edges of the drawn band. They are kept after the drag so
        /// SelectInputItems can test data points against them.
        /// </summary>
        private double selectionRectangleX0;
        private double selectionRectangleX1;

        private Point mousePosition;

        public XRangeDataPointSelector()
        {
            Visual.Opacity = 1;
            
            Visual.UseLayoutRounding = true; 

            Visual.Children.Add(canvas);
            // Presses and moves pass through the overlay to the chart, which raises the
            // coordinate-system events handled below.
            canvas.IsHitTestVisible = false;
        }

        public void Dispose()
        {
            // Unsubscribes only when the handlers were attached and a chart is still present.
            if (eventHandlersDefined && Chart != null)
            {
                this.Chart.MouseLeftButtonDownOnCoordinateSystem -= Chart_MouseLeftButtonDownOnCoordinateSystem;
                this.Chart.MouseLeftButtonUpOnCoordinateSystem -= Chart_MouseLeftButtonUpOnCoordinateSystem;
                this.Chart.MouseHoverOverCoordinateSystem -= Chart_MouseHoverOverCoordinateSystem;
                this.Chart.MouseLeave -= Chart_MouseLeave;
                this.eventHandlersDefined = false;
            }
            if (Visual != null)
            {
                Utils.Detach(Visual);
            }
        }

        public override void CreateVisual(object context)
        {
            if (!Visible)
                return;

            // The first call stores the context and subscribes to the chart; later calls redraw
            // the band so it follows changes in the axis mapping.
            if (Context == null)
                SetMouseTracking(context);
            else
                HandleTracking();
        }

        public IEnumerable Selection
        {
            get { return (IEnumerable)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        private static void OnSelectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangeDataPointSelector XRangeDataPointSelector = (XRangeDataPointSelector)o; // Required
        }

        public DataTemplate SelectingRectangleTemplate
        {
            get { return (DataTemplate)GetValue(SelectingRectangleTemplateProperty); }
            set { SetValue(SelectingRectangleTemplateProperty, value); }
        }

        private static void OnSelectingRectangleTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            XRangeDataPointSelector XRangeDataPointSelector = (XRangeDataPointSelector)o; // Required
        }

        public string SeriesId
        {
            get;
            set;
        }
     
        public override void OnVisibleChanged(bool visible)
        {
            // Removing the canvas hides the band and button without discarding them, so they come
            // back as they were when shown again.
            Visual.Children.Clear();
            if (visible)
                Visual.Children.Add(canvas);
        }

        private void SetMouseTracking(object context)
        {
            this.Context = context as IMainChartAreaMemberContext;

            // Guards against subscribing the same handlers twice.
            if (!eventHandlersDefined)
            {
                this.Chart.MouseLeftButtonDownOnCoordinateSystem += Chart_MouseLeftButtonDownOnCoordinateSystem;
                this.Chart.MouseLeftButtonUpOnCoordinateSystem += Chart_MouseLeftButtonUpOnCoordinateSystem;
                this.Chart.MouseHoverOverCoordinateSystem += Chart_MouseHoverOverCoordinateSystem;
                this.Chart.MouseLeave += Chart_MouseLeave;
                this.eventHandlersDefined = true;
            }
        }

        private void Chart_MouseHoverOverCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible)
                return;

            mousePosition = e.MousePosition;

            // With the button up, hovering only records the position. If the press landed where no
            // X coordinate was reported, the first later coordinate becomes the start of the band.
            if (mouseDown)
            {
                if (e.XCoordinate != null)
                {
                    if (mouseDownX == null)
                        mouseDownX = e.XCoordinate;

                    mouseUpX = e.XCoordinate;
                }
                HandleTracking();
            }
        }

        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Visible)
                return;

            // Ends the drag without publishing a selection; the band keeps its last drawn extent.
            mouseDown = false;
        }

        private void Chart_MouseLeftButtonDownOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible)
                return;

            double x0, y0;
            
            x0 = e.MousePosition.X;
            y0 = e.MousePosition.Y;
            // A press on the close button closes the band instead of starting a new one. This
            // needs an existing band, a pointer within the top 16 pixels, and an X strictly
            // between the button's left edge and 16 pixels to its right.
            if (tracker != null && 
                y0 < 16 && 
                (double)closeButton.GetValue(Canvas.LeftProperty) < x0 && x0 <  (double)closeButton.GetValue(Canvas.LeftProperty) + 16)
                {
                CloseTracker();
                return;
            }

            // Restores the overlay that CloseTracker hid.
            Visual.Opacity = 1;

            mouseDown = true;
            mousePosition = e.MousePosition;
            mouseDownPosition = mousePosition;
            mouseUpPosition = mousePosition;
            mouseDownX = e.XCoordinate;
            mouseUpX = e.XCoordinate;

            HandleTracking();
            // The button stays hidden while dragging and is shown again on release.
            if (closeButton != null)
                closeButton.Opacity = 0;  // Hide button
        }


        private void Chart_MouseLeftButtonUpOnCoordinateSystem(object sender, CoordinateSystemPointEventArgs e)
        {
            if (!Visible)
                return;

            // Zero opacity means the press closed the band, so this release must not publish a
            // selection from the old band.
            if (Visual.Opacity == 0)
                return; // Button / close tracker was pressed

            if (closeButton != null)
                closeButton.Opacity = 1;

            mouseDown = false;
            mousePosition = e.MousePosition;
            mouseUpPosition = mousePosition;
            if (e.XCoordinate != null)
                mouseUpX = e.XCoordinate;
            EndTracking();
        }

        private void StartTracking()
        {
        }

        private void HandleTracking()
        {
            // AdjustToDataPointEnds replaces the X of both positions with the outer slot edges, so
            // the band always covers whole data points. It returns false until both data X values
            // are known, and then nothing is redrawn.
            if (AdjustToDataPointEnds())
            {
                // For example, snapped edges at 100 and 140 give a band from 99 to 141, 42 pixels
                // wide, with the close button's left edge at 124.
                selectionRectangleX0 = Math.Min(mousePosition.X, mouseDownPosition.X) - 1;
                selectionRectangleX1 = Math.Max(mousePosition.X, mouseDownPosition.X) + 1;
                // Tracker must be read before closeButton is used: the first read creates both the
                // rectangle and the close button, so closeButton is not null two lines later.
                this.Tracker.SetValue(Canvas.LeftProperty, selectionRectangleX0);
                this.Tracker.Width = selectionRectangleX1 - selectionRectangleX0;
                closeButton.SetValue(Canvas.LeftProperty, mousePosition.X - 16);
            }
        }

        private void CloseTracker()
        {
            // Zero opacity both hides the band and tells the next release to skip publishing.
            Visual.Opacity = 0;
            SelectInputItems(true);
        }

        private void EndTracking()
        {
            SelectInputItems(false);
        }

        private bool AdjustToDataPointEnds()
        {
            // The two data values are ordered by device position, not by value, so the left edge
            // comes from whichever one is drawn further left.
            if (mouseDownX != null && mouseUpX != null)
            {
                AxisCoordinatesMapping mapping = CoordinatesMapping.XAxisMapping;

                double d0 = mapping.Data2Device(mouseDownX);
                double d1 = mapping.Data2Device(mouseUpX);
                object x0;
                object x1;
                if (d0 < d1)
                {
                    x0 = mouseDownX;
                    x1 = mouseUpX;
                }
                else
                {
                    x1 = mouseDownX;
                    x0 = mouseUpX;
                }

                // A data value's slot runs from LogicalMin to LogicalMax. Mapping both ends and
                // taking the outer one for each side gives the band's device edges whatever the
                // axis direction.
                double deviceLeft = Math.Min(mapping.Logical2Device(mapping.Dimension.LogicalMin(x0)), mapping.Logical2Device(mapping.Dimension.LogicalMax(x0)));
                double deviceRight = Math.Max(mapping.Logical2Device(mapping.Dimension.LogicalMin(x1)), mapping.Logical2Device(mapping.Dimension.LogicalMax(x1)));

                // Only X changes; the Y parts of the stored positions stay as they were.
                this.mouseDownPosition = new Point(deviceLeft, mouseDownPosition.Y);
                this.mousePosition = new Point(deviceRight, mousePosition.Y);
                return true;
            }
            return false;
        }

        private void SelectInputItems(bool createEmptySet)
        {
            
            Series series = GetSeries();
            
            ObjectCollection inputDataPoints = new ObjectCollection();

            // Closing publishes an empty collection: a new instance of the data-source type if one
            // was learned earlier, otherwise an empty ObjectCollection.
            if (createEmptySet)
            {
                if (dataSourceType == null)
                    Selection = inputDataPoints;
                else
                    Selection = dataSourceType.GetConstructor(Type.EmptyTypes).Invoke(null) as IEnumerable;
                return;
            }

            if (series != null)
            {
                double x;

                foreach (DataPoint dataPoint in series.DataPoints)
                {
                    // Each point's X is mapped to device space with the 0.5 argument and kept when
                    // it lies within the band, edges included.
                    x = this.CoordinatesMapping.XAxisMapping.Data2Device(dataPoint.X, 0.5);

                    if (selectionRectangleX0 <= x && x <= selectionRectangleX1)
                        inputDataPoints.Add(dataPoint.InputData);
                }
            }

            // When the data source is an enumerable type with a parameterless constructor, the
            // selection is built as a new instance of that same type.
            if (Chart.DataSource is IEnumerable && Chart.DataSource.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                dataSourceType = Chart.DataSource.GetType();
                object selection = dataSourceType.GetConstructor(Type.EmptyTypes).Invoke(null);
                // The Add overload is looked up only for the runtime type of the first item. With
                // no items, or no matching Add, the new instance is published empty.
                MethodInfo addMethod = inputDataPoints.Count > 0 ? dataSourceType.GetMethod("Add", new Type[] { inputDataPoints[0].GetType() }) : null;
                if (addMethod != null)
                {
                    foreach (object item in inputDataPoints)
                        addMethod.Invoke(selection, new object[] { item });
                }
                Selection = selection as IEnumerable;
            }
            else
            {
                Selection = inputDataPoints;
            }
        }

        private Series GetSeries()
        {
            // Without a SeriesId, this follows the first sub-series down through nested
            // composites. An empty composite, or a leaf that is not a Series, yields null, and
            // then nothing is selected.
            if (string.IsNullOrEmpty(SeriesId))
            {
                SeriesBase seriesBase = Chart.RootSeries;
                while (seriesBase is CompositeSeries)
                {
                    CompositeSeries compositeSeries = (seriesBase as CompositeSeries);
                    if (compositeSeries.SubSeries.Count == 0)
                        return null;
                    seriesBase = compositeSeries.SubSeries[0];
                }
                return seriesBase as Series;
            }
            else
                return Chart.RootSeries.GetSeries(SeriesId) as Series;
        }

        private FrameworkElement Tracker 
        {
            get
            {
                if (tracker == null)
                {
                    // Created once, from the user template if one is set, otherwise from the
                    // chart's default rectangle. Its height is fixed to the plot-area height at
                    // that moment, and it sits at the top of the canvas.
                    if (SelectingRectangleTemplate != null)
                    {
                        tracker = SelectingRectangleTemplate.LoadContent() as FrameworkElement;
                    }
                    else
                    {
                        tracker = ((DataTemplate)(Chart.DefaultDataTemplates["XRangeSelectorRectangle"])).LoadContent() as FrameworkElement;
                    }
             
                    canvas.Children.Add(tracker);
                    tracker.Height = CoordinatesMapping.Height;
                    tracker.SetValue(Canvas.TopProperty, .0);
                    canvas.Height = tracker.Height;
                    // Added after the rectangle, so the button is drawn above it.
                    AddCrossButton();
                }
             
              return tracker;
            }
        }

        private void AddCrossButton()
        {
            closeButton = ((DataTemplate)(Chart.DefaultDataTemplates["XRangeSelectorButton"])).LoadContent() as Button;
            // Stays hidden until the first release sets its opacity to 1.
            closeButton.Opacity = 0; // Hide button initially
            closeButton.HorizontalAlignment = HorizontalAlignment.Right;
            closeButton.VerticalAlignment = VerticalAlignment.Top;
            closeButton.Margin = new Thickness(3);

            canvas.Children.Add(closeButton);
        }
    }

    /// <summary>
    /// Plain object collection used as the selection when no data-source type can be built.
    /// </summary>
    public class ObjectCollection : Collection<object>
    {
    }
}
