using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A non-public helper that builds visual elements as part of the building and rendering of
    /// a visual tree.
    /// </summary>
    internal class SeriesVisualBuilder
    {
        internal SeriesVisualBuilder(Series series)
        {
            Series = series;
        }
        /// <summary>
        /// The series whose visuals are being built; set once by the constructor and shared by all
        /// derived builders.
        /// </summary>
        internal Series Series { get; set; }

        internal virtual ChartVisual BuildVisual()
        {
            // By default, returns an empty visual; derived builders override this.
            return new ChartVisual();
        }

        
    }
}
