/*
 * Builds the visual for one flat pie or donut slice as a canvas of stacked layers: the filled
 * slice, a radial shade, and three translucent glare ellipses. Every layer is clipped to the
 * outline from BorderPolygon. The slice is moved outward along its middle angle by Shift. Slice
 * math uses y pointing up, and drawing flips y against the coordinate system height.
 * Relative2Target and Relative2Device map fractions of radius and angle inside the slice to
 * positions.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
  internal class DataPointDonut2DVisualBuilder : DataPointVisualBuilder
  {
    private System.Windows.Shapes.Path slice;
    /// <summary>
    /// Set by PrepareValues and read by CreateCoverReflection, so PrepareValues must run first;
    /// BuildMainVisual does this.
    /// </summary>
    private Point sliceCenter;
    internal DataPointDonut2DVisualBuilder(DataPoint dataPoint) : base(dataPoint)
    {
    }

    internal double R0 { get { return this.DataPoint.R0; } }
    internal double R1 { get { return this.DataPoint.R1; } }
    internal double Angle0 { get { return this.DataPoint.ActualAngle0; } }
    internal double Angle1 { get { return this.DataPoint.ActualAngle1; } }

    /// <summary>
    /// Midpoint of the ring as a fraction of the outer radius; for example, R0=50 and R1=100 give
    /// (150/100)/2 = 0.75.
    /// </summary>
    internal double RelativeRadiusMidpoint
    {
      get { return (R1 + R0) / R1 / 2; }
    }
    /// <summary>
    /// 0 for a pie; 0.5 for a donut whose hole is half the outer radius.
    /// </summary>
    internal double RelativeInnerRadius
    {
      get { return R0 / R1; }
    }
    private void PrepareValues()
    {
      double ang0 = this.DataPoint.ActualAngle0;
      double ang1 = this.DataPoint.ActualAngle1;
      // Mid angle of the slice; with Shift 10 and angles 0 and 90, the center moves by (7.07,
      // 7.07).
      double ma = (ang0 + ang1) * 0.5;

      double d = this.DataPoint.Shift;
      Point center = this.DataPoint.Series.CoordinatesMapping.PieCenter;
      double x0 = center.X + d * Math.Cos(ma * Math.PI / 180);
      double y0 = center.Y + d * Math.Sin(ma * Math.PI / 180);
      sliceCenter = new Point(x0, y0);
    }

    internal override void BuildMainVisual()
    {
      PrepareValues();
      Canvas panel = new Canvas();
      panel.Children.Clear();
      panel.Width = DataPoint.Series.CoordinateSystem.Width;
      panel.Height = DataPoint.Series.CoordinateSystem.Height;
      // Children paint in the order they are added: the slice at the bottom, then the shade, then
      // the glare layers.
      panel.Children.Add(CreatePieSlice(DataPoint.ActualColor));
      panel.Children.Add(CreateShade(panel.Width, panel.Height));
      panel.Children.Add(CreateCoverReflection(panel.Width, panel.Height));
      // Only the horizontal placement of a glare depends on width, so each call that is 4 px
      // narrower moves its ellipse 2 px left. The overlapping translucent fills add up.
      panel.Children.Add(CreateCoverReflection(panel.Width - 4, panel.Height - 4));
      panel.Children.Add(CreateCoverReflection(panel.Width - 8, panel.Height - 8));

      BuildOverlays();

      SetMainVisual(panel);
}
    
    internal override MultiPolygon HitTestPolygon()
    {
      return BorderPolygon(this.DataPoint.ActualAngle0, this.DataPoint.ActualAngle1);
    }

    internal override System.Windows.Media.Geometry GetClipArea()
    {
      return HitTestPolygon().GetGeometry();
    }

    /// <summary>
    /// Traces n points along the outer arc from a0 to a1. It then closes at the shifted center for
    /// a pie, or walks the inner arc backwards for a donut, so the outline never crosses itself.
    /// Each y is flipped as ch - y for drawing.
    /// </summary>
    internal MultiPolygon BorderPolygon(double a0, double a1)
    {
      DataPoint point = this.DataPoint;
      double cw = point.Series.CoordinateSystem.Width;
      double ch = point.Series.CoordinateSystem.Height;
      double frameRadius = Math.Min(cw, ch) / 2;
      double innerRadius = point.R0;
      double outerRadius = point.R1;
      int n = Utils.NumberOfApproximationPoints(outerRadius, a1 - a0);
      // Dividing by n-1 makes the first sample exactly a0 and the last exactly a1.
      double delta = (a1 - a0) / (n - 1);
      double d = point.Shift;
      double ma = (a0 + a1) * 0.5;
      Point center = point.Series.CoordinatesMapping.PieCenter;
      double x0 = center.X + d * Math.Cos(ma * Math.PI / 180);
      double y0 = center.Y + d * Math.Sin(ma * Math.PI / 180);
      SinglePolygon border = new SinglePolygon();
      for (int i = 0; i < n; i++)
      {
        double am = (a0 + i * delta) * Math.PI / 180;
        double cosine = Math.Cos(am);
        double sine = Math.Sin(am);
        Point r1 = new Point(x0 + cosine * outerRadius, ch - (y0 + sine * outerRadius));
        border.Add(r1);
      }
      if (innerRadius == 0)
      {
        Point r1 = new Point(x0, ch - y0);
        border.Add(r1);
      }
      else
      {
        for (int i = n - 1; i >= 0; i--)
        {
          double am = (a0 + i * delta) * Math.PI / 180;
          double cosine = Math.Cos(am);
          double sine = Math.Sin(am);
          Point r1 = new Point(x0 + cosine * innerRadius, ch - (y0 + sine * innerRadius));
          border.Add(r1);
        }
      }
      return new MultiPolygon(border);
    }

    /// <summary>
    /// Same mapping as Relative2Target, with y flipped against the chart mapping height.
    /// </summary>
    internal override Point Relative2Device(double xRelative, double yRelative, double zRelative)
    {
      Point t = Relative2Target(xRelative, yRelative);
      return new Point(t.X, this.Series.OwningChart.CoordinatesMapping.Height - t.Y);
    }

    /// <summary>
    /// xRelative blends the radius from R0 (at 0) to R1 (at 1), and yRelative blends the angle from
    /// Angle0 to Angle1, around the shifted center. For example, 0.5 and 0.5 with R0=50, R1=100 and
    /// angles 0 to 90 give r=75 at 45 degrees. The result is not flipped.
    /// </summary>
    internal Point Relative2Target(double xRelative, double yRelative)
    {
      double r = xRelative * R1 + (1 - xRelative) * R0;
      double d = this.DataPoint.Shift;
      double md = (Angle0 + Angle1) / 2;
      double a = yRelative * Angle1 + (1 - yRelative) * Angle0;

      Point center = this.Series.CoordinatesMapping.PieCenter;
      double x0 = center.X + d * Math.Cos(Math.PI / 180 * md);
      double y0 = center.Y + d * Math.Sin(Math.PI / 180 * md);
      double x1 = x0 + r * Math.Cos(a * Math.PI / 180);
      double y1 = y0 + r * Math.Sin(a * Math.PI / 180);

      return new Point(x1, y1);
    }

    /// <summary>
    /// The same shift vector PrepareValues adds to the pie center, without the center itself.
    /// </summary>
    private void GetShiftOffsets(out double xOffset, out double yOffset)
    {
      double d = this.DataPoint.Shift;
      double md = (Angle0 + Angle1) / 2;
      xOffset = d * Math.Cos(Math.PI / 180 * md);
      yOffset = d * Math.Sin(Math.PI / 180 * md);
    }

    private PathGeometry ComputeSliceGeometry()
    {
      // Builds new geometry on each call; the cast requires GetGeometry to return a PathGeometry.
      return (PathGeometry)BorderPolygon(this.DataPoint.ActualAngle0,
               this.DataPoint.ActualAngle1).GetGeometry();
    }

    private FrameworkElement CreatePieSlice(Color color)
    {
      slice = new System.Windows.Shapes.Path();
      slice.Data = ComputeSliceGeometry();
      slice.Fill = new SolidColorBrush(color);
      return slice;
    }

    /// <summary>
    /// Radial shade over a circle of radius R1, fully clear at the ring midpoint and darkening
    /// toward both edges to alpha 50. Toward each edge, stops at 1/2, 3/4 and 7/8 of the way have
    /// alphas 6, 12 and 25. With R0=50 and R1=100, the outer side runs 0.875, 0.9375, 0.96875, 1
    /// and the inner side runs 0.625, 0.5625, 0.53125, 0.5.
    /// </summary>
    private RadialGradientBrush GetShadeBrush()
    {
      byte maxAlpha = 50;
      RadialGradientBrush brush = new RadialGradientBrush();

      GradientStop stop6 = new GradientStop();
      stop6.Color = Color.FromArgb(0, 0, 0, 0);
      stop6.Offset = RelativeRadiusMidpoint;
      brush.GradientStops.Add(stop6);

      GradientStop stop0 = new GradientStop();
      stop0.Color = Color.FromArgb(maxAlpha, 0, 0, 0);
      stop0.Offset = 1;
      brush.GradientStops.Add(stop0);
     
      GradientStop stop4 = new GradientStop();
      stop4.Color = Color.FromArgb((byte)(0.125 * maxAlpha), 0, 0, 0);
      stop4.Offset = (stop0.Offset + stop6.Offset) / 2;
      brush.GradientStops.Add(stop4);
      
      GradientStop stop3 = new GradientStop();
      stop3.Color = Color.FromArgb((byte)(0.25 * maxAlpha), 0, 0, 0);
      stop3.Offset = (stop0.Offset + stop4.Offset) / 2;
      brush.GradientStops.Add(stop3);
      
      GradientStop stop2 = new GradientStop();
      stop2.Color = Color.FromArgb((byte)(0.5 * maxAlpha), 0, 0, 0);
      stop2.Offset = (stop0.Offset + stop3.Offset) / 2;

      brush.GradientStops.Add(stop2);


      GradientStop stop11 = new GradientStop();
      stop11.Color = Color.FromArgb(0, 0, 0, 0);
      stop11.Offset = RelativeRadiusMidpoint;
      brush.GradientStops.Add(stop11);

      GradientStop stop7 = new GradientStop();
      stop7.Color = Color.FromArgb(maxAlpha, 0, 0, 0);
      stop7.Offset = RelativeInnerRadius;
      brush.GradientStops.Add(stop7);

      GradientStop stop5 = new GradientStop();
      stop5.Color = Color.FromArgb((byte)(0.125 * maxAlpha), 0, 0, 0);
      stop5.Offset = (stop7.Offset + stop11.Offset) / 2;
      brush.GradientStops.Add(stop5);
      
      GradientStop stop1 = new GradientStop();
      stop1.Color = Color.FromArgb((byte)(0.25 * maxAlpha), 0, 0, 0);
      stop1.Offset = (stop7.Offset + stop5.Offset) / 2;
      brush.GradientStops.Add(stop1);

      GradientStop stop = new GradientStop();
      stop.Color = Color.FromArgb((byte)(0.5 * maxAlpha), 0, 0, 0);
      stop.Offset = (stop7.Offset + stop1.Offset) / 2;
      brush.GradientStops.Add(stop);

      return brush;
    }

    /// <summary>
    /// The ellipse has diameter 2*R1, is centered in the panel, and is moved by the shift offset.
    /// yOffset is subtracted because canvas y grows downward. The clip limits the shade to the
    /// slice.
    /// </summary>
    private FrameworkElement CreateShade(double width, double height)
    {
      double xOffset, yOffset;
      GetShiftOffsets(out xOffset, out yOffset);

      Canvas panel = new Canvas();
      panel.Height = height;
      panel.Width = width;

      Ellipse shade = new Ellipse();
      shade.Width = R1 * 2;
      shade.Height = R1 * 2;
      shade.SetValue(Canvas.LeftProperty, (width - shade.Width) / 2 + xOffset);
      shade.SetValue(Canvas.TopProperty, (height - shade.Height) / 2 - yOffset);
      shade.Fill = GetShadeBrush();

      panel.Children.Add(shade);

      panel.Clip = ComputeSliceGeometry();

      return panel;

    }

    private FrameworkElement CreateCoverReflection(double width, double height)
    {
      Canvas panel = new Canvas();
      // GlareCoverVisible is used only when it was set on the chart; otherwise the glare is shown.
      // When it is hidden, an empty unclipped canvas is returned.
      bool visible = Utils.IsSet(ChartBase.GlareCoverVisibleProperty, Series.Chart) ? Series.Chart.GlareCoverVisible : true;
      if (visible)
      {
          double xOffset,yOffset;
          GetShiftOffsets(out xOffset, out yOffset);
          panel.Height = height;
          panel.Width = width;

          Ellipse cover = new Ellipse();
          cover.Width = (R1 - 2) * 1.5;
          cover.Height = (R1 - 2);
          double x = (width - cover.Width) / 2;
          // sliceCenter.Y - yOffset is the unshifted pie center. The ellipse's own center
          // therefore sits R1/2 above it in flipped coordinates, and the shift is then added back.
          // For example, R1=100 gives a 147 by 98 glare centered 50 px above the center.
          double y = DataPoint.Series.CoordinateSystem.Height - (sliceCenter.Y - yOffset) - R1 / 2 - cover.Height / 2;
          cover.SetValue(Canvas.LeftProperty, x + xOffset);
          cover.SetValue(Canvas.TopProperty, y - yOffset);
          cover.Fill = CoverReflectionBrush();
          panel.Children.Add(cover);

          panel.Clip = ComputeSliceGeometry();
      }

      return panel;
    }


    private Brush CoverReflectionBrush()
    {
      LinearGradientBrush brush = new LinearGradientBrush(
        new GradientStopCollection(new GradientStop[]{
				new GradientStop{ Color=Color.FromArgb(32,255,255,255), Offset=0},
				new GradientStop{ Color=Color.FromArgb(8,255,255,255), Offset=1},
			}), 0.0);

      // These points replace the angle given to the constructor, making a vertical fade from alpha
      // 32 at the top to alpha 8 at the bottom.
      brush.StartPoint = new Point(0, 0);
      brush.EndPoint = new Point(0, 1);

      return brush;
    }


  }
}
