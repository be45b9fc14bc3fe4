using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series, which is drawn in the manner of an AreaChart,  with data-binding and no categories.
    /// </summary>
    /// <remarks>AreaSeries can be either be filled with a color that can be specified, or with a Gradient.</remarks>
    public class AreaSeries : AreaSeriesBase
    {
        /// <summary>
        /// Creates an instance of a AreaSeries that uses data in its <see cref="Series.Data"/> property to calculate the areas.
        /// </summary>
        public AreaSeries()
        {
            ChartKind = ChartKind.Area;
        }

        /// <summary>
        /// Gets or sets the path to the values.
        /// </summary>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the YPath property.
        /// </summary>
        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(AreaSeries), new PropertyMetadata(OnYPathChanged));
        /// <summary>
        /// YPathInternal is set before UpdateSeriesAndVisual so the data is reread with the new
        /// path, not only redrawn.
        /// </summary>
        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeries art = (AreaSeries)o;

            art.YPathInternal = art.YPath;
            art.UpdateSeriesAndVisual();
        }
    }
}
