/*
 * Draws a candlestick: a filled box between the open and close device positions, plus wick lines
 * reaching to the high and low. The stroke comes from the series or, if the series has none, from
 * the chart palette. Thickness defaults to 1 unless the series has a known value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CA = ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
  /// <summary>
  /// The visual builder for a candlestick data point.
  /// </summary>
  internal class DataPointCandlestickVisualBuilder : DataPointFinancialVisualBuilder
  {
    internal DataPointCandlestickVisualBuilder(DataPoint dataPoint) : base(dataPoint)
    {
    }

    internal override void BuildMainVisual()
    {
      Canvas mainCanvas = new Canvas();

      Brush strokeBrush;
      if (Series.Stroke != null)
      {
        strokeBrush = Series.Stroke;
      }
      else
      {
        strokeBrush = Series.OwningChart.ChartPalette.FinancialPointStrokeBrush;
      }
      double strokeThickness = Series.StrokeThicknessKnown ? Series.StrokeThickness : 1.0;
      double boxWidth = Series.FinancialDataPointWidth;

      // Min and max keep the box height non-negative whether the point closed above or below its
      // open.
      double boxTop = Math.Min(DataPoint.YOpenDevice, DataPoint.YCloseDevice);
      double boxBottom = Math.Max(DataPoint.YOpenDevice, DataPoint.YCloseDevice);
      System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
      rect.SetValue(Canvas.LeftProperty, DataPoint.XDevice - boxWidth * 0.5);
      rect.SetValue(Canvas.TopProperty, boxTop);
      rect.Width = boxWidth;
      rect.Height = boxBottom - boxTop;
      rect.Stroke = strokeBrush;
      rect.StrokeThickness = strokeThickness;
      // Only the box is filled with the point's color. The wicks use the stroke brush.
      rect.Fill = new SolidColorBrush(DataPoint.ActualColor);
      mainCanvas.Children.Add(rect);
      mainCanvas.Width = boxWidth;
      mainCanvas.Height = DataPoint.Chart.CoordinatesMapping.Width;

      // The wick is drawn only when the high differs exactly from the box edge, so a high equal to
      // the open or close adds no zero-length line.
      if (DataPoint.YHighDevice != boxTop)
      {
        System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
        line.Stroke = strokeBrush;
        line.StrokeThickness = strokeThickness;

        line.X1 = DataPoint.XDevice;
        line.X2 = DataPoint.XDevice;
        line.Y1 = boxTop;
        line.Y2 = DataPoint.YHighDevice;
        mainCanvas.Children.Add(line);
      }

      // The lower wick follows the same rule against the box's other edge.
      if (DataPoint.YLowDevice != boxBottom)
      {
        System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
        line.Stroke = strokeBrush;
        line.StrokeThickness = strokeThickness;

        line.X1 = DataPoint.XDevice;
        line.X2 = DataPoint.XDevice;
        line.Y1 = boxBottom;
        line.Y2 = DataPoint.YLowDevice;

        mainCanvas.Children.Add(line);
      }

      SetMainVisual(mainCanvas);
    }
  }
}
