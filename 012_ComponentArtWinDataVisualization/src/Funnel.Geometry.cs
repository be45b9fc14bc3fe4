/*
 * Maps the funnel's width, height and shape ratios to heights and radii in points, and turns a
 * segment's relative value into a height so that the chosen measure (height, area or volume) grows
 * in proportion to the value. PrepareCoordinates must run after Width, Height and the ratios are
 * set and before any other call, because FunnelRadius, Polar and H all read the FunnelXC, H0, H1,
 * HNeck, R0 and R1 values it stores. The outline narrows linearly from R0 at H0 to R1 at HNeck and
 * stays R1 up to H1.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using ComponentArt.Win.DataVisualization.Utils;

  /// <summary>
  /// Funnel's elements geometry.
  /// </summary>
  internal class FunnelGeometry
  {
    internal FunnelGeometry()
    {
      this.RelativeNeckHeight = 0.25;
      this.RelativeNeckRadius = 0.25;
      this.RadiusRatio = 0.2;
      // The later assignment leaves RadiusRatio at 0, so until a caller changes it H0 is 0, H1
      // equals Height and Polar adds no vertical offset.
      this.RadiusRatio = 0;
      this.RelativeSegmentGap = 0.01;
      this.ProportionMeasure = ProportionMeasure.Area;
      this.RelativeSideSpace = 0;
    }

    /// <summary>
    /// true if the funnel is displayed with reflections.
    /// </summary>
    internal bool HasReflection { get; set; }

    /// <summary>
    /// Gets or sets the width of the funnel (in points).
    /// </summary>
    /// <value>The width.</value>
    internal double Width { get; set; }

    /// <summary>
    /// Gets or sets the height of the funnel (in points).
    /// </summary>
    /// <value>The height.</value>
    internal double Height { get; set; }

    /// <summary>
    /// Gets or sets the ratio of the vertical radius to the horizontal radius
    /// of the funnel's slices.
    /// </summary>
    /// <value>The radius ratio.</value>
    internal double RadiusRatio { get; set; }

    /// <summary>
    /// Gets or sets the neck radius in relative terms.
    /// </summary>
    /// <value>The neck radius.</value>
    internal double RelativeNeckRadius { get; set; }

    /// <summary>
    /// Gets or sets the height of the neck in relative terms.
    /// </summary>
    /// <value>The height of the neck.</value>
    internal double RelativeNeckHeight { get; set; }

    /// <summary>
    /// Gets or sets the gap between funnel segments in relative terms.
    /// </summary>
    /// <value>The segment gap.</value>
    internal double RelativeSegmentGap { get; set; }

    /// <summary>
    /// Gets or sets the clearance of funnel picture to control borders in relative 
    /// terms for 2D funnel. Default is 0.
    /// </summary>
    /// <value>
    /// The horizontal side space.
    /// </value>
    internal double RelativeSideSpace { get; set; }

    /// <summary>
    /// Gets or sets the proportion measure.
    /// </summary>
    /// <value>
    /// The proportion measure.
    /// </value>
    internal ProportionMeasure ProportionMeasure { get; set; }

    /// <summary>
    /// Gets the funnel X of center (in points).
    /// </summary>
    /// <value>
    /// The funnel X of center.
    /// </value>
    internal double FunnelXC { get; private set; }

    /// <summary>
    /// Gets the height of the funnel funnel's cone part beginning
    /// (in points from funnel's bottom).
    /// </summary>
    /// <value>
    /// The height of the funnel funnel's cone part beginning
    /// (in points from funnel's bottom).
    /// </value>
    internal double FunnelH0 { get; private set; }

    /// <summary>
    /// Gets the height of the funnel's top
    /// (in points from funnel's bottom).
    /// </summary>
    /// <value>
    /// The height of the funnel's top
    /// (in points from funnel's bottom).
    /// </value>
    internal double FunnelH1 { get; private set; }

    /// <summary>
    /// Gets the height of the funnel funnel's neck (in points from funnel's bottom).
    /// </summary>
    /// <value>
    /// The height of the funnel funnel's neck (in points from funnel's bottom).
    /// </value>
    internal double FunnelHNeck { get; private set; }

    /// <summary>
    /// Gets the radius of the funnel at the bottom (in points).
    /// </summary>
    /// <value>
    /// The radius of the funnel at the bottom (in points).
    /// </value>
    internal double FunnelR0 { get; private set; }

    /// <summary>
    /// Gets the radius of the funnel at the neck (in points).
    /// </summary>
    /// <value>
    /// The radius of the funnel at the neck (in points).
    /// </value>
    internal double FunnelR1 { get; private set; }

    /// <summary>
    /// Radiuses the specified height.
    /// </summary>
    /// <param name="h">Height in points from funnel's bottom to
    /// the specified point.</param>
    /// <returns>Radius in points that corresponds the specified height.</returns>
    internal double FunnelRadius(double h)
    {
      // Below the neck the radius is interpolated between R0 at H0 (k = 0) and R1 at HNeck (k =
      // 1), and from the neck up it stays R1. For example, with H0 = 20, HNeck = 301.25, R0 = 100
      // and R1 = 25, h = 160.625 gives k = 0.5 and radius 62.5. Heights below H0 give k < 0 and a
      // radius wider than R0.
      if (h < this.FunnelHNeck)
      {
        double k = (h - this.FunnelH0) / (this.FunnelHNeck - this.FunnelH0);
        return k * this.FunnelR1 + (1 - k) * this.FunnelR0;
      }
      return this.FunnelR1;
    }

    /// <summary>
    /// Polars the specified angle.
    /// </summary>
    /// <param name="angle">The angle.</param>
    /// <param name="h">The h.</param>
    /// <returns>point of the funnel at the specified angle and height
    /// h (in points).</returns>
    internal Point Polar(double angle, double h)
    {
      double ray;
      double height;
      double xPoint;

      ray = this.FunnelRadius(h);
      // Shifts the height by the ellipse's vertical half-axis (radius × RadiusRatio) times
      // sin(angle), so angles in (0, π) rise above h, angles in (π, 2π) fall below it, and 0 and π
      // stay at h.
      height = h + ray * this.RadiusRatio * Math.Sin(angle);
      // The radius is read again at the shifted height so each point follows the tapered outline;
      // angle 0 gives the right edge XC + radius and π the left edge, and Y is the height itself.
      ray = this.FunnelRadius(height);
      xPoint = this.FunnelXC + ray * Math.Cos(angle);
      return new Point(xPoint, height);
    }

    /// <summary>
    /// Calculates Funnel coordinates.
    /// </summary>
    internal void PrepareCoordinates()
    {
      // With Width 200, Height 400, RadiusRatio 0.2, both neck ratios 0.25 and no side space, this
      // gives XC = 100, H0 = 20, H1 = 395, HNeck = 301.25, R0 = 100 and R1 = 25; H0 and the H1
      // inset leave room for the bottom and top ellipses' vertical half-axes.
      this.FunnelXC = this.Width / 2;
      this.FunnelH0 = this.Width * this.RadiusRatio * 0.5;
      this.FunnelH1 = this.Height - (this.Width * this.RadiusRatio * this.RelativeNeckRadius * 0.5);
      this.FunnelHNeck = this.FunnelH1 - ((this.FunnelH1 - this.FunnelH0) * this.RelativeNeckHeight);
      // RelativeSideSpace trims the radius on both sides; at 0.5, R0 and R1 become 0.
      this.FunnelR0 = this.Width * (0.5 - this.RelativeSideSpace);
      this.FunnelR1 = this.FunnelR0 * this.RelativeNeckRadius;
    }

    /// <summary>
    /// Gets the height in points by relative value of the proportion.
    /// </summary>
    /// <param name="valueRelative">The relative to maximum value.</param>
    /// <value>In points from the funnel's bottom.</value>
    internal double H(double valueRelative)
    {
      // valueRelative is expected in 0..1, with 0 mapping to H0 and 1 to H1. An unhandled measure
      // goes to the shared exception handler and then yields 0.
      switch (this.ProportionMeasure)
      {
        case ProportionMeasure.Height:
          return this.HLinear(valueRelative);
        case ProportionMeasure.Area:
          return this.HQuadratic(valueRelative);
        case ProportionMeasure.Volume:
          return this.HQubic(valueRelative);
        default:
          Utils.ExceptionHandler(this, new NotSupportedException("ProportionMeasure value '" + this.ProportionMeasure + "' not handled."));
          return 0;
      }
    }

    private double HLinear(double valueRelative)
    {
      // For example, 0.5 with H0 = 20 and H1 = 395 gives 207.5.
      return valueRelative * this.FunnelH1 + (1 - valueRelative) * this.FunnelH0;
    }

    private double HQuadratic(double valueRelative)
    {
      // alfa - the relative height of the conical part of the funnel.
      double alfa = (this.FunnelHNeck - this.FunnelH0) / (this.FunnelH1 - this.FunnelH0);

      // Area1 - the area of the conical part.
      double A = (-0.5) * (this.FunnelR0 - this.FunnelR1) / alfa;
      double B = this.FunnelR0;
      // A and B are the coefficients of the cumulative area A·t² + B·t over relative height t (the
      // radius falls from R0 to R1 over the cone's share alfa), and Area1 is its value at t = alfa,
      // where the cone meets the neck.
      double Area1 = A * alfa * alfa + B * alfa;

      // Normalize by the whole area:
      double square = Area1 + (1 - alfa) * this.FunnelR1;
      // Dividing by the whole area makes the total 1, so valueRelative can be compared directly.
      // With R0 = 100, R1 = 25 and alfa = 0.75, Area1 = 46.875 and square = 53.125, so the cone's
      // share is about 0.882.
      A = A / square;
      B = B / square;
      Area1 = Area1 / square;

      double h;
      // When R0 > R1, A is negative, and (−B + √…)/2A is the root that gives t = 0 for
      // valueRelative = 0, i.e. the root that lies within the cone.
      if (valueRelative < Area1)
      {
        // for the conical part of the funnel
        // the relative height is the root of the quadratic equation
        // A * h * h + B * h = valueRelative.
        h = A == 0 ? valueRelative / B : (-B + Math.Sqrt(B * B + 4 * A * valueRelative)) / 2 / A;
      }
      else
      {
        // for the neck the area grows linearly with the height.
        double x = (valueRelative - Area1) / (1 - Area1);
        // x runs 0..1 over the neck's share of the area and maps t linearly from alfa to 1. t is
        // still relative, so it is converted to points only on return.
        h = x + (1 - x) * alfa;
      }
      return this.HLinear(h);
    }

    private double HQubic(double valueRelative)
    {
      // a - the height of the conical part, ab - the height up to the top.
      double a = this.FunnelHNeck - this.FunnelH0;
      double ab = this.FunnelH1 - this.FunnelH0;
      // k is the change in radius per point of height. It is negative when the funnel narrows
      // upward, and 0 for a straight column (neck radius 1), where the cone is a cylinder.
      double k = (this.FunnelR1 - this.FunnelR0) / a;
      double r = this.FunnelR0;

      // volume of the conical part and of the whole funnel
      double volumeConusNeck = k == 0 ? a * r * r : (Math.Pow(k * a + r, 3) - Math.Pow(r, 3)) / 3 / k;
      // The neck is treated as a cylinder of radius R1. Both volumes leave out the common factor
      // π, which cancels in the ratio. With the example figures the cone holds about 95.5% of the
      // total.
      double volume = volumeConusNeck + (ab - a) * this.FunnelR1 * this.FunnelR1;
      double volumeFrom0 = valueRelative * volume;
      double h;
      if (volumeFrom0 < volumeConusNeck)
      {
        // Inverts the cone's cumulative volume ((k·x + r)³ − r³)/(3k) for x and adds H0. Unlike
        // HQuadratic, the result is already in points, so HLinear is not applied.
        h = this.FunnelH0 + (k == 0 ? volumeFrom0 / (r * r) : (Math.Pow(volumeFrom0 * 3 * k + r * r * r, 1.0 / 3.0) - r) / k);
      }
      else
      {
        double x = (volumeFrom0 - volumeConusNeck) / (volume - volumeConusNeck);
        h = x * this.FunnelH1 + (1 - x) * this.FunnelHNeck;
      }
      return h;
    }
  }
}
