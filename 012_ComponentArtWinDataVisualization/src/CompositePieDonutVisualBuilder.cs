/*
 * Draws every visible leaf series of a composite pie or donut chart as one pseudo-3D raster image.
 * Prepare flattens the visible leaf series into seriesList, sizes the palette, and builds a sorted
 * list of sample angles that includes each point's end angle. BuildVisual calls Prepare, renders
 * the far half and then the near half of all slices into bitmaps, and draws the near image over
 * the far one. It then wraps the result in a container canvas, with an optional shadow layer
 * behind it, and adds annotations and dashed selection outlines on top.
 */
using System;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Shapes;


namespace ComponentArt.Win.DataVisualization.Charting
{
  internal class CompositePieDonutVisualBuilder : CompositeSeriesVisualBuilder
  {
    /// <summary>
    /// Sample angles in degrees, from 0 to 360 and kept ascending, with every point's ActualAngle1
    /// inserted. The same list is passed to each slice's RenderTop.
    /// </summary>
    private Collection<double> angles;
    /// <summary>
    /// Created from the first bitmap and kept afterwards; later builds only replace its Background,
    /// and Prepare clears its children.
    /// </summary>
    private Canvas canvas;
    /// <summary>
    /// Recreated on every BuildVisual, or null when shadows are off; the far pass of RenderPart
    /// draws slice shadows into it.
    /// </summary>
    private Canvas shadowCanvas;
    private Collection<Series> seriesList = new Collection<Series>();
    internal CompositePieDonutVisualBuilder(CompositeSeries series)
      : base(series)
    {
    }
    internal override void Prepare()
    {
      base.Prepare();
      Series.CoordinatesMapping.Is3D = true;
      seriesList.Clear();
      CollectSimpleSeries(series);
      if (seriesList.Count > 0)
      {
        Series fs = seriesList[0];
        // One palette color per point of the first collected series, with a floor of one so an
        // empty series never asks for zero colors.
        fs.OwningChart.ChartPalette.NumberOfColors = Math.Max(1, fs.DataPoints.Count);
      }
      CreateAngleList();
      if (canvas != null)
      {
        canvas.Children.Clear();
      }
    }
    /// <summary>
    /// Walks the series tree depth-first. A hidden series at any level gets an empty ChartVisual,
    /// and its subtree is skipped.
    /// </summary>
    private void CollectSimpleSeries(SeriesBase s)
    {
      if (s.Visible == false)
      {
        s.ChartVisual = new ChartVisual();
        return;
      }
      CompositeSeries cs = s as CompositeSeries;
      if (cs != null)
      {
        for (int i = 0; i < cs.SubSeries.Count; i++)
        {
          CollectSimpleSeries(cs.SubSeries[i]);
        }
      }
      else
      {
        seriesList.Add(s as Series);
      }
    }
    private void CreateAngleList()
    {
      angles = new Collection<double>();
      double radius = Math.Min(series.CoordinateSystem.Width, series.CoordinateSystem.Height) / 2;
      int n = Utils.NumberOfApproximationPoints(radius, 360);
      // Dividing by n-1 makes the first sample 0 and the last exactly 360; for example, n=5 gives
      // 0, 90, 180, 270, 360.
      double delta = 360.0 / (n - 1);
      // First create a simple list of angles:
      for (int i = 0; i < n; i++)
        angles.Add(i * delta);

      for (int sIndex = 0; sIndex < seriesList.Count; sIndex++)
      {
        Series s = seriesList[sIndex];
        for (int i = 0; i < s.DataPoints.Count; i++)
        {
          // Refreshes the point so ActualAngle1 is current before it is merged into the list.
          s.DataPoints[i].PrepareForRendering();
          double x = s.DataPoints[i].ActualAngle1;
          // The end angle goes before the first larger sample. An equal sample stops the loop, so
          // no duplicate is added; for example, 45 lands between 0 and 90.
          for (int j = 0; j < angles.Count; j++)
          {
            if (x == angles[j])
              break;
            if (x < angles[j])
            {
              angles.Insert(j, x);
              break;
            }
          }
        }
      }
    }
    internal override ChartVisual BuildVisual()
    {
      Prepare();
      if (Series.Chart.EnableShadows)
        shadowCanvas = new Canvas();
      else
        shadowCanvas = null;
      // The far pass must run first because it also fills shadowCanvas; the near image is then
      // drawn over it so front faces cover back ones.
      BitmapBuilder far = RenderPart(true);
      BitmapBuilder near = RenderPart(false);
      far.DrawRasterImage(near, 0, 0);
      if (canvas == null)
        canvas = far.GetCanvas();
      else
        canvas.Background = far.GetImageBrush();
      Canvas containerCanvas = new Canvas() { Height = canvas.Height, Width = canvas.Width };
      chartVisual["Main"] = containerCanvas;
      if (shadowCanvas != null)
      {
        shadowCanvas.Effect = Series.Chart.ShadowEffect;
        containerCanvas.Children.Add(shadowCanvas);
      }
      // In WPF an element can have only one parent, so the reused canvas is detached from its old
      // container before it is added to the new one.
      Panel previousContainer = canvas.Parent as Panel;
      if (previousContainer != null)
        previousContainer.Children.Remove(canvas);
      containerCanvas.Children.Add(canvas);

      BuildDataPointAnnotations(canvas);
      BuildSelectionIndicator(canvas);
      return chartVisual;
    }
    private int Nx { get { return (int)series.OwningChart.CoordinatesMapping.Width; } }
    private int Ny { get { return (int)series.OwningChart.CoordinatesMapping.Height; } }
    /// <summary>
    /// Draws each series' tops into innerTop and sides into inner, puts the tops over the sides,
    /// and adds both to visual. The far pass goes from the first series to the last; the near pass
    /// goes in reverse.
    /// </summary>
    private BitmapBuilder RenderPart(bool farPart)
    {
      BitmapBuilder visual = new BitmapBuilder(Nx, Ny) { InvertY = false };
      BitmapBuilder inner = new BitmapBuilder(Nx, Ny) { InvertY = false };
      BitmapBuilder innerTop = new BitmapBuilder(Nx, Ny) { InvertY = false };
      for (int sIndex = 0; sIndex < seriesList.Count; sIndex++)
      {
        if (sIndex > 0)
        {
          // We are not the bottom and we must clear the layers
          innerTop.Clear();
          inner.Clear();
        }
        // With three series, the far pass visits 0, 1, 2 and the near pass visits 2, 1, 0.
        int index = farPart ? sIndex : seriesList.Count - sIndex - 1;
        Series series1 = seriesList[index];
        DataPoint[] points = PointsOrder(series1, farPart);
        for (int i = 0; i < points.Length; i++)
        {
          DataPointDonut3DVisualBuilder builder = (points[i].Builder as DataPointDonut3DVisualBuilder);
          points[i].PrepareForRendering();
          builder.RenderTop(innerTop, farPart, angles);
          builder.RenderSides(inner, farPart);
          if (farPart)
          {
            builder.RenderShadow(shadowCanvas);
          }
        }
        inner.DrawRasterImage(innerTop, 0, 0);
        visual.DrawRasterImage(inner, 0, 0);
      }
      return visual;
    }

    /// <summary>
    /// Orders points for painting by descending s, because keys hold -s and the sort is ascending.
    /// The far pass uses the larger endpoint sine, and the near pass uses the smaller one. A slice
    /// whose endpoint cosines differ in sign gets 1 or -1. Math.Sign(0) is 0, so an endpoint at
    /// exactly 90 degrees counts as a sign change. For example, a slice from 0 to 60 degrees gets a
    /// far key of -0.866. Equal keys may come out in any order.
    /// </summary>
    private DataPoint[] PointsOrder(Series series, bool farPart)
    {
      int n = series.DataPoints.Count;
      DataPoint[] points = new DataPoint[n];
      double[] keys = new double[n];
      for (int i = 0; i < n; i++)
      {
        DataPoint p = series.DataPoints[i];
        double a0 = Math.PI / 180 * p.ActualAngle0;
        double a1 = Math.PI / 180 * p.ActualAngle1;
        double s0 = Math.Sin(a0);
        double s1 = Math.Sin(a1);
        double c0 = Math.Cos(a0);
        double c1 = Math.Cos(a1);
        double s;
        if (Math.Sign(c0) != Math.Sign(c1))
          s = farPart ? 1 : -1;
        else
          s = farPart ? Math.Max(s0, s1) : Math.Min(s0, s1);
        points[i] = p;
        keys[i] = -s;
      }
      Array.Sort(keys, points, null);
      return points;
    }

    /// <summary>
    /// Only series with the DashedLine hint are handled. A selected point's outline is stored under
    /// p.ToString() and added to the canvas; the entry for an unselected point is removed.
    /// </summary>
    private void BuildSelectionIndicator(Canvas canvas)
    {
      foreach (Series s in seriesList)
      {
        if (s.ActualSelectionVisualHint == SelectionVisualHint.DashedLine)
        {
          foreach (DataPoint p in s.DataPoints)
          {
            if (p.Selected)
            {
              Shape b = p.Builder.SelectedBoundaryShape();
              chartVisual[p.ToString()] = b;
              canvas.Children.Add(b);
            }
            else
            {
              chartVisual.Remove(p.ToString());
            }
          }
        }
      }
    }
    private void BuildDataPointAnnotations(Canvas canvas)
    {
      double cx = (double)canvas.GetValue(Canvas.LeftProperty);
      double cy = (double)canvas.GetValue(Canvas.TopProperty);
      foreach (Series s in seriesList)
      {
        if (s.Visible && s.ShowPointAnnotations)
        {
          // The target range is set up once per series before its points build their annotation
          // visuals.
          s.InitiateDPAnnotationsTargetRange();
          foreach (DataPoint p in s.DataPoints)
          {
            p.BuildVisual();
          }
        }
      }
    }
  }
}
