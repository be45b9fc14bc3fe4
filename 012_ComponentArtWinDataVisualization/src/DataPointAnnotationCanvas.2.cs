/*
 * Places one data point's annotation content on a chart, joined to the point by a leader line of
 * three points. Create loads the annotation template into a Border, measures it once, and
 * positions it through the pie path or the XY path. The first SizeChanged that reports a larger,
 * non-empty size runs UpdateAfterSizeIsKnown once with the real size. For pie charts that pass
 * then re-centres the content on the line's elbow, reports its chart-space rectangle to the series
 * and clips the line.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointAnnotationCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// Leader line created lazily by Line: point 0 is the canvas origin at the anchor, point 1
        /// is the radial end, and point 2 is the horizontal elbow.
        /// </summary>
        private Polyline line;
        private DataPoint dataPoint;
        private DataPointAnnotation annotation;
        /// <summary>
        /// After Create this holds the Border wrapping the template content, not the template root
        /// itself.
        /// </summary>
        private FrameworkElement fe;
        /// <summary>
        /// Alignments chosen once in Create and used by UpdateXYAnnotation to offset the content
        /// from the anchor.
        /// </summary>
        private HorizontalAlignment ha;
        private VerticalAlignment va;

        public DataPointAnnotationCanvas()
        {
            // Setting LineStroke goes through Line, so the polyline is created and added to
            // Children here. The half-transparent white stroke gets a black shadow from
            // OppositeColor.
            LineStroke = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            LineThickness = 1;
            Size = new Size(0, 0);
        }

        private bool IsInRange()
        {
            if (dataPoint == null)
                return false;

            // Only pie charts filter by percentage; every other chart kind is always in range.
            if (!(dataPoint.Chart is PieChart))
                return true;

            double sum = dataPoint.Series.Sum;
            // A zero or negative series sum would make the percentage meaningless or divide by
            // zero, so such points get no annotation.
            if (sum <= 0)
                return false;
            
            double percentage = ((double)dataPoint.Y / sum) * 100;
            // The lower bound is exclusive and the upper bound inclusive: Y=25 with sum 200 gives
            // 12.5, which passes when the range is 10 to 100.
            return annotation.MinimumPercentage < percentage && percentage <= annotation.MaximumPercentage;
        }

        public Brush LineStroke
        {
            set 
            {
                // The shadow colour is recomputed after the stroke changes so it contrasts with
                // the new brush.
                Line.Stroke = value;
                (Line.Effect as DropShadowEffect).Color = OppositeColor();
            }
        }

        public double LineThickness 
        {
            set 
            {
                Line.StrokeThickness = value;
            }
        }

        private Polyline Line
        {
            get 
            {
                if (line == null)
                {
                    line = new Polyline();
                    
                    line.Points.Add(new Point(0, 0));
                    line.Points.Add(new Point(0, 0));
                    line.Points.Add(new Point(0, 0));
                    // OppositeColor runs while line is already assigned but has no stroke yet, so
                    // the first shadow is black.
                    line.Effect = new DropShadowEffect { BlurRadius = 2, Color = OppositeColor(), ShadowDepth = 0 };
                                        
                    this.Children.Add(line);
                }
                return line; 
            }
        }

        /// <summary>
        /// Non-solid brushes fall back to black. For solid brushes, channel sums above 384 (half of
        /// 765) count as light and get a black shadow; darker colours get white.
        /// </summary>
        public Color OppositeColor()
        {
            if (Line == null)
                return Colors.Black;

            SolidColorBrush brush = Line.Stroke as SolidColorBrush;
            if (brush == null)
                return Colors.Black;

            Color color = brush.Color;
            if (((int)color.R) + ((int)color.G) + ((int)color.B) > 384)
                return Colors.Black;
            else
                return Colors.White;
        }
 
        public Point RelativePoint1
        {
            get {return Line.Points[1]; }
            set { Line.Points[1] = value; }
        }

        public Point RelativePoint2
        {
            get { return Line.Points[2]; }
            set { Line.Points[2] = value; }
        }

        internal Point ActualRelativePoint1
        {
            get 
            {
                return RelativePoint1;
            }
        }

        internal Point ActualRelativePoint2
        {
            get
            {
                return RelativePoint2;
            }
        }

        private double Point1XOffset
        {
            get { return ActualRelativePoint1.X; }
        }

        private double Point1YOffset
        {
            get { return ActualRelativePoint1.Y; }
        }

        private double Point2XOffset
        {
            get { return ActualRelativePoint2.X; }
        }

        private double Point2YOffset
        {
            get { return ActualRelativePoint2.Y; }
        }

        /// <summary>
        /// Last known size of the annotation content, starting at 0x0. Create sets it from the
        /// measured size, and fe_SizeChanged replaces it with the first larger rendered size.
        /// </summary>
        internal Size Size { get; set; }

        /// <summary>
        /// Stops early, leaving the canvas empty, when the point is out of range or the annotation
        /// supplies no template. Otherwise it builds the content, positions it and waits for the
        /// rendered size.
        /// </summary>
        internal void Create(DataPoint dataPoint, DataPointAnnotation annotation)
        {
            this.dataPoint = dataPoint;
            this.annotation = annotation;

            if (!IsInRange())
                return;

            DataContext = new DataPointContext(dataPoint);
            DataTemplate dt = annotation.ActualTemplate(dataPoint);
            if (dt == null)
                return;

            
            fe = dt.LoadContent() as FrameworkElement;
            fe.DataContext = new DataPointContext(dataPoint);

            // An alignment set explicitly on the annotation wins. Otherwise the template root's
            // own alignment is used.
            ha = Utils.IsSet(DataPointAnnotation.HorizontalAlignmentProperty, annotation) ? annotation.HorizontalAlignment : fe.HorizontalAlignment;
            va = Utils.IsSet(DataPointAnnotation.VerticalAlignmentProperty, annotation) ? annotation.ActualVerticalAlignment(dataPoint) : fe.VerticalAlignment;

            Border border = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Child = fe
            };

            // The content is measured on its own before it is wrapped, and the Border is measured
            // again after joining the tree. Both measures use a 1000x1000 limit, and the Border's
            // desired size becomes Size.
            fe.Measure(new Size(1000, 1000));

            fe = border;

            Children.Add(fe);
            fe.Measure(new Size(1000, 1000));
            Size = fe.DesiredSize;

            if (dataPoint.Chart is PieChart)
                UpdatePieAnnotation();
            else
                UpdateXYAnnotation();

            // The handler is attached to the Border, because fe now refers to it.
            fe.SizeChanged += new SizeChangedEventHandler(fe_SizeChanged); 
        }

        private void fe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reacts only to a non-empty size that grew in width or height, so shrinking or
            // zero-size layout passes leave the placement unchanged.
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0 && (e.NewSize.Width > e.PreviousSize.Width || e.NewSize.Height > e.PreviousSize.Height))
            {
                Size = e.NewSize;

                // Delegates compare by target and method, so this removes the handler and the
                // final update runs once.
                fe.SizeChanged -= new SizeChangedEventHandler(fe_SizeChanged);

                UpdateAfterSizeIsKnown();
            }
        }
         
        /// <summary>
        /// Places the canvas at the point's anchor on the pie and sets the line's elbow so the
        /// content sits outward from it.
        /// </summary>
        internal void UpdatePieAnnotation()
        {
            if (!IsInRange())
                return;

            DataPointAnnotationCanvas canvas = this;
            DataPointAnnotation annotation = this.annotation;

            DataPointContext context = canvas.DataContext as DataPointContext;
            if (context == null)
                return;

            DataPoint dataPoint = context.DataPoint;
            if (dataPoint == null)
                return;

            ChartCategory chartCategory = dataPoint.ChartCategory;

            Point pt0 = dataPoint.Relative2Device(annotation.RelativeX, annotation.RelativeY, dataPoint.Series.Z0);
            Point pt1 = dataPoint.Relative2Device(annotation.RelativeX + annotation.RelativeRadialOffset, annotation.RelativeY, dataPoint.Series.Z0);

            // Point 1 is stored relative to the anchor, matching the canvas origin at pt0.
            RelativePoint1 = new Point(pt1.X - pt0.X, pt1.Y - pt0.Y);

            // The elbow is pushed outward by the horizontal offset plus half the content width.
            // With offset 10 and width 40 this gives 30, so a Point1.X of -20 yields a Point2.X of
            // -50.
            double offset = annotation.HorizontalOffset + Size.Width / 2;
            if (ActualRelativePoint1.X < 0)
                offset = -offset;

            RelativePoint2 = new Point(ActualRelativePoint1.X + offset, ActualRelativePoint1.Y);

            SetValue(Canvas.LeftProperty, pt0.X);
            SetValue(Canvas.TopProperty, pt0.Y);

            fe.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            fe.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        /// <summary>
        /// Places the canvas at the anchor, then shifts the content by its size according to ha and
        /// va.
        /// </summary>
        internal void UpdateXYAnnotation()
        {
            DataPointAnnotation annotation = this.annotation;

            DataPointContext context = this.DataContext as DataPointContext;
            if (context == null)
                return;

            DataPoint dataPoint = context.DataPoint;
            if (dataPoint == null)
                return;

            double width = Size.Width;
            double height = Size.Height;            
            if (double.IsNaN(width) || double.IsNaN(height) || dataPoint == null)
                return;

            ChartCategory chartCategory = dataPoint.ChartCategory;

            // For marker, area and line kinds the anchor always uses relative Y 1 and ignores the
            // annotation's RelativeY.
            bool follow = dataPoint.ActualChartKind == ChartKind.Marker || dataPoint.ActualChartKind == ChartKind.Area || dataPoint.ActualChartKind == ChartKind.Area2D || dataPoint.ActualChartKind == ChartKind.Line;
            double yy = follow ? 1 : annotation.RelativeY;

            Point pt = dataPoint.Relative2Device(annotation.RelativeX, yy, dataPoint.Series.Z0);
            
            SetValue(Canvas.LeftProperty, pt.X);
            SetValue(Canvas.TopProperty, pt.Y);

            // Without a positive size only the anchor is set, and the content keeps its earlier
            // offset.
            if (width <= 0 || height <= 0)
                return;

            double x0 = width;
            double y0 = height;
            
            // Right puts the content's right edge on the anchor, Left puts its left edge there,
            // and anything else centres it. For width 80 these give -80, 0 and -40; va works the
            // same way vertically.
            switch (ha)
            {
                case System.Windows.HorizontalAlignment.Right:
                    x0 = -width;
                    break;
                case System.Windows.HorizontalAlignment.Left:
                    x0 = 0;
                    break;
                default:
                    x0 = -width / 2;
                    break;
            }
            switch (va)
            {
                case System.Windows.VerticalAlignment.Bottom:
                    y0 = -height;
                    break;
                case System.Windows.VerticalAlignment.Top:
                    y0 = 0;
                    break;
                default:
                    y0 = -height / 2;
                    break;
            }
            
            fe.SetValue(Canvas.LeftProperty, x0);
            fe.SetValue(Canvas.TopProperty, y0);
        }

        /// <summary>
        /// Runs once the rendered size is known. Canvas Width and Height are set from Size first.
        /// </summary>
        private void UpdateAfterSizeIsKnown()
        {        
            Width = Size.Width;
            Height = Size.Height;

            // XY charts only need the alignment offsets recomputed with the new size.
            if (dataPoint.Chart is XYChart)
            {
                UpdateXYAnnotation();
                return;
            }

            if (Children.Count > 0 && IsInRange())
            {
                // Unlike UpdatePieAnnotation, half the width is added only when HorizontalOffset
                // is positive. Otherwise the elbow stays at point 1.
                double offset = annotation.HorizontalOffset > 0 ? annotation.HorizontalOffset + Size.Width / 2 : 0;
                if (Point1XOffset < 0)
                    offset = -offset;

                RelativePoint2 = new Point(Point1XOffset + offset, Point1YOffset);

                // Important: In the last calculation use the new size of the annotation 
                
                // Set annotation cavas position
                double xx = Point2XOffset - Size.Width / 2;
                // The content is centred on the elbow: a Point2 of (-50, 10) with a 40x20 size
                // puts its top-left at (-70, 0).
                double yy = Point2YOffset - Size.Height / 2;

                fe.SetValue(Canvas.LeftProperty, xx);
                fe.SetValue(Canvas.TopProperty, yy);

                // The canvas position from UpdatePieAnnotation plus the content offset gives the
                // content rectangle in chart coordinates for the series.
                double x = (double)GetValue(Canvas.LeftProperty);
                double y = (double)GetValue(Canvas.TopProperty);

                dataPoint.Series.NotifyOnAnnotationTargetRange(x + xx, y + yy, x + xx + Size.Width, y + yy + Size.Height);

                if (line != null)
                {
                    double left = Point2XOffset - Size.Width / 2;
                    double top = Point2YOffset - Size.Height / 2;
                    double right = left + Size.Width;
                    double bottom = top + Size.Height;

                    // The outer rectangle covers both the canvas origin and the content, so every
                    // part of the line lies inside it.
                    double minX = Math.Min(0, left);
                    double maxX = Math.Max(0, right);
                    double minY = Math.Min(0, top);
                    double maxY = Math.Max(0, bottom);

                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = new Point(minX, minY);
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(minX, maxY) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(maxX, maxY) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(maxX, minY) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(minX, minY) });

                    // The inner rectangle is the content area. PathGeometry fills with the
                    // even-odd rule by default, so this area is cut out of the clip and the line
                    // is hidden behind the content.
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(left, top) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(right, top) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(right, bottom) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(left, bottom) });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point(left, top) });

                    PathGeometry pathGeometry = new PathGeometry();
                    pathGeometry.Figures.Add(pathFigure);

                    line.Clip = pathGeometry;
                }
            }
        }
    }
}
