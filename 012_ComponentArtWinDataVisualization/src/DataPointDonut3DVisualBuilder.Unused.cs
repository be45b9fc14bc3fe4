/*
 * Builds the faces of one slice of a three-dimensional doughnut from a shared list of sample
 * angles. CreatePolygons fills four parallel point lists, one entry per sample angle inside the
 * slice: the inner and outer arcs at the top and at the base. It also rebuilds the cached hit-test
 * outline from those lists. The Render methods then draw the top, the radial end walls, the curved
 * inner and outer walls and a shadow onto canvases the caller passes in, so CreatePolygons must
 * run before any of them. The farPart flag selects faces for a far or a near pass, so the two sets
 * can be drawn separately.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    class DataPointDonut3DVisualBuilder : DataPointVisualBuilder
    {
        /// <summary>
        /// Top-face outline, built by CreatePolygons or on the first HitTestPolygon call.
        /// </summary>
        MultiPolygon hitTestPolygon;

        double e = 4.00;

        /// <summary>
        /// Index i of all four lists belongs to the same sample angle. topPolygon1 is the inner
        /// radius at full thickness and topPolygon2 the outer radius at full thickness. botPolygon1
        /// and botPolygon2 are the inner and outer radii at height zero.
        /// </summary>
        Collection<Point> topPolygon1 = new Collection<Point>();
        Collection<Point> topPolygon2 = new Collection<Point>();
        Collection<Point> botPolygon1 = new Collection<Point>();
        Collection<Point> botPolygon2 = new Collection<Point>();

        internal DataPointDonut3DVisualBuilder(DataPoint dataPoint)
            :base(dataPoint)
        {
        }

        internal override void PrepareForBuilding()
        {
            base.PrepareForBuilding();

        }

        internal override void BuildMainVisual()
        {
        }

        /// <summary>
        /// If CreatePolygons has not run yet, the lists are empty and the cached outline has no
        /// points. Only CreatePolygons refreshes it after that.
        /// </summary>
        internal override MultiPolygon HitTestPolygon()
        {
            if (hitTestPolygon == null)
                CreateHitTestPolygon();
            return hitTestPolygon;
        }

        /// <summary>
        /// Returns the device x of the points at angles 180 and 0 on the outer or inner circle, at
        /// base height and with this slice's shift. Used as an absolute gradient span, so the
        /// shading is laid across the full width of that circle rather than across the slice.
        /// </summary>
        internal void GetGradientRange(bool outerSide, out double x0, out double x1)
        {
            var mapping = Series.CoordinatesMapping;

            var r0 = DataPoint.R0;
            var r1 = DataPoint.R1;
            var a = 0.5 * (DataPoint.ActualAngle0 + DataPoint.ActualAngle1);
            var p0 = mapping.PieDevicePoint(outerSide ? r1 : r0, 180, 0, a, DataPoint.Shift);
            var p1 = mapping.PieDevicePoint(outerSide ? r1 : r0,   0, 0, a, DataPoint.Shift);
            x0 = p0.X;
            x1 = p1.X;
        }
 
        /// <summary>
        /// Only sample angles inside [ActualAngle0, ActualAngle1], ends included, become points,
        /// and they keep their list order; the rendering code treats consecutive entries as
        /// neighbours along the arc. If a slice boundary is not in the list, the faces start or end
        /// at the nearest sample inside the slice. With samples every 10 degrees and a slice from
        /// 30 to 75, the points sit at 30, 40, 50, 60 and 70.
        /// </summary>
        internal void CreatePolygons(Collection<double> angles)
        {
            // ----- Retrieve boundaries
            double angle0 = this.DataPoint.ActualAngle0;
            double angle1 = this.DataPoint.ActualAngle1;

            // ----- Erase collections
            this.topPolygon1.Clear();
            this.topPolygon2.Clear();
            this.botPolygon1.Clear();
            this.botPolygon2.Clear();

            // ----- Get access to the coordinate mapping
            var mapping = this.Series.CoordinatesMapping;

            // ----- Retrieve radii
            var r0 = this.DataPoint.R0;  // inner
            var r1 = this.DataPoint.R1;  // outer

            // The pie thickness espressed in device units
            var pieThickness = mapping.ActualPieThickness;

            // ----- Compute middle angle
            double a = 0.5 * (DataPoint.ActualAngle0 + DataPoint.ActualAngle1);
            // Every point is moved by the shift along the middle angle a, so the whole slice moves
            // out as one piece.
            double shift = DataPoint.Shift;

            for (int i = 0; i < angles.Count; i++)
            {
                double angle = angles[i];

                // Skip this one if not in bounds
                if (angle < angle0 || angle > angle1)
                    continue;

                // Compute points
                var p0 = mapping.PieDevicePoint(r0, angles[i],           0, a, shift);
                // Height 0 is the base and pieThickness the top, so p0..p3 are inner-base,
                // inner-top, outer-top and outer-base.
                var p1 = mapping.PieDevicePoint(r0, angles[i], pieThickness, a, shift);
                var p2 = mapping.PieDevicePoint(r1, angles[i], pieThickness, a, shift);
                var p3 = mapping.PieDevicePoint(r1, angles[i],           0, a, shift);

                // Add polygon
                this.topPolygon1.Add(p1);
                this.topPolygon2.Add(p2);
                this.botPolygon1.Add(p0);
                this.botPolygon2.Add(p3);
            }

            // ----- Create also the hit-test polygon based upon these data
            this.CreateHitTestPolygon();
        }

        /// <summary>
        /// The top face outline runs along the inner arc forward, then along the outer arc
        /// backward, forming a closed ring segment. The 1-unit stroke in the fill colour paints
        /// slightly beyond that outline.
        /// </summary>
        internal void RenderPointTop(Canvas canvas)
        {
            // Render top
            PointCollection points = new PointCollection();
            for (int i = 0; i <= topPolygon1.Count - 1; i++)
                points.Add(topPolygon1[i]);
            for (int i = 0; i <= topPolygon1.Count - 1; i++)
                points.Add(topPolygon2[(topPolygon1.Count - 1) - i]);

            // Create brush for the top
            Color c = this.DataPoint.ActualColor;

            // Draw the top polygon
            Brush brush =
                new SolidColorBrush(c);
            canvas.Children.Add(new Polygon
            {
                Points = points,
                Fill = brush,
                Stroke = brush,
                StrokeThickness=1
            });

        }

        /// <summary>
        /// Draws the flat radial walls at the slice's first and last sample angles. At least two
        /// samples are needed, because the direction the outer top edge moves between neighbouring
        /// samples decides which pass draws a wall. The X of the inner and outer top corners at
        /// that end is a second test. Each wall is the quad top-inner, top-outer, bottom-outer,
        /// bottom-inner.
        /// </summary>
        internal void RenderPointSide(Canvas canvas, bool farPart)
        {
            // ----- Bail out if there are no sides to render
            if (this.topPolygon2.Count < 2)
                return;

            // ----- Compute index of the last entry
            int lastPolygon = this.topPolygon1.Count - 1;

            // ----- Render the side before the wall?
            if (farPart)
            {
                // ----- Render first side?
                if (this.topPolygon2[0].X > this.topPolygon2[1].X)
                    if (this.topPolygon2[0].X > this.topPolygon1[0].X)
                        this.RenderDataPointSide(
                            canvas,
                            this.topPolygon1[0], this.topPolygon2[0],
                            this.botPolygon2[0], this.botPolygon1[0]);

                // ----- Render last side?
                if (this.topPolygon2[lastPolygon - 1].X > this.topPolygon2[lastPolygon].X)
                    if (this.topPolygon1[lastPolygon].X > this.topPolygon2[lastPolygon].X)
                        this.RenderDataPointSide(
                            canvas,
                            this.topPolygon1[lastPolygon], this.topPolygon2[lastPolygon],
                            this.botPolygon2[lastPolygon], this.botPolygon1[lastPolygon]);
            }
            else
            {
                // ----- Render first side?
                if (this.topPolygon2[0].X < this.topPolygon2[1].X)
                    if (this.topPolygon1[0].X < this.topPolygon2[0].X)
                        this.RenderDataPointSide(
                            canvas,
                            this.topPolygon1[0], this.topPolygon2[0],
                            this.botPolygon2[0], this.botPolygon1[0]);

                // ----- Render last side?
                if (this.topPolygon2[lastPolygon - 1].X < this.topPolygon2[lastPolygon].X)
                    if (this.topPolygon1[lastPolygon].X > this.topPolygon2[lastPolygon].X)
                        this.RenderDataPointSide(
                            canvas,
                            this.topPolygon1[lastPolygon], this.topPolygon2[lastPolygon],
                            this.botPolygon2[lastPolygon], this.botPolygon1[lastPolygon]);
            }
        }

        /// <summary>
        /// The near pass draws the outer wall and the far pass the inner wall. A run of samples is
        /// drawn when the outer top edge moves strictly rightward (near pass) or strictly leftward
        /// (far pass). Each run becomes one polygon of its top points followed by base points in
        /// reverse. Example, near pass with outer X 10, 20, 30: one run covers all three, giving
        /// top 0, 1, 2 then base 2, 1, 0. With X 30, 20 the first step breaks at once, nothing is
        /// drawn, and i0 moves on.
        /// </summary>
        internal void RenderPointFront(Canvas canvas, bool farPart)
        {
            // ----- Bail out if there are no sides to render
            if (this.topPolygon2.Count < 2)
                return;

            // ----- Compute index of the last entry
            int lastPolygon = this.topPolygon2.Count - 1;

            // Choose the section of the outer surface that is visible
            var pathPoints = farPart ? this.topPolygon1 : this.topPolygon2;
            var botPoints = farPart ? this.botPolygon1 : this.botPolygon2;

            // ----- Loop over the surface, adding together fragments that happen to be visible
            var points = new Collection<Point>();
            // i0 only ever advances to i1, which is at least i0 + 1, so the loop always ends.
            for (int i0 = 0; i0 < lastPolygon; )
            {
                // Find a group of visible pie sections
                int i1 = i0 + 1;
                for (; i1 <= lastPolygon; i1++)
                {
                    if (farPart ? this.topPolygon2[i1].X >= this.topPolygon2[i1 - 1].X
                                : this.topPolygon2[i1].X <= this.topPolygon2[i1 - 1].X)
                        break;
                    // A run's first point is added only once the run has at least one qualifying
                    // step.
                    if (points.Count == 0)
                        points.Add(pathPoints[i1 - 1]);
                    points.Add(pathPoints[i1]);
                    if (i1 == lastPolygon)
                        break;
                }

                // ----- Did we successfuly collected a front or back polygon?
                if (points.Count > 0)
                {
                    // Add vertices from bottom polygons
                    for (int i2 = i0 + points.Count - 1; i2 >= i0; i2--)
                        points.Add(botPoints[i2]);
                    this.RenderDataPointFront(canvas, points, farPart);
                    // Cleared so the next run starts a new polygon.
                    points.Clear();
                }
                i0 = i1;
            }
        }

        /// <summary>
        /// Fills the wall with a solid colour darkened by a ColorShift with a brightness shift of
        /// -0.20, so end walls look shaded against the top.
        /// </summary>
        internal void RenderDataPointSide(Canvas canvas,
            Point P0, Point P1, Point P2, Point P3)
        {
            Color c = this.DataPoint.ActualColor;

            // Create polygon corners collection
            var points = new PointCollection();
            points.Add(P0);
            points.Add(P1);
            points.Add(P2);
            points.Add(P3);

            // Darken that in order to decorate side fragments with it
            var shift = new ColorShift() { BrightnessShift = -0.20 };

            var gradientBrush =
                new SolidColorBrush(shift.ApplyOn(c));

            // Create and render the polygon
            var polygon = new Polygon
            {
                Points = points,
                Fill = gradientBrush
            };
            canvas.Children.Add(polygon);
        }

        /// <summary>
        /// Builds a horizontal gradient by applying a ColorShiftStopCollection specification to the
        /// slice colour; the front and back specifications differ in one token. Start and end are
        /// swapped in the far pass, so the gradient is mirrored on the inner wall.
        /// </summary>
        private Brush GetDataPointGradient(bool frontSide, bool farPart)
        {
            // ----- Retrieve color value and setup gradient direction
            Color c = this.DataPoint.ActualColor;

            // ----- Create gradient stop brush for both sides
            ColorShiftStopCollection shifts;
            if (frontSide)
                shifts = new ColorShiftStopCollection(
                        "12 B-20 27 B60 S50 45 75 B-30 S25 100 B-30 S-40");
            else
                shifts = new ColorShiftStopCollection(
                        "12 B-20 27 B100 S50 45 75 B-30 S25 100 B-30 S-40");

            // ----- Create connections between colors
            GradientStopCollection stops = shifts.GradientStopCollection(c);

            // ----- Create the brush
            double x0, x1;
            // The near pass spans the outer circle and the far pass the inner one, matching the
            // wall each pass draws.
            this.GetGradientRange(!farPart, out x0, out x1);
            // Absolute mapping puts StartPoint and EndPoint in device units, so every slice's wall
            // on the same circle shares one continuous gradient.
            var gradient = new LinearGradientBrush
            {
                GradientStops = stops,
                StartPoint = new Point(farPart ? x1 : x0, 0),
                EndPoint = new Point(farPart ? x0 : x1, 0),
                MappingMode = BrushMappingMode.Absolute
            };
            return gradient;
        }

        /// <summary>
        /// Copies the contour into a PointCollection for the Polygon. Bevel joins stop the 1-unit
        /// stroke from forming long miter spikes at the sharp corners of thin wall strips.
        /// </summary>
        private void RenderDataPointFront(Canvas canvas,
            Collection<Point> contour, bool farPart)
        {
            // Create collection for points
            var points = new PointCollection();
            for (int i = 0; i < contour.Count; i++)
                points.Add(contour[i]);

            var brush =
                this.GetDataPointGradient(true, farPart);
            // Create a polygon out of it
            var polygon = new Polygon
            {
                Points = points,
                Fill = brush,
                Stroke = brush,
                StrokeThickness = 1,
                StrokeLineJoin = PenLineJoin.Bevel
            };
            canvas.Children.Add(polygon);
        }

        /// <summary>
        /// Draws a gray copy of the base outline, inner arc forward and outer arc backward, offset
        /// 2 units right and 1 unit up on screen. A null canvas draws nothing.
        /// </summary>
        internal void RenderShadow(Canvas shadowCanvas)
        {
            if (shadowCanvas == null || botPolygon1.Count == 0)
                return;

            double xShift = 2;
            double yShift = -1;

            // Create polygon
            Polygon polygon = new Polygon
            {
                Fill = new SolidColorBrush(Colors.Gray),
            };

            for (int i = 0; i < botPolygon1.Count; i++)
            {
                var pt = botPolygon1[i];
                polygon.Points.Add(new Point(pt.X + xShift, pt.Y + yShift));
            }

            var v = botPolygon2[botPolygon2.Count - 1];
            for (int i = 0; i < botPolygon2.Count; i++)
            {
                var pt = botPolygon2[botPolygon2.Count - i - 1];
                polygon.Points.Add(new Point(pt.X + xShift, pt.Y + yShift));
            }

            var p = botPolygon1[0];

            // Render the shadow
            shadowCanvas.Children.Add(polygon);
        }

        /// <summary>
        /// Reads the series value; CreatePolygons and Relative2Device use the mapping's
        /// ActualPieThickness instead.
        /// </summary>
        internal double PieThickness
        {
            get { return this.Series.ActualPieThickness; }
        }

        /// <summary>
        /// Uses the same top-face outline as RenderPointTop, so only the top surface responds to
        /// hit tests, not the walls below it.
        /// </summary>
        private void CreateHitTestPolygon()
        {
            // ----- Create multipolygon collection
            var polygon = new SinglePolygon();

            // ----- Loop over point collection in forward direction
            for (int i0 = 0; i0 < this.topPolygon1.Count; i0++)
            {
                var p = this.topPolygon1[i0];
                polygon.Add(new Point(p.X, p.Y));
            }

            // ----- Loop over point collection in backward direction
            for (int i0 = 0; i0 < this.topPolygon2.Count; i0++)
            {
                var p = this.topPolygon2[this.topPolygon2.Count - i0 - 1];
                polygon.Add(new Point(p.X, p.Y));
            }

            // ----- Yield resulting multi polygon
            this.hitTestPolygon = new MultiPolygon(polygon);
        }

        /// <summary>
        /// Uses the same blending as the flat builder: xRelative moves from R0 to R1 and yRelative
        /// from the start angle to the end angle. z is passed straight through as the height above
        /// the base. PieDevicePoint already yields device coordinates, so no y flip follows.
        /// </summary>
        internal override Point Relative2Device(
            double xRelative, double yRelative, double z)
        {
            // Prepare variables
            var m = this.Series.CoordinatesMapping;
            var r0 = this.DataPoint.R0;
            var r1 = this.DataPoint.R1;
            var h = m.ActualPieThickness;

            // Compute angle
            double a = (this.DataPoint.ActualAngle0 + this.DataPoint.ActualAngle1) * 0.5;
            double shift = this.DataPoint.Shift;

            double r = xRelative * r1 + (1 - xRelative) * r0;
            double angle = yRelative * this.DataPoint.ActualAngle1 + (1 - yRelative) * this.DataPoint.ActualAngle0;
            return m.PieDevicePoint(r, angle, z, a, shift);
        }

    }
}
