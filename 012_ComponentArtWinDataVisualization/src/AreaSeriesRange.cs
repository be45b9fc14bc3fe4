/*
 * Range area series: each data item spans a low and a high value, read from the source properties
 * named by FromPath and ToPath. Each path is copied into its internal member and triggers
 * UpdateSeriesAndVisual on its own. Setting both paths therefore causes two updates, and the first
 * runs while the other path may still be unset.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;

    /// <summary>
    /// Represents a series that performs 2D plotting using two-dimensional data as its data source.
    /// </summary>
    public class AreaSeriesRange : AreaSeriesBase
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
            DependencyProperty.Register("FromPath", typeof(string), typeof(AreaSeriesRange),
            new PropertyMetadata(null, OnFromPathChanged));

        /// <summary>
        /// Called when the FromPath property has changed.
        /// </summary>
        private static void OnFromPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesRange series = (AreaSeriesRange)o;
            // Copies the low-threshold path into FromPathInternal, then reloads the data and
            // redraws.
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
            DependencyProperty.Register("ToPath", typeof(string), typeof(AreaSeriesRange),
            new PropertyMetadata(null, OnToPathChanged));

        /// <summary>
        /// Called when the ToPath property has changed.
        /// </summary>
        private static void OnToPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesRange series = (AreaSeriesRange)o;
            // Follows the same steps as FromPath for the high-threshold path, writing to
            // ToPathInternal and leaving FromPathInternal untouched.
            series.ToPathInternal = series.ToPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Constructs an AreaSeriesRange.
        /// </summary>
        public AreaSeriesRange()
        {
            // Uses the same ChartKind.Area as the base, so the inherited Is3D handler can still
            // switch it to Area2D.
            this.ChartKind = ChartKind.Area;
        }
    }
}
