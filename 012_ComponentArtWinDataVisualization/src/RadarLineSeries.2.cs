/*
 * Defines a line series for radar charts. It is configured through WPF dependency properties, and
 * each change callback copies the new value into the matching internal field on Series. YPath
 * changes rebuild the series data and its visual; MarkerVisible and Marker changes refresh only
 * the chart visual. LineKind changes copy the value without requesting an update. An animator can
 * be assigned or, failing that, created on demand, and either way it is linked back to this
 * series.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Displays a series of curved segments defined in the domain of radar chart polar coordinates theta and r.
    /// </summary>
    public class RadarLineSeries : Series, IRadarMainChartAreaMember
    {
        #region YPath Dependency Property
        public static readonly DependencyProperty YPathProperty
            = DependencyProperty.Register("YPath", typeof(String), typeof(RadarLineSeries),
                new PropertyMetadata(new PropertyChangedCallback(OnYPathChanged)));
        public String YPath
        {
            get { return (String)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }
        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries s = (RadarLineSeries)o;
            // Besides the copy, UpdateSeriesAndVisual is called, because a new path changes which
            // values are read.
            s.YPathInternal = s.YPath;
            s.UpdateSeriesAndVisual();
        }
        #endregion YPath Dependency Property

        #region LineKind Dependency Property
        public static readonly DependencyProperty LineKindProperty
            = DependencyProperty.Register("LineKind", typeof(LineKind), typeof(RadarLineSeries),
                new PropertyMetadata(new PropertyChangedCallback(OnLineKindChanged)));
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }
        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries s = (RadarLineSeries)o;
            // Only the internal value is updated here; no refresh is triggered.
            s.LineKindInternal = s.LineKind;
        }
        #endregion LineKind Dependency Property

        #region MarkerVisible Dependency Property
        public static readonly DependencyProperty MarkerVisibleProperty
            = DependencyProperty.Register("MarkerVisible", typeof(bool), typeof(RadarLineSeries),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerVisibleChanged)));
        public bool MarkerVisible
        {
            get { return (bool)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }
        private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries s = (RadarLineSeries)o;
            s.MarkerVisibleInternal = s.MarkerVisible;
            s.UpdateChartVisual();
        }
        #endregion MarkerVisible Dependency Property

        #region Marker Dependency Property
        public static readonly DependencyProperty MarkerProperty
            = DependencyProperty.Register("Marker", typeof(ComponentArt.Win.DataVisualization.Common.Marker), typeof(RadarLineSeries),
                new PropertyMetadata(new PropertyChangedCallback(OnMarkerChanged)));
        public ComponentArt.Win.DataVisualization.Common.Marker Marker
        {
            get { return (ComponentArt.Win.DataVisualization.Common.Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }
        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries s = (RadarLineSeries)o;
            // Reads the marker from the event's new value; a null clears the internal marker.
            s.MarkerInternal = (e.NewValue as ComponentArt.Win.DataVisualization.Common.Marker);
            s.UpdateChartVisual();
        }
        #endregion Marker Dependency Property

        #region Animator Dependency Property
        public static readonly DependencyProperty AnimatorProperty
          = DependencyProperty.Register("Animator", typeof(RadarLineSeriesAnimator), typeof(RadarLineSeries),
              new PropertyMetadata(new PropertyChangedCallback(OnAnimatorChanged)));
        public RadarLineSeriesAnimator Animator
        {
            get { return (RadarLineSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            RadarLineSeries s = (RadarLineSeries)o;
            // Assigning an animator links it back to this series. Clearing the property leaves the
            // old animator's Series link unchanged.
            if (e.NewValue != null)
                (e.NewValue as RadarLineSeriesAnimator).Series = s;
        }

        RadarLineSeriesAnimator createdAnimator;

        /// <summary>
        /// Returns a RadarLineSeriesAnimator instance with default parameter settings.
        /// </summary>
        /// <returns></returns>
        public override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator()
        {
            // An explicitly set Animator takes precedence. Otherwise a new instance is created on
            // every call, and the field keeps only the latest one.
            if (Animator != null)
                return Animator;
            else
            {
                createdAnimator = new RadarLineSeriesAnimator()
                {
                    Series = this
                };
                return createdAnimator;
            }
        }
        #endregion Animator Dependency Property

        public RadarLineSeries()
            : base()
        {
            // Line is the initial kind; on radar charts the builder factory maps it to the line
            // visual builder.
            this.ChartKind = ChartKind.Line;
        }

        internal override bool NeedsDataPointHighlighting()
        {
            return false;   // no highlighting for line series
        }

    }
}
