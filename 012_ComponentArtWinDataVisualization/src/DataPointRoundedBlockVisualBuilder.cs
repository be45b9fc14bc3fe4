/*
 * Draws one bar-like data point as a rounded 3D block on a canvas the size of the series
 * coordinate system. BuildMainVisual projects the point's target rectangle to device pixels at a
 * front depth and at a back depth. It then hands two opposite corners of each projection to
 * DrawSimpleBlock, which normalizes them and stacks the layers in order: a rounded silhouette
 * around both rectangles, a shading overlay on it, the rounded front face, a face overlay, and,
 * when the back lies above the front, a highlighted band joining the two top corners. Every
 * geometry uses the shared radius field, and GetClipArea returns only the rounded front face.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Builds visual for a single data point of bar like series.
    /// 
    /// This visual builder renders a block comprised of two or three surface: the 
    /// front surface (the face) and the back surface. The top surface is render 
    /// only if front and back surface are not connected after projection.
    /// 
    /// The outline of front surface, back surface, depth-wise sides are rendered as 
    /// rounded corners.
    /// </summary>
    internal class DataPointRoundedBlockVisualBuilder : DataPointBarVisualBuilder
    {
        /// <summary>
        /// The container of the visual that will be generated.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// The radius of the rounded corners in device pixels.
        /// </summary>
        private double radius = 4;

        /// <summary>
        /// Initializes a new instance of the DataPointRoundedBlockVisualBuilder class.
        /// </summary>
        /// <param name="dataPoint">The data point for which the visual 
        /// will be built.</param>
        internal DataPointRoundedBlockVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {            
        }

        /// <summary>
        /// Builds the visual and sets it as the main visual of the data point.
        /// </summary>
        internal override void BuildMainVisual()
        {
            // A new canvas is made on each build; DrawSimpleBlock adds its layers to this field,
            // so the field must be set before that call.
            this.canvas = new Canvas();

            ChartCoordinatesMapping coordinateSystem = this.Series.CoordinateSystem;

            // The canvas is sized to the whole coordinate system, not to the bar, because every
            // layer below is a canvas-sized rectangle cut down by its Clip.
            this.canvas.Width = coordinateSystem.Width;
            this.canvas.Height = coordinateSystem.Height;

            double canvasWidth = canvas.Width;
            double canvasHeight = canvas.Height;

            Thickness padding = this.DataPoint.Series.Padding;

            ChartCoordinatesMapping coordinatesMapping = this.CoordinateSystem;

            // Front corners are projected at depth padding.Bottom and back corners at ActualDepth
            // - padding.Top, so the block spans the depth between the two paddings.
            Point front0Device = coordinatesMapping.Target2Device(this.DataPoint.X0Target, this.DataPoint.Y0Target, padding.Bottom);
            Point front1Device = coordinatesMapping.Target2Device(this.DataPoint.X0Target, this.DataPoint.Y1Target, padding.Bottom);
            Point front2Device = coordinatesMapping.Target2Device(this.DataPoint.X1Target, this.DataPoint.Y0Target, padding.Bottom);
            Point front3Device = coordinatesMapping.Target2Device(this.DataPoint.X1Target, this.DataPoint.Y1Target, padding.Bottom);

            Point back0Device = coordinatesMapping.Target2Device(this.DataPoint.X0Target, this.DataPoint.Y0Target, coordinateSystem.ActualDepth - padding.Top);
            Point back1Device = coordinatesMapping.Target2Device(this.DataPoint.X0Target, this.DataPoint.Y1Target, coordinateSystem.ActualDepth - padding.Top);
            Point back2Device = coordinatesMapping.Target2Device(this.DataPoint.X1Target, this.DataPoint.Y0Target, coordinateSystem.ActualDepth - padding.Top);
            Point back3Device = coordinatesMapping.Target2Device(this.DataPoint.X1Target, this.DataPoint.Y1Target, coordinateSystem.ActualDepth - padding.Top);

            // Only the (X0,Y1) and (X1,Y0) corners are passed. They are opposite corners of each
            // rectangle, and DrawSimpleBlock sorts them into left/right and top/bottom, so either
            // direction of the axes gives the same block.
            this.DrawSimpleBlock(
                front1Device.X, front1Device.Y,
                front2Device.X, front2Device.Y,
                back1Device.X, back1Device.Y,
                back2Device.X, back2Device.Y);

            // Hands the finished canvas to the base class as this point's visual.
            this.SetMainVisual(canvas);
        }

        /// <summary>
        /// Draws a simple block, with faces whose sides are parallel to the axes.
        /// </summary>
        /// <param name="frontLeft">X value of the left side of the front surface.</param>
        /// <param name="frontTop">Y value of the top side of the front surface.</param>
        /// <param name="frontRight">X value of the right side of the front surface.</param>
        /// <param name="frontBottom">Y value of the bottom side of the front surface.</param>
        /// <param name="backLeft">X value of the left side of the back surface.</param>
        /// <param name="backTop">Y value of the top side of the back surface.</param>
        /// <param name="backRight">X value of the right side of the back surface.</param>
        /// <param name="backBottom">Y value of the bottom side of the back surface.</param>
        private void DrawSimpleBlock(
            double frontLeft,
            double frontTop,
            double frontRight,
            double frontBottom,
            double backLeft,
            double backTop,
            double backRight,
            double backBottom)
        {
            double t;

            // Makes frontLeft <= frontRight. The back pair is swapped in step with the front pair
            // so that each back value stays matched to the same side, and every geometry method
            // below relies on this ordering.
            if (frontRight < frontLeft)
            {
                t = frontLeft;
                frontLeft = frontRight;
                frontRight = t;

                t = backLeft;
                backLeft = backRight;
                backRight = t;
            }

            // Does the same for the vertical pair. Afterwards top <= bottom in device pixels,
            // where y grows downward.
            if (frontBottom < frontTop)
            {
                t = frontBottom;
                frontBottom = frontTop;
                frontTop = t;

                t = backBottom;
                backBottom = backTop;
                backTop = t;
            }

            // Layers are added back to front, and later Canvas children paint over earlier ones,
            // so the front face must come after the silhouette it partly covers. Each layer is a
            // canvas-sized Rectangle whose Clip gives the visible outline.
            Rectangle backTopPlaneShape = new Rectangle();
            backTopPlaneShape.Width = canvas.Width;
            backTopPlaneShape.Height = canvas.Height;
            backTopPlaneShape.Clip = BackTopSideSurface(
                frontLeft, frontTop, frontRight, frontBottom,
                backLeft, backTop, backRight, backBottom);
            // Solid fill in the data point's color; the overlay added next shades it.
            backTopPlaneShape.Fill = new SolidColorBrush(this.DataPoint.ActualColor);
            canvas.Children.Add(backTopPlaneShape);

            Rectangle backTopPlaneOverlayShape = new Rectangle();
            backTopPlaneOverlayShape.Width = canvas.Width;
            backTopPlaneOverlayShape.Height = canvas.Height;
            backTopPlaneOverlayShape.Clip = BackTopSideSurface(
                frontLeft, frontTop, frontRight, frontBottom,
                backLeft, backTop, backRight, backBottom);
            // The overlay is a second clipped copy of the same outline. Its gradient maps to the
            // canvas-sized rectangle rather than to the clip, so the gradient's midpoint falls at
            // the vertical middle of the canvas, not of the bar.
            backTopPlaneOverlayShape.Fill = this.BackOverlayBrush();
            canvas.Children.Add(backTopPlaneOverlayShape);
            
            Rectangle frontShape = new Rectangle();
            frontShape.Width = canvas.Width;
            frontShape.Height = canvas.Height;
            // The front face is drawn over the silhouette in the same color, so the silhouette
            // stays visible only where it reaches past the face.
            frontShape.Clip = this.FrontSurface(
                frontLeft, frontTop, frontRight, frontBottom,
                backLeft, backTop, backRight, backBottom);
            frontShape.Fill = new SolidColorBrush(this.DataPoint.ActualColor);
            canvas.Children.Add(frontShape);
                        
            Rectangle frontOverlayShape = new Rectangle();
            frontOverlayShape.Width = canvas.Width;
            frontOverlayShape.Height = canvas.Height;
            frontOverlayShape.Clip = this.FrontSurface(
                frontLeft, frontTop, frontRight, frontBottom,
                backLeft, backTop, backRight, backBottom);
            // Face shading gets the same canvas-relative mapping as the silhouette overlay, but
            // with light and dark reversed.
            frontOverlayShape.Fill = this.FrontOverlayBrush();
            canvas.Children.Add(frontOverlayShape);
            

            // frontTop > backTop means the back edge projects above the front edge, so a top
            // surface shows. The band is drawn when the front is also shifted right of the back
            // (left edges compared) or left of it (right edges compared). Corner and CornerBrush
            // re-test the first case and treat anything else as the second.
            if (
                frontLeft > backLeft && frontTop > backTop || 
                frontRight < backRight && frontTop > backTop)
            {
                Path corner = new Path();
                corner.Data = this.Corner(
                    frontLeft, frontTop, frontRight, frontBottom,
                    backLeft, backTop, backRight, backBottom);
                corner.Fill = CornerBrush(
                    frontLeft, frontTop, frontRight, frontBottom,
                    backLeft, backTop, backRight, backBottom);
                canvas.Children.Add(corner);
            }
        }


        /// <summary>
        /// Rounded rectangle of the front face alone. It relies on DrawSimpleBlock's normalization,
        /// since Rect rejects a negative width or height.
        /// </summary>
        private Geometry FrontSurface(
            double frontLeft,
            double frontTop,
            double frontRight,
            double frontBottom,
            double backLeft,
            double backTop,
            double backRight,
            double backBottom)
        {
            return new RectangleGeometry()
            {
                Rect = new Rect(
                    frontLeft,
                    frontTop,
                    frontRight - frontLeft,
                    frontBottom - frontTop),
                RadiusX = this.radius,
                RadiusY = this.radius,
            };
        }

        /// <summary>
        /// Traces one outline around both the front and back rectangles, going clockwise on screen:
        /// top edge, right edge, bottom edge, left edge, with each corner rounded by radius. Each
        /// edge comes from whichever rectangle reaches furthest in that direction. Where one edge's
        /// rectangle differs from the next edge's, an arc plus a straight line along the common
        /// outer tangent of the two corner circles bridges them. Example: front (10,20)-(50,100)
        /// and back (14,16)-(54,96) take top and right from back, bottom and left from front, so
        /// only the bottom-right and top-left corners get bridges.
        /// </summary>
        private Geometry BackTopSideSurface(
            double frontLeft,
            double frontTop,
            double frontRight,
            double frontBottom,
            double backLeft,
            double backTop,
            double backRight,
            double backBottom)
        {
            PathGeometry geometry = new PathGeometry();

            PathFigure figure = new PathFigure();
            // Starts just past the top-left rounding on the higher top edge; on a tie the back
            // rectangle's left is used. In the example this is (14+4, 16) = (18,16).
            figure.StartPoint = new Point(((frontTop < backTop) ? frontLeft : backLeft) + radius, Math.Min(frontTop, backTop));

            LineSegment topLineSegment = new LineSegment();
            // Runs to where the top-right rounding begins: (54-4, 16) = (50,16) in the example.
            topLineSegment.Point = new Point(((frontTop < backTop) ? frontRight : backRight) - radius, Math.Min(frontTop, backTop));
            figure.Segments.Add(topLineSegment);

            // A positive product means the higher rectangle is not the rightmost one (front lower
            // and further right, or the reverse), so the two top-right corners need a bridge. The
            // product is nonzero inside this branch, so length is never zero.
            if ((frontRight - backRight) * (frontTop - backTop) > 0)
            {
                // delta is (|dy|, |dx|), perpendicular to the line between the corners; scaled by
                // radius/length it is the offset from a corner circle's center to its outer
                // tangent point. Example: dx = dy = 4 gives length ≈ 5.66 and an offset of about
                // (2.83, -2.83).
                Point delta = new Point(
                    Math.Abs(frontTop - backTop),
                    Math.Abs(frontRight - backRight));
                double length = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);


                ArcSegment topRightArcSegment = new ArcSegment();
                // Ends on the higher rectangle's top-right circle, whose center is (right -
                // radius, top + radius), at that tangent point.
                topRightArcSegment.Point = new Point(((frontTop < backTop) ? frontRight : backRight) - radius + delta.X / length * radius, Math.Min(frontTop, backTop) + radius - delta.Y / length * radius);
                topRightArcSegment.Size = new Size(radius, radius);
                topRightArcSegment.SweepDirection = SweepDirection.Clockwise;
                figure.Segments.Add(topRightArcSegment);

                LineSegment topRightLineSegment = new LineSegment();
                // Applies the same offset to the rightmost rectangle's top-right circle center, so
                // this line runs parallel to the line joining the two corners.
                topRightLineSegment.Point = new Point(Math.Max(frontRight, backRight) - radius + delta.X / length * radius, ((frontRight > backRight) ? frontTop : backTop) + radius - delta.Y / length * radius);
                figure.Segments.Add(topRightLineSegment);
            }

            ArcSegment rightTopArcSegment = new ArcSegment();
            // Rounds onto the right edge at the y of the rectangle that owns that edge: (54, 16+4)
            // = (54,20) in the example.
            rightTopArcSegment.Point = new Point(Math.Max(frontRight, backRight), ((frontRight > backRight) ? frontTop : backTop) + radius);
            rightTopArcSegment.Size = new Size(radius, radius);
            rightTopArcSegment.SweepDirection = SweepDirection.Clockwise;
            figure.Segments.Add(rightTopArcSegment);

            LineSegment rightLineSegment = new LineSegment();
            // Goes down the right edge to where its bottom rounding begins: (54, 96-4) in the
            // example.
            rightLineSegment.Point = new Point(Math.Max(frontRight, backRight), 
                ((frontRight > backRight) ? frontBottom : backBottom) - radius);
            figure.Segments.Add(rightLineSegment);

            // Opposite signs mean the rightmost rectangle is not the lowest, so the bottom-right
            // corners are bridged. In the example -4 * 4 < 0, so back's (54,96) is joined to
            // front's (50,100).
            if ((frontRight - backRight) * (frontBottom - backBottom) < 0)
            {
                Point delta = new Point(
                    Math.Abs(frontBottom - backBottom),
                    Math.Abs(frontRight - backRight));
                double length = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);

                ArcSegment rightBottomArcSegment = new ArcSegment();
                // Tangent point on the rightmost rectangle's bottom-right circle, centered at
                // (right - radius, bottom - radius). The outward normal points down-right here, so
                // both offsets are added.
                rightBottomArcSegment.Point = new Point(Math.Max(frontRight, backRight) - radius + delta.X / length * radius, ((frontRight > backRight) ? frontBottom : backBottom) - radius + delta.Y / length * radius);
                rightBottomArcSegment.Size = new Size(radius, radius);
                rightBottomArcSegment.SweepDirection = SweepDirection.Clockwise;
                figure.Segments.Add(rightBottomArcSegment);

                LineSegment rightBottomlineSegment = new LineSegment();
                // Matching tangent point on the lowest rectangle's bottom-right circle.
                rightBottomlineSegment.Point = new Point(((frontBottom > backBottom) ? frontRight : backRight) - radius + delta.X / length * radius, 
                    Math.Max(frontBottom, backBottom) - radius + delta.Y / length * radius);
                figure.Segments.Add(rightBottomlineSegment);
            }

            ArcSegment bottomRightArcSegment = new ArcSegment();
            // Rounds onto the lowest rectangle's bottom edge: (50-4, 100) in the example.
            bottomRightArcSegment.Point = new Point(((frontBottom > backBottom) ? frontRight : backRight) - radius, 
                Math.Max(frontBottom, backBottom));
            bottomRightArcSegment.Size = new Size(radius, radius);
            bottomRightArcSegment.SweepDirection = SweepDirection.Clockwise;            
            figure.Segments.Add(bottomRightArcSegment);

            LineSegment bottomSideSegment = new LineSegment();
            // Runs along the bottom to where the bottom-left rounding starts: (10+4, 100) in the
            // example.
            bottomSideSegment.Point = new Point(((frontBottom > backBottom) ? frontLeft : backLeft) + radius, 
                Math.Max(frontBottom, backBottom));
            figure.Segments.Add(bottomSideSegment);

            // A positive product means the lowest rectangle is not the leftmost one, so the
            // bottom-left corners are bridged. In the example -4 * 4 < 0, so there is no bridge.
            if ((frontLeft - backLeft) * (frontBottom - backBottom) > 0)
            {
                Point delta = new Point(
                    Math.Abs(frontBottom - backBottom),
                    Math.Abs(frontLeft - backLeft));
                double length = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);

                ArcSegment bottomLeftArcSegment = new ArcSegment();
                // Tangent point on the lowest rectangle's bottom-left circle, centered at (left +
                // radius, bottom - radius) and offset down-left.
                bottomLeftArcSegment.Point = new Point(((frontBottom > backBottom) ? frontLeft : backLeft) + radius - delta.X / length * radius, 
                    Math.Max(frontBottom, backBottom) - radius + delta.Y / length * radius);
                bottomLeftArcSegment.Size = new Size(radius, radius);
                bottomLeftArcSegment.SweepDirection = SweepDirection.Clockwise;
                figure.Segments.Add(bottomLeftArcSegment);

                LineSegment bottomLeftLineSegment = new LineSegment();
                // Matching tangent point on the leftmost rectangle's bottom-left circle.
                bottomLeftLineSegment.Point = new Point(Math.Min(frontLeft, backLeft) + radius - delta.X / length * radius,
                    ((frontLeft < backLeft) ? frontBottom : backBottom) - radius + delta.Y / length * radius);
                figure.Segments.Add(bottomLeftLineSegment);
            }

            ArcSegment leftBottomArcSegment = new ArcSegment();
            // Rounds onto the left edge: (10, 100-4) in the example.
            leftBottomArcSegment.Point = new Point(Math.Min(frontLeft, backLeft), 
                ((frontLeft < backLeft) ? frontBottom : backBottom) - radius);
            leftBottomArcSegment.Size = new Size(radius, radius);
            leftBottomArcSegment.SweepDirection = SweepDirection.Clockwise;
            figure.Segments.Add(leftBottomArcSegment);

            LineSegment leftLineSegment = new LineSegment();
            // Goes up the left edge to (10, 20+4) in the example.
            leftLineSegment.Point = new Point(Math.Min(frontLeft, backLeft), 
                ((frontLeft < backLeft) ? frontTop : backTop) + radius);
            figure.Segments.Add(leftLineSegment);

            // Opposite signs mean the leftmost rectangle is not the highest, so the top-left
            // corners are bridged. In the example -4 * 4 < 0, so front's (10,20) is joined to
            // back's (14,16).
            if ((frontLeft - backLeft) * (frontTop - backTop) < 0)
            {
                Point delta = new Point(
                    Math.Abs(frontTop - backTop),
                    Math.Abs(frontLeft - backLeft));
                double length = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);

                ArcSegment leftTopArcSegment = new ArcSegment();
                // Tangent point on the leftmost rectangle's top-left circle, centered at (left +
                // radius, top + radius) and offset up-left.
                leftTopArcSegment.Point = new Point(
                    Math.Min(frontLeft, backLeft) + radius - delta.X / length * radius,
                    ((frontLeft < backLeft) ? frontTop : backTop) + radius - delta.Y / length * radius);
                leftTopArcSegment.Size = new Size(radius, radius);
                leftTopArcSegment.SweepDirection = SweepDirection.Clockwise;
                figure.Segments.Add(leftTopArcSegment);

                LineSegment leftTopLineSegment = new LineSegment();
                // Matching tangent point on the highest rectangle's top-left circle.
                leftTopLineSegment.Point = new Point(((frontTop < backTop) ? frontLeft : backLeft) + radius - delta.X / length * radius,
                    Math.Min(frontTop, backTop) + radius - delta.Y / length * radius);
                figure.Segments.Add(leftTopLineSegment);
            }

            // The last arc lands exactly on StartPoint, so the outline meets itself.
            ArcSegment topLeftArcSegment = new ArcSegment();
            topLeftArcSegment.Point = new Point(
                ((frontTop < backTop) ? frontLeft : backLeft) + radius, 
                Math.Min(frontTop, backTop));
            topLeftArcSegment.Size = new Size(radius, radius);
            topLeftArcSegment.SweepDirection = SweepDirection.Clockwise;
            figure.Segments.Add(topLeftArcSegment);            

            geometry.Figures.Add(figure);

            return geometry;
        }

        /// <summary>
        /// Outlines a narrow band along the receding edge between a back top corner and the
        /// matching front top corner, with each end following that corner's rounding.
        /// DrawSimpleBlock calls it only when frontTop &gt; backTop.
        /// </summary>
        private Geometry Corner(
            double frontLeft,
            double frontTop,
            double frontRight,
            double frontBottom,
            double backLeft,
            double backTop,
            double backRight,
            double backBottom)
        {
            PathGeometry geometry = new PathGeometry();

            PathFigure corner;

            // Normal orientation.
            if (frontLeft > backLeft && frontTop > backTop)
            {
                // Front lies lower-right of the back, so the top-left corners are joined. The path
                // goes clockwise around back's top-left rounding, diagonally to front's top-left,
                // counterclockwise around that rounding, then straight back to the start.
                corner = new PathFigure();
                corner.StartPoint = new Point(backLeft, backTop + radius);

                ArcSegment topCorner = new ArcSegment();
                topCorner.Point = new Point(backLeft + radius, backTop);
                topCorner.Size = new Size(radius, radius);
                topCorner.SweepDirection = SweepDirection.Clockwise;
                corner.Segments.Add(topCorner);

                LineSegment backLine = new LineSegment();
                backLine.Point = new Point(frontLeft + radius, frontTop);
                corner.Segments.Add(backLine);

                ArcSegment frontCorner = new ArcSegment();
                frontCorner.Point = new Point(frontLeft, frontTop + radius);
                frontCorner.Size = new Size(radius, radius);
                frontCorner.SweepDirection = SweepDirection.Counterclockwise;
                corner.Segments.Add(frontCorner);

                LineSegment frontLine = new LineSegment();
                frontLine.Point = new Point(backLeft, backTop + radius);
                corner.Segments.Add(frontLine);
            }
            else 
            {
                // Otherwise, by DrawSimpleBlock's test, the front lies lower-left of the back, and
                // the top-right corners are joined in the mirrored way.
                corner = new PathFigure();
                corner.StartPoint = new Point(backRight - radius, backTop);

                ArcSegment topCorner = new ArcSegment();
                topCorner.Point = new Point(backRight, backTop + radius);
                topCorner.Size = new Size(radius, radius);
                topCorner.SweepDirection = SweepDirection.Clockwise;
                corner.Segments.Add(topCorner);

                LineSegment backLine = new LineSegment();
                backLine.Point = new Point(frontRight, frontTop + radius);
                corner.Segments.Add(backLine);

                ArcSegment frontCorner = new ArcSegment();
                frontCorner.Point = new Point(frontRight - radius, frontTop);
                frontCorner.Size = new Size(radius, radius);
                frontCorner.SweepDirection = SweepDirection.Counterclockwise;
                corner.Segments.Add(frontCorner);

                LineSegment frontLine = new LineSegment();
                frontLine.Point = new Point(backRight - radius, backTop);
                corner.Segments.Add(frontLine);
            }

            geometry.Figures.Add(corner);

            return geometry;
        }

        /// <summary>
        /// Vertical gradient: white at alpha 48 at the top fades to clear by the middle, then clear
        /// runs to black at alpha 48 at the bottom. Stops at 0.4999 and 0.5001 make the change from
        /// the white half to the black half an almost hard line.
        /// </summary>
        private Brush FrontOverlayBrush()
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);

            GradientStop gp1 = new GradientStop();
            gp1.Color = Color.FromArgb(48, 0xFF, 0xFF, 0xFF);
            gp1.Offset = 0;
            brush.GradientStops.Add(gp1);

            GradientStop gp2 = new GradientStop();
            gp2.Color = Color.FromArgb(0, 0xFF, 0xFF, 0xFF);
            gp2.Offset = 0.4999;
            brush.GradientStops.Add(gp2);

            GradientStop gp3 = new GradientStop();
            gp3.Color = Color.FromArgb(0, 0x00, 0x00, 0x00);
            gp3.Offset = 0.5001;
            brush.GradientStops.Add(gp3);

            GradientStop gp4 = new GradientStop();
            gp4.Color = Color.FromArgb(48, 0x00, 0x00, 0x00);
            gp4.Offset = 1;
            brush.GradientStops.Add(gp4);

            return brush;
        }

        /// <summary>
        /// Mirror of FrontOverlayBrush, dark at the top and light at the bottom, so the silhouette
        /// is shaded the opposite way from the face.
        /// </summary>
        private Brush BackOverlayBrush()
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);

            GradientStop gp1 = new GradientStop();
            gp1.Color = Color.FromArgb(48, 0x00, 0x00, 0x00);
            gp1.Offset = 0;
            brush.GradientStops.Add(gp1);

            GradientStop gp2 = new GradientStop();
            gp2.Color = Color.FromArgb(0, 0x00, 0x00, 0x00);
            gp2.Offset = 0.4999;
            brush.GradientStops.Add(gp2);

            GradientStop gp3 = new GradientStop();
            gp3.Color = Color.FromArgb(0, 0xFF, 0xFF, 0xFF);
            gp3.Offset = 0.5001;
            brush.GradientStops.Add(gp3);

            GradientStop gp4 = new GradientStop();
            gp4.Color = Color.FromArgb(48, 0xFF, 0xFF, 0xFF);
            gp4.Offset = 1;
            brush.GradientStops.Add(gp4);

            return brush;
        }

        /// <summary>
        /// Gradient across the band that Corner draws: clear at 0.2, light gray at alpha 180 at
        /// 0.5, and clear again at 0.8, giving a highlight stripe along the band's middle. Points
        /// are relative to the path's bounding box. The branch test matches Corner, and under
        /// either caller condition both differences are positive, so the Max divisor is never zero.
        /// </summary>
        private Brush CornerBrush(
            double frontLeft,
            double frontTop,
            double frontRight,
            double frontBottom,
            double backLeft,
            double backTop,
            double backRight,
            double backBottom)
        {
            LinearGradientBrush brush = new LinearGradientBrush();

            if (frontLeft > backLeft && frontTop > backTop)
            {
                double deltaY = frontTop - backTop;
                double deltaX = frontLeft - backLeft;

                // Runs from the top-right of the box toward the bottom-left, across a band that
                // goes from upper-left to lower-right. Example: deltaX = 8 and deltaY = 4 give a
                // gradient from (0.5, 0) to (0, 1).
                brush.StartPoint = new Point(deltaY / Math.Max(deltaX, deltaY), 0);
                brush.EndPoint = new Point(0, deltaX / Math.Max(deltaX, deltaY));
            }
            else
            {
                // Here deltaX holds the vertical offset and deltaY the horizontal one. The
                // gradient runs from the box's top-left toward the lower-right, across a band that
                // descends to the left; 4 and 4 give (0,0) to (1,1).
                double deltaX = frontTop - backTop;
                double deltaY = backRight - frontRight;

                brush.StartPoint = new Point(0, 0);
                brush.EndPoint = new Point(deltaX / Math.Max(deltaY, deltaX), deltaY / Math.Max(deltaY, deltaX));
            }


            GradientStop gp1 = new GradientStop();
            gp1.Color = Color.FromArgb(0, 0xEE, 0xEE, 0xEE);
            gp1.Offset = 0.2;
            brush.GradientStops.Add(gp1);

            GradientStop gp2 = new GradientStop();
            gp2.Color = Color.FromArgb(180, 0xEE, 0xEE, 0xEE);
            gp2.Offset = 0.5;
            brush.GradientStops.Add(gp2);

            GradientStop gp3 = new GradientStop();
            gp3.Color = Color.FromArgb(0, 0xEE, 0xEE, 0xEE);
            gp3.Offset = 0.8;
            brush.GradientStops.Add(gp3);

            return brush;
        }

        /// <summary>
        /// Returns the area corresponding to this data point.
        /// </summary>
        /// <returns>A geometry corresponding to the data point.</returns>
        internal override Geometry GetClipArea()
        {
            // Uses only the front-depth corners (depth padding.Bottom), so the area is the same
            // rounded front face as FrontSurface, without the top or side surfaces.
            ChartCoordinatesMapping coordinateSystem = this.CoordinateSystem;

            Point point0 = coordinateSystem.Target2Device(this.DataPoint.X0Target,
                this.DataPoint.Y0Target, this.DataPoint.Series.Padding.Bottom);
            Point point1 = coordinateSystem.Target2Device(this.DataPoint.X1Target,
                this.DataPoint.Y1Target, this.DataPoint.Series.Padding.Bottom);

            // Min and max sort the two projected corners, so the Rect never gets a negative size,
            // whichever way the axes run.
            double xmin = Math.Min(point0.X, point1.X);
            double xmax = Math.Max(point0.X, point1.X);
            double ymin = Math.Min(point0.Y, point1.Y);
            double ymax = Math.Max(point0.Y, point1.Y);

            return new RectangleGeometry()
            {
                Rect = new Rect(xmin, ymin, xmax - xmin, ymax - ymin),
                RadiusX = this.radius,
                RadiusY = this.radius
            };
        }
    }
}
