/*
 * Draws an open-high-low-close bar: a vertical line from low to high, a tick to the left at the
 * open, and a tick to the right at the close. Each tick is half the series' financial width.
 * Points lying wholly above or below the plot height get an empty canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ComponentArt.Win.DataVisualization.Charting
{
  /// <summary>
  /// A data point visual builder for HLOC Charts.
  /// </summary>
  internal class DataPointOpenHighLowCloseVisualBuilder : DataPointFinancialVisualBuilder
  {
    internal DataPointOpenHighLowCloseVisualBuilder(DataPoint dataPoint)
      : base(dataPoint)
    {
    }

    internal override void BuildMainVisual()
    {
      Canvas mainCanvas = new Canvas();
      double yLowDevice = DataPoint.YLowDevice;
      double yHighDevice = DataPoint.YHighDevice;
      // Skips the point only when its whole low-to-high span is outside 0 to height. For example,
      // with height 500, low 520 and high 510 give a minimum of 510 > 500, so it is skipped. A
      // span that is partly visible is still drawn.
      if (Math.Max(yLowDevice, yHighDevice) < 0.0 ||
          Math.Min(yLowDevice, yHighDevice) > DataPoint.Chart.CoordinatesMapping.Height)
      {
        // An empty canvas is still set, so the point always ends up with a main visual.
        SetMainVisual(mainCanvas);
        return;  // nothing to render - data point is out of the chart.
      }
      mainCanvas.Width = Series.FinancialDataPointWidth;
      mainCanvas.Height = DataPoint.Chart.CoordinatesMapping.Height;

      System.Windows.Media.Brush strokeBrush;
      if (Series.Stroke != null)
      {
        strokeBrush = Series.Stroke;
      }
      else
      {
        strokeBrush = Series.OwningChart.ChartPalette.FinancialPointStrokeBrush;
      }
      // Thickness defaults to 1 unless the series has a known value.
      double strokeThickness = Series.StrokeThicknessKnown ? Series.StrokeThickness : 1.0;

      Line line;

      double w = Series.FinancialDataPointWidth;

      // The vertical low-to-high line.
      line = new Line();
      line.Stroke = strokeBrush;
      line.StrokeThickness = strokeThickness;
      line.X1 = DataPoint.XDevice;
      line.X2 = DataPoint.XDevice;
      line.Y1 = DataPoint.YLowDevice;
      line.Y2 = DataPoint.YHighDevice;
      mainCanvas.Children.Add(line);

      // The open tick runs leftward from the center line.
      line = new Line();
      line.Stroke = strokeBrush;
      line.StrokeThickness = strokeThickness;
      line.X1 = DataPoint.XDevice - w * 0.5;
      line.X2 = DataPoint.XDevice;
      line.Y1 = DataPoint.YOpenDevice;
      line.Y2 = DataPoint.YOpenDevice;
      mainCanvas.Children.Add(line);

      // The close tick runs rightward from the center line.
      line = new Line();
      line.Stroke = strokeBrush;
      line.StrokeThickness = strokeThickness;
      line.X1 = DataPoint.XDevice + w * 0.5;
      line.X2 = DataPoint.XDevice;
      line.Y1 = DataPoint.YCloseDevice;
      line.Y2 = DataPoint.YCloseDevice;
      mainCanvas.Children.Add(line);

      SetMainVisual(mainCanvas);
    }
  }
}
