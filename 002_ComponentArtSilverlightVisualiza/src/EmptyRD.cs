/*
 * Declares a Silverlight Page subclass whose constructor adds no setup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public partial class EmptyRD : Page
    {
        /// <summary>
        /// Does nothing beyond the implicit base Page constructor call.
        /// </summary>
        public EmptyRD()
        {
        }
    }
}
