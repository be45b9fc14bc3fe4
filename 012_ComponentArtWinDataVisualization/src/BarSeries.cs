/*
 * Single-value bar series: YPath names the source property that holds the Y values. Changing it
 * copies the path into YPathInternal and calls UpdateSeriesAndVisual, so the data is reloaded and
 * not just redrawn. The class has no constructor of its own, so its ChartKind comes from the
 * BarKind mapping in the base.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;

    /// <summary>
    /// Represents a series that performs 2D plotting using two-dimensional data as its data source.
    /// </summary>
    public class BarSeries : BarSeriesBase
    {
        /// <summary>
        /// Gets or sets the name of the property in the source object that
        /// contains the data as a list of Y-values.
        /// </summary>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string),
            typeof(BarSeries), new PropertyMetadata(null, OnYPathChanged));

        /// <summary>
        /// Called when the YPath property has changed.
        /// </summary>
        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeries series = (BarSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }
    }
}
