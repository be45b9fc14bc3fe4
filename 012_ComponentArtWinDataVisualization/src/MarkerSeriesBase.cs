/*
 * Holds the marker and bubble settings shared by marker-based series, and derives the bubble scale
 * from the coordinate system when the user gives none. Marker styling properties are copied into
 * internal counterparts and trigger UpdateChartVisual, while MarkerPath triggers
 * UpdateSeriesAndVisual. Bubble sizing flows from ScalingType and the coordinate system into
 * MaximumBubbleSize. From there it is divided by MaximumZValue to give ActualBubbleSizingFactor,
 * unless BubbleSizingFactor is set. The Animator property and DefaultAnimator follow the same
 * link-and-copy pattern as the other series types and build a MarkerSeriesAnimator on demand.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ComponentArt.Win.DataVisualization;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Common;
namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>Provides an abstract base class for plotting series that make use of standard markers.</summary>
	/// <scrubbed>True</scrubbed>
	public abstract class MarkerSeriesBase : Series, IXYMainChartAreaMember
	{
		/// <summary>
		/// Most recent animator built by DefaultAnimator; every call made while Animator is null
		/// overwrites it.
		/// </summary>
		private MarkerSeriesAnimator createdAnimator;

		#region Constructors.
		
		/// <summary>Creates a new instance of the MarkerSeriesBase class.</summary>
		public MarkerSeriesBase() : this(true)
		{
		}

		/// <summary>
		/// Derived types choose whether a default marker exists. The public constructor passes true
		/// and gets a Marker built from the string "Bubble"; a caller passing false leaves
		/// MarkerInternal untouched.
		/// </summary>
		internal MarkerSeriesBase(bool markerVisibleByDefault)
		{
			if (markerVisibleByDefault)
				MarkerInternal = new Marker("Bubble");
		}
		#endregion // Constructors.

		#region Dependency properties.

		#region BubbleSizingFactor
		/// <summary>Identifies the BubbleSizingFactor dependency property.</summary>
		public static readonly DependencyProperty BubbleSizingFactorProperty = DependencyProperty.Register(
			"BubbleSizingFactor",
			typeof(double),
			typeof(MarkerSeriesBase),
			new PropertyMetadata((double)1,
				new PropertyChangedCallback(OnBubbleSizingFactorChanged)));


		/// <summary>Gets or sets the BubbleSizingFactor value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public double BubbleSizingFactor { get { return (double)GetValue(BubbleSizingFactorProperty); } set { SetValue(BubbleSizingFactorProperty, value); } }


		/// <summary>Called when the BubbleSizingFactor property has changed.</summary>
		private static void OnBubbleSizingFactorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Unlike the other callbacks, this one asks the owning chart directly to invalidate,
			// and it does nothing while the series has no OwningChart. No internal copy is kept,
			// because ActualBubbleSizingFactor reads the property itself.
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			if (series.OwningChart != null)
				series.OwningChart.InvalidateChartVisual("OnBubbleSizingFactorChanged");
		}
		
		#endregion // BubbleSizingFactor		


		#region Marker
		/// <summary>Identifies the Marker dependency property.</summary>
		public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register(
			"Marker",
			typeof(object),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerChanged)));

		/// <summary>Gets or sets the Marker value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		// Keep the property spelling the same as LineSeries and other WPF controls.
		[TypeConverter(typeof(MarkerTypeConverter))] 
		public object Marker 
		{ 
			// The getter casts to Marker, so it only ever returns a Marker or null even though the
			// property is typed object.
			get { return (Marker)GetValue(MarkerProperty); }
			set
			{
				// Accepts a Marker, null, or a string that is turned into a new Marker; a value of
				// any other type is silently ignored. The value is stored in MarkerProperty, so
				// OnMarkerChanged copies it into MarkerInternal and redraws. A Marker or null is
				// copied here too, because null set while Marker is still null raises no change
				// and would leave the default Bubble marker.
				if (value is Marker || value == null)
				{
					SetValue(MarkerProperty, value);
					MarkerInternal = (Marker)value;
				}
				else if (value is string)
					SetValue(MarkerProperty, new Marker((string)value));
			}
		}
		
		/// <summary>Called when the value of the Marker property has changed.</summary>
		private static void OnMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			// The cast requires MarkerProperty to hold a Marker or null; any other object stored
			// there makes this callback throw InvalidCastException.
			series.MarkerInternal = (Marker)e.NewValue;
			series.UpdateChartVisual();
		}
		
		#endregion // Marker

		#region MarkerPath
		/// <summary>Identifies the MarkerPath dependency property.</summary>
		public static readonly DependencyProperty MarkerPathProperty = DependencyProperty.Register(
			"MarkerPath",
			typeof(string),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(null, new PropertyChangedCallback(OnMarkerPathChanged)));

		/// <summary>Gets or sets the MarkerPath value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public string MarkerPath { get { return (string)GetValue(MarkerPathProperty); } set { SetValue(MarkerPathProperty, value); } }
		
		/// <summary>Called when the MarkerPath property has changed.</summary>
		private static void OnMarkerPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			// For a data-path change, the internal copy is refreshed before UpdateSeriesAndVisual.
			// The styling properties below only call UpdateChartVisual.
			series.MarkerPathInternal = series.MarkerPath;
			series.UpdateSeriesAndVisual();
		}
		
		#endregion // MarkerPath
		
		#region MarkerSize
		/// <summary>Identifies the MarkerSize dependency property.</summary>
		public static readonly DependencyProperty MarkerSizeProperty = DependencyProperty.Register(
			"MarkerSize",
			typeof(double),
			typeof(MarkerSeriesBase),
			new PropertyMetadata((double)11, new PropertyChangedCallback(OnMarkerSizeChanged)));

		/// <summary>Gets or sets the MarkerSize value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public double MarkerSize { get { return (double)GetValue(MarkerSizeProperty); } set { SetValue(MarkerSizeProperty, value); } }
		
		
		/// <summary>Called when the MarkerSize property has changed.</summary>
		private static void OnMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			// Callbacks do not fire for metadata defaults, so the default of 11 reaches
			// MarkerSizeInternal only after an explicit set.
			series.MarkerSizeInternal = series.MarkerSize;
			series.UpdateChartVisual();
		}
		

        #endregion // MarkerSize

		#region MarkerFill
		/// <summary>Identifies the MarkerFill dependency property.</summary>
		public static readonly DependencyProperty MarkerFillProperty = DependencyProperty.Register(
			"MarkerFill",
			typeof(Brush),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(null,
				new PropertyChangedCallback(OnMarkerFillChanged)));

		/// <summary>Gets or sets the MarkerFill for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public Brush MarkerFill { get { return (Brush)GetValue(MarkerFillProperty); } set { SetValue(MarkerFillProperty, value); } }
		
		private static void OnMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			// Setting MarkerFill back to null copies null into MarkerFillInternal as well.
			series.MarkerFillInternal = series.MarkerFill;
			series.UpdateChartVisual();
		}
		
		#endregion // MarkerFill

		#region MarkerStroke
		/// <summary>Identifies the MarkerStroke dependency property.</summary>
		public static readonly DependencyProperty MarkerStrokeProperty = DependencyProperty.Register(
			"MarkerStroke",
			typeof(Brush),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(null,
				new PropertyChangedCallback(OnMarkerStrokeChanged)));

		/// <summary>Gets or sets the MarkerStroke value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public Brush MarkerStroke { get { return (Brush)GetValue(MarkerStrokeProperty); } set { SetValue(MarkerStrokeProperty, value); } }

		/// <summary>Called when the MarkerStroke property has changed.</summary>
		private static void OnMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			series.MarkerStrokeInternal = series.MarkerStroke;
			series.UpdateChartVisual();
		}

		#endregion // MarkerStroke

		#region MarkerStrokeThickness
		/// <summary>Identifies the MarkerStrokeThickness dependency property.</summary>
		public static readonly DependencyProperty MarkerStrokeThicknessProperty = DependencyProperty.Register(
			"MarkerStrokeThickness",
			typeof(double),
			typeof(MarkerSeriesBase),
			new PropertyMetadata((double)0,
				new PropertyChangedCallback(OnMarkerStrokeThicknessChanged)));

		/// <summary>Gets or sets the MarkerStrokeThickness value for this MarkerSeriesBase.</summary>
		/// <scrubbed>True</scrubbed>
		public double MarkerStrokeThickness { get { return (double)GetValue(MarkerStrokeThicknessProperty); } set { SetValue(MarkerStrokeThicknessProperty, value); } }
		
		/// <summary>Called when the MarkerStrokeThickness property has changed.</summary>
		private static void OnMarkerStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			// The default thickness of 0 is copied only once a value is set; negative values are
			// passed through without checks.
			series.MarkerStrokeThicknessInternal = series.MarkerStrokeThickness;
			series.UpdateChartVisual();
		}
		
		#endregion // MarkerStrokeThickness

		#region DataPointAnimation

		/// <summary>Identifies the DataPointAnimation dependency property.</summary>
		public static readonly DependencyProperty DataPointAnimationProperty = DependencyProperty.Register(
			"DataPointAnimation",
			typeof(DataPointAnimationKind),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(DataPointAnimationKind.Default, new PropertyChangedCallback(OnDataPointAnimationChanged)));

		/// <summary>Gets or sets the animation that each data point uses when it first appears.</summary>
		public DataPointAnimationKind DataPointAnimation  { get { return (DataPointAnimationKind)GetValue(DataPointAnimationProperty); } set { SetValue(DataPointAnimationProperty, value); } }

		/// <summary>Called when the value of the DataPointAnimation property has changed.</summary>
		private static void OnDataPointAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
		}
		#endregion // DataPointAnimation

		#region Animator

		/// <summary>Identifies the Animator dependency property.</summary>
		public static readonly DependencyProperty AnimatorProperty = DependencyProperty.Register(
			"Animator", 
			typeof(MarkerSeriesAnimator),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(null, new PropertyChangedCallback(OnAnimatorChanged)));

		/// <summary>Gets or sets an animator responsible for animating this series.</summary>
		/// <scrubbed>True</scrubbed>
		public MarkerSeriesAnimator Animator { get { return (MarkerSeriesAnimator)GetValue(AnimatorProperty); } set { SetValue(AnimatorProperty, value); } }

		/// <summary>Called when the value of the Animator property has changed.</summary>
		private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Uses the same order as the stock series: the back-reference is set first, then
			// SeriesBase.AnimatorProperty receives the typed animator or null.
			MarkerSeriesBase series = (MarkerSeriesBase)o;
			if (e.NewValue != null)
				(e.NewValue as MarkerSeriesAnimator).Series = series;
			series.SetValue(SeriesBase.AnimatorProperty, e.NewValue);
		}
		#endregion // Animator

		#region MaximumBubbleSize

		/// <summary>Identifies the MaximumBubbleSize dependency property.</summary>
		public static readonly DependencyProperty MaximumBubbleSizeProperty = DependencyProperty.Register(
			"MaximumBubbleSize",
			typeof(double),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(7500.0, new PropertyChangedCallback(OnMaximumBubbleSizeChanged)));

		/// <summary>Gets or sets the bubble size (in area) corresponding to the maximum Z value.</summary>
		/// <scrubbed>True</scrubbed>
		public double MaximumBubbleSize { 
			get 
			{
				// Only a locally set value is returned as stored, and a binding counts as local.
				// Otherwise the size is derived from the coordinate system. A value supplied only
				// by a style is not local, so it is bypassed when ScalingType is one of the three
				// cases below.
				if (ReadLocalValue(MaximumBubbleSizeProperty) == DependencyProperty.UnsetValue)
				{

					// For a 500 by 400 coordinate system, ScaleByArea gives Math.Sqrt(500 * 400 /
					// 25) = Math.Sqrt(8000), about 89.4. ScaleByWidth gives 100, and
					// ScaleByHeight, the default, gives 80. Any other ScalingType falls through to
					// the stored default of 7500.
					if (ScalingType == ScalingType.ScaleByArea)
					{
						// Area = R^2 * PI, so R = (Area / PI) ^ (1/2). Because we take the square of the area in the maxima computation, we don't need to do it here.
						return Math.Sqrt(CoordinateSystem.Width * CoordinateSystem.Height / 25.0);
					}
					else if (ScalingType == ScalingType.ScaleByWidth)
						return CoordinateSystem.Width / 5;
					else if (ScalingType == ScalingType.ScaleByHeight)
						return CoordinateSystem.Height / 5;
				}
				// Reached for a local value or for a ScalingType not matched above.
				return (double)GetValue(MaximumBubbleSizeProperty); 
			} 
			set { SetValue(MaximumBubbleSizeProperty, value); } }
		
		/// <summary>Called when the MaximumBubbleSize property has changed.</summary>
		private static void OnMaximumBubbleSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// ScalingType and MaximumBubbleSize changes only redraw. ActualBubbleSizingFactor
			// recomputes from them on every read, so no stored factor needs refreshing here.
			SeriesBase series = (SeriesBase)o;
			series.UpdateChartVisual();
		}
		
		#endregion // MaximumBubbleSize			

		#region ScalingType

		/// <summary>Identifies the ScalingType dependency property.</summary>
		public static readonly DependencyProperty ScalingTypeProperty = DependencyProperty.Register(
			"ScalingType",
			typeof(ScalingType),
			typeof(MarkerSeriesBase),
			new PropertyMetadata(
				ScalingType.ScaleByHeight,
				new PropertyChangedCallback(OnScalingTypeChanged)));

		/// <summary>Gets or sets the modifier scaling the size of the bubbles.</summary>
		public ScalingType ScalingType {
			get { return (ScalingType)GetValue(ScalingTypeProperty); }
			set { SetValue(ScalingTypeProperty, value); } }
		
		/// <summary>Called when the value of the ScalingType property has changed.</summary>
		private static void OnScalingTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SeriesBase series = (SeriesBase)o;
			series.UpdateChartVisual();
		}
		
		#endregion // ScalingType		

		#endregion // Dependency properties.

		#region Non-dependency properties.

		internal double ActualBubbleSizingFactor 
		{
			get
			{ 
				// An explicit BubbleSizingFactor, as reported by Utils.IsSet, takes priority over
				// the derived one. Otherwise the factor is MaximumBubbleSize divided by
				// MaximumZValue: 80 over a maximum Z of 40 gives 2. The 0.0000001 floor keeps a
				// zero or negative maximum Z from dividing by zero or flipping the sign, and
				// yields a very large factor instead: 80 gives 800000000.
				if (Utils.IsSet(MarkerSeriesBase.BubbleSizingFactorProperty, this))
					return BubbleSizingFactor;
				else
				{
					// Compute the bubble factor based on our coordinate system.
					return MaximumBubbleSize / Math.Max(MaximumZValue, 0.0000001);
				}
			} 
		}

		#endregion // Non-dependency properties.

		/// <summary>Returns (or generates) the default animator for this series.</summary>
		/// <returns>An Animator object.</returns>
		public override Win.DataVisualization.Utils.Animator DefaultAnimator()
		{
			// With no Animator set, each call returns a new MarkerSeriesAnimator linked to this
			// series, with DataPointAnimation left at the animator's own default. A set Animator
			// is returned unchanged.
			if (Animator == null)
			{
				createdAnimator = new MarkerSeriesAnimator();
				createdAnimator.Series = this;
				return createdAnimator;
			}
			else
				return Animator;
		}
	}
}
