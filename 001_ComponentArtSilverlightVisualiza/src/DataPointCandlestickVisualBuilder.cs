/*
 * Draws one candlestick: a filled body between the open and close device positions, plus wicks up
 * to the high and down to the low. All parts sit on one Canvas that is handed to SetMainVisual.
 * Stroke and thickness come from the series when it sets them, and otherwise from the chart
 * palette and 1.0.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	class DataPointCandlestickVisualBuilder : DataPointFinancialVisualBuilder
	{
        internal DataPointCandlestickVisualBuilder(DataPoint dataPoint) :
			base(dataPoint)
		{
		}

		internal override void BuildMainVisual()
		{
			Canvas result = new Canvas();
			Brush stroke;
			if (Series.Stroke != null)
			{
				stroke = Series.Stroke;
			}
			else
			{
				stroke = Series.OwningChart.Palette.FinancialPointStrokeBrush;
			}
			double thickness = Series.StrokeThicknessKnown ? Series.StrokeThickness : 1.0;
            double w = Series.FinancialDataPointWidth;
            // Min and max let the body work for rising and falling points alike: open 120 and
            // close 80 give yTop 80, yBottom 120 and a body height of 40.
            double yTop = Math.Min(DataPoint.YOpenDevice, DataPoint.YCloseDevice);
            double yBottom = Math.Max(DataPoint.YOpenDevice, DataPoint.YCloseDevice);

            Rectangle rect = new Rectangle();
            rect.SetValue(Canvas.LeftProperty, DataPoint.XDevice - w * 0.5);
            rect.SetValue(Canvas.TopProperty, yTop);
            rect.Width = w;
            rect.Height = yBottom - yTop;
            rect.Stroke = stroke;
            rect.StrokeThickness = thickness;
            rect.Fill = new SolidColorBrush(DataPoint.ActualColor);
            result.Children.Add(rect);

            result.Width = w;
            result.Height = DataPoint.Chart.Coordinates.DrawingAreaHeight;

			// A wick is added only when it has nonzero length. With high 60, the upper wick runs
			// from 80 to 60; a high equal to the body edge adds no line.
			if (DataPoint.YHighDevice != yTop)
			{
				Line line = new Line();
				line.Stroke = stroke;
                line.StrokeThickness = thickness;
				line.X1 = DataPoint.XDevice;
				line.X2 = DataPoint.XDevice;
				line.Y1 = yTop;
                line.Y2 = DataPoint.YHighDevice;
				result.Children.Add(line);
			}

			if (DataPoint.YLowDevice != yBottom)
			{
				Line line = new Line();
				line.Stroke = stroke;
                line.StrokeThickness = thickness;
				line.X1 = DataPoint.XDevice;
				line.X2 = DataPoint.XDevice;
				line.Y1 = yBottom;
                line.Y2 = DataPoint.YLowDevice;
				result.Children.Add(line);
			}

			SetMainVisual(result);
		}
	}
}
