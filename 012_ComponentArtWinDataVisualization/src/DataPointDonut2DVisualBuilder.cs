/*
 * Draws one slice of a flat doughnut or pie chart as WPF shapes and maps positions inside the
 * slice to screen points. BorderPolygon is the single source of the slice outline: it feeds the
 * filled Path, the clip area, the hit-test polygon and the shading geometry, so all of them match
 * exactly. Each position is pushed out from the pie center along the slice's middle angle by
 * DataPoint.Shift, so an exploded slice moves as one piece. BuildMainVisual calls PrepareValues
 * first, which caches the shifted slice center in sliceCenter for CreateCoverReflection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointDonut2DVisualBuilder : DataPointVisualBuilder
    {
        #region fields
        /// <summary>
        /// Path made by CreatePieSlice; a new one replaces it on every build.
        /// </summary>
        Path slice;
        /// <summary>
        /// Pie center moved by the slice's shift, in the upward-y coordinates BorderPolygon uses
        /// before flipping; set by PrepareValues and read by CreateCoverReflection.
        /// </summary>
        Point sliceCenter;

        #endregion fields

        internal DataPointDonut2DVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        /// <summary>
        /// Gets inner radius of the doughnut.
        /// </summary>
        internal double R0
        {
            get
            {
                return DataPoint.R0;
            }
        }

        /// <summary>
        /// Gets outer radius of the doughnut.
        /// </summary>
        internal double R1
        {
            get
            {
                return DataPoint.R1;
            }
        }

        /// <summary>
        /// Gets start angle (radians).
        /// </summary>
        internal double Angle0
        {
            get
            {
                // Every trig call in this class converts this value with Math.PI / 180, so it is
                // handled as degrees.
                return DataPoint.ActualAngle0;
            }
        }

        /// <summary>
        /// Gets end angle (radians).
        /// </summary>
        internal double Angle1
        {
            get
            {
                return DataPoint.ActualAngle1;
            }
        }

        /// <summary>
        /// Gets relative radius measured from the center of coordinate system to
        /// middle of the doughnut slice.
        /// </summary>
        internal double RelativeRadiusMidpoint
        {
            get
            {
                // Gives the midpoint radius as a fraction of the outer radius: for R0 = 40 and R1
                // = 100 it is ((100 + 40) / 100) / 2 = 0.7. An R1 of zero gives a non-finite
                // result.
                return ((R1 + R0) / R1) / 2;
            }
        }

        /// <summary>
        /// Gets relative inner radius.
        /// </summary>
        internal double RelativeInnerRadius
        {
            get
            {
                // For R0 = 40 and R1 = 100 this is 0.4; a full pie with R0 = 0 gives 0.
                return R0 / R1;
            }
        }

        /// <summary>
        /// BuildMainVisual calls this before anything else, so sliceCenter matches the current
        /// angles and shift for the whole build.
        /// </summary>
        void PrepareValues()
        {
            // ----- Calculate the angle at which to begin drawing
            var angle0 = DataPoint.ActualAngle0;
            var angle1 = DataPoint.ActualAngle1;
            // Middle angle of the slice. For a slice from 30 to 90 degrees it is 60, and the shift
            // pushes the center outward in that direction.
            var angleM = 0.5 * (angle0 + angle1);

            // ----- Retrieve pie shift and centers
            var shift = this.DataPoint.Shift;
            Point center = DataPoint.Series.CoordinatesMapping.PieCenter;

            // Coordinates of the center of the slice
            double cx = center.X + shift * Math.Cos(angleM * Math.PI / 180);
            double cy = center.Y + shift * Math.Sin(angleM * Math.PI / 180);
            this.sliceCenter = new Point(cx, cy);
        }

        internal override void BuildMainVisual()
        {
            PrepareValues();
            // A fresh canvas the size of the whole coordinate system, so the slice geometry, which
            // is in coordinate-system units, lands at its absolute position.
            var p = new Canvas();
            p.Children.Clear();
            p.Width = DataPoint.Series.CoordinateSystem.Width;
            p.Height = DataPoint.Series.CoordinateSystem.Height;

            Color color = DataPoint.ActualColor;
            p.Children.Add(CreatePieSlice(color));

            var pieChart = Series.OwningChart as PieChart;
            // The shade overlay goes above the slice only when the owning PieChart enables
            // gradients, and it reuses the same outline.
            if (pieChart.EnableGradient)
                p.Children.Add(CreateShade(p.Width, p.Height));

            BuildOverlays();

            SetMainVisual(p);
        }

        /// <summary>
        /// The hit area is exactly the drawn outline, including the shift and the inner hole.
        /// </summary>
        internal override MultiPolygon HitTestPolygon()
        {
            return BorderPolygon(DataPoint.ActualAngle0, DataPoint.ActualAngle1);
        }

        internal override Geometry GetClipArea()
        {
            // Clipping uses the same outline, so overlays never extend past the slice.
            return HitTestPolygon().GetGeometry();
        }

        /// <summary>
        /// Traces the outer arc from a0 to a1 with N evenly spaced points.
        /// Utils.NumberOfApproximationPoints chooses N from the outer radius and the span. The
        /// outline then closes either at the pie center or back along the inner arc. For a0 = 0, a1
        /// = 90 and N = 3, deltaAngle is 45: the outer points sit at 0, 45 and 90 degrees, and the
        /// inner arc runs 90, 45, 0.
        /// </summary>
        internal MultiPolygon BorderPolygon(double a0, double a1)
        {
            DataPoint pt = this.DataPoint;

            // Size of the coordinate system
            var w = pt.Series.CoordinateSystem.Width;
            var h = pt.Series.CoordinateSystem.Height;


            // ----- Retrieve doughnut radii

            var r0 = pt.R0;
            var r1 = pt.R1;

            // ----- Calling a regular algorithm

            // Number of points in each circle
            int N = Utils.NumberOfApproximationPoints(r1, a1 - a0);

            // Difference in angle between two consecutive points
            double deltaAngle = (a1 - a0) / (N - 1);

            // ----- Retrieve pie shift and centers
            double shift = pt.Shift;
            Point center = pt.Series.CoordinatesMapping.PieCenter;

            // Coordinates of the center of the border polygon
            double cx = center.X + shift * Math.Cos(0.5 * (a0 + a1) * Math.PI / 180);
            // Moves the center by the shift along the middle angle, the same way PrepareValues and
            // Relative2Target do, so the outline and the labels move together.
            double cy = center.Y + shift * Math.Sin(0.5 * (a0 + a1) * Math.PI / 180);

            // Create the border polygon
            var polygon = new SinglePolygon();

            // Now draw the outer circle
            for (int i = 0; i < N; i++)
            {
                // Angle at which to draw the point
                double a = (a0 + i * deltaAngle) * Math.PI / 180;

                // Dimensionless coordinates of the control point on the border
                double x = Math.Cos(a);
                double y = Math.Sin(a);

                // Add the corner point to the polygon

                var borderPoint = new Point(cx + x * r1, h - (cy + y * r1));
                // Y is flipped with h - (...) because the arc math runs with y pointing up while
                // canvas y grows downward. A point at 90 degrees therefore sits above the center
                // on screen.
                polygon.Add(borderPoint);
            }

            // With no inner radius the outline closes at the shifted center, giving a wedge. The
            // inner loop would otherwise place every point on that same center.
            if (r0 == 0)
            {
                // If the doughnut is actually a full pie
                var borderPoint = new Point(cx, h - cy);
                polygon.Add(borderPoint);
            }
            else
            {
                // Continue drawing the border polygon on the inner circle in the opposite
                // direction

                // Now draw the inner circle
                for (int i = N - 1; 0 <= i; i--)
                {
                    // Angle at which to draw the point
                    double a = (a0 + i * deltaAngle) * Math.PI / 180;

                    // Dimensionless coordinates of the control point on the border
                    double x = Math.Cos(a);
                    double y = Math.Sin(a);

                    // Add the corner point to the polygon
                    var borderPoint = new Point(cx + x * r0, h - (cy + y * r0));
                    // Inner points run from the last index back to 0, so the outline goes out
                    // along the outer arc and returns along the inner one without crossing itself.
                    polygon.Add(borderPoint);
                }
            }

            return new MultiPolygon(polygon);
        }

        internal override Point Relative2Device(
            double xRelative, double yRelative, double zRelative)
        {
            // zRelative has no effect in the flat chart. The y flip uses the chart mapping's
            // height, turning the upward-y target point into a screen point.
            Point target = Relative2Target(xRelative, yRelative);
            return new Point(target.X,
                Series.OwningChart.CoordinatesMapping.Height - target.Y);
        }

        /// <summary>
        /// Maps relative slice coordinates to upward-y target coordinates: xRelative blends the
        /// inner radius into the outer one, and yRelative blends the start angle into the end
        /// angle. With R0 = 40, R1 = 100, Angle0 = 30 and Angle1 = 90, the point (0.5, 0.5) lies at
        /// radius 70 and angle 60 from the shifted center. Values outside 0..1 extrapolate beyond
        /// the slice.
        /// </summary>
        internal Point Relative2Target(
            double xRelative, double yRelative)
        {
            // ----- Compute radius
            double radius = xRelative * R1 + (1 - xRelative) * R0;

            // ----- Compute angle
            double shift = this.DataPoint.Shift;
            double middleAngle = 0.5 * (Angle0 + Angle1);

            // ----- Compute angle
            double angle = yRelative * Angle1 + (1 - yRelative) * Angle0;

            // ----- Retrieve pie center
            Point center = Series.CoordinatesMapping.PieCenter;

            // ----- Include shift and middle angle
            double cx = center.X + shift * Math.Cos(middleAngle * Math.PI / 180);
            double cy = center.Y + shift * Math.Sin(middleAngle * Math.PI / 180);

            // ----- Compute position
            double x = cx + radius * Math.Cos(angle * Math.PI / 180);
            double y = cy + radius * Math.Sin(angle * Math.PI / 180);

            // Done
            return new Point(x, y);
        }

        /// <summary>
        /// The offsets are in upward-y terms, so callers that place shapes with Canvas.Top subtract
        /// yOffset rather than add it.
        /// </summary>
        private void GetShiftOffsets(out double xOffset, out double yOffset)
        {
            double shift = DataPoint.Shift;
            double a = (Angle0 + Angle1) / 2.0;
            xOffset = shift * Math.Cos(a * Math.PI / 180);
            yOffset = shift * Math.Sin(a * Math.PI / 180);
        }

        #region shapes definitions
        PathGeometry ComputeSliceGeometry()
        {
            return (PathGeometry)this.BorderPolygon(
                DataPoint.ActualAngle0, DataPoint.ActualAngle1).GetGeometry();
        }

        FrameworkElement CreatePieSlice(Color color)
        {
            // Kept in the slice field so the builder holds a reference to the filled shape it
            // produced.
            this.slice = new Path();
            this.slice.Data = this.ComputeSliceGeometry();
            this.slice.Fill = new SolidColorBrush(color);
            return this.slice;
        }

        /// <summary>
        /// Covers the slice outline with a vertical light-to-dark gradient. The gradient spans the
        /// height of the whole pie rather than the slice, so the shading on every slice lines up as
        /// if painted on one disc.
        /// </summary>
        FrameworkElement CreateShade(double width, double height)
        {
            // Compute shift
            double shiftX, shiftY;
            this.GetShiftOffsets(out shiftX, out shiftY);

            // Create new canvas, 
            var shadeCanvas = new Canvas();
            shadeCanvas.Height = height;
            shadeCanvas.Width = width;

            // Create and position the ellipse
            var e = new Ellipse();
            e.Width = this.R1 * 2;
            e.Height = this.R1 * 2;
            e.SetValue(Canvas.LeftProperty, (width - e.Width) / 2 + shiftX);
            e.SetValue(Canvas.TopProperty, (height - e.Height) / 2 - shiftY);

            var geometry = this.ComputeSliceGeometry();
            var relativeRadiusGradientRange = 1.0;

            // Do we need to take care about the fact that the pie
            // may have different bounds than the visual itself?

            var bounds = geometry.Bounds;
            var y0 = bounds.Y;
            var y1 = y0 + bounds.Height;
            // Forces a bounding height of at least one unit, so the divisions below never divide
            // by zero for a flat or empty outline.
            if (y1 < y0 + 1)
                y1 = y0 + 1;

            // Center of the pie before shifting
            var cy0 = height / 2;
            // Top and bottom edges of the unshifted full pie, R1 above and below the middle of the
            // canvas.
            double inside0 = cy0 - this.R1 * relativeRadiusGradientRange;
            double inside1 = cy0 + this.R1 * relativeRadiusGradientRange;
            // Converts those edges into fractions of the slice's own bounding box, the unit
            // RelativeToBoundingBox expects. Example: a height of 400 and R1 = 100 give inside0 =
            // 100 and inside1 = 300. A slice spanning y 150 to 250 then gets (100 - 150) / 100 =
            // -0.5 and (300 - 150) / 100 = 1.5, so the gradient runs past both slice edges.
            double relativeRadius0 = (inside0 - y0) / (y1 - y0);
            double relativeRadius1 = (inside1 - y0) / (y1 - y0);

            // ----- Create the path
            var path = new Path
            {
                Data = geometry,
                Fill = this.GetShadeBrush(relativeRadius0, relativeRadius1)
            };
            shadeCanvas.Children.Add(path);
            return shadeCanvas;
        }

        /// <summary>
        /// Two half-gradients meet at offset 0.5: translucent white fades to clear over the upper
        /// half, then clear deepens to translucent black over the lower half. Both stops at 0.5 are
        /// fully transparent, so the switch from white to black there is invisible. Pad keeps the
        /// end colours beyond hr0 and hr1.
        /// </summary>
        Brush GetShadeBrush(double hr0, double hr1)
        {
            // ----- Create gradient stop collection for the brush
            var gradientStops = new GradientStopCollection();

            // Out of 255, so even the brightest highlight and the darkest shadow stay partly
            // see-through.
            byte alpha = 150;
            gradientStops.Add(new GradientStop
            {
                Offset = 0,
                Color = Color.FromArgb(alpha, 0xff, 0xff, 0xff)
            });
            gradientStops.Add(new GradientStop
            {
                Offset = 0.5,
                Color = Color.FromArgb(0, 0xff, 0xff, 0xff)
            });
            gradientStops.Add(new GradientStop
            {
                Offset = 0.5,
                Color = Color.FromArgb(0, 0, 0, 0)
            });
            gradientStops.Add(new GradientStop
            {
                Offset = 1,
                Color = Color.FromArgb(alpha, 0, 0, 0)
            });

            // ----- Create and yield non frozen gradient brush
            var brush = new LinearGradientBrush
            {
                GradientStops = gradientStops,
                StartPoint = new Point(0, hr0),
                EndPoint = new Point(0, hr1),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                SpreadMethod = GradientSpreadMethod.Pad
            };
            return brush;
        }

        /// <summary>
        /// Returns a canvas holding a faint glare ellipse clipped to the slice outline, or an empty
        /// unsized canvas when glare is off.
        /// </summary>
        FrameworkElement CreateCoverReflection(double width, double height)
        {
            var c = new Canvas();
            // Glare shows by default; only a GlareCoverVisible explicitly set to false hides it.
            bool glareCoverVisible =
                !Utils.IsSet(ChartBase.GlareCoverVisibleProperty, Series.Chart)
                || Series.Chart.GlareCoverVisible;
            if (glareCoverVisible)
            {
                // Compute shift
                double shiftX, shiftY;
                this.GetShiftOffsets(out shiftX, out shiftY);

                // Now create and position a filled ellipse
                c.Height = height;
                c.Width = width;
                var e = new Ellipse();
                // The glare is 1.5 times as wide as it is tall; for R1 = 100 it is 147 by 98.
                e.Width = (this.R1 - 2) * 1.5;
                e.Height = this.R1 - 2;
                double xCoverGlare = (width - e.Width) / 2;
                double yCoverGlare = height - (this.sliceCenter.Y - shiftY) - R1 / 2 - e.Height / 2;
                e.SetValue(Canvas.LeftProperty, xCoverGlare + shiftX);
                e.SetValue(Canvas.TopProperty, yCoverGlare - shiftY);
                e.Fill = this.CoverReflectionBrush();
                c.Children.Add(e);
                // Clipping to the slice geometry keeps the part of the ellipse outside this slice
                // from being drawn.
                c.Clip = this.ComputeSliceGeometry();
            }
            return c;
        }

        Brush CoverReflectionBrush()
        {
            // A vertical white gradient from alpha 32 down to alpha 8; the explicit StartPoint and
            // EndPoint set below replace the direction given by the angle argument.
            var brush = new LinearGradientBrush(new GradientStopCollection 
            {
                new GradientStop
                {
                    Color = Color.FromArgb(32, 255, 255, 255),
                    Offset = 0
                 },
                new GradientStop
                 {
                    Color = Color.FromArgb(8, 255, 255, 255),
                    Offset = 1
                }
            }, 0);
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);
            return brush;
        }
        #endregion shapes definitions
    }
}
