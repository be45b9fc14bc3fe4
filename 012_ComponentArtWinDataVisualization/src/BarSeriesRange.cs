/*
 * Range bar series: each bar spans a low and a high value read from the properties named by
 * FromPath and ToPath. Each path change is copied into its internal member and triggers its own
 * UpdateSeriesAndVisual, so setting both paths causes two data reloads.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;

    /// <summary>
    /// Represents a series that performs 2D plotting using two-dimensional data as its data source.
    /// </summary>
    public class BarSeriesRange : BarSeriesBase
    {
        /// <summary>
        /// Gets or sets the name of the property in the source object that contains the data as a list of low thresholds.
        /// </summary>
        public string FromPath
        {
            get { return (string)GetValue(FromPathProperty); }
            set { SetValue(FromPathProperty, value); }
        }

        public static readonly DependencyProperty FromPathProperty =
            DependencyProperty.Register("FromPath", typeof(string), typeof(BarSeriesRange),
            new PropertyMetadata(null, OnFromPathChanged));

        /// <summary>
        /// Called when the FromPath property has changed.
        /// </summary>
        private static void OnFromPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeriesRange series = (BarSeriesRange)o;
            // The internal member is written before the update, so the reload uses the new
            // low-threshold path.
            series.FromPathInternal = series.FromPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Gets or sets the name of the property in the source object that contains the data as a list of high thresholds.
        /// </summary>
        public string ToPath
        {
            get { return (string)GetValue(ToPathProperty); }
            set { SetValue(ToPathProperty, value); }
        }

        public static readonly DependencyProperty ToPathProperty =
            DependencyProperty.Register("ToPath", typeof(string), typeof(BarSeriesRange),
            new PropertyMetadata(null, OnToPathChanged));

        /// <summary>
        /// Called when the ToPath property has changed.
        /// </summary>
        private static void OnToPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BarSeriesRange series = (BarSeriesRange)o;
            // Does the same as FromPath for the high-threshold path, stored in ToPathInternal, and
            // leaves the other path untouched.
            series.ToPathInternal = series.ToPath;
            series.UpdateSeriesAndVisual();
        }
    }
}
