using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Series that draws each point as a marker or bubble, with an optional ZPath giving the bubble
    /// size.
    /// </summary>
    public class MarkerSeries : MarkerSeriesBase
    {
        /// <summary>
        /// Defines the YPath dependency property.
        /// </summary>
        public static readonly DependencyProperty YPathProperty = DependencyProperty.Register("YPath", typeof(string), typeof(MarkerSeries), new PropertyMetadata(new PropertyChangedCallback(OnYPathChanged)));
        /// <summary>
        /// Defines the ZPath dependency property.
        /// </summary>
        public static readonly DependencyProperty ZPathProperty = DependencyProperty.Register("ZPath", typeof(string), typeof(MarkerSeries), new PropertyMetadata(new PropertyChangedCallback(OnZPathChanged)));

        /// <summary>
        /// Initializes a new instance of the MarkerSeries class.
        /// </summary>
        public MarkerSeries()
        {
            this.ChartKind = ChartKind.Marker;
        }

        /// <summary>
        /// Gets or sets the property name of the VisiPointMember you are going to use to produce graphical 
        /// elements (bubbles, lines or bars) of the Series. The assigned property should be of a type 
        /// that can convert to a double.
        /// </summary>
        /// <value>The default value is null.</value>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeries series = (MarkerSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Gets or sets the property name of the DataPoint (VisiPointMember) that will contain the Z-axis (usually depth) value of the Series.
        /// </summary>
        /// <value>The default value is null.</value>
        public string ZPath
        {
            get { return (string)GetValue(ZPathProperty); }
            set { SetValue(ZPathProperty, value); }
        }

        private static void OnZPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeries series = (MarkerSeries)o;
            series.ZPathInternal = series.ZPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Finds the data point under the given position and reports it with this series.
        /// </summary>
        internal override void GetActiveObjects(Point position, ref Series activeSeries, ref DataPoint activePoint)
        {
            // Without a coordinate mapping nothing can be hit-tested, so both outputs are cleared.
            if (this.CoordinatesMapping == null)
            {
                activeSeries = null;
                activePoint = null;
                return;
            }

            // The first point whose region contains the position wins; if none does, both ref
            // arguments are left as they came in.
            foreach (DataPoint p in this.DataPoints)
            {
                if (p.Builder.IsAt(position))
                {
                    activePoint = p;
                    activeSeries = this;
                    return;
                }
            }
        }
    }
}
