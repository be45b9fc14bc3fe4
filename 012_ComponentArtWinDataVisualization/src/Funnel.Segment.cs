/*
 * Holds one funnel level, with its value, colors, height band H0..H1 and a link to the next level,
 * and draws it into a Canvas. Render needs Geometry, Funnel, H0 and H1 to be set first. It
 * refreshes the geometry's coordinates, samples points on the band's lower and upper ellipses
 * through Geometry.Polar, and draws the top, then the side with optional reflection bands, then a
 * percentage tag. Each color comes either from the segment or, when its palette index is 0 or
 * more, from the owning Funnel's palette.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
  using System;
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using ComponentArt.Win.DataVisualization.Utils;

  /// <summary>
  /// <para>Funnel Segment is element of the funnel in 2D and 3D series.</para>
  /// </summary>
  public class FunnelSegment : DependencyObject
  {
    /// <summary>
    /// Data Source object.
    /// </summary>
    private object dataSource;

    /// <summary>
    /// <para>Promotion frequency drawing's template.</para>
    /// </summary>
    private static DataTemplate promotionTemplate;

    /// <summary>
    /// Actual animator.
    /// </summary>
    private FadeInAnimator actualAnimator;

    /// <summary>
    /// Initializes a new instance of the <see cref="FunnelSegment"/> class.
    /// </summary>
    internal FunnelSegment()
    {
      // Render replaces this canvas on every call, so Visual refers to the canvas from the most
      // recent render.
      this.Visual = new Canvas();
      this.DataLinks = new DataLinks(this);
      this.TopColor = Color.FromArgb(200, 180, 180, 255);
      this.SideColor = Color.FromArgb(200, 255, 20, 25);

      // Side color according Chart Palette
      this.SideColorPaletteIndex = -1;

      // Top color according Chart Palette
      this.TopColorPaletteIndex = -1;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public double Value { get; set; }

    /// <summary>
    /// Gets or sets the color of the top.
    /// </summary>
    /// <value>The color of the top.</value>
    public Color TopColor { get; set; }

    /// <summary>
    /// Gets or sets the color of the side.
    /// </summary>
    /// <value>The color of the side.</value>
    public Color SideColor { get; set; }

    /// <summary>
    /// Gets or sets the brush.
    /// </summary>
    /// <value>The brush.</value>
    public Brush Brush
    {
      get
      {
        // A new brush is built on each read from ActualSideColor, so it reflects the current
        // palette choice.
        return new SolidColorBrush(this.ActualSideColor);
      }

      set
      {
      }
    }

    /// <summary>
    /// <para>Gets or sets Promotion Frequency - the value of the next segment
    /// as a percentage of the value of this segment.</para>
    /// </summary>
    /// <value>The promotion frequency.</value>
    public double PromotionFrequency
    {
      get
      {
        // On the last level this returns 0, and DrawPromotionFrequency takes 0 to mean "no tag".
        if (this.Next == null)
        {
          return 0;
        }

        // For example, Value 200 with Next.Value 50 gives 25.
        return this.Next.Value / this.Value * 100;
      }

      set
      {
      }
    }

    /// <summary>
    /// <para>Gets or sets link to the Funnel Segment of the next level.</para>
    /// </summary>
    /// <value>The next segment.</value>
    public FunnelSegment Next { get; set; }

    /// <summary>
    /// Gets the visual parameters.
    /// </summary>
    /// <value>The appearance.</value>
    public ChartAppearance Appearance
    {
      get
      {
        // Read straight from the owning Funnel, so Funnel must be assigned first.
        return this.Funnel.Appearance;
      }
    }

    /// <summary>
    /// <para>Gets or sets Label - Segment's note for linking to Axis/AxisAnnotation, for
    /// combining of Segments.</para>
    /// </summary>
    /// <value>The label.</value>
    public string Label { get; set; }

    /// <summary>
    /// Gets or sets the funnel.
    /// </summary>
    /// <value>The funnel.</value>
    internal Funnel Funnel { get; set; }

    /// <summary>
    /// Gets or sets the index of the side color's Chart Palette.
    /// If less than 0, default color is used.
    /// </summary>
    /// <value>The side color palette index.</value>
    internal int SideColorPaletteIndex { get; set; }

    /// <summary>
    /// Gets or sets the top color palette index.
    /// If less than 0, default color is used.
    /// </summary>
    /// <value>The top color palette index.</value>
    internal int TopColorPaletteIndex { get; set; }

    /// <summary>
    /// Gets the color of the actual side.
    /// </summary>
    /// <value>The color of the actual side.</value>
    internal Color ActualSideColor
    {
      get
      {
        // The constructor sets the index to −1, so SideColor is used until an index of 0 or more
        // is assigned.
        if (this.SideColorPaletteIndex >= 0)
        {
          return this.Funnel.ActualSegmentColor(this.SideColorPaletteIndex);
        }
        else
        {
          return this.SideColor;
        }
      }
    }

    /// <summary>
    /// Gets the color of the actual top.
    /// </summary>
    /// <value>The color of the actual top.</value>
    internal Color ActualTopColor
    {
      get
      {
        if (this.TopColorPaletteIndex >= 0)
        {
          return this.Funnel.ActualSegmentColor(this.TopColorPaletteIndex);
        }
        else
        {
          return this.TopColor;
        }
      }
    }

    /// <summary>
    /// Gets or sets lower height boundary in points from funnel's bottom
    /// </summary>
    /// <value>The h0.</value>
    internal double H0 { get; set; }

    /// <summary>
    /// Gets or sets the upper height boundary in points from funnel's bottom
    /// </summary>
    /// <value>The h1.</value>
    internal double H1 { get; set; }

    /// <summary>
    /// Gets the funnel's visual.
    /// </summary>
    /// <value>The visual.</value>
    internal Canvas Visual { get; private set; }

    /// <summary>
    /// Gets or sets the funnel's geometry.
    /// </summary>
    /// <value>The geometry.</value>
    internal FunnelGeometry Geometry { get; set; }

    /// <summary>
    /// Renders the visual.
    /// </summary>
    /// <returns>The segment's visual.</returns>
    internal Canvas Render()
    {
      // Each canvas spans the whole funnel, so every segment draws in the same coordinate space
      // and segments stack by their H0..H1 bands.
      this.Visual = new Canvas();
      this.Visual.Width = this.Geometry.Width;
      this.Visual.Height = this.Geometry.Height;

      // set coordinates which are depended on last data
      this.Geometry.PrepareCoordinates();

      // radius variables
      double funnelHNeck = this.Geometry.FunnelHNeck;

      // the top is a closed ellipse at H0, the side goes along the front half
      // of the ellipse at H0 and back along the front half of the ellipse at H1.
      const int SLICES = 20;

      // 1/SLICES of 180 degree
      double rotationAngle = Math.PI / SLICES;
      // rotationAngle is 9°, so the top takes 40 samples from 0° to 351° around the ellipse at H0,
      // and the copy of the first point closes it.
      Collection<Point> listForTop = new Collection<Point>();
      for (int i = 0; i < SLICES * 2; i++)
      {
        listForTop.Add(this.Geometry.Polar(i * rotationAngle, this.H0));
      }

      // first and the last point must be identical to implement close line 
      listForTop.Add(new Point(listForTop[0].X, listForTop[0].Y));

      // lets rotate side
      Collection<Point> listForSide = new Collection<Point>();
      // The side begins with 21 samples from 0° to 180° inclusive on the ellipse at H0.
      for (int i = 0; i < SLICES + 1; i++)
      {
        listForSide.Add(this.Geometry.Polar(i * rotationAngle, this.H0));
      }

      // When the neck lies strictly inside the band, a point at the left edge of the neck adds the
      // corner where the taper turns straight.
      if ((this.H0 < funnelHNeck) && (funnelHNeck < this.H1))
      {
        listForSide.Add(this.Geometry.Polar(Math.PI, funnelHNeck));
      }

      // It returns from 180° to 0° on the ellipse at H1, so the outline walks the lower arc left,
      // goes up, and comes back right along the upper arc.
      for (int i = 0; i < SLICES + 1; i++)
      {
        listForSide.Add(this.Geometry.Polar(Math.PI - (i * rotationAngle), this.H1));
      }

      if ((this.H0 < funnelHNeck) && (funnelHNeck < this.H1))
      {
        // The matching corner on the right edge, reached on the way back down to the first point.
        listForSide.Add(this.Geometry.Polar(0, funnelHNeck));
      }

      // first and the last point must be identical to implement close line 
      listForSide.Add(new Point(listForSide[0].X, listForSide[0].Y));
      // Children are drawn in the order they are added, so the side covers the top's lower half
      // and the tag goes over both.
      this.DrawTop(listForTop);
      this.DrawSide(listForSide);
      this.DrawPromotionFrequency();
      return this.Visual;
    }

    /// <summary>
    /// <para>Promotion frequency in the form of XAML-object.</para>
    /// </summary>
    private void DrawPromotionFrequency()
    {
      // No tag is drawn for the last level, for a next value of 0, or when the funnel's
      // percentages are switched off.
      if ((this.PromotionFrequency == 0) || !this.Funnel.ShowPromotionPercentages)
      {
        return;
      }

      // frames size
      int frameWidth = 30;
      int frameHeight = 20;
      Grid visual = new Grid { Width = frameWidth, Height = frameHeight };
      Canvas graphics = new Canvas();
      visual.Children.Add(graphics);
      Point[] polarPoints = new Point[7];

      // frame's points
      polarPoints[0] = new Point(frameWidth, frameHeight / 2);
      // The seven points outline a 30×20 tag whose tip at (15, 20) points down, with its top
      // corners cut 2 points in.
      polarPoints[1] = new Point(frameWidth / 2, frameHeight);
      polarPoints[2] = new Point(0, frameHeight / 2);
      polarPoints[3] = new Point(0, 2);
      polarPoints[4] = new Point(2, 0);
      polarPoints[5] = new Point(frameWidth - 2, 0);
      polarPoints[6] = new Point(frameWidth, 2);

      // background
      PointCollection points = new PointCollection();
      for (int i = 0; i < polarPoints.Length; i++)
      {
        points.Add(polarPoints[i]);
      }

      System.Windows.Shapes.Polygon polygon = new System.Windows.Shapes.Polygon();
      polygon.Points = points;
      Color frameColor = Color.FromArgb(255, 255, 255, 255);
      polygon.Fill = new SolidColorBrush(frameColor);
      graphics.Children.Add(polygon);

      // typing frame (3 points)
      PointCollection points2 = new PointCollection();
      // Only the first three points are stroked, which outlines the two lower edges that meet at
      // the tip.
      for (int i = 0; i < 3; i++)
      {
        points2.Add(polarPoints[i]);
      }

      System.Windows.Shapes.Polyline shape = new System.Windows.Shapes.Polyline();
      shape.Points = points2;
      shape.Stroke = new SolidColorBrush(Color.FromArgb(96, 0, 0, 0));
      shape.StrokeThickness = 1;
      graphics.Children.Add(shape);
      TextBlock textBlock = new TextBlock();
      textBlock.HorizontalAlignment = HorizontalAlignment.Center;
      textBlock.FontSize = 10;
      textBlock.VerticalAlignment = VerticalAlignment.Center;
      textBlock.FontWeight = FontWeights.Bold;
      // The negative top margin lifts the text into the rectangular upper part of the frame.
      textBlock.Margin = new Thickness(0, -8, 0, 0);
      visual.Children.Add(textBlock);

      // text itself
      string value;
      // Values below 10 keep one decimal: 7.46 shows as "7.5%" and 45.3 as "45%".
      if (this.PromotionFrequency < 10)
      {
        value = this.PromotionFrequency.ToString("0.0") + "%";
      }
      else
      {
        value = this.PromotionFrequency.ToString("0") + "%";
      }

      // The frame's middle sits on the segment's upper boundary: Top = H1 − 10 and Left = Width/2
      // − 15 center the 30×20 frame on the funnel axis.
      double w = visual.Height;
      double h = visual.Width;
      visual.SetValue(
        Canvas.TopProperty,
        this.H1 - w / 2);
      visual.SetValue(
        Canvas.LeftProperty,
        (this.Geometry.Width / 2) - (h / 2));
      // The walk finds the TextBlock added above and gives it the text and the side color.
      foreach (UIElement v in ComponentArt.Win.DataVisualization.Utils.Visual.WalkVisualTreeBreadthFirst(visual))
      {
        TextBlock box = v as TextBlock;
        if (box != null)
        {
          box.Text = value;
          box.Foreground = new SolidColorBrush(this.ActualSideColor);
        }
      }

      this.Visual.Children.Add(visual);
    }

    /// <summary>
    /// Draws the top.
    /// </summary>
    /// <param name="points">The points.</param>
    private void DrawTop(Collection<Point> points)
    {
      this.FillLine(points, this.GetTopBrush());
    }

    /// <summary>
    /// Fills the line.
    /// </summary>
    /// <param name="points">The points.</param>
    /// <param name="brush">The brush.</param>
    private void FillLine(Collection<Point> points, Brush brush)
    {
      System.Windows.Shapes.Polygon p = new System.Windows.Shapes.Polygon();
      PointCollection collection = new PointCollection();
      for (int i = 0; i < points.Count; i++)
      {
        collection.Add(points[i]);
      }

      p.Points = collection;
      p.Fill = brush;
      this.Visual.Children.Add(p);
    }

    /// <summary>
    /// Gets the top brush.
    /// </summary>
    /// <returns>Top brush</returns>
    private Brush GetTopBrush()
    {
      // With darkness 0 the first stop is black with the same alpha, so the top shades
      // horizontally from black on the left to its color on the right.
      return new LinearGradientBrush(
        new GradientStopCollection()
        {
          new GradientStop { Color = this.Dark(this.ActualTopColor, 0), Offset = 0.0 },
          new GradientStop { Color = this.ActualTopColor, Offset = 1.0 }
        },
        0);
    }

    /// <summary>
    /// Draws the side.
    /// </summary>
    /// <param name="points">The points.</param>
    private void DrawSide(Collection<Point> points)
    {
      this.FillLine(points, this.GetSideBrush());
      if (this.Geometry.HasReflection)
      {
        // These bands are drawn after the side fill so they lie over it. The three white bands
        // nest around 140°, near the left edge, so the light builds toward that angle, and the
        // 30°–60° band darkens the right side.
        this.DrawReflection(120, 155, Color.FromArgb(32, 255, 255, 255));
        this.DrawReflection(135, 145, Color.FromArgb(64, 255, 255, 255));
        this.DrawReflection(139, 141, Color.FromArgb(64, 255, 255, 255));
        this.DrawReflection(30, 60, Color.FromArgb(24, 0, 0, 0));
      }
    }

    /// <summary>
    /// Draws the reflection.
    /// </summary>
    /// <param name="angleDeg0">The angle deg0.</param>
    /// <param name="angleDeg1">The angle deg1.</param>
    /// <param name="color">The color.</param>
    private void DrawReflection(
      double angleDeg0,
      double angleDeg1,
      Color color)
    {
      Collection<Point> path = new Collection<Point>();
      double angle0 = angleDeg0 * Math.PI / 180.0;
      double angle1 = angleDeg1 * Math.PI / 180.0;

      // point (angle0, H0)
      path.Add(this.Geometry.Polar(angle0, this.H0));

      // point (angle1, H0)
      path.Add(this.Geometry.Polar(angle1, this.H0));
      // If the neck cuts the band, corner points at both angles keep the band on the funnel's
      // bend.
      if ((this.H0 < this.Geometry.FunnelHNeck) && (this.Geometry.FunnelHNeck < this.H1))
      {
        // point (angle1, Funnel.HNeck)
        path.Add(this.Geometry.Polar(angle1, this.Geometry.FunnelHNeck));
      }

      // point (angle1, H1)
      path.Add(this.Geometry.Polar(angle1, this.H1));

      // point (angle0, H1)
      path.Add(this.Geometry.Polar(angle0, this.H1));
      if ((this.H0 < this.Geometry.FunnelHNeck) && (this.Geometry.FunnelHNeck < this.H1))
      {
        // point (angle0, Funnel.HNeck)
        path.Add(this.Geometry.Polar(angle0, this.Geometry.FunnelHNeck));
      }

      // A WPF Polygon closes itself, so, unlike the top and side lists, this path needs no
      // repeated first point.
      this.FillLine(path, new SolidColorBrush(color));
    }

    /// <summary>
    /// Gets the side's brush.
    /// </summary>
    /// <returns>Side's brush</returns>
    private Brush GetSideBrush()
    {
      // A solid fill is used only when the funnel has no ellipse depth and no reflections;
      // otherwise the side shades from its color on the left to black on the right.
      if ((this.Geometry.RadiusRatio == 0) && !this.Geometry.HasReflection)
      {
        return new SolidColorBrush(this.ActualSideColor);
      }

      return new LinearGradientBrush(
        new GradientStopCollection()
        {
          new GradientStop { Color = this.ActualSideColor, Offset = 0.0 },
          new GradientStop { Color = this.Dark(this.ActualSideColor, 0), Offset = 1.0 }
        },
        0);
    }

    /// <summary>
    /// Darks the specified color.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <param name="darkness">The darkness.</param>
    /// <returns>Dark color</returns>
    private Color Dark(Color color, int darkness)
    {
      // Each channel is scaled by darkness/255: 255 keeps the color, 0 gives black, and 200 with
      // 128 gives 100. Alpha is kept.
      return Color.FromArgb(
        color.A,
        (byte)((color.R * darkness) / 255),
        (byte)((color.G * darkness) / 255),
        (byte)((color.B * darkness) / 255));
    }

    /// <summary>
    /// Lights the specified color.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <param name="whiteness">The whiteness.</param>
    /// <returns>Light color</returns>
    private Color Light(Color color, int whiteness)
    {
      // Adds whiteness to each channel, capped at 255 so the byte cast stays in range; for
      // example, 200 + 80 gives 255. Alpha is kept.
      return Color.FromArgb(
        color.A,
        (byte)Math.Min(255, color.R + whiteness),
        (byte)Math.Min(255, color.G + whiteness),
        (byte)Math.Min(255, color.B + whiteness));
    }

    /// <summary>
    /// Gets the data links.
    /// </summary>
    /// <value>The data links.</value>
    internal DataLinks DataLinks { get; private set; }

    /// <summary>
    /// Gets or sets the source of the data.
    /// </summary>
    /// <value>The data source.</value>
    public object DataSource
    {
      get
      {
        return this.dataSource;
      }

      set
      {
        // The new source is passed to DataLinks only when it differs by object.Equals, so
        // assigning an equal value does nothing.
        if (!object.Equals(this.dataSource, value))
        {
          this.dataSource = value;
          this.DataLinks.SetDataSource(this.dataSource);
        }
      }
    }

    internal Animator ActualAnimator
    {
      get
      {
        // Created once and cached, so its TargetObject stays the canvas Visual held at first
        // access, even after later Render calls replace Visual.
        if (this.actualAnimator == null)
        {
          this.actualAnimator = new FadeInAnimator
          {
            TargetObject = this.Visual,
            BeginTime = 0,
            Duration = 1000
          };
        }

        return this.actualAnimator;
      }
    }
  }
}
