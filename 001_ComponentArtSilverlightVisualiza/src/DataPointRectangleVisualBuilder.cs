/*
 * Draws a data point as a box between its two target corners, mapped to device space at a Z midway
 * through the series depth. GetClipArea returns the same box as a geometry. The element comes from
 * the series template, bound to the point through a DataPointContext. Without a template, it is a
 * rounded rectangle filled with the point's color.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	class DataPointRectangleVisualBuilder : DataPointBarVisualBuilder
	{
		internal DataPointRectangleVisualBuilder(DataPoint dataPoint) :
			base(dataPoint)
		{
		}

		internal override void BuildMainVisual()
		{
            FrameworkElement visual = null;

            DataTemplate template = DataPoint.Series.ActualDataPointRectangleTemplate;
            if (template == null)
            {
                System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
                r.RadiusX = 2.0; r.RadiusY = 2.0;

                r.Fill = new SolidColorBrush(DataPoint.ActualColor);
                visual = r;
            }
            else
            {
                DataPointContext d = new DataPointContext(DataPoint);

                visual = template.LoadContent() as FrameworkElement;
                visual.DataContext = d;
            }

            CoordinateSystem cs = CoordinateSystem;
            Point p0 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, ZTarget);
            Point p1 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, ZTarget);

            // Min and max make the box independent of corner order: p0 (50, 200) and p1 (30, 120)
            // give x 30, y 120, width 20 and height 80.
            double x = Math.Min(p0.X, p1.X);
            double y = Math.Min(p0.Y, p1.Y);
            double w = Math.Max(p0.X, p1.X) - x;
            double h = Math.Max(p0.Y, p1.Y) - y;

            visual.Width = w; visual.Height = h;
            
            Canvas.SetLeft(visual, x);
            Canvas.SetTop(visual, y);

			SetMainVisual(visual);
		}

        /// <summary>
        /// Depth 100 with top padding 10 and bottom padding 20 gives (100 - 10 + 20) / 2 = 55.
        /// </summary>
        double ZTarget
        {
            get 
            {
                
                Mapping map = Series.Mapping;
                return (map.ActualDepth - Series.Padding.Top + Series.Padding.Bottom) / 2.0;
            }
        }

        internal override Geometry GetClipArea()
        {
            CoordinateSystem cs = CoordinateSystem;
            Point p0 = cs.Target2Device(DataPoint.X0Target, DataPoint.Y0Target, ZTarget);
            Point p1 = cs.Target2Device(DataPoint.X1Target, DataPoint.Y1Target, ZTarget);

            double x0 = Math.Min(p0.X, p1.X);
            double x1 = Math.Max(p0.X, p1.X);
            double y0 = Math.Min(p0.Y, p1.Y);
            double y1 = Math.Max(p0.Y, p1.Y);
            RectangleGeometry g = new RectangleGeometry();
            g.Rect = new Rect(x0, y0, x1 - x0, y1 - y0);
            return g;
        }
    }
}
