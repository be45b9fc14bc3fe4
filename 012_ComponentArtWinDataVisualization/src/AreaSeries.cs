/*
 * Single-value area series: YPath names the source property that holds the Y values. Unlike the
 * styling properties of the base, a path change calls UpdateSeriesAndVisual, so the data is read
 * again rather than only redrawn.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;

    /// <summary>
    /// Represents a series that displays area for its data items. Derives from AreaSeriesBase.
    /// </summary>
    public class AreaSeries : AreaSeriesBase
    {
        /// <summary>
        /// Gets or sets the name of the property in the source object that contains the data as a list of Y-values.
        /// </summary>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string),
            typeof(AreaSeries), new PropertyMetadata(null, OnYPathChanged));

        /// <summary>
        /// Called when the YPath property has changed.
        /// </summary>
        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeries series = (AreaSeries)o;
            // The path is copied into YPathInternal before the update, so the update reads the new
            // path.
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Constructs an AreaSeries.
        /// </summary>
        public AreaSeries()
        {
            // Repeats the base class's ChartKind.Area setting.
            this.ChartKind = ChartKind.Area;
        }
    }
}
