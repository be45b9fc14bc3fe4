/*
 * Base for per-point visual builders. GetBuilder picks a subclass from the point's
 * ActualChartKind, and CanBuild tells whether an existing builder still fits. BuildVisual is a
 * fixed sequence: refresh the point, and skip it when it lies outside the x axis of an XY chart.
 * It then reuses or creates a ChartVisual with a "Main" canvas and runs the main, selection,
 * overlay, shadow, annotation and marker steps in that order. Subclasses override the virtual
 * hooks; the default hit testing and boundary shape come from HitTestPolygon.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
  internal abstract class DataPointVisualBuilder
  {
    DataPoint dataPoint;
    /// <summary>
    /// Recorded at construction so CanBuild can reject this builder once the point's chart kind
    /// changes.
    /// </summary>
    ChartKind chartKind;

    internal abstract Point Relative2Device(double xRelative, double yRelative, double zRelative);

    /// <summary>
    /// Pie and Donut share the 3D builder, and Pie2D and Donut2D share the 2D one. Marker and
    /// Bubble share a builder. Area, Area2D and Line switch to radar builders on a RadarChart. Any
    /// other kind is passed to Utils.ExceptionHandler, and null is returned if that handler
    /// returns.
    /// </summary>
    internal static DataPointVisualBuilder GetBuilder(DataPoint dataPoint)
    {
      switch (dataPoint.ActualChartKind)
      {
        case ChartKind.Block: return new DataPointBlockVisualBuilder(dataPoint);
        case ChartKind.Cylinder: return new DataPointCylinderVisualBuilder(dataPoint);
        case ChartKind.RoundedBlock: return new DataPointRoundedBlockVisualBuilder(dataPoint);
        case ChartKind.Rectangle: return new DataPointRectangleVisualBuilder(dataPoint);
        case ChartKind.Marker: return new DataPointMarkerVisualBuilder(dataPoint);
        case ChartKind.Bubble: return new DataPointMarkerVisualBuilder(dataPoint);
        case ChartKind.Candlestick: return new DataPointCandlestickVisualBuilder(dataPoint);
        case ChartKind.OpenHighLowClose: return new DataPointOpenHighLowCloseVisualBuilder(dataPoint);
        case ChartKind.Pie: return new DataPointDonut3DVisualBuilder(dataPoint);
        case ChartKind.Donut: return new DataPointDonut3DVisualBuilder(dataPoint);
        case ChartKind.Pie2D: return new DataPointDonut2DVisualBuilder(dataPoint);
        case ChartKind.Donut2D: return new DataPointDonut2DVisualBuilder(dataPoint);
        case ChartKind.Area: if (dataPoint.Chart is RadarChart)
            return new DataPointRadarAreaVisualBuilder(dataPoint); else return new DataPointAreaVisualBuilder(dataPoint);
        case ChartKind.Area2D: if (dataPoint.Chart is RadarChart)
            return new DataPointRadarAreaVisualBuilder(dataPoint); else return new DataPointAreaVisualBuilder(dataPoint);
        case ChartKind.Line: if (dataPoint.Chart is RadarChart)
            return new DataPointRadarLineVisualBuilder(dataPoint); else return new DataPointLineVisualBuilder(dataPoint);
      }
      Utils.ExceptionHandler(new Exception("Not supported " + dataPoint.ActualChartKind.ToString() + " data point visual builder."));
      return null;
    }


    /// <summary>
    /// Replaced by BuildVisual on every build; subclass steps add their elements to it.
    /// </summary>
    protected Canvas mainCanvas = new Canvas();
    internal DataPointVisualBuilder(DataPoint dataPoint)
    {
      this.dataPoint = dataPoint;
      this.chartKind = dataPoint.ActualChartKind;
    }
    internal virtual bool CanBuild(DataPoint dataPoint)
    {
      return dataPoint == this.dataPoint && dataPoint.ActualChartKind == this.chartKind;
    }
    protected ChartVisual ChartVisual { get; set; }
    internal DataPoint DataPoint { get { return dataPoint; } }
    internal Series Series { get { return this.DataPoint.Series; } }
    internal ChartCoordinatesMapping CoordinateSystem
    {
      get
      {
        // The chart's single mapping object is returned after its YAxisMapping is pointed at this
        // series' axis, so each access changes it for every holder.
        ChartCoordinatesMapping cm = this.Series.OwningChart.CoordinatesMapping;
        cm.YAxisMapping = this.Series.YAxisMapping;
        return cm;
      }
    }


    internal virtual void PrepareForBuilding()
    {
      this.DataPoint.PrepareForRendering();
    }

    internal virtual ChartVisual BuildVisual(ChartVisual cv)
    {
      PrepareForBuilding();
      AxisCoordinatesMapping xa = this.DataPoint.XAxisMapping;

      // The point's logical x span must overlap the axis range. For example, an axis from 0 to 10
      // and a point from 11 to 12 give null, and nothing is built.
      if (this.DataPoint.Chart is XYChart &&
        !(xa.ActualLogicalMinValue <= this.DataPoint.X1Logical &&
           this.DataPoint.X0Logical <= xa.ActualLogicalMaxValue)) return null;
      if (cv == null)
      {
        this.ChartVisual = new ChartVisual();
        mainCanvas = new Canvas();
        this.ChartVisual["Main"] = mainCanvas;
        this.ChartVisual.ObjectShown = this.DataPoint;
      }
      else
      {
        // A reused visual keeps its Main canvas but loses the canvas's old children.
        this.ChartVisual = cv;
        // We always have a Main canvas.
        mainCanvas = this.ChartVisual["Main"] as Canvas;
        if (mainCanvas == null)
        {
          mainCanvas = new Canvas();
          this.ChartVisual["Main"] = mainCanvas;
        }
        else
        {
          mainCanvas.Children.Clear();
        }
      }

      // The main visual goes first because SetMainVisual removes other children from mainCanvas
      // and sets its position, which BuildOverlays reads.
      BuildMainVisual();
      BuildSelectionIndicator();
      BuildOverlays();
      BuildShadow();
      BuildAnnotation();
      if (this.DataPoint.ActualMarkerVisible)
        BuildMarker();
      else
        this.ChartVisual["Marker"] = null;
      return this.ChartVisual;
    }

    internal virtual void BuildMainVisual()
    {
    }

    internal virtual void BuildShadow()
    {
    }

    internal virtual void BuildSelectionIndicator()
    {
      if (this.DataPoint.ActualSelected && this.DataPoint.Series.ActualSelectionVisualHint == SelectionVisualHint.DashedLine)
      {
        Shape b = SelectedBoundaryShape();
        if (b != null)
          mainCanvas.Children.Add(b);
      }
    }

    /// <summary>
    /// Blue outline dashed 4 on and 2 off. When no boundary exists, an empty Rectangle is returned,
    /// so callers never get null.
    /// </summary>
    internal Shape SelectedBoundaryShape()
    {
      Shape b = GetBoundaryShape();
      if (b != null)
      {
        b.Stroke = new SolidColorBrush(Colors.Blue);
        DoubleCollection dash = new DoubleCollection();
        dash.Add(4);
        dash.Add(2);
        b.StrokeDashArray = dash;
      }
      else
      {
        b = new System.Windows.Shapes.Rectangle();
      }
      return b;
    }
    /// <summary>
    /// Each overlay is rendered at the coordinate system size, clipped to the point's area. It is
    /// placed at the negative of mainCanvas's offset so it lines up with the plot origin. Builders
    /// without a clip area get no overlays.
    /// </summary>
    internal virtual void BuildOverlays()
    {
      System.Windows.Media.Geometry g = GetClipArea();
      if (g != null)
      {
        OverlayCollection overlays = this.DataPoint.Series.ActualOverlays;
        for (int i = 0; i < overlays.Count; i++)
        {
          Canvas c = overlays[i].Render(new System.Windows.Size(this.Series.CoordinateSystem.Width,
            this.Series.CoordinateSystem.Height), this.GetClipArea());
          if (c != null)
          {
            double leftOffset = (double)mainCanvas.GetValue(Canvas.LeftProperty);
            double topOffset = (double)mainCanvas.GetValue(Canvas.TopProperty);
            c.SetValue(Canvas.LeftProperty, -leftOffset);
            c.SetValue(Canvas.TopProperty, -topOffset);
            mainCanvas.Children.Add(c);
          }
        }
      }
    }

    internal void BuildAnnotation()
    {
      if (this.Series.Visible)
      {
        Collection<DataPointAnnotation> list = this.DataPoint.GetAnnotations();
        // An existing annotation canvas is reused and emptied rather than replaced.
        Canvas dpAnnotationCanvas = this.ChartVisual["Annotation"] as Canvas;
        if (dpAnnotationCanvas != null)
          dpAnnotationCanvas.Children.Clear();
        else
          dpAnnotationCanvas = new Canvas();
        dpAnnotationCanvas.Width = this.DataPoint.Chart.CoordinatesMapping.Width;
        dpAnnotationCanvas.Height = this.DataPoint.Chart.CoordinatesMapping.Height;

        foreach (DataPointAnnotation annotation in list)
        {
          DataPointAnnotationCanvas annotationCanvas = new DataPointAnnotationCanvas();
          dpAnnotationCanvas.Children.Add(annotationCanvas);
          annotationCanvas.LineStroke = annotation.LineStroke;
          annotationCanvas.Create(this.dataPoint, annotation);
          annotationCanvas.LineThickness = annotation.LineThickness;
        }

        // The slot is nulled when the point has no annotations or the series is hidden.
        if (dpAnnotationCanvas.Children.Count > 0)
          this.ChartVisual["Annotation"] = dpAnnotationCanvas;
        else
          this.ChartVisual["Annotation"] = null;
      }
      else
      {
        this.ChartVisual["Annotation"] = null;
      }
    }

    private void BuildMarker()
    {
      DataPointMarkerVisualBuilder mb = new DataPointMarkerVisualBuilder(this.DataPoint);
      this.ChartVisual["Marker"] = mb.BuildMarker();
    }

    /// <summary>
    /// Moves fe's Left and Top onto mainCanvas and resets fe to 0,0. It then removes every other
    /// child of mainCanvas, so anything added earlier is lost. The removals are collected first
    /// because the Children collection can't change while it is being enumerated.
    /// </summary>
    protected void SetMainVisual(FrameworkElement fe)
    {
      mainCanvas.UseLayoutRounding = true;
      mainCanvas.Width = fe.Width;
      mainCanvas.Height = fe.Height;
      double left = (double)fe.GetValue(Canvas.LeftProperty);
      double top = (double)fe.GetValue(Canvas.TopProperty);
      mainCanvas.SetValue(Canvas.LeftProperty, left);
      mainCanvas.SetValue(Canvas.TopProperty, top);
      fe.SetValue(Canvas.LeftProperty, 0.0);
      fe.SetValue(Canvas.TopProperty, 0.0);
      Collection<UIElement> lst = new Collection<UIElement>();
      foreach (UIElement child in mainCanvas.Children)
      {
        if (child != fe)
          lst.Add(child);
      }
      foreach(UIElement child in lst)
      {
        mainCanvas.Children.Remove(child);
      }
      if (!mainCanvas.Children.Contains(fe))
      mainCanvas.Children.Add(fe);
    }

    internal virtual Point VisualDevicePosition
    {
      get { return new Point(0, 0); }
    }
    internal virtual double DistanceFromViewPoint()
    {
      return 0;
    }

    internal virtual System.Windows.Shapes.Path GetBoundaryPath()
    {
      return null;
    }
    /// <summary>
    /// By default the clip comes from GetBoundaryPath, which returns null here, so overlays are
    /// skipped unless a subclass supplies a boundary.
    /// </summary>
    internal virtual System.Windows.Media.Geometry GetClipArea()
    {
      System.Windows.Shapes.Path p = GetBoundaryPath();
      if (p != null)
        return p.Data;
      else
        return null;
    }

    internal virtual System.Windows.Shapes.Shape GetBoundaryShape()
    {
      MultiPolygon p = HitTestPolygon();
      if (p != null)
        return new System.Windows.Shapes.Path() { Data = p.GetGeometry() };
      else
        return null;
    }
    internal virtual void RenderShadow()
    {
    }
    /// <summary>
    /// Missing points are never hit; otherwise the test is whether the position is inside
    /// HitTestPolygon.
    /// </summary>
    internal virtual bool IsAt(Point position)
    {
      if (this.DataPoint.State == DataPointState.Missing)
        return false;
      return HitTestPolygon().HasInside(position);
    }
    internal virtual MultiPolygon HitTestPolygon()
    {
      return new MultiPolygon();
    }

  }
}
