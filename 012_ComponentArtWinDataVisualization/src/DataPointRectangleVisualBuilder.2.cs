/*
 * Builds the rectangular visual for a bar data point and computes its clip rectangle. When the
 * main canvas already holds exactly one Rectangle, that shape is reused and only its fill is
 * refreshed. Otherwise the visual comes from the series' data point template, bound to a
 * DataPointContext, or falls back to a rounded rectangle. Either way the visual is then sized and
 * placed from DeviceRect, and it is mirrored vertically when its value lies below the y axis
 * reference value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class DataPointRectangleVisualBuilder : DataPointBarVisualBuilder
    {
        internal DataPointRectangleVisualBuilder(DataPoint dataPoint)
            : base(dataPoint)
        {
        }

        internal override void BuildMainVisual()
        {
            FrameworkElement visual = null;

            // On the reuse path only the fill changes; stroke and stroke thickness keep whatever
            // was set when the rectangle was first built.
            if (mainCanvas != null && mainCanvas.Children.Count == 1 && mainCanvas.Children[0] is Rectangle)
            {
                visual = mainCanvas.Children[0] as Rectangle;

                (visual as Rectangle).Fill = new SolidColorBrush(DataPoint.ActualColor);
            }

            else
            {
                BarSeriesBase s = DataPoint.Series as BarSeriesBase;

                // Only BarSeriesBase series can supply a template; any other series gets the
                // default rectangle.
                DataTemplate dataPointRectangleTemplate = s == null ? null : (DataTemplate)s.ActualDataPointRectangleTemplate;
                                
                if (dataPointRectangleTemplate == null)
                {
                    visual = new Rectangle()
                    {
                        RadiusX = 2,
                        RadiusY = 2,

                        Fill = new SolidColorBrush(DataPoint.ActualColor),

                        Stroke = Series.Stroke,

                        StrokeThickness = Series.StrokeThickness
                    };
                }
                else
                {
                    var context = new DataPointContext(DataPoint);

                    visual = dataPointRectangleTemplate.LoadContent() as FrameworkElement;

                    visual.DataContext = context;
                }
            }

            {
                Rect r = DeviceRect();

                visual.Width = r.Width;

                visual.Height = r.Height;

                visual.SetValue(Canvas.LeftProperty, r.X);

                visual.SetValue(Canvas.TopProperty, r.Y);

                // The vertical mirror about the visual's own middle keeps the same bounds but
                // flips the content, so it suits bars below the reference value. For example, with
                // reference 0, a Y of -5 is flipped and a Y of 5 is not. A null Y is never
                // flipped.
                if (DataPoint.Y != null && Convert.ToDouble(DataPoint.Y) < Series.ActualYAxis.ReferenceValue)
                {
                    visual.RenderTransform = new ScaleTransform()
                    {
                        CenterY = r.Height / 2.0,
                        ScaleY = -1.0
                    };
                }

                SetMainVisual(visual);
            }
        }

        /// <summary>
        /// This is the mid depth adjusted by the series padding. For example, depth 100, top
        /// padding 10 and bottom padding 4 give (100 - 10 + 4) / 2 = 47.
        /// </summary>
        private double ZTarget { get { return (Series.CoordinateSystem.ActualDepth - Series.Padding.Top + Series.Padding.Bottom) / 2; } }
               
        internal override Geometry GetClipArea()
        {
            ChartCoordinatesMapping cs = CoordinateSystem;

            Point p0 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, ZTarget);
            Point p1 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, ZTarget);

            // Taking min and max of both mapped corners keeps the clip width and height
            // non-negative, whichever corner maps higher or further left.
            double minX = Math.Min(p0.X, p1.X),
                   maxX = Math.Max(p0.X, p1.X),
                   minY = Math.Min(p0.Y, p1.Y),
                   maxY = Math.Max(p0.Y, p1.Y);

            return new RectangleGeometry()
            {
                Rect = new Rect(minX, minY, maxX - minX, maxY - minY)
            };
        }
    }
}
