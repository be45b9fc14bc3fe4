/*
 * Converts WPF colors and brushes into script-style "rgba(r,g,b,a)" strings and lists of gradient
 * stops. GetJSColor and StopPoint both go through rgba, so every color string has the same shape,
 * with alpha scaled to the range 0 to 1. Brushes that cannot be read fall back to a default:
 * GetJSColor uses black and GetJSGradient uses a two-stop red gradient.
 */
using System;
using C = ComponentArt.Win.DataVisualization.Utils.ColorExt;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public static class MCStyle
    {

        public static string GetJSColor(Color c)
        {
            return (rgba(c));
        }

        /// <summary>
        /// Only a SolidColorBrush keeps its color; any other brush, null included, yields the
        /// string for opaque black.
        /// </summary>
        public static string GetJSColor(Brush b)
        {
            var bb = b as SolidColorBrush;
            return (GetJSColor(bb == null ? Colors.Black : bb.Color ));
        }

        /// <summary>
        /// A solid brush becomes two identical stops at offsets 0 and 1, so callers can always
        /// treat the result as a gradient. A linear gradient keeps its stops in their collection
        /// order. Any other brush type, or null, recurses with a red solid brush and never returns
        /// an empty list.
        /// </summary>
        public static Collection<StopPoint> GetJSGradient(Brush b)
        {
            var r = new Collection<StopPoint>();
            if (b is System.Windows.Media.SolidColorBrush)
            {
                r.Add(new StopPoint(0, (b as SolidColorBrush).Color));
                r.Add(new StopPoint(1, (b as SolidColorBrush).Color));
            }
            else if (b is System.Windows.Media.LinearGradientBrush)
            {
                var gs = (b as LinearGradientBrush).GradientStops;
                foreach (var p in gs)
                {
                    r.Add(new StopPoint(p.Offset, p.Color));
                }
            }
            else return MCStyle.GetJSGradient(new SolidColorBrush(Colors.Red));
           
            return (r);
        }


        /// <summary>
        /// Alpha is divided by 255 and printed with three decimals. Example: A=128, R=255, G=0, B=0
        /// gives "rgba(255,0,0,0.502)", because 128/255 is about 0.50196.
        /// </summary>
        public static string rgba(Color c)
        {
            return (string.Format("rgba({0},{1},{2},{3})", c.R, c.G, c.B, (c.A / 255.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)));
        }

    }

    public class StopPoint
    {
        public StopPoint(double offset, Color color)
        {
            // The offset is rounded to three decimals, so 0.33333 is stored as 0.333. The color is
            // kept as its rgba string, not as a Color.
            this.Offset = Math.Round(offset, 3);
            this.Color = MCStyle.rgba(color);

        }

        public double Offset { get; set; }
        public string Color { get; set; }

    }
}
