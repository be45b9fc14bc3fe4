/*
 * An internal radar series that shows each point as a marker; the constructor sets
 * ChartKind.Marker. Only YPath is declared here. A change to it is copied into YPathInternal and
 * followed by UpdateSeriesAndVisual, the same path-then-update order the line and area radar
 * series use.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// MarkerSeries
    /// </summary>
    internal class RadarMarkerSeries : Series , IRadarMainChartAreaMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadarMarkerSeries"/> class.
        /// </summary>
        public RadarMarkerSeries()
            : base()
        {
            ChartKind = ChartKind.Marker;
        }

        /// <summary>
        /// Identifies the YPath dependency property.
        /// </summary>
        /// <value>
        /// A string specifying the path to use for Y values.
        /// </value>
        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(RadarMarkerSeries),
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
            // The path is stored in YPathInternal before the update call, so the update reads the
            // new path.
            RadarMarkerSeries series = (RadarMarkerSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }


    } // class RadarMarkerSeries

} // namespace ComponentArt.Win.DataVisualization.Charting
