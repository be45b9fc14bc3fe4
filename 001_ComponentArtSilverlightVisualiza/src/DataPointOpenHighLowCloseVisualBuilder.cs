/*
 * Draws an open-high-low-close bar: a vertical line from low to high, a tick to the left at the
 * open and a tick to the right at the close. All three sit on a Canvas passed to SetMainVisual.
 * Stroke and thickness fall back to the palette brush and 1.0 when the series does not set them.
 */
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	class DataPointOpenHighLowCloseVisualBuilder : DataPointFinancialVisualBuilder
	{
		internal DataPointOpenHighLowCloseVisualBuilder(DataPoint dataPoint) :
			base(dataPoint)
		{
		}
        internal override void BuildMainVisual()
        {
            Canvas visual = new Canvas();
            visual.Width = Series.FinancialDataPointWidth;
            visual.Height = DataPoint.Chart.Coordinates.DrawingAreaHeight;
            // Layout rounding snaps the thin lines to whole pixels.
            visual.UseLayoutRounding = true;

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
            Line line;

            line = new Line();
            line.Stroke = stroke;
            line.StrokeThickness = thickness;
            line.X1 = DataPoint.XDevice;
            line.X2 = DataPoint.XDevice;
            line.Y1 = DataPoint.YLowDevice;
            line.Y2 = DataPoint.YHighDevice;
            visual.Children.Add(line);

            line = new Line();
            line.Stroke = stroke;
            line.StrokeThickness = thickness;
            // Each tick is half the point width long: width 10 at X 100 gives an open tick from 95
            // to 100 and a close tick from 105 to 100.
            line.X1 = DataPoint.XDevice - w * 0.5;
            line.X2 = DataPoint.XDevice;
            line.Y1 = DataPoint.YOpenDevice;
            line.Y2 = DataPoint.YOpenDevice;
            visual.Children.Add(line);

            line = new Line();
            line.Stroke = stroke;
            line.StrokeThickness = thickness;
            line.X1 = DataPoint.XDevice + w * 0.5;
            line.X2 = DataPoint.XDevice;
            line.Y1 = DataPoint.YCloseDevice;
            line.Y2 = DataPoint.YCloseDevice;
            visual.Children.Add(line);

            SetMainVisual(visual);
        }
	}
}
