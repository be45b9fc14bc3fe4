using System;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Series that joins its points with a line; markers are hidden unless asked for or the chart
    /// decides to show them.
    /// </summary>
    public class LineSeries : MarkerSeriesBase
    {
        /// <summary>
        /// Defines the YPath dependency property.
        /// </summary>
        public static readonly DependencyProperty YPathProperty = DependencyProperty.Register("YPath", typeof(string), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnYPathChanged)));
        /// <summary>
        /// Defines the MarkerVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerVisibleProperty = DependencyProperty.Register("MarkerVisible", typeof(bool?), typeof(LineSeries), new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerVisibleChanged)));
        /// <summary>
        /// Defines the Marker dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register("Marker", typeof(Marker), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnMarkerChanged)));
        /// <summary>
        /// Defines the LineKind dependency property.
        /// </summary>
        public static readonly DependencyProperty LineKindProperty = DependencyProperty.Register("LineKind", typeof(LineKind), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnLineKindChanged)));
        /// <summary>
        /// Defines the Thickness dependency property.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnThicknessChanged)));
        /// <summary>
        /// Defines the DashStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty DashStyleProperty = DependencyProperty.Register("DashStyle", typeof(LineDashStyle), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnDashStyleChanged)));
        /// <summary>
        /// Defines the LineDashes dependency property.
        /// </summary>
        public static readonly DependencyProperty LineDashesProperty = DependencyProperty.Register("LineDashes", typeof(DoubleCollection), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnLineDashesChanged)));
        /// <summary>
        /// Defines the DoubleLine dependency property.
        /// </summary>
        public static readonly DependencyProperty DoubleLineProperty = DependencyProperty.Register("DoubleLine", typeof(bool), typeof(LineSeries), new PropertyMetadata(false, new PropertyChangedCallback(OnDoubleLineChanged)));

        /// <summary>
        /// Defines the Animator dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register("Animator", typeof(LineSeriesAnimator), typeof(LineSeries), new PropertyMetadata(new PropertyChangedCallback(OnAnimatorChanged)));

        /// <summary>
        /// Initializes a new instance of the LineSeries class.
        /// </summary>
        public LineSeries()
            : base(false)
        {
            this.ChartKind = ChartKind.Line;
        }

        /// <summary>
        /// Line points are not highlighted one by one.
        /// </summary>
        internal override bool NeedsDataPointHighlighting()
        {
            return false;
        }

        /// <summary>
        /// Gets or sets the property name of the DataPoint (VisiPointMember) that you are going to use to produce
        /// graphical elements (bubbles, sectors/pies, lines or bars) of the Series.  The assigned property should 
        /// be of a type that can convert to a double value.
        /// </summary>
        /// <value>The default value is null.</value>
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }

        private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            series.YPathInternal = series.YPath;
            series.UpdateSeriesAndVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Line markers are to be displayed.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Preview</QualityBand>
        public bool? MarkerVisible
        {
            get { return (bool?)GetValue(MarkerVisibleProperty); }
            set { SetValue(MarkerVisibleProperty, value); }
        }

        private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            series.MarkerVisibleInternal = series.MarkerVisible;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the marker that represents the cartesian point.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Preview</QualityBand>
        public Marker Marker
        {
            get { return (Marker)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            // A cast with as turns a null value into a null marker instead of failing.
            series.MarkerInternal = e.NewValue as Marker;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the line joins the data points straightly or stepwise.
        /// </summary>
        /// <value>The default value is LineKind.Linear.</value>
        public LineKind LineKind
        {
            get { return (LineKind)GetValue(LineKindProperty); }
            set { SetValue(LineKindProperty, value); }
        }

        /// <summary>
        /// LineKind changes are stored but do not redraw here.
        /// </summary>
        private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            series.LineKindInternal = series.LineKind;
        }

        /// <summary>
        /// Gets or sets the stroke thickness of the line.
        /// </summary>
        /// <value>The default value is 0.</value>
        /// <QualityBand>Preview</QualityBand>
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        private static void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            series.InternalLineThickness = (double)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the DashStyle for the line. You can set this to Solid, Dashed, Dotted, or
        /// DashDot. If you choose Dashed, Dotted, or DashDot, the picture created will have ThicknessMode
        /// set to Flow and Smoothness set to zero so line will remain a single uniform thickness, and
        /// the dash pattern to not lose its alignment no matter where in the picture it winds up.
        /// </summary>
        /// <value>The default value is LineDashStyle.Solid.</value>
        public LineDashStyle DashStyle
        {
            get { return (LineDashStyle)GetValue(DashStyleProperty); }
            set { SetValue(DashStyleProperty, value); }
        }

        /// <summary>
        /// DashStyle and LineDashes can't both be set; setting the second one throws, and the new
        /// value has already been stored by then.
        /// </summary>
        private static void OnDashStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            if (Utils.IsSet(LineSeries.LineDashesProperty, series))
            {
                throw new Exception("Cannot use both 'DashStyle' and 'LineDashes'.");
            }
            // The named style is turned into a dash array by SetDashes.
            series.SetDashes((LineDashStyle)e.NewValue);
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the DoubleCollection describing the Dash Pattern for the line.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <QualityBand>Mature</QualityBand>
        public DoubleCollection LineDashes
        {
            get { return (DoubleCollection)GetValue(LineDashesProperty); }
            set { SetValue(LineDashesProperty, value); }
        }

        private static void OnLineDashesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            if (Utils.IsSet(LineSeries.DashStyleProperty, series))
            {
                throw new Exception("Cannot use both 'DashStyle' and 'LineDashes'.");
            }
            // The collection is used as the dash array as given.
            series.InternalLineStrokeDashArray = (DoubleCollection)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to draw the line sond with glow and a white core.
        /// </summary>
        /// <value>The default value is false.</value>
        public bool DoubleLine
        {
            get { return (bool)GetValue(DoubleLineProperty); }
            set { SetValue(DoubleLineProperty, value); }
        }

        private static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            series.InternalDoubleLineStyle = (bool)e.NewValue;
            series.UpdateChartVisual();
        }

        /// <summary>
        /// Gets or sets the LineSeriesAnimator of this LineSeries.
        /// </summary>
        /// <value>The default value is null.</value>
        public LineSeriesAnimator Animator
        {
            get { return (LineSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)o;
            if (e.NewValue != null)
            {
                ((LineSeriesAnimator)e.NewValue).Series = series;
            }
        }

        private ComponentArt.Win.DataVisualization.Utils.Animator markersAnimator;
        private ComponentArt.Win.DataVisualization.Utils.Animator polygonAnimator;

        /// <summary>
        /// Gets the Animator in use by this Series.
        /// </summary>
        /// <value>The default value is null.</value>
        public override ComponentArt.Win.DataVisualization.Utils.Animator ActualAnimator
        {
            get
            {
                // Without an assigned Animator a new LineSeriesAnimator is made on every read, so
                // two reads return different objects.
                if (Animator == null)
                {
                    this.createdAnimator = new LineSeriesAnimator() { Series = this };
                    return this.createdAnimator;
                }
                else
                {
                    return Animator;
                }
            }
        }

        private LineSeriesAnimator createdAnimator = null;


        internal override bool ActualMarkerVisible
        {
            get
            {
                if (MarkerVisible != null)
                {
                    return MarkerVisible.Value;
                }
                else
                {
                    return ToShowLineMarkersByDefault();
                }
            }
        }

        internal override Brush ActualMarkerFill
        {
            get
            {
                // Checks whether MarkerFill is set, not whether it is null; otherwise the chart's
                // default marker color is used.
                if (Utils.IsSet(MarkerSeriesBase.MarkerFillProperty, this))
                {
                    return MarkerFill;
                }
                else
                {
                    return new SolidColorBrush(Chart.Appearance.DefaultMarkerFillColor);
                }
            }
        }

        internal override double ActualMarkerSize
        {
            get
            {
                // Markers shown by default use a fixed size of 7, whatever MarkerSize holds; an
                // explicit MarkerVisible value uses the base size.
                if (MarkerVisible == null)
                {
                    return 7;
                }
                else
                {
                    return base.ActualMarkerSize;
                }
            }
        }

        internal override Brush ActualMarkerStroke
        {
            get
            {
                // Without an explicit marker stroke the marker outline takes the line's own brush.
                if (Utils.IsSet(SeriesBase.MarkerStrokeInternalProperty, this))
                {
                    return MarkerStrokeInternal;
                }
                else
                {
                    return ActualBrush;
                }
            }
        }

        internal override double ActualMarkerStrokeThickness
        {
            get
            {
                if (Utils.IsSet(SeriesBase.MarkerStrokeThicknessInternalProperty, this))
                {
                    return MarkerStrokeThicknessInternal;
                }
                else
                {
                    // The default outline is never thicker than 2; a line 5 thick gives 2, a line
                    // 1 thick gives 1.
                    return Math.Min(2.0, ActualLineThickness);
                }
            }
        }
    }
}
