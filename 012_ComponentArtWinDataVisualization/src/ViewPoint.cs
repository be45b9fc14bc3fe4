/*
 * Mutable holder of three coordinates; the parameterless constructor leaves X, Y and Z at zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class ViewPoint
    {
        public ViewPoint()
        {
        }

        /// <summary>
        /// Assigns the arguments to X, Y and Z in order.
        /// </summary>
        public ViewPoint(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
