/*
 * Draws a flat bar data point as a rectangle positioned at its device rectangle. An existing
 * single-rectangle visual is reused with only its fill refreshed. Otherwise a bar series' data
 * point template is loaded with a DataPointContext, or a plain rectangle is built. The clip area
 * is the bar's rectangle projected at the depth given by ZTarget.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A data point visual builder for Bar Charts.
    /// </summary>
    internal class DataPointRectangleVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointRectangleVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            FrameworkElement content = null;

            // check if we already have a rectangle that we can re-use.
            if (mainCanvas != null && mainCanvas.Children.Count == 1 && mainCanvas.Children[0] is Rectangle)
            {
                // We can simply update the fill brush
                content = (mainCanvas.Children[0] as Rectangle);
                (content as Rectangle).Fill = new SolidColorBrush(DataPoint.ActualColor);
            }
            else
            {
                // Only BarSeriesBase series can supply a template. Other series always get a plain
                // rectangle.
                BarSeriesBase barSeries = DataPoint.Series as BarSeriesBase;
                DataTemplate datapointRectTemplate = barSeries == null ? null : barSeries.ActualDataPointRectangleTemplate;

                if (datapointRectTemplate == null)
                {
                    content = new Rectangle()
                    {
                        Fill = new SolidColorBrush(DataPoint.ActualColor),
                        Stroke = Series.Stroke,
                        StrokeThickness = Series.StrokeThickness,
                    };
                }
                else
                {
                    // The template's content is bound to a DataPointContext for this point.
                    DataPointContext context = new DataPointContext(DataPoint);

                    content = datapointRectTemplate.LoadContent() as FrameworkElement;
                    content.DataContext = context;
                }
            }

            // Size and canvas position are set on every call, including the reuse path, so a
            // reused rectangle follows moved or resized bars.
            Rect targetRect = DeviceRect();

            content.Width = targetRect.Width;
            content.Height = targetRect.Height;

            content.SetValue(Canvas.LeftProperty, targetRect.X);
            content.SetValue(Canvas.TopProperty, targetRect.Y);

            SetMainVisual(content);
        }

        /// <summary>
        /// Depth at which the clip rectangle is projected: half of ActualDepth minus Padding.Top
        /// plus Padding.Bottom.
        /// </summary>
        private double ZTarget
        {
            get
            {
                return (Series.CoordinateSystem.ActualDepth - Series.Padding.Top + Series.Padding.Bottom) / 2.0;
            }
        }

        internal override System.Windows.Media.Geometry GetClipArea()
        {
            ChartCoordinatesMapping mapping = CoordinateSystem;
            Point point0 = mapping.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, ZTarget);
            Point point1 = mapping.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, ZTarget);

            // Min and max give a non-negative width and height whichever way the axes run.
            double x0 = Math.Min(point0.X, point1.X);
            double x1 = Math.Max(point0.X, point1.X);

            double y0 = Math.Min(point0.Y, point1.Y);
            double y1 = Math.Max(point0.Y, point1.Y);

            System.Windows.Media.RectangleGeometry rectGeom = new System.Windows.Media.RectangleGeometry() { Rect = new System.Windows.Rect(x0, y0, x1 - x0, y1 - y0) };
            return rectGeom;
        }
    }
}
