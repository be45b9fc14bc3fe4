/*
 * Draws the rectangle that frames an XY chart's plot region and, when the mapping is 3D, a floor
 * polygon that runs along the depth axis. The frame's corners come from passing the axes' logical
 * minimum and maximum through CoordinatesMapping at the actual depth, rounded to whole device
 * units. Either the Template content or a default Rectangle is then sized and placed on a private
 * Canvas. BuildVisual refills that Canvas on each call and makes it the only child of the
 * inherited Visual. StrokeThickness changes call BuildVisual and Template changes call
 * UpdateVisual, while the other property callbacks only cast the sender.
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
    #region members

    /// <summary>
    /// Holds the frame element and, in 3D, the depth polygon; the same instance is kept across
    /// rebuilds and only its children are replaced.
    /// </summary>
    private Canvas localVisual;

    #endregion members

    #region  constructors

    public CoordinateSystemFrame()
      : base()
    {
      // Created once, so BuildVisual can clear and refill it instead of allocating a new container
      // on every rebuild.
      localVisual = new Canvas();
    }

    #endregion

    #region properties

    public Brush Fill
    {
      get { return (Brush)GetValue(FillProperty); }
      set { SetValue(FillProperty, value); }
    }

    /// <summary>
    /// The change callback only casts the sender, so a new Fill reaches the screen only when the
    /// frame is next built.
    /// </summary>
    public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(CoordinateSystemFrame), new PropertyMetadata(OnFillChanged));

    private static void OnFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      _ = (CoordinateSystemFrame)o;
    }

    public Brush Stroke
    {
      get { return (Brush)GetValue(StrokeProperty); }
      set { SetValue(StrokeProperty, value); }
    }

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(CoordinateSystemFrame), new PropertyMetadata(OnStrokeChanged));

    private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      _ = (CoordinateSystemFrame)o;
    }

    public double StrokeThickness
    {
      get { return (double)GetValue(StrokeThicknessProperty); }
      set { SetValue(StrokeThicknessProperty, value); }
    }

    /// <summary>
    /// Defaults to 1.0; unlike the brush properties, a change rebuilds the frame at once.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(CoordinateSystemFrame), new PropertyMetadata((double)1.0, OnStrokeThicknessChanged));

    private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      CoordinateSystemFrame coordinateSystemFrame = (CoordinateSystemFrame)o;
      // The Rectangle copies StrokeThickness only when it is created, so a rebuild is needed for
      // the new value to show.
      coordinateSystemFrame.BuildVisual();
    }

    public Brush DepthPlaneFill
    {
      get { return (Brush)GetValue(DepthPlaneFillProperty); }
      set { SetValue(DepthPlaneFillProperty, value); }
    }

    public static readonly DependencyProperty DepthPlaneFillProperty = DependencyProperty.Register("DepthPlaneFill", typeof(Brush), typeof(CoordinateSystemFrame), new PropertyMetadata(OnDepthPlaneFillChanged));

    private static void OnDepthPlaneFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      _ = (CoordinateSystemFrame)o;
    }

    public Brush DepthPlaneStroke
    {
      get { return (Brush)GetValue(DepthPlaneStrokeProperty); }
      set { SetValue(DepthPlaneStrokeProperty, value); }
    }

    public static readonly DependencyProperty DepthPlaneStrokeProperty = DependencyProperty.Register("DepthPlaneStroke", typeof(Brush), typeof(CoordinateSystemFrame), new PropertyMetadata(OnDepthPlaneStrokeChanged));

    private static void OnDepthPlaneStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      _ = (CoordinateSystemFrame)o;
    }


    public double DepthPlaneStrokeThicness
    {
      get { return (double)GetValue(DepthPlaneStrokeThicnessProperty); }
      set { SetValue(DepthPlaneStrokeThicnessProperty, value); }
    }

    /// <summary>
    /// Defaults to 1 and is read only for the 3D depth polygon, never for the front frame.
    /// </summary>
    public static readonly DependencyProperty DepthPlaneStrokeThicnessProperty = DependencyProperty.Register("DepthPlaneStrokeThicness", typeof(double), typeof(CoordinateSystemFrame), new PropertyMetadata((double)1, OnDepthPlaneStrokeThicnessChanged));

    private static void OnDepthPlaneStrokeThicnessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      _ = (CoordinateSystemFrame)o;
    }

    public DataTemplate Template
    {
      get { return (DataTemplate)GetValue(TemplateProperty); }
      set { SetValue(TemplateProperty, value); }
    }

    /// <summary>
    /// Read only in BuildVisual, where a locally set template replaces the default Rectangle.
    /// </summary>
    public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(CoordinateSystemFrame), new PropertyMetadata(OnTemplateChanged));

    private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      CoordinateSystemFrame coordinateSystemFrame = (CoordinateSystemFrame)o;
      coordinateSystemFrame.UpdateVisual();
    }


    private Brush ActualFill
    {
      get
      {
        // There is no palette fallback here, so an unset Fill leaves the frame's interior
        // unpainted.
        return this.Fill;
      }
    }

    private Brush ActualStroke
    {
      get
      {
        // When Stroke is not set on this instance, the palette's CoordinatePlaneFrameBrush is
        // used, so palette changes show through unless Stroke overrides them.
        return Utils.IsSet(StrokeProperty, this) ? this.Stroke : this.Context.Chart.ChartPalette.CoordinatePlaneFrameBrush;
      }
    }

    private Brush ActualDepthPlaneFill
    {
      get
      {
        return this.DepthPlaneFill;
      }
    }

    private Brush ActualDepthPlaneStroke
    {
      get
      {
        // Uses the same palette fallback as ActualStroke, so the front frame and the depth plane
        // share one default brush.
        return Utils.IsSet(DepthPlaneStrokeProperty, this) ? this.DepthPlaneStroke : this.Context.Chart.ChartPalette.CoordinatePlaneFrameBrush;
      }
    }

    #endregion

    #region methods

    internal override void BuildVisual()
    {
      double xMin = (double)CoordinatesMapping.XAxisMapping.ActualLogicalMinValue;
      double xMax = CoordinatesMapping.XAxisMapping.ActualLogicalMaxValue;
      double yMin = CoordinatesMapping.YAxisMapping.ActualLogicalMinValue;
      double yMax = CoordinatesMapping.YAxisMapping.ActualLogicalMaxValue;

      // Rounds the height in place on the shared mapping, so every later Logical2Device call on it
      // uses the whole-number height.
      CoordinatesMapping.Height = Math.Round(CoordinatesMapping.Height);

      Point p1 = CoordinatesMapping.Logical2Device(xMin, yMin, this.CoordinatesMapping.ActualDepth);
      Point p2 = CoordinatesMapping.Logical2Device(xMax, yMax, this.CoordinatesMapping.ActualDepth);

      // Min and Max make the result independent of axis direction. Example: p1 = (40.4, 300.6) and
      // p2 = (500.5, 20.2) give left 40, right 500 (Math.Round rounds half to even), top 20 and
      // bottom 301, so the frame is 460 by 281.
      double left = Math.Round(Math.Min(p1.X, p2.X));
      double right = Math.Round(Math.Max(p1.X, p2.X));
      double top = Math.Round(Math.Min(p1.Y, p2.Y));
      double bottom = Math.Round(Math.Max(p1.Y, p2.Y));

      FrameworkElement visual = null;
      if (Utils.IsSet(TemplateProperty, this))
      {
        // The template's root must be a FrameworkElement; otherwise the cast yields null and
        // setting Width below throws.
        visual = this.Template.LoadContent() as FrameworkElement;
      }
      else
      {
        visual = new Rectangle()
        {
          Fill = this.ActualFill,
          Stroke = this.ActualStroke,
          StrokeThickness = this.StrokeThickness
        };
      }
      visual.Width = right - left;
      visual.Height = bottom - top;
      visual.SetValue(Canvas.LeftProperty, left);
      visual.SetValue(Canvas.TopProperty, top);

      // Clearing first keeps exactly one frame element, plus the optional polygon, after each
      // rebuild.
      this.localVisual.Children.Clear();
      this.localVisual.Children.Add(visual);

      if (this.CoordinatesMapping.Is3D)
      {
        // The floor quad lies at the minimum Y and runs from depth 0 to the full Depth (not
        // ActualDepth) between the minimum and maximum X; the first point is repeated to close the
        // outline.
        Point p = this.CoordinatesMapping.Logical2Device(xMin, yMin, 0);
        Point pp = this.CoordinatesMapping.Logical2Device(xMin, yMin, this.CoordinatesMapping.Depth);
        Point pp2 = this.CoordinatesMapping.Logical2Device(xMax, yMin, this.CoordinatesMapping.Depth);
        Point p2d = this.CoordinatesMapping.Logical2Device(xMax, yMin, 0);

        Polygon polygon = new Polygon();
        polygon.Points.Add(p);
        polygon.Points.Add(pp);
        polygon.Points.Add(pp2);
        polygon.Points.Add(p2d);
        polygon.Points.Add(p);

        polygon.Stroke = this.ActualDepthPlaneStroke;
        polygon.StrokeThickness = this.DepthPlaneStrokeThicness;
        polygon.Fill = this.ActualDepthPlaneFill;

        this.localVisual.Children.Add(polygon);
      }

      // localVisual is the same instance on every call, and WPF throws when an element that is
      // already a child is added again, so the panel must be cleared before it is re-added.
      this.Visual.Children.Clear();
      this.Visual.Children.Add(localVisual);
    }
    #endregion
  }
}
