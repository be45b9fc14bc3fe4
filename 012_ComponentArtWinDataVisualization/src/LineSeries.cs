/*
 * Draws a series as a connected line with optional markers, adding line-specific settings on top
 * of the marker base. It calls the base constructor with false, so no marker exists until one is
 * set. It declares its own YPath, Marker and Animator properties, which hide the members of the
 * same names inherited from MarkerSeriesBase. Each property change is copied into an internal
 * field, and DashStyle and LineDashes cannot both be set. The Actual* overrides supply marker
 * defaults when the user has set none, tying marker size, fill, stroke and thickness to
 * MarkerVisible, the chart appearance, the series brush and the line thickness.
 */
using System;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Annotations;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <scrubbed>True</scrubbed>
	/// <summary><para>Provides a MarkerSeriesBase which displays lines and markers.</para></summary>
	public class LineSeries : MarkerSeriesBase
	{
		private Animator markersAnimator;
		private Animator polygonAnimator;
		/// <summary>
		/// Most recent animator built by the ActualAnimator getter when Animator is null; every
		/// such read replaces it.
		/// </summary>
		private LineSeriesAnimator createdAnimator;


		/// <summary><para>Instantiates a new instance of the LineSeries class.</para></summary>
		public LineSeries() : base(false)
		{
			ChartKind = ChartKind.Line;
		}

		/// <summary>
		/// Returns false for every line series, whatever the marker settings.
		/// </summary>
		internal override bool NeedsDataPointHighlighting()
		{
			return false;
		}

		#region DependencyProperty

		#region YPath

		/// <summary>
		/// Registered on LineSeries, so it is a separate dependency property from
		/// MarkerSeries.YPathProperty; both write to YPathInternal.
		/// </summary>
		public static readonly DependencyProperty YPathProperty = DependencyProperty.Register(
			"YPath",
			typeof(string),
			typeof(LineSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnYPathChanged)));

		/// <summary><para>Gets or sets the path that identifies the numerical field in the data source that is to be drawn as the y-coordinate of this LineSeries.</para></summary>
		/// <scrubbed>True</scrubbed>
		public string YPath { get { return (string)GetValue(YPathProperty); } set { SetValue(YPathProperty, value); } }

		/// <summary>Called when the YPath property has changed.</summary>
		private static void OnYPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			series.YPathInternal = series.YPath;
			series.UpdateSeriesAndVisual();
		}

		#endregion // YPath

		#region MarkerVisible

		/// <summary>
		/// Three states matter. Null leaves visibility to ToShowLineMarkersByDefault and fixes
		/// ActualMarkerSize at 7; true or false decide visibility directly and let the base size
		/// apply.
		/// </summary>
		public static readonly DependencyProperty MarkerVisibleProperty = DependencyProperty.Register(
			"MarkerVisible",
			typeof(bool?),
			typeof(LineSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerVisibleChanged)));

		/// <summary><para>Gets or sets whether markers of this LineSeries are visible.</para></summary>
		public bool? MarkerVisible { get { return (bool?)GetValue(MarkerVisibleProperty); } set { SetValue(MarkerVisibleProperty, value); } }
		
		/// <summary>Called when the MarkerVisible property has changed.</summary>
		private static void OnMarkerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			series.MarkerVisibleInternal = series.MarkerVisible;
			series.UpdateChartVisual();
		}
		
		#endregion // MarkerVisible

		#region Marker

		/// <summary>
		/// Hides MarkerSeriesBase.MarkerProperty with a property registered on LineSeries. Setting
		/// it does not change the base Marker property, though both callbacks write MarkerInternal.
		/// </summary>
		public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register(
			"Marker", typeof(object), typeof(LineSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerChanged)));

		/// <summary>
		/// Gets or sets the Marker for this LineSeries.
		/// </summary>
		/// <scrubbed>True</scrubbed>
		public object Marker
		{
			get { return (Marker)GetValue(MarkerProperty); }
			set
			{
				// The value and MarkerProperty are passed to
				// DependencyObjectExt.SetValueWithConversion with Marker as the target type.
				DependencyObjectExt.SetValueWithConversion(
					this, MarkerProperty, typeof(Marker), value);
			}
		}

		/// <summary>Called when the Marker has changed.</summary>
		private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			// The as cast turns any non-Marker value into a null MarkerInternal instead of
			// throwing.
			series.MarkerInternal = e.NewValue as Marker;
			series.UpdateChartVisual();
		}
		
		#endregion // Marker
		#endregion // DependencyProperty

		#region LineKind

		public static readonly DependencyProperty LineKindProperty = DependencyProperty.Register(
			"LineKind",
			typeof(LineKind),
			typeof(LineSeries),
			new PropertyMetadata(LineKind.Polygon, new PropertyChangedCallback(OnLineKindChanged)));

		/// <summary>Gets or sets the type of line to display for this LineSeries.</summary>
		public LineKind LineKind { get { return (LineKind)GetValue(LineKindProperty); } set { SetValue(LineKindProperty, value); } }

		private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			series.LineKindInternal = series.LineKind;
		}

		#endregion // LineKind

		#region Thickness

		public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
			"Thickness",
			typeof(double),
			typeof(LineSeries),
			new PropertyMetadata(0.0, new PropertyChangedCallback(OnThicknessChanged)));

		/// <summary>Gets or sets the thickness around the line and given point markers.</summary>
		public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }

		private static void OnThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			series.InternalLineThickness = (double)e.NewValue;
			series.UpdateChartVisual();
		}

		#endregion // Thickness

		#region DashStyle

		public static readonly DependencyProperty DashStyleProperty = DependencyProperty.Register(
			"DashStyle",
			typeof(LineDashStyle),
			typeof(LineSeries),
			new PropertyMetadata(LineDashStyle.Solid, new PropertyChangedCallback(OnDashStyleChanged)));

		/// <summary>Gets or sets a pattern of dashes and dots drawn in the lines of this LineSeries.</summary>
		public LineDashStyle DashStyle { get { return (LineDashStyle)GetValue(DashStyleProperty); } set { SetValue(DashStyleProperty, value); } }

		private static void OnDashStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			// DashStyle and LineDashes cannot both be set: setting DashStyle, even to its Solid
			// default, throws once LineDashes has been set. Otherwise the enum is passed to
			// SetDashes and the chart is redrawn.
			if (Utils.IsSet(LineDashesProperty, series))
				throw new Exception("Cannot use both 'DashStyle' and 'LineDashes'.");
			series.SetDashes((LineDashStyle)e.NewValue);
			series.UpdateChartVisual();
		}

		#endregion // DashStyle

		#region LineDashes

		public static readonly DependencyProperty LineDashesProperty = DependencyProperty.Register(
			"LineDashes",
			typeof(DoubleCollection),
			typeof(LineSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnLineDashesChanged)));

		/// <summary>Gets or sets a collection of pen units that indicate the lengths and spacing of the dashes drawn as the lines in this LineSeries.</summary>
		///<remarks>The first double in the array indicates the dashes by the number of pen units that indicate the length of a dash. The second double indicates the space by the number of pen units that indicate the length of the space between dashes. A pen unit is a multiple of line thickness. An array might be {3, 1.2}, which would indicate dashes that are 3 times the size of the line thickness separated by spaces that are 1.2 times the size of the line thickness. The implementation of this property based on a DoubleCollection allows additional numbers to be added to the collection, which indicates that additional dash and space segments are alternating in the line.</remarks>
		public DoubleCollection LineDashes { get { return (DoubleCollection)GetValue(LineDashesProperty); } set { SetValue(LineDashesProperty, value); } }

		private static void OnLineDashesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			// The same rule applies in reverse: any LineDashes value, including null, throws when
			// DashStyle is set. Entries are multiples of the line thickness, alternating dash and
			// gap, so {3, 1.2} at thickness 2 draws dashes 6 units long with 2.4-unit gaps.
			if (Utils.IsSet(DashStyleProperty, series))
				throw new Exception("Cannot use both 'DashStyle' and 'LineDashes'.");
			series.InternalLineStrokeDashArray = (DoubleCollection)e.NewValue;
			series.UpdateChartVisual();
		}
		
		#endregion // LineDashes

		#region DoubleLine

		/// <scrubbed>True</scrubbed>
		public static readonly DependencyProperty DoubleLineProperty = DependencyProperty.Register(
			"DoubleLine",
			typeof(bool),
			typeof(LineSeries),
			new PropertyMetadata(false, new PropertyChangedCallback(OnDoubleLineChanged)));

		/// <summary>Gets or sets a value that indicates whether lines are displayed so that they appear like two bars that are side-by-side and bent in the shape of the line.</summary>
		/// <remarks>If your application has a requirement to display lines with a double-line style, you can set this property to <see langword='true' />.</remarks>
		public bool DoubleLine { get { return (bool)GetValue(DoubleLineProperty); } set { SetValue(DoubleLineProperty, value); } }

		/// <summary>Called when the value of the DoubleLine property has changed.</summary>
		private static void OnDoubleLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			series.InternalDoubleLineStyle = (bool)e.NewValue;
			series.UpdateChartVisual();
		}

		#endregion // DoubleLine

		#region Animator

		/// <summary>Identifies the Animator dependency property.</summary>
		public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register(
			"Animator", 
			typeof(LineSeriesAnimator),
			typeof(LineSeries),
			new PropertyMetadata(null, new PropertyChangedCallback(OnAnimatorChanged)));

		/// <scrubbed>True</scrubbed>
		/// <summary><para>Gets or sets an animator responsible for animating this series.</para></summary>
		public LineSeriesAnimator Animator { get { return (LineSeriesAnimator)GetValue(AnimatorProperty); } set { SetValue(AnimatorProperty, value); } }

		/// <summary>Called when the value of the Animator property has changed.</summary>
		private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			LineSeries series = (LineSeries)o;
			// Links the new animator to this series and copies it into
			// SeriesBase.AnimatorProperty, as the other series types do; setting null writes null
			// to the base property.
			if (e.NewValue != null)
				(e.NewValue as LineSeriesAnimator).Series = series;
			series.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
		}
		#endregion // Animator

		#region  NonDependencyProperty

		/// <summary>
		/// The other series types override DefaultAnimator, but here this getter builds the
		/// fallback. Each read with no Animator set returns a fresh LineSeriesAnimator and replaces
		/// createdAnimator, so callers get a different instance on every read.
		/// </summary>
		public override Animator ActualAnimator
		{
			get
			{
				if (Animator == null)
				{
					createdAnimator = new LineSeriesAnimator();
					createdAnimator.Series = this;
					return createdAnimator;
				}
				else
					return Animator;
			}
		}

		internal override bool ActualMarkerVisible
		{
			get
			{
				// An explicit true or false applies even if no Marker is assigned; only null falls
				// back to ToShowLineMarkersByDefault.
				if (MarkerVisible.HasValue)
					return MarkerVisible.Value;
				return ToShowLineMarkersByDefault();
			}
		}

		internal override System.Windows.Media.Brush ActualMarkerFill
		{
			get
			{
				// Checks the public MarkerFill, while the stroke and stroke thickness below check
				// their internal properties. An unset fill yields a new SolidColorBrush from
				// Chart.Appearance.DefaultMarkerFillColor on every read, so the series brush is
				// not used for the fill.
				if (Utils.IsSet(MarkerSeriesBase.MarkerFillProperty, this))
					return MarkerFill;
				return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)Chart.Appearance.DefaultMarkerFillColor);
			}
		}

		internal override double ActualMarkerSize
		{
			get
			{
				// With MarkerVisible null, the size is 7 whatever MarkerSize holds. MarkerSize 11
				// with MarkerVisible null draws at 7, but with MarkerVisible true the size comes
				// from base.ActualMarkerSize.
				if (!MarkerVisible.HasValue)
					return 7;
				return base.ActualMarkerSize;
			}
		}
		
		internal override System.Windows.Media.Brush ActualMarkerStroke
		{
			get
			{
				// Checks MarkerStrokeInternalProperty, which the base OnMarkerStrokeChanged fills.
				// Otherwise markers are stroked with the series' ActualBrush, matching the line.
				if (Utils.IsSet(SeriesBase.MarkerStrokeInternalProperty, this))
					return MarkerStrokeInternal;
				return ActualBrush;
			}
		}

		internal override double ActualMarkerStrokeThickness
		{
			get
			{
				// Defaults to the line thickness capped at 2: a 5-unit line gives 2, a 1-unit line
				// gives 1, and a 0 line gives 0.
				if (Utils.IsSet(SeriesBase.MarkerStrokeThicknessInternalProperty, this))
					return MarkerStrokeThicknessInternal;
				return Math.Min(2, ActualLineThickness);
			}
		}

		#endregion

	}
}
