/*
 * Renders one 3D doughnut or pie slice into a shared BitmapBuilder instead of building an element.
 * PrepareForBuilding fixes the perspective mapping and a vertical shift. ComputeCrossSectionPoints
 * then builds a six-point radial profile of the slice at any angle. RenderTop sweeps that profile
 * across sample angles as quadrilateral strips, and RenderSides uses it for the two flat end
 * faces. Both take a farPart flag so far geometry can be drawn apart from near geometry, and only
 * the far pass of RenderTop rebuilds the hit-test outline.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    internal class DataPointDoughnut3DVisualBuilder : DataPointVisualBuilder
    {
        /// <summary>
        /// Null until RenderTop has run with farPart set; only that pass rebuilds it.
        /// </summary>
        private MultiPolygon hitTestPolygon;
        Mapping map;
        double sliceThickness;
        /// <summary>
        /// Bevel size: the top corners of the cross-section are cut back by this amount in both
        /// radius and height.
        /// </summary>
        double e = 4.0;
        /// <summary>
        /// Inner and outer top-edge points (profile points 2 and 3), gathered in angle order during
        /// the far pass and joined into the hit-test outline.
        /// </summary>
        Collection<Point> topPolygon1 = new Collection<System.Windows.Point>();
        Collection<Point> topPolygon2 = new Collection<System.Windows.Point>();
        /// <summary>
        /// Subtracted from every mapped Y so the slice sits vertically centered in the pie chart
        /// height.
        /// </summary>
        double yShift;

        internal DataPointDoughnut3DVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void PrepareForBuilding()
        {
            base.PrepareForBuilding();

            map = Series.Mapping;
            sliceThickness = PieThickness;

            // The midpoint between the near outer edge at the base and the far outer edge at full
            // thickness is moved to half the pie height. For example, mapped Ys 300 and 100
            // average 200, and a height of 300 gives yShift 50, so 200 becomes 150.
            Point center = SliceCenter();
            double r1 = DataPoint.R1;
            Point a = map.MapPerspective(center.X, center.Y + r1, 0.0);
            Point b = map.MapPerspective(center.X, center.Y - r1, sliceThickness);
            double avgY = (a.Y + b.Y) * 0.5;
            yShift = avgY - Series.OwningChart.Coordinates.PieChartHeight * 0.5;
        }

        /// <summary>
        /// Produces no element; this slice is drawn only through RenderTop and RenderSides.
        /// </summary>
        internal override void BuildMainVisual()
        {
        }

        internal override MultiPolygon HitTestPolygon()
        {
            return hitTestPolygon;
        }

        internal void RenderTop(BitmapBuilder bmbBack, bool farPart, Collection<double> angles)
        {
            DataPoint dp = DataPoint;
            Color color = dp.ActualColor;
            double angleDeg = dp.ActualAngle0;
            double angleDeg1 = dp.ActualAngle1;

            const int singlePointCount = 6;
            Point[] cross0 = new Point[singlePointCount];
            SizeF[] size0 = new SizeF[singlePointCount];
            Point[] cross1 = new Point[singlePointCount];
            SizeF[] size1 = new SizeF[singlePointCount];

            // Only the far pass resets the top-edge lists, so a near pass keeps the far pass's
            // hit-test data.
            if (farPart)
            {
                topPolygon1.Clear();
                topPolygon2.Clear();
            }
            bool needsRendering;
            for (int i = 0; i < angles.Count; ++i)
            {

                double da = angles[i];
                // Bounds are inclusive, so a sample equal to either slice edge is drawn. Samples
                // outside the slice are skipped and leave cross0 unchanged.
                needsRendering = angleDeg <= da && da <= angleDeg1;
                if (needsRendering)
                {
                    int pointCount = ComputeCrossSectionPoints(cross1, size1, angles[i]);
                    if (farPart)
                    {
                        topPolygon1.Add(cross1[2]);
                        topPolygon2.Add(cross1[3]);
                    }
                    if (i > 0)
                    {
                        double aPrev = angles[i - 1];
                        // A strip needs both neighbouring samples inside the slice, so that cross0
                        // holds the previous sample's profile. With fewer than two in-range
                        // samples, nothing is drawn.
                        if (angleDeg <= aPrev && aPrev <= angleDeg1)
                        {
                            // In the near pass a strip is drawn only when the outer point (index
                            // 4) moved right in X since the previous sample; the far pass draws
                            // every strip.
                            if (farPart || cross1[4].X > cross0[4].X)
                            {
                                // One quadrilateral per adjacent pair of profile points, five in
                                // all, each with its matching direction vectors.
                                for (int k = 0; k < pointCount - 1; ++k)
                                {
                                    bmbBack.DrawQuadrilateral(cross1[k], cross1[k + 1], cross0[k + 1], cross0[k],
                                        size0[k], size0[k + 1], size1[k + 1], size1[k],
                                        color);
                                }
                            }
                        }
                    }
                    for (int i1 = 0; i1 < cross0.Length; ++i1)
                    {
                        cross0[i1].X = cross1[i1].X;
                        cross0[i1].Y = cross1[i1].Y;
                        size0[i1].Width = size1[i1].Width;
                        size0[i1].Height = size1[i1].Height;
                    }
                }
            }
            if (farPart)
            {
                CreateHitTestPolygon();
            }
        }

        internal void RenderSides(BitmapBuilder bmb, bool farPart)
        {
            DataPoint dp = DataPoint;
            double shift = dp.Shift;
            double angleDeg0 = dp.ActualAngle0;
            double angleDeg1 = dp.ActualAngle1;
            double avgAngle = 0.5 * (angleDeg0 + angleDeg1);
            Point cp = dp.Series.OwningChart.PieCenter;
            double cosAvg = Math.Cos(avgAngle * Math.PI / 180.0);
            double sinAvg = Math.Sin(avgAngle * Math.PI / 180.0);
            double cx = cp.X;
            double cy = cp.Y;
            Color color = dp.ActualColor;

            // Each end face is drawn in one pass only: the far pass when the bisector's sine is
            // positive, the near pass when it is negative. A sine of exactly zero draws neither.
            bool needsRendering = farPart && sinAvg > 0 || !farPart && sinAvg < 0;
            if (needsRendering)
            {
                const int singlePointCount = 6;
                Point[] cross = new Point[singlePointCount];
                SizeF[] size = new SizeF[singlePointCount];
                double angle;
                // The start face uses the direction at angle0 - 90 degrees. The end face uses
                // angle1 + 90 and lists its points in reverse, so the two faces point away from
                // the slice on opposite sides.
                angle = (angleDeg0 - 90) * Math.PI / 180.0;
                ComputeCrossSectionPoints(cross, size, angleDeg0);
                bmb.DrawConvexPolygon(cross, new SizeF((float)Math.Cos(angle), (float)Math.Sin(angle)), color);

                angle = (angleDeg1 + 90) * Math.PI / 180.0;
                ComputeCrossSectionPoints(cross, size, angleDeg1);
                bmb.DrawConvexPolygon(new Point[] {
                            cross[5],
                            cross[4],
                            cross[3],
                            cross[2],
                            cross[1],
                            cross[0],
                        }
                , new SizeF((float)Math.Cos(angle), (float)Math.Sin(angle)), color);
            }
        }

        /// <summary>
        /// Returns the pie center pushed out by Shift along the slice bisector. Angles 0 and 90
        /// with shift 10 give an offset of about (7.07, 7.07).
        /// </summary>
        Point SliceCenter()
        {
            double shift = DataPoint.Shift;
            double angleDeg0 = DataPoint.ActualAngle0;
            double angleDeg1 = DataPoint.ActualAngle1;
            double avgAngle = 0.5 * (angleDeg0 + angleDeg1);
            Point cp = DataPoint.Series.OwningChart.PieCenter;
            double cosAvg = Math.Cos(avgAngle * Math.PI / 180.0);
            double sinAvg = Math.Sin(avgAngle * Math.PI / 180.0);
            double cx = cp.X + shift * cosAvg;
            double cy = cp.Y + shift * sinAvg;
            return new Point(cx, cy);
        }

        internal double PieThickness
        {
            get
            {
                return Series.ActualPieThickness;
            }
        }

        /// <summary>
        /// Fills p with six mapped profile points at angleDeg: inner base, inner side below the
        /// bevel, inner top, outer top, outer side below the bevel and outer base. When R0 is 0,
        /// points 1 and 2 collapse to the center at full height, giving a pie wedge. v gets a
        /// direction perpendicular to the radius for each point: negated and scaled by 0.8 on the
        /// inner side, zero on the two top points, and +0.8 on the outer side. Both arrays need six
        /// entries.
        /// </summary>
        int ComputeCrossSectionPoints(Point[] p, SizeF[] v, double angleDeg)
        {
            const int singlePointCount = 6;

            Point center = SliceCenter();
            double radiusCenter = DataPoint.R0;
            double radiusOuter = DataPoint.R1;
            double h = PieThickness;
            float farOutCoef = 0.8f;
            float nearOutCoef = 0.0f;
            double cx = center.X;
            double cy = center.Y;
            double cosAngle = Math.Cos(angleDeg * Math.PI / 180.0);
            double sinAngle = Math.Sin(angleDeg * Math.PI / 180.0);
            double cosPerp = Math.Cos((angleDeg - 90) * Math.PI / 180.0);
            double sinPerp = Math.Sin((angleDeg - 90) * Math.PI / 180.0);
            p[0] = MapPerspective(cx + cosAngle * radiusCenter, cy + sinAngle * radiusCenter, 0.0);
            if (radiusCenter == 0.0)
            {
                p[1] = MapPerspective(cx + cosAngle * radiusCenter, cy + sinAngle * radiusCenter, h);
                p[2] = MapPerspective(cx + cosAngle * radiusCenter, cy + sinAngle * radiusCenter, h);
            }
            else
            {
                p[1] = MapPerspective(cx + cosAngle * radiusCenter, cy + sinAngle * radiusCenter, h - e);
                p[2] = MapPerspective(cx + cosAngle * (radiusCenter + e), cy + sinAngle * (radiusCenter + e), h);
            }
            p[3] = MapPerspective(cx + cosAngle * (radiusOuter - e), cy + sinAngle * (radiusOuter - e), h);
            p[4] = MapPerspective(cx + cosAngle * radiusOuter, cy + sinAngle * radiusOuter, h - e);
            p[5] = MapPerspective(cx + cosAngle * radiusOuter, cy + sinAngle * radiusOuter, 0.0);
            v[0] = new SizeF((float)(-cosPerp * farOutCoef), (float)(-sinPerp * farOutCoef));
            v[1] = new SizeF((float)(-cosPerp * farOutCoef), (float)(-sinPerp * farOutCoef));
            v[2] = new SizeF((float)(-cosPerp * nearOutCoef), (float)(-sinPerp * nearOutCoef));
            v[3] = new SizeF((float)(cosPerp * nearOutCoef), (float)(sinPerp * nearOutCoef));
            v[4] = new SizeF((float)(cosPerp * farOutCoef), (float)(sinPerp * farOutCoef));
            v[5] = new SizeF((float)(cosPerp * farOutCoef), (float)(sinPerp * farOutCoef));
            return singlePointCount;
        }

        /// <summary>
        /// Needs map and yShift from PrepareForBuilding to be set first.
        /// </summary>
        Point MapPerspective(double x, double y, double h)
        {
            Point result = map.MapPerspective(x, y, h);
            return new Point(result.X, result.Y - yShift);
        }

        /// <summary>
        /// Walks the inner top edge forward and the outer edge backward to form one closed ring.
        /// Each Y is flipped against the pie height, so Y 40 with height 300 becomes 260.
        /// </summary>
        void CreateHitTestPolygon()
        {
            double yMax = DataPoint.Chart.Coordinates.PieChartHeight;
            SinglePolygon mask = new SinglePolygon();
            for (int i = 0; i < topPolygon1.Count; ++i)
            {
                Point p = topPolygon1[i];
                mask.Add(new Point(p.X, yMax - p.Y));
            }
            for (int i = 0; i < topPolygon2.Count; ++i)
            {
                Point p = topPolygon2[topPolygon2.Count - i - 1];
                mask.Add(new Point(p.X, yMax - p.Y));
            }
            hitTestPolygon = new MultiPolygon(mask);
        }

        internal override Point Relative2Device(double xRelative, double yRelative, double z)
        {
            // Refreshes map and yShift so the result holds even before any build.
            PrepareForBuilding();
            Mapping map = Series.OwningChart.Mapping;
            Point target0 = Relative2Target(xRelative, yRelative);
            Point result = MapPerspective(target0.X, target0.Y, z);
            return new Point(result.X, Series.OwningChart.Coordinates.PieChartHeight - result.Y);
        }

        /// <summary>
        /// xRelative interpolates the radius from R0 to R1, and yRelative interpolates the angle
        /// from ActualAngle0 to ActualAngle1, about the shifted center. For example, R0 20, R1 60
        /// and xRelative 0.5 give radius 40.
        /// </summary>
        internal Point Relative2Target(double xRelative, double yRelative)
        {
            Mapping map = Series.OwningChart.Mapping;

            double r = xRelative * DataPoint.R1 + (1 - xRelative) * DataPoint.R0;
            double shift = DataPoint.Shift;
            double angleAvg = (DataPoint.ActualAngle0 + DataPoint.ActualAngle1) / 2;
            double angle = yRelative * DataPoint.ActualAngle1 + (1 - yRelative) * DataPoint.ActualAngle0;
            Point center = Series.OwningChart.PieCenter;
            double cAvg = center.X + shift * Math.Cos(angleAvg * Math.PI / 180.0);
            double sAvg = center.Y + shift * Math.Sin(angleAvg * Math.PI / 180.0);
            double cx = cAvg + r * Math.Cos(angle * Math.PI / 180.0);
            double cy = sAvg + r * Math.Sin(angle * Math.PI / 180.0);
            return new Point(cx, cy);
        }
    }
}
