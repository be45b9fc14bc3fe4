namespace ComponentArt.Win.DataVisualization.Charting {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Collections.ObjectModel;


	/// <summary>
	/// Data point visual creator for 3d donut chart.
	/// </summary>
	internal class DataPointDonut3DVisualBuilder : DataPointVisualBuilder {

		private MultiPolygon hitTestPolygon;
		private MultiPolygon bottomPolygon;
		/// <summary>
		/// Inset used by ComputeCrossSectionPoints. The four top-corner points sit this far in from
		/// the slice's radial edges and from its top face.
		/// </summary>
		private double e = 4;

		private Collection<Point> topPolygon1 = new Collection<Point>();
		private Collection<Point> topPolygon2 = new Collection<Point>();
		private Collection<Point> botPolygon1 = new Collection<Point>();
		private Collection<Point> botPolygon2 = new Collection<Point>();

		/// <summary>
		/// Initializes the creator.
		/// </summary>
		/// <param name="dataPoint">Data point for which this creator creates visual.</param>
		internal DataPointDonut3DVisualBuilder(DataPoint dataPoint)
			: base(dataPoint) {
		}

		internal override void PrepareForBuilding() {
			base.PrepareForBuilding();
		}


		/// <summary>
		/// Creates main visual
		/// </summary>
		internal override void BuildMainVisual() {
		}


		/// <summary>
		/// Returns the polygon used for hit testing.
		/// </summary>
		/// <returns>Polygon for hit test</returns>
		internal override MultiPolygon HitTestPolygon() {
			// The hit-test polygon is built lazily here, but the far pass of RenderTop rebuilds
			// it. If this is called before that pass, the outline lists are empty and the polygon
			// has no points.
			if (hitTestPolygon == null) {
				CreateHitTestPolygon();
			}
			return hitTestPolygon;
		}



		internal void RenderTop(BitmapBuilder bmbBack, bool farPart, Collection<double> angles) {


			DataPoint dataPoint = this.DataPoint;

			Color color = dataPoint.ActualColor;

			double angle0 = dataPoint.ActualAngle0;
			double angle1 = dataPoint.ActualAngle1;

			Point[] prevPoints = new Point[6];
			SizeF[] prevStripeHeights = new SizeF[6];
			Point[] points = new Point[6];
			SizeF[] stripeHeights = new SizeF[6];

			// Only the far pass resets and collects the outline points, and the near pass reuses
			// them. The far pass must therefore run first for each build. The shadow, hit-test and
			// bottom polygons all read these lists.
			if (farPart) {
				topPolygon1.Clear();
				topPolygon2.Clear();
				botPolygon1.Clear();
				botPolygon2.Clear();
			}

			// A strip joins each angle to the previous list entry. Only consecutive entries that
			// both lie inside [angle0, angle1] produce a strip.
			for (int i = 0; i < angles.Count; i++) {
				double alpha = angles[i];
				if (angle0 <= alpha && alpha <= angle1) {

					int n = ComputeCrossSectionPoints(points, stripeHeights, angles[i]);
					if (farPart) {
						topPolygon1.Add(points[2]);
						topPolygon2.Add(points[3]);
						botPolygon1.Add(points[0]);
						botPolygon2.Add(points[5]);
					}

					// The strip is drawn only when the previous angle was also inside the slice,
					// so that prevPoints hold that angle's cross-section.
					if (i > 0 && angle0 <= angles[i - 1] && angles[i - 1] <= angle1) {

						// The far pass draws every strip. The near pass draws only strips where
						// point 4 has a larger X than at the previous angle.
						if (farPart || points[4].X > prevPoints[4].X) {
							for (int k = 0; k < n - 1; k++) {
								bmbBack.DrawQuadrilateral(
									prevPoints[k],
									prevPoints[k + 1],
									points[k + 1],
									points[k],
									prevStripeHeights[k],
									prevStripeHeights[k + 1],
									stripeHeights[k + 1],
									stripeHeights[k],
									color);
							}
						}
					}

					// now copy current arrays into previous ones
					for (int j = 0; j < prevPoints.Length; j++) {
						prevPoints[j].X = points[j].X;
						prevPoints[j].Y = points[j].Y;
						prevStripeHeights[j].Width = stripeHeights[j].Width;
						prevStripeHeights[j].Height = stripeHeights[j].Height;
					}

				}
			}

			// The outlines are complete only after the far pass, so the hit-test and bottom
			// polygons are rebuilt only then.
			if (farPart) {
				CreateHitTestPolygon();
				CreateBottomPolygon();
			}
		}





		internal void RenderShadow(Canvas shadowCanvas) {
			if (shadowCanvas != null && botPolygon1.Count > 0) {
				// The shadow is offset from the bottom outline by 2 to the right and 1 up, in
				// device units.
				double x = 2, y = -1;
				Polygon polygon = new Polygon() {Fill = new SolidColorBrush(Colors.Gray)};

				// The inner bottom edge goes forward, then the outer bottom edge in reverse, so
				// the points form one closed ring. Both lists must have been filled by the far
				// pass of RenderTop.
				for (int i = 0; i < botPolygon1.Count; i++) {
					Point p = botPolygon1[i];
					polygon.Points.Add(new Point(p.X + x, p.Y + y));
				}
				Point p2 = botPolygon2[botPolygon2.Count - 1];
				for (int j = 0; j < botPolygon2.Count; j++) {
					Point p1 = botPolygon2[botPolygon2.Count - j - 1];
					polygon.Points.Add(new Point(p1.X + x, p1.Y + y));
				}
				p2 = botPolygon1[0];

				shadowCanvas.Children.Add(polygon);
			}

		}

		internal void RenderSides(BitmapBuilder bmb, bool farPart) {

            DataPoint dataPoint = this.DataPoint;

            double shift = dataPoint.Shift;

            double angle0 = dataPoint.ActualAngle0;
			double angle1 = dataPoint.ActualAngle1;



			// The sign of the mean angle's sine decides which pass draws the end faces. With a
			// sine of exactly 0, both passes run and each draws the end faces on its own side.
			double meanAngle = 0.5 * (angle0 + angle1);

			double sinM = Math.Sin(meanAngle * Math.PI / 180d);

			Color color = dataPoint.ActualColor;

			if (farPart && sinM >= 0 || !farPart && sinM <= 0) {

				Point[] points = new Point[6];
				SizeF[] stripeHeights = new SizeF[6];

				// Normalizes inputs down to -360 into [0, 360). For example, -30 becomes 330 and
				// 400 becomes 40.
				angle0 = (angle0 + 360d) % 360d;
				angle1 = (angle1 + 360d) % 360d;

				double angleDeg;

				angleDeg = 0;

				// Each end face is drawn in the far pass when its angle lies in [0, 180], and in
				// the near pass when it lies in (180, 360).
				if (farPart && 0 <= angle0 && angle0 <= 180 ||
					!farPart && 180 < angle0 && angle0 < 360) {
					// angleDeg holds radians here. The angle0 face normal points at angle0 - 90
					// and the angle1 face normal at angle1 + 90, so both point away from the
					// slice. The angle0 points are passed in reverse order.
					angleDeg = Math.PI / 180d * (angle0 - 90);
					ComputeCrossSectionPoints(points, stripeHeights, angle0);

					bmb.DrawConvexPolygon(
						new Point[] { points[5], points[4], points[3], points[2], points[1], points[0] },
						new SizeF(Math.Cos(angleDeg), Math.Sin(angleDeg)), // normal
						color);
				}

				if (farPart && 0 <= angle1 && angle1 <= 180 ||
					!farPart && 180 < angle1 && angle1 < 360) {

					angleDeg = Math.PI / 180d * (angle1 + 90);
					ComputeCrossSectionPoints(points, stripeHeights, angle1);

					bmb.DrawConvexPolygon(
						points,
						new SizeF(Math.Cos(angleDeg), Math.Sin(angleDeg)), // normal
						color);
				}
			}
		}

		/// <summary>
		/// Returns the pie center moved outward by Shift along the mean angle. Example: center
		/// (200, 150), Shift 10 and angles 0 and 180 give a mean of 90 and the point (200, 160).
		/// </summary>
		private Point SliceCenter() {
			double shift = this.DataPoint.Shift;
			double angle0 = this.DataPoint.ActualAngle0;
			double angle1 = this.DataPoint.ActualAngle1;
			double meanAngle = 0.5 * (angle0 + angle1);
			Point center = this.DataPoint.Series.CoordinatesMapping.PieCenter;

			double cosM = Math.Cos(meanAngle * Math.PI / 180d);
			double sinM = Math.Sin(meanAngle * Math.PI / 180d);

			double cx = center.X + shift * cosM;
			double cy = center.Y + shift * sinM;

			return new Point(cx, cy);
		}

		internal double PieThickness {
			get {
				return this.Series.ActualPieThickness;
			}
		}

		/// <summary>
		/// Computes cross-section of the top with a vertical plane that isdefined by angel in the chart XY-plane
		/// </summary>
		/// <param name="p">Produced cross-section. Must be at least of size [6].</param>
		/// <param name="v">Normal to the ruler given by the series at the point of the ruler. Must be at least of size [6].</param>
		/// <param name="angleDeg">Angle defining the cross-section</param>
		/// <returns>Produced number of points.</returns>
		private int ComputeCrossSectionPoints(Point[] p, SizeF[] v, double angleDeg) {

            ChartCoordinatesMapping mapping = Series.CoordinatesMapping;

            double r0 = this.DataPoint.R0;
			double r1 = this.DataPoint.R1;

			double thickness = mapping.ActualPieThickness;

			double angleM = 0.5 * (this.DataPoint.ActualAngle0 + this.DataPoint.ActualAngle1);
			double backshift = this.DataPoint.Shift;

			// Point order is inner bottom, inner top, inner top edge, outer top edge, outer top,
			// outer bottom. Callers index these positions directly. Example with r0 50, r1 100,
			// thickness 20 and e 4: points 1 to 4 sit at (50, 16), (54, 20), (96, 20) and (100,
			// 16) as (radius, height).
			p[0] = mapping.PieDevicePoint(r0, angleDeg, 0.0, angleM, backshift);
			// When there is no hole, points 1 and 2 coincide at the center top, so there is no
			// inner corner.
			if (r0 == 0) {
				p[1] = mapping.PieDevicePoint(r0, angleDeg, thickness, angleM, backshift);
				p[2] = p[1];
			}
			else {
				p[1] = mapping.PieDevicePoint(r0, angleDeg, thickness - e, angleM, backshift);
				p[2] = mapping.PieDevicePoint(r0 + e, angleDeg, thickness, angleM, backshift);
			}
			// The top face between points 2 and 3 has positive width only while r1 - r0 exceeds 2e
			// (8). When r0 is 0, the condition is that r1 exceeds 4.
			p[3] = mapping.PieDevicePoint (r1-e, angleDeg, thickness, angleM, backshift);
			p[4] = mapping.PieDevicePoint (r1, angleDeg, thickness - e, angleM, backshift);
			p[5] = mapping.PieDevicePoint (r1, angleDeg, 0.0, angleM, backshift);

			double cosAngle = Math.Cos((angleDeg - 90d) * Math.PI / 180d);
			double sinAngle = Math.Sin((angleDeg - 90d) * Math.PI / 180d);

			// The vectors have length 0.8 at the four side points and 0 at the two top points. The
			// inner points get the opposite direction from the outer ones.
			float discontX = 0, discontY = 0.8f;

			v[0] = new SizeF(-cosAngle * discontY, -sinAngle * discontY);
			v[1] = new SizeF(-cosAngle * discontY, -sinAngle * discontY);
			v[2] = new SizeF(-cosAngle * discontX, -sinAngle * discontX);
			v[3] = new SizeF(cosAngle * discontX, sinAngle * discontX);
			v[4] = new SizeF(cosAngle * discontY, sinAngle * discontY);
			v[5] = new SizeF(cosAngle * discontY, sinAngle * discontY);

			return 6;
		}

		private void CreateHitTestPolygon() {
			SinglePolygon polygon = new SinglePolygon();
			// The inner top edge goes forward, then the outer top edge in reverse, closing the
			// outline of the top face.
			for (int i = 0; i < topPolygon1.Count; i++) {
				Point p = topPolygon1[i];
				polygon.Add(new Point(p.X, p.Y));
			}
			for (int i = 0; i < topPolygon2.Count; i++) {
				Point p = topPolygon2[topPolygon2.Count - i - 1];
				polygon.Add(new Point(p.X, p.Y));
			}
			hitTestPolygon = new MultiPolygon(polygon);
		}

		private void CreateBottomPolygon() {
			SinglePolygon polygon = new SinglePolygon();
			for (int i = 0; i < botPolygon1.Count; i++) {
				Point p = botPolygon1[i];
				polygon.Add(new Point(p.X, p.Y));
			}
			for (int i = 0; i < botPolygon2.Count; i++) {
				Point p = botPolygon2[botPolygon2.Count - i - 1];
				polygon.Add(new Point(p.X, p.Y));
			}
			bottomPolygon = new MultiPolygon(polygon);
		}

		/// <summary>
		/// Converts Plot Area relative coordinates into device coordinates.
		/// </summary>
		/// <remarks>
		/// Used mainly for placing Labels.
		/// </remarks>
		/// <param name="xRelative">X-coordinate relative to the Plot Area. xRelative == 0: left border: xRelative == 1: right border</param>
		/// <param name="yRelative">Y-coordinate relative to the Plot Area. yRelative == 0: top border: yRelative == 1: bottom border</param>
		/// <param name="z">Z-coordinate relative to the TurelLeftFront.</param>
		/// <returns>Corresponding device point.</returns>
		internal override Point Relative2Device(double xRelative, double yRelative, double z) {
			ChartCoordinatesMapping mapping = this.Series.CoordinatesMapping;

			double r0 = this.DataPoint.R0;
			double r1 = this.DataPoint.R1;

			double thickness = mapping.ActualPieThickness;

			double angleM = 0.5 * (this.DataPoint.ActualAngle0 + this.DataPoint.ActualAngle1);
			double backshift = this.DataPoint.Shift;

			// Interpolates within the slice: xRelative 0 maps to r0 and 1 maps to r1, while
			// yRelative 0 maps to ActualAngle0 and 1 maps to ActualAngle1. Example: r0 50, r1 100
			// and xRelative 0.5 give a radius of 75.
			double r = xRelative * r1 + (1 - xRelative) * r0;
			double angleDeg = yRelative * this.DataPoint.ActualAngle1 + (1 - yRelative) * this.DataPoint.ActualAngle0;

			return mapping.PieDevicePoint(r, angleDeg, z, angleM, backshift);
		}
	}

}
