/*
 * Positions one data point's label, built from the annotation's template, on a small Canvas whose
 * Left/Top is the label's anchor, and draws a leader polyline for pie slices. Create must run
 * first: it stores the point and annotation, sets the DataContext the update methods read back,
 * loads and measures the label, and chooses the pie or XY placement. The measured Size, the chosen
 * alignments and the three-point Polyline are shared by every update step. When the label later
 * grows, fe_SizeChanged stores the new size once and UpdateAfterSizeIsKnown repositions the label,
 * reports its bounds to the series and clips the leader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Linq;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Charting;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Canvas holding the leader polyline as its first child and, after Create, a Border wrapping
    /// the label; the Canvas origin is the anchor point on the chart.
    /// </summary>
    class DataPointAnnotationCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// Created on first access through Line, so reading any line-related property adds it to
        /// Children.
        /// </summary>
        System.Windows.Shapes.Polyline line;
        DataPoint dataPoint;
        DataPointAnnotation annotation;
        /// <summary>
        /// After Create this is the Border wrapping the template content, not the content itself,
        /// so later positioning moves the Border.
        /// </summary>
        FrameworkElement fe;
        /// <summary>
        /// Alignments chosen once in Create; only UpdateXYAnnotation reads them.
        /// </summary>
        System.Windows.HorizontalAlignment ha;
        System.Windows.VerticalAlignment va;

        public DataPointAnnotationCanvas()
        {
            // Setting LineStroke here forces Line to be created, so the leader is always the first
            // child, beneath the label. Stroke is half-transparent white, whose channel sum of 765
            // makes OppositeColor give a black shadow.
            LineStroke = new SolidColorBrush(Color.FromArgb(0x80, 0xff, 0xff, 0xff));
            LineThickness = 1;
            // Stays zero until Create measures a label; a zero size makes UpdateXYAnnotation skip
            // the alignment offset.
            Size = new Size(0, 0);
        }

        /// <summary>
        /// A pie point is shown only if its share of the series sum lies above MinimumPercentage
        /// and at or below MaximumPercentage. Example: Y = 25 and sum = 200 give 12.5 %, shown for
        /// a 10–100 range but not for 12.5–100. A non-positive sum hides every pie label; other
        /// chart kinds always pass.
        /// </summary>
        private bool IsInRange()
        {
            if ( dataPoint == null )
                return false;

            if ( dataPoint.Chart is PieChart)
            {
                double sum = dataPoint.Series.Sum;
                if (sum <= 0)
                    return false;

                double percent = System.Convert.ToDouble(dataPoint.Y) / sum * 100;
                return annotation.MinimumPercentage < percent && percent <= annotation.MaximumPercentage;
            }

            return true;
        }

        #region LineStroke

        public System.Windows.Media.Brush LineStroke
        {
            set
            {
                // Recolors the shadow after the stroke changes so the halo keeps contrasting with
                // the new line color.
                Line.Stroke = value;
                (Line.Effect as System.Windows.Media.Effects.DropShadowEffect).Color = OppositeColor();
            }
        }

        public double LineThickness
        {
            set
            {
                Line.StrokeThickness = value;
            }
        }

        System.Windows.Shapes.Polyline Line
        {
            get
            {
                if ( line == null )
                {
                    line = new Polyline();
                    // Point 0 stays at the Canvas origin, the anchor; points 1 and 2 are the elbow
                    // and the end of the leader, set through RelativePoint1 and RelativePoint2.
                    line.Points.Add( new Point(0, 0) );
                    line.Points.Add( new Point(0, 0) );
                    line.Points.Add( new Point(0, 0) );
                    // ShadowDepth 0 with a small blur gives a halo around the line rather than an
                    // offset shadow.
                    line.Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 2, Color = OppositeColor(), ShadowDepth = 0 };
                    Children.Add( line );
                }
                return line;
            }
        }
        #endregion

        /// <summary>
        /// Black for non-solid strokes or when R+G+B exceeds 0x180 (384, about half of the 765
        /// maximum); otherwise white. Example: gray 0x80,0x80,0x80 sums to exactly 384, which is
        /// not greater, so it gets white.
        /// </summary>
        public System.Windows.Media.Color OppositeColor()
        {
            if ( Line == null)
                return System.Windows.Media.Colors.Black;

            SolidColorBrush scb = Line.Stroke as SolidColorBrush;
            if ( scb == null)
                return System.Windows.Media.Colors.Black;

            Color color = scb.Color;
            if ( color.R + color.G + color.B > 0x180)
                return System.Windows.Media.Colors.Black;
            else
                return System.Windows.Media.Colors.White;
        }

        /// <summary>
        /// Elbow of the leader, in coordinates relative to the Canvas origin.
        /// </summary>
        public System.Windows.Point RelativePoint1
        {
            get
            {
                return Line.Points[1];
            }
            set
            {
                Line.Points[1] = value;
            }
        }

        public System.Windows.Point RelativePoint2
        {
            get
            {
                return Line.Points[2];
            }
            set
            {
                Line.Points[2] = value;
            }
        }

        internal System.Windows.Point ActualRelativePoint1
        {
            get
            {
                return RelativePoint1;
            }
        }

        internal System.Windows.Point ActualRelativePoint2
        {
            get
            {
                return RelativePoint2;
            }
        }

        double Point1XOffset
        {
            get
            {
                return this.ActualRelativePoint1.X;
            }
        }

        double Point1YOffset
        {
            get
            {
                return this.ActualRelativePoint1.Y;
            }
        }

        double Point2XOffset
        {
            get
            {
                return this.ActualRelativePoint2.X;
            }
        }

        double Point2YOffset
        {
            get
            {
                return this.ActualRelativePoint2.Y;
            }
        }

        /// <summary>
        /// Label size used for centering and alignment; replaced by the rendered size when
        /// fe_SizeChanged sees the label grow.
        /// </summary>
        internal Size Size { get; set; }

        /// <summary>
        /// Builds the label once; the order matters because the update methods read the DataContext
        /// and Size set here.
        /// </summary>
        internal void Create(DataPoint dataPoint, DataPointAnnotation annotation)
        {
            this.dataPoint = dataPoint;
            this.annotation = annotation;

            // Out of range: nothing is added and the Canvas holds only the leader line.
            if ( !IsInRange() )
                return;

            // UpdatePieAnnotation and UpdateXYAnnotation get the data point back from this
            // context, so it must be set before they run.
            DataContext = new DataPointContext(dataPoint);

            DataTemplate dataTemplate = this.annotation.ActualTemplate(dataPoint);
            // Without a template no label is added and Size stays zero.
            if (dataTemplate == null)
                return;
            fe = dataTemplate.LoadContent() as FrameworkElement;
            fe.DataContext = new DataPointContext(dataPoint);

            // An alignment set explicitly on the annotation wins; otherwise the template root's
            // own alignment is used. This must be read before fe is swapped for the Border.
            this.ha = Utils.IsSet(DataPointAnnotation.HorizontalAlignmentProperty, annotation) ? annotation.HorizontalAlignment : fe.HorizontalAlignment;
            this.va = Utils.IsSet(DataPointAnnotation.VerticalAlignmentProperty, annotation) ? annotation.ActualVerticalAlignment(dataPoint) : fe.VerticalAlignment;

            Border border = new Border();
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            border.Child = fe;
            // The 1000×1000 bound caps the desired size the template can report.
            fe.Measure(new Size(1000, 1000));
            fe = border;

            Children.Add(fe);
            fe.Measure( new Size(1000, 1000) );
            // The Border's desired size becomes the working label size used for all placement.
            this.Size = fe.DesiredSize;

            if (dataPoint.Chart is PieChart)
                UpdatePieAnnotation();
            else
                UpdateXYAnnotation();

            // Hooked after the first placement, so only a later layout pass can correct the
            // measured size.
            fe.SizeChanged += new SizeChangedEventHandler(fe_SizeChanged);
        }

        private void fe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Accepts only a positive size larger in some dimension than before, then
            // unsubscribes, so this correction runs at most once. Example: 0×0 → 40×16 triggers
            // it.
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0 && (e.NewSize.Width > e.PreviousSize.Width || e.NewSize.Height > e.PreviousSize.Height))
            {
                Size = e.NewSize;
                fe.SizeChanged -= new SizeChangedEventHandler(fe_SizeChanged);
                UpdateAfterSizeIsKnown();
            }
        }
        
        /// <summary>
        /// Anchors the Canvas at the pie point's relative position and shapes the leader: point 1
        /// is the radial offset outward, point 2 runs horizontally away from the slice.
        /// </summary>
        internal void UpdatePieAnnotation()
        {
            if ( !IsInRange() )
                return;

            DataPointAnnotation annotation = this.annotation;
            DataPointContext context = this.DataContext as DataPointContext;
            if ( context == null )
                return;
            DataPoint dataPoint = context.DataPoint;
            if (dataPoint == null)
                return;

            Point centerPoint = dataPoint.Relative2Device( annotation.RelativeX, annotation.RelativeY, dataPoint.Series.Z0 );
            // Adding RelativeRadialOffset to RelativeX and subtracting the device positions gives
            // the leader's outward direction in pixels.
            Point outPoint = dataPoint.Relative2Device( annotation.RelativeX + annotation.RelativeRadialOffset, annotation.RelativeY, dataPoint.Series.Z0 );

            this.RelativePoint1 = new Point( outPoint.X - centerPoint.X, outPoint.Y - centerPoint.Y );

            // Example: HorizontalOffset 10 and label width 40 give 30; if point 1 is at X = -20,
            // the offset flips to -30 and point 2 lands at X = -50, so the run always points away
            // from the center.
            double horizontalOffset = annotation.HorizontalOffset + Size.Width / 2;

            if ( ActualRelativePoint1.X < 0 )
                horizontalOffset = -horizontalOffset;

            this.RelativePoint2 = new Point( ActualRelativePoint1.X + horizontalOffset, ActualRelativePoint1.Y);

            // top/left 

            this.SetValue( Canvas.LeftProperty, centerPoint.X );
            // The Canvas origin becomes the center point, so leader point 0 at (0,0) sits on it.
            this.SetValue( Canvas.TopProperty, centerPoint.Y );

            fe.HorizontalAlignment = HorizontalAlignment.Center;
            fe.VerticalAlignment = VerticalAlignment.Center; 
        }

        /// <summary>
        /// Places the Canvas at the point's anchor and offsets the label inside it according to the
        /// chosen alignments.
        /// </summary>
        internal void UpdateXYAnnotation()
        {
            DataPointAnnotation annotation = this.annotation;
            DataPointContext context = this.DataContext as DataPointContext;
            if ( context == null )
                return;
            DataPoint dataPoint = context.DataPoint;
            if (dataPoint == null)
                return;

            double width = Size.Width, height = Size.Height;
            if ( double.IsNaN( width ) || double.IsNaN( height ) || dataPoint == null )
                return;

            // For marker, area, area-2D and line kinds the annotation's RelativeY is ignored and 1
            // is used.
            bool yOffsetFlag = dataPoint.ActualChartKind == ChartKind.Marker || dataPoint.ActualChartKind == ChartKind.Area || dataPoint.ActualChartKind == ChartKind.Area2D || dataPoint.ActualChartKind == ChartKind.Line;
            double relativeY = yOffsetFlag ? 1 : annotation.RelativeY;

            Point location = dataPoint.Relative2Device( annotation.RelativeX, relativeY, dataPoint.Series.Z0 );
            this.SetValue( Canvas.LeftProperty, location.X );
            this.SetValue( Canvas.TopProperty, location.Y );

            // With no size yet the Canvas is placed but the label offset waits for
            // UpdateAfterSizeIsKnown.
            if ( width <= 0 || height <= 0 )
                return;

            // Example: a 40×16 label aligned Right and Center gets x = -40, y = -8, so its right
            // edge touches the anchor and it is vertically centered on it; Left/Top give 0.
            double x = width, y = height;
            switch ( this.ha )
            {
                case HorizontalAlignment.Right :
                    x = -width;
                    break;

                case HorizontalAlignment.Left :
                    x = 0;
                    break;

                case HorizontalAlignment.Center :
                default :
                    x = - width / 2;
                    break;
            }

            switch ( this.va )
            {
                case VerticalAlignment.Bottom :
                    y = -height;
                    break;

                case VerticalAlignment.Top :
                    y = 0;
                    break;

                case VerticalAlignment.Center :
                default :
                    y = - height / 2;
                    break;
            }

            this.fe.SetValue( Canvas.LeftProperty, x );
            this.fe.SetValue( Canvas.TopProperty, y );
        }

        /// <summary>
        /// Runs once the rendered size is known: XY charts just redo alignment; other charts
        /// recompute the leader end, center the label on it, report its bounds and clip the leader
        /// out of the label area.
        /// </summary>
        private void UpdateAfterSizeIsKnown()
        {
            this.Width = Size.Width;
            this.Height = Size.Height;
            
            if ( dataPoint.Chart is XYChart)
            {
                UpdateXYAnnotation();
                return;
            }

            if ( Children.Count > 0 && IsInRange() )
            {
                // Unlike UpdatePieAnnotation, a non-positive HorizontalOffset gives no horizontal
                // run, so point 2 equals point 1. Example: HorizontalOffset 10, width 40 gives 30.
                double horizontalOffset = (annotation.HorizontalOffset > 0 ? annotation.HorizontalOffset + Size.Width / 2 : 0);

                if ( Point1XOffset < 0 )
                    horizontalOffset = -horizontalOffset;

                RelativePoint2 = new Point( Point1XOffset + horizontalOffset, Point1YOffset );
                // Subtracting half the size centers the label on point 2.
                double outsideXOffset = Point2XOffset - Size.Width / 2;
                double outsideYOffset = Point2YOffset - Size.Height / 2;

                    fe.SetValue( Canvas.LeftProperty, outsideXOffset );                            
                    fe.SetValue( Canvas.TopProperty, outsideYOffset );                            

                    double parentXOffset = (double)GetValue( Canvas.LeftProperty );
                    double parentYOffset = (double)GetValue( Canvas.TopProperty );

                    // Label bounds in the parent's coordinates: the Canvas position plus the label
                    // offset, extended by Size.
                    dataPoint.Series.NotifyOnAnnotationTargetRange( parentXOffset + outsideXOffset, parentYOffset + outsideYOffset, parentXOffset + outsideXOffset + Size.Width, parentYOffset + outsideYOffset + Size.Height );

                    if ( line != null )
                    {
                        double point2XOffset = Point2XOffset - Size.Width / 2;
                        double point2YOffset = Point2YOffset - Size.Height / 2;

                        double right = point2XOffset + Size.Width;
                        double bottom = point2YOffset + Size.Height;
                        // Clip figure is an outer rectangle covering the origin and the label,
                        // then the label's own rectangle. Example: a 40×16 label centered at
                        // (50,-30) spans (30,-38)–(70,-22), and the outer box is (0,-38)–(70,0).
                        double minX = Math.Min(0, point2XOffset);
                        double maxX = Math.Max(0, right);
                        double minY = Math.Min(0, point2YOffset);
                        double maxY = Math.Max(0, bottom);

                        PathFigure pathFigure = new PathFigure();
                        pathFigure.StartPoint = new Point(minX, minY);
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(minX, maxY) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(maxX, maxY) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(maxX, minY) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(minX, minY) });

                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(point2XOffset, point2YOffset) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(right, point2YOffset) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(right, bottom) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(point2XOffset, bottom) });
                        pathFigure.Segments.Add(new System.Windows.Media.LineSegment { Point = new Point(point2XOffset, point2YOffset) });


                        // PathGeometry's default EvenOdd fill leaves the inner rectangle unfilled,
                        // so the leader is hidden wherever it passes under the label.
                        PathGeometry pathGeometry = new PathGeometry();
                        pathGeometry.Figures.Add(pathFigure);

                        this.line.Clip = pathGeometry;
                    }

                }
        }
    }
}
