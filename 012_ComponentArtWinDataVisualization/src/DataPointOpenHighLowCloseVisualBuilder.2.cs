/*
 * Draws one financial data point as an open-high-low-close bar made of three lines on a Canvas,
 * then passes the canvas to SetMainVisual. A vertical line at XDevice spans the low and high
 * device values. A horizontal tick at the open level extends half the point width to the left, and
 * one at the close level extends the same distance to the right. Stroke settings follow the
 * series, falling back to the palette's financial stroke brush and a thickness of 1, the same
 * rules the candlestick builder uses.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointOpenHighLowCloseVisualBuilder : DataPointFinancialVisualBuilder
    {
        internal DataPointOpenHighLowCloseVisualBuilder(DataPoint dataPoint) : base(dataPoint) { }

        internal override void BuildMainVisual()
        {
            Canvas panel = new Canvas();

            panel.Width = Series.FinancialDataPointWidth;
            panel.Height = DataPoint.Chart.CoordinatesMapping.Height;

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

            var stem = new Line();

            stem.Stroke = strokeBrush;
            stem.StrokeThickness = strokeThickness;
            stem.X1 = DataPoint.XDevice;
            stem.X2 = DataPoint.XDevice;
            stem.Y1 = DataPoint.YLowDevice;
            stem.Y2 = DataPoint.YHighDevice;

            panel.Children.Add(stem);

            // The same variable is reused for each new Line. The earlier line stays in the panel
            // because it has already been added.
            stem = new Line();

            stem.Stroke = strokeBrush;
            stem.StrokeThickness = strokeThickness;
            // With a width of 10 and XDevice 50, the open tick runs from x 45 to 50.
            stem.X1 = DataPoint.XDevice - dx * 0.5;
            stem.X2 = DataPoint.XDevice;
            stem.Y1 = DataPoint.YOpenDevice;
            stem.Y2 = DataPoint.YOpenDevice;

            panel.Children.Add(stem);

            stem = new Line();

            stem.Stroke = strokeBrush;
            stem.StrokeThickness = strokeThickness;
            // With the same numbers, the close tick runs from x 55 back to 50, on the opposite
            // side from the open tick.
            stem.X1 = DataPoint.XDevice + dx * 0.5;
            stem.X2 = DataPoint.XDevice;
            stem.Y1 = DataPoint.YCloseDevice;
            stem.Y2 = DataPoint.YCloseDevice;

            panel.Children.Add(stem);

            SetMainVisual(panel);
        }
    }
}
