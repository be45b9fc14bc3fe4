using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series, which is drawn in the manner of an Area Chart, using data with Min- and Max-values.
    /// </summary>
    /// <remarks>AreaSeriesRange can be either be filled with a color that can be specified, or with a Gradient.</remarks>
    public class AreaSeriesRange : AreaSeriesBase
    {
        /// <summary>
        /// Creates an instance of a AreaSeriesRange that uses data in its <see cref="Series.Data"/> property to calculate the areas.
        /// </summary>
        public AreaSeriesRange()
        {
            ChartKind = ChartKind.Area;
        }

        /// <summary>
        /// Gets or sets the path to the start values.
        /// </summary>
        public string FromPath
        {
            get { return (string)GetValue(FromPathProperty); }
            set { SetValue(FromPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the FromPath property.
        /// </summary>
        public static readonly DependencyProperty FromPathProperty =
            DependencyProperty.Register("FromPath", typeof(string), typeof(AreaSeriesRange), new PropertyMetadata(OnFromPathChanged));
        /// <summary>
        /// Both the series data and the visual are refreshed, because a new path changes which
        /// values are read.
        /// </summary>
        private static void OnFromPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesRange art = (AreaSeriesRange)o;

            art.FromPathInternal = art.FromPath;
            art.UpdateSeriesAndVisual();

        }

        /// <summary>
        /// Gets or sets the path to the end values.
        /// </summary>
        public string ToPath
        {
            get { return (string)GetValue(ToPathProperty); }
            set { SetValue(ToPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the ToPath property.
        /// </summary>
        public static readonly DependencyProperty ToPathProperty =
            DependencyProperty.Register("ToPath", typeof(string), typeof(AreaSeriesRange), new PropertyMetadata(OnToPathChanged));
        /// <summary>
        /// FromPath and ToPath update independently, so after setting only one of them the series
        /// is rebuilt with the other's current value.
        /// </summary>
        private static void OnToPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AreaSeriesRange art = (AreaSeriesRange)o;

            art.ToPathInternal = art.ToPath;
            art.UpdateSeriesAndVisual();

        }
    }
}
