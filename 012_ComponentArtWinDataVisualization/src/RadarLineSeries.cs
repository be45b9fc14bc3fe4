/*
 * A radar line series: Y values come from YPath, the contour shape from LineKind, and per-point
 * markers from MarkerVisible and Marker. Each dependency property's callback copies the new value
 * into an inherited internal field (YPathInternal, LineKindInternal, MarkerVisibleInternal,
 * MarkerInternal). YPath then asks for a full series update, while the marker settings ask for a
 * redraw. Animator handling matches the radar area series: a user animator is linked back to this
 * series and mirrored into the base Animator property; otherwise DefaultAnimator makes a
 * RadarLineSeriesAnimator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// LineSeries
    /// </summary>
    public class RadarLineSeries : Series , IRadarMainChartAreaMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadarLineSeries"/> class.
        /// </summary>
        public RadarLineSeries()
            : base()
        {
            ChartKind = ChartKind.Line;
        }

        /// <summary>
        /// Radar lines report that they need no per-point highlighting.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            return false;
        }

        /// <summary>
        /// Identifies the YPath dependency property.
        /// </summary>
        /// <value>
        /// A string specifying the path to use for Y values.
        /// </value>
        public static readonly DependencyProperty YPathProperty =
            DependencyProperty.Register("YPath", typeof(string), typeof(RadarLineSeries),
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
            // The path is copied into YPathInternal first, so UpdateSeriesAndVisual works with the
            // new path.
            RadarLineSeries series = (RadarLineSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Identifies the LineKind dependency property.
        /// </summary>
        /// <remarks>
        /// The <see cref="LineKind">line kind</see> 
        /// can be <see cref="LineKind.Polygon"/> or 
        /// <see cref="LineKind.Smooth"/> or
        /// <see cref="LineKind.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty LineKindProperty =
            DependencyProperty.Register("LineKind", typeof(LineKind), typeof(RadarLineSeries),
            new PropertyMetadata(LineKind.Polygon, OnLineKindChanged));

        /// <summary>
        /// Gets or sets the kind of line to use when drawing the Radar contour.
        /// </summary>
        /// <value>
        ///  One of the values of <see cref="LineKind"/> enumeration.:
        ///  <see cref="LineKind.Polygon">Polygon</see> for drawing Radar contour 
        /// as a sequence of straight line segments, 
        /// or <see cref="LineKind.Smooth">Smooth</see> for drawing  
        /// a smooth curve interpolating the successive data points.
        /// </value>
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }
        static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries series = (RadarLineSeries)o;
            // LineKind is mirrored into LineKindInternal, the field shared with the area series'
            // AreaKind.
            series.LineKindInternal = series.LineKind;
        }


        /// <summary>
        /// Identifies the MarkerVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibleProperty =
            DependencyProperty.Register("MarkerVisible", typeof(bool), typeof(RadarLineSeries),
            new PropertyMetadata(false, OnMarkerVisibleChanged));

        /// <summary>
        /// Gets or sets a value indicating whether to show markers on the lines connecting data points.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if a marker should be displayed at each data point
        /// ; otherwise, <see langword="false"/>.
        /// </value>
        public bool MarkerVisible
        {
            get { return (bool)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }
        static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // MarkerVisibleInternal is set before UpdateChartVisual, so the redraw already has the
            // new visibility.
            RadarLineSeries series = (RadarLineSeries)o;
            series.MarkerVisibleInternal = series.MarkerVisible;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Identifies the Marker dependency property.
        /// </summary>
        /// <remarks>
        /// The marker can be any <see cref="PlacementContainer"/> object. Or,
        /// it can be a string, which is assumed to be the path to a XAML file
        /// in the application ("Name.XAML"). Such a XAML files is simply a file
        /// which contains either a <see cref="Shape"/> or a <see cref="PlacementContainer"/>
        /// object.
        /// </remarks>
        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register("Marker", typeof(Object), typeof(RadarLineSeries),
            new PropertyMetadata(null, OnMarkerChanged));

        /// <summary>
        /// Gets or sets a marker to represent the data items in the series.
        /// </summary>
        /// <value>
        /// A value of <see cref="Marker">marker</see> which is the path
        /// to the Marker(.xaml) file or the Marker object itself.
        /// </value>
        public Object Marker
        {
            get
            {
                return ((Marker)GetValue(MarkerProperty));
            }
            // A Marker or null is stored as given, and a string is wrapped in new Marker(string),
            // which the remarks above describe as a path to a XAML marker file. A value of any
            // other type is dropped without error, and the current marker stays.
            set
            {
                if (value is Marker || value == null)
                {
                    SetValue(MarkerProperty, value);
                }
                else if (value is string)
                {
                    SetValue(MarkerProperty, new Marker((string)value));
                }
            }
        }
        static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A new value that is not a Marker becomes null in MarkerInternal; the redraw follows
            // either way.
            RadarLineSeries series = (RadarLineSeries)o;
            series.MarkerInternal = e.NewValue as Marker ;
            series.UpdateChartVisual();
        }

        /// <summary>
        ///  DependencyPropert for Animator
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(RadarLineSeriesAnimator), typeof(RadarLineSeries),
            new PropertyMetadata(null, OnAnimatorChanged));

        /// <summary>
        /// Gets or sets a value of <see cref="RadarLineSeriesAnimator"/> type that specifies the animator for the series.
        /// </summary>
        /// <value>
        /// The <see cref="RadarLineSeriesAnimator"/> that specifies how the data points should be animated.
        /// </value>
        public RadarLineSeriesAnimator Animator
        {
            get { return (RadarLineSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }
        static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A non-null animator is pointed back at this series. The value, null included, is
            // then mirrored into SeriesBase.AnimatorProperty so the base class holds the same
            // animator.
            RadarLineSeries lineSeries = (RadarLineSeries)o;
            if (e.NewValue != null)
            {
                (e.NewValue as RadarLineSeriesAnimator).Series = lineSeries;
            }
            lineSeries.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
        }
        /// <summary>
        /// Gets the animator that is created for the type of series.
        /// </summary>
        /// <returns>
        /// An <see cref="Animator"/> of type <see cref="RadarLineSeriesAnimator"/>.
        /// </returns>
        public override Animator DefaultAnimator()
        {
            // A user-set animator wins. Otherwise a new RadarLineSeriesAnimator is created on each
            // call and kept in createdAnimator, replacing the previous one.
            if (Animator != null)
            {
                return Animator;
            }

            createdAnimator = new RadarLineSeriesAnimator(){ Series = this};
            return createdAnimator;
        }

        /// <summary>
        /// Holds the last animator built by DefaultAnimator; it stays unset while a user animator
        /// is present.
        /// </summary>
        private RadarLineSeriesAnimator createdAnimator;


    } // class RadarLineSeries

} // namespace ComponentArt.Win.DataVisualization.Charting
