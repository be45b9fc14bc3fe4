/*
 * Draws the border of the chart's plot region as one member of the main chart area. BuildVisual
 * reads the shared CoordinatesMapping and draws in one of two ways. In 2D it draws straight lines
 * along the edges of the mapping's width and height, or only the bottom edge when BaseLineOnly is
 * set. In 3D it draws a rectangle, a base line or a templated element at the back depth, plus a
 * polygon for the floor plane. The shapes are collected in one private canvas, which replaces
 * whatever the inherited Visual held. Stroke brushes fall back to the chart palette when they are
 * not set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
namespace ComponentArt.Win.DataVisualization.Charting
{
    public class CoordinateSystemFrame : MainChartAreaMember, IXYMainChartAreaMember
    {
        /// <summary>
        /// Holds every shape this frame draws. The same canvas is reused on each build: it is
        /// cleared, refilled, then made the only child of Visual.
        /// </summary>
        private Canvas localVisual;

		public CoordinateSystemFrame()
		{
            localVisual = new Canvas();
		}

        #region BaseLineOnly
        public bool BaseLineOnly
        {
            get { return (bool)GetValue(BaseLineOnlyProperty); }
            set { SetValue(BaseLineOnlyProperty, value); }
        }


        /// <summary>
        /// The default of true means that, unless the property is changed, only the bottom base
        /// line is drawn and not a full frame.
        /// </summary>
        public static readonly DependencyProperty BaseLineOnlyProperty =
            DependencyProperty.Register("BaseLineOnly", typeof(bool),
            typeof(CoordinateSystemFrame), new PropertyMetadata(true, OnBaseLineOnlyChanged));

        private static void OnBaseLineOnlyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion BaseLineOnly

        #region Fill
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }


        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush),
            typeof(CoordinateSystemFrame), new PropertyMetadata(null, OnFillChanged));

        private static void OnFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion Fill

        #region Stroke
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }


        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush),
            typeof(CoordinateSystemFrame), new PropertyMetadata(null, OnStrokeChanged));

        private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion Stroke

        #region StrokeThickness
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }


        /// <summary>
        /// The default thickness is 2 device units. In 2D it also sets how far each line is inset
        /// from the edge (half of it, per side).
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double),
            typeof(CoordinateSystemFrame), new PropertyMetadata(2.0, OnStrokeThicknessChanged));

        /// <summary>
        /// Only thickness and template changes trigger a redraw right away. The brushes and
        /// BaseLineOnly are read inside BuildVisual, so their new values appear at the next build.
        /// </summary>
        private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
            thisObj.BuildVisual();
        }
        #endregion StrokeThickness

        #region DepthPlaneFill
        public Brush DepthPlaneFill
        {
            get { return (Brush)GetValue(DepthPlaneFillProperty); }
            set { SetValue(DepthPlaneFillProperty, value); }
        }


        public static readonly DependencyProperty DepthPlaneFillProperty =
            DependencyProperty.Register("DepthPlaneFill", typeof(Brush),
            typeof(CoordinateSystemFrame), new PropertyMetadata(null, OnDepthPlaneFillChanged));

        private static void OnDepthPlaneFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion DepthPlaneFill

        #region DepthPlaneStroke
        public Brush DepthPlaneStroke
        {
            get { return (Brush)GetValue(DepthPlaneStrokeProperty); }
            set { SetValue(DepthPlaneStrokeProperty, value); }
        }


        public static readonly DependencyProperty DepthPlaneStrokeProperty =
            DependencyProperty.Register("DepthPlaneStroke", typeof(Brush),
            typeof(CoordinateSystemFrame), new PropertyMetadata(null, OnDepthPlaneStrokeChanged));

        private static void OnDepthPlaneStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion DepthPlaneStroke

        #region DepthPlaneStrokeThicness
        public double DepthPlaneStrokeThicness
        {
            get { return (double)GetValue(DepthPlaneStrokeThicnessProperty); }
            set { SetValue(DepthPlaneStrokeThicnessProperty, value); }
        }


        /// <summary>
        /// The default is 1. This is the outline thickness of the 3D floor polygon only, not of the
        /// main frame.
        /// </summary>
        public static readonly DependencyProperty DepthPlaneStrokeThicnessProperty =
            DependencyProperty.Register("DepthPlaneStrokeThicness", typeof(double),
            typeof(CoordinateSystemFrame), new PropertyMetadata(1.0, OnDepthPlaneStrokeThicnessChanged));

        private static void OnDepthPlaneStrokeThicnessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
        }
        #endregion DepthPlaneStrokeThicness

        #region Template
        /// <summary>
        /// In 3D, a set template takes precedence over both the line and the rectangle. Its loaded
        /// content is added as is, with no size or Canvas position applied here.
        /// </summary>
        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }


        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(DataTemplate),
            typeof(CoordinateSystemFrame), new PropertyMetadata(null, OnTemplateChanged));

        private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CoordinateSystemFrame thisObj = (CoordinateSystemFrame)o;
            thisObj.UpdateVisual();
        }
        #endregion Template

        private Brush ActualFill
        {
            get
            {
                return Fill;
            }
        }
        /// <summary>
        /// Uses Stroke when Utils.IsSet reports that it has been set. Otherwise it uses the
        /// palette's CoordinatePlaneFrameBrush, so a frame drawn without an explicit brush still
        /// shows.
        /// </summary>
        private Brush ActualStroke
        {
            get
            {
                if (Utils.IsSet(CoordinateSystemFrame.StrokeProperty, this))
                    return Stroke;
                else
                    return Context.Chart.ChartPalette.CoordinatePlaneFrameBrush;
            }
        }
        /// <summary>
        /// There is no palette fallback here. When DepthPlaneFill is null, the floor polygon is
        /// drawn as an outline only.
        /// </summary>
        private Brush ActualDepthPlaneFill
        {
            get
            {
                return DepthPlaneFill;
            }
        }
        private Brush ActualDepthPlaneStroke
        {
            get
            {
                if (Utils.IsSet(CoordinateSystemFrame.DepthPlaneStrokeProperty, this))
                    return DepthPlaneStroke;
                else
                    return Context.Chart.ChartPalette.CoordinatePlaneFrameBrush;
            }
        }

        /// <summary>
        /// Returns without drawing until a mapping with an X axis mapping exists. It then picks 2D
        /// line drawing or the 3D projected frame from CoordinatesMapping.Is3D.
        /// </summary>
        internal override void BuildVisual()
        {
            if (CoordinatesMapping == null || CoordinatesMapping.XAxisMapping == null)
                return;

            if (!CoordinatesMapping.Is3D)
            {
                // A BaseLineOnly frame has thickness only on its bottom side. The three zero sides
                // are skipped by the > 0 checks below.
                Thickness frameThickness = BaseLineOnly? new Thickness(0, 0, 0, StrokeThickness)
                                            : new Thickness(StrokeThickness, StrokeThickness, StrokeThickness, StrokeThickness);
                // Each line is centred half its thickness inside the edge so the whole stroke
                // stays within the mapping's area. For example, with Width 200, Height 100 and
                // thickness 2, the vertical lines sit at X 1 and 199 and the horizontal lines at Y
                // 1 and 99.
                double xMinStroke = 0.5 * frameThickness.Left;
                double xMaxStroke = (double)CoordinatesMapping.Width - 0.5 * frameThickness.Right;
                double yMinStroke = 0.5 * frameThickness.Top;
                double yMaxStroke = (double)CoordinatesMapping.Height - 0.5 * frameThickness.Bottom;

                localVisual.Children.Clear();

                if (frameThickness.Left > 0)
                {
                    // The vertical lines run from Top to Height minus Bottom (Y 2 to 98 in the
                    // example above). This keeps them from overlapping the full-width horizontal
                    // lines at the corners. Flat end caps keep the strokes from reaching past
                    // those end points.
                    localVisual.Children.Add(new Line() { X1 = xMinStroke, X2 = xMinStroke, Y1 = frameThickness.Top, Y2 = CoordinatesMapping.Height - frameThickness.Bottom, StrokeThickness = frameThickness.Left, Stroke = ActualStroke, StrokeEndLineCap = PenLineCap.Flat });
                }
                if (frameThickness.Right > 0)
                {
                    localVisual.Children.Add(new Line() { X1 = xMaxStroke, X2 = xMaxStroke, Y1 = frameThickness.Top, Y2 = CoordinatesMapping.Height - frameThickness.Bottom, StrokeThickness = frameThickness.Right, Stroke = ActualStroke, StrokeEndLineCap = PenLineCap.Flat });
                }
                if (frameThickness.Top > 0)
                {
                    localVisual.Children.Add(new Line() { X1 = 0, X2 = CoordinatesMapping.Width, Y1 = yMinStroke, Y2 = yMinStroke, StrokeThickness = frameThickness.Top, Stroke = ActualStroke, StrokeEndLineCap = PenLineCap.Flat });
                }
                if (frameThickness.Bottom > 0)
                {
                    localVisual.Children.Add(new Line() { X1 = 0, X2 = CoordinatesMapping.Width, Y1 = yMaxStroke, Y2 = yMaxStroke, StrokeThickness = frameThickness.Bottom, Stroke = ActualStroke, StrokeEndLineCap = PenLineCap.Flat });
                }

                // The previous contents of Visual are dropped, and the refilled canvas becomes its
                // only child.
                Visual.Children.Clear();
                Visual.Children.Add(localVisual);
            }
            else
            {
                // These are the logical extents of both axes. They are projected below to find the
                // frame's device rectangle.
                double xMin = CoordinatesMapping.XAxisMapping.ActualLogicalMinValue;
                double xMax = CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue;
                double yMin = CoordinatesMapping.YAxisMapping.ActualLogicalMinValue;
                double yMax = CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue;

                // This writes a rounded height back into the shared mapping, so every later user
                // of CoordinatesMapping sees the whole-number height.
                CoordinatesMapping.Height = Math.Round(CoordinatesMapping.Height);

                // Both corners are projected at ActualDepth, the back plane. Min and max are taken
                // because the projection can swap their order. For example, yMin can map to the
                // larger device Y.
                Point p = CoordinatesMapping.Logical2Device(xMin, yMin, CoordinatesMapping.ActualDepth);
                Point q = CoordinatesMapping.Logical2Device(xMax, yMax, CoordinatesMapping.ActualDepth);
                double xValMin = Math.Min(p.X, q.X);
                double xValMax = Math.Max(p.X, q.X);
                double yValMin = Math.Min(p.Y, q.Y);
                double yValMax = Math.Max(p.Y, q.Y);

                // Snaps all four edges to whole device units before they are used as the positions
                // and sizes of shapes.
                xValMin = Math.Round(xValMin);
                xValMax = Math.Round(xValMax);
                yValMin = Math.Round(yValMin);
                yValMax = Math.Round(yValMax);

                // The base line is moved down by half its thickness so its stroke sits just below
                // the plot. For example, with Y values of 300.4 and 40 and thickness 2, yValMax
                // becomes Round(301.4) = 301 instead of 300.
                if (BaseLineOnly)
                {
                    yValMax = Math.Round(Math.Max(p.Y, q.Y) + StrokeThickness*0.5);
                }
                else
                {
                    yValMax = Math.Round(Math.Max(p.Y, q.Y));
                }

                FrameworkElement frame = null;


                if (Utils.IsSet(TemplateProperty, this))
                {
                    frame = Template.LoadContent() as FrameworkElement;
                }
                else if (BaseLineOnly)
                {
                    frame = new Line() { X1 = xValMin, Y1 = yValMax, X2 = xValMax, Y2 = yValMax, Stroke = this.ActualStroke, StrokeThickness = StrokeThickness };
                }
                else
                {
                    // The rectangle is sized and placed from the rounded corners. For example,
                    // xValMin 50 and xValMax 450 give a width of 400 at Left 50. Its stroke is
                    // drawn centred on the rectangle's edge.
                    frame = new Rectangle() 
                    {
                        Fill = this.ActualFill, Stroke = this.ActualStroke, StrokeThickness = StrokeThickness
                    };
                    frame.Width = xValMax - xValMin;
                    frame.Height = yValMax - yValMin;
                    Canvas.SetLeft(frame, xValMin);
                    Canvas.SetTop(frame, yValMin);
                    
                }

                // The frame goes in first so that the floor polygon, added after it, draws on top.
                localVisual.Children.Clear();
                localVisual.Children.Add(frame);

                if (CoordinatesMapping.Is3D)
                {
                    // These are the four floor corners at the Y minimum: front-left (depth 0),
                    // back-left (Depth), back-right and front-right. Repeating c1 returns the
                    // outline to its start.
                    Point c1 = CoordinatesMapping.Logical2Device(xMin, yMin, 0);
                    Point c2 = CoordinatesMapping.Logical2Device(xMin, yMin, CoordinatesMapping.Depth);
                    Point c3 = CoordinatesMapping.Logical2Device(xMax, yMin, CoordinatesMapping.Depth);
                    Point c4 = CoordinatesMapping.Logical2Device(xMax, yMin, 0);

                    Polygon p2 = new Polygon();
                    p2.Points.Add(c1);
                    p2.Points.Add(c2);
                    p2.Points.Add(c3);
                    p2.Points.Add(c4);
                    p2.Points.Add(c1);

                    p2.Stroke = ActualDepthPlaneStroke;
                    p2.StrokeThickness = DepthPlaneStrokeThicness;
                    p2.Fill = ActualDepthPlaneFill;

                    localVisual.Children.Add(p2);
                }



                // As in 2D, Visual is cleared and then holds only the rebuilt canvas.
                Visual.Children.Clear();
                Visual.Children.Add(localVisual);



            }
        }

    }
}
