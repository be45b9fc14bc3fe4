using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;
using System.ComponentModel;
using System;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Base for series that draw markers or bubbles; holds the marker styling, bubble sizing and
    /// animator settings, copying each public property into its internal counterpart when it
    /// changes.
    /// </summary>
    public abstract class MarkerSeriesBase : Series, IXYMainChartAreaMember
    {
        /// <summary>
        /// Defines the BubbleSizingFactor property.
        /// </summary>
        public static readonly DependencyProperty BubbleSizingFactorProperty = DependencyProperty.Register("BubbleSizingFactor", typeof(double), typeof(MarkerSeriesBase), new PropertyMetadata(1.0, new PropertyChangedCallback(OnBubbleSizingFactorChanged)));
        
        /// <summary>
        /// Defines the Marker dependency property. 
        /// </summary>
        public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register("Marker", typeof(Marker), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMarkerChanged)));
        /// <summary>
        /// Defines the MarkerPath dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerPathProperty = DependencyProperty.Register("MarkerPath", typeof(string), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMarkerPathChanged)));
        /// <summary>
        /// Defines the MarkerSize dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerSizeProperty = DependencyProperty.Register("MarkerSize", typeof(double), typeof(MarkerSeriesBase), new PropertyMetadata(11.0, new PropertyChangedCallback(OnMarkerSizeChanged)));
        /// <summary>
        /// Defines the MarkerFill dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerFillProperty = DependencyProperty.Register("MarkerFill", typeof(Brush), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMarkerFillChanged)));
        /// <summary>
        /// Defines the MarkerStroke dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerStrokeProperty = DependencyProperty.Register("MarkerStroke", typeof(Brush), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeChanged)));
        /// <summary>
        /// Defines the MarkerStrokeThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerStrokeThicknessProperty = DependencyProperty.Register("MarkerStrokeThickness", typeof(double), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnMarkerStrokeThicknessChanged)));
        /// <summary>
        /// Defines the DataPointAnimation dependency property.
        /// </summary>
        public static readonly DependencyProperty DataPointAnimationProperty = DependencyProperty.Register("DataPointAnimation", typeof(DataPointAnimationKind), typeof(MarkerSeriesBase), new PropertyMetadata(DataPointAnimationKind.Default, new PropertyChangedCallback(OnDataPointAnimationChanged)));
        /// <summary>
        /// Defines the Animator dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register("Animator", typeof(MarkerSeriesAnimator), typeof(MarkerSeriesBase), new PropertyMetadata(new PropertyChangedCallback(OnAnimatorChanged)));
        /// <summary>
        /// Specifies the dependency property that can be used to set or retrieve the MaximumBubbleSize of the object.
        /// </summary>
        public static readonly DependencyProperty MaximumBubbleSizeProperty = DependencyProperty.Register("MaximumBubbleSize", typeof(double), typeof(MarkerSeriesBase), new PropertyMetadata(7500.0, new PropertyChangedCallback(OnMaximumBubbleSizeChanged)));
        /// <summary>
        /// Specifies the dependency property that can be used to set or retrieve the ScalingType of the object.
        /// </summary>
        public static readonly DependencyProperty ScalingTypeProperty = DependencyProperty.Register("ScalingType", typeof(ScalingType), typeof(MarkerSeriesBase), new PropertyMetadata(ComponentArt.Win.DataVisualization.Charting.ScalingType.ScaleByHeight , new PropertyChangedCallback(OnScalingTypeChanged)));

        /// <summary>
        /// Initializes a new instance of the MarkerSeriesBase class.
        /// </summary>
        public MarkerSeriesBase()
            : this(true)
        {
        }

        /// <summary>
        /// When markerVisibleByDefault is false the series starts with no marker; LineSeries uses
        /// this.
        /// </summary>
        internal MarkerSeriesBase(bool markerVisibleByDefault)
        {
            if (markerVisibleByDefault)
            {
                // Sets the internal marker directly, so the public Marker property stays unset.
                this.MarkerInternal = new Marker("Bubble");
            }
        }

        /// <summary>
        /// Gets or sets the actual sizing factor for applying to bubble sizes (<see cref="MarkerSize" />), such that 
        /// the largest bubble in the series is no larger than <see cref="MaximumBubbleSize" />.
        /// </summary>
        /// <value>The default value is 1.0.</value>
        public double BubbleSizingFactor
        {
            get { return (double)GetValue(BubbleSizingFactorProperty); }
            set { SetValue(BubbleSizingFactorProperty, value); }
        }

        private static void OnBubbleSizingFactorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            // A series not yet attached to a chart has nothing to redraw, so the change is only
            // stored.
            if (series.OwningChart != null)
            {
                series.OwningChart.InvalidateChartVisual("OnBubbleSizingFactorChanged");
            }
        }

        /// <summary>
        /// Gets or sets the marker that represents the cartesian point.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Preview</QualityBand>
        [System.ComponentModel.TypeConverter(typeof(MarkerTypeConverter))]
        public Marker Marker
        {
            get { return (Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            // Marker changes need only a redraw, while MarkerPath changes also update the series
            // data.
            series.MarkerInternal = (Marker)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the Path Data string for the geometry that represents the visual marker for the DataPoint.
        /// </summary>
        /// <value>The default value is null.</value>
        public string MarkerPath
        {
            get { return (string)GetValue(MarkerPathProperty); }
            set { SetValue(MarkerPathProperty, value); }
        }

        private static void OnMarkerPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            series.MarkerPathInternal = series.MarkerPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Gets or sets the size of applicable markers in the series.
        /// </summary>
        /// <value>The default value is 11.0.</value>
        /// <QualityBand>Preview</QualityBand>
        public double MarkerSize
        {
            get { return (double)GetValue(MarkerSizeProperty); }
            set { SetValue(MarkerSizeProperty, value); }
        }

        private static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            series.MarkerSizeInternal = series.MarkerSize;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the fill of applicable markers in the series.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Preview</QualityBand>
        public Brush MarkerFill
        {
            get { return (Brush)GetValue(MarkerFillProperty); }
            set { SetValue(MarkerFillProperty, value); }
        }

        private static void OnMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            series.MarkerFillInternal = series.MarkerFill;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the stroke of applicable markers in the series.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Experimental</QualityBand>
        public Brush MarkerStroke
        {
            get { return (Brush)GetValue(MarkerStrokeProperty); }
            set { SetValue(MarkerStrokeProperty, value); }
        }

        private static void OnMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            series.MarkerStrokeInternal = series.MarkerStroke;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the thickness of the stroke of applicable markers in the series.
        /// </summary>
        /// <value>The default value is 0.0.</value>
        /// <QualityBand>Experimental</QualityBand>
        public double MarkerStrokeThickness
        {
            get { return (double)GetValue(MarkerStrokeThicknessProperty); }
            set { SetValue(MarkerStrokeThicknessProperty, value); }
        }

        private static void OnMarkerStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            series.MarkerStrokeThicknessInternal = series.MarkerStrokeThickness;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the default DataPointAnimationKind to use on DataPoint elements in this Series when the DataPoint's DataPointAnimationKind is set to DataPointAnimationKind.Default.
        /// </summary>
        /// <value>The default value is DataPointAnimationKind.Default.</value>
        public DataPointAnimationKind DataPointAnimation
        {
            get { return (DataPointAnimationKind)GetValue(DataPointAnimationProperty); }
            set { SetValue(DataPointAnimationProperty, value); }
        }

        private static void OnDataPointAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is refreshed here; a new value takes effect only the next time the animation
            // setting is read.
            MarkerSeriesBase series = (MarkerSeriesBase)o;
        }

        /// <summary>
        /// Gets or sets the MarkerSeriesAnimator of this MarkerSeries.
        /// </summary>
        /// <value>The default value is null.</value>
        public MarkerSeriesAnimator Animator
        {
            get { return (MarkerSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerSeriesBase series = (MarkerSeriesBase)o;
            // Gives the animator a back-reference to this series; setting null leaves the old
            // animator still pointing at this series.
            if (e.NewValue != null)
            {
                ((MarkerSeriesAnimator)e.NewValue).Series = series;
            }
        }

        /// <summary>
        /// Gets or sets the maximum size (diameter) for bubble drawing. Units are device (pixels on the screen).
        /// </summary>
        /// <value>The default value is based on the sizing type of the MarkerSeries and the size of the chart.</value>
        public double MaximumBubbleSize
        {
            get
            {
                // if not set, it is dependent on the sizing type of the MarkerSeries
                if (ReadLocalValue(MaximumBubbleSizeProperty) == DependencyProperty.UnsetValue)
                {
                    if (ScalingType == ScalingType.ScaleByArea)
                    {
                        // Area scaling uses the side of a square one twenty-fifth the plot area; a
                        // 500 by 400 plot gives sqrt(8000), about 89.4.
                        return Math.Sqrt(CoordinateSystem.Width * CoordinateSystem.Height / 25.0);
                    }
                    else if (ScalingType == ScalingType.ScaleByWidth)
                    {
                        // Width scaling gives a 500 wide plot a maximum diameter of 100.
                        return CoordinateSystem.Width / 5.0;
                    }
                    else if (ScalingType == ScalingType.ScaleByHeight)
                    {
                        return CoordinateSystem.Height / 5.0;
                    }
                }
                // Reached when a local value is set, or for a ScalingType outside the three
                // handled kinds.
                return (double)GetValue(MaximumBubbleSizeProperty);
            }
            set { SetValue(MaximumBubbleSizeProperty, value); }
        }

        private static void OnMaximumBubbleSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = (SeriesBase)o;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the scaling method of bubble diameters in this series with respect to the largest value. This is only applicable for multi-dimensional charts.
        /// </summary>
        /// <value>The default value is ScalingType.ScaleByHeight.</value>
        public ScalingType ScalingType
        {
            get { return (ScalingType)GetValue(ScalingTypeProperty); }
            set { SetValue(ScalingTypeProperty, value); }
        }

        private static void OnScalingTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SeriesBase series = (SeriesBase)o;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// The factor that turns Z values into bubble diameters.
        /// </summary>
        internal double ActualBubbleSizingFactor
        {
            get
            {
                // An explicitly set BubbleSizingFactor wins over the derived one.
                if (Utils.IsSet(BubbleSizingFactorProperty, this))
                {
                    return BubbleSizingFactor;
                }
                else
                {
                    // Scales so the largest Z value fills MaximumBubbleSize; a maximum of 100 with
                    // largest Z 50 gives 2. The floor stops a division by zero when every Z is
                    // zero or negative.
                    return MaximumBubbleSize / Math.Max(MaximumZValue, 0.0000001);
                }
            }
        }
        
        private MarkerSeriesAnimator createdAnimator = null;
        /// <summary>
        /// Without an assigned Animator a new one is built on every call, replacing the one stored
        /// before.
        /// </summary>
        public override ComponentArt.Win.DataVisualization.Utils.Animator DefaultAnimator()
        {
            if (Animator == null)
            {
                this.createdAnimator = new MarkerSeriesAnimator() { Series = this };
                return this.createdAnimator;
            }
            return Animator;
        }
    }
}
