/*
 * A radar area series that reads one Y value per point; the constructor marks it as an area chart.
 * When YPath changes, the new path is copied into YPathInternal and UpdateSeriesAndVisual is
 * called. The styling properties of the base class only call UpdateChartVisual.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Utils;


namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Radar Area Series
    /// </summary>
    public class RadarAreaSeries : RadarAreaSeriesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadarAreaSeries"/> class.
        /// </summary>
        public RadarAreaSeries()
            : base()
        {
            ChartKind = ChartKind.Area;
        }

        /// <summary>
        /// Identifies the YPath dependency property.
        /// </summary>
        /// <value>
        /// A string specifying the path to use for Y values.
        /// </value>
        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(RadarAreaSeries),
            new PropertyMetadata(null, OnYPathChanged));

        /// <summary>
        /// Gets or sets an user specified string that serves as a path to find the Y field in a a data source; for example, "Table/Column".
        /// </summary>
        /// <value>
        /// The order of the y axis. 
        /// </value>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The path is copied into YPathInternal before the update call, so the update already
            // sees the new path.
            RadarAreaSeries series = (RadarAreaSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

    } // class RadarAreaSeries

} // namespace ComponentArt.Win.DataVisualization.Charting
