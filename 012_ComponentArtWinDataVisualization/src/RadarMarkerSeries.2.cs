/*
 * Defines an internal radar series drawn as markers. Its YPath dependency property is mirrored
 * into YPathInternal and triggers a data-and-visual update, and its chart kind starts as Marker.
 */
using System;
using System.Windows;
namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Displays a series of markers located in the domain of polar coordinates.
    /// </summary>
    internal class RadarMarkerSeries : Series, IRadarMainChartAreaMember
    {
        #region YPath Dependency Property
        public static readonly DependencyProperty YPathProperty
            = DependencyProperty.Register("YPath", typeof(String), typeof(RadarMarkerSeries),
                new PropertyMetadata(new PropertyChangedCallback(OnYPathChanged)));
        public String YPath
        {
            get { return (String)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }
        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarMarkerSeries s = (RadarMarkerSeries)o;
            s.YPathInternal = s.YPath;
            // A new path changes the values read, so both the series data and its visual are
            // refreshed.
            s.UpdateSeriesAndVisual();
        }
        #endregion YPath Dependency Property

        public RadarMarkerSeries()
            : base()
        {
            // On radar charts, Marker is routed to the points visual builder.
            this.ChartKind = ChartKind.Marker;
        }
    }
}
