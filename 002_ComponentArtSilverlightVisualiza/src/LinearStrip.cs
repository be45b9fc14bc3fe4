/*
 * Renders a range's colour strip on a linear gauge by clipping gauge-sized rectangles to a
 * four-sided band along the scale. Each draw runs only once the template is applied, and another
 * draw follows every arrange pass. A draw first resizes LayoutRoot's children: one rectangle for a
 * gradient, or one per colour stop for a solid strip. The gradient path fills its rectangle with a
 * brush laid between the range's end points. The solid path gives each rectangle one stop's colour
 * and clips it to that stop's slice of the range. Band thickness runs linearly from StripStartSize
 * to StripEndSize, and StripPosition and StripOffset shift the band across the line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// Provides the control for linear strips that can render either as a solid fill or a gradient fill.
    /// </summary>
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public partial class LinearStrip : Container
    {
        /// <summary>
        /// This context supplies the range, scale and gauge, which are read anew on every draw.
        /// </summary>
        private RangeContext rangeContext;

        private bool templateApplied;

        internal LinearStrip(RangeContext rangeContext)
        {
            this.rangeContext = rangeContext;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.templateApplied = true;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);
            // The rectangles are sized from the gauge's control size, so each arrange redraws them
            // with current dimensions.
            this.Draw();

            return finalSize;
        }

        internal void Draw()
        {
            if (!this.templateApplied)
                return;

            // The children are adjusted first because both draw paths index LayoutRoot.Children
            // and expect the count they need.
            CreateStripItems();

            if (rangeContext.Range.StripTransition == ColorStopTransition.Gradient)
                DrawGradientStrip();
            else
                DrawSolidStrip();
        }


        /// <summary>
        /// Draws the strip to render as a gradient transition.
        /// </summary>
        private void DrawGradientStrip()
        {
            int count = LayoutRoot.Children.Count;
            LinearRange range = rangeContext.Range as LinearRange;
            ColorStopCollection stops = range.StripColors;
            // Visibility is applied before the early return, so a collapsed strip is hidden even
            // though no geometry is built.
            LayoutRoot.Visibility = range.StripVisibility;

            //Do not initialize if not visible.
            if (LayoutRoot.Visibility == Visibility.Collapsed || count == 0 || stops.Count == 0)
                return;

            //Get values of the objects required to draw the brush.
            LinearScale scale = rangeContext.Scale as LinearScale;
            Point startPoint = scale.CalculatePoint(range.MinValue);
            Point endPoint = scale.CalculatePoint(range.MaxValue);

            double length = range.CalculatedSize; // Length along the scale primary axis

            double width_start = range.StripStartSize;
            double width_end = range.StripEndSize;
            double offset = range.StripOffset;

            if (range.StripMappingMode == RangeMappingMode.RelativeToRangeSize)
            {
                // In relative mode, sizes are fractions of the range length. Example:
                // StripStartSize 0.1 on a 300-pixel range gives 30 pixels.
                width_start = width_start * length;
                width_end = width_end * length;
                offset = offset * length;
            }

            double offset_start;
            double offset_end;

            // Outside places the band entirely on the negative side of the line, Middle centres it
            // (width 30 spans -15 to +15), and Inside starts it on the line. StripOffset then
            // shifts all three.
            if (range.StripPosition == RangePosition.Outside)
            {
                offset_start = -1 * width_start;
                offset_end = -1 * width_end;
            }
            else if (range.StripPosition == RangePosition.Middle)
            {
                offset_start = -.5 * width_start;
                offset_end = -.5 * width_end;
            }
            else
            {
                // Inside or anything unknown
                offset_start = 0;
                offset_end = 0;
            }

            offset_start += offset;
            offset_end += offset;

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.GradientStops = stops.ToGradientStopCollection();

            Rectangle rect = LayoutRoot.Children[0] as Rectangle;
            rect.Fill = brush;
            // The rectangle covers the whole gauge area and the clip reveals only the band, so
            // brush coordinates are fractions of the gauge size.
            rect.Width = rangeContext.Gauge.ControlWidth;
            rect.Height = rangeContext.Gauge.ControlHeight;

            //Brushes are from 0 to 1 in relative value, so scale point values to that range.
            PathFigure figure = new PathFigure();
            PathSegmentCollection segments = figure.Segments;
            if (scale.Orientation == Orientation.Vertical)
            {
                // Vertical scales lay values along X, so the gradient runs horizontally. Example:
                // start X 40 on a 400-wide rectangle gives 0.1.
                brush.StartPoint = new Point(startPoint.X / rect.Width, 0);
                brush.EndPoint = new Point(endPoint.X / rect.Width, 0);

                //Square med the points respectively to prevent gaps between the strip segments.

                segments.Add(new LineSegment()
                {
                    Point = new Point((int)startPoint.X, startPoint.Y + offset_start)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point((int)startPoint.X, startPoint.Y + offset_start + width_start)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point((int)endPoint.X, endPoint.Y + offset_end + width_end)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point((int)endPoint.X, endPoint.Y + offset_end)
                });
            }
            else
            {
                brush.StartPoint = new Point(0, startPoint.Y / rect.Height);
                brush.EndPoint = new Point(0, endPoint.Y / rect.Height);

                //Square med the points respectively to prevent gaps between the strip segments.

                segments.Add(new LineSegment()
                {
                    Point = new Point(startPoint.X + offset_start, (int)startPoint.Y)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point(startPoint.X + offset_start + width_start, (int)startPoint.Y)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point(endPoint.X + offset_end + width_end, (int)endPoint.Y)
                });
                segments.Add(new LineSegment()
                {
                    Point = new Point(endPoint.X + offset_end, (int)endPoint.Y)
                });
            }
            // Starting at the fourth point makes the four segments run through the start edge and
            // the end edge and back to the first point, so the quad is closed.
            figure.StartPoint = (figure.Segments[3] as LineSegment).Point;
            PathGeometry geom = new PathGeometry();
            geom.Figures.Add(figure);
            rect.Clip = geom;
        }


        /// <summary>
        /// Draws the strip as a solid, groupd of independent segments.
        /// </summary>
        private void DrawSolidStrip()
        {
            // The loop reads one sorted stop per rectangle. This relies on CreateStripItems having
            // made exactly one rectangle per colour stop.
            int count = LayoutRoot.Children.Count;
            LinearRange range = rangeContext.Range as LinearRange;
            ColorStopCollection stops = range.StripColors;
            LayoutRoot.Visibility = range.StripVisibility;

            //Do not initialize if not visible.
            if (LayoutRoot.Visibility == Visibility.Collapsed || count == 0 || stops.Count == 0)
                return;

            double length = range.CalculatedSize; // Length along the scale primary axi
            LinearScale scale = rangeContext.Scale as LinearScale;

            ColorStop[] sortedStops = stops.ToSortedArray();
            Point startPoint = scale.CalculatePoint(range.MinValue);
            Point endPoint = scale.CalculatePoint(range.MaxValue);
            // The span between the range's end points is used to measure how far each segment lies
            // along whichever axis the range moves on.
            Point boundarySpan = new Point()
            {
                X = endPoint.X - startPoint.X,
                Y = endPoint.Y - startPoint.Y
            };

            //Render each strip segment individually.
            for (int i = 0; i < count; i++)
            {
                ColorStop stop = sortedStops[i];
                // The first segment starts at 0 and the last ends at 1, whatever the stop offsets,
                // so the strip always covers the whole range. Example: stops at 0.2, 0.5 and 0.9
                // give slices [0,0.5], [0.5,0.9] and [0.9,1].
                double offsetStart = i == 0 ? 0 : stop.Offset;
                double offsetEnd = i == count - 1 ? 1 : sortedStops[i + 1].Offset;

                //Only need to calculate points based on multiples of offset values.
                double range_value = range.MaxValue - range.MinValue;
                // Example: a range of 0 to 100 with a slice offset of 0.5 gives the value 50.
                double startOffsetValue = range.MinValue + range_value * offsetStart;
                double endOffsetValue = range.MinValue + range_value * offsetEnd;

                //Parameters for the segment.
                Point segStartPoint = scale.CalculatePoint(startOffsetValue);
                Point segEndPoint = scale.CalculatePoint(endOffsetValue);

                //Grab the strip width of the segment.
                double offset = range.StripOffset;

                double progressStart;
                double progressEnd;
                // Progress is measured along X when the range spans X, and along Y otherwise,
                // because a linear scale moves on only one axis.
                if (boundarySpan.X != 0)
                {
                    progressStart = (segStartPoint.X - startPoint.X) / boundarySpan.X;
                    progressEnd = (segEndPoint.X - startPoint.X) / boundarySpan.X;
                }
                else
                {
                    progressStart = (segStartPoint.Y - startPoint.Y) / boundarySpan.Y;
                    progressEnd = (segEndPoint.Y - startPoint.Y) / boundarySpan.Y;
                }

                // Thickness is interpolated by progress, so adjacent segments share the same
                // thickness at their common edge. Example: sizes 10 and 30 at progress 0.5 give
                // 20.
                double width_start = range.StripStartSize + progressStart * (range.StripEndSize - range.StripStartSize);
                double width_end = range.StripStartSize + progressEnd * (range.StripEndSize - range.StripStartSize);

                if (range.StripMappingMode == RangeMappingMode.RelativeToRangeSize)
                {
                    width_start = width_start * length;
                    width_end = width_end * length;
                    offset = offset * length;
                }

                double offset_start;
                double offset_end;

                if (range.StripPosition == RangePosition.Outside)
                {
                    offset_start = -1 * width_start;
                    offset_end = -1 * width_end;
                }
                else if (range.StripPosition == RangePosition.Middle)
                {
                    offset_start = -.5 * width_start;
                    offset_end = -.5 * width_end;
                }
                else
                {
                    // Inside or anything unknown
                    offset_start = 0;
                    offset_end = 0;
                }

                offset_start += offset;
                offset_end += offset;

                //Fill in the shape using a solid color.
                Rectangle rect = LayoutRoot.Children[i] as Rectangle;
                // Each rectangle gets its own brush in its stop's colour.
                rect.Fill = new SolidColorBrush(stop.Color);
                rect.Width = rangeContext.Gauge.ControlWidth;
                rect.Height = rangeContext.Gauge.ControlHeight;

                //Set the offsets.
                PathFigure figure = new PathFigure();
                PathSegmentCollection segments = figure.Segments;
                if (scale.Orientation == Orientation.Vertical)
                {

                    //Square med the points respectively to prevent rendering artifacts between adjacent strip segments.
                    segments.Add(new LineSegment()
                    {
                        Point = new Point((int)segStartPoint.X, segStartPoint.Y + offset_start)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point((int)segStartPoint.X, segStartPoint.Y + offset_start + width_start)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point((int)segEndPoint.X, segEndPoint.Y + offset_end + width_end)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point((int)segEndPoint.X, segEndPoint.Y + offset_end)
                    });
                }
                else
                {

                    segments.Add(new LineSegment()
                    {
                        Point = new Point(segStartPoint.X + offset_start, (int)segStartPoint.Y)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point(segStartPoint.X + offset_start + width_start, (int)segStartPoint.Y)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point(segEndPoint.X + offset_end + width_end, (int)segEndPoint.Y)
                    });
                    segments.Add(new LineSegment()
                    {
                        Point = new Point(segEndPoint.X + offset_end, (int)segEndPoint.Y)
                    });
                }
                //Set original start point.
                figure.StartPoint = (figure.Segments[3] as LineSegment).Point;
                PathGeometry geom = new PathGeometry();
                geom.Figures.Add(figure);
                rect.Clip = geom;
            }
        }


        /// <summary>
        /// Creates the shapes and items that render the strip range, uses a rectangle per range.
        /// </summary>
        private void CreateStripItems()
        {
            // A hidden strip keeps a count of 0, so all its rectangles are removed.
            int count = 0; // The number of elements to create

            LinearRange range = rangeContext.Range as LinearRange;
            LinearScale scale = rangeContext.Scale as LinearScale;

            //If we should show it, we know how many shapes to add to the layout.
            if (range.StripVisibility == Visibility.Visible)
            {
                if (range.StripTransition == ColorStopTransition.Gradient)
                    count = 1;
                else
                    count = range.StripColors.Count;
            }

            UIElementCollection children = LayoutRoot.Children;

            //Remove anything that is out of count.
            while (children.Count > count)
                    children.RemoveAt(0);

            //Add anything that would be required within the panel to fulfill the count.
            while (children.Count < count)
                children.Add( new Rectangle(){ UseLayoutRounding = false } );
        }
    }
}
