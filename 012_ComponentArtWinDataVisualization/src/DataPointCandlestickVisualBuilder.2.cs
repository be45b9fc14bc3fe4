/*
 * Draws one financial data point as a candlestick on a Canvas and passes that canvas to
 * SetMainVisual. The body is a rectangle between the open and close device y values, filled with
 * the point's colour. Up to two vertical wick lines at XDevice run from the body's edges to the
 * high and low device values. Stroke brush and thickness come from the series, falling back to the
 * palette's financial stroke brush and a thickness of 1.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointCandlestickVisualBuilder : DataPointFinancialVisualBuilder
    {
        internal DataPointCandlestickVisualBuilder(DataPoint dataPoint) : base(dataPoint) { }

        internal override void BuildMainVisual()
        {
            Canvas panel = new Canvas();

            Brush strokeBrush;

            if (Series.Stroke != null)
            {
                strokeBrush = Series.Stroke;
            }
            else
            {
                strokeBrush = (Brush)Series.OwningChart.ChartPalette.FinancialPointStrokeBrush;
            }

            double strokeThickness = Series.StrokeThicknessKnown ? Series.StrokeThickness : 1;

            double dx = Series.FinancialDataPointWidth;

            // The smaller device y becomes the body's top edge (Canvas.Top), so the height below
            // is never negative. For example, open 120 and close 80 give a top of 80 and a height
            // of 40, whichever of the two is larger.
            double yLow = Math.Min(DataPoint.YOpenDevice, DataPoint.YCloseDevice);
            double yHigh = Math.Max(DataPoint.YOpenDevice, DataPoint.YCloseDevice);


            Rectangle box = new Rectangle();
            box.SetValue(Canvas.LeftProperty, DataPoint.XDevice - dx * 0.5);
            box.SetValue(Canvas.TopProperty, yLow);
            box.Width = dx;
            box.Height = yHigh - yLow;
            box.Stroke = strokeBrush;
            box.StrokeThickness = strokeThickness;

            box.Fill = new SolidColorBrush(DataPoint.ActualColor);

            panel.Children.Add(box);

            panel.Width = dx;
            panel.Height = DataPoint.Chart.CoordinatesMapping.Width;

            // The upper wick starts at the body's top edge (yLow) and is skipped when the high
            // lands exactly on that edge, which would make a zero-length line.
            if (DataPoint.YHighDevice != yLow)
            {
                var stem = new Line();

                stem.Stroke = strokeBrush;
                stem.StrokeThickness = strokeThickness;
                stem.X1 = DataPoint.XDevice;
                stem.X2 = DataPoint.XDevice;
                stem.Y1 = yLow;
                stem.Y2 = DataPoint.YHighDevice;

                panel.Children.Add(stem);
            }

            // The lower wick runs from the body's bottom edge (yHigh) to the low value and is
            // likewise skipped when the two coincide.
            if (DataPoint.YLowDevice != yHigh)
            {
                var stem = new Line();

                stem.Stroke = strokeBrush;
                stem.StrokeThickness = strokeThickness;
                stem.X1 = DataPoint.XDevice;
                stem.X2 = DataPoint.XDevice;
                stem.Y1 = yHigh;
                stem.Y2 = DataPoint.YLowDevice;

                panel.Children.Add(stem);
            }

            SetMainVisual(panel);
        }
    }
}
