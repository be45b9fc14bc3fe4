/*
 * Builds the side labels, center labels and background stripes of a funnel chart on the canvases
 * that Funnel exposes. Render first calls RenderLabels, which clears all four canvases and creates
 * one templated label per segment. It measures the side labels to set the annotation widths and
 * then re-renders the funnel body. It then spreads the side labels vertically and stores their
 * band edges in LeftY and RightY. After a layout pass, RenderBackground reads those arrays to draw
 * one stripe polygon per segment, plus separator polygons between neighbouring segments, on each
 * side that is enabled.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Holds no chart state of its own beyond LeftY and RightY; every size, canvas, flag and brush
    /// is read from or written back to the wrapped Funnel.
    /// </summary>
    internal class FunellLabelsAndBackground
    {
        public FunellLabelsAndBackground(Funnel funnel)
        {
            Funnel = funnel;
        }

        internal Funnel Funnel { get; private set; }

        internal FunnelGeometry Geometry { get { return Funnel.Geometry; } }

        internal FunnelSegments Segments { get { return Funnel.Segments; } }

        /// <summary>
        /// Band edges for the left labels, with one more entry than there are segments: entry i is
        /// the top of band i and entry i+1 its bottom. Null when left labels are off, and then
        /// RenderLeftSide fills it from the segment heights.
        /// </summary>
        internal double[] LeftY { get; set; }

        internal double[] RightY { get; set; }

        #region Funnel properties
        Size Size { get { return Funnel.Size; } }
        Canvas LeftCanvas { get { return Funnel.LeftCanvas; } }
        Canvas RightCanvas { get { return Funnel.RightCanvas; } }
        Canvas CenterCanvas { get { return Funnel.CenterCanvas; } }
        Canvas BackgroundCanvas { get { return Funnel.BackgroundCanvas; } }

        double LeftAnnotationsWidth
        {
            get { return Funnel.LeftAnnotationsWidth; }
            set { Funnel.LeftAnnotationsWidth = value; }
        }
        double RightAnnotationsWidth
        {
            get { return Funnel.RightAnnotationsWidth; }
            set { Funnel.RightAnnotationsWidth = value; }
        }

        bool ShowLeftStripes { get { return Funnel.ShowLeftStripes; } }
        bool ShowRightStripes { get { return Funnel.ShowRightStripes; } }
        bool ShowLeftSegmentLines { get { return Funnel.ShowLeftSegmentLines; } }
        bool ShowRightSegmentLines { get { return Funnel.ShowRightSegmentLines; } }

        /// <summary>
        /// Picks the stripe fill in priority order. An explicitly set non-null brush wins.
        /// Otherwise, if the segment colour is requested or a shift gradient is set, the result is
        /// the gradient built from the segment's side colour, or a solid brush of that colour when
        /// there is no gradient. Otherwise the brush comes from the funnel's default-values table.
        /// </summary>
        Brush LeftStripesBrush(FunnelSegment segment)
        {
            Funnel funnel = segment.Funnel;
            if (Utils.IsSet(Funnel.LeftStripesBrushProperty, funnel) && funnel.LeftStripesBrush != null)
                return funnel.LeftStripesBrush;
            else if (funnel.LeftStripesUseSegmentColor || Utils.IsSet(Funnel.LeftStripesShiftGradientProperty, funnel))
                return funnel.LeftStripesShiftGradient != null ? funnel.LeftStripesShiftGradient.GetBrush(segment.ActualSideColor) : new SolidColorBrush(segment.ActualSideColor);
            else
                return funnel.DefaultValues()["LeftStripesBrush"] as Brush;
        }
        Brush LeftSegmentLinesBrush { get { return Funnel.ActualLeftSegmentLinesBrush; } }
        
        /// <summary>
        /// Uses the same three-step choice as LeftStripesBrush, applied to the right-side
        /// properties.
        /// </summary>
        Brush RightStripesBrush(FunnelSegment segment)
        {
            Funnel funnel = segment.Funnel;
            if (Utils.IsSet(Funnel.RightStripesBrushProperty, funnel) && funnel.RightStripesBrush != null)
                return funnel.RightStripesBrush;
            else if (funnel.RightStripesUseSegmentColor || Utils.IsSet(Funnel.RightStripesShiftGradientProperty, funnel))
                return funnel.RightStripesShiftGradient != null ? funnel.RightStripesShiftGradient.GetBrush(segment.ActualSideColor) : new SolidColorBrush(segment.ActualSideColor);
            else
                return funnel.DefaultValues()["LeftStripesBrush"] as Brush;
        }
        Brush RightSegmentLinesBrush { get { return Funnel.ActualRightSegmentLinesBrush; } }
        #endregion

        /// <summary>
        /// Background drawing runs only when labels were rendered. UpdateLayout forces a WPF layout
        /// pass, so the canvas widths and funnel changes made by RenderLabels are applied before
        /// the stripes are built.
        /// </summary>
        internal void Render()
        {
            if (RenderLabels())
            {
                Funnel.UpdateLayout();
                RenderBackground();
            }
        }

        /// <summary>
        /// Returns false without touching the canvases when the control has no size, is not loaded,
        /// or has no segments. The widths are zeroed before that check, so a skipped render still
        /// leaves no reserved annotation space.
        /// </summary>
        internal bool RenderLabels()
        {
            LeftAnnotationsWidth = 0;
            RightAnnotationsWidth = 0;

            if (Size.IsEmpty || !Funnel.IsLoaded || Segments == null || Segments.Count == 0)
                return false;

            BackgroundCanvas.Children.Clear();
            LeftCanvas.Children.Clear();
            RightCanvas.Children.Clear();
            CenterCanvas.Children.Clear();
            LeftAnnotationsWidth = 0;
            RightAnnotationsWidth = 0;

            // Each side label is measured as soon as it is created, and the widest one sets that
            // side's annotation width.
            for (int i = 0; i < Segments.Count; i++)
            {
                double width = 0;
                
                if (Funnel.ShowLeftLabels)
                {
                    width = CreateLabel(Segments[i], Funnel.ActualLeftLabelsTemplate, LeftCanvas, HorizontalAlignment.Left);
                    LeftAnnotationsWidth = Math.Max(LeftAnnotationsWidth, width);
                }

                if (Funnel.ShowRightLabels)
                {
                    width = CreateLabel(Segments[i], Funnel.ActualRightLabelsTemplate, RightCanvas, HorizontalAlignment.Right);
                    RightAnnotationsWidth = Math.Max(RightAnnotationsWidth, width);
                }
            }

            LeftCanvas.Width = LeftAnnotationsWidth;
            RightCanvas.Width = RightAnnotationsWidth;
            // The funnel body is re-rendered only when some annotation space was reserved, so that
            // its geometry reflects the new side widths.
            if (RightAnnotationsWidth + LeftAnnotationsWidth > 0)
                Funnel.RenderFunnel();

            // All left labels are stretched to the common width so they share one left edge and
            // one right edge.
            foreach (UIElement control in LeftCanvas.Children)
                if (control is FrameworkElement)
                    (control as FrameworkElement).Width = LeftAnnotationsWidth;

            // Center labels are created after RenderFunnel, so their position uses the geometry as
            // it stands after that call. They do not count toward any annotation width.
            for (int i = 0; i < Segments.Count; i++)
                if (Funnel.ShowCenterLabels)
                    CreateLabel(Segments[i], Funnel.ActualCenterLabelsTemplate, CenterCanvas, HorizontalAlignment.Center);

            if (Funnel.ShowLeftLabels)
                LeftY = RenderLabelsInSection(LeftCanvas, Funnel.BackgroundAreasSeparatorHeight);
            else
                LeftY = null;

            if (Funnel.ShowRightLabels)
                RightY = RenderLabelsInSection(RightCanvas, Funnel.BackgroundAreasSeparatorHeight);
            else
                RightY = null;

            return true;
        }

        /// <summary>
        /// Positions the children of one side canvas into consecutive bands and returns the band
        /// edges. Child i is matched to segment i by index. Each box fills its band minus a
        /// minDistance gap, except the last box, which has no neighbour below it.
        /// </summary>
        private double[] RenderLabelsInSection(Canvas canvas, double minDistance)
        {
            int count = Segments.Count;
            if (count == 0)
                return null;

            double[] canvasY = CalculateLabelYCoordinates(canvas, minDistance);

            for (int i = 0; i < count; i++)
            {
                FrameworkElement box = i < canvas.Children.Count ? canvas.Children[i] as FrameworkElement : null;
                if (box == null)
                    continue;
                box.SetValue(Canvas.TopProperty, canvasY[i]);
                // Example: with edges 0, 50, 120 and minDistance 4, box 0 gets height 46 and box 1
                // (the last) gets height 70.
                box.Height = canvasY[i + 1] - canvasY[i] - (i == count - 1 ? 0 : minDistance);
                box.Width = canvas.Width;
            }

            return canvasY;
        }

        /// <summary>
        /// Instantiates the template with the segment as DataContext, adds it to the canvas and
        /// measures it within the geometry size. It returns the measured width, or 0 when there is
        /// no template, loading throws, or the content is not a FrameworkElement; in those cases
        /// nothing is added.
        /// </summary>
        private double CreateLabel(FunnelSegment segment, DataTemplate dataTemplate, Canvas canvas, HorizontalAlignment alignment)
        {
            if (dataTemplate == null)
                return 0;

            FrameworkElement control = null;
            try
            {
                control = dataTemplate.LoadContent() as FrameworkElement;
            }
            catch
            {
                return 0;
            }

            if (control == null)
                return 0;

            control.DataContext = segment;

            canvas.Children.Add(control);
            control.UpdateLayout();
            control.Measure(new Size(Geometry.Width, Geometry.Height));
            Size controlSize = control.DesiredSize;

            // Center labels are centred horizontally in the geometry width and vertically on the
            // point Geometry.Polar gives for angle π/2 at the segment's mid-height. Side labels
            // sit at x = 0 and are centred on the mid-height itself. For example, H0 = 20, H1 = 60
            // and a label height of 16 give y = 40 − 8 = 32.
            double x, y;
            if (alignment == HorizontalAlignment.Center)
            {
                x = Geometry.Width / 2 - controlSize.Width / 2;
                y = Geometry.Polar(Math.PI / 2, (segment.H0 + segment.H1) / 2).Y - controlSize.Height / 2;
            }
            else
            {
                x = 0;
                y = (segment.H0 + segment.H1) / 2 - controlSize.Height / 2;
            }

            // NaN coordinates are skipped rather than assigned, which leaves the attached Canvas
            // position unset.
            if (!double.IsNaN(x))
                control.SetValue(Canvas.LeftProperty, x);
            if (!double.IsNaN(y))
                control.SetValue(Canvas.TopProperty, y);

            return controlSize.Width;
        }

        /// <summary>
        /// Computes count + 1 band edges for the labels on one canvas. With no labels, the edges
        /// are just the segment boundaries. Otherwise a forward pass pushes each edge down, and a
        /// backward pass pulls each edge up, to make room for the label heights; each result is the
        /// midpoint of the two passes.
        /// </summary>
        private double[] CalculateLabelYCoordinates(Canvas canvas, double minDistance)
        {
            int count = Segments.Count;
            if (count == 0)
                return null;

            double[] l1 = new double[count + 1];

            //no label placed, that case is simple
            if (canvas.Children.Count == 0)
            {
                l1[0] = Segments[0].H0;
                for (int i = 1; i <= count; i++)
                    l1[i] = Segments[i - 1].H1;
            }
            else
            {
                double[] labelHeight = new double[count];
                for (int i = 0; i < count && i < canvas.Children.Count; i++)
                {
                    FrameworkElement box = canvas.Children[i] as FrameworkElement;
                    // The measure bound is fixed at 1000 x 1000, not the geometry size, so a label
                    // taller than that is clipped in spacing. A failed or null template leaves
                    // fewer children than segments; the missing labels count as height 0.
                    box.Measure(new Size(1000, 1000));
                    labelHeight[i] = box.DesiredSize.Height + minDistance;
                }

                //extension to the widths of the funnel
                double[] h0 = new double[count + 1];
                double h = Geometry.FunnelH0;
                for (int i = 0; i <= count; i++)
                {
                    h0[i] = h;
                    if (i < count)
                        h = Math.Max(h + labelHeight[i], Segments[i].H1);
                }

                // Backward pass: starting at FunnelH1, each earlier edge is the later edge minus
                // the label height, but never below the segment's own H0.
                double[] h1 = new double[count + 1];
                h = Geometry.FunnelH1;
                for (int i = count; i >= 0; i--)
                {
                    h1[i] = h;
                    if (i > 0)
                        h = Math.Min(Segments[i - 1].H0, h - labelHeight[i - 1]);
                }

                //result is half of extended funnel widths 
                for (int i = 0; i <= count; i++)
                    l1[i] = (h0[i] + h1[i]) * 0.5;
            }

            return l1;
        }

        /// <summary>
        /// Stripes and lines are added to BackgroundCanvas, which RenderLabels has already cleared.
        /// </summary>
        private void RenderBackground()
        {
            if (Segments == null || Segments.Count == 0)
                return;
            RenderLeftSide();
            RenderRightSide();
        }

        /// <summary>
        /// When left labels were off, band edges fall back to the segment boundaries, so stripes
        /// still follow the funnel.
        /// </summary>
        private void RenderLeftSide()
        {
            if (LeftY == null)
                LeftY = GetYFromSegments();
            for (int i = 0; i < Segments.Count; i++)
            {
                if (ShowLeftStripes)
                    BackgroundCanvas.Children.Add(LeftSegmentStripe(i, LeftStripesBrush(Segments[i])));
                if (ShowLeftSegmentLines)
                {
                    Polygon segmentLine = LeftSegmentPartition(i, LeftSegmentLinesBrush);
                    if (segmentLine != null)
                        BackgroundCanvas.Children.Add(segmentLine);
                }
            }
        }

        /// <summary>
        /// The polygon is a rectangle over the label band, from x = 0 to 10 px past the annotation
        /// width, joined to the funnel's left edge. The funnel edge is taken from Geometry.Polar at
        /// angle π for H1, then the neck, then H0, shifted right by the annotation width and left
        /// by the separator size.
        /// </summary>
        private Polygon LeftSegmentStripe(int iSegment, Brush brush)
        {
            double separatorSize = Funnel.BackgroundAreasSeparatorHeight;
            Polygon poly = new Polygon();
            poly.Points = new PointCollection();

            double x0 = LeftAnnotationsWidth + 10;
            double y0 = LeftY[iSegment];
            // Interior band edges are pulled in by half a separator so that neighbouring stripes
            // leave a gap of exactly one separator height. The outer edges of the first and last
            // stripes are not trimmed.
            if (iSegment > 0)
                y0 += separatorSize * 0.5;

            double y1 = LeftY[iSegment + 1];
            if (iSegment < Segments.Count - 1)
                y1 -= separatorSize * 0.5;

            poly.Points.Add(new Point(x0, y0));
            poly.Points.Add(new Point(0, y0));
            poly.Points.Add(new Point(0, y1));
            poly.Points.Add(new Point(x0, y1));

            Point p1 = Geometry.Polar(Math.PI, Segments[iSegment].H0);
            Point p2 = Geometry.Polar(Math.PI, Segments[iSegment].H1);

            poly.Points.Add(new Point(p2.X + LeftAnnotationsWidth - separatorSize, p2.Y));
            // The neck point is inserted only when the neck lies strictly inside this segment, so
            // the polygon bends with the funnel outline there.
            if (Segments[iSegment].H0 < Geometry.FunnelHNeck && Geometry.FunnelHNeck < Segments[iSegment].H1)
            {
                Point pNeck = Geometry.Polar(Math.PI, Geometry.FunnelHNeck);
                poly.Points.Add(new Point(pNeck.X + LeftAnnotationsWidth - separatorSize, pNeck.Y));
            }
            poly.Points.Add(new Point(p1.X + LeftAnnotationsWidth - separatorSize, p1.Y));

            poly.Fill = brush;
            return poly;
        }

        /// <summary>
        /// Fills the separator gap below segment i, from the label boundary y ± half a separator
        /// across to the funnel edge between segment i's H1 and segment i+1's H0. The last segment
        /// has no boundary below it, so it returns null.
        /// </summary>
        private Polygon LeftSegmentPartition(int iSegment, Brush brush)
        {
            if (iSegment >= Segments.Count - 1)
                return null;

            double separatorSize = Funnel.BackgroundAreasSeparatorHeight;
            Polygon poly = new Polygon();
            poly.Points = new PointCollection();

            double x0 = LeftAnnotationsWidth + 10;
            double y = LeftY[iSegment + 1];
            double y0 = y - separatorSize * 0.5;
            double y1 = y + separatorSize * 0.5;

            poly.Points.Add(new Point(x0, y0));
            poly.Points.Add(new Point(0, y0));
            poly.Points.Add(new Point(0, y1));
            poly.Points.Add(new Point(x0, y1));

            Point p1 = Geometry.Polar(Math.PI, Segments[iSegment].H1);
            Point p2 = Geometry.Polar(Math.PI, Segments[iSegment + 1].H0);

            poly.Points.Add(new Point(p2.X + LeftAnnotationsWidth - separatorSize, p2.Y));
            poly.Points.Add(new Point(p1.X + LeftAnnotationsWidth - separatorSize, p1.Y));

            poly.Fill = brush;
            return poly;
        }

        private void RenderRightSide()
        {
            if (RightY == null)
                RightY = GetYFromSegments();
            for (int i = 0; i < Segments.Count; i++)
            {
                if (ShowRightStripes)
                    BackgroundCanvas.Children.Add(RightSegmentStripe(i, RightStripesBrush(Segments[i])));
                if (ShowRightSegmentLines)
                {
                    Polygon segmentLine = RightSegmentPartition(i, RightSegmentLinesBrush);
                    if (segmentLine != null)
                        BackgroundCanvas.Children.Add(segmentLine);
                }
            }
        }

        /// <summary>
        /// Mirror of LeftSegmentStripe: the rectangle runs from 10 px inside the right annotation
        /// area to the full control width, and the funnel edge is taken from Geometry.Polar at
        /// angle 0, shifted by the separator size.
        /// </summary>
        private Polygon RightSegmentStripe(int iSegment, Brush brush)
        {
            double separatorSize = Funnel.BackgroundAreasSeparatorHeight;
            Polygon poly = new Polygon();
            poly.Points = new PointCollection();

            double x0 = Funnel.Size.Width - RightAnnotationsWidth - 10;
            double x1 = Funnel.Size.Width;
            double y0 = RightY[iSegment];
            if (iSegment > 0)
                y0 += separatorSize * 0.5;

            double y1 = RightY[iSegment + 1];
            if (iSegment < Segments.Count - 1)
                y1 -= separatorSize * 0.5;

            poly.Points.Add(new Point(x0, y0));
            poly.Points.Add(new Point(x1, y0));
            poly.Points.Add(new Point(x1, y1));
            poly.Points.Add(new Point(x0, y1));

            Point p1 = Geometry.Polar(0, Segments[iSegment].H0);
            Point p2 = Geometry.Polar(0, Segments[iSegment].H1);

            poly.Points.Add(new Point(p2.X + LeftAnnotationsWidth + separatorSize, p2.Y));
            if (Segments[iSegment].H0 < Geometry.FunnelHNeck && Geometry.FunnelHNeck < Segments[iSegment].H1)
            {
                Point pNeck = Geometry.Polar(0, Geometry.FunnelHNeck);
                poly.Points.Add(new Point(pNeck.X + LeftAnnotationsWidth + separatorSize, pNeck.Y));
            }
            poly.Points.Add(new Point(p1.X + LeftAnnotationsWidth + separatorSize, p1.Y));

            poly.Fill = brush;
            return poly;
        }

        /// <summary>
        /// Right-side counterpart of LeftSegmentPartition, also returning null for the last
        /// segment.
        /// </summary>
        private Polygon RightSegmentPartition(int iSegment, Brush brush)
        {
            if (iSegment >= Segments.Count - 1)
                return null;

            double separatorSize = Funnel.BackgroundAreasSeparatorHeight;
            Polygon poly = new Polygon();
            poly.Points = new PointCollection();

            double x0 = Funnel.Size.Width - RightAnnotationsWidth - 10;
            double x1 = Funnel.Size.Width;
            double y = RightY[iSegment + 1];
            double y0 = y - separatorSize * 0.5;
            double y1 = y + separatorSize * 0.5;

            poly.Points.Add(new Point(x0, y0));
            poly.Points.Add(new Point(x1, y0));
            poly.Points.Add(new Point(x1, y1));
            poly.Points.Add(new Point(x0, y1));

            Point p1 = Geometry.Polar(0, Segments[iSegment].H1);
            Point p2 = Geometry.Polar(0, Segments[iSegment + 1].H0);

            poly.Points.Add(new Point(p2.X + LeftAnnotationsWidth + separatorSize, p2.Y));
            poly.Points.Add(new Point(p1.X + LeftAnnotationsWidth + separatorSize, p1.Y));

            poly.Fill = brush;
            return poly;
        }

        /// <summary>
        /// Produces the fallback band edges: each segment's H0, then the last segment's H1. Three
        /// segments give four values. RenderBackground's empty check guarantees at least one
        /// segment, so the index count − 2 is valid.
        /// </summary>
        private double[] GetYFromSegments()
        {
            int count = Segments.Count + 1;
            double[] l1 = new double[count];

            for (int x = 0; x < count - 1; x++)
                l1[x] = Segments[x].H0;
            l1[count - 1] = Segments[count - 2].H1;

            return l1;
        }

    }
}
